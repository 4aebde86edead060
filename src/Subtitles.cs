/*
 * Builds a map from an integer key to subtitle text out of a CSV asset at Start, taking the column
 * whose header matches the current language.
 */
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
		string[,] values = CsvParser.Parse(subtitlesCSV);
		// Falls back to column 1 when no header matches. Empty cells in the chosen column also
		// fall back to column 1.
		int langIndex = 1;
		for (int i = 0; i < values.GetLength(1); i++)
		{
			if (values[0, i].Equals(Localization.currentLanguage.ToString()))
			{
				langIndex = i;
				break;
			}
		}
		for (int j = 1; j < values.GetLength(0); j++)
		{
			// Rows whose first cell is not an integer are skipped. A repeated key makes Add throw.
			int second = -1;
			if (!int.TryParse(values[j, 0], out second))
				second = -1;
			string line = values[j, langIndex];
			if (line.Length < 1)
			{
				line = values[j, 1];
			}
			if (second != -1)
			{
				subDict.Add(second, line.Replace("\\n", "\n"));
			}
		}
	}
}
