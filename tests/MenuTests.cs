using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest {
    static T Find<T>() where T : Object => Resources.FindObjectsOfTypeAll<T>().First();
    static string Text(Component c, string child) => c.transform.Find(child).GetComponent<Text>().text;
    static AudioSource Source(string clip) => AudioPool.Instance.GetComponentsInChildren<AudioSource>().First(a => a.clip && a.clip.name == clip);
    static string SaveText => InnocentFile.Smile(File.ReadAllText(Application.dataPath + "/data.sav"));

    static MainMenuFunctions Title() {
        Load(GameScenes.TitleScene);
        Engine.Seconds(2.2f);
        return Object.FindObjectOfType<MainMenuFunctions>();
    }

    [Fact]
    public void J1_TitleStartsLoopsAndTheMenuMovesAndPresses() {
        Load(GameScenes.TitleScene);
        Engine.Seconds(0.6f);
        Assert.True(AudioPool.IsPlaying("ambience1") && AudioPool.IsPlaying("ambience2") && !AudioPool.IsPlaying("music"));
        Engine.Seconds(2.6f);
        Assert.Equal(1f, Source("Music").volume, 3);
        AudioPool.musicVolume = 0.5f;
        AudioPool.effectsVolume = 0.2f;
        Assert.Equal(0.5f, Source("Music").volume, 3);

        MainMenuFunctions main = Object.FindObjectOfType<MainMenuFunctions>();
        Assert.True(main.mh.menuEnabled);
        Assert.Equal("Main Menu", Text(main, "Title"));
        Assert.Equal(new[] { "S t a r t", "O p t i o n s", "Q u i t" }, main.mh.buttons.Select(b => Text(b, "Label")));
        Press(KeyCode.DownArrow);
        Assert.Equal(1, main.mh.index);
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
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
        Find<MainMenuIntro>().Outro();
        Engine.Seconds(1.1f);
        Assert.False(AudioPool.IsPlaying("music") || Source("Music").isPlaying);
        Assert.False(Engine.QuitRequested);
        Engine.Seconds(3.7f);
        Assert.True(Engine.QuitRequested);
        main.OpenKickstarter();
        main.OpenSteamPage();
        Assert.Equal(2, Engine.OpenedUrls.Distinct().Count(u => u.StartsWith("https://")));
        NoErrors();
    }

    [Fact]
    public void MenuIndexStaysOnAButtonWhenTheVisibleButtonsShrink() {
        MainMenuFunctions main = Title();
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        main.mh.buttons[2].SetVisible(false);
        main.mh.UpdateNewButtons();
        Assert.Equal(2, main.mh.buttons.Count);
        Assert.Equal(1, main.mh.index);
        Press(KeyCode.Return);
        Engine.Seconds(0.5f);
        Assert.True(Object.FindObjectOfType<OptionsFunctions>().mh.menuEnabled);
        NoErrors();
    }

    const string Slot = "000000|sword|||2,00,2.6,23.06,0,0,5,3|7.4.24,5400,2|";

    static void NewRunSaves(string slots) => File.WriteAllText(Application.dataPath + "/data.sav", InnocentFile.Frown(slots));

    [Fact]
    public void J2_SlotsShowTheirSaves_HoldingDeleteEmptiesOne_AUsedSlotLoadsItsSave() {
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
        Engine.Seconds(4.5f);
        Assert.EndsWith(Slot, SaveText);
        Engine.Seconds(0.6f);
        Input.SetKey(KeyCode.Delete, false);
        Engine.Step();
        Assert.Equal("1.0,1.0~" + Slot + "~null~null", SaveText);
        Assert.True(slots[2].Find("Empty").gameObject.activeSelf && !slots[2].Find("Saved").gameObject.activeSelf);

        Press(KeyCode.UpArrow);
        Press(KeyCode.UpArrow);
        Press(KeyCode.Return);
        Engine.Seconds(4.8f);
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
        Press(KeyCode.RightArrow);
        Press(KeyCode.LeftArrow);
        Press(KeyCode.LeftArrow);
        Press(KeyCode.LeftArrow);
        Press(KeyCode.DownArrow);
        Press(KeyCode.LeftArrow);
        Assert.Equal(0.7f, AudioPool.effectsVolume, 3);
        Assert.Equal(0.9f, AudioPool.musicVolume, 3);
        Press(KeyCode.Escape);
        Assert.StartsWith("0.7,0.9~", SaveText);

        NewRun();
        Title();
        Assert.Equal(0.7f, AudioPool.effectsVolume, 3);
        Assert.Equal(0.9f, AudioPool.musicVolume, 3);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Engine.Seconds(0.8f);
        Assert.Equal(new[] { 0.7f, 0.9f }, Object.FindObjectsOfType<Slider>().OrderByDescending(s => s.transform.position.y).Select(s => (float)System.Math.Round(s.sliderValue, 3)));
        NoErrors();
    }

    void NewRun() {
        Engine.Reset();
        GameScenes.Configure(dataDir);
        ResetStatics(typeof(GameMaster).Assembly);
    }
}
