/*
 * Drives puzzle setups with simulated input and frame stepping. Each test loads the first level
 * with the sword granted and builds its puzzle objects inside Engine.Build. It then presses keys,
 * walks or turns the player by holding an arrow until a condition holds, and advances the engine
 * by frames or seconds. Finally it asserts on animator parameters, positions, inventory and
 * statics. PianoHandler's non-public nested arrays are built by reflection. The two brain tests
 * read instance fields that BuildPotion fills, so it must run first in each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameScenes;

public class PuzzleTests : GameTest {
    /// <summary>
    /// Expression-bodied, so each access reads NewPlayer.Instance again and follows whichever
    /// player the current scene holds.
    /// </summary>
    static NewPlayer P => NewPlayer.Instance;

    /// <summary>
    /// Unless a parent is given, the object is parented under the object found by the first level's
    /// name, so that level must already be loaded. The position is set after parenting, as a world
    /// position.
    /// </summary>
    static GameObject Obj(string name, Vector2 pos, Transform parent = null) {
        GameObject go = Go(name, parent ?? GameObject.Find(FirstLevel).transform);
        go.transform.position = pos;
        return go;
    }

    /// <summary>
    /// Grants the sword right after loading, before the tests strike levers, bells, pylons and the
    /// radio with X.
    /// </summary>
    static void Level() {
        Load(FirstLevel);
        P.hasSword = true;
    }

    /// <summary>
    /// The Animator goes on before the Lever. The elevator test later reads the Animator's
    /// Direction integer. The lever's range is 1 unit around its position.
    /// </summary>
    static Lever AddLever(Vector2 pos, GameObject target) {
        GameObject go = Obj("Lever", pos);
        go.AddComponent<Animator>();
        return Add<Lever>(go, "triggerRange", 1f, "triggerTarget", target);
    }

    /// <summary>
    /// Struck objects are placed here, one unit right of StartPos, so a strike from the start
    /// position reaches them.
    /// </summary>
    static Vector2 Swing => StartPos + Vector2.right;

    /// <summary>
    /// The direction is chosen once from the current x. The key is held for at most 600 frames,
    /// stopping once the player is within 0.3 units, then the player settles for 0.5 s. For an x
    /// equal to the current position, left is chosen but the loop ends at once because the distance
    /// is already under 0.3.
    /// </summary>
    static void WalkTo(float x) {
        KeyCode key = x > P.transform.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow;
        Input.SetKey(key, true);
        for (int i = 0; i < 600 && Mathf.Abs(P.transform.position.x - x) > 0.3f; i++) Engine.Step();
        Input.SetKey(key, false);
        Engine.Seconds(0.5f);
    }

    /// <summary>
    /// Waits until no attack is running, then holds the arrow for at most 60 frames until faceDir
    /// equals dir. Any negative dir means left; zero or positive means right.
    /// </summary>
    static void Face(int dir) {
        KeyCode key = dir < 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
        while (P.isAttacking) Engine.Step();
        Input.SetKey(key, true);
        for (int i = 0; i < 60 && P.faceDir != dir; i++) Engine.Step();
        Input.SetKey(key, false);
        Engine.Seconds(0.3f);
    }

    /// <summary>
    /// Builds a Trigger-type animator value by parameter name, used for the MindDoor right, reset
    /// and wrong animations.
    /// </summary>
    static AnimValue Trig(string name) => new AnimValue { valueName = name, type = AnimValue.valueType.Trigger };

    /// <summary>
    /// Looks up PianoHandler's non-public nested type by name and fills a typed array of n
    /// instances. Each instance is built with the parameterless constructor, then given the
    /// name/value pairs that fields(i) returns, so entries can differ by index. Because the array
    /// has the nested element type, it can be assigned to the handler's field. For example, n = 3
    /// calls fields with 0, 1 and 2.
    /// </summary>
    static Array Nested(string type, int n, Func<int, object[]> fields) {
        Type t = typeof(PianoHandler).GetNestedType(type, BindingFlags.NonPublic);
        Array a = Array.CreateInstance(t, n);
        for (int i = 0; i < n; i++) {
            object o = Activator.CreateInstance(t);
            Set(o, fields(i));
            a.SetValue(o, i);
        }
        return a;
    }

    /// <summary>
    /// One lever strike sends the lift up and moves the water; a second strike reverses the lever
    /// and the water. At 30 units in 60 frames the lift rises 0.5 per frame, and the player riding
    /// it peaks above 32.
    /// </summary>
    [Fact]
    public void LeversLaunchElevatorAndMoveWater() {
        Level();
        Elevator lift = null; Lever lever = null; WaterPhysics water = null;
        Engine.Build(() => {
            // Centred at FloorTop - 0.25 with a 0.5-high box, the lift's top is flush with
            // FloorTop (centre -0.25, half-height 0.25). Its Ground layer lets the player stand on
            // it.
            GameObject go = Obj("Elevator", new Vector2(StartPos.x, FloorTop - 0.25f));
            go.layer = LayerMask.NameToLayer("Ground");
            go.AddComponent<BoxCollider2D>().size = new Vector2(2, 0.5f);
            Add<Stepper>(go);
            lift = Add<Elevator>(go, "topY", 30f, "bottomY", FloorTop - 0.25f, "autoDrop", true);
            Add<ElevatorActivate>(go, "elevator", lift, "setToTopTrigger", true);
            // Both levers sit at Swing, so a single X press reaches both. The returned lever is
            // the elevator's, and the unassigned one targets the water.
            lever = AddLever(Swing, go);
            // The water starts at FloorTop + 3. The test expects it at FloorTop two seconds after
            // the first strike and back at FloorTop + 3 after the second.
            GameObject w = Obj("Water", new Vector2(10, FloorTop + 3));
            w.AddComponent<MeshFilter>();
            w.AddComponent<MeshRenderer>();
            water = Add<WaterPhysics>(w, "width", 4f, "height", 3f, "changeLevelSpeed", 1f);
            AddLever(Swing, w);
        });
        CameraMovement.onScreenTransition(); // the camera enters the lift's screen
        Engine.Seconds(1);
        Press(KeyCode.X);
        Assert.Equal(1, lever.GetComponent<Animator>().GetInteger("Direction"));
        List<float> steps = new List<float>();
        // Twelve frames each rising 30/60 = 0.5 to three decimals means the lift moves at full
        // speed from its first frame.
        for (int i = 0; i < 12; i++) {
            float y = lift.transform.position.y;
            Engine.Step();
            steps.Add(lift.transform.position.y - y);
        }
        Assert.All(steps, d => Assert.Equal(30f / 60, d, 3));
        float top = 0;
        // Sixty further frames let the lift reach topY. The player's highest y over that span is
        // tracked to show the player was carried past the top.
        for (int i = 0; i < 60; i++) {
            Engine.Step();
            top = Mathf.Max(top, P.transform.position.y);
        }
        Assert.Equal(30f, lift.transform.position.y, 3);
        Assert.True(top > 32);
        Assert.True(lift.allowTop && !lift.allowBottom);
        Engine.Seconds(2);
        Assert.Equal(FloorTop, water.transform.position.y, 0.1);
        // The first Z press leaves the lift at the top. After the second, it settles back to its
        // bottomY within five seconds.
        Press(KeyCode.Z);
        Engine.Seconds(1.5f);
        Assert.Equal(30f, lift.transform.position.y, 1);
        Press(KeyCode.Z);
        Engine.Seconds(5);
        Assert.Equal(FloorTop - 0.25f, lift.transform.position.y, 3);
        Press(KeyCode.X);
        Assert.Equal(-1, lever.GetComponent<Animator>().GetInteger("Direction"));
        Engine.Seconds(2);
        Assert.Equal(FloorTop + 3, water.transform.position.y, 0.1);
        NoErrors();
    }

    /// <summary>
    /// Bells stand 4 units apart starting at Swing, so walking to StartPos.x + 4i leaves the player
    /// one unit left of bell i. Each strike adds that bell's item. The third strike replaces the
    /// inventory with allBellsRung, starts dialogue and moves the Final object to the player's x.
    /// </summary>
    [Fact]
    public void SwingRingsEachBellThenAllThree() {
        Level();
        BellRinger[] bells = new BellRinger[3];
        JellyBoss boss = null;
        GameObject final = null;
        Engine.Build(() => {
            final = Obj("Bell Scream", new Vector2(20, 30));
            Add<DialogueParser>(final, "filePath", "TestNPC");
            GameObject arena = Obj("Jelly Arena", new Vector2(30, 30));
            GameObject b = Obj("Jelly Boss", new Vector2(30, 30), arena.transform);
            b.AddComponent<Animator>();
            b.AddComponent<Spine.Unity.SkeletonAnimator>();
            Add<BossSaveTrigger>(b);
            Add<DialogueParser>(b, "filePath", "TestNPC");
            Add<BossAnimatorFunctions>(b);
            boss = Add<JellyBoss>(b, "healthPerPhase", new List<int> { 1 }, "lightningBall", Add<LightningBall>(Obj("Lightning Ball", new Vector2(30, 30))));
            for (int i = 0; i < 3; i++) {
                GameObject bell = Obj("Bell " + i, Swing + Vector2.right * 4 * i);
                bell.AddComponent<Animator>();
                // Each bell gets a dialogue child. After the last bell, bells[2] is expected to
                // have no children left.
                Obj("Bell Dialogue", bell.transform.position, bell.transform);
                bells[i] = Add<BellRinger>(bell, "bellID", i, "jellyBoss", boss, "Final", final, "kinematic", true);
            }
        });
        Engine.Seconds(0.5f);
        Animator bossAnim = boss.GetComponent<Animator>();
        List<string> inv = PlayerStats.Instance.inventory;
        for (int i = 0; i < 3; i++) {
            WalkTo(StartPos.x + 4 * i);
            Press(KeyCode.X);
            Engine.Seconds(0.3f);
            // The slice trims the expected list to the bells rung so far: i = 0 gives {"bell0"},
            // and i = 1 gives {"bell0","bell1"}. The third bell is checked after the loop.
            if (i < 2) Assert.Equal(new[] { "bell0", "bell1" }[..(i + 1)], inv);
            // BellsRung reads 1 after the first bell and 2 after the second and third.
            Assert.Equal(i == 0 ? 1 : 2, bossAnim.GetInteger("BellsRung"));
        }
        Assert.Equal(new[] { "allBellsRung" }, inv);
        Assert.True(PlayerStats.inDialogue);
        Assert.Equal(P.transform.position.x, final.transform.position.x, 1);
        Assert.Equal(0, bells[2].transform.childCount);
        NoErrors();
    }

    /// <summary>
    /// Doors d, e, b and a stand at x -3, -5, -7 and -9, with the button at -11.
    /// MindDoor.openedDoors is static and collects the letters in the order struck. Pressing the
    /// button with an incomplete sequence opens the trapdoor. After the full sequence it rings the
    /// mega door, disables the player and leaves the teleport to the door's animation.
    /// </summary>
    [Fact]
    public void DoorbellSequenceOpensMegaDoorElseTrapdoor() {
        Level();
        Animator mega = null, trap = null, button = null;
        GameObject follower = null;
        Engine.Build(() => {
            mega = Obj("Mega Door", new Vector2(-14, 25)).AddComponent<Animator>();
            trap = Obj("Trapdoor", new Vector2(-12, FloorTop)).AddComponent<Animator>();
            foreach (var (letter, x) in new[] { ("d", -3f), ("e", -5f), ("b", -7f), ("a", -9f) }) {
                GameObject door = Obj("Door " + letter, new Vector2(x, StartPos.y));
                door.AddComponent<Animator>();
                door.AddComponent<SpriteRenderer>();
                Add<MindDoor>(door, "letter", letter, "triggerRange", 1f, "parentDoor", mega,
                    "triggerAnim", Trig("Right"), "resetAnim", Trig("Reset"), "wrongAnim", Trig("Wrong"));
            }
            GameObject b = Obj("Mega Door Button", new Vector2(-11, StartPos.y));
            button = b.AddComponent<Animator>();
            Add<MegaDoorButton>(b, "triggerRange", 1f, "megaDoorAnim", mega, "trapDoor", trap);
            follower = Obj("Bird Spot", new Vector2(-20, 30));
            // The teleporter has a single target, so the player is expected to land exactly on the
            // follower's position.
            Add<MegaDoorTeleporter>(mega.gameObject, "targets", new[] { follower.transform });
        });
        List<string> seen = new List<string>();
        // Trace: d then e give "d" and "de". Striking a at -9 out of order clears the string, and
        // the button at -11 still sees "". The second pass builds "deb" and "deba", and b again at
        // -7 makes "debab", the string the final button press follows.
        foreach (float x in new[] { -3f, -5f, -9f, -11f, -3f, -5f, -7f, -9f, -7f }) {
            WalkTo(x);
            Press(KeyCode.Space);
            seen.Add(MindDoor.openedDoors);
            // Only the button stands at -11, and at that point the sequence is empty.
            if (x == -11) {
                Assert.True(trap.GetBool("Open"));
                Assert.Contains("Wrong", button.triggers);
            }
        }
        Assert.Equal(new[] { "d", "de", "", "", "d", "de", "deb", "deba", "debab" }, seen);
        WalkTo(-11);
        Press(KeyCode.Space);
        Assert.Contains("Doorbell", button.triggers);
        Assert.Contains("Open", mega.triggers);
        Assert.True(P.disabled);
        mega.GetComponent<MegaDoorTeleporter>().TeleportPlayer(); // the door animation's event
        Assert.False(P.disabled);
        Assert.Equal(P.transform.position, follower.transform.position);
        NoErrors();
    }

    /// <summary>
    /// The hand lever cycles letters A, B, C, and the select lever records the current letter
    /// toward the phrase "CA". Two strikes show "C". The third strike shows "A", so the hand wraps
    /// past the last letter. Selecting C and then A completes the phrase, sets clockPuzzle,
    /// activates the clock and shows the hidden elevator after waitForElevatorTime.
    /// </summary>
    [Fact]
    public void ClockLeversSpellPhraseAndShowElevator() {
        Level();
        MoveHandLever hand = null; Animator clock = null; GameObject lift = null;
        Engine.Build(() => {
            lift = Obj("Clock Elevator", new Vector2(-20, 30));
            lift.SetActive(false);
            GameObject c = Obj("Clock", new Vector2(-20, 35));
            clock = c.AddComponent<Animator>();
            ClockAnimationTrigger open = Add<ClockAnimationTrigger>(c, "waitForElevatorTime", 1f, "elevator", lift);
            GameObject h = Obj("Move Hand Lever", Swing);
            h.AddComponent<Animator>();
            hand = Add<MoveHandLever>(h, "triggerRange", 1f, "onlyOn", true,
                "moveHand", Obj("Hand", Swing).AddComponent<Animator>(), "letters", new List<string> { "A", "B", "C" });
            GameObject sl = Obj("Select Letter Lever", new Vector2(-6.4f, StartPos.y));
            sl.AddComponent<Animator>();
            Add<SelectLetterLever>(sl, "triggerRange", 1f, "onlyOn", true, "phrase", "CA",
                "glow", Obj("Glow", Swing).AddComponent<Animator>(), "otherLever", hand, "openClock", open);
        });
        Engine.Seconds(0.5f);
        Press(KeyCode.X);
        Engine.Seconds(0.5f);
        Press(KeyCode.X);
        Assert.Equal("C", hand.GetLetter());
        // Standing at -5.4 puts the player one unit right of the select lever at -6.4.
        WalkTo(-5.4f);
        Press(KeyCode.X);
        WalkTo(StartPos.x);
        Press(KeyCode.X);
        Assert.Equal("A", hand.GetLetter());
        WalkTo(-5.4f);
        // The item is absent before this strike and present after it, so only the strike that
        // completes the phrase sets it.
        Assert.False(PlayerStats.Instance.GetItem("clockPuzzle"));
        Press(KeyCode.X);
        Assert.True(PlayerStats.Instance.GetItem("clockPuzzle"));
        // The clock turns Active one frame later, while the elevator stays hidden until the 1 s
        // wait has passed.
        Engine.Step();
        Assert.True(clock.GetBool("Active"));
        Assert.False(lift.activeSelf);
        Engine.Seconds(1);
        Assert.True(lift.activeSelf);
        NoErrors();
    }

    /// <summary>
    /// Three songs are defined: abc and cde open chests 0 and 1, and gfe is the final song. Only
    /// song 0 is unlocked at first. Playing it opens chest 0 without the Cheater achievement.
    /// Playing cde before it is unlocked still opens chest 1 but grants Cheater. Unlocking songs 1
    /// and 2 and playing gfe starts the cutscene and grants ComaKing.
    /// </summary>
    [Fact]
    public void PianoSongsOpenChestsAndFinalSongRunsCutscene() {
        Level();
        AnimationTrigger[] chests = new AnimationTrigger[2];
        // Seven clips named a to g, in the same order as the keys, so notes[1] is the clip named
        // "b".
        AudioClip[] notes = "abcdefg".Select(c => Clip(c.ToString())).ToArray();
        Engine.Build(() => {
            GameObject cut = Obj("Final Cutscene", new Vector2(-20, 30));
            Add<Subtitles>(cut, "subtitlesCSV", new TextAsset("id,EN\n1,The end"));
            GameObject video = Obj("Video", new Vector2(-20, 30), cut.transform);
            video.AddComponent<AudioSource>();
            UnityEngine.Video.VideoPlayer vp = video.AddComponent<UnityEngine.Video.VideoPlayer>();
            vp.clip = new UnityEngine.Video.VideoClip { length = 5 };
            CutsceneTrigger final = Add<CutsceneTrigger>(cut, "videoPlayer", vp);
            for (int i = 0; i < 2; i++) {
                GameObject chest = Obj("Chest " + i, new Vector2(-10 - 2 * i, StartPos.y));
                chest.AddComponent<Animator>();
                chests[i] = Add<AnimationTrigger>(chest);
            }
            GameObject piano = Obj("Piano", new Vector2(-3, StartPos.y));
            Add<PianoTrigger>(piano, "range", 1.5f);
            // The piano UI sits under its own canvas rather than the level root. The seven key
            // objects start inactive.
            GameObject ui = Go("Piano UI", Go("Piano Canvas", null, true).transform, true);
            Image[] keys = new Image[7];
            for (int i = 0; i < 7; i++) {
                keys[i] = Add<Image>(Go("Key " + i, ui.transform, true));
                keys[i].gameObject.AddComponent<Animator>();
                keys[i].gameObject.SetActive(false);
            }
            GameObject fire = Go("Firework");
            Add<Firework>(fire);
            Engine.MarkAsset(fire);
            // One prompt container is made per ControlType value, each holding one blank prompt
            // image per key.
            int controls = Enum.GetValues(typeof(InputHandler.ControlType)).Length;
            Add<PianoHandler>(ui, "notes", notes, "keys", keys, "backButton", Add<Image>(Go("Back", ui.transform, true)),
                "firePrefab", fire, "finalSongCutscene", final, "safeCheck", "gggg",
                "allPrompts", Nested("ImageContainer", controls, i => new object[] { "images", keys.Select(k => Blank("Prompt")).ToArray() }),
                "songDictionary", Nested("songTrigger", 3, i => new object[] { "notes", new[] { "abc", "cde", "gfe" }[i], "trigger", i < 2 ? chests[i] : null, "finalSong", i == 2 }));
        });
        PlayerStats.Instance.UnlockSong(0);
        WalkTo(-3);
        Press(KeyCode.Space);
        Assert.True(PianoHandler.pianoActive);
        foreach (KeyCode k in new[] { KeyCode.A, KeyCode.B }) Press(k);
        // After A and B, the clip for b is playing.
        Assert.True(Playing(notes[1]));
        Press(KeyCode.C);
        Engine.Step();
        // Completing abc closes the piano without entering dialogue. The chest check follows one
        // frame later.
        Assert.False(PianoHandler.pianoActive || PlayerStats.inDialogue);
        Assert.True(chests[0].anim.GetBool("Active"));
        Assert.DoesNotContain("Cheater", Steamworks.SteamUserStats.Unlocked);
        // A pad's close (B) held as the piano opens counts only once let go.
        Input.SetJoysticks("Pad");
        Input.SetAxis("B", 1);
        Input.SetAxis("Y", 1);
        Engine.Steps(3);
        Assert.True(PianoHandler.pianoActive);
        // After everything is released, a fresh one-frame B press closes the piano. The pad is
        // disconnected before the checking frame.
        Input.ReleaseAll();
        Engine.Step();
        Input.SetAxis("B", 1);
        Engine.Step();
        Input.ReleaseAll();
        Input.SetJoysticks();
        Engine.Step();
        Assert.False(PianoHandler.pianoActive);
        Press(KeyCode.Space);
        foreach (KeyCode k in new[] { KeyCode.C, KeyCode.D, KeyCode.E }) Press(k);
        Engine.Step();
        Assert.True(chests[1].anim.GetBool("Active"));
        Assert.Contains("Cheater", Steamworks.SteamUserStats.Unlocked);
        // Escape while the piano is open closes it and does not pause the game.
        Press(KeyCode.Space);
        Press(KeyCode.Escape);
        Assert.False(PianoHandler.pianoActive || GameMaster.Instance.isPaused);
        PlayerStats.Instance.UnlockSong(1);
        PlayerStats.Instance.UnlockSong(2);
        Press(KeyCode.Space);
        // With songs 1 and 2 unlocked, gfe is the final song. Three frames later a cutscene is
        // playing.
        foreach (KeyCode k in new[] { KeyCode.G, KeyCode.F, KeyCode.E }) Press(k);
        Engine.Steps(3);
        Assert.True(GameMaster.Instance.playingCutscene);
        Assert.Contains("ComaKing", Steamworks.SteamUserStats.Unlocked);
        NoErrors();
    }

    /// <summary>
    /// Pylons stand one unit either side of StartPos. A lit pylon goes out on its own, gone 5.2 s
    /// after the strike. The door opens only while both are lit: pylon 1 alone leaves it shut, and
    /// relighting pylon 0 opens it within three frames.
    /// </summary>
    [Fact]
    public void PylonsLitTogetherOpenTheDoor() {
        Level();
        Pylon[] pylons = new Pylon[2];
        Animator door = null;
        Engine.Build(() => {
            GameObject group = Obj("Pylons", StartPos);
            for (int i = 0; i < 2; i++) {
                // 2 * i - 1 places pylon 0 at x - 1 and pylon 1 at x + 1.
                GameObject go = Obj("Pylon " + i, StartPos + new Vector2(2 * i - 1, 0), group.transform);
                go.AddComponent<Animator>();
                Add<AnimatorFunctions>(go);
                pylons[i] = Add<Pylon>(go);
            }
            PylonHandler handler = Add<PylonHandler>(group, "pylons", pylons);
            GameObject d = Obj("Pylon Door", new Vector2(-10, StartPos.y));
            door = d.AddComponent<Animator>();
            Add<AnimationTrigger>(d);
            Add<PylonDoor>(d, "Controller", handler, "Open", door);
        });
        Face(-1);
        Press(KeyCode.X);
        Assert.True(pylons[0].on && pylons[0].GetComponent<Animator>().GetBool("active"));
        Engine.Seconds(5.2f);
        Assert.False(pylons[0].on);
        Face(1);
        Press(KeyCode.X);
        Engine.Step();
        Assert.True(pylons[1].on);
        Assert.False(door.GetBool("Active"));
        Face(-1);
        Press(KeyCode.X);
        Engine.Steps(3);
        Assert.True(door.GetBool("Active"));
        NoErrors();
    }

    /// <summary>
    /// Each strike plays the next of nine speed clips, wrapping after the ninth, so hit 10 plays
    /// sounds[1]. The test waits 2 s after hit 2 (sounds[2]) and after hit 10 (sounds[1]). Only the
    /// second wait wakes the bees, and they stay asleep on every other hit.
    /// </summary>
    [Fact]
    public void RadioLeftOnRightSpeedWakesJellyBees() {
        Level();
        Animator radio = null, bees = null;
        AudioClip[] sounds = Enumerable.Range(1, 9).Select(i => Clip("Speed " + i)).ToArray();
        Engine.Build(() => {
            GameObject r = Obj("Radio", Swing);
            radio = r.AddComponent<Animator>();
            // Builds the pairs audioClip1 to audioClip9, holding sounds[0] to sounds[8].
            Add<BossAnimatorFunctions>(r, Enumerable.Range(0, 9).SelectMany(i => new object[] { "audioClip" + (i + 1), sounds[i] }).ToArray());
            Add<JellySpeedController>(r, "radioAnimator", radio, "correctSound", 1, "correctDelay", 2f, "iDuration", 0.3f);
            GameObject b = Obj("JellyBeeAnimation", new Vector2(-20, 30));
            bees = b.AddComponent<Animator>();
            Add<AnimationTrigger>(b);
        });
        Engine.Seconds(0.5f);
        for (int hit = 0; hit < 11; hit++) {
            Press(KeyCode.X);
            Engine.Seconds(0.4f);
            Assert.True(Playing(sounds[hit % 9]));
            if (hit == 2 || hit == 10) Engine.Seconds(2);
            Assert.Equal(hit == 10, bees.GetBool("Active"));
        }
        Assert.Contains("Hit", radio.triggers);
        NoErrors();
    }

    /// <summary>
    /// Filled by BuildPotion. xUnit makes a new test-class instance for each test, so these values
    /// are never shared between tests.
    /// </summary>
    BrainItem[] brains;
    Cauldron cauldron;
    Animator pot, potion;

    /// <summary>
    /// The free bird starts one unit above the player. Three brains lie at x -4, -7 and -10, and
    /// the cauldron stands at -14 with a recipe of Septiss then LipflinPin. Brain 0 is Testogina,
    /// which is not in the recipe. One frame is stepped after building so the objects have run a
    /// frame before the test starts.
    /// </summary>
    void BuildPotion() {
        Level();
        brains = new BrainItem[3];
        Engine.Build(() => {
            GameObject bird = Go("Bird");
            bird.transform.position = StartPos + Vector2.up;
            bird.AddComponent<SpriteRenderer>();
            Add<Bird>(bird, "free", true, "frames", new[] { Blank("Bird") }, "animSpeed", 0.1f, "trail", bird.AddComponent<TrailRenderer>(), "rootOffset", new Vector2(-0.75f, 0.75f));
            var types = new[] { Cauldron.BrainType.Testogina, Cauldron.BrainType.Septiss, Cauldron.BrainType.LipflinPin };
            for (int i = 0; i < 3; i++) {
                GameObject brain = Obj("Brain " + i, new Vector2(-4 - 3 * i, FloorTop + 0.3f));
                brain.AddComponent<SpriteRenderer>();
                GameObject hook = Obj("BrainHookDialogue", brain.transform.position, brain.transform);
                // The BrainItem lives on the hook child, while brainObject is its parent. That is
                // why tests compare brains[i].transform.parent with the bird's carried object.
                brains[i] = Add<BrainItem>(hook, "filePath", "PotionBrain", "brainObject", brain.transform, "brainType", types[i]);
                Add<DialogueTrigger>(hook, "range", 1f);
            }
            GameObject c = Obj("Cauldron", new Vector2(-14, StartPos.y));
            pot = c.AddComponent<Animator>();
            GameObject p = Obj("Potion", new Vector2(-14, 26));
            potion = p.AddComponent<Animator>();
            DialogueParser beaker = Add<DialogueParser>(Obj("Beaker", new Vector2(-16, StartPos.y)), "filePath", "TestNPC");
            cauldron = Add<Cauldron>(c, "filePath", "PotionCauldron", "anim", pot, "animTrigger", Add<AnimationTrigger>(p),
                "dropTime", 0.5f, "dropStart", new Vector2(0, 3), "xRange", 0.2f, "beakerDialogue", beaker,
                "recipe", new List<Cauldron.BrainType> { Cauldron.BrainType.Septiss, Cauldron.BrainType.LipflinPin },
                "allBrainItems", brains.ToList());
            Add<DialogueTrigger>(c, "range", 1.5f);
            Add<CauldronAnimCalls>(Obj("Cauldron Graphic", c.transform.position, c.transform), "cauldron", cauldron);
        });
        Engine.Step();
    }

    /// <summary>
    /// Brains go in one at a time in index order. The Testogina brain triggers Wrong and is moved
    /// away until the explosion event puts it back home and re-enables its dialogue trigger. Only
    /// after the third brain, completing Septiss then LipflinPin, is CorrectPotion set and the
    /// potion made active.
    /// </summary>
    [Fact]
    public void BrainsInCauldronMakePotionOrExplode() {
        BuildPotion();
        Transform wrong = brains[0].transform.parent;
        Vector3 home = wrong.position;
        for (int i = 0; i < 3; i++) {
            WalkTo(brains[i].transform.position.x);
            Press(KeyCode.Space);
            Engine.Seconds(3);
            Assert.Equal(brains[i].transform.parent, Bird.Instance.carriedObject);
            WalkTo(-14);
            Press(KeyCode.Space);
            Engine.Seconds(3);
            Assert.Null(Bird.Instance.carriedObject);
            Assert.Equal(i == 0, pot.triggers.Contains("Wrong"));
            Assert.Equal(i == 2, PlayerStats.Instance.GetItem("CorrectPotion"));
            if (i == 0) {
                Assert.NotEqual(home, wrong.position);
                cauldron.GetComponentInChildren<CauldronAnimCalls>().WrongExplosion(); // Wrong's animation event
                // Clearing the trigger keeps the i == 0 check on Wrong false for the two later
                // brains.
                pot.ResetTrigger("Wrong");
                Assert.Equal(home, wrong.position);
                Assert.True(brains[0].GetComponent<DialogueTrigger>().enabled);
            }
        }
        Assert.True(potion.GetBool("Active"));
        NoErrors();
    }

    /// <summary>
    /// Taking a second brain while carrying the first returns the first home. It still exists, and
    /// its dialogue trigger is enabled again.
    /// </summary>
    [Fact]
    public void TakingAnotherBrainReturnsTheCarriedOne() {
        BuildPotion();
        Transform first = brains[0].transform.parent;
        Vector3 home = first.position;
        WalkTo(home.x);
        Press(KeyCode.Space);
        Engine.Seconds(3);
        WalkTo(brains[1].transform.position.x);
        Press(KeyCode.Space);
        Engine.Seconds(3);
        Assert.Equal(brains[1].transform.parent, Bird.Instance.carriedObject);
        Assert.True(first);
        Assert.Equal(home, first.position);
        Assert.True(brains[0].GetComponent<DialogueTrigger>().enabled);
        NoErrors();
    }
}
