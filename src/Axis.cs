/// <summary>
/// Horizontal/Vertical: movement (left stick, arrows or WASD). MenuHorizontal/MenuVertical: d-pad.
/// MenuHorizontal2: right stick.
/// </summary>
public enum Axis {
    Horizontal,
    Vertical,
    MenuHorizontal,
    MenuHorizontal2,
    MenuVertical
}
