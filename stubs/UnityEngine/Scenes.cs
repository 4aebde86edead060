// Stand-in for Unity's scene management, Resources, Application, layers and screen, written for this
// project. Scenes are built by the builders the host registers in Engine.SceneBuilders; resources
// are text files under Engine.ResourcesPath and prefabs the host registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName;
        /// <summary>
        /// Scenes compare by name alone here. Unity compares scene handles, so two loaded instances
        /// of one scene are equal here but not in Unity.
        /// </summary>
        public static bool operator ==(Scene a, Scene b) => a.sceneName == b.sceneName;
        public static bool operator !=(Scene a, Scene b) => a.sceneName != b.sceneName;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => sceneName?.GetHashCode() ?? 0;
    }

    public static class SceneManager {
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings => Engine.BuildScenes.Count;
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int buildIndex) => LoadScene(Engine.BuildScenes[buildIndex]);
        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            var op = LoadSceneAsync(sceneName, mode);
            op.framesLoading = 1; // Unity loads it in the next frame, after this frame's Destroy calls have run
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            var op = new AsyncOperation { sceneName = sceneName, additive = mode == LoadSceneMode.Additive };
            Engine.asyncOps.Add(op);
            return op;
        }

        internal static void RaiseLoaded(string name, bool additive) {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList()) {
                try { handler(new Scene(name), additive ? LoadSceneMode.Additive : LoadSceneMode.Single); }
                catch (Exception e) { Engine.Report(handler.Target as Object, "sceneLoaded", e); }
            }
        }
    }

    public static class SceneUtility {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < Engine.BuildScenes.Count ? "Assets/Scenes/" + Engine.BuildScenes[buildIndex] + ".unity" : "";
    }
}

namespace UnityEngine {
    public class TextAsset : Object {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text => content;
    }

    public static class Resources {
        public static Object Load(string path) => Load<Object>(path);
        public static T Load<T>(string path) where T : Object => (T)Find(path, typeof(T));
        public static T[] LoadAll<T>(string path) where T : Object {
            var found = new List<T>();
            // Only registered prefabs are searched. Unlike Unity, text files under the resources
            // folder are never returned, so LoadAll<TextAsset> finds none of them.
            foreach (var pair in Engine.Prefabs.OrderBy(p => p.Key, StringComparer.Ordinal)) {
                if (path.Length > 0 && !pair.Key.StartsWith(path.TrimEnd('/') + "/") && pair.Key != path) continue;
                if (AsType(pair.Value, typeof(T)) is T t) found.Add(t);
            }
            return found.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type) => Engine.Typed(Engine.FindAll(type), type);
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindAll(typeof(T)).Cast<T>().ToArray();

        static Object AsType(Object o, Type type) {
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        static Object Find(string path, Type type) {
            if (Engine.Prefabs.TryGetValue(path, out Object prefab)) {
                Object o = AsType(prefab, type);
                if (o != null) return o;
            }
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string full = Path.Combine(Engine.ResourcesPath, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)).OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(full) };
        }
    }

    public static class Application {
        public static string dataPath {
            get { Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; }
        }
        /// <summary>
        /// These are fixed values: isEditor is always false and isPlaying always true.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// OpenURL only records the address and Quit only sets a flag. Unlike Unity, neither opens
        /// a browser nor ends the program.
        /// </summary>
        public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); }
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public struct LayerMask {
        int mask;
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        public static int NameToLayer(string layerName) => Array.IndexOf(Engine.Layers, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Engine.Layers[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames) {
            int m = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public static class Screen {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor {
        public static bool visible { get; set; } = true;
    }
}
