/*
 * Runs as a single persistent scene object that owns global game state: pausing, timed overlays,
 * video and area subtitles, short time freezes, the coin counter, and a low-frame-rate fallback.
 * Most entry points are static and go through Instance, so other scripts can call them without
 * holding a reference. Start hooks scene loading and FadeLoader's onLoad so that save data, coma
 * cards, physics objects and screen boxes are refreshed after each load. Pause state, overlayWait
 * and Time.timeScale are shared between TogglePause, StartOverlay, Update and RestoreTime, and
 * each of these checks the others' values before changing them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameMaster : MonoBehaviour
{
    private static GameMaster _instance = null;
    /// <summary>
    /// Found lazily with FindObjectOfType on first access and cached until OnDestroy clears it, so
    /// the first object found becomes the one Awake keeps.
    /// </summary>
    public static GameMaster Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GameMaster>();
            }
            return _instance;
        }
    }
    private const string TITLE = "Title Screen";
    /// <summary>
    /// Static, so it keeps its value across scene loads; LoadCheck reads it to cap particles in
    /// each newly loaded scene.
    /// </summary>
    public static bool lowFPSMode;
    /// <summary>
    /// runningCount, runningTime and frameIntervals form a sliding window of recent frames that
    /// CheckFPS trims to perSeconds of unscaled time.
    /// </summary>
    private float runningCount;
    private float runningTime;
    private float lastTimeOverThreshold;
    private bool setSceneCheck;
    public GameObject playerPrefab;
    public GameObject lifeOrbPrefab, notePrefab, musicOrbPrefab;
    public GameObject coinPrefab;
    public Text coinsUI;
    public Animator coinsAnimator;
    private float perSeconds = 5.0f;
    private float lowFPSThreshold = 40.0f;
    private List<float> frameIntervals = new List<float>();
    [SerializeField] public GameObject pauseMenu;
    [SerializeField] public PauseMenuFunctions pauseHandler;
    [SerializeField] public BaseMenuFunctions confirmQuit;
    [SerializeField] private GameObject subtitleBox;
    private Image subtitleBG;
    [SerializeField] private Text subtitleText;
    private Coroutine subRoutine;
    private bool p_isPaused;
    private float pauseTime;
    [HideInInspector] public bool startFrom;
    [HideInInspector] public string startingFrame;
    /// <summary>
    /// A negative value means no overlay is open; otherwise it holds the Time.time after which the
    /// open overlay can be dismissed.
    /// </summary>
    [HideInInspector] public float overlayWait = -1;
    public List<ComaCard> comaCards = new List<ComaCard>();
    /// <summary>
    /// Objects placed here are reactivated and the list is cleared when TogglePause resumes the
    /// game.
    /// </summary>
    [HideInInspector] public List<GameObject> enableOnResume = new List<GameObject>();
    [Header("Global Sounds")]
    public AudioClip vineWiggle;
    public AudioClip bounceOffVine, vineGrab, vineJump, vineSwingLoop;
    public AudioClip umbrellaOpen, umbrellaClose;
    public AudioClip releaseSingleCoin, releaseMultipleCoins;
    [Header("Other")]
    public Animator hurtEffect;
    public Shader mobileShader;
    private Coroutine stoppedTime;
    private bool hasFocus = true;
    [HideInInspector] public float overlayLastClose;
    private GameObject overlay, overlayConfirm;
    private AudioClip closeSound;
    [HideInInspector] public List<Transform> frameActivators = new List<Transform>();
    [HideInInspector] public bool playingCutscene;
    [HideInInspector] public List<PhysicsBase> phObjects = new List<PhysicsBase>();
    [HideInInspector] public List<ScreenBox> screenBoxes = new List<ScreenBox>();
    [Header("Icons - Xbox/PS4/PC/Switch")]
    public List<Sprite> jumpIcons = new List<Sprite>();
    public List<Sprite> attackIcons = new List<Sprite>();
    public List<Sprite> confirmIcons = new List<Sprite>();
    public List<Sprite> skateboardIcons = new List<Sprite>();
    public List<Sprite> menuTabLeftIcons = new List<Sprite>();
    public List<Sprite> menuTabRightIcons = new List<Sprite>();
    public List<Sprite> menuBackIcons = new List<Sprite>();
    public List<Sprite> deleteSaveIcons = new List<Sprite>();
    [Header("Scene Info")]
    public List<string> sceneNames = new List<string>();
    public List<Sprite> sceneIcons = new List<Sprite>();
    public HealthHandler health;

    public bool isPaused
    {
        get
        {
            return p_isPaused;
        }
        // Toggles the player's animation before storing the flag, so NewPlayer.Instance must exist
        // whenever pause state changes.
        private set
        {
            NewPlayer.Instance.anim.ToggleAnim(value);
            p_isPaused = value;
        }
    }
    
    void Awake()
    {
        // Copies that are not the cached instance are destroyed, and so is this one when
        // LoadScene.loadToMain is set, which keeps a single surviving object.
        if (Instance != this || LoadScene.loadToMain)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }
    void OnApplicationFocus(bool iHasFocus)
    {
        Instance.hasFocus = iHasFocus;
    }
    
    /// <summary>
    /// Subscribed to sceneLoaded in Start, so it runs after every load but acts only once per save
    /// load: the flag is cleared here, and the intermediate "LoadScene" scene is skipped.
    /// </summary>
    public void LoadCheck(Scene scene, LoadSceneMode mode)
    {
        if (LoadScene.loadFromSave && scene.name != "LoadScene")
        {
            Debug.Log("Triggered load check.");
            LoadComaCards();
            PlayerStats.Load(false, LoadScene.preserveObjects);
            LoadScene.loadFromSave = false;
            // The new scene exists only from here, so a low-FPS reload caps its particles here.
            if (lowFPSMode)
            {
                FadeLoader.CapParticles();
            }
        }
    }
    static System.Comparison<ComaCard> dv;
    void Start()
    {
        SceneManager.sceneLoaded += LoadCheck;
        // The five slow seconds of CheckFPS are counted from here, not from the start of the run.
        lastTimeOverThreshold = Time.unscaledTime;
        // With a fixed en-US culture, number formatting and parsing on this thread use a period as
        // the decimal separator whatever the system locale.
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        subtitleBG = subtitleBox.GetComponentInChildren<Image>(true);
        // Bottom pivots make the subtitle box and text grow upward when their heights are resized
        // to fit longer lines.
        subtitleBG.rectTransform.pivot = new Vector2(0.5f, 0);
        subtitleBG.rectTransform.localPosition = new Vector3(0, -125, 0);
        subtitleText.rectTransform.pivot = new Vector2(0.5f, 0);
        subtitleText.alignment = TextAnchor.LowerCenter;
        subtitleText.rectTransform.localPosition = new Vector3(0, -59, 0);
        LoadComaCards();
        PlayerStats.LoadAllSaves();
        // Runs once per surviving instance, so each onLoad handler is registered a single time.
        SetPhysicsOnLoad();
        SetCoinsUI();
    }
    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
        if (setSceneCheck)
        {
            SceneManager.sceneLoaded -= LoadCheck;
        }
    }
    void Update()
    {
        // Nothing clears lowFPSMode, so reduced effects stay on for the session once
        // engaged.
        if (!lowFPSMode && FadeLoader.fl.activeScene != TITLE)
        {
            CheckFPS();
        }
        if (Instance.isPaused && overlayWait >= 0 && Time.time > overlayWait)
        {
            if (overlayConfirm && !overlayConfirm.activeInHierarchy)
            {
                overlayConfirm.SetActive(true);
            }
            if (InputHandler.GetButton(Button.MenuSelect, ButtonState.Down) || InputHandler.GetButton(Button.Back, ButtonState.Down))
            {
                overlay.SetActive(false);
                overlayWait = -1;
                overlayLastClose = Time.time;
                isPaused = false;
                if (closeSound)
                {
                    AudioPool.PlayOneShot(closeSound);
                }
                InputHandler.BlockFrame();
            }
        }
    }
    /// <summary>
    /// With perSeconds 5 and threshold 40, a window of 150 frames over 5 s gives 30 fps, so
    /// lastTimeOverThreshold is not refreshed. Once no window has averaged above 40 for more than 5
    /// s, low-FPS mode engages.
    /// </summary>
    void CheckFPS()
    {
        runningCount++;
        runningTime += Time.unscaledDeltaTime;
        frameIntervals.Add(Time.unscaledDeltaTime);
        // Drops the oldest intervals until the window spans at most perSeconds, keeping the count
        // and the summed time consistent with the list.
        while (runningTime > perSeconds)
        {
            runningCount--;
            runningTime -= frameIntervals[0];
            frameIntervals.RemoveAt(0);
        }
        if (((runningCount / runningTime) > lowFPSThreshold))
        {
            lastTimeOverThreshold = Time.unscaledTime;
        }
        bool thresholdReached = (Time.unscaledTime - lastTimeOverThreshold) > perSeconds;
        if (thresholdReached)
        {
            Debug.Log("!!! - LowFPSMode engaged - !!!");
            lowFPSMode = true;
            FadeLoader.CapParticles();
            CameraMovement.c.camset.ReduceEffects();
        }
    }
    void SetPhysicsOnLoad()
    {
        FadeLoader.fl.onLoad += LoadPHObjects;
        FadeLoader.fl.onLoad += GetScreenboxes;
    }
    public void LoadComaCards()
    {
        // Loads only when the list is empty, so repeated calls from LoadCheck cost nothing.
        // Sorting by id makes list order follow ascending id.
        if (comaCards.Count < 1)
        {
            comaCards = new List<ComaCard>(Resources.LoadAll<ComaCard>(string.Empty));
            comaCards.Sort((ComaCard a, ComaCard b) => { return a.id.CompareTo(b.id); });
        }
    }
    public void SetCoinsUI()
    {
        // A count of zero, or no PlayerStats, hides the counter.
        if (PlayerStats.Instance && PlayerStats.Instance.coins != 0)
        {
            // Reaching 100 coins converts them into one extra max health, and the counter then
            // shows 0.
            if (PlayerStats.Instance.coins >= 100)
            {
                NewPlayer.Instance.maxHealth++;
                PlayerStats.Instance.coins = 0;
            }
            coinsAnimator.gameObject.SetActive(true);
            coinsUI.text = PlayerStats.Instance.coins.ToString();
        }
        else
        {
            coinsAnimator.gameObject.SetActive(false);
        }
    }
    public void LoadPHObjects()
    {
        // Resources.FindObjectsOfTypeAll also returns inactive objects, so physics objects in
        // disabled parts of the scene are included. The bird's tether point is then removed from
        // the list.
        Instance.phObjects = new List<PhysicsBase>((PhysicsBase[])Resources.FindObjectsOfTypeAll(typeof(PhysicsBase)));
        if (Bird.Instance && Bird.Instance.tetherPoint && Instance.phObjects.Contains(Bird.Instance.tetherPoint))
        {
            Instance.phObjects.Remove(Bird.Instance.tetherPoint);
        }
    }
    public void GetScreenboxes()
    {
        // FindObjectsOfType returns only active objects, so screen boxes that are inactive at load
        // time are not collected.
        Instance.screenBoxes = new List<ScreenBox>(FindObjectsOfType<ScreenBox>());
    }
    /// <summary>
    /// Toggling is refused while loading, within 0.375 s of the pause menu's last slide, during an
    /// overlay or cutscene, and within 0.5 s of the last toggle.
    /// </summary>
    public static void TogglePause()
    {
        if (FadeLoader.fl.isLoading)
        {
            return;
        }
        if (Instance.isPaused && Time.unscaledTime - Instance.pauseHandler.lastSlide < 0.375f)
        {
            return;
        }
        if (Instance.overlayWait >= 0 || Instance.playingCutscene)
        {
            return;
        }
        // While a submenu, the quit confirmation or an automatic action is active, each press
        // pushes pauseTime 0.25 s ahead. For example, a press at t=10 sets 10.25, so a press at
        // 10.6 is still refused (0.35 < 0.5) and one at 10.8 goes through.
        if (Instance.isPaused && (Instance.confirmQuit.mh.menuEnabled || !Instance.pauseHandler.mainPause || Instance.pauseHandler.auto != null))
        {
            Instance.pauseTime = Time.unscaledTime + 0.25f;
            return;
        }
        else if (Time.unscaledTime - Instance.pauseTime < 0.5f)
        {
            return;
        }
        Instance.pauseTime = Time.unscaledTime;
        Instance.isPaused = !Instance.isPaused;
        if (Instance.isPaused)
        {
            AudioPool.DimLoops(0.025f);
            Instance.pauseMenu.GetComponent<BaseMenuFunctions>().EnableMenu();
        }
        else
        {
            AudioPool.RestoreLoops();
            Instance.pauseMenu.GetComponent<BaseMenuFunctions>().DisableMenu();
            for (int i = 0; i < Instance.enableOnResume.Count; i++)
            {
                Instance.enableOnResume[i].SetActive(true);
            }
            Instance.enableOnResume.Clear();
        }
        // Set last, after the menus and looping audio have been switched, so the game actually
        // stops or resumes only once the menu state matches.
        Time.timeScale = Instance.isPaused ? 0 : 1;
    }

    public void Unpause()
    {
        if (isPaused)
        {
            TogglePause();
        }
    }
    /// <summary>
    /// Only the first call records the dismiss time and the overlay targets. With delayTime &gt; 0,
    /// DelayStartOverlay calls back with delay 0, and that call only pauses and shows. For example,
    /// a call at t=10 with delay 1 and wait 2 shows the overlay at 11 and allows closing after 13.
    /// </summary>
    public static void StartOverlay(GameObject overlay, float delayTime, float waitForConfirm, GameObject confirmIcon, AudioClip close = null)
    {
        if (Instance.overlayWait < 0)
        {
            Instance.overlayWait = Time.time + delayTime + waitForConfirm;
            Instance.overlay = overlay;
            Instance.closeSound = close;
            if (confirmIcon)
            {
                // The confirm icon stays hidden until Update reveals it once overlayWait has
                // passed.
                confirmIcon.SetActive(false);
                Instance.overlayConfirm = confirmIcon;
            }
        }
        if (delayTime > 0)
        {
            Instance.StartCoroutine(Instance.DelayStartOverlay(overlay, delayTime, waitForConfirm, confirmIcon, close));
        }
        else
        {
            Instance.isPaused = true;
            overlay.SetActive(true);
        }
    }
    IEnumerator DelayStartOverlay(GameObject overlay, float delayTime, float waitForConfirm, GameObject confirmIcon, AudioClip close = null)
    {
        yield return new WaitForSeconds(delayTime);
        StartOverlay(overlay, 0, waitForConfirm, confirmIcon, close);
        yield break;
    }
    public static void StartSubtitles(VideoPlayer video, Dictionary<int, string> subs)
    {
        // Stopping the running coroutine leaves the box visible; the new coroutine resets its
        // text.
        if (Instance.subRoutine != null)
        {
            Instance.StopCoroutine(Instance.subRoutine);
        }
        Instance.subRoutine = Instance.StartCoroutine(Instance.SubtitleCoroutine(video, subs));
    }
    /// <summary>
    /// Keys are times in seconds into the video. Each line waits until playback reaches its key,
    /// and the wait is held while the application is unfocused. If the video stops early, the
    /// remaining lines are set in the same frame and then cleared.
    /// </summary>
    IEnumerator SubtitleCoroutine(VideoPlayer video, Dictionary<int, string> subs)
    {
        // Subtitles appear only for languages other than English, both here and in SubtitleArea.
        if (Localization.currentLanguage == Language.EN)
        {
            yield break;
        }
        subtitleBox.SetActive(true);
        subtitleText.text = string.Empty;
        List<int> keys = new List<int>(subs.Keys);
        keys.Sort();
        for (int i = 0; i < keys.Count; i++)
        {
            while (!hasFocus || (video.time < keys[i] && video.isPlaying))
            {
                yield return null;
            }
            subtitleText.text = subs[keys[i]];
            // The text height is fitted to its preferred height, and the background is made 125
            // units taller so that it frames the text.
            subtitleText.rectTransform.sizeDelta = new Vector2(subtitleText.rectTransform.sizeDelta.x, subtitleText.preferredHeight);
            subtitleBG.rectTransform.sizeDelta = new Vector2(subtitleBG.rectTransform.sizeDelta.x, subtitleText.preferredHeight + 125);
        }
        while (video.isPlaying)
        {
            yield return null;
        }
        subtitleText.text = string.Empty;
        subtitleBox.SetActive(false);
        subRoutine = null;
        yield break;
    }
    public static void SubtitleArea(string subtitle, float duration)
    {
        if (Localization.currentLanguage == Language.EN)
        {
            return;
        }
        Instance.subtitleBox.SetActive(true);
        Instance.subtitleText.text = subtitle;
        Instance.subtitleText.rectTransform.sizeDelta = new Vector2(Instance.subtitleText.rectTransform.sizeDelta.x, Instance.subtitleText.preferredHeight);
        Instance.subtitleBG.rectTransform.sizeDelta = new Vector2(Instance.subtitleBG.rectTransform.sizeDelta.x, Instance.subtitleText.preferredHeight + 125);
        // Invoke looks up SetSubtitleArea by name, so renaming that method stops the subtitle from
        // clearing.
        Instance.Invoke("SetSubtitleArea", duration);
    }
    void SetSubtitleArea()
    {
        Instance.subtitleText.text = string.Empty;
        Instance.subtitleBox.SetActive(false);
    }
    /// <summary>
    /// A new call cancels any pending restore, so the freeze lasts for the latest call's seconds
    /// counted from that call.
    /// </summary>
    public static void FreezeTime(float seconds)
    {
        Time.timeScale = 0;
        if (Instance.stoppedTime != null)
        {
            Instance.StopCoroutine(Instance.stoppedTime);
        }
        Instance.stoppedTime = Instance.StartCoroutine(RestoreTime(seconds));
    }

    static IEnumerator RestoreTime(float seconds)
    {
        // Realtime waiting is required because timeScale is 0 and scaled waits would never finish.
        yield return new WaitForSecondsRealtime(seconds);
        // The pause menu keeps time stopped; an overlay pauses without stopping it.
        Time.timeScale = Instance.isPaused && Instance.overlayWait < 0 ? 0 : 1;
        Instance.stoppedTime = null;
    }
    public static void GetHurt()
    {
        Instance.hurtEffect.SetTrigger("flash");
    }
}
