// Stand-in for Unity's animation, audio, rendering, particle and camera components, written for
// this project. They only keep state (nothing is drawn or heard): Animator keeps its parameters
// and the state last played, AudioSource measures play time against its clip's length, particle
// systems count what they emitted.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    // ---- animation ----
    public class AnimationClip : Object { }

    public sealed class AnimationEvent {
        public string stringParameter { get; set; }
        public int intParameter { get; set; }
    }

    public struct AnimatorClipInfo {
        readonly AnimationClip clipValue;
        internal AnimatorClipInfo(AnimationClip clip) { clipValue = clip; }
        public AnimationClip clip => clipValue;
    }

    public class AnimatorControllerParameter {
        public string name { get; internal set; }
    }

    public class Animator : Behaviour {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly List<string> names = new List<string>();

        /// <summary>Triggers set and not yet reset. Unity consumes a trigger on the next state change;
        /// here it stays set until ResetTrigger.</summary>
        public readonly HashSet<string> triggers = new HashSet<string>();
        /// <summary>The state named in the last Play call.</summary>
        public string lastPlayed { get; private set; }

        public float speed { get; set; } = 1f;

        void Record(string name) { if (!names.Contains(name)) names.Add(name); }

        public void SetBool(string name, bool value) { Record(name); bools[name] = value; }
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetInteger(string name, int value) { Record(name); ints[name] = value; }
        public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;
        public void SetFloat(string name, float value) { Record(name); floats[name] = value; }
        public void SetTrigger(string name) { Record(name); triggers.Add(name); }
        public void ResetTrigger(string name) { Record(name); triggers.Remove(name); }

        /// <summary>
        /// Lists only the names ever passed to a Set or ResetTrigger call, unlike Unity, which
        /// lists the parameters defined in the controller.
        /// </summary>
        public AnimatorControllerParameter[] parameters => names.Select(n => new AnimatorControllerParameter { name = n }).ToArray();

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        /// <summary>
        /// Only records the state name; the layer and normalizedTime are ignored and nothing plays,
        /// unlike Unity, which starts that state on the layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { lastPlayed = stateName; }
        public void StopPlayback() { }

        /// <summary>
        /// Always one clip, named after the last Play call (or "" before any), whatever layerIndex
        /// is given; Unity returns the clips of the layer's current state.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            new[] { new AnimatorClipInfo(new AnimationClip { name = lastPlayed ?? "" }) };
    }

    // ---- audio ----
    public class AudioClip : Object {
        AudioClip() { }
        public float length { get; set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    /// <summary>Plays in real time (Time.unscaledTime), as Unity's audio is not slowed by timeScale.</summary>
    public class AudioSource : Behaviour {
        bool playing;
        float startPos;
        double startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        static double Now => Time.unscaledTime;
        float Elapsed => startPos + (float)(Now - startedAt) * pitch;

        public float time {
            get {
                if (!playing) return startPos;
                float len = clip != null ? clip.length : 0f;
                float t = Elapsed;
                if (len <= 0f) return 0f;
                return loop ? t % len : Math.Min(t, len);
            }
            set { startPos = value; startedAt = Now; }
        }

        public bool isPlaying {
            get {
                if (!isActiveAndEnabled || !playing || clip == null) return false;
                return loop || Elapsed < clip.length;
            }
        }

        public void Play() {
            if (playing) startPos = 0f;
            playing = true;
            startedAt = Now;
        }

        public void Stop() {
            playing = false;
            startPos = 0f;
        }
    }

    // ---- rendering ----
    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Shader : Object { }

    public class Material : Object {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color> { { "_Color", Color.white } };
        internal Renderer owner;

        /// <summary>
        /// The shader is ignored and the material starts with only a white "_Color", unlike Unity,
        /// which takes its properties from the shader.
        /// </summary>
        public Material(Shader shader) { }
        internal Material(Material source) {
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
            mainTexture = source.mainTexture;
            name = source.name;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get; set; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(0, 0, 0, 0);
    }

    public class Sprite : Object {
        Rect rectValue;
        Vector2 pivotValue;
        float ppu;

        Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
            return new Sprite { rectValue = rect, pivotValue = new Vector2(pivot.x * rect.width, pivot.y * rect.height), ppu = pixelsPerUnit };
        }

        public Rect rect => rectValue;
        /// <summary>The pivot in pixels from the rect's lower left corner.</summary>
        public Vector2 pivot => pivotValue;
        public float pixelsPerUnit => ppu;
        public Bounds bounds {
            get {
                var size = new Vector3(rectValue.width / ppu, rectValue.height / ppu, 0f);
                var center = new Vector3((rectValue.width / 2f - pivotValue.x) / ppu, (rectValue.height / 2f - pivotValue.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public class Renderer : Component {
        Material mat;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>As in Unity, reading material gives this renderer its own copy of the shared one.</summary>
        public Material material {
            get {
                if (mat == null || mat.owner != this) {
                    mat = mat == null ? new Material((Shader)null) : new Material(mat);
                    mat.owner = this;
                }
                return mat;
            }
            set => mat = value;
        }
        public Material sharedMaterial { get => mat; set => mat = value; }

        /// <summary>
        /// Centred on the transform with the lossy scale as its size, unlike Unity, which measures
        /// the drawn mesh.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds bounds {
            get {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = sprite.bounds;
                Vector3 scale = transform.lossyScale;
                // Only the size is scaled, so rotation never widens the box, unlike Unity, whose
                // bounds are the world-axis box around the rotated sprite.
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z))));
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public class LineRenderer : Renderer {
        Vector3[] positions = new Vector3[0];

        public int positionCount {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public LineTextureMode textureMode { get; set; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    [Serializable]
    public class Gradient { }

    public class TrailRenderer : Renderer {
        public Gradient colorGradient { get; set; } = new Gradient();
    }

    public class Mesh : Object {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class MeshFilter : Component {
        public Mesh mesh { get; set; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class TextMesh : Component {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    // ---- particles ----
    public class ParticleSystem : Component {
        int maxCount = 1000, emitted;
        bool awakePlay = true;
        MinMaxCurve speedCurve = 5f, rateCurve = 10f;
        MinMaxGradient colorGradient = Color.white;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>
        /// Does nothing in this stub, so only Emit adds particles; in Unity, Play starts emission
        /// by the rate over time.
        /// </summary>
        public void Play(bool withChildren = true) { }
        public void Clear(bool withChildren = true) { foreach (var ps in Systems(withChildren)) ps.emitted = 0; }
        public void Emit(int count) { emitted = Math.Min(emitted + Math.Max(0, count), maxCount); }

        public struct MainModule {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem system) { ps = system; }
            public int maxParticles { get => ps.maxCount; set => ps.maxCount = Math.Max(0, value); }
            public bool playOnAwake { get => ps.awakePlay; set => ps.awakePlay = value; }
            public MinMaxCurve startSpeed { get => ps.speedCurve; set => ps.speedCurve = value; }
            public MinMaxGradient startColor { get => ps.colorGradient; set => ps.colorGradient = value; }
        }

        public struct EmissionModule {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem system) { ps = system; }
            public MinMaxCurve rateOverTime { get => ps.rateCurve; set => ps.rateCurve = value; }
        }

        public struct MinMaxCurve {
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MinMaxGradient {
            public Color colorMin { get; set; }
            /// <summary>The single colour set by conversion from a Color, as in Unity.</summary>
            public Color colorMax { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { colorMin = Color.black, colorMax = color };
        }
    }

    // ---- camera ----
    public class Camera : Behaviour {
        float? aspectValue;

        /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        public float orthographicSize { get; set; } = 5f;
        public float aspect {
            get => aspectValue ?? (float)Screen.width / Screen.height;
            set => aspectValue = value;
        }

        /// <summary>
        /// Maps every camera as orthographic, unlike Unity, which projects through the frustum for
        /// a perspective camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) {
            Vector3 p = transform.position;
            float h = orthographicSize, w = orthographicSize * aspect;
            Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * w, (position.y / Screen.height * 2f - 1f) * h, position.z);
            return p + transform.rotation * local;
        }
    }

    public static class Gizmos {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Audio {
    public class AudioMixerSnapshot : Object {
        /// <summary>The snapshot most recently transitioned to.</summary>
        public static AudioMixerSnapshot current { get; private set; }
        /// <summary>
        /// Switches at once and ignores timeToReach, unlike Unity, which blends to the snapshot
        /// over that many seconds.
        /// </summary>
        public void TransitionTo(float timeToReach) { current = this; }
    }
}
