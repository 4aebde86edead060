/*
 * Tests enemies in an arena, which is the first level with a 40 by 20 screen box centred on the
 * player's start. Arena builds the box and the test's content. Enemy adds a Breakable-derived
 * enemy on the Enemy layer with a sprite and an animator, then sets fields by name. Slash swings
 * the sword with the enemy placed in front of the player so the hit lands. The tests step frames
 * and check health, animator triggers, positions, spawned objects and dialogue state, ending with
 * NoErrors.
 */
using System;
using Spine.Unity;
using UnityEngine;
using Xunit;
using static GameScenes;

public class EnemyTests : GameTest {
    /// <summary>
    /// Converts a layer name to its layer index.
    /// </summary>
    static int L(string n) => LayerMask.NameToLayer(n);

    /// <summary>The first level with a screen box around the player, holding what build adds.</summary>
    internal static void Arena(Action<Transform> build) {
        Load(FirstLevel);
        Engine.Build(() => {
            // The screen box is parented to the first level's root object, so it belongs to the
            // loaded scene.
            GameObject sb = Go("Screen", GameObject.Find(FirstLevel).transform);
            sb.transform.position = StartPos;
            Add<ScreenBox>(sb, "width", 40f, "height", 20f, "center", StartPos, "camOrtho", 6f);
            build(sb.transform);
        });
        Engine.Steps(5);
    }

    internal static T Enemy<T>(Transform parent, Vector2 pos, params object[] fields) where T : Breakable {
        GameObject go = Go(typeof(T).Name, parent);
        go.layer = L("Enemy");
        go.transform.position = pos;
        go.AddComponent<SpriteRenderer>();
        Animator a = go.AddComponent<Animator>();
        // Triggers are reset and bools set false before the enemy component is added, so its first
        // frames start with none of them on.
        foreach (string t in new[] { "Hit", "Charge" }) a.ResetTrigger(t);
        foreach (string b in new[] { "Moving", "Jumping" }) a.SetBool(b, false);
        T e = Add<T>(go, "mask", LayerMask.GetMask("Ground", "Platform"));
        // Only mask is given when the component is added; the caller's fields are applied
        // afterwards with Set.
        Set(e, fields);
        return e;
    }

    /// <summary>A sword swing with the enemy put in front of the player.</summary>
    internal static void Slash(PhysicsBase e) {
        NewPlayer p = NewPlayer.Instance;
        p.hasSword = true;
        // X is held for exactly one step. The enemy is then placed faceDir units along x from the
        // player, and two more steps let the hit register.
        Input.SetKey(KeyCode.X, true);
        Engine.Step();
        Input.SetKey(KeyCode.X, false);
        e.Teleport(p.transform.position + new Vector3(p.faceDir, 0));
        Engine.Steps(2);
    }

    /// <summary>Picks the dialogue's second choice ("Not now"), which closes it.</summary>
    internal static void Leave() {
        Press(KeyCode.Return);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
    }

    /// <summary>
    /// A passive bee with zero activation range that cannot attack. It is registered with
    /// Engine.MarkAsset and handed to the hive as its bee.
    /// </summary>
    static GameObject BeePrefab() {
        GameObject bee = Go("Bee");
        bee.layer = L("Enemy");
        bee.AddComponent<SpriteRenderer>();
        bee.AddComponent<Animator>().ResetTrigger("Bounce");
        Add<JellyBee>(bee, "mask", LayerMask.GetMask("Ground"), "activateRange", 0f, "canAttack", false, "maxSpeed", 0.05f, "velocityEasing", new Vector2(0.5f, 0.5f));
        Engine.MarkAsset(bee);
        return bee;
    }

