using System.Collections.Generic;
using UnityEngine;

public class Subtitles : MonoBehaviour
{
	[SerializeField]
	private TextAsset subtitlesCSV;

	public Dictionary<int, string> subDict { get; private set; }

	private void Start()
	{
		GetSubs();
	}

	private void GetSubs()
	{
		subDict = new Dictionary<int, string>();
		string[,] array = CsvParser.Parse(subtitlesCSV);
		// Falls back to column 1 when the current language has no header column.
		int num = 1;
		for (int i = 0; i < array.GetLength(1); i++)
		{
			if (array[0, i].Equals(Localization.currentLanguage.ToString()))
			{
				num = i;
				break;
			}
		}
		for (int j = 1; j < array.GetLength(0); j++)
		{
			int result = -1;
			if (!int.TryParse(array[j, 0], out result))
				result = -1;
			string text = array[j, num];
			// Empty cells reuse column 1's text; rows with a non-numeric id are skipped, and a
			// duplicate id throws.
			if (text.Length < 1)
			{
				text = array[j, 1];
			}
			if (result != -1)
			{
				subDict.Add(result, text.Replace("\\n", "\n"));
			}
		}
	}
}
