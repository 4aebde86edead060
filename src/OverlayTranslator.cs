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

	/// <summary>
	/// Lines beyond the loaded overlay count keep their scene text; a literal "\n" in the file
	/// becomes a line break.
	/// </summary>
	private void Start()
	{
		for (int i = 0; i < textObjects.Count; i++)
		{
			if (i >= Localization.loadedOverlays[fileName].Count)
			{
				break;
			}
			string text = Localization.loadedOverlays[fileName][i].Replace("\\n", "\n");
			// Text prefixed with [SP] is letter-spaced; the prefix itself is dropped.
			if (text.StartsWith("[SP]"))
			{
				text = SpaceOut(text.Substring("[SP]".Length));
			}
			textObjects[i].text = text;
		}
		ResizeFlourish();
	}

	private void ResizeFlourish()
	{
		Transform transform = base.transform.Find("GetItem");
		if ((bool)transform)
		{
			flourishLeft = transform.Find("Flourish Left");
			flourishRight = transform.Find("Flourish Right");
		}
		if ((bool)flourishLeft && (bool)flourishRight)
		{
			// Flourishes sit 300 units beyond each half of the first text's preferred width, so a
			// 400-wide title puts them at ±500.
			float num = textObjects[0].preferredWidth / 2f + 300f;
			Vector3 localPosition = flourishLeft.localPosition;
			Vector3 localPosition2 = flourishRight.localPosition;
			flourishLeft.localPosition = new Vector3(-1f * num, localPosition.y, localPosition.z);
			flourishRight.localPosition = new Vector3(num, localPosition2.y, localPosition2.z);
		}
	}

	/// <summary>
	/// Inserts a space after every non-space character except the last, so "AB C" becomes "A B C".
	/// </summary>
	private string SpaceOut(string input)
	{
		string text = string.Empty;
		for (int i = 0; i < input.Length; i++)
		{
			text += input.Substring(i, 1);
			if (i < input.Length - 1 && input.Substring(i, 1) != " ")
			{
				text += " ";
			}
		}
		return text;
	}
}
