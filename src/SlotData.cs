using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One save slot on the save slot menu: the date, hours played and scene of that slot, or the
/// empty display when nothing is saved there.
/// </summary>
public class SlotData : MonoBehaviour {
    [SerializeField]
    int slot;

    [SerializeField]
    GameObject savedDisplay;
    [SerializeField]
    GameObject emptyDisplay;

    [SerializeField]
    Text dateText;
    [SerializeField]
    Text hoursText;
    [SerializeField]
    Text sceneText;
    [SerializeField]
    Image sceneIcon;

    void Start() {
        LoadSlotData();
    }

    public void LoadSlotData() {
        PlayerStats.LoadAllSaves();
        // Date, hours played and the scene's index in FadeLoader.scenes; an empty slot has no date.
        string[] data = PlayerStats.LoadSlotData(slot);
        bool empty = data[0].Length < 1;

        if (savedDisplay) {
            savedDisplay.SetActive(!empty);
        }
        if (emptyDisplay) {
            emptyDisplay.SetActive(empty);
        }
        if (empty) {
            return;
        }

        if (dateText) {
            dateText.text = data[0];
        }
        if (hoursText) {
            hoursText.text = data[1];
        }

        int scene;
        if (!int.TryParse(data[2], out scene) || scene < 0 || !GameMaster.Instance) {
            return;
        }
        if (sceneText && scene < GameMaster.Instance.sceneNames.Count) {
            sceneText.text = GameMaster.Instance.sceneNames[scene];
        }
        if (sceneIcon && scene < GameMaster.Instance.sceneIcons.Count) {
            sceneIcon.sprite = GameMaster.Instance.sceneIcons[scene];
        }
    }
}
