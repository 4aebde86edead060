/*
 * Walks the text one character at a time, building each cell in a single StringBuilder and each
 * row in a list, then copies every row into a rectangular array as wide as the longest row. Empty
 * text gives a 0 by 0 array.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads comma-separated text into [row, column]. Quoted cells may hold commas, line breaks and
/// doubled quotes; blank lines are skipped and short rows are padded with empty cells.
/// </summary>
public static class CsvParser {
    public static string[,] Parse(TextAsset csv) {
        string text = csv.text;
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;
        bool lineStarted = false;

        for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            if (quoted) {
                // Inside quotes a doubled quote adds one quote and skips the second, while a lone
                // quote only ends the quoting; later characters join the same cell, so a"b"c reads
                // as abc.
                if (c != '"') {
                    cell.Append(c);
                } else if (i + 1 < text.Length && text[i + 1] == '"') {
                    cell.Append('"');
                    i++;
                } else {
                    quoted = false;
                }
                continue;
            }

            if (c == '\r' || c == '\n') {
                // A \r\n pair is taken as one break, so Windows line endings end the row once.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') {
                    i++;
                }
                // Any character sets lineStarted, even a comma or a space, so a line holding just
                // "," still gives a row of two empty cells.
                if (lineStarted) {
                    row.Add(cell.ToString());
                    rows.Add(row);
                }
                row = new List<string>();
                cell.Length = 0;
                lineStarted = false;
                continue;
            }

            lineStarted = true;
            if (c == '"') {
                quoted = true;
            } else if (c == ',') {
                row.Add(cell.ToString());
                cell.Length = 0;
            } else {
                cell.Append(c);
            }
        }
        // The last line counts even without a newline after it.
        if (lineStarted) {
            row.Add(cell.ToString());
            rows.Add(row);
        }

        // Rows of 3 cells and 1 cell give a 2 by 3 array, with the second row padded by two empty
        // strings.
        int columns = 0;
        for (int r = 0; r < rows.Count; r++) {
            columns = Mathf.Max(columns, rows[r].Count);
        }

        string[,] values = new string[rows.Count, columns];
        for (int r = 0; r < rows.Count; r++) {
            for (int c = 0; c < columns; c++) {
                values[r, c] = c < rows[r].Count ? rows[r][c] : string.Empty;
            }
        }
        return values;
    }
}
