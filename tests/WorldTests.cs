/*
 * Drives the game through a simulated engine clock and simulated key input to check door and scene
 * transitions, death and respawn, locked doors, camera screens with parallax, shake and locks,
 * trigger memory across saves, and cutscenes. Each test builds a level inside Level(...) with the
 * static helpers, which make GameObjects at the player's start height and pass alternating field
 * names and values to Add. Each test then advances time with Engine.Seconds, Hold and Press, and
 * asserts on shared singletons such as NewPlayer.Instance, FadeLoader.fl, CameraMovement.c and
 * PlayerStats.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static GameScenes;

/// <summary>J12–J17: scene transitions, death, screen jumps and doors, the camera, trigger memory
/// and cutscenes.</summary>
public class WorldTests : GameTest {
    static NewPlayer P => NewPlayer.Instance;
    /// <summary>
    /// Alpha of the fade overlay. The tests read 1 as fully faded out and 0 as fully clear.
    /// </summary>
    static float Fade => FadeLoader.fl.fader.color.a;
    /// <summary>
    /// The Spine skeleton on the player. Its AnimationName shows the death and wake animations, and
    /// firing its "Wake Up" event gives control back to the player.
    /// </summary>
    static Spine.Unity.SkeletonAnimation Skeleton => P.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();

    /// <summary>
    /// Places the new object at StartPos.y so it stands on the player's walking line, and forwards
    /// the field pairs unchanged to Add.
    /// </summary>
    static T Obj<T>(string name, Transform parent, float x, params object[] fields) where T : Component {
        GameObject go = Go(name, parent);
        go.transform.position = new Vector2(x, StartPos.y);
        return Add<T>(go, fields);
    }

    static T Obj<T>(string name, float x, params object[] fields) where T : Component => Obj<T>(name, Root, x, fields);

    /// <summary>
    /// The defaults give a trigger range of 1, half-second fades and a landing point at (toX,
    /// StartPos.y). Extra pairs are concatenated after the defaults, so callers can add fields such
    /// as manualTransition.
    /// </summary>
    static Transition Door(Transform root, float x, string to, float toX, params object[] fields) =>
        Obj<Transition>("Door", root, x, new object[] { "triggerRange", 1f, "TransitionToScene", to, "TransitionToCoords", new Vector2(toX, StartPos.y),
            "fadeOutDuration", 0.5f, "fadeInDuration", 0.5f }.Concat(fields).ToArray());

    [Fact]
    public void TransitionPreloadsTheNextSceneAndSwitchesToIt() {
        // The "Next" scene only exists through this builder. It has its own camera, a floor around
        // x = 100 and a manual door at x = 95 that leads back to FirstLevel at x = 2.
        Engine.BuildScenes.Add("Next");
        Engine.SceneBuilders["Next"] = () => {
            Transform root = AddLevelRoot("Next").transform;
            AddCamera(root, true);
            AddFloor(root, new Vector2(100, FloorTop - 0.5f), 20);
            Door(root, 95, FirstLevel, 2, "manualTransition", true);
        };
        Level(() => Door(Root, 6, "Next", 100));
        // One second after load, "Next" already exists but is inactive, so the neighbour scene was
        // preloaded before the player reached the door.
        Engine.Seconds(1f);
        GameObject next = Engine.FindAll(typeof(GameObject)).Cast<GameObject>().Single(g => g.name == "Next");
        Assert.False(next.activeSelf);
        GameObject first = Root.gameObject;

        // Walking right for 1.5 s reaches the door at x = 6, which disables the player and starts
        // loading.
        Hold(KeyCode.RightArrow, 1.5f);
        Assert.True(P.disabled && FadeLoader.fl.isLoading);
        // After the 0.5 s fade-out the screen is black, and save slot 0 stores the target scene's
        // index as a string at position 2.
        Engine.Seconds(0.5f);
        Assert.Equal(1f, Fade);
        Assert.Equal(FadeLoader.scenes.IndexOf("Next").ToString(), PlayerStats.LoadSlotData(0)[2]);
        Engine.Seconds(0.6f);
        // The old root is deactivated, not destroyed. The bare `first` is true only while the
        // Unity object is still alive.
        Assert.True(next.activeSelf && !first.activeSelf && first);
        Assert.Equal("Next", FadeLoader.fl.activeScene);
        // The camera singleton now belongs to the new scene's CameraMovement.
        Assert.Same(next.GetComponentInChildren<CameraMovement>(), CameraMovement.c);
        Assert.Equal(100, P.transform.position.x, 0);
        Engine.Seconds(0.6f);
        Assert.Equal(0f, Fade);
        Assert.False(P.disabled || FadeLoader.fl.isLoading);

        // Walking left from x = 100 brings the player within range of the door at x = 95. Because
        // that door is manual, the scene does not change until Space is pressed.
        Hold(KeyCode.LeftArrow, 0.9f);
        Engine.Seconds(0.5f);
        Assert.Equal("Next", FadeLoader.fl.activeScene);
        Press(KeyCode.Space);
        Engine.Seconds(2f);
        Assert.Equal(FirstLevel, FadeLoader.fl.activeScene);
        Assert.True(first.activeSelf && !next.activeSelf);
        Assert.Equal(2, P.transform.position.x, 0);
        NoErrors();
    }

    [Fact]
    public void DeathFloatsUpThenWakesAtTheSavePointWithFullHealth() {
        Load(FirstLevel);
        Engine.Seconds(0.5f);
        // The first death here happens before any save point is recorded, and the player reappears
        // at StartPos. The "Wake Up" event is fired by hand because the player stays disabled
        // until it arrives.
        Hold(KeyCode.LeftArrow, 0.4f);
        P.Hurt(P.health);
        Engine.Seconds(4.5f);
        Assert.Equal(StartPos, (Vector2)P.transform.position);
        Skeleton.state.FireEvent("Wake Up");

        Hold(KeyCode.RightArrow, 0.4f);
        // Three Space presses, each followed by a 1.5 s wait, step through the interaction near
        // the save point. After them no dialogue is open and prevSavePoint holds SavePointPos.
        for (int i = 0; i < 3; i++) {
            Press(KeyCode.Space);
            Engine.Seconds(1.5f);
        }
        Assert.False(PlayerStats.inDialogue);
        Assert.Equal(SavePointPos, PlayerStats.Instance.prevSavePoint.pos);
        Hold(KeyCode.LeftArrow, 1f);
        int bossResets = 0;
        // Counts onDeath invocations so the test can check the event is raised exactly once per
        // death.
        P.onDeath += () => bossResets++;

        P.Hurt(P.health);
        Assert.Equal("Die", Skeleton.AnimationName);
        float y = P.transform.position.y;
        Engine.Seconds(1.5f);
        // Within 1.5 s of "Die", the body has risen more than one unit while the screen fades past
        // half.
        Assert.True(P.transform.position.y > y + 1 && Fade > 0.5f);
        Engine.Seconds(1.5f);
        Assert.Equal(1, bossResets);
        // At about 3 s the player is back at the recorded save point with full health and playing
        // "WakeUp".
        Assert.Equal(SavePointPos, (Vector2)P.transform.position);
        Assert.Equal(P.maxHealth, P.health);
        Assert.Equal("WakeUp", Skeleton.AnimationName);
        Engine.Seconds(1.5f);
        Assert.Equal(0f, Fade);
        // The fade has cleared, but input stays disabled until the wake event, after which the
        // player is also marked awake.
        Assert.True(P.disabled);
        Skeleton.state.FireEvent("Wake Up");
        Assert.False(P.disabled);
        Assert.True(P.awake);
        NoErrors();
    }

    [Fact]
    public void DeathWhileANeighbourSceneLoadsStillRespawnsAndFadesIn() {
        Engine.BuildScenes.Add("Next");
        Engine.SceneBuilders["Next"] = () => AddLevelRoot("Next");
        Level(() => Door(Root, 6, "Next", 100));
        // Fifteen steps is early enough that the neighbour scene is still loading when the player
        // dies. The test checks that the fade still returns to 0 and that only one "Next" root
        // exists.
        Engine.Steps(15);
        P.Hurt(P.health);
        Engine.Seconds(6f);
        Assert.Equal(0f, Fade);
        Assert.Single(Engine.FindAll(typeof(GameObject)).Cast<GameObject>(), g => g.name == "Next");
        NoErrors();
    }

    /// <summary>
    /// Dialogue script shared by every locked object in these tests. The first start1 block carries
    /// //need doorKey and //give doorOpen lines, the second start1 block says the door is locked,
    /// and both choices lead to leave, which closes.
    /// </summary>
    const string LockedText = "Door\nstart1::\n//need doorKey\n//give doorOpen x\nThe key fits.\n//[leave] OK\nstart1::\nIt is locked.\n//[leave] OK\nleave::\n//close";

    /// <summary>A door object that talks with the dialogue above when locked.</summary>
    static T Locked<T>(string name, float x, params object[] fields) where T : Component {
        // Registers the script under the English dialogue path so that a DialogueParser with
        // filePath "Locked" can load it. T is then added to the same GameObject as that parser.
        Engine.Prefabs["Localization/EN/Dialogues/Locked"] = new TextAsset(LockedText);
        return Add<T>(Obj<DialogueParser>(name, x, "filePath", "Locked").gameObject, fields);
    }

    /// <summary>
    /// An empty marker used as newPositionTarget, meaning the spot where a screen change puts the
    /// player.
    /// </summary>
    static Transform Target(float x) {
        Transform t = Go("Target", Root).transform;
        t.position = new Vector2(x, StartPos.y);
        return t;
    }

    /// <summary>
    /// Waits for the text, confirms the only choice with Return, and asserts the dialogue has
    /// closed.
    /// </summary>
    static void CloseDialogue() {
        Engine.Seconds(1f);
        Press(KeyCode.Return);
        Engine.Seconds(0.5f);
        Assert.False(PlayerStats.inDialogue);
    }

    [Fact]
    public void GemLocksNeedTheKeyAndTwoOfThemUnlockDetectivePete() {
        Level(() => {
            Locked<GemLockScreenChange>("Gem Lock", 0.5f, "refresh", TriggerRefresh.Persistent, "triggerRange", 1.5f, "newPositionTarget", Target(10));
            Locked<GemLockScreenChange>("Gem Lock 2", 11, "refresh", TriggerRefresh.Persistent, "triggerRange", 1.5f, "newPositionTarget", Target(20));
        });
        Engine.Seconds(0.5f);
        // Without the gem key, Space opens the locked dialogue and the player is not moved.
        Press(KeyCode.Space);
        Assert.True(PlayerStats.inDialogue);
        CloseDialogue();
        Assert.Equal(StartPos, (Vector2)P.transform.position);

        PlayerStats.Instance.AddItem("gemKey");
        // With the key, the player is disabled and is at the target x = 10 by 1 s. Control returns
        // and the fade clears by 2.5 s.
        Press(KeyCode.Space);
        Assert.True(P.disabled);
        Engine.Seconds(1f);
        Assert.Equal(new Vector2(10, StartPos.y), (Vector2)P.transform.position);
        Engine.Seconds(1.5f);
        Assert.False(P.disabled);
        Assert.Equal(0f, Fade);
        // One opened gem lock does not unlock the achievement; the second one at x = 11 does.
        Assert.Empty(Steamworks.SteamUserStats.Unlocked);

        // A 0.2 s step right from x = 10 brings the player within the second lock's 1.5 range.
        Hold(KeyCode.RightArrow, 0.2f);
        Press(KeyCode.Space);
        Engine.Seconds(1f);
        Assert.Equal(new Vector2(20, StartPos.y), (Vector2)P.transform.position);
        Assert.Contains("DetectivePete", Steamworks.SteamUserStats.Unlocked);
        NoErrors();
    }

    [Fact]
    public void LockedDoorOpensWithItsItemAndTheMansionDoorWithFourSongs() {
        GameObject bolt = null;
        Level(() => {
            ScreenChangeAction exit = Obj<ScreenChangeAction>("Door", 0.5f, "refresh", TriggerRefresh.Persistent, "triggerRange", 1.5f, "newPositionTarget", Target(10));
            // The exit starts disabled, and LockedDoor links it to the bolt child. Until the door
            // is unlocked, Space only produces the locked dialogue.
            exit.enabled = false;
            GameObject door = Locked<DialogueTrigger>("Lock", 0.5f, "range", 1.5f).gameObject;
            bolt = Go("Bolt", door.transform);
            Add<LockedDoor>(door, "doorLock", bolt, "door", exit);
            Add<InventoryTrigger>(door);
            Locked<MansionDoor>("Mansion", 11, "refresh", TriggerRefresh.Persistent, "triggerRange", 1.5f, "manualTransition", true,
                "TransitionToScene", FirstLevel, "TransitionToCoords", new Vector2(20, StartPos.y), "fadeOutDuration", 0.5f, "fadeInDuration", 0.5f);
        });
        Engine.Seconds(0.5f);
        Press(KeyCode.Space);
        Assert.True(PlayerStats.inDialogue);
        CloseDialogue();
        Assert.True(bolt.activeSelf);

        PlayerStats.Instance.AddItem("doorKey");
        Press(KeyCode.Space);
        CloseDialogue();
        // Once doorKey is held, closing the dialogue hides the bolt. The next Space uses the exit
        // directly, with no dialogue, and moves the player to x = 10.
        Assert.False(bolt.activeSelf);
        Press(KeyCode.Space);
        Assert.False(PlayerStats.inDialogue);
        Engine.Seconds(2f);
        Assert.Equal(new Vector2(10, StartPos.y), (Vector2)P.transform.position);

        Hold(KeyCode.RightArrow, 0.2f);
        // With three songs the mansion door only talks. With four it transitions without dialogue
        // to FirstLevel at x = 20.
        PlayerStats.Instance.songsLearned = 3;
        Press(KeyCode.Space);
        Assert.True(PlayerStats.inDialogue);
        CloseDialogue();
        PlayerStats.Instance.songsLearned = 4;
        Press(KeyCode.Space);
        Assert.False(PlayerStats.inDialogue);
        Engine.Seconds(1.5f);
        Assert.Equal(new Vector2(20, StartPos.y), (Vector2)P.transform.position);
        NoErrors();
    }

    /// <summary>
    /// A screen 14 units tall with an orthographic size of 5, centred 2 units above the start
    /// height. A "Hills" child sits at its centre at z = 10.
    /// </summary>
    static ScreenBox Box(float x, float width) {
        Vector2 c = new Vector2(x, StartPos.y + 2);
        ScreenBox box = Obj<ScreenBox>("Screen " + x, Root, x, "center", c, "width", width, "height", 14f, "camOrtho", 5f);
        box.transform.position = c;
        Go("Hills", box.transform).transform.position = new Vector3(x, c.y, 10);
        return box;
    }

    /// <summary>
    /// The camera view fits inside the box when the camera's distance from the centre plus half the
    /// view size is within half the box size on each axis, with 1e-3 of slack. For example, with
    /// width 24 and a view 16 wide, the camera may be at most 4 units from centre.x.
    /// </summary>
    static bool ViewInside(ScreenBox b) {
        Vector2 view = CameraMovement.c.OrthoSize(Camera.main.orthographicSize), cam = Camera.main.transform.position;
        return Mathf.Abs(cam.x - b.center.x) + view.x / 2 <= b.width / 2 + 1e-3f && Mathf.Abs(cam.y - b.center.y) + view.y / 2 <= b.height / 2 + 1e-3f;
    }

    [Fact]
    public void CameraFollowsScreensWithParallaxShakeAndLocks() {
        ScreenBox a = null, b = null;
        Transform tree = null, sign = null;
        int changes = 0;
        Level(() => {
            // Two 24-wide screens centred at 0 and 24 meet at x = 12.
            a = Box(0, 24);
            b = Box(24, 24);
            Transform group = Go("Group", a.transform).transform;
            group.tag = "ParallaxGroup";
            group.position = new Vector3(0, 25, 15);
            tree = Go("Tree", group).transform;
            // "Sign" is created with the extra true argument and stays at its origin. "Tree" in
            // the same ParallaxGroup moves by half the camera's offset from a.center.
            sign = Go("Sign", group, true).transform;
        });
        CameraMovement.onScreenTransition += () => changes++;
        Engine.Seconds(0.5f);
        Hold(KeyCode.RightArrow, 1.5f);
        CameraMovement cam = CameraMovement.c;
        Assert.Same(a, cam.active);
        Assert.True(ViewInside(a));
        Vector2 moved = (Vector2)cam.transform.position - a.center;
        Assert.True(moved.x > 0.2f);
        Assert.Equal(0.5f * moved.x, tree.position.x, 3);
        Assert.Equal(new Vector3(0, 25, 15), sign.position);

        Hold(KeyCode.RightArrow, 1.5f);
        Assert.Same(b, cam.active);
        // Two screen transitions are counted: the first activation of screen a and the switch to
        // screen b.
        Assert.Equal(2, changes);
        Engine.Seconds(1f);
        Assert.True(ViewInside(b));

        // For one step after the shake starts, the camera is offset from currentPos. Once the 0.5
        // s duration has passed, the two match again.
        new ShakeValue { force = 1, duration = 0.5f }.Shake();
        Engine.Step();
        Assert.NotEqual((Vector2)cam.currentPos, (Vector2)cam.transform.position);
        Engine.Seconds(0.5f);
        Assert.Equal((Vector2)cam.currentPos, (Vector2)cam.transform.position);

        // While b is locked, walking left for 2 s cannot take the player past b.min.x, and b stays
        // active. Unlocking lets the camera return to a.
        b.SetScreenLock(true);
        Hold(KeyCode.LeftArrow, 2f);
        Assert.True(P.transform.position.x > b.min.x);
        Assert.Same(b, cam.active);
        b.SetScreenLock(false);
        Hold(KeyCode.LeftArrow, 1f);
        Assert.Same(a, cam.active);
        NoErrors();
    }

    [Fact]
    public void AScreenWithNoLayersOfItsOwnMovesTheGlobalLayersFromTheirOrigins() {
        ScreenBox box = null;
        Transform clouds = null;
        int changes = 0;
        Level(() => {
            // A 32-wide screen centred at x = 4 with no parallax children of its own. From the
            // start position the camera sits left of centre.
            box = Obj<ScreenBox>("Screen", 0, "center", new Vector2(4, StartPos.y), "width", 32f, "height", 14f, "camOrtho", 5f);
            clouds = Go("Clouds", Go("Global Parallax").transform).transform;
            clouds.position = new Vector3(2, 25, 15);
        });
        CameraMovement.onScreenTransition += () => changes++;
        Engine.Seconds(0.5f);
        Assert.Same(box, CameraMovement.c.active);
        Assert.Equal(1, changes);
        Vector2 moved = (Vector2)Camera.main.transform.position - box.center;
        Assert.True(moved.x < -0.2f);
        // The global layer moves from its own origin x = 2 by half the camera offset. For example,
        // an offset of -1 puts it at x = 1.5.
        Assert.Equal(2 + 0.5f * moved.x, clouds.position.x, 3);
        NoErrors();
    }

    [Fact]
    public void NarrowScreenShrinksTheViewToItsWidth() {
        ScreenBox narrow = null;
        Level(() => narrow = Box(0, 8));
        Engine.Seconds(0.5f);
        Assert.Same(narrow, CameraMovement.c.active);
        Assert.True(ViewInside(narrow));
        NoErrors();
    }

    /// <summary>
    /// Automatic triggers with range 1. The Animator is added afterwards so the trigger has
    /// something to set "Active" on.
    /// </summary>
    static AnimationTrigger Anim(string name, float x, TriggerRefresh refresh) {
        AnimationTrigger t = Obj<AnimationTrigger>(name, x, "refresh", refresh, "triggerRange", 1f, "automatic", true);
        t.gameObject.AddComponent<Animator>();
        return t;
    }

    static AudioOneShot Sound(string name, float x, TriggerRefresh refresh, AudioClip clip) =>
        Obj<AudioOneShot>(name, x, "refresh", refresh, "triggerRange", 1f, "sound", clip, "volume", 1f);

    [Fact]
    public void NewSaveTriggersStayOffAfterALoadWhileOnSceneLoadOnesComeBack() {
        Level(() => {
            Anim("Remembered", 1, TriggerRefresh.NewSave);
            Sound("Remembered Sound", 1.5f, TriggerRefresh.NewSave, Clip("Ding"));
            Anim("Again", 2.5f, TriggerRefresh.OnSceneLoad);
            AnimationTrigger raised = Anim("Raised", 2, TriggerRefresh.OnSceneLoad);
            // "Raised" sits three units below the walking line, with triggerPosition 3 set, and
            // still fires when the player walks past.
            Set(raised, "triggerPosition", 3f);
            raised.transform.position += Vector3.down * 3;
        });
        Engine.Seconds(0.5f);
        Hold(KeyCode.RightArrow, 1f);
        Assert.True(Root.Find("Remembered").GetComponent<Animator>().GetBool("Active"));
        Assert.True(Root.Find("Raised").GetComponent<Animator>().GetBool("Active"));
        Assert.True(Root.Find("Again").GetComponent<Animator>().GetBool("Active"));
        // A one-shot sound object deactivates itself after playing.
        Assert.False(Root.Find("Remembered Sound").gameObject.activeSelf);
        PlayerStats.Save();

        // After reloading, NewSave triggers keep their triggered state and replay "Animation", and
        // the NewSave sound stays off. The OnSceneLoad trigger is reset and fires again on the
        // next walk.
        PlayerStats.Load(true);
        Engine.Seconds(3f);
        Assert.Equal(StartPos, (Vector2)P.transform.position);
        AnimationTrigger remembered = Root.Find("Remembered").GetComponent<AnimationTrigger>();
        AnimationTrigger again = Root.Find("Again").GetComponent<AnimationTrigger>();
        Assert.True(remembered.hasBeenTriggered);
        Assert.True(remembered.anim.GetBool("Active"));
        Assert.Equal("Animation", remembered.anim.lastPlayed);
        Assert.False(Root.Find("Remembered Sound").gameObject.activeSelf);
        Assert.False(again.hasBeenTriggered || again.anim.GetBool("Active"));
        Hold(KeyCode.RightArrow, 1f);
        Assert.True(again.anim.GetBool("Active"));
        NoErrors();
    }

    [Fact]
    public void OneTimeTriggersComeBackOnScreenChangeAndSceneLoad() {
        AudioClip ding = Clip("Ding");
        Level(() => {
            Box(0, 24);
            Box(24, 24);
            Sound("Screen", 1, TriggerRefresh.OnScreenChange, ding);
            Sound("Scene", 2, TriggerRefresh.OnSceneLoad, ding);
            // The door at x = 16 leads back to this same level at the start position, so it acts
            // as a scene reload.
            Door(Root, 16, FirstLevel, StartPos.x);
        });
        Engine.Seconds(0.5f);
        GameObject screen = Root.Find("Screen").gameObject, scene = Root.Find("Scene").gameObject;
        Hold(KeyCode.RightArrow, 0.6f);
        Assert.True(Playing(ding));
        Assert.False(screen.activeSelf || scene.activeSelf);
        // Crossing into "Screen 24" re-enables only the OnScreenChange sound. The OnSceneLoad
        // sound returns only after the door reloads the scene.
        Hold(KeyCode.RightArrow, 2f);
        Assert.Equal("Screen 24", CameraMovement.c.active.name);
        Assert.True(screen.activeSelf);
        Assert.False(scene.activeSelf);
        Hold(KeyCode.RightArrow, 1f);
        Assert.True(FadeLoader.fl.isLoading);
        Engine.Seconds(2f);
        Assert.Equal(StartPos, (Vector2)P.transform.position);
        Assert.True(scene.activeSelf);
        NoErrors();
    }

    [Fact]
    public void CutscenePlaysVideoWithSubtitlesSwapsObjectsAndWakesThePlayer() {
        // German is selected so that the subtitle row must show its DE column, "Hallo".
        Localization.currentLanguage = Language.DE;
        GameObject before = null, after = null;
        VideoPlayer video = null;
        AudioClip music = Clip("Music");
        Level(() => {
            GameObject cutscene = Go("Cutscene", Root);
            cutscene.transform.position = new Vector2(1, StartPos.y);
            video = Go("Video", cutscene.transform).AddComponent<VideoPlayer>();
            // A 4-second clip sets how long the cutscene runs before the objects are swapped and
            // the player is woken.
            video.clip = new VideoClip { length = 4 };
            video.gameObject.AddComponent<AudioSource>();
            Add<Subtitles>(cutscene, "subtitlesCSV", new TextAsset("id,EN,DE\n1,Hello,Hallo\n"));
            before = Go("Before", Root);
            after = Go("After", Root);
            after.SetActive(false);
            Add<CutsceneTrigger>(cutscene, "triggerRange", 1f, "playerActivated", true, "wakePlayerAfter", true,
                "videoPlayer", video, "activateObject", after, "disableObject", before);
        });
        Engine.Seconds(3.5f);
        // Music is started just before the trigger fires, to check that the cutscene stops it.
        AudioPool.PlayLoop(music, "music");
        Hold(KeyCode.RightArrow, 0.2f);
        Assert.True(P.disabled && GameMaster.Instance.playingCutscene);
        Engine.Seconds(1f);
        Assert.False(AudioPool.IsPlaying("music"));
        // About a second in, the screen is nearly black while the video plays and the health UI is
        // hidden. By 2.5 s the fade has cleared and the subtitle is showing.
        Assert.True(Fade > 0.9f && video.isPlaying);
        Assert.False(GameMaster.Instance.health.gameObject.activeSelf);
        Engine.Seconds(1.5f);
        Assert.Equal(0f, Fade);
        Assert.Equal("Hallo", GameObject.Find("Subtitles").GetComponentInChildren<Text>().text);
        Engine.Seconds(4.5f);
        // After the video ends, "After" replaces "Before" and the health UI returns. The player is
        // left asleep until the wake event re-enables input.
        Assert.False(video.isPlaying || GameMaster.Instance.playingCutscene);
        Assert.True(after.activeSelf && !before.activeSelf);
        Assert.True(GameMaster.Instance.health.gameObject.activeSelf);
        Assert.False(P.awake);
        Engine.Seconds(1f);
        Assert.Equal(0f, Fade);
        Skeleton.state.FireEvent("Wake Up");
        Assert.False(P.disabled);
        NoErrors();
    }
}
