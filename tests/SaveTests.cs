/*
 * Checks saving, loading and scene flow through the title, the loading screen and the first level.
 * Tests read saves straight from data.sav: Slot passes the file text through InnocentFile.Smile,
 * splits it on '~', skips the first part and splits the chosen slot on '|'. NewRun resets the
 * engine, reconfigures the scenes and resets statics in the game assembly, so only the save file
 * carries state into a second run. Until steps 60 frames per simulated second until its condition
 * holds or time runs out, then asserts the condition.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SaveTests : GameTest {
    static string Active => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Slot 0 is the second '~' part, because the first part holds the volume settings. The slot is
    /// then split into its '|' fields.
    /// </summary>
    static string[] Slot(int i) => InnocentFile.Smile(File.ReadAllText(Application.dataPath + "/data.sav")).Split('~')[i + 1].Split('|');

    void NewRun() {
        Engine.Reset();
        GameScenes.Configure(dataDir);
        ResetStatics(typeof(GameMaster).Assembly);
    }

    /// <summary>
    /// The default of 10 seconds allows 600 frames. The final assert makes a timeout fail the test
    /// instead of passing silently.
    /// </summary>
    static void Until(System.Func<bool> done, float seconds = 10) {
        for (int i = 0; i < seconds * 60 && !done(); i++) Engine.Step();
        Assert.True(done());
    }

    /// <summary>The first level with one wearable cosmetic and a trigger remembered in the save.</summary>
    static void LevelWithMemory() {
        // Replaces the first level's builder. Tests call this again after NewRun, which resets the
        // engine.
        Engine.SceneBuilders[GameScenes.FirstLevel] = () => {
            GameScenes.BuildLevel();
            Object.FindObjectOfType<PlayerCosmetics>().cosmetics.Add(new PlayerCosmetics.Cosmetic { cosmeticType = PlayerCosmetics.Cosmetic.CosmeticType.None });
            GameObject t = GameScenes.Go("Memory", GameObject.Find(GameScenes.FirstLevel).transform);
            t.transform.position = GameScenes.StartPos;
            // Marks this trigger with the NewSave refresh, at the start position. The save test
            // expects it inactive after the first load and still inactive after reloading from the
            // save.
            GameScenes.Add<Trigger>(t, "refresh", TriggerRefresh.NewSave, "triggerRange", 1f);
        };
    }

    /// <summary>
    /// After the two menu Return presses, the loading bar is partway at 0.5 s and full at 1.7 s,
    /// with its image mid-fade. The first level follows within two seconds, fading in, with the
    /// player at the start x and save file 0 chosen.
    /// </summary>
    [Fact]
    public void J4_AnEmptySlotStartsTheFirstLevelThroughTheLoadingScreen() {
        Load(GameScenes.TitleScene);
        Engine.Seconds(2.2f);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        Press(KeyCode.Return);
        Until(() => Active == GameScenes.LoadingScene);
        Transform bar = Object.FindObjectOfType<LoadScene>().transform.Find("Progress");
        Engine.Seconds(0.5f);
        Assert.InRange(bar.localScale.x, 0.1f, 0.9f);
        Engine.Seconds(1.2f);
        Assert.Equal(1f, bar.localScale.x);
        Assert.InRange(bar.GetComponent<Image>().color.a, 0.01f, 0.99f);
        Assert.Equal(GameScenes.LoadingScene, Active);
        Until(() => Active == GameScenes.FirstLevel, 2);
        Engine.Seconds(1.5f);
        Assert.InRange(FadeLoader.fl.fader.color.a, 0.1f, 0.9f);
        Assert.Equal(GameScenes.StartPos.x, NewPlayer.Instance.transform.position.x, 2);
        Assert.Equal(0, PlayerStats.saveFile);
        NoErrors();
    }

    /// <summary>
    /// Sets values across several systems, saves at the save point and checks the seven '|' fields.
    /// It then starts a new run from the title and checks that loading restores each value. The
    /// position 2.6, 23.06, maxHealth 6 and coins 42 appear in the saved text and come back after
    /// the reload.
    /// </summary>
    [Fact]
    public void J5_TheSavePointSavesAllSevenFieldsAndANewRunRestoresThem() {
        LevelWithMemory();
        Load(GameScenes.FirstLevel);
        Engine.Seconds(1f);
        PlayerStats stats = PlayerStats.Instance;
        stats.AddItem("sword");
        stats.IncTalk("Mailman", 2);
        stats.UnlockSong(2);
        stats.coins = 42;
        NewPlayer.Instance.maxHealth = 6;
        NewPlayer.Instance.GetComponent<PlayerCosmetics>().Equip(0);
        GameMaster.Instance.comaCards[1].owned = true;
        Assert.False(GameObject.Find("Memory"));

        // Standing one unit left of the save point, Space starts the interaction and two Returns
        // confirm the save. That interaction also counts as a SavePoint talk, hence SavePoint:1 in
        // field 2.
        NewPlayer.Instance.Teleport(GameScenes.SavePointPos + Vector2.left);
        Engine.Seconds(0.5f);
        Press(KeyCode.Space);
        Engine.Seconds(0.5f);
        Press(KeyCode.Return);
        Engine.Seconds(0.5f);
        Press(KeyCode.Return);
        Engine.Seconds(0.5f);
        string[] slot = Slot(0);
        Assert.Equal(7, slot.Length);
        Assert.Equal("04" + string.Concat(GameMaster.Instance.comaCards.Select(c => c.owned ? "1" : "0")), slot[0]);
        Assert.Equal("sword", slot[1]);
        Assert.Equal("SavePoint:1,Mailman:2", slot[2]);
        Assert.Equal("2/-0.4/23.06", slot[3]);
        Assert.Equal("2,01,2.6,23.06,0,0,6,42", slot[4]);
        Assert.EndsWith(",2", slot[5]);

        // Loads the saved slot from the title exactly as the menu would: saveFile is set to 0 and
        // then Load(true) is called.
        NewRun();
        LevelWithMemory();
        Load(GameScenes.TitleScene);
        PlayerStats.saveFile = 0;
        PlayerStats.Load(true);
        Until(() => Active == GameScenes.FirstLevel);
        Engine.Step();
        stats = PlayerStats.Instance;
        Assert.Equal(new Vector2(2.6f, 23.06f), (Vector2)NewPlayer.Instance.transform.position);
        Assert.True(NewPlayer.Instance.hasSword && stats.inventory.SequenceEqual(new[] { "sword" }));
        Assert.Equal(2, stats.GetTalk("Mailman"));
        // UnlockSong(2) sets the third of five flags, and songsLearned counts it as 1.
        Assert.Equal(new[] { false, false, true, false, false }, stats.songCollection);
        Assert.Equal(1, stats.songsLearned);
        Assert.Equal(new[] { false, true }, GameMaster.Instance.comaCards.Take(2).Select(c => c.owned));
        Assert.Equal(42, stats.coins);
        Assert.Equal(6, NewPlayer.Instance.maxHealth);
        Assert.Equal(1, NewPlayer.Instance.GetComponent<PlayerCosmetics>().equippedCosmetic);
        // FindObjectsOfTypeAll also returns inactive objects, which the remembered trigger is
        // expected to be.
        Assert.False(Resources.FindObjectsOfTypeAll<Trigger>().Single(t => t.name == "Memory").gameObject.activeSelf);
        NoErrors();
    }

    /// <summary>
    /// Adds the renderer first, then the particle system on the same object.
    /// </summary>
    static ParticleSystem Particles(string name, Transform parent) {
        GameObject go = GameScenes.Go(name, parent);
        go.AddComponent<ParticleSystemRenderer>();
        return go.AddComponent<ParticleSystem>();
    }

    /// <summary>
    /// Puts a transition in the currently active scene that, within 1 unit, moves to the given
    /// scene and coordinates using half-second fades.
    /// </summary>
    static void Door(string scene, Vector2 at, Vector2 to) {
        Engine.Build(() => {
            GameObject door = GameScenes.Go("Door", GameObject.Find(FadeLoader.fl.activeScene).transform);
            door.transform.position = at;
            GameScenes.Add<Transition>(door, "triggerRange", 1f, "TransitionToScene", scene, "TransitionToCoords", to, "fadeOutDuration", 0.5f, "fadeInDuration", 0.5f);
        });
    }

    /// <summary>
    /// With 1/30 s frames, low-FPS mode is still off after 4 s and on by 5.5 s. It sets Dust's
    /// maxParticles to 0 and Sparks, under the PhysicsBase box, to 50, and removes bloom. A door
    /// back into the same level passes through the loading screen with a save already written. The
    /// same player object survives, the particle limits stay, and the player lands at the door's
    /// target.
    /// </summary>
    [Fact]
    public void J10_SlowFramesTurnOnLowFpsMode_SceneChangesThenReloadThroughTheSave() {
        ParticleSystem dust = null, sparks = null;
        Level(() => {
            Camera.main.gameObject.AddComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
            dust = Particles("Dust", Root);
            GameObject box = GameScenes.Go("Box", Root);
            box.transform.position = new Vector3(3, 23);
            GameScenes.Add<PhysicsBase>(box, "mask", LayerMask.GetMask("Ground"));
            sparks = Particles("Sparks", box.transform);
        });
        Engine.Seconds(4f, 1 / 30f);
        Assert.False(GameMaster.lowFPSMode);
        Engine.Seconds(1.5f, 1 / 30f);
        Assert.True(GameMaster.lowFPSMode);
        Assert.Equal(new[] { 0, 50 }, new[] { dust, sparks }.Select(p => p.main.maxParticles));
        Assert.False(Camera.main.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>());

        NewPlayer player = NewPlayer.Instance;
        Door(GameScenes.FirstLevel, new Vector2(5, 23.06f), new Vector2(10, 23.06f));
        Engine.Step();
        player.Teleport(new Vector2(5, 23.06f));
        Until(() => Active == GameScenes.LoadingScene);
        // While the loading screen is up, the first comma field of slot field 4 already reads "2",
        // so the save is written before the scene loads.
        Assert.Equal("2", Slot(0)[4].Split(',')[0]);
        Until(() => Active == GameScenes.FirstLevel);
        Engine.Seconds(2f);
        Assert.Same(player, NewPlayer.Instance);
        Assert.Equal(new[] { 0, 50 }, new[] { dust, sparks }.Select(p => p.main.maxParticles));
        Assert.Equal(new Vector2(10, 23.06f), (Vector2)player.transform.position);
        Assert.True(GameMaster.Instance.health.gameObject.activeSelf && FadeLoader.fl.fader.gameObject.activeSelf && !player.disabled);
        Assert.InRange(FadeLoader.fl.fader.color.a, 0.1f, 0.9f);
        NoErrors();
    }

    /// <summary>
    /// Six seconds on the title at normal frame time do not count toward the slow-frame limit. The
    /// same 4 s and 5.5 s thresholds apply as if counting had just begun in the level.
    /// </summary>
    [Fact]
    public void LowFpsModeCountsItsFiveSlowSecondsFromTheLevelNotFromTheTitle() {
        Load(GameScenes.TitleScene);
        Engine.Seconds(6f);
        PlayerStats.saveFile = 0;
        PlayerStats.Load(true);
        Until(() => Active == GameScenes.FirstLevel);
        Engine.Seconds(4f, 1 / 30f);
        Assert.False(GameMaster.lowFPSMode);
        Engine.Seconds(1.5f, 1 / 30f);
        Assert.True(GameMaster.lowFPSMode);
    }

    /// <summary>
    /// Entering the demo-end scene shows the link image, hides the no-link image and disables the
    /// player. Space opens the URL once, and the player is gone one second later. The title returns
    /// within 13 s with the original Achievements object as the only one, and the singletons still
    /// present.
    /// </summary>
    [Fact]
    public void J11_TheDemoEndOpensItsLinkThenRestartsKeepingAchievements() {
        Engine.SceneBuilders["DemoEnd"] = () => {
            Transform root = GameScenes.AddLevelRoot("DemoEnd").transform;
            GameScenes.AddCamera(root, true);
            GameScenes.Add<DemoEnder>(GameScenes.Go("Demo End", root), "URL", "https://store.example/demo", "hasLink", true,
                "hasLinkImages", new[] { GameScenes.Go("Link", root) }, "noLinkImages", new[] { GameScenes.Go("No Link", root) },
                "icons", System.Enum.GetNames(typeof(InputHandler.ControlType)).Select(GameScenes.Blank).ToArray());
        };
        Load(GameScenes.FirstLevel);
        Achievements achievements = Object.FindObjectOfType<Achievements>();
        Door("DemoEnd", new Vector2(5, 23.06f), Vector2.zero);
        Engine.Seconds(0.5f);
        NewPlayer.Instance.Teleport(new Vector2(5, 23.06f));
        Until(() => FadeLoader.fl.activeScene == "DemoEnd");
        Engine.Step();
        Assert.True(GameObject.Find("Link") && !GameObject.Find("No Link") && NewPlayer.Instance.disabled);
        Press(KeyCode.Space);
        Assert.Equal(new[] { "https://store.example/demo" }, Engine.OpenedUrls);
        Engine.Seconds(1f);
        Assert.False(NewPlayer.Instance);
        Until(() => Active == GameScenes.TitleScene, 13);
        Engine.Step();
        Assert.Same(achievements, Object.FindObjectsOfType<Achievements>().Single());
        Assert.Equal(GameScenes.TitleScene, FadeLoader.fl.activeScene);
        Assert.True(GameMaster.Instance && AudioPool.Instance && InputHandler.Instance);
        NoErrors();
    }

    [Fact]
    public void AfterARestartASavedSlotLoadsOnce() {
        Load(GameScenes.FirstLevel);
        PlayerStats.Instance.AddItem("sword");
        PlayerStats.Save();
        FadeLoader.RestartAll();
        Until(() => Active == GameScenes.TitleScene);
        Engine.Seconds(2f);
        // Clearing the log leaves only messages produced after the restart, so exactly one load
        // check is expected.
        Engine.Log.Clear();
        Object.FindObjectOfType<MainMenuFunctions>().StartGame(0);
        Until(() => Active == GameScenes.FirstLevel);
        Engine.Seconds(1f);
        Assert.Single(Engine.Log, l => l == "Triggered load check.");
        Assert.Equal(new[] { "sword" }, PlayerStats.Instance.inventory);
        NoErrors();
    }

    /// <summary>
    /// Three separate runs. A volume part that does not read as numbers gives full volume for both.
    /// File text that cannot be read shows every slot button as Empty. A slot with only five '|'
    /// fields ("000000", "sword", "", "", "2,00,2.6,23.06") starts a new game: start position,
    /// empty inventory and no sword.
    /// </summary>
    [Fact]
    public void ADamagedVolumeReadsAsFull_ADamagedFileAsEmptySlots_AShortSlotStartsANewGame() {
        string file = Application.dataPath + "/data.sav";
        File.WriteAllText(file, InnocentFile.Frown("loud,~null~null~null"));
        Load(GameScenes.TitleScene);
        Assert.Equal(new[] { 1f, 1f }, new[] { AudioPool.effectsVolume, AudioPool.musicVolume });

        NewRun();
        File.WriteAllText(file, "#damaged#");
        Load(GameScenes.TitleScene);
        Engine.Seconds(2.2f);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        Assert.All(Object.FindObjectOfType<ChooseGameMenuFunctions>().mh.buttons, b => Assert.True(b.transform.Find("Empty").gameObject.activeSelf));

        NewRun();
        File.WriteAllText(file, InnocentFile.Frown("1.0,1.0~000000|sword|||2,00,2.6,23.06~null~null"));
        Load(GameScenes.TitleScene);
        Engine.Seconds(2.2f);
        Object.FindObjectOfType<MainMenuFunctions>().StartGame(0);
        Until(() => Active == GameScenes.FirstLevel);
        Engine.Step();
        Assert.Equal(GameScenes.StartPos, (Vector2)NewPlayer.Instance.transform.position);
        Assert.Empty(PlayerStats.Instance.inventory);
        Assert.False(NewPlayer.Instance.hasSword);
        NoErrors();
    }

    /// <summary>
    /// Loads the level and adds OldInputHandler, then steps once so the handler runs before input
    /// is given.
    /// </summary>
    static void KioskLevel() {
        Load(GameScenes.FirstLevel);
        Engine.Build(() => GameScenes.Add<OldInputHandler>(GameScenes.Go("Old Input")));
        Engine.Step();
    }

    /// <summary>
    /// Four runs from a fresh kiosk level. Ctrl+Space restarts to the title within one second.
    /// After a one-frame pad A press, 119 s idle at 1/45 s frames leaves the level, and the title
    /// follows within two more seconds. Holding Start for 2.9 s leaves the level, and the title
    /// follows within one more second. Escape requests quit.
    /// </summary>
    [Fact]
    public void J11_OldInputHandlerRestartsOnCtrlSpaceTwoIdleMinutesOrHeldStart_EscapeQuits() {
        KioskLevel();
        Input.SetKey(KeyCode.LeftControl, true);
        Press(KeyCode.Space);
        Input.SetKey(KeyCode.LeftControl, false);
        Until(() => Active == GameScenes.TitleScene, 1);

        KioskLevel();
        Input.SetJoysticks("Pad");
        Input.SetAxis("A", 1);
        Engine.Step();
        Input.SetAxis("A", 0);
        Engine.Seconds(119f, 1 / 45f);
        Assert.Equal(GameScenes.FirstLevel, Active);
        Until(() => Active == GameScenes.TitleScene, 2);

        KioskLevel();
        Input.SetAxis("Start", 1);
        Engine.Seconds(2.9f);
        Assert.Equal(GameScenes.FirstLevel, Active);
        Until(() => Active == GameScenes.TitleScene, 1);
        Input.SetAxis("Start", 0);

        KioskLevel();
        Press(KeyCode.Escape);
        Assert.True(Engine.QuitRequested);
        NoErrors();
    }

    /// <summary>
    /// After 30 s in the level, exiting to the menu saves a play time of 30 or 31 s. Time on the
    /// title and a second load do not add to it: saving right after reloading still reads 30 or 31.
    /// </summary>
    [Fact]
    public void SavedPlayTimeCountsOnlyTimeInTheGame() {
        Load(GameScenes.TitleScene);
        Engine.Seconds(2.2f);
        Object.FindObjectOfType<MainMenuFunctions>().StartGame(0);
        Until(() => Active == GameScenes.FirstLevel);
        Engine.Seconds(30f);
        GameMaster.Instance.pauseHandler.ExitToMainMenu();
        Assert.InRange(int.Parse(Slot(0)[5].Split(',')[1]), 30, 31);
        Until(() => Active == GameScenes.TitleScene);
        Engine.Seconds(2.2f);
        Object.FindObjectOfType<MainMenuFunctions>().StartGame(0);
        Until(() => Active == GameScenes.FirstLevel);
        PlayerStats.Save();
        Assert.InRange(int.Parse(Slot(0)[5].Split(',')[1]), 30, 31);
        NoErrors();
    }
}
