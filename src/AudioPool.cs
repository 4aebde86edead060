using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays every sound on pooled AudioSources, the children of this object. One-shots take a free
/// source each; loops are named so they can be faded and stopped later. A source's volume is its
/// own (faded) volume × effects or music volume × master volume × the dim of DimLoops × the
/// distance falloff of spatial sounds, and is set again whenever one of these changes.
/// </summary>
public class AudioPool : MonoBehaviour {

    class Voice {
        public AudioSource audio;
        // Loop name; null for one-shots and for loops fading out after StopLoop.
        public string name;
        public bool inUse;
        public bool music;
        public bool spatial;
        public Transform source;
        public Vector2 position;
        public float range;
        public float volume;
        public bool fading;
        public float fadeFrom, fadeTo, fadeTime, fadeElapsed;
        public bool stopAtEnd;
        public bool dimmed;
        public float startTime;
    }

    const int MAXSOURCES = 32;
    const float RANGE = 10f;
    const float STOPFADE = 0.1f;

    private static AudioPool _instance;
    public static AudioPool Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<AudioPool>();
            }
            return _instance;
        }
    }

    private static float p_effectsVolume = 1f;
    public static float effectsVolume {
        get { return p_effectsVolume; }
        set {
            p_effectsVolume = value;
            ApplyAll();
        }
    }
    private static float p_musicVolume = 1f;
    public static float musicVolume {
        get { return p_musicVolume; }
        set {
            p_musicVolume = value;
            ApplyAll();
        }
    }
    private static float p_masterVolume = 1f;
    public static float masterVolume {
        get { return p_masterVolume; }
        set {
            p_masterVolume = value;
            ApplyAll();
        }
    }
    /// <summary>
    /// While set, no new sound starts; sounds already playing go on.
    /// </summary>
    public static bool stopNewSounds;

    private static float dimAmount = 1f;

    private List<Voice> voices = new List<Voice>();
    private bool collected;

    void Awake() {
        // Only the first pool survives scene loads; copies brought by later scenes destroy themselves.
        if (Instance != this) {
            Destroy(gameObject);
        } else {
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }

    /// <summary>
    /// Fades run on unscaled time, so they carry on while the game is paused.
    /// </summary>
    void Update() {
        for (int i = 0; i < voices.Count; i++) {
            Voice v = voices[i];
            if (!v.inUse) {
                continue;
            }
            if (v.fading) {
                v.fadeElapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(v.fadeElapsed / v.fadeTime);
                v.volume = Mathf.Lerp(v.fadeFrom, v.fadeTo, t);
                if (t >= 1f) {
                    v.fading = false;
                    if (v.stopAtEnd) {
                        Free(v);
                        continue;
                    }
                }
                Apply(v);
            } else if (v.spatial) {
                Apply(v);
            }
            if (!v.audio.loop && !v.audio.isPlaying) {
                Free(v);
            }
        }
    }

    public static void PlayOneShot(AudioClip clip, float volume = 1f, float pitch = 1f, bool useEffects = true, bool useSpatialAudio = false, Transform source = null, float range = RANGE) {
        if (stopNewSounds || !clip || !Instance) {
            return;
        }
        Voice v = Instance.GetVoice();
        if (v != null) {
            Play(v, clip, null, volume, volume, 0f, false, pitch, useEffects, useSpatialAudio, source, range);
        }
    }

    public static void SimpleOneShot3D(AudioClip clip, float volume, Transform source, float range) {
        PlayOneShot(clip, volume, 1f, true, true, source, range);
    }

    /// <summary>
    /// Starts the loop called name, fading from startVol to endVol. If that loop is already playing
    /// and clip is null, or is the same looping clip, it keeps playing and fades from its current
    /// volume to endVol instead (a null clip only changes the volume of the loop that has the name).
    /// Another clip replaces the one playing under that name.
    /// </summary>
    public static void PlayLoop(AudioClip clip, string name, float startVol = 1f, float endVol = 1f, float fadeTime = 0f, bool loop = true, float pitch = 1f, bool useEffects = false, bool useSpatialAudio = false, Transform source = null, float range = RANGE) {
        if (!Instance) {
            return;
        }
        Voice v = Instance.Find(name);
        if (v != null && (clip == null || (loop && v.audio.clip == clip && v.audio.isPlaying))) {
            v.audio.loop = loop;
            v.audio.pitch = pitch;
            Fade(v, v.volume, endVol, fadeTime);
            return;
        }
        if (stopNewSounds || !clip) {
            return;
        }
        if (v == null) {
            v = Instance.GetVoice();
        }
        if (v != null) {
            Play(v, clip, name, startVol, endVol, fadeTime, loop, pitch, useEffects, useSpatialAudio, source, range);
        }
    }

    public static void SimpleLoop3D(AudioClip clip, string name, Transform source, float range) {
        PlayLoop(clip, name, 1f, 1f, 0f, true, 1f, true, true, source, range);
    }

    public static void StopLoop(string name, float fadeTime = STOPFADE) {
        if (!Instance) {
            return;
        }
        Voice v = Instance.Find(name);
        if (v != null) {
            Stop(v, fadeTime);
        }
    }

    /// <summary>
    /// Stops every loop whose name starts with filter; an empty filter stops them all.
    /// </summary>
    public static void StopAllLoops(string filter, float fadeTime = STOPFADE) {
        if (!Instance) {
            return;
        }
        for (int i = 0; i < Instance.voices.Count; i++) {
            Voice v = Instance.voices[i];
            if (v.inUse && v.name != null && v.name.StartsWith(filter, System.StringComparison.Ordinal)) {
                Stop(v, fadeTime);
            }
        }
    }

    public static void StopAllLoops(float fadeTime) {
        StopAllLoops(string.Empty, fadeTime);
    }

    public static bool IsPlaying(string name) {
        if (!Instance) {
            return false;
        }
        Voice v = Instance.Find(name);
        return v != null && v.audio.isPlaying;
    }

    /// <summary>
    /// Lowers the loops playing now to amount of their volume until RestoreLoops; loops started
    /// afterwards (a dialogue's voice) stay at full volume.
    /// </summary>
    public static void DimLoops(float amount) {
        dimAmount = amount;
        if (!Instance) {
            return;
        }
        for (int i = 0; i < Instance.voices.Count; i++) {
            Voice v = Instance.voices[i];
            if (v.inUse && v.name != null) {
                v.dimmed = true;
                Apply(v);
            }
        }
    }

    public static void RestoreLoops() {
        if (!Instance) {
            return;
        }
        for (int i = 0; i < Instance.voices.Count; i++) {
            Voice v = Instance.voices[i];
            if (v.dimmed) {
                v.dimmed = false;
                Apply(v);
            }
        }
    }

    static void Play(Voice v, AudioClip clip, string name, float startVol, float endVol, float fadeTime, bool loop, float pitch, bool useEffects, bool useSpatialAudio, Transform source, float range) {
        v.inUse = true;
        v.name = name;
        v.music = !useEffects;
        v.spatial = useSpatialAudio && source && range > 0f;
        v.source = source;
        if (source) {
            v.position = source.position;
        }
        v.range = range;
        v.dimmed = false;
        v.stopAtEnd = false;
        v.startTime = Time.unscaledTime;
        v.audio.clip = clip;
        v.audio.loop = loop;
        v.audio.pitch = pitch;
        v.audio.time = 0f;
        Fade(v, startVol, endVol, fadeTime);
        v.audio.Play();
    }

    static void Fade(Voice v, float from, float to, float time) {
        v.fadeFrom = from;
        v.fadeTo = to;
        v.fadeTime = time;
        v.fadeElapsed = 0f;
        v.fading = time > 0f;
        v.volume = v.fading ? from : to;
        Apply(v);
    }

    /// <summary>
    /// The name is let go at once, so the same name can start again while this one fades out.
    /// </summary>
    static void Stop(Voice v, float fadeTime) {
        v.name = null;
        if (fadeTime > 0f) {
            Fade(v, v.volume, 0f, fadeTime);
            v.stopAtEnd = true;
        } else {
            Free(v);
        }
    }

    static void Free(Voice v) {
        v.audio.Stop();
        v.inUse = false;
        v.name = null;
        v.source = null;
        v.fading = false;
        v.stopAtEnd = false;
        v.dimmed = false;
    }

    static void ApplyAll() {
        if (!Instance) {
            return;
        }
        for (int i = 0; i < Instance.voices.Count; i++) {
            if (Instance.voices[i].inUse) {
                Apply(Instance.voices[i]);
            }
        }
    }

    static void Apply(Voice v) {
        float volume = v.volume * (v.music ? p_musicVolume : p_effectsVolume) * p_masterVolume;
        if (v.dimmed) {
            volume *= dimAmount;
        }
        if (v.spatial) {
            volume *= Falloff(v);
        }
        v.audio.volume = volume;
    }

    /// <summary>
    /// Full volume at the camera, fading linearly to silence at range. A destroyed source keeps its
    /// last position.
    /// </summary>
    static float Falloff(Voice v) {
        if (v.source) {
            v.position = v.source.position;
        }
        Camera cam = Camera.main;
        if (!cam) {
            return 1f;
        }
        float distance = Vector2.Distance(v.position, cam.transform.position);
        return Mathf.Clamp01(1f - distance / v.range);
    }

    Voice Find(string name) {
        for (int i = 0; i < voices.Count; i++) {
            if (voices[i].inUse && voices[i].name == name) {
                return voices[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A free source, a new child while there are fewer than MAXSOURCES, or else the oldest one-shot.
    /// </summary>
    Voice GetVoice() {
        if (!collected) {
            collected = true;
            for (int i = 0; i < transform.childCount; i++) {
                AudioSource audio = transform.GetChild(i).GetComponent<AudioSource>();
                if (audio) {
                    voices.Add(new Voice { audio = audio });
                }
            }
        }
        for (int i = 0; i < voices.Count; i++) {
            if (!voices[i].inUse) {
                return voices[i];
            }
        }
        if (voices.Count < MAXSOURCES) {
            GameObject go = new GameObject("AudioSource " + voices.Count);
            go.transform.parent = transform;
            Voice created = new Voice { audio = go.AddComponent<AudioSource>() };
            voices.Add(created);
            return created;
        }
        Voice oldest = null;
        for (int i = 0; i < voices.Count; i++) {
            if (voices[i].name == null && (oldest == null || voices[i].startTime < oldest.startTime)) {
                oldest = voices[i];
            }
        }
        if (oldest != null) {
            Free(oldest);
        }
        return oldest;
    }
}
