/*
 * Plays the collectibles through the running game: crates broken by a sword swing drop coins and
 * cards, music notes merge into an orb that teaches a song, and a beaten boss leaves its song owed
 * until the next save. Items are placed with Engine.Build and given a few frames, then Until steps
 * frames until a condition holds without asserting, so each test checks the state itself
 * afterwards. Save results are checked on the save file passed through InnocentFile.Smile, whose
 * second '~'-separated field is the slot, and song gates are switched off and on to make them
 * check the song again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameScenes;

public class CollectibleTests : GameTest {
    static PlayerStats Stats => PlayerStats.Instance;
    static GameMaster GM => GameMaster.Instance;
    static PauseMenuFunctions Pause => GM.pauseHandler;

    /// <summary>A crate on the floor within reach of the player's sword, holding T.</summary>
    T Crate<T>(params object[] fields) where T : MonoBehaviour {
        T holder = null;
        Engine.Build(() => {
            GameObject go = At("Crate", 1.2f, -0.4f);
            go.AddComponent<SpriteRenderer>();
            Add<Breakable>(go, "mask", LayerMask.GetMask("Ground", "Platform"));
            holder = Add<T>(go, fields);
        });
        // The holder is returned only after five frames have run on the new crate.
        Engine.Steps(5);
        return holder;
    }

    static void Swing() {
        // The sword is given as an item each time, so Swing works whether or not the player had
        // it.
        Stats.AddItem("sword");
        Press(KeyCode.X, 5);
    }

    static void Until(System.Func<bool> done, int frames = 900) {
        // Stops at the first frame where done holds or after 900 frames, and asserts nothing, so
        // callers check the outcome themselves.
        for (int i = 0; i < frames && !done(); i++) Engine.Step();
    }

    string SavedSlot() => InnocentFile.Smile(File.ReadAllText(Path.Combine(dataDir, "data.sav"))).Split('~')[1];

    static Text Label(Animator menu, string name) => menu.transform.Find(name).GetComponent<Text>();

    [Fact]
    public void CoinFromBrokenCrateIsCollectedNearPlayer() {
        LoadLevel();
        Crate<CoinHolder>();
        Swing();
        Coin coin = null;
        // The assignment inside the condition keeps the coin found for the checks after the loop;
        // if no coin ever gets the collect trigger, Until simply ends and the next assertion
        // fails.
        Until(() => (coin = Object.FindObjectOfType<Coin>()) && coin.GetComponent<Animator>().triggers.Contains("collect"));
        Assert.Contains("collect", coin.GetComponent<Animator>().triggers);
        // The collect clip's events.
        coin.SendMessage("CollectCoin");
        coin.SendMessage("DestroyCoin");
        Engine.Step();
        Assert.False(coin);
        // One collected coin shows the coins UI with the count 1.
        Assert.Equal(1, Stats.coins);
        Assert.True(GM.coinsAnimator.gameObject.activeSelf);
        Assert.Equal("1", GM.coinsUI.text);
        NoErrors();
    }

    [Fact]
    public void HundredthCoinGivesHeartAndBigHealthStopsCoins() {
        LoadLevel();
        CoinHolder holder = Crate<CoinHolder>();
        Stats.coins = 99;
        holder.SpawnCoin();
        Engine.Steps(2);
        Coin coin = Object.FindObjectOfType<Coin>();
        // Sent twice from 99 coins, CollectCoin leaves the count at 0 with max health 5 and five
        // heart icons.
        coin.SendMessage("CollectCoin");
        coin.SendMessage("CollectCoin");
        Assert.Equal(0, Stats.coins);
        Assert.Equal(5, NewPlayer.Instance.maxHealth);
        Assert.Equal(5, GM.health.transform.childCount);
        Assert.Equal("0", GM.coinsUI.text);

        coin.SendMessage("DestroyCoin");
        // With max health at 11, SpawnCoin creates no coin at all.
        NewPlayer.Instance.maxHealth = 11;
        holder.SpawnCoin();
        Engine.Step();
        Assert.Null(Object.FindObjectOfType<Coin>());
        NoErrors();
    }

    [Fact]
    public void CardFromBrokenCrateGoesToAlbum() {
        LoadLevel();
        Crate<CardHolder>("cardID", 3);
        // The other three are owned already.
        for (int i = 0; i < 3; i++) GM.comaCards[i].owned = true;
        Swing();
        Engine.Seconds(5);
        ComaCard card = Object.FindObjectOfType<ComaCard>();
        Press(KeyCode.RightArrow, 10);
        Press(KeyCode.Space);
        // Pause.auto is set while the menu opens by itself and cleared once it is done, so waiting
        // for both ends on the settled album.
        Until(() => Pause.auto != null);
        Until(() => Pause.auto == null);
        Assert.True(GM.isPaused);
        Assert.True(GM.comaCards[3].owned);
        Assert.Equal(3, Pause.cardSelected);
        Animator album = GM.pauseMenu.transform.Find("Album").GetComponent<Animator>();
        // Card id 3 is titled Card 4 and fills the album slot Card 3; owning all four cards
        // unlocks CatchEmAll.
        Assert.Equal("Card 4", Label(album, "Card Title").text);
        Assert.Equal(GM.comaCards[3].image, album.transform.Find("Card 3").GetComponent<Image>().sprite);
        Assert.Contains("CatchEmAll", Steamworks.SteamUserStats.Unlocked);
        Assert.False(card);

        PlayerStats.Save();
        Assert.StartsWith("001111|", SavedSlot());
        NoErrors();
    }

    [Fact]
    public void CardHolderSpawnsOnceAndDigitsLoadBack() {
        LoadLevel();
        CardHolder first = null, owned = null;
        Engine.Build(() => {
            first = Add<CardHolder>(At("Holder 1", 2), "cardID", 1);
            owned = Add<CardHolder>(At("Holder 2", 4), "cardID", 2);
        });
        Engine.Steps(5);
        // Card 2 is owned before spawning, so its holder makes nothing, and the second SpawnCard
        // on holder 1 adds no copy.
        GM.comaCards[2].owned = true;
        first.SpawnCard();
        first.SpawnCard();
        owned.SpawnCard();
        Engine.Step();
        Assert.Equal(new[] { 1 }, Object.FindObjectsOfType<ComaCard>().Select(c => c.id));

        PlayerStats.Save();
        Assert.StartsWith("000010|", SavedSlot());
        // Clearing the flag and loading back shows that only card 2 was saved as owned; card 1 was
        // spawned but never collected.
        GM.comaCards[2].owned = false;
        PlayerStats.Load(false);
        Assert.Equal(new[] { false, false, true, false }, GM.comaCards.Select(c => c.owned));
        NoErrors();
    }

    /// <summary>
    /// The gate is a child of the door, and the door's DisableIfNoSong shows or hides it by whether
    /// song 2 is known, reversed when invert is set.
    /// </summary>
    GameObject SongGate(string name, float x, bool invert) {
        GameObject gate = null;
        Engine.Build(() => {
            GameObject door = At(name, x);
            gate = Go("Gate", door.transform);
            Add<DisableIfNoSong>(door, "requiredSongForSpawn", 2, "invert", invert);
        });
        return gate;
    }

    [Fact]
    public void NotesMergeIntoOrbThatTeachesItsSong() {
        LoadLevel();
        GameObject gate = SongGate("Door", 5, false);
        Engine.Steps(5);
        Assert.False(gate.activeSelf);
        // As BossBase.SpawnNotes and CondenseNotes do for a two-phase boss.
        List<MusicNote> notes = new List<MusicNote>();
        for (int i = 0; i < 2; i++) {
            notes.Add(Object.Instantiate(GM.notePrefab).GetComponent<MusicNote>());
            if (i == 0) notes[i].CreateNote(i, 2, 2, new List<AudioClip> { Clip("C"), Clip("E") }); else notes[i].CreateNote(i, 2);
        }
        Engine.Step();
        foreach (MusicNote n in notes) { n.FillNote(); n.MergeNote(); }
        MusicOrb orb = null;
        Until(() => orb = Object.FindObjectOfType<MusicOrb>());
        Engine.Seconds(1);
        Assert.All(notes, n => Assert.False(n));
        // The orb's max health matches the two merged notes, so it takes two swings, the second
        // 1.2 seconds after the first.
        Assert.Equal(2, orb.maxHealth);

        NewPlayer.Instance.Teleport(new Vector2(orb.transform.position.x - 1.2f, StartPos.y));
        Engine.Steps(5);
        Swing();
        Engine.Seconds(1.2f);
        Press(KeyCode.X, 5);
        Until(() => PlayerStats.inDialogue);
        Assert.Equal(0, orb.health);
        Assert.True(NewPlayer.Instance.disabled);
        Press(KeyCode.Return);
        Assert.Equal("You remembered a song!", DialogueHandler.dh.sayBox.text);
        Press(KeyCode.Return);
        Assert.False(PlayerStats.inDialogue);
        // The song is not yet learned when the dialogue closes, only once the songbook opens.
        Assert.False(Stats.songCollection[2]);

        // The celebration lasts two seconds, then the songbook opens on the song.
        Until(() => Pause.auto != null);
        Until(() => Pause.auto == null);
        Assert.True(GM.isPaused);
        Assert.False(NewPlayer.Instance.disabled);
        Assert.True(Stats.songCollection[2]);
        Assert.Equal(2, Pause.songSelected);
        Animator songbook = GM.pauseMenu.transform.Find("Songbook").GetComponent<Animator>();
        Assert.Equal("Song 3", Label(songbook, "Song Title").text);
        Assert.False(songbook.transform.Find("Locked Song").GetComponent<Image>().enabled);

        // Switching the door off and on makes DisableIfNoSong check again, now showing the gate.
        gate.transform.parent.gameObject.SetActive(false);
        gate.transform.parent.gameObject.SetActive(true);
        Assert.True(gate.activeSelf);
        NoErrors();
    }

    [Fact]
    public void BossSongIsOwedUntilNextSave() {
        LoadLevel();
        GameObject gate = SongGate("Door", 5, true);
        BossBase boss = null;
        Engine.Build(() => {
            GameObject go = At("Boss", 8);
            go.AddComponent<Animator>();
            go.AddComponent<Spine.Unity.SkeletonAnimator>();
            // A one-phase boss rewarding song 2; the inverted gate stays visible while that song
            // is unknown.
            boss = Add<BossBase>(go, "unlockSong", 2, "healthPerPhase", new List<int> { 1 });
        });
        Engine.Steps(5);
        Assert.True(gate.activeSelf);
        // As the end of BossBase.KillBossCo does.
        boss.GetComponent<BossSaveTrigger>().TriggerBossSave();
        Engine.Step();
        // The beaten boss's song is first only owed; PlayerStats.Save moves it into the collection
        // and empties the owed list.
        Assert.Equal(new[] { 2 }, Stats.songsOwed);
        Assert.False(Stats.songCollection[2]);

        PlayerStats.Save();
        Assert.True(Stats.songCollection[2]);
        Assert.Empty(Stats.songsOwed);
        Assert.StartsWith("04", SavedSlot());
        gate.transform.parent.gameObject.SetActive(false);
        gate.transform.parent.gameObject.SetActive(true);
        Assert.False(gate.activeSelf);
        NoErrors();
    }
}
