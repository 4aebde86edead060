/*
 * Drives talking NPCs, the caged bird, item triggers and item receivers through simulated key
 * presses and frame steps, then checks dialogue text, inventory, animator flags and the save file.
 * Each test calls LoadLevel and builds its objects inside the screen box through Build. Build
 * records the triggers' start positions before the test presses keys with Talk and Choose. Until
 * steps frames until a condition holds. Talker, NewBird, Cage and Keyring assemble components by
 * field name through Add. SaveAtSavePoint saves the game and returns the part of the save file
 * that the assertions split on '|'.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameScenes;

public class DialogueItemTests : GameTest {
    static PlayerStats Stats => PlayerStats.Instance;
    /// <summary>
    /// Text currently shown in the dialogue handler's say box, which is typed out over time.
    /// </summary>
    static string Say => DialogueHandler.dh.sayBox.text;

    /// <summary>Builds content; its triggers take their start positions as SceneHandler gives them at load.</summary>
    void Build(System.Action build) {
        Engine.Build(build);
        // Passing true includes inactive children, so triggers on disabled objects also get a
        // start position. The five steps after this let the new objects run their first frames
        // before the test acts.
        foreach (Trigger t in screen.GetComponentsInChildren<Trigger>(true)) t.SetStartPos();
        Engine.Steps(5);
    }

    static DialogueTrigger Talker(GameObject go, string file, float range = 2f) {
        // The parser reads the named dialogue file, and the trigger opens it within range. Callers
        // reach the parser through GetComponent on the returned trigger.
        Add<DialogueParser>(go, "filePath", file);
        return Add<DialogueTrigger>(go, "range", range);
    }

    /// <summary>The bird as a level holds it: caged, talking, remembered by its inventory trigger.</summary>
    static Bird NewBird(GameObject go) {
        go.AddComponent<SpriteRenderer>();
        Talker(go, "TestNPC", 0.5f);
        Add<InventoryTrigger>(go);
        return Add<Bird>(go, "frames", new[] { Blank("Bird") }, "animSpeed", 0.1f, "trail", go.AddComponent<TrailRenderer>());
    }

    static Cage Cage(GameObject go) {
        go.AddComponent<SpriteRenderer>();
        return Add<Cage>(go, "mask", LayerMask.GetMask("Ground", "Platform"));
    }

    static GameObject Keyring(GameObject go) {
        go.AddComponent<SpriteRenderer>();
        Add<BasicItem>(go);
        return go;
    }

    static T Animated<T>(GameObject go, params object[] fields) where T : AnimationTrigger {
        go.AddComponent<Animator>();
        return Add<T>(go, fields);
    }

    /// <summary>Action starts the talk; Return ends the typing.</summary>
    static void Talk() { Press(KeyCode.Space); Press(KeyCode.Return); }
    /// <summary>Return takes the selected choice; Return again ends its typing.</summary>
    static void Choose() { Press(KeyCode.Return); Press(KeyCode.Return); }

    /// <summary>
    /// Teleports to the save point and waits one step so its trigger sees the player. Talk opens
    /// and finishes the save dialogue, and Return confirms the save. The method then reads data.sav
    /// from this test's own folder, passes the text through InnocentFile.Smile and returns what
    /// follows the first '~'.
    /// </summary>
    string SaveAtSavePoint() {
        NewPlayer.Instance.Teleport(SavePointPos);
        Engine.Step();
        Talk();
        Press(KeyCode.Return);
        return InnocentFile.Smile(File.ReadAllText(Path.Combine(dataDir, "data.sav"))).Split('~')[1];
    }

    /// <summary>
    /// Stops at the first frame where done is true, or after frames steps. A timeout is not
    /// reported here, so the asserts that follow are what catch a condition never met.
    /// </summary>
    static void Until(System.Func<bool> done, int frames = 900) {
        for (int i = 0; i < frames && !done(); i++) Engine.Step();
    }

    [Fact]
    public void NpcDialogueFollowsTalkCountAndItems() {
        LoadLevel();
        DialogueParser npc = null;
        Build(() => npc = Talker(At("Test NPC", 1), "TestNPC").GetComponent<DialogueParser>());
        Press(KeyCode.Space);
        // Ten frames after Space the greeting has only started typing, under 20 characters; 1.5
        // seconds later the whole line is shown.
        Engine.Steps(10);
        Assert.StartsWith("Hello!", Say);
        Assert.True(Say.Length < 20);
        Engine.Seconds(1.5f);
        Assert.Equal("Hello! I lost my key somewhere around here.", Say);
        Assert.Equal(new[] { "Can I help?", "Goodbye." }, DialogueHandler.dh.choiceBox.Take(2).Select(t => t.text));
        Press(KeyCode.DownArrow);
        Assert.Equal(1, DialogueHandler.selected);
        Press(KeyCode.UpArrow);
        Choose();
        Assert.Equal("Take this map.\nCome back when you find the key.", Say);
        Assert.Contains("map", Stats.inventory);
        Choose();
        Assert.False(PlayerStats.inDialogue);

        // The first start2:: needs the key, so the second one is taken.
        Talk();
        // A second talk after the first has finished takes the next start block.
        Assert.Equal("Have you found my key yet?", Say);
        Choose();
        // No start3:: exists: the count falls back to start2::, whose first block the key now opens.
        Stats.AddItem("key");
        Talk();
        Assert.Equal("You found my key! Thank you.", Say);
        Choose();
        Assert.False(PlayerStats.inDialogue);
        Assert.DoesNotContain("key", Stats.inventory);
        // Once the parser is finished, Space near the NPC no longer opens a dialogue.
        Assert.True(npc.finished);
        Talk();
        Assert.False(PlayerStats.inDialogue);

        // Part 2 of the saved text is a comma list of dialogue states, and the finished NPC is
        // stored there with -1.
        Assert.Contains("TestNPC:-1", SaveAtSavePoint().Split('|')[2].Split(','));
        NoErrors();
    }

    [Fact]
    public void AutoAndRadiusCommandsRestartTalkOnEnteringRange() {
        LoadLevel();
        DialogueTrigger npc = null;
        Build(() => npc = Talker(At("Sign", 1), "Keyring", 1.5f));
        Talk();
        Choose();
        // Talking to the sign runs commands from the Keyring file that make the trigger automatic
        // and widen its range from 1.5 to 9.
        Assert.True(npc.automatic);
        Assert.Equal(9f, npc.range);
        // Without an InventoryItem on the talker nothing is given.
        Assert.DoesNotContain("keyring", Stats.inventory);

        // The player is moved 6 units right of the start, then to 1.5 units left of it. Only the
        // second move opens the automatic talk.
        NewPlayer.Instance.Teleport(StartPos + new Vector2(6, 0));
        Engine.Steps(2);
        Assert.False(PlayerStats.inDialogue);
        NewPlayer.Instance.Teleport(StartPos + new Vector2(-1.5f, 0));
        Engine.Steps(2);
        Assert.True(PlayerStats.inDialogue);
        NoErrors();
    }

    [Fact]
    public void BirdFreedFromCageFollowsAndCarries() {
        LoadLevel();
        Bird bird = null;
        Build(() => {
            bird = NewBird(At("Bird", 1.2f, 1));
            Cage(At("Cage", 1.2f));
        });
        Stats.AddItem("sword");
        // Holding X for five frames with a sword swings at the cage at x 1.2. The freed bird joins
        // the inventory as "Bird" and is detached from any parent.
        Press(KeyCode.X, 5);
        Engine.Steps(5);
        Assert.True(bird.free);
        Assert.Contains("Bird", Stats.inventory);
        Assert.Null(bird.transform.parent);
        Engine.Seconds(4);
        // After four seconds the freed bird follows the player to within 1.5 units.
        Assert.True(Vector2.Distance(bird.transform.position, NewPlayer.Instance.transform.position) < 1.5f);

        Transform gem = null;
        Engine.Build(() => gem = At("Gem", 4).transform);
        int done = 0;
        // The bird flies to the gem and hangs it 0.3 below its tether point. The callback raises
        // done to 1 when the pickup is complete, which is what Until waits for.
        bird.CarryObjectAt(gem.position, gem, Vector2.down * 0.3f, () => done++);
        Until(() => done > 0);
        Assert.Equal(gem, bird.carriedObject);
        Assert.Equal(bird.tetherPoint.transform, gem.parent);
        Vector2 drop = StartPos + new Vector2(-3, 0);
        // The drop callback raises done to 2. One step after the drop the gem is destroyed, so its
        // UnityEngine bool test is false.
        bird.RemoveObjectAt(drop, () => done++);
        Until(() => done > 1);
        Assert.True(Vector2.Distance(bird.transform.position, drop) < 1f);
        Assert.Null(bird.carriedObject);
        Engine.Step();
        Assert.False(gem);

        // A drop asked for while the bird still flies to a pickup waits for the pickup there.
        Engine.Build(() => gem = At("Gem", 4).transform);
        // Here done goes from 2 to 3 at the pickup and to 4 at the drop. The asserts check that
        // the bird reached the pickup first and the drop point second.
        Vector2 pickup = gem.position;
        bird.CarryObjectAt(pickup, gem, Vector2.zero, () => done++);
        bird.RemoveObjectAt(drop, () => done++);
        Until(() => done > 2);
        Assert.True(Vector2.Distance(bird.transform.position, pickup) < 1f);
        Until(() => done > 3);
        Assert.True(Vector2.Distance(bird.transform.position, drop) < 1f);
        NoErrors();
    }

    [Fact]
    public void ItemsComeBackOnLoad() {
        LoadLevel();
        Bird bird = null;
        AnimationTrigger pedestal = null;
        GameObject keyring = null;
        Build(() => {
            bird = NewBird(At("Bird", 1.2f, 1));
            Cage(At("Cage", 1.2f));
            pedestal = Animated<AnimationTrigger>(At("Pedestal", -1));
            // The pedestal's ItemTrigger adds "key" when the player is within 2 units and presses
            // Space, and it also sets the pedestal's Active flag.
            Add<ItemTrigger>(pedestal.gameObject, "itemToAdd", "key", "triggerRange", 2f);
            keyring = Keyring(At("Keyring", -4));
            Talker(keyring, "Keyring");
            Add<InventoryTrigger>(keyring);
        });
        Stats.AddItem("sword");
        Press(KeyCode.X, 5);
        // Swinging frees the bird as before, then the player stands at the pedestal at x -1 to
        // take the key.
        NewPlayer.Instance.Teleport(StartPos + new Vector2(-1, 0));
        Engine.Step();
        Press(KeyCode.Space);
        Assert.Contains("key", Stats.inventory);
        Assert.True(pedestal.anim.GetBool("Active"));

        NewPlayer.Instance.Teleport(StartPos + new Vector2(-3.5f, 0));
        Engine.Step();
        Talk();
        Choose();
        // Talking to the keyring at x -4 makes the bird carry it. The test waits until
        // carriedObject is set.
        Until(() => bird.carriedObject);
        Assert.Equal(keyring.transform, bird.carriedObject);
        // In the saved inventory the Bird and keyring entries carry a "!!" prefix, and the loaded
        // inventory below lists them without it.
        Assert.Equal("sword,!!Bird,key,!!keyring", SaveAtSavePoint().Split('|')[1]);

        // Continuing the slot from the title; the freed bird comes back from PrefabItems too.
        PlayerStats.Load(true);
        Engine.Step();
        // Bird.Instance is checked first because the bird must be recreated by the load before it
        // can carry anything again.
        Until(() => Bird.Instance && Bird.Instance.carriedObject);
        Assert.Equal(new[] { "sword", "Bird", "key", "keyring" }, Stats.inventory);
        Assert.True(Bird.Instance.free);
        // Only the start of the carried object's name is checked.
        Assert.StartsWith("Keyring", Bird.Instance.carriedObject.name);
        NoErrors();
    }

    [Fact]
    public void ReceiversFireInTurnAndLockPillarTakesKey() {
        LoadLevel();
        Bird bird = null;
        AnimationTrigger first = null, second = null;
        ItemReceiver receiver = null;
        LockPillar pillar = null;
        Build(() => {
            bird = NewBird(At("Bird", -3, 1));
            first = Animated<AnimationTrigger>(At("Door 1", 5));
            second = Animated<AnimationTrigger>(At("Door 2", 6));
            receiver = Add<ItemReceiver>(At("Receiver", 4, 1), "animsOnReceive", new List<AnimationTrigger> { first, second }, "moveBirdToPosition", true);
            // The pillar wants "gem", has its keyhole one unit above it and can be used by the
            // player within 2 units. Pressing Space without the gem leaves it inactive.
            pillar = Animated<LockPillar>(At("Pillar", -1.5f), "key", "gem", "keyholePosition", Vector2.up, "allowPlayerActivation", true, "triggerRange", 2f);
        });
        Stats.AddItem("Bird", (InventoryItem)bird, true);
        Press(KeyCode.Space);
        Assert.False(pillar.anim.GetBool("Active"));

        // The first door was opened another way, so the item opens the second once the bird is there.
        first.TriggerAnimation(true);
        // Giving the gem with the receiver as its item opens the next door whose animation is not
        // yet active. The bird is moved to the receiver first.
        Stats.AddItem("gem", (InventoryItem)receiver, false);
        Until(() => second.anim.GetBool("Active"));
        Assert.True(second.anim.GetBool("Active"));
        Assert.True(Vector2.Distance(bird.transform.position, receiver.transform.position) < 1f);

        // With the gem now held, Space at the pillar sends the bird to the keyhole, activates the
        // pillar and takes the gem from the inventory.
        Press(KeyCode.Space);
        Until(() => pillar.anim.GetBool("Active"));
        Assert.True(Vector2.Distance(bird.transform.position, (Vector2)pillar.transform.position + Vector2.up) < 1f);
        Assert.DoesNotContain("gem", Stats.inventory);
        NoErrors();
    }
}
