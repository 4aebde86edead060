/// <summary>
/// State: the value, 0 inside the deadzone. Positive/Negative: 1 on the frame the axis passes the
/// deadzone that way, else 0.
/// </summary>
public enum AxisState {
    State,
    Positive,
    Negative
}
