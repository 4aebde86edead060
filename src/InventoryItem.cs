/// <summary>
/// Three parameterless callbacks: on instantiation, on being added, and on game load.
/// </summary>
public interface InventoryItem {
    void OnInstantiate();
    void OnItemAdd();
    void OnLoadGame();
}
