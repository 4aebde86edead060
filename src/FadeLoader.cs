/*
 * Runs scene changes behind a full-screen fader image whose alpha also sets the audio master
 * volume. A single persistent instance keeps scene roots loaded additively and inactive, then
 * swaps which one is active. Scenes reachable through registered Transition objects go into a
 * queue through Preload, and PreloadCoroutine loads them and destroys roots no longer queued. Load
 * and HardLoad store the destination in fields and run LoadCoroutine, which fades out, waits for
 * the target root, moves the player, activates the root, starts the next preload pass and fades
 * back in. Static members reach instance state through fl, so Awake must have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FadeLoader : MonoBehaviour {
    public delegate void OnLoadDelegate();

    [HideInInspector] public Image fader;
    /// <summary>
    /// The one live instance, set in Awake; every static method dereferences it.
    /// </summary>
    public static FadeLoader fl;
    [HideInInspector] public Transform canvas;

    /// <summary>
    /// Build-scene names, filled once by SetupScenes; being static, it survives the instance.
    /// </summary>
    public static List<string> scenes = new List<string>();

    /// <summary>
    /// These four fields hold one pending transition, written by Load and read by LoadCoroutine
    /// after its fade-out, so a later Load call overwrites them.
    /// </summary>
    private string transitionToScene;
    private Vector2 transitionToCoords;
    private float fadeOutDuration;
    private float fadeInDuration;

    private float startingAlpha;
    /// <summary>
    /// Fade start time, shared by IntroFade and LoadCoroutine.
    /// </summary>
    private float start;
    public bool playWakeUpSequence { get; private set; }

    public bool hideHealth;
    [SerializeField] private GameObject loadingIcon;
    [SerializeField] private GameObject savingIcon;
    /// <summary>
    /// Set when LoadCoroutine starts its fade-out and cleared after its fade-in; further load
    /// coroutines and HardLoadCoroutine wait on it.
    /// </summary>
    [HideInInspector] public bool isLoading;
    /// <summary>
    /// Keeps at most one PreloadCoroutine running at a time.
    /// </summary>
    private bool isPreloading;
    private AsyncOperation async;
    [HideInInspector] public string activeScene;

    public OnLoadDelegate onLoad;

    public List<Transform> borrowedItems { get; private set; }
    /// <summary>
    /// Non-null while a hard load runs; LoadCoroutine reads it to add the float-up and bloom effect
    /// and to leave the player disabled.
    /// </summary>
    public Coroutine hardLoadRoutine { get; private set; }

    /// <summary>
    /// Scene name to root GameObject, found by the scene's name; a key here is what counts as
    /// loaded.
    /// </summary>
    private Dictionary<string, GameObject> sceneGOs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Transitions registered per scene; TriggerPreloads walks the active scene's list.
    /// </summary>
    private Dictionary<string, List<Transition>> sceneLinks = new Dictionary<string, List<Transition>>();

    /// <summary>
    /// Every scene name ever queued, without duplicates.
    /// </summary>
    private List<string> allLoadedScenes = new List<string>();
    /// <summary>
    /// Scenes waiting to load, front first; a Preload priority is an index into this list.
    /// </summary>
    private List<string> loadQueue = new List<string>();

    private Coroutine introFadeRoutine = null;

    private List<Trigger> sceneRefreshTriggers = new List<Trigger>();
    private List<Trigger> screenRefreshTriggers = new List<Trigger>();

    private const int maxParticles = 50;

    /// <summary>
    /// Keeps the first instance across scene loads and destroys any later copy before it can run
    /// setup.
    /// </summary>
    private void Awake() {
        if (null == fl) {
            fl = this;
            DontDestroyOnLoad(this);
        } else {
            //Don't make another lol
            Destroy(gameObject);
            return;
        }
        SetupScenes();

        borrowedItems = new List<Transform>();

        // Uses a child named Canvas when none was assigned; the fader must sit under it as Fader.
        if (!canvas) {
            canvas = transform.Find("Canvas");
        }

        fader = canvas.Find("Fader").GetComponent<Image>();
        activeScene = SceneManager.GetActiveScene().name;

        // Gives the starting scene entries, so TriggerPreloads can index sceneLinks and
        // PreloadCoroutine can treat this root as loaded.
        if (!sceneLinks.ContainsKey(activeScene)) {
            sceneLinks.Add(activeScene, new List<Transition>());
        }

        if (!sceneGOs.ContainsKey(activeScene)) {
            sceneGOs.Add(activeScene, GameObject.Find(activeScene));
        }
        // Runs a quarter second later, so AddTransition calls made by then are included in the
        // first preload.
        Invoke("InitialPreload", .25f);
    }

    public static void SetupScenes() {
        // A matching count means the list is already built, so repeat calls add nothing.
        if (scenes.Count == SceneManager.sceneCountInBuildSettings) {
            return;
        }

        for(int i = 0; i < SceneManager.sceneCountInBuildSettings; i++) {
            string rootPath = SceneUtility.GetScenePathByBuildIndex(i);
            
            // For a path such as "Assets/Scenes/Forest.unity", root is 14 and the last dot is at
            // 20, so Substring(14, 6) yields "Forest".
            int root = rootPath.LastIndexOf("/") + 1;
            int end = rootPath.LastIndexOf(".");

            string sceneName = rootPath.Substring(root, end - root);
            scenes.Add(sceneName);
        }
    }

    private void InitialPreload() {
        //Preload all connected scenes
        TriggerPreloads();
    }

    /// <summary>
    /// Runs as a coroutine so it can wait out a load from save.
    /// </summary>
    public IEnumerator Start() {
        //Don't do anything until we're done loading from save
        while (LoadScene.loadFromSave) {
            yield return null;
        }

        if (GameMaster.lowFPSMode) {
            CapParticles();
        }

        GameObject go = GameObject.Find(activeScene);
        SceneHandler sh = null;
        if (go) {
            sh = go.GetComponent<SceneHandler>();
            // A start cutscene keeps the fader opaque and fires onLoad at once, with no intro
            // fade.
            if (sh && sh.startCutsceneTrigger) {
                //Ignore starting triggers when going into to a cutscene
                //Cutscene will fade from black when it ends
                SetA(fader, 1f);
                if (onLoad != null) { onLoad(); }
            }
        }

        if (null == sh || !sh.startCutsceneTrigger) {
            StartIntroFade();
        }
    }

    public static void StartIntroFade() {
        // Stops an earlier intro fade so two coroutines never write the fader at once.
        if (fl.introFadeRoutine != null) {
            fl.StopCoroutine(fl.introFadeRoutine);
        }

        fl.fader.color = Color.black;
        fl.introFadeRoutine = fl.StartCoroutine(fl.IntroFade());
    }

    /// <summary>
    /// Fades from opaque to clear over three seconds; at 1.5 seconds alpha and volume are both 0.5.
    /// onLoad fires only once the fade finishes.
    /// </summary>
    public IEnumerator IntroFade() {
        float introFadeDuration = 3f;
        start = Time.time;
        while (Time.time - start < introFadeDuration) {
            SetA(fl.fader, 1f - ((Time.time - start) / introFadeDuration));
            yield return null;
        }
        SetA(fl.fader, 0f);
        if (onLoad != null) { onLoad(); }
        fl.introFadeRoutine = null;
    }

    private static void TriggerPreloads() {
        // Low FPS mode never preloads; LoadCoroutine reloads through PlayerStats instead.
        if (GameMaster.lowFPSMode) {
            return;
        }

        //Preload all scenes reachable in one transition from the scene
        foreach (Transition t in fl.sceneLinks[fl.activeScene]) {
            t.Preload();
        }

        // A pass already running reads loadQueue by index, so it picks up whatever the transitions
        // just queued.
        if (!fl.isPreloading) {
            fl.StartCoroutine(PreloadCoroutine());
        }
    }

    /// <summary>
    /// Priority is an insert position: with queue [A, B], Preload(C, 0) gives [C, A, B], and
    /// Preload(D, 5) appends. The queue can hold duplicates, because the loader skips scenes
    /// already in sceneGOs.
    /// </summary>
    public static void Preload(string scene, int priority) {
        if (fl.loadQueue.Count <= priority) {
            fl.loadQueue.Add(scene);
        } else {
            fl.loadQueue.Insert(priority, scene);
        }

        if (!fl.allLoadedScenes.Contains(scene)) {
            fl.allLoadedScenes.Add(scene);
        }
    }

    private static IEnumerator PreloadCoroutine() {
        fl.isPreloading = true;
        // Defers the unloading to the end of the frame.
        yield return new WaitForEndOfFrame();

        //Unload all scenes that won't be connected to the player's current scene
        List<string> removeKeys = new List<string>();
        // Destroys every loaded root that is neither queued nor active, so only the current scene
        // and its neighbours stay in memory.
        foreach (string s in fl.sceneGOs.Keys) {
            if (!fl.loadQueue.Contains(s) && fl.activeScene != s) {
                Destroy(fl.sceneGOs[s]);
                removeKeys.Add(s);
            }
        }
        // Keys are removed after the loop, because removing from a dictionary while enumerating it
        // throws.
        for(int i = 0; i < removeKeys.Count; i++) {
            fl.sceneGOs.Remove(removeKeys[i]);
        }


        //Load in the new scenes
        // Read by index, and from the front again after each load, because Preload can queue a
        // scene (a hard load's at the front) while a load is awaited.
        for (int i = 0; i < fl.loadQueue.Count; i++) {
            string scene = fl.loadQueue[i];
            if (!fl.sceneGOs.ContainsKey(scene)) {
                // Creates the link list first, so transitions in the new scene can register
                // through AddTransition.
                if (!fl.sceneLinks.ContainsKey(scene)) {
                    fl.sceneLinks.Add(scene, new List<Transition>());
                }

                fl.async = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
                fl.async.allowSceneActivation = true;
                while (!fl.async.isDone) {
                    yield return null;
                }

                // The root is found by the scene's name and hidden straight away; it stays
                // inactive until LoadCoroutine activates it.
                fl.sceneGOs.Add(scene, GameObject.Find(scene));
                fl.sceneGOs[scene].SetActive(false);
                i = -1;
            }
        }

        // Empties the queue once every entry has loaded.
        fl.loadQueue = new List<string>();
        fl.isPreloading = false;
    }

    public static void AddTransition(string s, Transition t) {
        // Throws if s has no entry; Awake and PreloadCoroutine create the entries.
        fl.sceneLinks[s].Add(t);
    }

    public static void Load(string scene, Vector2 newPos, float fadeOut, float fadeIn) {
        Load(scene, newPos, fadeOut, fadeIn, Color.black);
    }

    /// <summary>
    /// Returns at once; the transition runs in LoadCoroutine.
    /// </summary>
    public static void Load(string scene, Vector2 newPos, float fadeOut, float fadeIn, Color fadeColor, bool playWakeUpSequence = false) {
        fl.fader.color = fadeColor;
        fl.transitionToScene = scene;
        fl.transitionToCoords = newPos;
        fl.fadeOutDuration = fadeOut;
        fl.fadeInDuration = fadeIn;
        fl.playWakeUpSequence = playWakeUpSequence;
        fl.StartCoroutine(LoadCoroutine());
    }

    public static void HardLoad(string scene, Vector2 newPos, float fadeOut, float fadeIn) {
        // Puts the target at the front of the queue so it loads before other neighbours.
        if (!GameMaster.lowFPSMode) {
            Preload(scene, 0);
        }

        // Replaces an earlier hard-load coroutine, though a LoadCoroutine it started keeps
        // running.
        if (fl.hardLoadRoutine != null) {
            fl.StopCoroutine(fl.hardLoadRoutine);
        }

        fl.hardLoadRoutine = fl.StartCoroutine(HardLoadCoroutine(scene, newPos, fadeOut, fadeIn));
    }

    private static IEnumerator HardLoadCoroutine(string scene, Vector2 newPos, float fadeOut, float fadeIn) {
        // A pass still running from an earlier transition loads the queued target itself.
        if (!GameMaster.lowFPSMode && !fl.isPreloading) {
            //Start preloading connected scenes immediately
            fl.StartCoroutine(PreloadCoroutine());
        }

        //Load scene then wait until the scene has loaded
        Load(scene, newPos, fadeOut, fadeIn, Color.black, true);
        // Load has already started LoadCoroutine, which sets isLoading before its first yield
        // unless a load is underway, so this waits for the whole transition.
        while (fl.isLoading) {
            yield return null;
        }

        NewPlayer.Instance.ZeroVelocity();
        fl.hardLoadRoutine = null;
    }

    private static IEnumerator LoadCoroutine() {
        while (fl.isLoading) {
            yield return null;
        }

        // An intro fade still running is cancelled, so it can't fight the fade-out.
        if (fl.introFadeRoutine != null) {
            fl.fader.color = Color.clear;
            fl.StopCoroutine(fl.introFadeRoutine);
        }

        fl.isLoading = true;
        CameraMovement.c.camset.disabled = true;
        NewPlayer.Instance.disabled = true;

        ActivateBirdTrail(false);

        fl.start = Time.time;

        float startThreshold = 0, startIntensity = 0;

        // Bloom values are saved so the hard-load effect can be undone.
        BloomOptimized bloom = Camera.main.GetComponent<BloomOptimized>();
        if (bloom) {
            startThreshold = bloom.threshold;
            startIntensity = bloom.intensity;
        }

        while (Time.time - fl.start < fl.fadeOutDuration) {
            // perc climbs from 0 to 1 over fadeOutDuration, and the same value is the fader alpha.
            float perc = ((Time.time - fl.start) / fl.fadeOutDuration);
            SetA(fl.fader, perc);

            if (fl.hardLoadRoutine != null) {
                // During a hard load the player rises faster as the fade goes on, at
                // deathFloatUpSpeed scaled by perc.
                NewPlayer.Instance.Teleport(NewPlayer.Instance.transform.position + new Vector3(0, NewPlayer.Instance.deathFloatUpSpeed * perc * Time.deltaTime));

                if (bloom) {
                    // Threshold shrinks to 0 while intensity moves toward 2.5; at perc 0.5 with a
                    // starting intensity of 0.5, intensity is 1.5.
                    bloom.threshold = startThreshold * (1f - perc);
                    bloom.intensity = startIntensity + (2.5f - startIntensity) * perc;
                }
            }
            yield return null;
        }

        if (fl.hardLoadRoutine != null && bloom) {
            bloom.threshold = startThreshold;
            bloom.intensity = startIntensity;
        }

        SetA(fl.fader, 1f);
        AudioPool.StopAllLoops(string.Empty, .5f);

        // Low FPS mode has no preloaded roots, so it saves, returns borrowed UI and reloads
        // through PlayerStats, skipping the rest of the transition.
        if (GameMaster.lowFPSMode) {
            NewPlayer.Instance.onDeath();
            PlayerStats.Save();
            fl.ReturnToCamera(CameraMovement.c);

            fl.activeScene = fl.transitionToScene;
            PlayerStats.Load(true, true);
            yield break;
        }

        yield return new WaitForSeconds(0.5f);

        // Continues only once PreloadCoroutine has registered the destination root; HardLoad
        // queues it first, while a plain Load needs it already loaded or queued.
        while (!fl.sceneGOs.ContainsKey(fl.transitionToScene)) {
            yield return null;
        }

        if (NewPlayer.Instance.onDeath != null) {
            // A wake-up animation plays for hard loads or when health has run out.
            if (fl.playWakeUpSequence || NewPlayer.Instance.health <= 0) {
                NewPlayer.Instance.anim.WakeUp();
            }
            NewPlayer.Instance.onDeath();
        }
        PlayerStats.Save();

        // Keeps the player's z so layer depth is unchanged.
        NewPlayer.Instance.Teleport(new Vector3(fl.transitionToCoords.x, fl.transitionToCoords.y, NewPlayer.Instance.transform.position.z));
        NewPlayer.Instance.kinematic = false;
        NewPlayer.Instance.ForceFixed();

        string prevScene = fl.activeScene;
        fl.activeScene = fl.transitionToScene;

        //Enable new scene
        fl.sceneGOs[fl.activeScene].SetActive(true);
        Debug.Log("active: " + fl.activeScene);

        //Refresh triggers
        RefreshSceneTriggers();
        // Switches to the new scene's camera when it has one; otherwise the current camera stays
        // in use.
        CameraMovement nextCamera = fl.sceneGOs[fl.activeScene].GetComponentInChildren<CameraMovement>();
        if (nextCamera) {
            CameraMovement.c = nextCamera;
        }

        if (fl.onLoad != null) { fl.onLoad(); }
        CameraMovement.c.camset.disabled = false;

        // GameObject.Find only finds active objects, and the old root is still active here.
        if (!GameMaster.lowFPSMode && prevScene != fl.activeScene) {
            //Disable old scene
            GameObject.Find(prevScene).SetActive(false);
        }

        // Waits for any running pass, so the new pass unloads against the new scene's links.
        while (fl.isPreloading) {
            yield return null;
        }

        //Preload all connected scenes
        TriggerPreloads();

        ActivateBirdTrail(true);

        if (GameMaster.lowFPSMode) {
            CapParticles();
        }

        // Hard loads and wake-up sequences leave the player disabled for other code to release.
        if (null == fl.hardLoadRoutine && !fl.playWakeUpSequence) {
            NewPlayer.Instance.disabled = false;
        }
        AudioPool.stopNewSounds = false;

        // Grants the song stored at index 4 of the collection.
        if (NewPlayer.Instance.giveFinalSong) {
            NewPlayer.Instance.giveFinalSong = false;
            PlayerStats.Instance.songCollection[4] = true;
            PlayerStats.Instance.songsLearned++;
        }

        fl.start = Time.time;
        //So that the scene can initialize before we start the fade
        while (Time.time - fl.start < fl.fadeInDuration) {
            // Alpha falls from 1 to 0 over fadeInDuration while the new scene runs underneath.
            SetA(fl.fader, 1f - ((Time.time - fl.start) / fl.fadeInDuration));
            yield return null;
        }
        SetA(fl.fader, 0f);

        fl.isLoading = false;
    }

    /// <summary>
    /// Moves the player within the current scene behind a fade; callers must run it with
    /// StartCoroutine. The player stays disabled through the fade-out and black hold, and is
    /// released when the fade-in starts.
    /// </summary>
    public static IEnumerator FadeScreens(Vector2 newPos, Color faderColor, float fadeTime = 1f, float blackTime = 0.5f) {
        fl.fader.color = faderColor;
        NewPlayer.Instance.disabled = true;
        NewPlayer.Instance.Teleport(NewPlayer.Instance.transform.position);
        Camera.main.GetComponent<CameraSettings>().disabled = true;

        float screenStart = Time.time;
        while (Time.time - screenStart < fadeTime) {
            SetA(fl.fader, (Time.time - screenStart) / fadeTime);
            yield return null;
        }

        SetA(fl.fader, 1f);

        // Moves the player while the screen is fully covered, then lets the camera follow again
        // before the black hold.
        NewPlayer.Instance.Teleport(new Vector3(newPos.x, newPos.y, NewPlayer.Instance.transform.position.z));
        if (NewPlayer.Instance.inWater) {
            NewPlayer.Instance.ExitWater();
        }
        Camera.main.GetComponent<CameraSettings>().disabled = false;

        yield return new WaitForSeconds(blackTime);

        screenStart = Time.time;
        NewPlayer.Instance.disabled = false;

        while (Time.time - screenStart < fadeTime) {
            SetA(fl.fader, 1f - ((Time.time - screenStart) / fadeTime));
            yield return null;
        }

        SetA(fl.fader, 0f);
    }

    public static void ActivateBirdTrail(bool activate) {
        // Does nothing when no Bird instance exists.
        if (Bird.Instance) {
            Debug.Log("Activate trail: " + activate);
            Bird.Instance.trail.gameObject.SetActive(activate);
        }
    }

    public static void FadeTo(bool fadeIn, float fadeTime) {
        FadeTo(fadeIn, fadeTime, Color.black);
    }

    public static void FadeTo(bool fadeIn, float fadeTime, Color startColor) {
        fl.StartCoroutine(FadeToCoroutine(fadeIn, fadeTime, startColor));
    }

    public static IEnumerator FadeToCoroutine(bool fadeIn, float fadeTime, Color startColor) {
        float startTime = Time.time;
        // Fading in goes from opaque to clear, and fading out the reverse.
        float startAlpha = fadeIn ? 1 : 0;
        float endAlpha = fadeIn ? 0 : 1;

        fl.fader.color = startColor;

        while (Time.time - startTime < fadeTime) {
            // Interpolates between the start and end alpha; fading in at half of fadeTime gives
            // alpha 0.5.
            SetA(fl.fader, startAlpha + ((Time.time - startTime) / fadeTime) * (endAlpha - startAlpha));
            yield return null;
        }
        SetA(fl.fader, endAlpha);
    }

    /// <summary>
    /// Sets alpha and keeps the colour; the volume is its inverse, so alpha 0.25 gives volume 0.75.
    /// </summary>
    private static void SetA(Image img, float alpha) {
        img.color = new Color(img.color.r, img.color.g, img.color.b, alpha);

        AudioPool.masterVolume = 1f - alpha;
    }

    public void BorrowFromCamera(CameraMovement cam) {
        Transform camCanvas = cam.transform.Find("Canvas");
        if (camCanvas) {
            List<Transform> list = new List<Transform>();
            // Children are copied out first, since reparenting while iterating camCanvas would
            // change the collection being walked.
            foreach (Transform child in camCanvas) {
                list.Add(child);
            }

            for (int i = 0; i < list.Count; i++) {
                borrowedItems.Add(list[i]);
                // Keeps world positions, so the items don't jump on screen.
                list[i].SetParent(canvas, true);
            }
        }
    }

    public void ReturnToCamera(CameraMovement cam) {
        Transform camCanvas = cam.transform.Find("Canvas");
        // Reports an error only when items are waiting to be returned.
        if (!camCanvas) {
            if (borrowedItems.Count > 0) {
                Debug.LogError("Can't return objects to a camera without a canvas!");
            }
            return;
        }

        for (int i = 0; i < borrowedItems.Count; i++) {
            borrowedItems[i].SetParent(camCanvas, true);
        }
        borrowedItems.Clear();
    }

    public void DestroyBorrowedItems() {
        // Destroys each borrowed item's GameObject.
        for (int i = 0; i < borrowedItems.Count; i++) {
            Destroy(borrowedItems[i].gameObject);
        }
    }

    public static void RefreshSceneTriggers() {
        // Re-activates triggers registered for a scene load and skips ones since destroyed;
        // LoadCoroutine calls this after activating the new scene.
        foreach (Trigger t in fl.sceneRefreshTriggers) {
            if (t) {
                if (t.isVisual) {
                    t.enabled = true;
                }

                if (t) {
                    t.gameObject.SetActive(true);
                }
            }
        }

        // Clearing makes each registration count for one refresh only.
        fl.sceneRefreshTriggers.Clear();
    }

    public static void RefreshScreenTriggers() {
        // The same refresh for triggers registered for a screen change.
        foreach (Trigger t in fl.screenRefreshTriggers) {
            if (t) {
                if (t.isVisual) {
                    t.enabled = true;
                }

                if (t) {
                    t.gameObject.SetActive(true);
                }
            }
        }

        fl.screenRefreshTriggers.Clear();
    }

    public static void AddRefreshTrigger(Trigger t) {
        // Triggers with any other refresh setting are not recorded.
        if (t.refresh == TriggerRefresh.OnSceneLoad) {
            fl.sceneRefreshTriggers.Add(t);
        } else if (t.refresh == TriggerRefresh.OnScreenChange) {
            fl.screenRefreshTriggers.Add(t);
        }
    }

    /// <summary>
    /// Mostly for debug
    /// </summary>
    public static void RestartAll() {
        // Drops all scene bookkeeping, then destroys every object except those carrying
        // Achievements and reloads build scene 0.
        fl.sceneGOs.Clear();
        fl.sceneLinks.Clear();
        fl.allLoadedScenes.Clear();
        fl.loadQueue.Clear();

        CameraMovement.onScreenTransition = null;
        MindDoor.openedDoors = string.Empty;
        PlayerStats.inDialogue = false;

        foreach (GameObject go in FindObjectsOfType<GameObject>()) {
            if (!go.GetComponent<Achievements>()) {
                Destroy(go);
            }
        }

        SceneManager.LoadScene(0);
    }

    private void Update() {
        // The loading icon shows while either a preload or a transition runs.
        loadingIcon.SetActive(isPreloading || isLoading);
    }

    public static void ShowSaving() {
        // Only shows the icon; hiding it is left to other code.
        fl.savingIcon.SetActive(true);
    }

    public static void CapParticles() {
        // A reload replaces the scene and leaves its entry missing or destroyed, so the root is found again.
        if (null == fl.sceneGOs.GetValueOrDefault(fl.activeScene)) fl.sceneGOs[fl.activeScene] = GameObject.Find(fl.activeScene);
        // Returns when no root is found for the active scene.
        if (null == fl.sceneGOs[fl.activeScene]) {
            return;
        }

        // Inactive children are included, so hidden systems are capped as well.
        var systems = fl.sceneGOs[fl.activeScene].GetComponentsInChildren<ParticleSystemRenderer>(true);
        for (int i = 0; i < systems.Length; i++) {
            int max = 0;

            // Systems under a PhysicsBase keep up to 50 particles and all others drop to 0; a
            // limit of 200 becomes 50 or 0, and 30 under a PhysicsBase stays 30.
            if (systems[i].GetComponentsInParent<PhysicsBase>(true).Length > 0) {
                max = maxParticles;
            }

            var main = systems[i].GetComponent<ParticleSystem>().main;
            main.maxParticles = Mathf.Min(main.maxParticles, max);
            // Clears live particles, including those of child systems, so the new cap applies at
            // once.
            systems[i].GetComponent<ParticleSystem>().Clear(true);
        }
    }
}
