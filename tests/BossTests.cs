/*
 * Drives each boss fight through real frames of the game: a boss is built with five one-hit
 * phases, the player is teleported beside its hurt box to swing, and frames are stepped until
 * private fields read by reflection show the expected state. Animation clip events are called by
 * hand (Advance after each frame, then StartMusic, SpawnNotes, SingNote, EndSinging and the like).
 * Triggers set during Run collect in the fired set, which lasts for a whole test unless cleared.
 * The four named fights each kill the player mid-fight to check that the boss resets, then play
 * every phase and check the achievement and the owed song.
 */
using System.Collections.Generic;
using Spine.Unity;
using Steamworks;
using UnityEngine;
using Xunit;
using static EnemyTests;
using static GameScenes;

public class BossTests : GameTest {
    static AnimValue Trig(string name) => new AnimValue { valueName = name, type = AnimValue.valueType.Trigger };

    /// <summary>A boss with its parts and five phases of one hit each.</summary>
    static T Boss<T>(Transform sb, Vector2 pos, params object[] fields) where T : BossBase {
        GameObject go = Go(typeof(T).Name, sb);
        go.transform.position = pos;
        go.AddComponent<Animator>();
        go.AddComponent<SkeletonAnimator>();
        Add<BossAnimatorFunctions>(go);
        Add<DialogueParser>(go, "filePath", SaveDialogue);
        // The hurt box is a child object 1.5 units square; Hit aims at its position, so moving it
        // moves every swing.
        BoxCollider2D hurt = Go("Hurt Box", go.transform).AddComponent<BoxCollider2D>();
        hurt.size = new Vector2(1.5f, 1.5f);
        // These defaults give every boss five phases of one hit each, song 2 as its reward and
        // exactly one second between attacks.
        T boss = Add<T>(go, "healthPerPhase", new List<int> { 1, 1, 1, 1, 1 }, "hurtBox", hurt, "unlockSong", 2,
            "orbNotes", new List<AudioClip> { Clip("Note") }, "getHitAnim", Trig("Hit"), "minTimeBetween", 1f, "maxTimeBetween", 1f,
            "bossIntroAnims", new List<AnimValue> { Trig("Intro") }, "transitionToDying", new List<AnimValue> { Trig("Dying") });
        // Set runs after Add, so the caller's fields override these defaults; Jelly uses this to
        // give phase 0 two hits and three seconds between attacks.
        Set(boss, fields);
        return boss;
    }

    /// <summary>A swing from beside the boss's hurt box, landing dx to the right of its centre.</summary>
    static void Hit(BossBase boss, float dx = 0) => Swing(((BoxCollider2D)Get(boss, "hurtBox")).transform.position + Vector3.right * dx);

    static void Swing(Vector3 at) {
        NewPlayer p = NewPlayer.Instance;
        p.hasSword = true;
        // The player stands one faceDir back from the target, so the swing lands on it: with
        // faceDir 1 and a target at (5, 0), the player goes to (4, 0).
        p.Teleport(at - new Vector3(p.faceDir, 0));
        Press(KeyCode.X);
        // The 1.1 seconds let the swing and the boss's reaction play out before the caller reads
        // the boss's state.
        Engine.Seconds(1.1f);
    }

    static object Get(object o, string field) {
        // GetField with DeclaredOnly sees only one class's own fields, so the loop climbs through
        // the base classes to reach private fields declared higher up; an unknown name gives null,
        // which makes Flag and Phase throw on their casts.
        for (System.Type t = o.GetType(); t != null; t = t.BaseType) {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(o);
        }
        return null;
    }

    static bool Flag(BossBase b, string f) => (bool)Get(b, f);
    static int Phase(BossBase b) => (int)Get(b, "currentPhase");
    /// <summary>
    /// A boss counts as busy while p_activeRoutine holds a routine, which is how the tests tell one
    /// attack from the next.
    /// </summary>
    static bool Busy(BossBase b) => Get(b, "p_activeRoutine") != null;

    /// <summary>
    /// Triggers seen by Run, kept across calls until a test clears them, so later assertions can
    /// ask whether a trigger fired at any point.
    /// </summary>
    readonly HashSet<string> fired = new HashSet<string>();

