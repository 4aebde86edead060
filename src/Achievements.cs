using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Unlocks Steam achievements. Its object is the one FadeLoader.RestartAll keeps, so it lives for
/// the whole run; copies brought by later scenes destroy themselves.
/// </summary>
public class Achievements : MonoBehaviour {

    // The names are the Steam achievement names.
    public enum ID {
        BeatAdventurePlus,
        CatchEmAll,
        Cheater,
        ComaGod,
        ComaKing,
        DetectivePete,
        DrDestroyer,
        FlutressFanatic,
        MondraMaster,
        SnakeCharmer,
        SpeedDemon
    }

    private static Achievements instance;
    private static List<ID> unlocked = new List<ID>();

    void Awake() {
        if (instance && instance != this) {
            Destroy(gameObject);
        } else {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Sets the achievement on Steam once; one Steam already reports as achieved is not set again.
    /// </summary>
    public static void Unlock(ID id) {
        if (unlocked.Contains(id)) {
            return;
        }
        string name = id.ToString();
        bool achieved;
        if (SteamUserStats.GetAchievement(name, out achieved) && achieved) {
            unlocked.Add(id);
            return;
        }
        if (SteamUserStats.SetAchievement(name)) {
            unlocked.Add(id);
            SteamUserStats.StoreStats();
        }
    }
}
