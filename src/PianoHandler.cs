/*
 * A piano minigame overlay that, while open, reads eight inputs each frame (seven notes plus a
 * quit input) from keyboard or gamepad, plays a note on each fresh press, and keeps a rolling
 * record of the last ten note letters. After each note the record is checked against the
 * configured songs: a normal song fires its animation trigger and closes the piano, and the final
 * song plays a cutscene and grants end-game achievements once songsLearned reaches the song count.
 * A separate note sequence can start a fireworks coroutine. Activate opens the piano and sets
 * inDialogue; QuitPiano hides it and clears both flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PianoHandler : MonoBehaviour
{
    #region Classes
    /// <summary>
    /// Holds one set of key prompt sprites per control type; Activate picks the set by casting
    /// InputHandler.control to int and uses images[i] for key i.
    /// </summary>
    [System.Serializable]
    private class ImageContainer
    {
        public Sprite[] images = new Sprite[0];
    }
    #endregion

    #region Structs
    /// <summary>
    /// notes is searched for anywhere in the rolling note record, trigger is fired on a match, and
    /// finalSong routes the entry to the cutscene path instead.
    /// </summary>
    [System.Serializable]
    private struct songTrigger
    {
        [SerializeField]
        private string name;
        public string notes;
        public AnimationTrigger trigger;
        public bool finalSong;
    }
    #endregion

    #region Variables
    // Constants
    private const string FINALKEY = "gemKey";
    private const string PRESSED = "pressed";

    // Static Accessors
    private static PianoHandler _instance;
    /// <summary>
    /// Finds the first PianoHandler in the scene on demand and caches it until OnDestroy clears it.
    /// </summary>
    public static PianoHandler Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PianoHandler>();
            }

            return _instance;
        }
    }
    /// <summary>
    /// Yields false when no instance exists, through Unity's object-to-bool check.
    /// </summary>
    public static bool wasActive
    {
        get
        {
            return Instance && Instance._wasActive;
        }
    }
    public static bool pianoActive
    {
        get
        {
            return Instance && Instance._pianoActive;
        }
    }

    // Booleans
    public bool _pianoActive = false;
    /// <summary>
    /// Lags _pianoActive by one frame, so the first active frame after Activate plays no notes.
    /// </summary>
    public bool _wasActive = false;

    // General
    [Header("Songs")]
    [SerializeField]
    private songTrigger[] songDictionary;
    [SerializeField]
    private CutsceneTrigger finalSongCutscene;

    /// <summary>
    /// notes and keys are indexed 0 to 6, matching the letters a to g in noteNames.
    /// </summary>
    [Header("References")]
    [SerializeField]
    private AudioClip[] notes;
    [SerializeField]
    private Image[] keys;
    [SerializeField]
    private List<Animator> keyAnims = new List<Animator>();
    [SerializeField]
    private Image backButton;
    [SerializeField]
    private ImageContainer[] allPrompts;

    [Header("Misc")]
    [SerializeField]
    private string safeCheck;
    [SerializeField]
    private GameObject firePrefab;
    /// <summary>
    /// randMin and randMax bound the rectangle where FireCo places fireworks.
    /// </summary>
    [SerializeField]
    private Vector2 randMin;
    [SerializeField]
    private Vector2 randMax;

    /// <summary>
    /// Filled with six fireworks in Start; FireCo uses indices 0 to count - 1, and count is at most
    /// 6.
    /// </summary>
    private List<Firework> firePool = new List<Firework>();
    private Coroutine fireRoute;

    // Key Note Array
    private int noteBuffer = 10;
    private string noteNames = "abcdefg";
    /// <summary>
    /// Holds at most noteBuffer letters, oldest first.
    /// </summary>
    private string playedNotes = string.Empty;

    // Input
    private bool[] isPressed = new bool[8];
    /// <summary>
    /// Indices 0 to 6 are notes a to g; index 7 is the quit input.
    /// </summary>
    private bool[] wasPressed = new bool[8];

    // Sounds
    [SerializeField]
    private AudioClip closeSound;
    [SerializeField]
    private AudioClip correctSound;
    #endregion

    #region Mono
    private void OnDestroy()
    {
        // Clears the cache only when it points at this object, so another live instance stays
        // cached.
        if (_instance == this)
        {
            _instance = null;
        }
    }
    private void Start()
    {
        // The pool is built only when empty; HideInHierarchy keeps the spawned fireworks out of
        // the scene list.
        if (firePool.Count < 1)
        {
            for (int i = 0; i < 6; i++)
            {
                Transform t = Instantiate(firePrefab).transform;
                t.hideFlags = HideFlags.HideInHierarchy;
                firePool.Add(t.GetComponent<Firework>());
            }
        }

        for (int i = 0; i < keys.Length; i++)
        {
            // Appended after any animators set in the inspector; GetBools reads entries 0 to 6.
            keyAnims.Add(keys[i].GetComponent<Animator>());
        }
    }
    private void Update()
    {
        // If Inactive
        if (!_pianoActive)
        {
            // Keeps _wasActive false while closed, so reopening starts with a silent frame.
            _wasActive = _pianoActive;
            return;
        }

        // Update Was Pressed
        for (int i = 0; i < wasPressed.Length; i++)
        {
            // Must run before GetBools so that wasPressed holds last frame's state for edge
            // detection.
            wasPressed[i] = isPressed[i];
        }

        // Check For Presses
        GetBools();
        if (_wasActive)
        {
            PlaySounds();
        }

        // Check Close Button
        _wasActive = _pianoActive;
        CheckQuit();
    }
    #endregion

    #region Methods
    public static void Activate()
    {
        Instance._pianoActive = true;
        PlayerStats.inDialogue = true;

        for (int i = 0; i < Instance.keys.Length; i++)
        {
            // Shows the prompt sprite for the current control scheme on each key.
            Instance.keys[i].sprite = Instance.allPrompts[(int)InputHandler.control].images[i];
        }

        Instance.backButton.sprite = GameMaster.Instance.menuBackIcons[(int)InputHandler.control];

        // Marking every input as held, which Update copies to wasPressed, means a key or button
        // still down when the piano opens must be released before it counts as a press.
        Instance.isPressed = new bool[8] { true, true, true, true, true, true, true, true };
        // Show empties the note record, so notes played in an earlier session cannot complete a
        // song.
        Instance.Show();
    }
    private void Show()
    {
        playedNotes = string.Empty;

        // Every child is switched on; the piano's visuals live under this object.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }
    private void Hide()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    private void GetBools()
    {
        // Update Bools
        if (InputHandler.control == InputHandler.ControlType.PC)
        {
            // On PC the letter keys A to G map directly to notes a to g, and Escape quits.
            isPressed[0] = Input.GetKey(KeyCode.A);
            isPressed[1] = Input.GetKey(KeyCode.B);
            isPressed[2] = Input.GetKey(KeyCode.C);
            isPressed[3] = Input.GetKey(KeyCode.D);
            isPressed[4] = Input.GetKey(KeyCode.E);
            isPressed[5] = Input.GetKey(KeyCode.F);
            isPressed[6] = Input.GetKey(KeyCode.G);

            // Check Exit
            isPressed[7] = Input.GetKey(KeyCode.Escape);
        }
        else
        {
            // D-pad down, left, up and right play a to d once the axis passes the deadzone.
            isPressed[0] = InputHandler.GetAxisRaw(Raw.Dy, AxisState.State, true) < -InputHandler.deadzone;
            isPressed[1] = InputHandler.GetAxisRaw(Raw.Dx, AxisState.State, true) < -InputHandler.deadzone;
            isPressed[2] = InputHandler.GetAxisRaw(Raw.Dy, AxisState.State, true) > InputHandler.deadzone;
            isPressed[3] = InputHandler.GetAxisRaw(Raw.Dx, AxisState.State, true) > InputHandler.deadzone;

            // Switch reads X, Y, B and A where other pads read A, X, Y and B, for notes e to g and
            // quit.
            isPressed[4] = InputHandler.control == InputHandler.ControlType.Switch ? InputHandler.GetButtonRaw(Raw.X, ButtonState.State) : InputHandler.GetButtonRaw(Raw.A, ButtonState.State);
            isPressed[5] = InputHandler.control == InputHandler.ControlType.Switch ? InputHandler.GetButtonRaw(Raw.Y, ButtonState.State) : InputHandler.GetButtonRaw(Raw.X, ButtonState.State);
            isPressed[6] = InputHandler.control == InputHandler.ControlType.Switch ? InputHandler.GetButtonRaw(Raw.B, ButtonState.State) : InputHandler.GetButtonRaw(Raw.Y, ButtonState.State);

            isPressed[7] = InputHandler.control == InputHandler.ControlType.Switch ? InputHandler.GetButtonRaw(Raw.A, ButtonState.State) : InputHandler.GetButtonRaw(Raw.B, ButtonState.State);
        }

        // Animations
        for (int k = 0; k < 7; k++)
        {
            // The key animation mirrors the held state, not just fresh presses.
            keyAnims[k].SetBool(PRESSED, isPressed[k]);
        }
    }
    private void PlaySounds()
    {
        // Check Notes
        for (int p = 0; p < 7; p++)
        {
            // Only a rising edge plays a note; several new presses in one frame are added in order
            // a to g.
            if (isPressed[p] && !wasPressed[p])
            {
                // Update Played Notes
                playedNotes += noteNames[p];
                // Example: with "abcdefgabc" held, pressing d gives 11 letters, and dropping the
                // first leaves "bcdefgabcd".
                if (playedNotes.Length > noteBuffer)
                {
                    playedNotes = playedNotes.Remove(0, 1);
                }

                AudioPool.PlayOneShot(notes[p]);
                // Songs are checked after every single note, not once per frame.
                CheckMusic();
            }
        }
    }
    /// <summary>
    /// Entries are checked in array order. A final song that is not yet unlocked, or a normal song
    /// already triggered, is passed over and the search goes on; a song longer than ten notes can
    /// never be found in the record.
    /// </summary>
    private void CheckMusic()
    {
        // Check Song Dict
        for (int i = 0; i < songDictionary.Length; i++)
        {
            // Notes
            if (playedNotes.Contains(songDictionary[i].notes))
            {
                // Final Song
                if (songDictionary[i].finalSong)
                {
                    // Check Learned
                    if (PlayerStats.Instance.songsLearned >= songDictionary.Length)
                    {
                        // Returning here skips CheckOther, so the final song cannot also start
                        // fireworks.
                        finalSongCutscene.TriggerCutscene(false);
                        CheckEndAchievements();
                        QuitPiano();

                        // Return
                        return;
                    }
                }
                else if (!songDictionary[i].trigger.isTriggered && !songDictionary[i].trigger.hasBeenTriggered)
                {
                    // Normal Song
                    // Correct
                    AudioPool.PlayOneShot(correctSound);

                    // Animate Chest
                    songDictionary[i].trigger.TriggerAnimation(false);

                    // Check Cheater
                    CheckCheater(i);
                    // The piano closes after a solved song, and CheckOther is skipped.
                    QuitPiano();
                    return;
                }
            }
        }

        // Other
        CheckOther();
    }
    private void CheckCheater(int songIndex)
    {
        // Entry 0 never counts; for other entries, playing a song whose songCollection flag at the
        // same index is false unlocks Cheater.
        if (songIndex > 0 && songIndex < PlayerStats.Instance.songCollection.Length && !PlayerStats.Instance.songCollection[songIndex])
        {
            Achievements.Unlock(Achievements.ID.Cheater);
        }
    }
    private void CheckOther()
    {
        // EndsWith requires the sequence to be the most recent notes played.
        if (playedNotes.EndsWith(safeCheck))
        {
            // The whole second's last digit picks the count. Example: Time.time 43.7 gives 43 % 10
            // = 3, so three fireworks; digits other than 1, 3 and 6 do nothing.
            int fireworkNum = (int)Time.time % 10;
            if (fireworkNum == 1 || fireworkNum == 3 || fireworkNum == 6)
            {
                if (fireRoute != null)
                {
                    // Stops a show already running before starting a new one.
                    StopCoroutine(fireRoute);
                }
                fireRoute = StartCoroutine(FireCo(fireworkNum));
            }
        }
    }
    private void CheckEndAchievements()
    {
        // Speed Run
        float endTime = PlayerStats.Instance.inGameTime + (Time.time - PlayerStats.Instance.inGameStartTime);
        // Total play time is the saved inGameTime plus this session's time; 3600 seconds is one
        // hour.
        if (endTime <= 3600)
        {
            Achievements.Unlock(Achievements.ID.SpeedDemon);
        }

        // Golden Gamer
        if (PlayerStats.Instance.GetItem(FINALKEY))
        {
            // Granted when the player holds the item under FINALKEY.
            Achievements.Unlock(Achievements.ID.BeatAdventurePlus);
        }

        // Coma King
        if (!PlayerStats.Instance.hasDied)
        {
            Achievements.Unlock(Achievements.ID.ComaKing);
        }

        // Coma God
        if (!PlayerStats.Instance.hasTakenDamage)
        {
            Achievements.Unlock(Achievements.ID.ComaGod);
        }
    }

    private IEnumerator FireCo(int count)
    {
        // Init
        QuitPiano();
        // Closes the piano and freezes the player during the show; the flags are restored after
        // the last firework plus half a second.
        NewPlayer.Instance.disabled = true;
        NewPlayer.Instance.anim.fireTime = true;

        // Wait
        yield return new WaitForSeconds(2);

        // Loop
        for (int i = 0; i < count; i++)
        {
            // Each firework lands at a random point inside the randMin to randMax rectangle.
            Vector2 randPos = new Vector2(Random.Range(randMin.x, randMax.x), Random.Range(randMin.y, randMax.y));

            // Add Fireworks
            firePool[i].transform.position = randPos;
            firePool[i].Init();

            // Wait
            yield return new WaitForSeconds(1.1f);
        }

        // Wait
        yield return new WaitForSeconds(0.5f);

        // Return
        NewPlayer.Instance.disabled = false;
        NewPlayer.Instance.anim.fireTime = false;
        // Cleared so that CheckOther sees no running show.
        fireRoute = null;
    }

    /// <summary>
    /// Checks To Quit Piano
    /// </summary>
    private void CheckQuit()
    {
        // If Pressed
        if (isPressed[7] && !wasPressed[7])
        {
            // Quit
            if (wasActive || !_pianoActive)
            {
                // Quits on the frame the quit input goes down, not while it is held.
                QuitPiano();
            }
        }
    }

    /// <summary>
    /// Quits Piano
    /// </summary>
    private void QuitPiano()
    {
        Hide();
        AudioPool.PlayOneShot(closeSound);
        _pianoActive = false;
        // Clearing the flags lets the player leave dialogue, and the next Update returns early.
        PlayerStats.inDialogue = false;
    }
    #endregion
}
