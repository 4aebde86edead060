using UnityEngine;

/// <summary>
/// Keyboard and gamepad input for every script. The state is read once per frame by whichever
/// caller asks first, so results don't depend on script order. Pad inputs are Input Manager axes
/// read by name ("A", "B", "X", "Y", "Start", "LB", "RB", "Horizontal", "Vertical", "Horizontal2",
/// "Dx", "Dy"); the pad is only read while a joystick is plugged in.
/// </summary>
public class InputHandler : MonoBehaviour {

    // Order matters: it indexes GameMaster's icon lists.
    public enum ControlType { Xbox, PS4, PC, Switch }

    public delegate void InputChangeDelegate();
    public InputChangeDelegate onInputChange;

    const string INTERACT = "Prefabs/Interact Icon";
    const string TITLE = "Title Screen";
    // Seconds between the steps of a held axis when a caller asks for repeats.
    const float REPEAT = 0.25f;

    private static InputHandler _instance;
    public static InputHandler Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<InputHandler>();
            }
            return _instance;
        }
    }

    private static ControlType p_control;
    /// <summary>
    /// The device last used: PC for the keyboard, otherwise the pad's type.
    /// </summary>
    public static ControlType control {
        get {
            Refresh();
            return p_control;
        }
    }
    public static bool IsKeyboard {
        get { return control == ControlType.PC; }
    }
    public static float deadzone = 0.2f;

    private static GameObject p_interactPrefab;
    public static GameObject interactPrefab {
        get {
            if (p_interactPrefab == null) {
                p_interactPrefab = Resources.Load<GameObject>(INTERACT);
            }
            return p_interactPrefab;
        }
    }

    // Keys and pad axis of each Button, in Button order. Escape is both Pause and Back, which is why
    // PauseMenuFunctions only unpauses on Back with a pad.
    static readonly KeyCode[][] buttonKeys = {
        new KeyCode[] { KeyCode.Space },                            // Action
        new KeyCode[] { KeyCode.Z },                                // Jump
        new KeyCode[] { KeyCode.X },                                // Attack
        new KeyCode[] { KeyCode.LeftShift },                        // Skateboard
        new KeyCode[] { KeyCode.Escape },                           // Pause
        new KeyCode[] { KeyCode.Escape, KeyCode.Backspace },        // Back
        new KeyCode[] { KeyCode.Return, KeyCode.Space, KeyCode.Z }, // MenuSelect
        new KeyCode[] { KeyCode.UpArrow, KeyCode.W },               // MenuUp
        new KeyCode[] { KeyCode.DownArrow, KeyCode.S },             // MenuDown
        new KeyCode[] { KeyCode.Q },                                // MenuTabLeft
        new KeyCode[] { KeyCode.E },                                // MenuTabRight
        new KeyCode[] { KeyCode.Return, KeyCode.Space, KeyCode.Z }, // Equip
        new KeyCode[] { KeyCode.Delete }                            // DeleteSave
    };
    static readonly string[] buttonPad = {
        "Y", "A", "X", "B", "Start", "B", "A", null, null, "LB", "RB", "A", "Y"
    };

    // Keys and pad axis of each Axis, in Axis order. The pad's "Vertical" is positive downward (as
    // OldInputHandler reads it), so it is flipped: every Axis is positive right and up.
    static readonly KeyCode[][] axisNegative = {
        new KeyCode[] { KeyCode.LeftArrow, KeyCode.A },
        new KeyCode[] { KeyCode.DownArrow, KeyCode.S },
        new KeyCode[0],
        new KeyCode[0],
        new KeyCode[0]
    };
    static readonly KeyCode[][] axisPositive = {
        new KeyCode[] { KeyCode.RightArrow, KeyCode.D },
        new KeyCode[] { KeyCode.UpArrow, KeyCode.W },
        new KeyCode[0],
        new KeyCode[0],
        new KeyCode[0]
    };
    static readonly string[] axisPad = { "Horizontal", "Vertical", "Dx", "Horizontal2", "Dy" };
    static readonly float[] axisSign = { 1f, -1f, 1f, 1f, 1f };

    static readonly string[] rawPad = System.Enum.GetNames(typeof(Raw));

    static int frame = -1;
    static int blockedFrame = -1;
    static float frameTime, lastFrameTime;
    static bool controlSet;

    static bool[] buttonHeld = new bool[buttonPad.Length];
    static bool[] buttonDown = new bool[buttonPad.Length];
    static bool[] padHeld = new bool[buttonPad.Length];

    static float[] axes = new float[axisPad.Length];
    static float[] lastAxes = new float[axisPad.Length];
    static float[] axisPressTime = new float[axisPad.Length];
    static float[] padAxes = new float[axisPad.Length];

    static float[] raws = new float[rawPad.Length];
    static float[] lastRaws = new float[rawPad.Length];
    static float[] rawPressTime = new float[rawPad.Length];

    void Awake() {
        // Only the first handler survives scene loads; copies brought by later scenes destroy themselves.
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

    void Update() {
        if (GetButton(Button.Pause, ButtonState.Down) && CanPause()) {
            GameMaster.TogglePause();
        }
    }

    /// <summary>
    /// TogglePause needs a GameMaster and a FadeLoader, and the title screen has no pause menu. On the
    /// keyboard Escape also closes the piano, so the piano's frames don't pause.
    /// </summary>
    static bool CanPause() {
        return GameMaster.Instance && FadeLoader.fl && FadeLoader.fl.activeScene != TITLE && !PianoHandler.pianoActive && !PianoHandler.wasActive;
    }

    public static bool GetButton(Button button, ButtonState state) {
        Refresh();
        if (blockedFrame == Time.frameCount) {
            return false;
        }
        return state == ButtonState.Down ? buttonDown[(int)button] : buttonHeld[(int)button];
    }

    public static bool GetButtonRaw(Raw raw, ButtonState state) {
        Refresh();
        bool pressed = raws[(int)raw] > 0f;
        if (state == ButtonState.Down) {
            return pressed && lastRaws[(int)raw] <= 0f;
        }
        return pressed;
    }

    /// <summary>
    /// With repeat, Positive/Negative also give 1 every REPEAT seconds of unscaled time while the axis
    /// stays held, for menus that step through values (they run while paused).
    /// </summary>
    public static float GetAxis(Axis axis, AxisState state = AxisState.State, bool repeat = false) {
        Refresh();
        int i = (int)axis;
        return Read(axes[i], lastAxes[i], axisPressTime[i], state, repeat);
    }

    public static float GetAxisRaw(Raw raw, AxisState state = AxisState.State, bool repeat = false) {
        Refresh();
        int i = (int)raw;
        return Read(raws[i], lastRaws[i], rawPressTime[i], state, repeat);
    }

    /// <summary>
    /// GetButton returns false for the rest of this frame, so the press that closed an overlay or a
    /// dialogue does not act again.
    /// </summary>
    public static void BlockFrame() {
        blockedFrame = Time.frameCount;
    }

    static float Read(float value, float last, float pressTime, AxisState state, bool repeat) {
        int dir = Direction(value);
        if (state == AxisState.State) {
            return dir == 0 ? 0f : value;
        }
        int wanted = state == AxisState.Positive ? 1 : -1;
        if (dir != wanted) {
            return 0f;
        }
        if (Direction(last) != wanted) {
            return 1f;
        }
        if (repeat && Mathf.Floor((frameTime - pressTime) / REPEAT) > Mathf.Floor((lastFrameTime - pressTime) / REPEAT)) {
            return 1f;
        }
        return 0f;
    }

    static int Direction(float value) {
        if (value > deadzone) {
            return 1;
        }
        return value < -deadzone ? -1 : 0;
    }

    /// <summary>
    /// Reads every input once per frame and follows the device last used.
    /// </summary>
    static void Refresh() {
        if (frame == Time.frameCount) {
            return;
        }
        frame = Time.frameCount;
        lastFrameTime = frameTime;
        frameTime = Time.unscaledTime;

        bool padConnected = PadConnected();
        bool keyUsed = false;
        bool padUsed = false;

        for (int i = 0; i < buttonPad.Length; i++) {
            bool pad = padConnected && buttonPad[i] != null && Input.GetAxis(buttonPad[i]) > 0f;
            bool keyDown = AnyKeyDown(buttonKeys[i]);
            buttonDown[i] = keyDown || (pad && !padHeld[i]);
            buttonHeld[i] = pad || AnyKey(buttonKeys[i]);
            keyUsed |= keyDown;
            padUsed |= pad && !padHeld[i];
            padHeld[i] = pad;
        }

        for (int i = 0; i < axisPad.Length; i++) {
            float key = (AnyKey(axisPositive[i]) ? 1f : 0f) - (AnyKey(axisNegative[i]) ? 1f : 0f);
            float pad = padConnected ? Input.GetAxis(axisPad[i]) * axisSign[i] : 0f;
            keyUsed |= AnyKeyDown(axisPositive[i]) || AnyKeyDown(axisNegative[i]);
            padUsed |= Direction(pad) != 0 && Direction(pad) != Direction(padAxes[i]);
            padAxes[i] = pad;
            Store(axes, lastAxes, axisPressTime, i, key != 0f ? key : pad);
        }

        for (int i = 0; i < rawPad.Length; i++) {
            Store(raws, lastRaws, rawPressTime, i, padConnected ? Input.GetAxis(rawPad[i]) : 0f);
        }

        ControlType newControl = p_control;
        if (!controlSet) {
            controlSet = true;
            newControl = padConnected ? PadType() : ControlType.PC;
            p_control = newControl;
        }
        if (keyUsed) {
            newControl = ControlType.PC;
        } else if (padUsed) {
            newControl = PadType();
        } else if (!padConnected) {
            newControl = ControlType.PC;
        }

        if (newControl != p_control) {
            p_control = newControl;
            if (Instance && Instance.onInputChange != null) {
                Instance.onInputChange();
            }
        }
    }

    static void Store(float[] values, float[] last, float[] pressTime, int i, float value) {
        last[i] = values[i];
        values[i] = value;
        if (Direction(value) != Direction(last[i])) {
            pressTime[i] = frameTime;
        }
    }

    static bool AnyKey(KeyCode[] keys) {
        for (int i = 0; i < keys.Length; i++) {
            if (Input.GetKey(keys[i])) {
                return true;
            }
        }
        return false;
    }

    static bool AnyKeyDown(KeyCode[] keys) {
        for (int i = 0; i < keys.Length; i++) {
            if (Input.GetKeyDown(keys[i])) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unity keeps a blank name for a pad that was unplugged.
    /// </summary>
    static bool PadConnected() {
        string[] names = Input.GetJoystickNames();
        for (int i = 0; i < names.Length; i++) {
            if (!string.IsNullOrWhiteSpace(names[i])) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The first plugged-in pad decides: PS4 or Switch when its name says so, otherwise Xbox.
    /// </summary>
    static ControlType PadType() {
        string[] names = Input.GetJoystickNames();
        for (int i = 0; i < names.Length; i++) {
            if (string.IsNullOrWhiteSpace(names[i])) {
                continue;
            }
            string name = names[i].ToLower();
            if (name.Contains("wireless controller") || name.Contains("ps4") || name.Contains("dualshock") || name.Contains("sony")) {
                return ControlType.PS4;
            }
            if (name.Contains("pro controller") || name.Contains("switch") || name.Contains("nintendo")) {
                return ControlType.Switch;
            }
            return ControlType.Xbox;
        }
        return ControlType.Xbox;
    }
}
