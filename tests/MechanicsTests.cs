/*
 * Checks level mechanics: vines, bounce pads, balls, crates and gates, sauces, a cannon, a race, a
 * boat ride, sound and light props, phases and the intro. Each test builds plain GameObjects in
 * the first level, or in a boat scene made by its own builder, and sets component fields by name
 * through Add and Set. It then moves the player with held keys. Until steps at most 60 frames per
 * second asked and returns the condition once more, so asserting its result fails on a timeout.
 * Walk holds a key for the same wait. Near, Block, ScreenAt, Vine and Crate assemble the objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameScenes;

public class MechanicsTests : GameTest {
    const ChainNode.NodeType C = ChainNode.NodeType.Chain, D = ChainNode.NodeType.Detach, G = ChainNode.NodeType.Grab;
    static NewPlayer P => NewPlayer.Instance;
    /// <summary>
    /// The sprite uses a blank square texture at 64 pixels per unit, so the default 64 pixels make
    /// one unit and 32 make half a unit.
    /// </summary>
    static Sprite Art(int px = 64) => Sprite.Create(new Texture2D(px, px), new Rect(0, 0, px, px), new Vector2(.5f, .5f), 64);
    static void Give(string item) => PlayerStats.Instance.AddItem(item);
    static bool Until(System.Func<bool> done, float seconds = 5) {
        // With the default 5 seconds this is at most 300 steps.
        for (int i = 0; i < seconds * 60 && !done(); i++) Engine.Step();
        return done();
    }

    static bool Walk(KeyCode key, System.Func<bool> done, float seconds = 5) {
        // The key is released and one step taken even on a timeout, so the next key starts from a
        // released state.
        Input.SetKey(key, true);
        bool ok = Until(done, seconds);
        Input.SetKey(key, false);
        Engine.Step();
        return ok;
    }

    static GameObject Near(string name, float dx, float dy = 0) {
        GameObject go = Go(name, Root);
        go.transform.position = StartPos + new Vector2(dx, dy);
        return go;
    }

    static GameObject Block(string name, Transform parent, Vector2 pos, Vector2 size, string layer = "Default") {
        GameObject go = Go(name, parent);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = pos;
        // The box collider gets the given size, and the object keeps the layer chosen by the
        // caller.
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    }

    /// <summary>A camera screen; entering it is a screen change.</summary>
    static Transform ScreenAt(Vector2 center) {
        GameObject go = Go("Screen", Root);
        go.transform.position = center;
        // A 24 by 14 screen centred on center, with an empty Backdrop child.
        Add<ScreenBox>(go, "center", center, "width", 24f, "height", 14f, "camOrtho", 5f);
        Go("Backdrop", go.transform);
        return go.transform;
    }

    /// <summary>A vine hanging from top, one node a unit.</summary>
    static Chain Vine(Vector2 top, bool bomb, params ChainNode.NodeType[] types) {
        // Node i sits i units below top, and every node shares the bomb flag. The LineRenderer is
        // fetched after Chain is added, not added here, and is given a material with a 90 pixel
        // texture.
        Chain chain = null;
        Engine.Build(() => {
            GameObject go = Go("Vine", Root);
            go.transform.position = top;
            chain = Add<Chain>(go);
            go.GetComponent<LineRenderer>().material = new Material((Shader)null) { mainTexture = new Texture2D(90, 90) };
            for (int i = 0; i < types.Length; i++) {
                GameObject n = Block("Node " + i, go.transform, top + Vector2.down * i, new Vector2(.5f, .5f));
                Add<ChainNode>(n, "nodeType", types[i], "isBomb", bomb, "attachSprite", Art(32), "bombSprite", Art(32), "detachSprite", Art());
            }
        });
        return chain;
    }

    static T Crate<T>(Transform parent, float x, int health, params object[] fields) where T : Breakable {
        // The crate is a 1 by 1 box whose centre is half a unit above FloorTop, so it rests on the
        // floor. It has a 0.3 unit Piece child carrying PhysicsBase. Zero shake values are passed,
        // and the caller's fields are set after the defaults.
        GameObject go = Block("Crate", parent, new Vector2(x, FloorTop + .5f), Vector2.one);
        go.AddComponent<SpriteRenderer>();
        Add<PhysicsBase>(Block("Piece", go.transform, new Vector2(x + .2f, FloorTop + .7f), new Vector2(.3f, .3f)));
        T crate = Add<T>(go, "maxHealth", health, "mask", LayerMask.GetMask("Ground"), "screenShakeHit", new ShakeValue(), "screenShakeDie", new ShakeValue());
        Set(crate, fields);
        return crate;
    }

    // J36
    [Fact]
    public void VineKnocksBackBareHandsAndCarriesGauntlets() {
        Load(FirstLevel);
        // The grab node is the fourth child, 3 units below the top, which hangs 3 units above the
        // start, 2 units to the right.
        Chain vine = Vine(new Vector2(2, StartPos.y + 3), false, C, C, C, G);
        Engine.Seconds(1);
        // Walking into the vine bare-handed throws the player out of control. Within ten steps the
        // player has moved more than 0.2 units back left without being tethered.
        Assert.True(Walk(KeyCode.RightArrow, () => P.outOfControl));
        float x = P.transform.position.x;
        Engine.Steps(10);
        Assert.True(P.transform.position.x < x - .2f && !P.onTether);

        Give("gauntlets");
        Engine.Seconds(1);
        // With gauntlets the player tethers to the grab node and after a second hangs about 3
        // units below the top. The check is to 1 decimal place.
        Assert.True(Walk(KeyCode.RightArrow, () => P.onTether));
        Assert.Equal(vine.transform.GetChild(3), P.tether);
        Engine.Seconds(1);
        Assert.Equal(3, Vector2.Distance(P.transform.position, vine.transform.position), 1);
        // Z lets go and clears both onTether and tether.
        Press(KeyCode.Z);
        Assert.False(P.onTether);
        Assert.Null(P.tether);
        NoErrors();
    }

    // J36
    [Fact]
    public void SharpenedSwordCutsVineWhoseBombFruitBlastsMetalBoxThenVineRegrows() {
        Load(FirstLevel);
        Chain vine = Vine(new Vector2(.8f, StartPos.y + 2.25f), true, C, C, D, G);
        MetalBox box = null;
        Animator mushroom = null;
        Engine.Build(() => {
            mushroom = Anim("Mushroom", Root);
            // The metal box includes Swing in its mask but also lists it in ignoreLayers. Breaking
            // the box is expected to trigger "launch" on the mushroom animator.
            box = Crate<MetalBox>(Root, 2.2f, 1, "mask", LayerMask.GetMask("Ground", "Swing"), "ignoreLayers", LayerMask.GetMask("Swing"));
            Add<MushroomActivator>(box.gameObject, "item", mushroom);
        });
        LineRenderer line = vine.GetComponent<LineRenderer>();
        ChainNode fruitNode = vine.transform.GetChild(3).GetComponent<ChainNode>();
        Engine.Seconds(1);
        Assert.Equal(.5f, line.startWidth); // 90 pixel texture
        Give("sword");
        // A plain sword leaves all 4 line points in place.
        Press(KeyCode.X);
        Engine.Seconds(.5f);
        Assert.Equal(4, line.positionCount);

        Give("sharpened");
        // A sharpened sword cuts the vine at the detach node, leaving 2 points. The bomb fruit
        // then shows and the grab node's sprite hides.
        Press(KeyCode.X);
        Assert.Equal(2, line.positionCount);
        Assert.True(fruitNode.fruit.gameObject.activeSelf);
        Assert.False(fruitNode.sr.enabled);
        Assert.True(box.enabled);
        // About 5.5 seconds later the fruit is gone and the metal box is broken and hidden. After
        // 8 more seconds the vine is back to 4 points with the node sprite shown again.
        Engine.Seconds(5.5f);
        Assert.False(fruitNode.fruit.gameObject.activeSelf);
        Assert.False(box.enabled || box.GetComponent<SpriteRenderer>().enabled);
        Assert.Contains("launch", mushroom.triggers);
        Engine.Seconds(8);
        Assert.Equal(4, line.positionCount);
        Assert.True(fruitNode.sr.enabled);
        NoErrors();
    }

    // J36
    [Fact]
    public void PlainLinksOfACutPieceComeBackActiveWhenTheVineRegrows() {
        Load(FirstLevel);
        Chain vine = Vine(new Vector2(.8f, StartPos.y + 1.25f), false, C, D, C);
        // The node types are chain, detach and chain, so the third child is a plain link below the
        // cut.
        ChainNode link = vine.transform.GetChild(2).GetComponent<ChainNode>();
        Engine.Seconds(1);
        Give("sword");
        Give("sharpened");
        Press(KeyCode.X);
        // The cut makes the link inactive, and after 10 seconds of regrowth it is active again.
        Assert.False(link.active);
        Engine.Seconds(10);
        Assert.True(link.active);
        NoErrors();
    }

    // J37
    [Fact]
    public void BouncePadLaunchesThePlayerWhoStepsOnIt() {
        Load(FirstLevel);
        AudioClip boing = Clip("Boing");
        Engine.Build(() => {
            // The pad is a 2 by 0.5 block on the Ground layer whose top is level with the floor
            // top.
            GameObject pad = Block("Bounce Pad", Root, new Vector2(2, FloorTop + .25f), new Vector2(2, .5f), "Ground");
            Add<Stepper>(pad);
            Add<Bouncer>(pad, "bounceSounds", new List<AudioClip> { boing });
        });
        // Walking right until the bounce sound plays, then within 2 seconds the player must rise
        // more than 3.3 units above the start.
        Assert.True(Walk(KeyCode.RightArrow, () => Playing(boing)));
        Assert.True(Until(() => P.transform.position.y > StartPos.y + 3.3f, 2));
        NoErrors();
    }

    // J37
    [Fact]
    public void SquishyBallFliesOffASwingAndBouncesThePlayerOffAWall() {
        Load(FirstLevel);
        AudioClip squash = Clip("Squash");
        SquishyBall ball = null;
        Engine.Build(() => {
            Block("Wall", Root, new Vector2(5, StartPos.y), new Vector2(1, 4), "Ground");
            GameObject go = Block("Ball", Root, new Vector2(1.2f, FloorTop + .5f), Vector2.one);
            GameObject art = Go("Art", go.transform);
            art.AddComponent<SpriteRenderer>().sprite = Art();
            ball = Add<SquishyBall>(go, "mask", LayerMask.GetMask("Ground", "PushBox"), "bounceBackSound", squash);
            // The Squisher scales the Art child, and its pb field points at the ball.
            Add<Squisher>(go, "squishObject", art.transform, "pb", ball);
        });
        Engine.Seconds(.5f);
        Give("sword");
        Vector2 start = ball.transform.position;
        Press(KeyCode.X);
        Engine.Seconds(.2f);
        // A swing sends the ball up and to the right within 0.2 seconds. On landing the art's x
        // scale stretches past 1.5 within a second.
        Assert.True(ball.transform.position.y > start.y + .2f && ball.transform.position.x > start.x);
        Assert.True(Until(() => ball.transform.GetChild(0).localScale.x > 1.5f, 1)); // squished on landing
        Engine.Seconds(2);
        // Walking into the resting ball knocks the player out of control and plays the sound named
        // bounceBackSound. Over ten steps the player moves back left.
        Assert.True(Walk(KeyCode.RightArrow, () => P.outOfControl));
        Assert.True(AudioPool.IsPlaying("bounceBackSound"));
        float x = P.transform.position.x;
        Engine.Steps(10);
        Assert.True(P.transform.position.x < x);
        NoErrors();
    }

    // J38
    [Fact]
    public void SwingBreaksCratesDroppingCoinAndCardAndTheGateOpensAfterAll() {
        Load(FirstLevel);
        Sprite cracked = Art();
        WoodenBox a = null, b = null;
        MetalBox metal = null;
        Animator gate = null;
        Engine.Build(() => {
            Transform screen = ScreenAt(StartPos);
            // Crate a has 2 health and one cracked state sprite, and crate b has 1. The metal
            // crate is parented to Root, not the screen, and is not among the gate's required
            // breakables.
            a = Crate<WoodenBox>(screen, 1.2f, 2, "states", new List<Sprite> { cracked });
            Add<CoinHolder>(a.gameObject);
            b = Crate<WoodenBox>(screen, -2f, 1);
            Add<CardHolder>(b.gameObject);
            metal = Crate<MetalBox>(Root, -4.5f, 1, "mask", LayerMask.GetMask("Ground", "Swing"), "ignoreLayers", LayerMask.GetMask("Swing"));
            GameObject g = Go("Gate", Root);
            gate = g.AddComponent<Animator>();
            Add<EnemyGate>(Go("Enemy Gate", screen), "requiredBreakables", new Breakable[] { a, b }, "gateAnimationTrigger", Add<AnimationTrigger>(g));
        });
        Engine.Seconds(.5f);
        Give("sword");
        Press(KeyCode.X);
        // The first hit leaves a with 1 health and shows the cracked sprite.
        Assert.Equal(1, a.health);
        Assert.Same(cracked, a.GetComponent<SpriteRenderer>().sprite);
        Engine.Seconds(1);
        // Walks until the player is within 1.2 units of crate a, then swings again.
        Walk(KeyCode.RightArrow, () => a.transform.position.x - P.transform.position.x < 1.2f);
        Press(KeyCode.X);
        Assert.Equal(0, a.health);
        Assert.False(a.GetComponent<SpriteRenderer>().enabled);
        Transform piece = a.transform.Find("Piece");
        Vector3 p0 = piece.position;
        Engine.Seconds(.2f);
        // The broken crate hides its sprite and its Piece keeps flying, still active. Its
        // CoinHolder leaves exactly one Coin.
        Assert.True(piece.gameObject.activeSelf && piece.position != p0);
        Assert.Single(Object.FindObjectsOfType<Coin>());
        Engine.Seconds(2.5f);
        // The gate stays shut while crate b is unbroken.
        Assert.False(gate.GetBool("Active"));

        Walk(KeyCode.LeftArrow, () => P.transform.position.x - b.transform.position.x < 1.2f);
        Press(KeyCode.X);
        Assert.Equal(0, b.health);
        // Breaking b leaves exactly one ComaCard from its CardHolder.
        Assert.Single(Object.FindObjectsOfType<ComaCard>());
        Walk(KeyCode.LeftArrow, () => P.transform.position.x - metal.transform.position.x < 1.2f);
        Press(KeyCode.X);
        // Hitting the metal box throws the player out of control and leaves its health at 1. The
        // gate opens within 2 seconds, once a and b are both broken.
        Assert.True(P.outOfControl && metal.health == 1);
        Assert.True(Until(() => gate.GetBool("Active"), 2));
        NoErrors();
    }

    // J38
    [Fact]
    public void KilledCratesDropOnceAndStillOpenTheirGateAfterASaveIsLoaded() {
        WoodenBox a = null, b = null;
        Animator gate = null;
        // Level puts the content into the scene builder, so it is built again when the save is
        // loaded.
        Level(() => {
            Transform screen = ScreenAt(StartPos);
            a = Crate<WoodenBox>(screen, 3f, 2);
            b = Crate<WoodenBox>(screen, -3f, 1);
            Add<CoinHolder>(a.gameObject);
            foreach (WoodenBox c in new[] { a, b }) Add<BreakTrigger>(c.gameObject, "refresh", TriggerRefresh.NewSave);
            gate = Go("Gate", Root).AddComponent<Animator>();
            Add<EnemyGate>(Go("Enemy Gate", screen), "requiredBreakables", new Breakable[] { a, b }, "gateAnimationTrigger", Add<AnimationTrigger>(gate.gameObject));
        });
        Engine.Seconds(.5f);
        // A second KillObject on the dead crate drops no second coin.
        a.KillObject();
        a.KillObject();
        Assert.Single(Object.FindObjectsOfType<Coin>());
        b.KillObject();
        Engine.Seconds(.5f);
        // After saving and loading, both crates stay inactive, and within 3 seconds the gate opens
        // again.
        PlayerStats.Save();
        PlayerStats.Load(true);
        Engine.Seconds(3f);
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        Assert.True(Until(() => gate.GetBool("Active"), 3));
        NoErrors();
    }

    // J38, Breakable.cs:199
    [Fact]
    public void HitSparkReusedWhileShowingStaysItsFullTime() {
        Load(FirstLevel);
        Breakable crate = null;
        GameObject spark = null;
        Engine.Build(() => {
            // The crate is immovable with 20 health, a 0.02 second invulnerability and a Hit
            // Particles child for the spark.
            crate = Crate<Breakable>(Root, .9f, 20, "iDuration", .02f, "immovable", true);
            spark = Go("Hit Particles", crate.transform);
        });
        Engine.Seconds(.5f);
        Give("sword");
        Press(KeyCode.X);
        float first = Time.time;
        Assert.True(spark.activeSelf);
        // The test swings every 0.1 seconds or so until health is 9 or less, and all the swings
        // must come within 1.5 seconds of the first. Checked 2.1 seconds after the first hit, the
        // spark is still active, following the latest hit.
        while (crate.health > 9) {
            Engine.Seconds(.1f);
            Press(KeyCode.X);
        }
        Assert.True(crate.health > 0 && Time.time - first < 1.5f);
        Until(() => Time.time > first + 2.1f);
        Assert.True(spark.activeSelf);
        NoErrors();
    }

    // J38
    [Fact]
    public void KnockableWobblesThenBreaksOnASecondKnock() {
        Load(FirstLevel);
        Animator anim = null;
        Breakable crate = null;
        Engine.Build(() => {
            crate = Crate<Breakable>(Root, 2f, 3);
            anim = crate.gameObject.AddComponent<Animator>();
            // Knockable reacts within 1.2 units, on a crate with 3 health.
            Add<Knockable>(crate.gameObject, "range", 1.2f);
        });
        // The first approach plays KnockRight. The player backs off for 0.4 seconds, waits 2
        // seconds and clears the triggers.
        Assert.True(Walk(KeyCode.RightArrow, () => anim.triggers.Contains("KnockRight")));
        Walk(KeyCode.LeftArrow, () => false, .4f);
        Engine.Seconds(2);
        anim.triggers.Clear();
        // A second approach knocks again without BreakRight. The third, right after it, gives
        // BreakRight, sets health to 0 and disables the crate.
        Assert.True(Walk(KeyCode.RightArrow, () => anim.triggers.Contains("KnockRight"), 1));
        Walk(KeyCode.LeftArrow, () => false, .4f);
        Assert.DoesNotContain("BreakRight", anim.triggers);
        Assert.True(Walk(KeyCode.RightArrow, () => anim.triggers.Contains("BreakRight"), 1));
        Assert.Equal(0, crate.health);
        Assert.False(crate.enabled);
        NoErrors();
    }

    // J38
    [Fact]
    public void SwingingTheCageOpenFreesTheBird() {
        Load(FirstLevel);
        Cage cage = null;
        Bird bird = null;
        Engine.Build(() => {
            // The cage is a 1 health crate at x 1.2, and the bird stands 0.4 units to its right.
            cage = Crate<Cage>(Root, 1.2f, 1);
            GameObject go = Near("Bird", 1.6f);
            go.AddComponent<SpriteRenderer>();
            Add<DialogueParser>(go, "filePath", "TestNPC");
            Add<DialogueTrigger>(go);
            Add<InventoryTrigger>(go);
            bird = Add<Bird>(go, "frames", new[] { Art() }, "animSpeed", .1f, "trail", go.AddComponent<TrailRenderer>());
        });
        Engine.Seconds(.5f);
        Give("sword");
        Press(KeyCode.X);
        // One swing frees the bird, puts "Bird" in the inventory, and disables and hides the cage.
        Assert.True(bird.free && PlayerStats.Instance.GetItem("Bird"));
        Assert.False(cage.enabled || cage.GetComponent<SpriteRenderer>().enabled);
        NoErrors();
    }

    // J39, issue 5
    [Fact]
    public void SaucesCoatTheRollableFattyAndChangeItsDragAndFall() {
        Load(FirstLevel);
        RollableFatty fatty = null;
        GameObject[] coats = new GameObject[2];
        Engine.Build(() => {
            GameObject go = Block("Fatty", Root, new Vector2(1.2f, FloorTop + .5f), Vector2.one);
            for (int i = 0; i < 2; i++) {
                coats[i] = Go("Coat " + i, go.transform);
                coats[i].SetActive(false);
            }
            // The two coat children start inactive and are passed as sauceLayers.
            fatty = Add<RollableFatty>(go, "mask", LayerMask.GetMask("Ground", "PushBox"), "sauceLayers", coats);
            // The Sour floor sauce sits at x 3.4 with 0.5 drag. The Sweet ceiling sauce hangs
            // under a ceiling block at x 9 and sets fall gravity to 0.75.
            Add<FattySauce>(Near("Floor Sauce", 3.4f), "sauce", RollableFatty.Sauce.Sour, "dragForce", .5f, "triggerRange", 1.5f);
            Block("Ceiling", Root, new Vector2(9, StartPos.y + 3), new Vector2(4, 1), "Ground");
            Add<FattySauce>(Near("Ceiling Sauce", 9.4f, 2.4f), "sauce", RollableFatty.Sauce.Sweet, "onCeiling", true, "fallGrav", .75f, "triggerRange", 3f);
        });
        float fall = fatty.persistentForce.y;
        // Pushing the fatty into the floor sauce sets playerDrag to 0.5 and leaves the fall force
        // alone. It shows the second coat, and the fatty can no longer be eaten.
        Assert.True(Walk(KeyCode.RightArrow, () => fatty.playerDrag > 0));
        Assert.Equal(.5f, fatty.playerDrag);
        Assert.Equal(fall, fatty.persistentForce.y);
        Assert.True(coats[1].activeSelf && !coats[0].activeSelf && !fatty.canBeEaten);
        // While the fatty is sour, the pushing player's x velocity falls below 0.03.
        Assert.True(Walk(KeyCode.RightArrow, () => P.velocity.x < .03f, .5f));
        // Pushing on, the fatty's drag returns to 0 before the ceiling sauce is reached.
        Assert.True(Walk(KeyCode.RightArrow, () => fatty.playerDrag == 0));
        // The ceiling sauce replaces the fall force with 0.75 and sets drag to 1. It shows the
        // first coat, and the fatty can be eaten again.
        Assert.True(Walk(KeyCode.RightArrow, () => fatty.persistentForce.y != fall, 8));
        Assert.Equal(.75f, fatty.persistentForce.y);
        Assert.Equal(1, fatty.playerDrag);
        Assert.True(coats[0].activeSelf && fatty.canBeEaten);
        // Within 3 seconds the fatty rises more than 1.5 units above the start.
        Assert.True(Until(() => fatty.transform.position.y > StartPos.y + 1.5f, 3));
        NoErrors();
    }

    // J39
    [Fact]
    public void CannonPinsAnEggRolledIntoIt() {
        Load(FirstLevel);
        GameObject egg = null;
        Vector2 spot = new Vector2(8, StartPos.y + 2);
        Engine.Build(() => {
            var eggs = new BoxCollider2D[3];
            for (int i = 0; i < 3; i++) {
                // The three eggs are 12 units apart going left, so only the first is near the
                // player. All three spots are the same point.
                GameObject e = Block("Egg " + i, Root, new Vector2(1.2f - 12 * i, FloorTop + .5f), Vector2.one);
                Add<RollableFatty>(e, "mask", LayerMask.GetMask("Ground", "PushBox"));
                eggs[i] = e.GetComponent<BoxCollider2D>();
            }
            egg = eggs[0].gameObject;
            Add<Cannon>(Near("Cannon", 3.4f), "eggs", eggs, "eggSpots", new[] { spot, spot, spot });
        });
        // Walking right rolls the first egg into the cannon at x 3.4 until its RollableFatty is
        // destroyed. One step later the egg sits exactly on its spot.
        Assert.True(Walk(KeyCode.RightArrow, () => !egg.GetComponent<RollableFatty>()));
        Engine.Step();
        Assert.Equal(spot, (Vector2)egg.transform.position);
        NoErrors();
    }

    // J39
    [Fact]
    public void OldFattyOpensTheGateAfterTheLeftSideTalk() {
        Load(FirstLevel);
        Animator gate = null;
        OldFattySwitcher fatty = null;
        Engine.Build(() => {
            ScreenAt(StartPos);
            GameObject g = Go("Gate", Root);
            gate = g.AddComponent<Animator>();
            GameObject f = Near("Old Fatty", 1.2f);
            fatty = Add<OldFattySwitcher>(f, "filePath", "TestNPC", "rightSideDialogue", "TestNPC", "leftSideDialogue", SaveDialogue, "gateTrigger", Add<AnimationTrigger>(g));
            Add<DialogueTrigger>(f, "range", 2f);
        });
        Engine.Steps(2);
        // The player starts left of the fatty at x 1.2, and after two steps the switcher has
        // chosen leftSideDialogue.
        Assert.Equal(SaveDialogue, fatty.filePath);
        // Opens the talk and waits 3 seconds for typing. DownArrow and Return then take the second
        // choice, which closes the talk and sets the gate to Active.
        Press(KeyCode.Space);
        Assert.True(PlayerStats.inDialogue);
        Engine.Seconds(3);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Engine.Steps(3);
        Assert.False(PlayerStats.inDialogue);
        Assert.True(gate.GetBool("Active"));
        NoErrors();
    }

    // J40
    [Fact]
    public void RaceStartsOnItsItemEndsWithWinOrLoseAndResetsOnScreenChange() {
        Load(FirstLevel);
        AudioClip win = Clip("Win"), lose = Clip("Lose");
        Animator race = null;
        DialogueParser dp = null;
        DialogueTrigger dt = null;
        RaceEnder ender = null;
        Engine.Build(() => {
            ScreenAt(StartPos);
            // A second screen 30 units to the right is used later for a screen change.
            ScreenAt(StartPos + new Vector2(30, 0));
            GameObject g = Near("Gomboyssa", 4);
            race = g.AddComponent<Animator>();
            dp = Add<DialogueParser>(g, "filePath", "TestNPC");
            dt = Add<DialogueTrigger>(g, "range", 1f);
            GomboyssaRace gr = Add<GomboyssaRace>(g, "raceAnim", race, "raceVal", new AnimValue { valueName = "Race", type = AnimValue.valueType.Bool, bValue = true },
                "resetRaceVal", new AnimValue { valueName = "Race", type = AnimValue.valueType.Bool });
            ender = Add<RaceEnder>(Near("Finish", 10), "raceLost", SaveDialogue, "raceWon", SaveDialogue, "gomboyssa", g.transform, "gomDP", dp, "gomDT", dt,
                "gomRace", gr, "winSong", win, "loseSong", lose);
        });
        Engine.Step();
        // The startedRace item is taken from the inventory within one step. The race bool is set,
        // and the Gomboyssa parser is marked finished.
        Give("startedRace");
        Engine.Step();
        Assert.False(PlayerStats.Instance.GetItem("startedRace"));
        Assert.True(race.GetBool("Race") && dp.finished);
        // Ending this first race plays the win song and switches the Gomboyssa's dialogue file.
        // Walking right then opens that dialogue.
        ender.MarkFinish();
        ender.EndRace();
        Assert.True(Playing(win));
        Assert.Equal(SaveDialogue, dp.filePath);
        Assert.True(Walk(KeyCode.RightArrow, () => PlayerStats.inDialogue));

        Engine.Seconds(3);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        // After closing the talk, moving to the other screen puts the file back to TestNPC, clears
        // Race and turns off automatic talking.
        P.Teleport(StartPos + new Vector2(30, 0));
        Engine.Steps(3);
        Assert.Equal("TestNPC", dp.filePath);
        Assert.False(race.GetBool("Race") || dt.automatic);

        // A second race started from 8 units right of the start ends with the lose song.
        Give("startedRace");
        P.Teleport(StartPos + new Vector2(8, 0));
        Engine.Step();
        ender.MarkFinish();
        ender.EndRace();
        Assert.True(Playing(lose));
        NoErrors();
    }

    // J41
    [Fact]
    public void BoatRideScrollsWrapsMovesShoreAndOpensFrontWallAt95Percent() {
        const string boat = "BoatLevel";
        BoatController ctrl = null;
        Transform loop = null, cloud = null, shore = null;
        GameObject startShore = null;
        PolygonCollider2D front = null, back = null;
        RotateGameObject wheel = null;
        // The boat scene has its own builder. It adds persistent objects, the player, a camera and
        // a 60 unit floor. It also adds waves tagged LoopingGraphic and a cloud, both at local x
        // 9, and a shore at x 40. The front wall starts enabled and the back wall disabled.
        Engine.SceneBuilders[boat] = () => {
            AddPersistent();
            AddPlayer(StartPos);
            Transform root = AddLevelRoot(boat).transform;
            AddCamera(root, true);
            AddFloor(root, new Vector2(0, FloorTop - .5f), 60);
            loop = Go("Waves", root).transform;
            loop.tag = "LoopingGraphic";
            loop.gameObject.AddComponent<SpriteRenderer>().sprite = Art();
            loop.localPosition = new Vector3(9, 0, 0);
            cloud = Go("Cloud", root).transform;
            cloud.localPosition = new Vector3(9, 0, 2);
            shore = Go("Shore", root).transform;
            shore.position = new Vector3(40, 0, 0);
            startShore = Go("Start Shore", root);
            front = Go("Front Wall", root).AddComponent<PolygonCollider2D>();
            back = Go("Back Wall", root).AddComponent<PolygonCollider2D>();
            back.enabled = false;
            wheel = Add<RotateGameObject>(Go("Wheel", root));
            ctrl = Add<BoatController>(Go("Boat", root), "bounds", new Vector2(-10, 10), "parallaxObjects", new[] { loop, cloud }, "moveSpeed", new Vector3(6, 0, 0),
                "wheelSpeedScale", 2f, "waterWheel", wheel, "engineSound", Clip("Engine"), "boatmusic", Clip("Boat Music"),
                "smoke", Go("Smoke", root).AddComponent<ParticleSystem>(), "Shoreline", shore.gameObject, "StartShoreLine", startShore,
                "FrontWall", front, "Backwall", back, "TravelTime", .5f);
        };
        Load(boat);
        Engine.Step();
        // On load the shore is moved to x -2.5, the back wall is enabled and the start shore
        // hidden. The engine and theme_enemy sounds play.
        Assert.Equal(-2.5f, shore.position.x, 3);
        Assert.True(back.enabled && !startShore.activeSelf && front.enabled);
        Assert.True(AudioPool.IsPlaying("boatEngineSound") && AudioPool.IsPlaying("theme_enemy"));
        // The wheel speed is moveSpeed.x 6 times wheelSpeedScale 2, which gives 12.
        Assert.Equal(12, wheel.speed);
        float angle = wheel.transform.eulerAngles.z;
        // Within a second each, the waves scroll past local x 0, the cloud deactivates and the
        // wheel turns.
        Assert.True(Until(() => loop.localPosition.x < 0, 1));
        Assert.True(Until(() => !cloud.gameObject.activeSelf, 1));
        Assert.NotEqual(angle, wheel.transform.eulerAngles.z);

        // Raising TravelTime to 0.95 disables the front wall on the next step, and within a second
        // the engine sound stops.
        Set(ctrl, "TravelTime", .95f);
        Engine.Step();
        Assert.False(front.enabled);
        Engine.Seconds(1);
        Assert.False(AudioPool.IsPlaying("boatEngineSound"));
        NoErrors();
    }

    // J42
    [Fact]
    public void SoundGlowAndPowerPlantPropsActOnTheirConditions() {
        Load(FirstLevel);
        AudioClip hum = Clip("Hum"), ding = Clip("Ding"), radio = Clip("Radio");
        Breakable crate = null;
        Animator chimney = null;
        MeshRenderer smog = null;
        Engine.Build(() => {
            crate = Crate<Breakable>(Root, 1.2f, 1);
            // The radio loop is unique and needs the crate to play, and it is the crate's
            // musicLoop. The hum loop and the ding one-shot sit beside it within a 3 unit range.
            Set(crate, "musicLoop", Add<AudioLoop>(Near("Radio", 1), "sound", radio, "soundName", "radio", "unique", true, "endVol", 1f,
                "requiredBreakableToPlay", crate, "triggerRange", 3f));
            Add<AudioLoop>(Near("Hum", 1), "sound", hum, "soundName", "hum", "startVol", 1f, "endVol", 1f, "triggerRange", 3f);
            Add<AudioOneShot>(Near("Ding", 1), "sound", ding, "volume", 1f, "triggerRange", 3f);
            Add<PlayerGlow>(Near("Glow On", 6), "setGlow", true, "triggerRange", 2f);
            GameObject c = Near("Chimney", 20);
            chimney = c.AddComponent<Animator>();
            Add<ChimneyActivator>(c);
            GameObject s = Near("Smog", 20);
            smog = s.AddComponent<MeshRenderer>();
            Add<SmogActivator>(s, "particles", s.AddComponent<ParticleSystem>());
        });
        Engine.Step();
        // Round Glow is looked up under the player by name, after the first step.
        GameObject glow = P.transform.Find("Round Glow").gameObject;
        Assert.True(AudioPool.IsPlaying("hum") && Playing(ding) && Playing(radio));
        Give("sword");
        Press(KeyCode.X);
        Engine.Seconds(1);
        // Breaking the crate stops the radio. The glow, the smog renderer and the chimney's On
        // flag all start off.
        Assert.False(crate.enabled || Playing(radio));
        Assert.False(glow.activeSelf || smog.enabled || chimney.GetBool("On"));
        // Walking to the PlayerGlow 6 units right turns the glow on. Giving powerPlant turns on
        // the chimney and the smog within one step.
        Assert.True(Walk(KeyCode.RightArrow, () => glow.activeSelf));
        Give("powerPlant");
        Engine.Step();
        Assert.True(chimney.GetBool("On") && smog.enabled);
        NoErrors();
    }

    // J42
    [Fact]
    public void PhaseChangerShowsTheNextPhaseAndRandomAnimPlaysNearby() {
        Load(FirstLevel);
        GameObject[] phase = new GameObject[2];
        RandomAnim door = null;
        Animator doorAnim = null, onCamera = null;
        Engine.Build(() => {
            var phases = new List<PhaseChanger.PhaseList>();
            for (int i = 0; i < 2; i++) {
                phase[i] = Go("Phase " + i, Go("Phase Container " + i, Root).transform);
                // Each phase is a list holding one container, whose child is the object checked
                // for being active.
                phases.Add(new PhaseChanger.PhaseList { objects = { phase[i].transform.parent.gameObject } });
            }
            GameObject d = Near("Door", 1);
            doorAnim = d.AddComponent<Animator>();
            // The near door's RandomAnim works within 2 units and is one of the phase changer's
            // doors. The far door fires when it comes on camera.
            door = Add<RandomAnim>(d, "triggerRange", 2f, "triggerValues", new List<AnimValue> { new AnimValue { valueName = "Open", type = AnimValue.valueType.Trigger } });
            GameObject far = Near("Door In View", -6);
            onCamera = far.AddComponent<Animator>();
            Add<RandomAnim>(far, "onCameraEnter", true, "triggerValues", new List<AnimValue> { new AnimValue { valueName = "Open", type = AnimValue.valueType.Trigger } });
            Add<PhaseChanger>(Near("Phases", 6), "phases", phases, "doors", new List<RandomAnim> { door }, "triggerRange", 2f);
        });
        Engine.Step();
        // On the first step phase 0 shows, phase 1 is hidden, and both doors fire Open. The near
        // door's chance is 0.25.
        Assert.True(phase[0].activeSelf && !phase[1].activeSelf);
        Assert.Contains("Open", doorAnim.triggers);
        Assert.Contains("Open", onCamera.triggers);
        Assert.Equal(.25f, door.chanceForAnimation);
        // Walking to the changer 6 units right shows phase 1, hides phase 0 and raises the door's
        // chance to 0.5.
        Assert.True(Walk(KeyCode.RightArrow, () => phase[1].activeSelf));
        Assert.False(phase[0].activeSelf);
        Assert.Equal(.5f, door.chanceForAnimation);
        NoErrors();
    }

    // J42
    [Fact]
    public void IntroTitleFadesOnFirstMoveAndCreditsFadeWithDistance() {
        Load(FirstLevel);
        SpriteRenderer title = null, fader = null, sign = null;
        TextMesh credit = null;
        Intro intro = null;
        Engine.Build(() => {
            // The fader is a child of the main camera. The title has a text child, and the credits
            // react within 3 units at x 2. The sign waits 1.5 seconds, fades for 1 second and
            // stays for 3.
            fader = Go("Fader", Camera.main.transform).AddComponent<SpriteRenderer>();
            GameObject t = Near("Title", 0);
            title = t.AddComponent<SpriteRenderer>();
            GameObject text = Go("Text", t.transform);
            text.AddComponent<MeshRenderer>();
            text.AddComponent<TextMesh>();
            intro = Add<Intro>(Go("Intro", Root), "introSound", Clip("Intro"), "fadeSound", Clip("Fade"), "t", title);
            GameObject c = Near("Credits", 2);
            credit = Go("Credit", c.transform).AddComponent<TextMesh>();
            Add<CreditsFader>(c, "range", 3f, "txt", credit, "localizationID", 0);
            sign = Add<FadeInOut>(Near("Sign", -3), "delay", 1.5f, "fadeDuration", 1f, "stayFor", 3f).GetComponent<SpriteRenderer>();
        });
        Engine.Seconds(1);
        // At one second the player is still disabled, the fader is opaque and the sign is
        // invisible. The credit, 2 units away, has alpha between 0.5 and 0.6.
        Assert.True(P.disabled);
        Assert.Equal(1, fader.color.a);
        Assert.Equal(0, sign.color.a);
        Assert.Equal("A   G a m e   b y   t h e   T e a m", credit.text);
        Assert.InRange(credit.color.a, .5f, .6f);
        Engine.Seconds(1.5f);
        // At 2.5 seconds control returns and the fader has started clearing. The title is still
        // opaque, and the sign has faded in past 0.4.
        Assert.False(P.disabled);
        Assert.True(fader.color.a < 1);
        Assert.Equal(1, title.color.a);
        Assert.True(sign.color.a > .4f);
        // Walking toward the credits raises their alpha past 0.6 and starts the title fading.
        // Further on the credit deactivates.
        Assert.True(Walk(KeyCode.RightArrow, () => credit.color.a > .6f));
        Assert.True(title.color.a < 1);
        Assert.True(Walk(KeyCode.RightArrow, () => !credit.gameObject.activeSelf));
        Engine.Seconds(2);
        // Two seconds later the title and fader are clear, the intro is disabled and the sign has
        // faded below 0.05.
        Assert.Equal(0, title.color.a);
        Assert.False(intro.enabled);
        Assert.Equal(0, fader.color.a);
        Assert.True(sign.color.a < .05f);
        NoErrors();
    }

    // J42
    [Fact]
    public void JellyBattleShowsOnScreenChangeOnlyOnceTheJellyIsFound() {
        Load(FirstLevel);
        GameObject jelly = null;
        Engine.Build(() => {
            ScreenAt(StartPos);
            ScreenAt(StartPos + new Vector2(30, 0));
            jelly = Near("Jelly Battle", 30);
            Add<JellyBattleHandler>(jelly);
        });
        Engine.Steps(2);
        // Before the item the battle stays hidden.
        Assert.False(jelly.activeSelf);
        // Giving FoundGomgirlssa and then moving to the second screen shows the battle after the
        // screen change.
        Give("FoundGomgirlssa");
        P.Teleport(StartPos + new Vector2(30, 0));
        Engine.Steps(2);
        Assert.True(jelly.activeSelf);
        NoErrors();
    }
}
