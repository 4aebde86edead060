/*
 * Fills a list of Text objects, in order, with the lines loaded for this overlay's file name,
 * stopping when either list runs out. It then moves the two flourish images under a GetItem child
 * out to either side of the first text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OverlayTranslator : MonoBehaviour
{
	private const string SPACEOUT = "[SP]";

	private const float flourishPadding = 300f;

	[SerializeField]
	[Tooltip("No file extension, no language prefix")]
	private string fileName;

	[SerializeField]
	private List<Text> textObjects = new List<Text>();

	private Transform flourishLeft;

	private Transform flourishRight;

	private void Start()
	{
		for (int i = 0; i < textObjects.Count; i++)
		{
			if (i >= Localization.loadedOverlays[fileName].Count)
			{
				break;
			}
			// Literal backslash-n sequences become line breaks, and lines with the spacing prefix
			// have their letters spread apart.
			string line = Localization.loadedOverlays[fileName][i].Replace("\\n", "\n");
			if (line.StartsWith(SPACEOUT))
			{
				line = SpaceOut(line.Substring(SPACEOUT.Length));
			}
			textObjects[i].text = line;
		}
		ResizeFlourish();
	}

	private void ResizeFlourish()
	{
		Transform getItem = transform.Find("GetItem");
		if (getItem)
		{
			flourishLeft = getItem.Find("Flourish Left");
			flourishRight = getItem.Find("Flourish Right");
		}
		if (flourishLeft && flourishRight)
		{
			// Places each flourish at half the first text's width plus 300. For example, a text
			// width of 400 puts them at -500 and 500.
			float offset = textObjects[0].preferredWidth / 2f + flourishPadding;
			Vector3 leftPosition = flourishLeft.localPosition;
			Vector3 rightPosition = flourishRight.localPosition;
			flourishLeft.localPosition = new Vector3(-1f * offset, leftPosition.y, leftPosition.z);
			flourishRight.localPosition = new Vector3(offset, rightPosition.y, rightPosition.z);
		}
	}

	/// <summary>
	/// Adds a space after every character except the last one and existing spaces, so "abc" becomes
	/// "a b c".
	/// </summary>
	private string SpaceOut(string input)
	{
		string spaced = string.Empty;
		for (int i = 0; i < input.Length; i++)
		{
			spaced += input.Substring(i, 1);
			if (i < input.Length - 1 && input.Substring(i, 1) != " ")
			{
				spaced += " ";
			}
		}
		return spaced;
	}
}
