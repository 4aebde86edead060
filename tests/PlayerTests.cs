/*
 * Drives the player through scripted scenes and asserts on the outcome. Each test builds a scene
 * with Level and a setup lambda that adds objects under Root. It then advances the engine by
 * seconds or single steps, feeds keys through Input, Hold and Press, and checks positions,
 * animation names, playing audio and UI state. Every test ends with NoErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;
using static GameScenes;

/// <summary>J18–J21: the player on the game's physics, health, abilities and water.</summary>
public class PlayerTests : GameTest {
    /// <summary>
    /// This is expression-bodied, so it reads NewPlayer.Instance on every use and follows whatever
    /// instance is current, such as after PlayerStats.Load.
    /// </summary>
    static NewPlayer P => NewPlayer.Instance;
    static SkeletonAnimation Skeleton => P.GetComponentInChildren<SkeletonAnimation>();

    /// <summary>
    /// Creates a named object under Root at the given x and the start height, then hands the
    /// name/value pairs in fields on to Add.
    /// </summary>
    static T Obj<T>(string name, float x, params object[] fields) where T : Component {
        GameObject go = Go(name, Root);
        go.transform.position = new Vector2(x, StartPos.y);
        return Add<T>(go, fields);
    }

    /// <summary>
    /// Returns the first step sound of a preset, so the tests can tell which surface preset played
    /// a footstep.
    /// </summary>
    static AudioClip StepSound(int preset) => StepperLibrary.sl.stepperPresets[preset].stepSounds[0];

    [Fact]
    public void StandsRunsJumpsFromTheGroundAndAttacks() {
        Breakable box = null;
        Level(() => {
            // With the floor on stepper type 2, the footstep below is expected to play preset 2.
            Root.Find("Floor").GetComponent<Stepper>().stepperType = 2;
            box = Obj<Breakable>("Box", 2, "mask", LayerMask.GetMask("Ground"));
            box.gameObject.AddComponent<SpriteRenderer>();
        });
        Engine.Seconds(0.5f);
        Assert.True(P.OnGround());
        Assert.Equal(StartPos, (Vector2)P.transform.position);
        Assert.Equal("Stand", Skeleton.AnimationName);
        Skeleton.state.FireEvent("Footstep");
        Assert.True(Playing(StepSound(2)));
        // After Mute the step still plays, but at volume zero, so the check looks for any playing
        // source with that clip and volume 0.
        P.step.Mute();
        Skeleton.state.FireEvent("Footstep");
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip == StepSound(2) && a.volume == 0);

        Hold(KeyCode.LeftArrow, 0.2f);
        Assert.Equal(-1, P.faceDir);
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.Seconds(0.3f);
        Assert.Equal("Run", Skeleton.AnimationName);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.Seconds(0.5f);
        Assert.Equal(1, P.faceDir);
        Assert.True(P.transform.position.x > StartPos.x + 0.5f);

        Press(KeyCode.Z);
        Engine.Seconds(0.3f);
        Assert.Equal("Jump", Skeleton.AnimationName);
        Assert.True(P.jumping && P.transform.position.y > StartPos.y + 2);
        // vy is taken before the second press, so the drop in upward speed comes from pressing
        // jump while airborne.
        float vy = P.velocity.y;
        Press(KeyCode.Z);
        Assert.True(P.velocity.y < vy);
        Engine.Seconds(1f);
        Assert.True(P.OnGround() && !P.jumping);
        // Compared to three decimal places: landing returns the player exactly to the start
        // height.
        Assert.Equal(StartPos.y, P.transform.position.y, 3);

        Press(KeyCode.X);
        // Without the sword the attack key does nothing.
        Assert.False(P.isAttacking);
        PlayerStats.Instance.AddItem("sword");
        Press(KeyCode.X);
        Assert.True(P.isAttacking && P.swingBox.gameObject.activeSelf);
        // The box at x 2 is hit in the same frame as the press: its health reaches 0 and both the
        // component and its collider are disabled.
        Assert.True(box.health == 0 && !box.enabled && !box.GetComponent<BoxCollider2D>().enabled);
        Engine.Seconds(0.3f);
        Assert.False(P.isAttacking || P.swingBox.gameObject.activeSelf);
        Press(KeyCode.X);
        // Calling EndAttack right after a press clears the attack state without waiting for the
        // swing to run out.
        P.EndAttack();
        Assert.False(P.isAttacking || P.swingBox.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void SlopeFollowingBodyStaysUprightAgainstAWallOnFlatGround() {
        PhysicsBase body = null;
        Level(() => {
            body = Obj<PhysicsBase>("Crate", 3, "mask", LayerMask.GetMask("Ground"), "followSlope", true);
            Obj<BoxCollider2D>("Wall", 5).gameObject.layer = LayerMask.NameToLayer("Ground");
        });
        Engine.Seconds(1);
        // Pushes the crate right by 0.05 per step for 60 steps. That is 3 units of intended travel
        // from x 3, but the wall at x 5 stops it near x 4.
        for (int i = 0; i < 60; i++) { body.velocity.x = .05f; Engine.Step(); }
        Assert.Equal(FloorTop + .5f, body.transform.position.y, 2);
        Assert.InRange(body.transform.position.x, 3.9f, 4.01f);
        Assert.True(body.transform.up.y > .99f);
        NoErrors();
    }

    /// <summary>
    /// Builds one character per heart in child order: '+' for full and '-' for empty, so "+++-"
    /// means 3 of 4.
    /// </summary>
    static string Hearts() => string.Concat(GameMaster.Instance.health.GetComponentsInChildren<Animator>().Select(h => h.GetBool("empty") ? '-' : '+'));

    [Fact]
    public void HeartsFollowHurtHealAndCoins() {
        Level(() => {
            GameObject sentry = Go("Sentry", Root);
            // The sentry sits 5 units above the start at x 3, so walking right takes the player
            // under it.
            sentry.transform.position = new Vector2(3, StartPos.y + 5);
            sentry.AddComponent<LineRenderer>().positionCount = 2;
            Add<Sentry>(sentry, "flareHit", Go("Flare", sentry.transform), "collisionMask", LayerMask.GetMask("Player", "Ground"));
        });
        Engine.Seconds(0.5f);
        Assert.Equal("++++", Hearts());
        P.Hurt(1);
        Assert.Equal("+++-", Hearts());
        Assert.True(P.invulnerable);
        // A second hit while invulnerable is ignored, so health stays at 3.
        P.Hurt(1);
        Assert.Equal(3, P.health);
        Engine.Seconds(1.5f);
        Assert.False(P.invulnerable);

        Hold(KeyCode.RightArrow, 1.2f);
        // Walking under the sentry costs one more heart.
        Assert.Equal("++--", Hearts());

        GameObject orb = UnityEngine.Object.Instantiate(GameMaster.Instance.lifeOrbPrefab);
        // An orb placed at x -10 heals one heart. The destroyed orb then compares false through
        // Unity's object bool conversion.
        orb.GetComponent<LifeOrb>().Init(new Vector2(-10, StartPos.y));
        Engine.Seconds(3.5f);
        Assert.Equal("+++-", Hearts());
        Assert.False(orb);

        // 100 coins turn into a fifth heart, and the coin count resets to 0.
        PlayerStats.Instance.coins = 100;
        GameMaster.Instance.SetCoinsUI();
        Assert.Equal("+++++", Hearts());
        Assert.Equal(0, PlayerStats.Instance.coins);
        NoErrors();
    }

    [Fact]
    public void AbilitiesChangeMovementAndTheCosmeticComesBackFromTheSave() {
        // Sets up 15 cosmetics, hat0 to hat14, all in slot "hat", plus the slot and attachment
        // names the sword, board and gloves use.
        Action build = () => Set(GameObject.Find("Player").GetComponent<PlayerCosmetics>(),
            "cosmetics", Enumerable.Range(0, 15).Select(i => new PlayerCosmetics.Cosmetic { slot = "hat", attachment = "hat" + i }).ToList(),
            "swordSlot", "hand", "swordAttachment", "sword", "skateboardSlot", "feet", "skateboardAttachment", "board", "glovesSlot", "fist", "glovesAttachment", "glove");
        Level(build);
        Engine.Seconds(0.5f);
        Dictionary<string, string> worn = Skeleton.skeleton.attachments;
        foreach (string item in new[] { "sword", "sharpened", "gauntlets", "skateboard", "glider" }) PlayerStats.Instance.AddItem(item);
        Assert.True(P.hasSword && P.swordSharpened && P.hasGauntlets && P.hasSkateBoard && P.hasGlider);
        Assert.Equal("sword", worn["hand"]);
        Assert.Equal("board", worn["feet"]);
        Assert.Equal("glove", worn["fist"]);

        Press(KeyCode.LeftShift);
        Assert.True(P.isSkating);
        float x = P.transform.position.x;
        Hold(KeyCode.RightArrow, 1f);
        // Skating covers more than 7 units in one second of holding right.
        Assert.True(P.transform.position.x - x > 7);
        Press(KeyCode.LeftShift);
        Assert.False(P.onSkateboard);

        Input.SetKey(KeyCode.Z, true);
        // Holding jump in the air opens the glider, and fall speed is then pinned at glideMaxFall
        // scaled by the fixed step.
        Engine.Seconds(0.8f);
        Assert.True(P.onGlider);
        Assert.Equal(-P.glideMaxFall * Time.fixedDeltaTime, P.velocity.y, 4);
        Input.SetKey(KeyCode.Z, false);
        Engine.Seconds(2f);
        Assert.True(P.OnGround() && !P.onGlider);

        PlayerCosmetics cosmetics = P.GetComponent<PlayerCosmetics>();
        cosmetics.Equip(2);
        Assert.Equal("hat2", worn["hat"]);
        // Only the Equip(2) state is saved. Equip(4) is undone by the reload, which reports
        // equippedCosmetic 3 and shows hat2.
        PlayerStats.Save();
        cosmetics.Equip(4);
        PlayerStats.Load(true);
        Engine.Seconds(4f);
        Assert.Equal(3, P.GetComponent<PlayerCosmetics>().equippedCosmetic);
        Assert.Equal("hat2", Skeleton.skeleton.attachments["hat"]);

        Press(KeyCode.Escape);
        Assert.True(GameMaster.Instance.isPaused);
        // Paused, Shift is held for 5.5 s before Alpha1. This equips the fifteenth entry, hat14,
        // and equippedCosmetic reads 15.
        Input.SetKey(KeyCode.LeftShift, true);
        Engine.Seconds(5.5f);
        Press(KeyCode.Alpha1);
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.Equal(15, P.GetComponent<PlayerCosmetics>().equippedCosmetic);
        Assert.Equal("hat14", Skeleton.skeleton.attachments["hat"]);
        NoErrors();
    }

    [Fact]
    public void SwimsInWaterAndALeverTriggerMovesTheLevel() {
        WaterPhysics water = null;
        AudioClip splash = Clip("Splash");
        Level(() => {
            // The water spans width 6 and height 2 at x 6, reached by walking right for 1.2 s.
            water = Obj<WaterPhysics>("Water", 6, "width", 6f, "height", 2f, "splash", splash, "waterMovement", new List<AudioClip> { Clip("Swish") });
            water.gameObject.AddComponent<MeshRenderer>();
            water.gameObject.AddComponent<MeshFilter>();
        });
        Engine.Seconds(3.5f);
        Hold(KeyCode.RightArrow, 1.2f);
        Assert.True(P.inWater);
        Assert.True(Playing(splash));
        // In water, footsteps use preset 5 and not preset 0.
        Skeleton.state.FireEvent("Footstep");
        Assert.True(Playing(StepSound(5)));
        Assert.False(Playing(StepSound(0)));

        Press(KeyCode.Z);
        // A swim stroke gives an upward speed of at least 0.05 and no more than one fixed step of
        // swimForce.
        Assert.InRange(P.velocity.y, 0.05f, P.swimForce * Time.fixedDeltaTime);
        // The stroke lifts the player out of the water briefly, and they fall back in.
        Engine.Seconds(0.3f);
        Assert.False(P.inWater);
        Engine.Seconds(0.3f);
        Assert.True(P.inWater);
        Press(KeyCode.Z);
        Assert.True(P.velocity.y > 0);

        float level = water.transform.position.y;
        ((ITriggerable)water).OnTrigger();
        Engine.Seconds(2.5f);
        Assert.InRange(water.transform.position.y, level - 2.1f, level - 1.9f);
        Assert.False(P.inWater);
        ((ITriggerable)water).OffTrigger();
        Engine.Seconds(2.5f);
        Assert.InRange(water.transform.position.y, level - 0.1f, level + 0.1f);
        // DrainWater(1) lowers the surface by the same 2 units as the trigger.
        water.DrainWater(1);
        Engine.Seconds(1.5f);
        Assert.InRange(water.transform.position.y, level - 2.1f, level - 1.9f);
        NoErrors();
    }
}
