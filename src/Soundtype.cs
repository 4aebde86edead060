/// <summary>
/// Order matches Stepper's volumes array.
/// </summary>
public enum Soundtype {
    step,
    jump,
    land
}
