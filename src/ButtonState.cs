/// <summary>
/// Down: pressed this frame and not the last. State: held.
/// </summary>
public enum ButtonState {
    Down,
    State
}
