// Stand-in for the Unity player loop, written for this project: it keeps the objects, calls their
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), runs
// coroutines and Invoke, destroys at the end of a frame, advances Time only when the host steps a
// frame, and holds the project settings the host hands in. Engine is the host's entry; Unity itself
// has no such class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        public const string DontDestroyScene = "DontDestroyOnLoad";

        // ---- settings the host hands in ----
        public static readonly string[] Layers = new string[32];
        public static readonly List<string> Tags = new List<string>();
        public static readonly List<string> BuildScenes = new List<string>();
        public static string DataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
        public static string ResourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string SteamLanguage = "english";
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static readonly Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();

        // ---- what the code asked of the host ----
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<string> Log = new List<string>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        internal static readonly List<AsyncOperation> asyncOps = new List<AsyncOperation>();
        internal static readonly List<string> loadedScenes = new List<string>();
        internal static string activeScene = "Untitled";
        static int deferring;
        static readonly List<GameObject> deferred = new List<GameObject>();
        static string buildingScene;

        internal static double time, fixedTime, unscaledTime, deltaTime, unscaledDeltaTime;
        internal static float fixedDelta = 0.02f, timeScale = 1f;
        internal static int frameCount;
        internal static bool inFixed;

        class InvokeEntry { public MonoBehaviour target; public string method; public double due; public float repeat; }

        internal static string SceneForNewObjects => buildingScene ?? activeScene;

        /// <summary>Clears every object, scene, queue and clock, keeping the settings.</summary>
        public static void Reset() {
            foreach (GameObject go in objects) {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            foreach (Object o in Prefabs.Values) o.destroyed = true;
            objects.Clear(); behaviours.Clear(); startQueue.Clear(); coroutines.Clear(); invokes.Clear();
            destroyQueue.Clear(); asyncOps.Clear(); loadedScenes.Clear(); deferred.Clear();
            activeScene = "Untitled"; deferring = 0; buildingScene = null;
            time = fixedTime = unscaledTime = deltaTime = unscaledDeltaTime = 0;
            fixedDelta = 0.02f; timeScale = 1f; frameCount = 0; inFixed = false;
            OpenedUrls.Clear(); QuitRequested = false; Errors.Clear(); Log.Clear();
            Prefabs.Clear();
            Input.ResetState();
            Collider2D.all.Clear();
            SceneManagement.SceneManager.sceneLoaded = null;
        }

        // ---- building ----
        /// <summary>Runs build with messages held back, as when Unity loads a scene: objects get their
        /// inspector values first, then Awake and OnEnable.</summary>
        public static void Build(Action build) {
            deferring++;
            try { build(); } finally { deferring--; }
            if (deferring == 0) Flush();
        }

        /// <summary>Keeps a GameObject as an asset (a prefab) under a Resources path.</summary>
        public static void RegisterPrefab(string path, GameObject prefab) {
            MarkAsset(prefab);
            Prefabs[path] = prefab;
        }

        public static void MarkAsset(GameObject go) {
            go.isAsset = true;
            go.sceneName = null;
            foreach (Transform c in go.transform) MarkAsset(c.gameObject);
        }

        static void Flush() {
            var pending = deferred.ToList();
            deferred.Clear();
            foreach (GameObject go in pending) {
                if (go && go.transform.parent == null) Sync(go);
            }
            foreach (GameObject go in pending) {
                if (go && go.transform.parent != null) Sync(go);
            }
        }

        // ---- the frame ----
        public static void Step(float dt = 1f / 60f) {
            frameCount++;
            Input.NextFrame();
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;

            RunStarts();
            while (fixedTime + fixedDelta <= time + 1e-7) {
                fixedTime += fixedDelta;
                inFixed = true;
                try { Dispatch("FixedUpdate"); } finally { inFixed = false; }
            }
            Dispatch("Update");
            RunInvokes();
            RunCoroutines(false);
            ProgressAsync();
            Dispatch("LateUpdate");
            RunCoroutines(true);
            RunDestroys();
        }

        public static void Steps(int frames, float dt = 1f / 60f) { for (int i = 0; i < frames; i++) Step(dt); }
        public static void Seconds(float seconds, float dt = 1f / 60f) { Steps(Mathf.CeilToInt(seconds / dt - 0.001f), dt); }

        static void RunStarts() {
            foreach (MonoBehaviour mb in startQueue.ToArray()) {
                if (mb.destroyed) { startQueue.Remove(mb); continue; }
                if (mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                startQueue.Remove(mb);
                Call(mb, "Start");
            }
        }

        static void Dispatch(string message) {
            foreach (Behaviour b in behaviours.ToArray()) {
                if (b is MonoBehaviour mb && mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, message);
            }
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name) {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType) {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
            }
            methods[(type, name)] = m;
            return m;
        }

        internal static void Call(MonoBehaviour mb, string name) {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            object result = null;
            try { result = m.Invoke(mb, null); } catch (TargetInvocationException e) { Report(mb, name, e.InnerException); }
            if (result is IEnumerator routine) StartCoroutine(mb, routine);
        }

        internal static void Send(GameObject go, string name) {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray()) Call(mb, name);
        }

        internal static void Report(Object where, string what, Exception e) {
            string text = e.GetType().Name + " in " + where?.name + "." + what + ": " + e.Message + "\n" + e.StackTrace;
            Errors.Add(text);
            Console.Error.WriteLine(text);
        }

        internal static void Register(GameObject go) {
            objects.Add(go);
            if (deferring > 0) deferred.Add(go);
        }

        internal static void Added(Component c) {
            if (c is Behaviour b) behaviours.Add(b);
            if (c is MonoBehaviour && deferring == 0 && !c.gameObject.isAsset) Sync(c.gameObject, false);
        }

        /// <summary>Brings a GameObject's behaviours in line with its active state: Awake once, then
        /// OnEnable or OnDisable as it turns on or off, and Start queued for the next frame.</summary>
        internal static void Sync(GameObject go, bool recursive = true) {
            if (deferring > 0 || go.isAsset || go.destroyed) return;
            foreach (Component c in go.components.ToArray()) {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (go.activeInHierarchy && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                if (mb.destroyed || go.destroyed) continue;
                if (go.activeInHierarchy && mb.enabled && !mb.onEnabled) {
                    mb.onEnabled = true;
                    if (!mb.started && !mb.startQueued) { mb.startQueued = true; startQueue.Add(mb); }
                    Call(mb, "OnEnable");
                } else if ((!go.activeInHierarchy || !mb.enabled) && mb.onEnabled) {
                    mb.onEnabled = false;
                    Call(mb, "OnDisable");
                }
                if (!go.activeInHierarchy) StopAllCoroutines(mb);
            }
            if (recursive) foreach (Transform t in go.transform) Sync(t.gameObject);
        }

        // ---- finding ----
        internal static IEnumerable<GameObject> AllObjects() => objects.Where(g => !g.destroyed && !g.isAsset);
        internal static IEnumerable<GameObject> Roots() => AllObjects().Where(g => g.transform.parent == null);
        internal static int RootIndex(GameObject go) => Roots().Where(g => g.sceneName == go.sceneName).ToList().IndexOf(go);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive) {
            foreach (GameObject go in objects.ToArray()) {
                if (go.destroyed || go.isAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>An array of the element type asked for, as Unity returns it.</summary>
        internal static Object[] Typed(IEnumerable<Object> found, Type type) {
            Object[] items = found.ToArray();
            Array typed = Array.CreateInstance(type, items.Length);
            Array.Copy(items, typed, items.Length);
            return (Object[])typed;
        }

        public static IEnumerable<Object> FindAll(Type type) {
            foreach (GameObject go in objects.ToArray()) {
                if (go.destroyed) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Component> Collect(GameObject go, Type type, bool children, bool includeInactive, bool firstOnly) {
            var found = new List<Component>();
            void Walk(GameObject g, bool self) {
                if (firstOnly && found.Count > 0) return;
                if (children && !includeInactive && !g.activeInHierarchy) return;
                found.AddRange(g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
                if (children) foreach (Transform t in g.transform.children.ToArray()) Walk(t.gameObject, false);
            }
            Walk(go, true);
            return firstOnly ? found.Take(1) : found;
        }

        // ---- destroying ----
        internal static void Destroy(Object obj, float delay) {
            if (!obj) return;
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, time + delay));
        }

        static void RunDestroys() {
            foreach (var entry in destroyQueue.ToArray()) {
                if (entry.Value > time + 1e-7) continue;
                destroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
        }

        public static void DestroyNow(Object obj) {
            if (!obj) return;
            if (obj is GameObject go) {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) Teardown(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
                foreach (Component c in go.components) c.destroyed = true;
            } else if (obj is Component c) {
                // A Transform is left in place here without any message, unlike Unity, which
                // refuses to destroy a Transform and logs an error telling the caller to destroy
                // the GameObject instead.
                if (c is Transform) return;
                Teardown(c);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            } else {
                obj.destroyed = true;
            }
        }

        static void Teardown(Component c) {
            if (c is MonoBehaviour mb) {
                if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                startQueue.Remove(mb);
            }
            if (c is Behaviour b) behaviours.Remove(b);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (src == null) {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root;
            deferring++;
            string keepScene = buildingScene;
            buildingScene = SceneForNewObjects;
            try {
                root = CloneTree(src, map);
                foreach (var pair in map.ToArray()) {
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map, IsStub(sc.GetType()));
                }
                root.name = src.name + "(Clone)";
                Transform rt = root.transform, st = src.transform;
                if (parent != null) rt.SetParent(parent, false);
                if (pos.HasValue) {
                    rt.position = pos.Value;
                    rt.rotation = rot.Value;
                } else if (parent == null || worldSpace) {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            } finally {
                buildingScene = keepScene;
                deferring--;
            }
            deferred.Remove(root);
            if (deferring == 0) {
                foreach (GameObject g in map.Keys.OfType<GameObject>().Select(g => (GameObject)map[g])) deferred.Remove(g);
                Sync(root);
            } else if (!deferred.Contains(root)) deferred.Add(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
            GameObject dst = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            dst.activeSelfFlag = src.activeSelfFlag;
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform srt) {
                var drt = (RectTransform)dst.transform;
                drt.sizeDelta = srt.sizeDelta; drt.pivot = srt.pivot; drt.anchorMin = srt.anchorMin; drt.anchorMax = srt.anchorMax;
            }
            foreach (Component c in src.components) {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(dst);
                dst.components.Add(copy);
                if (copy is Behaviour b) { behaviours.Add(b); b.enabled = ((Behaviour)c).enabled; }
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children) {
                GameObject dc = CloneTree(child.gameObject, map);
                dc.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        static bool IsStub(Type t) {
            string ns = t.Namespace ?? "";
            return ns.StartsWith("UnityEngine") || ns.StartsWith("Spine") || ns.StartsWith("TMPro") || ns.StartsWith("UnityStandardAssets");
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool allFields) {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
                bool stub = allFields || IsStub(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly && !stub) continue;
                    if (!stub && !Serialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static bool Serialized(FieldInfo f) {
            if (f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t) {
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType) return true;
            return t.GetCustomAttribute<SerializableAttribute>() != null || typeof(Events.UnityEventBase).IsAssignableFrom(t);
        }

        /// <summary>Gives serialized fields the values Unity's serializer gives them in a scene: ""
        /// for strings, empty arrays and lists, and instances of serializable classes.</summary>
        internal static void InitSerialized(object target, int depth = 0) {
            for (Type t = target.GetType(); t != null && !IsStub(t) && t != typeof(object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || !Serialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (depth < 4 && !typeof(Object).IsAssignableFrom(ft) && ft.IsClass && ft.GetConstructor(Type.EmptyTypes) != null) {
                        object inner = Activator.CreateInstance(ft);
                        InitSerialized(inner, depth + 1);
                        f.SetValue(target, inner);
                    }
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is string || v.GetType().IsValueType && v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Array a) {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            Type t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (depth < 8 && !t.IsValueType && (t.GetCustomAttribute<SerializableAttribute>() != null || v is Events.UnityEventBase) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                object copy = Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            // Unity hands back null for a coroutine that ran to its end without yielding.
            return co.done ? null : co;
        }

        static void Advance(Coroutine co) {
            co.wait = null;
            while (!co.done) {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); } catch (Exception e) { Report(co.owner, "coroutine", e); co.done = true; break; }
                if (co.done) break;
                if (!more) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (yielded is WaitForSeconds w) co.resumeAt = time + w.seconds;
                co.wait = yielded ?? Coroutine.NextFrame;
                co.waitFrame = frameCount;
                break;
            }
            if (co.done) coroutines.Remove(co);
        }

        static void RunCoroutines(bool endOfFrame) {
            foreach (Coroutine co in coroutines.ToArray()) {
                if (co.done || !coroutines.Contains(co)) continue;
                object w = co.wait;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame) ready = false;
                else if (w is WaitForSeconds) ready = time + 1e-7 >= co.resumeAt;
                else if (w is Coroutine other) ready = other.done;
                else if (w is AsyncOperation op) ready = op.isDone;
                else ready = co.waitFrame < frameCount;
                if (ready) Advance(co);
            }
        }

        /// <summary>As Unity documents, only a coroutine running on this behaviour is stopped.</summary>
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) {
            if (co == null || !ReferenceEquals(co.owner, owner)) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner) {
            foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) StopCoroutine(owner, co);
        }

        // ---- Invoke ----
        internal static void Invoke(MonoBehaviour target, string method, float delay, float repeat) {
            invokes.Add(new InvokeEntry { target = target, method = method, due = time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method) {
            invokes.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }

        static void RunInvokes() {
            foreach (InvokeEntry e in invokes.ToArray()) {
                if (!invokes.Contains(e) || e.due > time + 1e-7) continue;
                if (e.target.destroyed) { invokes.Remove(e); continue; }
                if (e.repeat >= 0) e.due += Math.Max(e.repeat, 1e-4); else invokes.Remove(e);
                Call(e.target, e.method);
            }
        }

        // ---- scenes ----
        internal static void ProgressAsync() {
            foreach (AsyncOperation op in asyncOps.ToArray()) {
                if (op.isDone) { asyncOps.Remove(op); continue; }
                op.framesLoading++;
                // Progress here follows a fixed count of frames instead of real loading work: it
                // rises 0.3 a frame and caps at 0.9, so a load reaches 0.9 and, if
                // allowSceneActivation is set, finishes on the third ProgressAsync pass (frames 1,
                // 2, 3 give 0.3, 0.6, 0.9). Unity's progress instead depends on how the load
                // actually goes.
                op.progressValue = Math.Min(0.9f, op.framesLoading * 0.3f);
                if (op.progressValue >= 0.9f && op.allowSceneActivation) {
                    asyncOps.Remove(op);
                    LoadNow(op.sceneName, op.additive);
                    op.progressValue = 1f;
                    op.done = true;
                }
            }
        }

        public static void LoadNow(string name, bool additive) {
            if (!SceneBuilders.TryGetValue(name, out Action builder)) {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (!additive) {
                foreach (GameObject go in Roots().Where(g => g.sceneName != DontDestroyScene).ToArray()) DestroyNow(go);
                loadedScenes.Clear();
                activeScene = name;
            }
            loadedScenes.Add(name);
            string keep = buildingScene;
            buildingScene = name;
            try { Build(builder); } finally { buildingScene = keep; }
            SceneManagement.SceneManager.RaiseLoaded(name, additive);
        }

    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction {
        internal static readonly object NextFrame = new object();
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal double resumeAt;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly double until;
        /// <summary>
        /// The wait is measured against Engine.unscaledTime, which only moves when the host calls
        /// Step, unlike Unity, where WaitForSecondsRealtime counts real wall-clock time. For
        /// example, waiting 1 second with the default 1/60 step ends only after about 60 Step
        /// calls, however long those calls really take.
        /// </summary>
        public WaitForSecondsRealtime(float time) { until = Engine.unscaledTime + time; }
        public override bool keepWaiting => Engine.unscaledTime + 1e-7 < until;
    }

    public class AsyncOperation : YieldInstruction {
        internal string sceneName;
        internal bool additive, done;
        internal int framesLoading;
        internal float progressValue;
        public bool isDone => done;
        public float progress => progressValue;
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Time {
        public static float time => (float)(Engine.inFixed ? Engine.fixedTime : Engine.time);
        public static float deltaTime => Engine.inFixed ? Engine.fixedDelta : (float)Engine.deltaTime;
        public static float fixedTime => (float)Engine.fixedTime;
        public static float fixedDeltaTime { get => Engine.fixedDelta; set => Engine.fixedDelta = value; }
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float unscaledDeltaTime => (float)Engine.unscaledDeltaTime;
        /// <summary>
        /// This returns the same frame-stepped unscaled clock as unscaledTime, unlike Unity, where
        /// realtimeSinceStartup is real elapsed time since startup and keeps moving within a frame
        /// and while the game is paused.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.unscaledTime;
        public static float timeScale { get => Engine.timeScale; set => Engine.timeScale = value; }
        public static int frameCount => Engine.frameCount;
    }

    public static class Debug {
        public static void Log(object message) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);
        static void Write(string prefix, object message) {
            string line = prefix + message;
            Engine.Log.Add(line);
            Console.WriteLine(line);
        }
    }
}
