/// <summary>
/// State kept in the save under GetIdentifier, for objects under the active scene's root.
/// </summary>
public interface ISaveable {
    string GetIdentifier();
    string SaveData();
    void LoadData(string data);
}
