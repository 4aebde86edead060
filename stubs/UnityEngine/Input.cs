// Stand-in for Unity's Input, written for this project: the host sets which keys are held and the
// values of named axes for the coming frame; GetKeyDown and GetKeyUp are edges against the last frame.
// Mouse and touches are always empty.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3,
        JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
    }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> current = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axesHeld = new Dictionary<string, float>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        static string[] joysticks = new string[0];
        static string typed = "";

        /// <summary>Host side: holds or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        /// <summary>Host side: sets a named axis (a pad's stick or button) from the next frame on.</summary>
        public static void SetAxis(string name, float value) { if (value == 0) axesHeld.Remove(name); else axesHeld[name] = value; }
        /// <summary>Host side: the names of the plugged-in pads; none means keyboard only.</summary>
        public static void SetJoysticks(params string[] names) { joysticks = names; }
        public static void ReleaseAll() { held.Clear(); axesHeld.Clear(); }

        internal static void ResetState() {
            held.Clear(); current.Clear(); previous.Clear(); axesHeld.Clear(); axes.Clear();
            joysticks = new string[0]; typed = "";
        }

        internal static void NextFrame() {
            previous = current;
            current = new HashSet<KeyCode>(held);
            axes = new Dictionary<string, float>(axesHeld);
            typed = new string(current.Where(k => !previous.Contains(k)).Select(Char).Where(c => c != '\0').ToArray());
        }

        static char Char(KeyCode k) {
            if (k >= KeyCode.A && k <= KeyCode.Z) return (char)('a' + (k - KeyCode.A));
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (char)('0' + (k - KeyCode.Alpha0));
            if (k == KeyCode.Space) return ' ';
            if (k == KeyCode.Return) return '\n';
            if (k == KeyCode.Backspace) return '\b';
            return '\0';
        }

        public static bool GetKey(KeyCode key) => current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key) && !previous.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static string[] GetJoystickNames() => joysticks.ToArray();
        public static bool anyKey => current.Count > 0 || axes.Count > 0;
        public static string inputString => typed;
        public static bool GetMouseButtonDown(int button) => false;
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
    }
}
