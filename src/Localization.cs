/*
 * Builds localized string tables from two CSV resources, loaded once by the static constructor on
 * first use of the class. The language comes from Steam's UI language setting. Each CSV row adds
 * one value under its key, picked from the current language's column.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Feelings;
using System.Runtime.ConstrainedExecution;

public class Localization : MonoBehaviour {
    public static Language currentLanguage = Language.EN;

    [Header("Localization")]
    private static UnityEngine.TextAsset menusCSV;
    public static Dictionary<string, List<string>> loadedMenus = new Dictionary<string, List<string>>();
    private static UnityEngine.TextAsset overlaysCSV;
    public static Dictionary<string, List<string>> loadedOverlays = new Dictionary<string, List<string>>();

    static Localization() {
        menusCSV = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Localization/Menus");
        overlaysCSV = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Localization/Overlays");
        LoadLocalization();
    }

    public static Language GetLanguage() {
        // Maps Steam's language name to the enum. Any unlisted name falls back to EN.
        switch (SteamUtils.SteamUILanguage) {
            case "portuguese":
            case "brazilian":
                return Language.BRPT;
            case "schinese":
                return Language.CN;
            case "german":
                return Language.DE;
            case "english":
                return Language.EN;
            case "spanish":
            case "latam":
                return Language.ES;
            case "french":
                return Language.FR;
            case "italian":
                return Language.IT;
            case "koreana":
                return Language.KO;
            case "dutch":
                return Language.NL;
            case "russian":
                return Language.RU;
            case "tchinese":
                return Language.TC;
            case "turkish":
                return Language.TR;
            default:
                return Language.EN;
        }
    }
    
    private static void LoadLocalization() {
        currentLanguage = GetLanguage();

        LoadCSVintoDictionary(ref menusCSV, ref loadedMenus);
        LoadCSVintoDictionary(ref overlaysCSV, ref loadedOverlays);
    }

    private static void LoadCSVintoDictionary(ref UnityEngine.TextAsset csv, ref Dictionary<string, List<string>> dict) {
        string[,] values = CsvParser.Parse(csv);
        dict.Clear();

        // Row 0 is a header of language names; the loop finds the column whose header matches the
        // enum's name.
        int langIndex = 0;
        for(int i = 0; i < values.GetLength(1); i++) {
            if(values[0, i].Equals(currentLanguage.ToString())) {
                langIndex = i;
                break;
            }
        }

        for(int r = 1; r < values.GetLength(0); r++) {
            string key = values[r, 0];
            // Column 0 is the key and column 1 the value's position in that key's list.
            int listPosition = int.Parse(values[r, 1]);
            string value = values[r, langIndex];

            if(value.Length < 1) {
                // An empty cell for the chosen language falls back to column 2.
                value = values[r, 2];
            }

            if (!dict.ContainsKey(key)) {
                dict.Add(key, new List<string>());
            }

            // A position past the list's end appends. Otherwise the value is inserted there and
            // later entries shift: positions 0, 1, then 1 leave the third value at index 1.
            if(listPosition >= dict[key].Count) {
                dict[key].Add(value);
                continue;
            }

            dict[key].Insert(listPosition, value);
        }

        // Clears the caller's static field through ref once parsing is done.
        csv = null;
    }
}
