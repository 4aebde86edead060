// Stand-in for Steamworks.NET, written for this project. No Steam client is involved: the UI language
// comes from the host's setting (Engine.SteamLanguage) and achievements are kept in memory.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks {
    public static class SteamUtils {
        public static string SteamUILanguage => string.IsNullOrEmpty(Engine.SteamLanguage) ? "english" : Engine.SteamLanguage;
    }

    public static class SteamUserStats {
        static readonly HashSet<string> unlocked = new HashSet<string>();

        /// <summary>Not part of Steamworks: the achievements unlocked so far.</summary>
        public static IReadOnlyCollection<string> Unlocked => unlocked;
        /// <summary>Not part of Steamworks: forgets every unlocked achievement, for a fresh run.</summary>
        public static void ResetAll() { unlocked.Clear(); }

        public static bool SetAchievement(string pchName) {
            if (string.IsNullOrEmpty(pchName)) return false;
            unlocked.Add(pchName);
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved) {
            pbAchieved = pchName != null && unlocked.Contains(pchName);
            return !string.IsNullOrEmpty(pchName);
        }

        public static bool StoreStats() => true;
    }
}
