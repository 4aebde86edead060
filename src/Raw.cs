/// <summary>
/// Gamepad inputs read by their Input Manager axis name: face buttons and d-pad.
/// </summary>
public enum Raw {
    A,
    B,
    X,
    Y,
    Dx,
    Dy
}
