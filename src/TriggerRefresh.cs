/// <summary>
/// Callers compare these by order; ClockAnimationTrigger writes OneTime as 3.
/// </summary>
public enum TriggerRefresh {
    OnSceneLoad,
    OnScreenChange,
    NewSave,
    OneTime,
    NoRefresh,
    Persistent
}
