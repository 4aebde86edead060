using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest {
    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive objects, which menus hidden at load are. It
    /// throws if none exist.
    /// </summary>
    static T Find<T>() where T : Object => Resources.FindObjectsOfTypeAll<T>().First();
    static string Text(Component c, string child) => c.transform.Find(child).GetComponent<Text>().text;
    /// <summary>
    /// The first pooled source whose clip has this name; it throws if none does.
    /// </summary>
    static AudioSource Source(string clip) => AudioPool.Instance.GetComponentsInChildren<AudioSource>().First(a => a.clip && a.clip.name == clip);
    /// <summary>
    /// Reads the save file back as plain text; the tests compare it with strings written through
    /// NewRunSaves.
    /// </summary>
    static string SaveText => InnocentFile.Smile(File.ReadAllText(Application.dataPath + "/data.sav"));

    /// <summary>
    /// Callers press keys right after this, so the 2.2 s wait must be long enough for the main menu
    /// to take input.
    /// </summary>
    static MainMenuFunctions Title() {
        Load(GameScenes.TitleScene);
        Engine.Seconds(2.2f);
        return Object.FindObjectOfType<MainMenuFunctions>();
    }

    [Fact]
    public void J1_TitleStartsLoopsAndTheMenuMovesAndPresses() {
        Load(GameScenes.TitleScene);
        Engine.Seconds(0.6f);
        // Ambience starts at once and music does not; by 1.5 s the music is partway in, and at 3.2
        // s it is at full volume.
        Assert.True(AudioPool.IsPlaying("ambience1") && AudioPool.IsPlaying("ambience2") && !AudioPool.IsPlaying("music"));
        Engine.Seconds(0.9f);
        Assert.InRange(Source("Music").volume, 0.1f, 0.4f);
        Engine.Seconds(1.7f);
        Assert.Equal(1f, Source("Music").volume, 3);
        AudioPool.musicVolume = 0.5f;
        AudioPool.effectsVolume = 0.2f;
        // The music setting scales the music source directly; the effects setting must not touch
        // it.
        Assert.Equal(0.5f, Source("Music").volume, 3);

        MainMenuFunctions main = Object.FindObjectOfType<MainMenuFunctions>();
        Assert.True(main.mh.menuEnabled);
        Assert.Equal("Main Menu", Text(main, "Title"));
        Assert.Equal(new[] { "S t a r t", "O p t i o n s", "Q u i t" }, main.mh.buttons.Select(b => Text(b, "Label")));
        Press(KeyCode.DownArrow);
        Assert.Equal(1, main.mh.index);
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        // Three Downs from the top stop at the last of three buttons.
        Assert.Equal(2, main.mh.index);
        Press(KeyCode.UpArrow);
        Press(KeyCode.Return);
        Engine.Seconds(0.5f);
        OptionsFunctions options = Object.FindObjectOfType<OptionsFunctions>();
        Assert.True(options.mh.menuEnabled && !main.mh.menuEnabled);
        Assert.Equal("Options", Text(options, "Title"));

        Press(KeyCode.Escape);
        Engine.Seconds(1.9f);
        Assert.True(main.mh.menuEnabled);
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Assert.Contains("FadeOut", Camera.main.GetComponent<Animator>().triggers);
        // Runs the outro straight away after the quit fade trigger is asserted. Quit then waits
        // until 4.8 s after this call.
        Find<MainMenuIntro>().Outro();
        Engine.Seconds(1.1f);
        Assert.False(AudioPool.IsPlaying("music") || Source("Music").isPlaying);
        Assert.False(Engine.QuitRequested);
        Engine.Seconds(3.7f);
        Assert.True(Engine.QuitRequested);
        main.OpenKickstarter();
        main.OpenSteamPage();
        // Both store links must be real https addresses and differ from each other.
        Assert.Equal(2, Engine.OpenedUrls.Distinct().Count(u => u.StartsWith("https://")));
        NoErrors();
    }

    [Fact]
    public void MenuIndexStaysOnAButtonWhenTheVisibleButtonsShrink() {
        MainMenuFunctions main = Title();
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        // Hiding the selected third button leaves two. The index must drop to 1 so Return still
        // hits a real button.
        main.mh.buttons[2].SetVisible(false);
        main.mh.UpdateNewButtons();
        Assert.Equal(2, main.mh.buttons.Count);
        Assert.Equal(1, main.mh.index);
        Press(KeyCode.Return);
        Engine.Seconds(0.5f);
        Assert.True(Object.FindObjectOfType<OptionsFunctions>().mh.menuEnabled);
        NoErrors();
    }

    [Fact]
    public void AMenuCalledBackWhileItsHideRunsShowsAgain_OnlyTheShownMenuTakesKeys() {
        MainMenuFunctions main = Title();
        ChooseGameMenuFunctions choose = Find<ChooseGameMenuFunctions>();
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        // Going back and then forward again before the hide fully finishes must still leave the
        // choose menu shown and the main menu off.
        Press(KeyCode.Escape);
        Engine.Seconds(2f);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        Assert.True(choose.mh.menuEnabled && !main.mh.menuEnabled);
        Press(KeyCode.DownArrow);
        // Only the shown menu moves; the main menu index stays at 0.
        Assert.Equal(new[] { 0, 1 }, new[] { main.mh.index, choose.mh.index });
        Press(KeyCode.Escape);
        Engine.Seconds(2f);
        Assert.True(main.mh.menuEnabled && main.mh.buttons.All(b => b.IsVisible()));
        Press(KeyCode.DownArrow);
        Assert.Equal(1, main.mh.index);
        NoErrors();
    }

    const string Slot = "000000|sword|||2,00,2.6,23.06,0,0,5,3|7.4.24,5400,2|";

    /// <summary>
    /// The format is volumes, then save slots, all joined by "~", with "null" for an empty slot.
    /// </summary>
    static void NewRunSaves(string slots) => File.WriteAllText(Application.dataPath + "/data.sav", InnocentFile.Frown(slots));

    [Fact]
    public void J2_SlotsShowTheirSaves_HoldingDeleteEmptiesOne_AUsedSlotLoadsItsSave() {
        // Slots 1 and 3 are used and slot 2 is empty.
        NewRunSaves("1.0,1.0~" + Slot + "~null~" + Slot);
        Title();
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        ChooseGameMenuFunctions choose = Object.FindObjectOfType<ChooseGameMenuFunctions>();
        Assert.True(choose.mh.menuEnabled);
        Assert.Equal("H o l d  t o  D e l e t e", Text(choose, "Delete Text"));
        Transform[] slots = choose.mh.buttons.Select(b => b.transform).ToArray();
        Assert.Equal(new[] { "7.4.24", "1.5", GameScenes.FirstLevel }, new[] { "Date", "Hours", "Scene" }.Select(t => Text(slots[0], "Saved/" + t)));
        Assert.Equal(new[] { true, false, true }, slots.Select(s => s.Find("Saved").gameObject.activeSelf));
        Assert.Equal(new[] { false, true, false }, slots.Select(s => s.Find("Empty").gameObject.activeSelf));

        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        Input.SetKey(KeyCode.Delete, true);
        // After 4.5 s of holding Delete the third slot is still saved.
        Engine.Seconds(4.5f);
        Assert.EndsWith(Slot, SaveText);
        Engine.Seconds(0.6f);
        Input.SetKey(KeyCode.Delete, false);
        Engine.Step();
        // Held for 5.1 s and released, the third slot is written back as "null" and the first is
        // untouched.
        Assert.Equal("1.0,1.0~" + Slot + "~null~null", SaveText);
        Assert.True(slots[2].Find("Empty").gameObject.activeSelf && !slots[2].Find("Saved").gameObject.activeSelf);

        Press(KeyCode.UpArrow);
        Press(KeyCode.UpArrow);
        Press(KeyCode.Return);
        Engine.Seconds(4.8f);
        // Loading a used slot passes through the loading scene before the saved level.
        Assert.Equal(GameScenes.LoadingScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Engine.Seconds(3f);
        Assert.Equal(GameScenes.FirstLevel, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(2.6f, NewPlayer.Instance.transform.position.x, 2);
        Assert.True(NewPlayer.Instance.hasSword && PlayerStats.Instance.inventory.Contains("sword"));
        Assert.Equal(5, NewPlayer.Instance.maxHealth);
        Assert.Equal(3, PlayerStats.Instance.coins);
        NoErrors();
    }

    [Fact]
    public void J3_OptionsSlideVolumesInTenthsAndANewRunReadsThemBack() {
        Title();
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        OptionsFunctions options = Object.FindObjectOfType<OptionsFunctions>();
        // At full effects volume the Right press adds nothing, so three Lefts end at 0.7. On the
        // music slider one Left gives 0.9.
        Press(KeyCode.RightArrow);
        Press(KeyCode.LeftArrow);
        Press(KeyCode.LeftArrow);
        Press(KeyCode.LeftArrow);
        Press(KeyCode.DownArrow);
        Press(KeyCode.LeftArrow);
        Assert.Equal(0.7f, AudioPool.effectsVolume, 3);
        Assert.Equal(0.9f, AudioPool.musicVolume, 3);
        Press(KeyCode.Escape);
        // Leaving options writes effects then music volume at the head of the save.
        Assert.StartsWith("0.7,0.9~", SaveText);

        NewRun();
        Title();
        Assert.Equal(0.7f, AudioPool.effectsVolume, 3);
        Assert.Equal(0.9f, AudioPool.musicVolume, 3);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        // Sliders are sorted top to bottom, effects first.
        Assert.Equal(new[] { 0.7f, 0.9f }, Object.FindObjectsOfType<Slider>().OrderByDescending(s => s.transform.position.y).Select(s => (float)System.Math.Round(s.sliderValue, 3)));
        NoErrors();
    }

    /// <summary>
    /// Acts as a fresh start of the game: the engine and statics are reset while the data directory
    /// is kept, so the title has to read the volumes back from the file.
    /// </summary>
    void NewRun() {
        Engine.Reset();
        GameScenes.Configure(dataDir);
        ResetStatics(typeof(GameMaster).Assembly);
    }

    static Transform LevelRoot => GameObject.Find(GameScenes.FirstLevel).transform;

    [Fact]
    public void J6_PauseDimsLoopsSlidesTabsEquipsACardAndQuitsToTitle() {
        Load(GameScenes.FirstLevel);
        NewPlayer.Instance.GetComponent<PlayerCosmetics>().cosmetics.Add(new PlayerCosmetics.Cosmetic { cosmeticType = PlayerCosmetics.Cosmetic.CosmeticType.None });
        ComaCard card = GameMaster.Instance.comaCards[1];
        // Card 1 gets an owned cosmetic; the added "None" cosmetic keeps index 1 valid for
        // equipping.
        card.owned = card.applyCosmetic = true;
        PlayerStats.Instance.UnlockSong(0);
        AudioPool.PlayLoop(GameScenes.Clip("Level Music"), "music");
        Engine.Seconds(3.1f);
        PauseMenuFunctions pause = GameMaster.Instance.pauseHandler;
        Press(KeyCode.Escape);
        Assert.True(GameMaster.Instance.isPaused && Time.timeScale == 0);
        // Pausing stops time and dims the level music to 0.025; unpausing restores both to 1.
        Assert.Equal(0.025f, Source("Level Music").volume, 3);
        Engine.Seconds(0.6f);
        Assert.True(pause.mh.menuEnabled);
        Assert.Equal("Paused", Text(pause, "Panel Text"));
        Assert.Equal(new[] { "R e s u m e", "Q u i t  t o  T i t l e" }, pause.mh.buttons.Select(b => Text(b, "Label")));
        Press(KeyCode.Escape);
        Assert.True(!GameMaster.Instance.isPaused && Time.timeScale == 1 && Source("Level Music").volume == 1);
        Engine.Seconds(0.6f);
        Press(KeyCode.Escape);
        Engine.Seconds(0.6f);

        Press(KeyCode.Q);
        Assert.Equal("Songbook", Text(pause, "Panel Text"));
        Assert.Equal("Song 1", Text(pause, "Songbook/Song Title"));
        Engine.Seconds(0.4f);
        Press(KeyCode.RightArrow);
        // Only song 0 is unlocked, so the next page shows the locked placeholder.
        Assert.Equal("?", Text(pause, "Songbook/Song Title"));
        Press(KeyCode.E);
        Engine.Seconds(0.4f);
        Press(KeyCode.E);
        Assert.Equal("Card Album", Text(pause, "Panel Text"));
        Assert.Equal(1, pause.GetComponent<Animator>().GetInteger("currentSlide"));
        Engine.Seconds(0.4f);
        Press(KeyCode.RightArrow);
        Assert.Equal(new[] { "Card 2", "The second coma card." }, new[] { "Card Title", "Card Description" }.Select(t => Text(pause, "Album/" + t)));
        Press(KeyCode.Return);
        // Return on the second card equips its cosmetic, index 1.
        Assert.Equal(1, NewPlayer.Instance.GetComponent<PlayerCosmetics>().equippedCosmetic);
        Assert.Equal("Equipped Star", pause.transform.Find("Album/Card 1/Star Selection").GetComponent<Image>().sprite.name);

        Press(KeyCode.Q);
        Engine.Seconds(0.6f);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Engine.Seconds(0.6f);
        Assert.True(GameMaster.Instance.confirmQuit.mh.menuEnabled);
        Assert.Equal("Quit to Title?", Text(GameMaster.Instance.confirmQuit, "Title"));
        // Confirming quit restores normal time and writes the save before the title loads.
        Press(KeyCode.Return);
        Assert.Equal(1, Time.timeScale);
        string[] slot = SaveText.Split('~')[1].Split('|');
        Assert.StartsWith("0101", slot[0]);
        Assert.Equal("01", slot[4].Split(',')[1]);
        Engine.Seconds(4f);
        Assert.Equal(GameScenes.TitleScene, FadeLoader.fl.activeScene);
        NoErrors();
    }

    [Fact]
    public void AlbumSlotsPastTheGameMastersCardsShowLockedWithoutErrors() {
        Load(GameScenes.FirstLevel);
        int last = GameMaster.Instance.comaCards.Count - 1;
        // Drops the last card so the final album slot has no card behind it.
        GameMaster.Instance.comaCards.RemoveAt(last);
        Engine.Seconds(3.1f);
        Press(KeyCode.Escape);
        Engine.Seconds(0.6f);
        Press(KeyCode.E);
        Engine.Seconds(0.4f);
        // Steps right once per remaining card, landing on the slot past the list.
        for (int i = 0; i < last; i++) Press(KeyCode.RightArrow);
        Assert.Equal("?", Text(GameMaster.Instance.pauseHandler, "Album/Card Title"));
        NoErrors();
    }

    [Fact]
    public void QuitToTitleThenNoLeavesAPauseThatEscapeEnds() {
        Load(GameScenes.FirstLevel);
        Engine.Seconds(3.1f);
        Press(KeyCode.Escape);
        Engine.Seconds(0.6f);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        Assert.True(GameMaster.Instance.confirmQuit.mh.menuEnabled);
        // Down then Return answers No, which must return to the pause menu rather than close
        // everything.
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        Assert.True(GameMaster.Instance.pauseHandler.mh.menuEnabled && !GameMaster.Instance.confirmQuit.mh.menuEnabled);
        Press(KeyCode.Escape);
        Assert.False(GameMaster.Instance.isPaused);
        NoErrors();
    }

    [Fact]
    public void J7_ActionAtAnOverlayTriggerShowsItsTextsThenMenuSelectClosesIt() {
        Load(GameScenes.FirstLevel);
        GameObject overlay = null;
        Image confirm = null;
        Engine.Build(() => {
            overlay = GameScenes.Go("Jump Tutorial", GameScenes.Go("Overlays", LevelRoot, true).transform, true);
            Text[] texts = { GameScenes.Label("Title", overlay.transform), GameScenes.Label("Body", overlay.transform) };
            confirm = GameScenes.Add<Image>(GameScenes.Go("Confirm", overlay.transform, true));
            GameScenes.Add<OverlayTranslator>(overlay, "fileName", "jumpTutorial", "textObjects", texts.ToList());
            overlay.SetActive(false);
            GameObject sign = GameScenes.Go("Sign", LevelRoot);
            sign.transform.position = GameScenes.StartPos;
            // The confirm icon appears only after waitToConfirm, 1 s, so an earlier Return must
            // leave the overlay open.
            GameScenes.Add<OverlayTrigger>(sign, "triggerRange", 2f, "overlay", overlay, "confirmIcon", confirm, "waitToConfirm", 1f);
        });
        Engine.Seconds(0.5f);
        Press(KeyCode.Space);
        Assert.True(overlay.activeSelf && GameMaster.Instance.isPaused && !confirm.gameObject.activeSelf);
        Assert.Equal("J u m p", Text(overlay.transform, "Title"));
        Assert.Equal("Press Jump to jump.\nJump onto ledges, boxes and platforms.", Text(overlay.transform, "Body"));
        Assert.Equal("PC", confirm.sprite.name);
        Press(KeyCode.Return);
        Assert.True(overlay.activeSelf);
        Engine.Seconds(1f);
        Assert.True(confirm.gameObject.activeSelf);
        Press(KeyCode.Escape);
        // Closing the overlay unpauses without opening the pause menu.
        Assert.False(overlay.activeSelf || GameMaster.Instance.isPaused || GameMaster.Instance.pauseMenu.activeSelf);
        Engine.Seconds(0.5f);
        Assert.False(overlay.activeSelf);
        NoErrors();
    }

    /// <summary>What Localization's static constructor does at the start of a run.</summary>
    static void LoadLocalization() {
        // The field and method names must match Localization's private statics exactly, or
        // GetField returns null and the call fails.
        var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        typeof(Localization).GetField("menusCSV", flags).SetValue(null, Resources.Load<TextAsset>("Localization/Menus"));
        typeof(Localization).GetField("overlaysCSV", flags).SetValue(null, Resources.Load<TextAsset>("Localization/Overlays"));
        typeof(Localization).GetMethod("LoadLocalization", flags).Invoke(null, null);
    }

    [Fact]
    public void J8_AnEmptyLanguageColumnFallsBackToEnglish_SubtitlesShowOnlyOutsideEnglish() {
        Engine.SteamLanguage = "german";
        LoadLocalization();
        Assert.Equal(Language.DE, Localization.currentLanguage);
        // An empty German cell falls back to the English text.
        Assert.Equal("Quit to Title?", Localization.loadedMenus["menuNames"][7]);
        Assert.Equal("[SP]Sword", Localization.loadedOverlays["swordGet"][0]);
        Load(GameScenes.FirstLevel);
        PlayerStats.Instance.UnlockSong(0);
        Engine.Seconds(3.1f);
        PauseMenuFunctions pause = GameMaster.Instance.pauseHandler;
        Press(KeyCode.Escape);
        Engine.Seconds(0.6f);
        Press(KeyCode.Q);
        Assert.Equal("Song 1", Text(pause, "Songbook/Song Title"));
        Press(KeyCode.E);
        Engine.Seconds(0.6f);
        Press(KeyCode.Escape);
        Assert.False(GameMaster.Instance.isPaused);
        NewPlayer.Instance.Teleport(GameScenes.SavePointPos + Vector2.left);
        Engine.Seconds(0.5f);
        Press(KeyCode.Space);
        Press(KeyCode.Return);
        Assert.Equal("Would you like to save your game?", DialogueHandler.dh.sayBox.text);

        Subtitles subs = null;
        UnityEngine.Video.VideoPlayer video = null;
        Engine.Build(() => {
            GameObject go = GameScenes.Go("Cutscene", LevelRoot);
            // Rows with an empty or non-numeric id give no subtitle. The row with id 1 shows by
            // 1.5 s, and the row with id 3 shows its English text because its German cell is
            // empty.
            subs = GameScenes.Add<Subtitles>(go, "subtitlesCSV", new TextAsset("id,EN,DE\n,Note,\nx,Note,\n1,Hello,Hallo\n3,Bye,\n"));
            video = go.AddComponent<UnityEngine.Video.VideoPlayer>();
            video.clip = new UnityEngine.Video.VideoClip { length = 5 };
        });
        Engine.Step();
        Transform box = GameMaster.Instance.transform.Find("Canvas/Subtitles");
        video.Play();
        GameMaster.StartSubtitles(video, subs.subDict);
        Engine.Seconds(0.5f);
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal("", Text(box, "Text"));
        Engine.Seconds(1f);
        Assert.Equal("Hallo", Text(box, "Text"));
        Engine.Seconds(2f);
        Assert.Equal("Bye", Text(box, "Text"));
        Engine.Seconds(2f);
        // The box hides once the five-second clip has run out.
        Assert.False(box.gameObject.activeSelf);
        GameMaster.SubtitleArea("Achtung", 1f);
        Assert.Equal("Achtung", Text(box, "Text"));
        Engine.Seconds(1.1f);
        Assert.False(box.gameObject.activeSelf);

        // Set directly, so only the language changes and the loaded tables stay as they are.
        Localization.currentLanguage = Language.EN;
        video.time = 0;
        GameMaster.StartSubtitles(video, subs.subDict);
        // Neither the cutscene subtitles nor the area text must leave the box showing in English.
        GameMaster.SubtitleArea("Attention", 1f);
        Engine.Seconds(2f);
        Assert.False(box.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void J9_InputFollowsTheLastDeviceAndPromptsShowItsIcons() {
        Load(GameScenes.TitleScene);
        Image back = null;
        Engine.Build(() => {
            GameObject icons = GameScenes.Go("Icons", null, true);
            back = GameScenes.Add<Image>(GameScenes.Go("Back Icon", icons.transform, true));
            GameScenes.Add<MainMenuIcons>(icons, "backIcons", new System.Collections.Generic.List<Image> { back });
        });
        Spine.Skeleton interact = Object.Instantiate(InputHandler.interactPrefab).GetComponent<Spine.Unity.SkeletonAnimator>().skeleton;
        Engine.Seconds(2.2f);
        MainMenuFunctions main = Object.FindObjectOfType<MainMenuFunctions>();
        Assert.Equal("PC", back.sprite.name);
        // Plugging in a gamepad alone keeps keyboard prompts; only input from it switches the
        // control type.
        Input.SetJoysticks("Sony DualShock 4");
        Engine.Step();
        Assert.Equal(InputHandler.ControlType.PC, InputHandler.control);
        // The same stick press also moves the menu down to index 1.
        Input.SetAxis("Vertical", 1);
        Engine.Step();
        Input.SetAxis("Vertical", 0);
        Engine.Step();
        Assert.Equal(InputHandler.ControlType.PS4, InputHandler.control);
        Assert.Equal(1, main.mh.index);
        Assert.Equal("PS4", back.sprite.name);
        Assert.Equal("Action - PS4", interact.skin.name);
        SpriteRenderer jump = null;
        Engine.Build(() => {
            jump = GameScenes.Go("Jump Sign").AddComponent<SpriteRenderer>();
            // One blank sprite per control type, named after it, so the sprite name shows which
            // type the sign picked.
            GameScenes.Add<JumpInstructor>(jump.gameObject, "jumpInstructions", System.Enum.GetNames(typeof(InputHandler.ControlType)).Select(GameScenes.Blank).ToList());
        });
        Input.SetAxis("A", 1);
        Engine.Step();
        Input.SetAxis("A", 0);
        Engine.Seconds(0.5f);
        Assert.True(Object.FindObjectOfType<OptionsFunctions>().mh.menuEnabled);
        Assert.Equal("PS4", jump.sprite.name);
        // Any keyboard key switches the prompts back to keyboard icons.
        Press(KeyCode.S);
        Assert.Equal(InputHandler.ControlType.PC, InputHandler.control);
        Assert.Equal("PC", back.sprite.name);
        Assert.Equal("Action - PC", interact.skin.name);
        NoErrors();
    }
}
