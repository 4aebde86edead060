/// <summary>
/// A pair of callbacks, OnTrigger and OffTrigger, taking no arguments.
/// </summary>
public interface ITriggerable {
    void OnTrigger();
    void OffTrigger();
}
