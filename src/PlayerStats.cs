/*
 * Holds the player's lasting progress (inventory, songs, coins, NPC talk counters, fired triggers
 * and per-object saveable strings) on one scene object reached through the static Instance, and
 * turns it into and out of one text save file with three slots. Save gathers each section into a
 * '|'-joined string, stores it in allSaves at the saveFile slot and rewrites the whole file with
 * the volumes. Load reads the file through LoadAllSaves, splits the chosen slot and hands each
 * section to a matching StringTo method. Sections are found only by position, so their order must
 * match across Save, Load and LoadSlotData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
public class PlayerStats : MonoBehaviour
{
    /// <summary>
    /// Scene name and load position of the save point last used; because prevSavePoint is a field
    /// rather than a property, calling Set on it changes the stored value in place.
    /// </summary>
    public struct LastSave
    {
        public string scene { get; private set; }
        public Vector2 pos { get; private set; }

        /// <summary>
        /// Matches a SavePoint only when both the scene name and the load position are equal, using
        /// Unity's approximate Vector2 equality.
        /// </summary>
        public bool Equals(SavePoint sp)
        {
            return scene == sp.scene && pos == sp.loadPos;
        }

        public void Set(SavePoint sp)
        {
            scene = sp.scene;
            pos = sp.loadPos;
        }

        public void Set(string s, Vector2 p)
        {
            scene = s;
            pos = p;
        }
    }

    /// <summary>
    /// Contents for a brand-new save file: effects and music volume of 1 before the first '~', then
    /// three empty slots marked "null".
    /// </summary>
    private const string newSaveFile = "1,1~null~null~null";
    #region Fields
    // First Level
    public const string firstLevel = "PetesMindLevel";

    // Info/Misc Variables
    private Vector2 defaultSavePos = new Vector2(-.4f, 23.06f);

    // Inventory vars
    public List<string> inventory = new List<string>();
    /// <summary>
    /// Inventory entry that InventoryToString leaves out of the save text.
    /// </summary>
    private const string BRAINSTUFF = "brainStuff";
    /// <summary>
    /// Per-object save strings keyed by each ISaveable's identifier and written as key:value pairs,
    /// so keys and values must not contain ',', ':' or '|', which separate entries and save
    /// sections.
    /// </summary>
    public Dictionary<string, string> saveables = new Dictionary<string, string>();
    /// <summary>
    /// Items held only while near something; kept apart from inventory and not written by
    /// InventoryToString.
    /// </summary>
    public List<string> proximityInv = new List<string>();
    /// <summary>
    /// Inventory items restored on load by spawning a prefab; InventoryToString marks them with a
    /// "!!" prefix.
    /// </summary>
    private List<string> prefabbedItems = new List<string>();
    
    // Soundtrack vars
    public int coins;
    public const int totalSongs = 5;
    /// <summary>
    /// Count of true entries in songCollection, kept in step by UnlockSong and StringToCardData.
    /// </summary>
    public int songsLearned;
    public bool[] songCollection = new bool[totalSongs];

    // Pickup vars
    public List<int> songsOwed = new List<int>();

    // Npc Interact vars
    public Dictionary<string, int> npcTalk = new Dictionary<string, int>();

    // Saving Data
    public LastSave prevSavePoint;
    /// <summary>
    /// Play time in seconds carried over from the loaded slot; Save adds the time since
    /// inGameStartTime to it.
    /// </summary>
    public int inGameTime;
    public int inGameStartTime;

    // Gameplay Data
    public bool hasDied;
    public bool hasTakenDamage;

    /// <summary>
    /// Keys of triggers already fired, each built from the scene index and the trigger's start
    /// position as index/x/y.
    /// </summary>
    internal List<string> activatedSceneTriggers = new List<string>();
    #endregion
    #region Properties
    private static bool p_inDialogue = false;

    /// <summary>
    /// Setting true also halts the player's movement modifiers before the flag changes; setting
    /// false only clears the flag.
    /// </summary>
    public static bool inDialogue
    {
        set {
            if (value) {
                NewPlayer.Instance.StopMovementModifiers();
            }
            p_inDialogue = value;
        }
        get {
            return p_inDialogue;
        }
    }

    /// <summary>
    /// Looks up the scene's PlayerStats on first use and caches it; Unity's null check also makes a
    /// destroyed instance be searched for again.
    /// </summary>
    public static PlayerStats Instance {
        get {
            if (!instance) {
                instance = FindObjectOfType<PlayerStats>();
            }
            return instance;
        }
    }
    #endregion
    void Awake()
    {
        // Scene time when counting starts, so Save can add Time.time minus this value to
        // inGameTime.
        inGameStartTime = (int)Time.time;
    }
    #region NPC Talk
    /// <summary>
    /// Registers an unseen NPC at 0 before returning, so even reading adds an entry.
    /// </summary>
    public int GetTalk(string name)
    {
        if (!npcTalk.ContainsKey(name)) {
            npcTalk.Add(name, 0);
        }
        return npcTalk[name];
    }

    /// <summary>
    /// Starts a new name at 0 before adding i; a negative i lowers the counter.
    /// </summary>
    public void IncTalk(string name, int i)
    {
        if (!npcTalk.ContainsKey(name)) {
            npcTalk.Add(name, 0);
        }
        npcTalk[name] += i;
    }

    /// <summary>
    /// Sets the counter to -1 whether or not the NPC was known; unlike 0, this value is kept by
    /// NpcTalkToString.
    /// </summary>
    public void EndTalk(string name)
    {
        if (!npcTalk.ContainsKey(name)) {
            npcTalk.Add(name, -1);
        } else {
            npcTalk[name] = -1;
        }
    }
    #endregion
    #region Inventory
    /// <summary>
    /// Adds to the main inventory, then lets the item object run its own add logic.
    /// </summary>
    public void AddItem(string itemName, InventoryItem item, bool prefabbedItem)
    {
        AddItem(itemName, false, prefabbedItem);
        item.OnItemAdd();
    }

    /// <summary>
    /// An item already in the chosen list is ignored, so no list gets duplicates; a proximity item
    /// still records prefab status and grants its ability like a normal one.
    /// </summary>
    public void AddItem(string item, bool proximity = false, bool prefabbedItem = false)
    {
        if ((inventory.Contains(item) && proximity == false) || (proximityInv.Contains(item) && proximity == true)) {
            return;
        }
        if (proximity == false) {
            inventory.Add(item);
        } else {
            proximityInv.Add(item);
        }
        if (prefabbedItem) {
            prefabbedItems.Add(item);
        }
        AddNewAbility(item);
    }

    /// <summary>
    /// Turns known item names into player abilities and shows the matching cosmetic; any other name
    /// changes nothing. StringToInventory repeats this mapping when loading, so a new ability needs
    /// both places.
    /// </summary>
    private void AddNewAbility(string item)
    {
        switch (item) {
        case "sword":
            NewPlayer.Instance.hasSword = true;
            NewPlayer.Instance.GetComponent<PlayerCosmetics>().SetSword(true);
            break;
        case "sharpened":
            NewPlayer.Instance.swordSharpened = true;
            break;
        case "gauntlets":
            NewPlayer.Instance.hasGauntlets = true;
            NewPlayer.Instance.GetComponent<PlayerCosmetics>().SetGloves(true);
            break;
        case "skateboard":
            NewPlayer.Instance.hasSkateBoard = true;
            NewPlayer.Instance.GetComponent<PlayerCosmetics>().SetSkateboard(true);
            break;
        case "glider":
            NewPlayer.Instance.hasGlider = true;
            break;
        }
    }

    /// <summary>
    /// With proximity true only the proximity list is touched; otherwise the item leaves the
    /// inventory and its prefab mark, and takeFromBird also calls Bird.Instance.RemoveObject(true).
    /// </summary>
    public void RemoveItem(string item, bool proximity = false, bool takeFromBird = false)
    {
        if (proximity == true) {
            if (proximityInv.Contains(item)) {
                proximityInv.Remove(item);
            }
            return;
        }
        if (inventory.Contains(item)) {
            inventory.Remove(item);
        }
        if (prefabbedItems.Contains(item)) {
            prefabbedItems.Remove(item);
        }
        if(takeFromBird) {
            Bird.Instance.RemoveObject(true);
        }
    }

    /// <summary>
    /// True when the item is in either list.
    /// </summary>
    public bool GetItem(string item)
    {
        return inventory.Contains(item) || proximityInv.Contains(item);
    }
    #endregion
    #region Trigger Memory
    /// <summary>
    /// A trigger's first activation records its key; if the key is already recorded, the trigger's
    /// object is switched off unless it is visual. Example: a trigger starting at (12.5, -4) in the
    /// fourth scene of FadeLoader.scenes gets the key "3/12.5/-4".
    /// </summary>
    public static void AddTrigger(Trigger t)
    {
        if (!Instance) {
            return;
        }
        string scene = FadeLoader.scenes.IndexOf(FadeLoader.fl.activeScene) + "/" + t.startPos.x + "/" + t.startPos.y;
        if (!Instance.activatedSceneTriggers.Contains(scene)) {
            Instance.activatedSceneTriggers.Add(scene);
        } else {
            if (!t.isVisual) {
                t.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Checks the same key AddTrigger builds; false when no PlayerStats exists or nothing is
    /// recorded yet.
    /// </summary>
    public static bool FindTrigger(Trigger t)
    {
        if (!Instance) {
            return false;
        }
        if (Instance.activatedSceneTriggers.Count < 1) {
            return false;
        }
        string scene = FadeLoader.scenes.IndexOf(FadeLoader.fl.activeScene) + "/" + t.startPos.x + "/" + t.startPos.y;
        return Instance.activatedSceneTriggers.Contains(scene);
    }
    #endregion
    #region Saveable
    /// <summary>
    /// Finds the root object named after the active scene and stores the data of each ISaveable
    /// below it, inactive ones included, replacing earlier entries with the same identifier.
    /// </summary>
    public static void SaveSceneSaveables()
    {
        ISaveable[] saveables = GameObject.Find(FadeLoader.fl.activeScene).GetComponentsInChildren<ISaveable>(true);
        for (int i = 0; i < saveables.Length; ++i) {
            Instance.SaveSaveable(saveables[i].GetIdentifier(), saveables[i].SaveData());
        }
    }

    public void SaveSaveable(string identifier, string content)
    {
        if (saveables.ContainsKey(identifier)) {
            saveables[identifier] = content;
        } else {
            saveables.Add(identifier, content);
        }
    }

    /// <summary>
    /// Pushes stored data back into each ISaveable under the active scene's root; objects with no
    /// stored entry are left as they are.
    /// </summary>
    public static void LoadSceneSaveables()
    {
        ISaveable[] saveables = GameObject.Find(FadeLoader.fl.activeScene).GetComponentsInChildren<ISaveable>(true);
        for (int i = 0; i < saveables.Length; ++i) {
            if (Instance.saveables.ContainsKey(saveables[i].GetIdentifier())) {
                saveables[i].LoadData(Instance.saveables[saveables[i].GetIdentifier()]);
            }
        }
    }

    public void DeleteSaveable(string identifier)
    {
        saveables.Remove(identifier);
    }
    #endregion

    #region Save/Load
    /// <summary>
    /// The guard keeps a song already owned from being counted twice; song must lie between 0 and
    /// totalSongs - 1.
    /// </summary>
    public void UnlockSong(int song)
    {
        if (songCollection[song]) {
            return;
        }
        songCollection[song] = true;
        songsLearned++;
    }

    /// <summary>
    /// Clears all progress and sets max health to 4; prevSavePoint, play time, hasDied and
    /// hasTakenDamage are left unchanged.
    /// </summary>
    public void ResetProgress()
    {
        songsLearned = 0;
        songCollection = new bool[totalSongs];
        inventory.Clear();
        saveables.Clear();
        proximityInv.Clear();
        prefabbedItems.Clear();
        NewPlayer.Instance.maxHealth = 4;
        Instance.coins = 0;
        npcTalk.Clear();
        activatedSceneTriggers.Clear();

    }

    /// <summary>
    /// Writes the new-file contents through InnocentFile.Frown only when data.sav is absent from
    /// Application.dataPath, so an existing file is never overwritten here.
    /// </summary>
    public static void CreateSave()
    {
        if (!File.Exists(Application.dataPath + "/data.sav")) {
            StreamWriter f = new StreamWriter(Application.dataPath + "/data.sav", false);
            f.Write(InnocentFile.Frown(newSaveFile));
            f.Close();
        }
    }

    /// <summary>
    /// Empties one slot by marking it "null" and rewrites the whole file, since the volumes and all
    /// three slots share it; allSaves must already be filled by LoadAllSaves.
    /// </summary>
    public static void DeleteSave(int index)
    {
        allSaves[index] = "null";
        WriteSaveToFile();
    }

    public static void Save()
    {
        FadeLoader.ShowSaving();
        // Songs picked up since the last save are granted only now.
        for (int i = 0; i < Instance.songsOwed.Count; ++i) {
            Instance.UnlockSong(Instance.songsOwed[i]);
        }
        Instance.songsOwed.Clear();
        // assemble save text
        SaveSceneSaveables();

        // Falls back to the first level's default position when no save point was ever set.
        if (Instance.prevSavePoint.scene == null || Instance.prevSavePoint.scene.Length < 1) {
            Instance.SetDefaultSavePoint();
        }
        // The scene is stored as its index in FadeLoader.scenes, not by name.
        string SCENE = FadeLoader.scenes.IndexOf(Instance.prevSavePoint.scene).ToString();
        // Scene section fields: scene index, two-digit cosmetic, x, y, then died, damaged, max
        // health and coins from DamageDataToString.
        string SCENE_POS = SCENE + "," + CosmeticsToString() + "," + Instance.prevSavePoint.pos.x + "," + Instance.prevSavePoint.pos.y + "," + DamageDataToString();
        
        // Slot summary read by LoadSlotData: month.day.two-digit year, total play seconds, scene
        // index.
        string SLOT_DATA = System.DateTime.Today.Month.ToString() + "." + System.DateTime.Today.Day.ToString() + "." + System.DateTime.Today.Year.ToString().Substring(2);
        // Example: 600 loaded seconds, counting started at 10 and saving at 130 gives 720.
        SLOT_DATA += "," + (Instance.inGameTime + (int)Time.time - Instance.inGameStartTime).ToString();
        SLOT_DATA += "," + SCENE;

        // Seven sections in fixed order: songs and cards, inventory, NPC talk, triggers, scene,
        // slot summary, saveables; Load needs all seven.
        string SAVE = SongsAndCardsToString() + "|" + InventoryToString() + "|" + NpcTalkToString() + "|" + SceneTriggersToString()
                    + "|" + SCENE_POS + "|" + SLOT_DATA
                    + "|" + SaveablesToString();

        allSaves[saveFile] = SAVE;

        WriteSaveToFile();
    }

    public static void WriteSaveToFile()
    {
        // Volumes are written with one decimal, so 0.66 becomes "0.7".
        string effectsVolume = AudioPool.effectsVolume.ToString("F1");
        string musicVolume = AudioPool.musicVolume.ToString("F1");
        StreamWriter f = new StreamWriter(Application.dataPath + "/data.sav", false);
        // Volumes and the three slots are joined by '~' and passed through InnocentFile.Frown
        // before writing.
        string data = effectsVolume + "," + musicVolume + "~"
                      + allSaves[0] + "~" + allSaves[1] + "~" + allSaves[2];
        f.Write(InnocentFile.Frown(data));
        f.Close();
    }

    private void SetDefaultSavePoint()
    {
        prevSavePoint.Set(firstLevel, defaultSavePos);
    }

    private static string CosmeticsToString()
    {
        // Pads to at least two digits, so cosmetic 7 becomes "07".
        int curCos = NewPlayer.Instance.GetComponent<PlayerCosmetics>().equippedCosmetic;
        string str = string.Empty;
        if (curCos < 10) {
            str += "0";
        }
        str += curCos.ToString();
        return str;
    }

    /// <summary>
    /// Skips empty names and brainStuff and prefixes prefabbed items with "!!"; for example, sword
    /// plus a prefabbed lamp gives "sword,!!lamp".
    /// </summary>
    private static string InventoryToString()
    {
        string output = string.Empty;
        for (int i = 0; i < Instance.inventory.Count; i++) {
            if (Instance.inventory[i] == string.Empty || Instance.inventory[i] == BRAINSTUFF) {
                continue;
            }
            if (Instance.prefabbedItems.Contains(Instance.inventory[i])) {
                output += "!!";
            }
            output += Instance.inventory[i];
            if (i < Instance.inventory.Count - 1) {
                output += ",";
            }
        }
        return output;
    }

    /// <summary>
    /// Writes name:count pairs and leaves out NPCs whose counter is 0; an ended talk (-1) is kept.
    /// </summary>
    private static string NpcTalkToString()
    {
        string output = string.Empty;
        List<string> names = new List<string>(Instance.npcTalk.Keys);
        for (int i = 0; i < names.Count; ++i) {
            if (Instance.npcTalk[names[i]] == 0) {
                continue;
            }
            output += names[i] + ":" + Instance.npcTalk[names[i]];
            if (i < names.Count - 1) {
                output += ",";
            }
        }
        return output;
    }

    /// <summary>
    /// Joins trigger keys with commas in list order.
    /// </summary>
    private static string SceneTriggersToString()
    {
        string output = string.Empty;
        for (int i = 0; i < Instance.activatedSceneTriggers.Count; ++i) {
            output += Instance.activatedSceneTriggers[i];
            if (i < Instance.activatedSceneTriggers.Count - 1) {
                output += ",";
            }
        }
        return output;
    }

    /// <summary>
    /// Songs become a bitmask written with at least two digits, followed by one 0/1 character per
    /// coma card in GameMaster order. Example: songs 0 and 2 owned give 1+4 = 5, written "05"; with
    /// the first card owned and the second not, the result is "0510".
    /// </summary>
    private static string SongsAndCardsToString()
    {
        int songBools = 0;
        for (int i = 0; i < totalSongs; ++i) {
            if (Instance.songCollection[i]) {
                songBools += 1 << i;
            }
        }
        string songString = songBools.ToString();
        if (songBools < 10) {
            songString = "0" + songString;
        }
        List<string> cardbool = new List<string>();
        foreach (ComaCard c in GameMaster.Instance.comaCards) {
            if (!c.owned) {
                cardbool.Add("0");
            } else {
                cardbool.Add("1");
            }
        }
        for (int i = 0; i < cardbool.Count; ++i) {
            songString += cardbool[i];
        }
        return songString;
    }

    /// <summary>
    /// Writes key:value pairs joined by commas in dictionary order.
    /// </summary>
    private static string SaveablesToString()
    {
        string output = string.Empty;
        foreach (string key in Instance.saveables.Keys) {
            if (output != string.Empty) {
                output += ",";
            }
            output += key + ":" + Instance.saveables[key];
        }
        return output;
    }

    /// <summary>
    /// Four comma fields: died flag, damaged flag, max health, coins.
    /// </summary>
    private static string DamageDataToString()
    {
        string dat = string.Empty;
        dat += Instance.hasDied ? "1," : "0,";
        dat += Instance.hasTakenDamage ? "1," : "0,";
        dat += NewPlayer.Instance.maxHealth + ",";
        dat += Instance.coins.ToString();
        return dat;
    }

    /// <summary>
    /// Reads the file only while allSaves holds fewer than three slots (it starts with one), so
    /// later calls reuse the loaded slots. With more than three '~' parts, the first part is
    /// volumes and the next three are slots; otherwise default volumes are used, and anything short
    /// of three slots becomes three "null" slots.
    /// </summary>
    public static void LoadAllSaves()
    {
        if (allSaves.Length < 3) {
            string TEXT = string.Empty;
            CreateSave();
            StreamReader f = new StreamReader(Application.dataPath + "/data.sav");
            TEXT = f.ReadLine();
            f.Close();
            TEXT = InnocentFile.Smile(TEXT);
            if (TEXT != null) {
                string[] dat = TEXT.Split('~');
                if (dat.Length > 3) {
                    SetVolumes(dat[0]);
                    allSaves = new string[] { dat[1], dat[2], dat[3] };
                } else {
                    SetVolumes("1,1");
                    allSaves = dat;
                }
            }
            if (allSaves.Length < 3) {
                allSaves = new string[] { "null", "null", "null" };
            }
        }
    }

    /// <summary>
    /// Missing or unparsable parts fall back to 1; for example, "0.5," sets effects to 0.5 and
    /// music to 1.
    /// </summary>
    private static void SetVolumes(string data)
    {
        string[] dat = data.Split(',');
        float eff = 1f;
        float mus = 1f;
        if (dat[0].Length > 0) {
            eff = float.TryParse(dat[0], out eff) ? eff : 1f;
        }
        if (dat.Length > 1 && dat[1].Length > 0) {
            mus = float.TryParse(dat[1], out mus) ? mus : 1f;
        }
        AudioPool.effectsVolume = eff;
        AudioPool.musicVolume = mus;
    }

    /// <summary>
    /// Returns date, play hours with one decimal and scene index for a slot menu; a slot with fewer
    /// than six sections yields empty strings and scene "-1". Example: 5400 seconds gives "1.5".
    /// </summary>
    public static string[] LoadSlotData(int index)
    {
        string[] dat = new string[3];
        string[] files = allSaves[index].Split('|');
        if (files.Length < 6) {
            dat[0] = string.Empty;
            dat[1] = string.Empty;
            dat[2] = "-1";
            return dat;
        }
        string[] data = files[5].Split(',');
        dat[0] = data[0];
        float secs = 0f;
        secs = float.TryParse(data[1], out secs) ? secs : 0f;
        dat[1] = (secs / 3600f).ToString("F1");
        dat[2] = data[2];
        return dat;
    }

    /// <summary>
    /// With scene true, only the saved scene (or the first level for an empty slot) is loaded
    /// before returning. With scene false, the player is placed at the saved point and, unless
    /// preserveObjects is set, every section is restored before scene saveables are reapplied. An
    /// empty or short slot only resets cards and songs and refreshes abilities from the current
    /// inventory.
    /// </summary>
    public static void Load(bool scene, bool preserveObjects = false)
    {
        LoadAllSaves();
        string[] files = allSaves[saveFile].Split('|');
        if (files[0] == "null" || files.Length < 7) {
            if (scene) {
                LoadScene.Load(firstLevel, false, false, false);
                files[0] = "null";
            }
            StringToCardData(string.Empty);
            if (Instance) {
                StringToInventory(string.Empty);
            }
            return;
        }
        if (files[4].Length > 0) {
            LoadSceneFromFile(files[4], scene, preserveObjects);
        }
        if (scene) {
            return;
        }
        if (!preserveObjects) {
            StringToCardData(files[0]);
            StringToInventory(files[1]);
            StringToNpcTalk(files[2]);
            StringToTriggers(files[3]);
            StringToSlotData(files[5]);
            StringToSaveables(files[6]);
        }
        LoadSceneSaveables();
    }

    private static void StringToInventory(string input)
    {
        // The list is built with the markers removed, but the original text is still checked for
        // "!!name" to find which items to spawn.
        string raw = input.Replace("!!", string.Empty);
        List<string> items = new List<string>(raw.Split(','));
        for (int i = 0; i < items.Count; i++) {
            if (items[i] != string.Empty) {
                Instance.inventory.Add(items[i]);
            }
        }
        for (int i = 0; i < Instance.inventory.Count; ++i) {
            // Each prefabbed item is spawned from Resources at PrefabItems/<name> and set up
            // through OnInstantiate.
            if (Array.IndexOf(input.Split(','), "!!" + Instance.inventory[i]) > -1) {
                Instance.prefabbedItems.Add(Instance.inventory[i]);
                string itemPath = "PrefabItems/" + Instance.inventory[i];
                GameObject g = Instantiate(Resources.Load<GameObject>(itemPath));
                InventoryItem inv = g.GetComponent<InventoryItem>();
                inv.OnInstantiate();
            }
        }
        // Ability flags are set from the whole inventory, so abilities for items not held are
        // switched off.
        NewPlayer.Instance.hasSword = Instance.inventory.Contains("sword");
        NewPlayer.Instance.GetComponent<PlayerCosmetics>().SetSword(NewPlayer.Instance.hasSword);
        NewPlayer.Instance.swordSharpened = Instance.inventory.Contains("sharpened");
        NewPlayer.Instance.hasGauntlets = Instance.inventory.Contains("gauntlets");
        NewPlayer.Instance.GetComponent<PlayerCosmetics>().SetGloves(NewPlayer.Instance.hasGauntlets);
        NewPlayer.Instance.hasSkateBoard = Instance.inventory.Contains("skateboard");
        NewPlayer.Instance.GetComponent<PlayerCosmetics>().SetSkateboard(NewPlayer.Instance.hasSkateBoard);
        NewPlayer.Instance.hasGlider = Instance.inventory.Contains("glider");
    }

    /// <summary>
    /// Replaces the dictionary; parts not in name:count form are skipped, and an unparsable count
    /// becomes 1.
    /// </summary>
    private static void StringToNpcTalk(string input)
    {
        string[] names = input.Split(',');
        Instance.npcTalk = new Dictionary<string, int>();
        for (int i = 0; i < names.Length; ++i) {
            string[] data = names[i].Split(':');
            if (data.Length != 2) {
                continue;
            }
            int talk = 1;
            talk = int.TryParse(data[1], out talk) ? talk : 1;
            Instance.npcTalk.Add(data[0], talk);
        }
    }

    private static void StringToTriggers(string input)
    {
        // The saved list replaces the current one, then OnEnable runs again on each active
        // Trigger.
        Instance.activatedSceneTriggers = new List<string>(input.Split(','));
        Trigger[] trigs = FindObjectsOfType<Trigger>();
        for (int i = 0; i < trigs.Length; ++i) {
            trigs[i].OnEnable();
        }
    }

    /// <summary>
    /// Only play time is read; the date and scene index serve LoadSlotData.
    /// </summary>
    private static void StringToSlotData(string input)
    {
        string[] dat = input.Split(',');
        int.TryParse(dat[1], out Instance.inGameTime);
    }

    /// <summary>
    /// Parses scene index, cosmetic and position, plus the later fields when present; a missing
    /// later field keeps the current value. An out-of-range index is clamped and logged, so 9 with
    /// five scenes loads the last scene.
    /// </summary>
    private static void LoadSceneFromFile(string input, bool scene, bool preserveObjects = false)
    {
        string[] dat = input.Split(',');
        int sceneNum = 0;
        sceneNum = int.TryParse(dat[0], out sceneNum) ? sceneNum : 0;
        float posX = 0f;
        posX = float.TryParse(dat[2], out posX) ? posX : 0f;
        float posY = 0f;
        posY = float.TryParse(dat[3], out posY) ? posY : 0f;
        int safeSceneNum = Mathf.Clamp(sceneNum, 0, FadeLoader.scenes.Count - 1);

        if (safeSceneNum != sceneNum) {
            Debug.LogError("Invalid scene in save file: " + sceneNum);
        }

        if (scene) {
            // The player state below is applied only on the pass with scene false.
            LoadScene.Load(FadeLoader.scenes[safeSceneNum], true, preserveObjects);
        } else {
            Instance.prevSavePoint.Set(FadeLoader.scenes[safeSceneNum], new Vector2(posX, posY));
            NewPlayer.Instance.Teleport(new Vector2(posX, posY));
            if (Bird.Instance && Bird.Instance.free) {
                Bird.Instance.transform.position = NewPlayer.Instance.transform.position;
            }
            NewPlayer.Instance.GetComponent<PlayerCosmetics>().LoadCosmetic(dat[1]);
            int boolInt = 1;
            if (dat.Length >= 5) {
                int.TryParse(dat[4], out boolInt);
                Instance.hasDied = boolInt == 1 ? true : false;
            }
            if (dat.Length >= 6) {
                int.TryParse(dat[5], out boolInt);
                Instance.hasTakenDamage = boolInt == 1 ? true : false;
            }
            if (dat.Length >= 7) {
                boolInt = 5;
                int.TryParse(dat[6], out boolInt);
                NewPlayer.Instance.maxHealth = boolInt;
            }
            if (dat.Length >= 8) {
                boolInt = 0;
                int.TryParse(dat[7], out boolInt);
                Instance.coins = boolInt;
            }
        }
    }
    private static void StringHealthToInt(string input)
    {
        NewPlayer.Instance.maxHealth = int.Parse(input);
    }
    private static void StringCoinsToInt(string input)
    {
        Instance.coins = int.Parse(input);
    }

    /// <summary>
    /// Slot index in allSaves used by Save and Load.
    /// </summary>
    public static int saveFile = 0;
    /// <summary>
    /// Starts with one entry so LoadAllSaves can tell the file has not been read yet.
    /// </summary>
    private static string[] allSaves = new string[1];

    /// <summary>
    /// The first two characters are the song bitmask and each later character is one card flag;
    /// cardChecks[0] holds the mask, so card k reads cardChecks[k + 1].
    /// </summary>
    private static void StringToCardData(string input)
    {
        Debug.Log("Loading card data.");
        List<string> cardChecks = new List<string>();
        if (input.Length < 1) {
            input = string.Empty;
            // Empty input stands for nothing owned: enough zeros for the mask and every card.
            for (int i = 0; i < GameMaster.Instance.comaCards.Count + 4; ++i) {
                input += "0";
            }
        }
        cardChecks.Add(input.Substring(0, 2));
        for (int i = 2; i < input.Length; ++i) {
            cardChecks.Add(input.Substring(i, 1));
        }
        if (GameMaster.Instance.comaCards.Count < 1) {
            GameMaster.Instance.LoadComaCards();
        }
        for (int i = 1; i < GameMaster.Instance.comaCards.Count + 1; ++i) {
            // Cards beyond the saved string count as not owned.
            if (i >= cardChecks.Count || cardChecks[i] == "0") {
                GameMaster.Instance.comaCards[i - 1].owned = false;
            } else if (cardChecks[i] == "1") {
                GameMaster.Instance.comaCards[i - 1].owned = true;
            }
        }
        if (!Instance) {
            return;
        }

        // Example: mask "05" sets songs 0 and 2 and gives songsLearned 2.
        int songBools = 0;
        Instance.songsLearned = 0;
        int.TryParse(cardChecks[0], out songBools);
        for (int i = 0; i < totalSongs; ++i) {
            bool v = ((songBools & (1 << i)) > 0);
            if (v) {
                Instance.songsLearned++;
            }
            Instance.songCollection[i] = v;
        }
    }

    /// <summary>
    /// Adds each key:value pair to saveables, skipping parts without ':'.
    /// </summary>
    private static void StringToSaveables(string input)
    {
        string[] saveables = input.Split(',');
        if (saveables.Length < 1) {
            return;
        }
        for (int i = 0; i < saveables.Length; ++i) {
            string[] sv = saveables[i].Split(':');
            if (sv.Length < 2) {
                continue;
            }
            Instance.saveables.Add(sv[0], sv[1]);
        }
    }

    #endregion
    private static PlayerStats instance = null;
}