    /// <summary>
    /// Steps frames up to the given time, or until done holds. The boss's clips are a frame long:
    /// each frame ends with their closing event (Advance), and the triggers set are noted in fired.
    /// </summary>
    void Run(BossBase b, float seconds, System.Func<bool> done = null, System.Action frame = null) {
        Animator a = b.GetComponent<Animator>();
        // done is checked before each frame, so a condition already true steps nothing; the cap is
        // seconds times 60 frames, so 0.3 gives 18 frames.
        for (int f = 0; f < seconds * 60 && !(done != null && done()); f++) {
            Engine.Step();
            // The frame callback runs before the triggers are cleared, so it sees what was set
            // during this step, as the bird test needs for Spit.
            frame?.Invoke();
            fired.UnionWith(a.triggers);
            a.triggers.Clear();
            b.Advance();
        }
        // Without done this always passes; with done it fails when the frame cap ran out first,
        // naming the game time reached.
        Assert.True(done == null || done(), "timed out at " + Time.time);
    }

    /// <summary>The intro, with the events of its clip that start the music and the notes.</summary>
    void Intro(BossBase b) {
        // StartMusic and SpawnNotes are called only after activation, as the intro clip's events
        // would come.
        Run(b, 5, () => Flag(b, "activated"));
        b.StartMusic();
        b.SpawnNotes();
    }

    /// <summary>Kills the player during the fight and waits out the respawn at the save point.</summary>
    static void PlayerDies() {
        // The respawn uses the save point set here, at the first level's save position.
        PlayerStats.Instance.prevSavePoint.Set(FirstLevel, SavePointPos);
        NewPlayer.Instance.Hurt(99);
        Engine.Seconds(5);
    }

    [Fact]
    public void BirdBossCoughsThenFightsThroughItsPhases() {
        BirdBoss bird = null;
        GameObject post = null;
        Arena(sb => {
            GameObject wasp = Go("Wasp");
            wasp.layer = LayerMask.NameToLayer("Enemy");
            wasp.AddComponent<SpriteRenderer>();
            wasp.AddComponent<Animator>();
            Add<JellyBee>(wasp, "mask", LayerMask.GetMask("Ground"), "activateRange", 0f, "canAttack", false);
            // Marked as an asset, the wasp serves as the prefab the bird spawns from, as the
            // updraft below does.
            Engine.MarkAsset(wasp);
            GameObject draft = Go("Updraft");
            draft.AddComponent<BoxCollider2D>();
            Add<Updraft>(draft, "art", draft.AddComponent<MeshRenderer>());
            Engine.MarkAsset(draft);
            post = Go("Bird Post Talk", sb);
            bird = Boss<BirdBoss>(sb, StartPos + new Vector2(4, 0.5f), "dialogueRange", 6f, "totalWasps", 5, "waspPrefab", wasp.transform,
                "debrisGraphics", new List<Sprite> { Blank("Debris") }, "blowPoints", new[] { new Vector2(-5, 2), new Vector2(5, 2) },
                "updraftPrefab", draft, "birdPostTalk", post, "coughOrbPos", (Vector3)(StartPos + new Vector2(3, 1)));
            Add<DialogueTrigger>(bird.gameObject, "range", 3f);
            // The post-fight talk starts hidden; its being active at the end shows that the bird's
            // death turned it on.
            post.SetActive(false);
            // With this dialogue count and item in place the bird starts out coughing with the
            // player held still, as the first assertion checks.
            PlayerStats.Instance.IncTalk(SaveDialogue, 1);
            PlayerStats.Instance.AddItem("powerPlant");
        });
        Animator a = bird.GetComponent<Animator>();
        Assert.True(a.GetBool("Cough") && NewPlayer.Instance.disabled);
        // CoughOrb is the cough clip's event; 1.6 seconds later an orb exists and dialogue has
        // begun with the player free again.
        bird.CoughOrb();
        Engine.Seconds(1.6f);
        Assert.NotNull(Object.FindObjectOfType<MusicOrb>());
        Assert.True(PlayerStats.inDialogue && !NewPlayer.Instance.disabled);
        PlayerStats.Instance.AddItem("birdSong");
        Leave();
        // birdBossStart is added only after the dialogue is left, and then the bird is awaited
        // until it activates.
        PlayerStats.Instance.AddItem("birdBossStart");
        Run(bird, 3, () => Flag(bird, "activated"));
        Hit(bird);
        Assert.Equal(1, Phase(bird));
        MusicNote[] notes = Object.FindObjectsOfType<MusicNote>();
        PlayerDies();
        Assert.Equal(0, Phase(bird));
        // Assert.False on a Unity object passes once it is destroyed, so every note from the first
        // attempt is gone after the death.
        Assert.All(notes, n => Assert.False(n));
        Run(bird, 3, () => Flag(bird, "activated"));

        // The attack each phase must show before its hit: updraft in phase 0, spit in phase 1,
        // blow from phase 2 on, as Mathf.Min caps the index at 2.
        string[] added = { "updraft", "spit", "blow" };
        var seen = new HashSet<string>();
        for (int phase = 0; phase < 5; phase++) {
            // At least one attack runs per phase and at most 12, stopping once the required kind
            // has been seen in this or an earlier phase.
            for (int n = 0; n < 12 && (n == 0 || !seen.Contains(added[Mathf.Min(phase, 2)])); n++) {
                string kind = "updraft";
                Run(bird, 10, () => Busy(bird));
                // An attack that neither spits nor blows is counted as an updraft.
                Run(bird, 25, () => !Busy(bird), () => {
                    if (a.triggers.Contains("Spit")) {
                        kind = "spit";
                        // SpawnSpit is the spit clip's event; right after it there must be phase +
                        // 1 JellyBee objects, two in phase 1.
                        bird.SpawnSpit();
                        Assert.Equal(phase + 1, Object.FindObjectsOfType<JellyBee>().Length);
                    }
                    if (a.GetBool("Blowing")) kind = "blow";
                });
                seen.Add(kind);
                // Attacks alone never change the phase; only Hit does.
                Assert.Equal(phase, Phase(bird));
            }
            Hit(bird);
            if (phase < 4) {
                Assert.True(Flag(bird, "isSinging"));
                bird.SingNote();
                // SingNote must set Fill on the note at index phase, the note of the phase just
                // ended.
                Assert.Contains("Fill", ((List<MusicNote>)Get(bird, "notes"))[phase].GetComponent<Animator>().triggers);
                bird.EndSinging();
            }
        }
        // The fifth hit ends the fight without singing; a second later song 2, the unlockSong
        // default, is owed and the post-fight talk is shown.
        Assert.Contains("FlutressFanatic", SteamUserStats.Unlocked);
        Run(bird, 1);
        Assert.Contains(2, PlayerStats.Instance.songsOwed);
        Assert.True(post.activeSelf);
        NoErrors();
    }

