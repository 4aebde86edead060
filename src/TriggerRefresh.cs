/// <summary>
/// Callers compare these by order.
/// </summary>
public enum TriggerRefresh {
    OnSceneLoad,
    OnScreenChange,
    NewSave,
    OneTime,
    NoRefresh,
    Persistent
}