    [Fact]
    public void SpiderKeepsToItsLedgeChargesHurtsAndDropsALifeOrb() {
        Spider s = null;
        Arena(sb => {
            // The floor under the spider is 3 units wide and centred at x 8, so its ledge spans
            // about 6.5 to 9.5.
            AddFloor(sb, StartPos + new Vector2(8, 1), 3);
            s = Enemy<Spider>(sb, StartPos + new Vector2(8, 1.7f), "maxHealth", 2);
        });
        NewPlayer p = NewPlayer.Instance;
        float min = 99, max = -99;
        // For 300 frames the spider's lowest and highest x are recorded. It must wander more than
        // a unit, stay between 6.1 and 9.1, and never charge while the player is far away.
        for (int i = 0; i < 300; i++) {
            Engine.Step();
            min = Mathf.Min(min, s.transform.position.x);
            max = Mathf.Max(max, s.transform.position.x);
        }
        Assert.True(max - min > 1f && min > 6.1f && max < 9.1f, min + " " + max);
        Assert.DoesNotContain("Charge", s.anim.triggers);
        Input.SetKey(KeyCode.RightArrow, true);
        while (s.transform.position.x - p.transform.position.x > 3.5f) Engine.Step();
        Input.SetKey(KeyCode.RightArrow, false);
        // The player walks right until within 3.5 units of the spider, then the test waits up to
        // 600 frames for the first damage. The charge trigger must have fired and health must be
        // 3.
        for (int i = 0; i < 600 && p.health == p.maxHealth; i++) Engine.Step();
        Assert.Contains("Charge", s.anim.triggers);
        Assert.Equal(3, p.health);
        // With maxHealth 2 the spider can take up to four slashes 1.2 seconds apart. Its death
        // disables it and leaves a LifeOrb.
        for (int i = 0; i < 4 && s.health > 0; i++) {
            Engine.Seconds(1.2f);
            Slash(s);
        }
        Assert.True(s.health <= 0 && !s.enabled);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LifeOrb>());
        NoErrors();
    }

    [Fact]
    public void JellyBeeKnockedAwayComesBack() {
        JellyBee b = null;
        Arena(sb => {
            b = Enemy<JellyBee>(sb, StartPos + new Vector2(-1f, -0.36f), "maxHealth", 3, "canAttack", false, "maxSpeed", 0.05f,
                "velocityEasing", new Vector2(0.5f, 0.5f), "hitForce", 0.1f);
            GameObject hb = Go("Hurt Box", b.transform);
            hb.layer = L("Enemy");
            // The hurt box child is tagged IgnoreByBreakable and is on the Enemy layer.
            hb.tag = "IgnoreByBreakable";
            Set(b, "hurtBox", hb.AddComponent<BoxCollider2D>());
        });
        NewPlayer p = NewPlayer.Instance;
        p.hasSword = true;
        // Facing left and swinging hits the bee one unit to the left, so health drops from 3 to 2.
        Press(KeyCode.LeftArrow);
        Press(KeyCode.X);
        Assert.Equal(2, b.health);
        Engine.Seconds(4);
        // Four seconds after the knock the bee is back within 3 units of the player along x.
        Assert.InRange(b.transform.position.x - p.transform.position.x, -3f, 3f);
        // With activateRange at 0, the next slash takes health from 2 to 1. The bee must then move
        // more than 0.1 within a second.
        b.activateRange = 0;
        Engine.Seconds(1);
        Slash(b);
        Assert.Equal(1, b.health);
        Vector3 hitAt = b.transform.position;
        Engine.Seconds(1);
        Assert.True((b.transform.position - hitAt).magnitude > 0.1f);
        NoErrors();
    }

    [Fact]
    public void EnemyWithoutAnAnimatorStillSensesThePlayer() {
        EnemyBase e = null;
        Arena(sb => {
            GameObject go = Go("Plain Enemy", sb);
            go.layer = L("Enemy");
            go.transform.position = StartPos + new Vector2(3, 0);
            go.AddComponent<SpriteRenderer>();
            e = Add<EnemyBase>(go, "mask", LayerMask.GetMask("Ground", "Platform"));
        });
        // The enemy has no Animator, 3 units from the player, and must still set isAttacking
        // within 120 frames.
        for (int i = 0; i < 120 && !e.isAttacking; i++) Engine.Step();
        Assert.True(e.isAttacking);
        NoErrors();
    }

    [Fact]
    public void QueenBeeFightLimitsHivesAndItsDeathDropsTheGrindstone() {
        JellyBee queen = null;
        BeeHive hive = null;
        Transform stone = null;
        GrindstoneShow show = null;
        Arena(sb => {
            GameObject hv = Go("Hive", sb);
            hv.transform.position = StartPos + new Vector2(-8, 0);
            // The hive spawns copies of the prefab from BeePrefab, and its own Animator receives
            // the Birth trigger.
            hive = Add<BeeHive>(hv, "bee", BeePrefab(), "beeHiveAnim", hv.AddComponent<Animator>());
            queen = Enemy<JellyBee>(sb, StartPos + new Vector2(6, 3), "canAttack", false, "maxSpeed", 0.05f, "velocityEasing", new Vector2(0.5f, 0.5f));
            GameObject hb = Go("Hurt Box", queen.transform);
            hb.tag = "IgnoreByBreakable";
            Set(queen, "hurtBox", hb.AddComponent<BoxCollider2D>());
            stone = Go("Grindstone", sb).transform;
            stone.position = StartPos + new Vector2(-15, 5);
            Add<DialogueParser>(stone.gameObject, "filePath", SaveDialogue);
            Add<DialogueTrigger>(stone.gameObject, "range", 2f);
            Add<PhysicsBase>(stone.gameObject, "mask", LayerMask.GetMask("Ground")).enabled = false;
            stone.gameObject.AddComponent<BoneFollower>();
            // The activator on the queen holds the grindstone and the hive. The grindstone's
            // physics starts disabled, and its dialogue trigger is expected to stay off until the
            // queen dies.
            Add<GrindStoneActivator>(queen.gameObject, "grindstone", stone, "hives", new[] { hive });
            GameObject npc = Go("Queen Talk", sb);
            npc.transform.position = StartPos + new Vector2(1, 0);
            // An automatic talk with range 3, placed one unit from the start, opens as soon as the
            // arena is built. While it is open the hive's maxBees is 0.
            Add<QueenBeeDialogue>(npc, "filePath", SaveDialogue, "queenBee", queen, "minY", StartPos.y + 2, "hives", new[] { hive }, "totalBees", 2);
            Add<DialogueTrigger>(npc, "range", 3f, "automatic", true);
            GameObject sh = Go("Grindstone Show", sb);
            sh.transform.position = StartPos + new Vector2(-3, 0);
            sh.AddComponent<Animator>();
            Add<AnimationTrigger>(sh);
            SpriteRenderer sr = sh.AddComponent<SpriteRenderer>();
            sr.enabled = false;
            ItemTrigger sword = Add<ItemTrigger>(sh, "itemToAdd", "sharpened", "triggerRange", 5f);
            sword.enabled = false;
            show = Add<GrindstoneShow>(sh, "Stone", sr, "Trigger", sword);
        });
        Assert.True(PlayerStats.inDialogue);
        Assert.Equal(0f, hive.maxBees);
        Leave();
        Assert.False(PlayerStats.inDialogue);
        // Closing the talk allows 2 bees and sets the queen's lower bound to minY.
        Assert.Equal(2f, hive.maxBees);
        Assert.Equal(StartPos.y + 2, queen.boundsMin.y);
        Animator ha = hive.GetComponent<Animator>();
        for (int i = 0; i < 4; i++) {
            // Each time the animator holds Birth, the test removes the trigger and starts the
            // hive's InstantiateBee coroutine itself. Over four 2.2 second rounds totalBees stops
            // at 2, so three JellyBees exist including the queen.
            if (ha.triggers.Remove("Birth")) hive.StartCoroutine("InstantiateBee");
            Engine.Seconds(2.2f);
        }
        Assert.Equal(2, hive.totalBees);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<JellyBee>().Length);
        Assert.False(stone.GetComponent<DialogueTrigger>().enabled);

        // One slash kills the queen. Three seconds later the hive allows no bees, and the
        // grindstone's talk is enabled. The stone rests at the queen's x, half a unit above the
        // floor top.
        Slash(queen);
        Engine.Seconds(3);
        Assert.Equal(0f, hive.maxBees);
        Assert.True(stone.GetComponent<DialogueTrigger>().enabled);
        Assert.Equal(queen.transform.position.x, stone.position.x, 2);
        Assert.Equal(FloorTop + 0.5f, stone.position.y, 1);
        // The player ends with 4 health, and the queen's death leaves no LifeOrb.
        Assert.Equal(4, NewPlayer.Instance.health);
        Assert.Null(UnityEngine.Object.FindObjectOfType<LifeOrb>());

        // GiveSharpSword shows the hidden sprite. Space within the enabled ItemTrigger's 5 unit
        // range then sets swordSharpened.
        show.GiveSharpSword();
        Assert.True(show.GetComponent<SpriteRenderer>().enabled);
        NewPlayer.Instance.Teleport(show.transform.position);
        Press(KeyCode.Space);
        Assert.True(NewPlayer.Instance.swordSharpened);
        NoErrors();
    }
}