    [Fact]
    public void AnUpdraftActivatedAgainLastsItsLifeTimeFromThen() {
        Updraft draft = null;
        Level(() => {
            GameObject go = Go("Updraft", Root);
            go.AddComponent<BoxCollider2D>();
            draft = Add<Updraft>(go, "art", go.AddComponent<MeshRenderer>());
        });
        // The second Activate comes 5 seconds in, and at 9 seconds the updraft is still on, so its
        // life counts from the later call.
        draft.Activate(StartPos);
        Engine.Seconds(5);
        draft.Activate(StartPos);
        Engine.Seconds(4);
        Assert.True(draft.active && draft.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void DrSmileFlipsTheRoomAndGivesTheFinalSong() {
        DrSmileBoss smile = null;
        Transform floor = null;
        Animator room = null;
        Transform lever = null;
        Arena(sb => {
            GameObject knife = Go("Knife");
            knife.AddComponent<SpriteRenderer>();
            Add<Knife>(knife, "throwSpeed", 8f, "stopMask", LayerMask.GetMask("Ground"));
            Engine.MarkAsset(knife);
            Animator rotator = Anim("Rotator", sb);
            rotator.transform.position = StartPos + new Vector2(0, 3);
            room = Anim("Room", sb);
            floor = Go("Room Art", sb).transform;
            smile = Boss<DrSmileBoss>(sb, StartPos + new Vector2(5, 3), "dialogueRange", 8f, "rotator", rotator, "groundSpikes", Anim("Spikes", sb),
                "room", room, "flipObjects", new List<Transform> { floor }, "knifePrefab", knife, "totalKnives", 3, "throwDelay", 0.2f,
                "reappearPosition", new Vector2(-3, 4), "vanishDuration", 1f);
            lever = Anim("Spike Lever", sb).transform;
            lever.position = StartPos + new Vector2(-6, 0);
            // The lever resets the spikes when swung at within 1.5 units; Swing aims straight at
            // its position.
            Add<SpikeResetter>(lever.gameObject, "bossScript", smile, "triggerRange", 1.5f, "onlyOn", true);
        });
        Assert.True(PlayerStats.inDialogue);
        Leave();
        Run(smile, 1, () => Flag(smile, "activated"));
        // Up to a minute for the first room flip to finish; the flipped room art has its y scale
        // at -1, and the death restores it to 1.
        Run(smile, 60, () => Flag(smile, "isFlipped") && !Busy(smile));
        Assert.Equal(-1, floor.localScale.y);
        PlayerDies();
        Assert.False(Flag(smile, "isFlipped"));
        Assert.Equal(1, floor.localScale.y);

        Run(smile, 1, () => Flag(smile, "activated"));
        for (int phase = 0; phase < 5; phase++) {
            for (int n = 0; n < 9; n++) {
                // Each round waits up to 90 seconds for the boss to rest with the room flipped or
                // the spikes up; spikes up means the lever is swung, while a flip without spikes
                // ends the rounds, at most 9.
                Run(smile, 90, () => !Busy(smile) && (Flag(smile, "isFlipped") || smile.spikesUp));
                if (!smile.spikesUp) break;
                Swing(lever.position);
            }
            Assert.Equal(phase, Phase(smile));
            Run(smile, 1);
            // After a second the boss must be back near reappearPosition, taken relative to its
            // parent, within 2.5 units across and 1 up or down.
            Vector3 back = smile.transform.parent.position + new Vector3(-3, 4);
            Assert.InRange(smile.transform.position.x - back.x, -2.5f, 2.5f);
            Assert.InRange(smile.transform.position.y - back.y, -1f, 1f);
            Hit(smile);
            if (phase < 4) {
                Run(smile, 5, () => !Busy(smile));
                // Each hit before the last raises the room animator's Phase by one and leaves the
                // room unflipped while the boss sings.
                Assert.Equal(phase + 1, room.GetInteger("Phase"));
                Assert.True(Flag(smile, "isSinging") && !Flag(smile, "isFlipped"));
                smile.EndSinging();
            }
        }
        // xUnit's Subset takes the superset first, so this checks that Explode, Spikes and Shoot
        // were all fired at some point in the fight.
        Assert.Subset(fired, new HashSet<string> { "Explode", "Spikes", "Shoot" });
        // This fight also sets giveFinalSong on the player besides the achievement and owed song.
        Assert.True(NewPlayer.Instance.giveFinalSong);
        Assert.Contains("DrDestroyer", SteamUserStats.Unlocked);
        Run(smile, 1);
        Assert.Contains(2, PlayerStats.Instance.songsOwed);
        NoErrors();
    }

    /// <summary>The jelly boss's arena with the bells rung; the player stands in its dialogue range.</summary>
    static JellyBoss Jelly() {
        JellyBoss jelly = null;
        Arena(sb => {
            GameObject lb = Go("Lightning Ball", sb);
            LightningBall ball = Add<LightningBall>(lb, "subLightning", new[] { Go("Bolt 0", lb.transform), Go("Bolt 1", lb.transform) },
                "groundCast", LayerMask.GetMask("Ground"), "mainCollider", lb.AddComponent<BoxCollider2D>(), "mainGraphic", lb.AddComponent<SpriteRenderer>());
            // The jelly gets two hits in phase 0 and a fixed three seconds between attacks; the
            // Jelly Wall is the object removed when the battle starts.
            jelly = Boss<JellyBoss>(sb, StartPos + new Vector2(4, 0.5f), "dialogueRange", 6f, "destroyOnBattleStart", Go("Jelly Wall", sb),
                "minBounds", new Vector2(-15, -1), "maxBounds", new Vector2(15, 6), "groundCast", LayerMask.GetMask("Ground"), "lightningBall", ball,
                "healthPerPhase", new List<int> { 2, 1, 1, 1, 1 }, "minTimeBetween", 3f, "maxTimeBetween", 3f);
            // Set before the arena loads, so the jelly is awake when the test begins.
            PlayerStats.Instance.AddItem("allBellsRung");
        });
        return jelly;
    }

    [Fact]
    public void JellyBossWakesToTheBellsAndThrowsThePlayerOffAtDeath() {
        JellyBoss jelly = Jelly();
        LightningBall ball = (LightningBall)Get(jelly, "lightningBall");
        GameObject wall = (GameObject)Get(jelly, "destroyOnBattleStart");
        Animator a = jelly.GetComponent<Animator>();
        Assert.False(a.GetBool("Asleep"));
        Assert.True(PlayerStats.inDialogue);
        Leave();
        Intro(jelly);
        Assert.False(wall.activeSelf);
        // A swing 1.2 left of the hurt box centre leaves health at 2, while one at the centre
        // takes it to 1.
        Hit(jelly, -1.2f);
        Assert.Equal(2, (int)Get(jelly, "health"));
        Hit(jelly);
        Assert.Equal(1, (int)Get(jelly, "health"));
        PlayerDies();
        // Dying restores phase 0's full health of 2 and leaves the boss unactivated until a new
        // intro.
        Assert.Equal(2, (int)Get(jelly, "health"));
        Assert.False(Flag(jelly, "activated"));
        Intro(jelly);

        for (int phase = 0; phase < 5; phase++) {
            fired.Clear();
            // Phases 0 and 1 wait for a Shock trigger, later ones for the Bouncing flag; fired is
            // cleared first so only this phase's triggers count.
            Run(jelly, 15, () => phase < 2 ? fired.Contains("Shock") : a.GetBool("Bouncing"));
            Run(jelly, 10, () => !Busy(jelly));
            if (phase == 0) {
                Assert.Contains("Shock", fired);
                GameObject[] bolts = (GameObject[])Get(ball, "subLightning");
                Run(jelly, 3, () => bolts[0].activeSelf);
                float apart = bolts[0].transform.position.x - bolts[1].transform.position.x;
                // In 0.3 seconds, 18 frames, the two bolts must move more than one unit further
                // apart.
                Run(jelly, 0.3f);
                Assert.True(bolts[0].transform.position.x - bolts[1].transform.position.x > apart + 1);
                Hit(jelly);
                // A hit during the shock stuns the jelly and takes one of phase 0's two health, so
                // the phase is still 0 after it shakes off.
                Assert.True((float)Get(jelly, "stunned") > 0);
                Run(jelly, 3, () => fired.Contains("ShakeOff") && !Busy(jelly));
                Assert.Equal(0, Phase(jelly));
            }
            if (phase == 2) Assert.Contains("Pound", fired);
            Hit(jelly);
            if (phase < 4) {
                Assert.Equal(phase + 1, Phase(jelly));
                // Each phase change leaves stunned below zero while the jelly sings.
                Assert.True(Flag(jelly, "isSinging") && (float)Get(jelly, "stunned") < 0);
                jelly.SingNote();
                jelly.EndSinging();
            }
        }
        // At death the jelly has thrown the player more than 2.5 units to its left.
        Assert.True(jelly.transform.position.x - NewPlayer.Instance.transform.position.x > 2.5f);
        Assert.Contains("MondraMaster", SteamUserStats.Unlocked);
        Run(jelly, 1);
        Assert.Contains(2, PlayerStats.Instance.songsOwed);
        NoErrors();
    }

    [Fact]
    public void SnakeBossEatsTheFattyAndStrikesWhipsAndSpitsSpiders() {
        SnakeBoss snake = null;
        RollableFatty fatty = null;
        Arena(sb => {
            GameObject spider = Go("Spider");
            spider.AddComponent<SpriteRenderer>();
            spider.AddComponent<Animator>();
            Add<Spider>(spider, "mask", LayerMask.GetMask("Ground"), "activateRange", 0f);
            Engine.MarkAsset(spider);
            GameObject fat = Go("Fatty");
            Add<RollableFatty>(fat, "mask", LayerMask.GetMask("Ground"));
            Engine.MarkAsset(fat);
            fatty = Add<RollableFatty>(Go("Fatty", sb), "mask", LayerMask.GetMask("Ground"), "canBeEaten", true);
            fatty.transform.position = StartPos + new Vector2(6, 0);
            snake = Boss<SnakeBoss>(sb, StartPos + new Vector2(4, 3), "dialogueRange", 6f, "minX", 2f, "maxX", 12f, "fatty", fatty, "fattyPrefab", fat,
                "totalSpiders", 3, "spiderPrefab", spider.transform, "bossTitle", Anim("Boss Title", sb));
            // object1 is the fatty, which RemoveObject1 takes away when called as a clip event
            // after the intro.
            snake.GetComponent<BossAnimatorFunctions>().object1 = fatty.gameObject;
            PlayerStats.Instance.AddItem("RollableFatty");
        });
        Animator a = snake.GetComponent<Animator>();
        Assert.True(PlayerStats.inDialogue);
        Assert.False(a.GetBool("Sleeping"));
        Leave();
        Intro(snake);
        // After the intro the snake stands over the fatty, equal in x once both are rounded to one
        // decimal.
        Assert.Equal(fatty.transform.position.x, snake.transform.position.x, 1);
        snake.GetComponent<BossAnimatorFunctions>().RemoveObject1();
        // As with the jelly, a swing 1.2 left of centre does not count, and the centred one moves
        // to phase 1 and removes the boss title.
        Hit(snake, -1.2f);
        Assert.Equal(0, Phase(snake));
        Hit(snake);
        Assert.Equal(1, Phase(snake));
        Assert.Null(GameObject.Find("Boss Title"));
        for (int i = 0; i < 3; i++) {
            snake.StartCoroutine("SpitSpider");
            Run(snake, 2, () => !a.GetBool("Spitting"));
        }
        // With totalSpiders 3 already spat, a fourth SpitSpider does not set Spitting.
        snake.StartCoroutine("SpitSpider");
        Assert.False(a.GetBool("Spitting"));
        Run(snake, 10, () => !Busy(snake));
        PlayerDies();
        Assert.Equal(0, Phase(snake));
        RollableFatty next = Object.FindObjectOfType<RollableFatty>();
        // After the death a fatty that can be eaten is present again for the next intro.
        Assert.True(next && next.canBeEaten);
        Intro(snake);

        var strikes = new Dictionary<int, float>();
        // struck holds the time an Attacking spell began, or -1 between strikes; each end records
        // the strike's length for the current phase, the last one winning.
        float struck = -1;
        var seen = new HashSet<string>();
        for (int phase = 0; phase < 5; phase++) {
            // Attacks repeat, at most 9, until a strike has been timed in this phase; the player
            // is put back at the start each time.
            for (int n = 0; n < 9 && (n == 0 || !strikes.ContainsKey(phase)); n++) {
                NewPlayer.Instance.Teleport(StartPos);
                Run(snake, 10, () => Busy(snake));
                Run(snake, 15, () => !Busy(snake), () => {
                    if (a.GetBool("Attacking") && struck < 0) struck = Time.time;
                    if (!a.GetBool("Attacking") && struck >= 0) {
                        strikes[phase] = Time.time - struck;
                        struck = -1;
                    }
                    if (a.GetBool("Whipping")) seen.Add("whip");
                    if (a.GetBool("Spitting")) seen.Add("spit");
                });
            }
            Hit(snake);
            if (phase < 4) {
                Assert.True(Flag(snake, "isSinging"));
                snake.SingNote();
                snake.EndSinging();
            }
        }
        Assert.Subset(seen, new HashSet<string> { "whip", "spit" });
        Assert.Equal(3, Object.FindObjectsOfType<Spider>().Length);
        // A phase 0 strike lasts about 3 seconds and the last phase's is at least half a second
        // shorter, while the spiders stay capped at 3.
        Assert.InRange(strikes[0], 2.9f, 3.1f);
        Assert.True(strikes[4] < strikes[0] - 0.5f);
        Assert.Contains("SnakeCharmer", SteamUserStats.Unlocked);
        Run(snake, 1);
        Assert.Contains(2, PlayerStats.Instance.songsOwed);
        NoErrors();
    }

    [Fact]
    public void BossBeatenPastTheTimeLimitUnlocksNothing() {
        JellyBoss jelly = Jelly();
        Leave();
        Intro(jelly);
        // 301 seconds pass before the first hit, so the fight runs past its time limit.
        Run(jelly, 301);
        // Six hits clear the 2 + 1 + 1 + 1 + 1 health of the five phases, with singing ended after
        // each phase change.
        for (int i = 0; i < 6; i++) {
            Hit(jelly);
            if (Flag(jelly, "isSinging")) {
                jelly.SingNote();
                jelly.EndSinging();
            }
        }
        // The boss is beaten in its last phase, yet no achievement is unlocked.
        Assert.True(Phase(jelly) == 4 && (int)Get(jelly, "health") <= 0);
        Assert.Empty(SteamUserStats.Unlocked);
        NoErrors();
    }
}
