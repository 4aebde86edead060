/// <summary>
/// Game actions read through InputHandler.GetButton. Global so that it wins over UnityEngine.UI.Button.
/// </summary>
public enum Button {
    Action,
    Jump,
    Attack,
    Skateboard,
    Pause,
    Back,
    MenuSelect,
    MenuUp,
    MenuDown,
    MenuTabLeft,
    MenuTabRight,
    Equip,
    DeleteSave
}
