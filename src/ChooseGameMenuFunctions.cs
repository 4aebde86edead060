/*
 * Save-slot menu. While the handler's menu is enabled, Back returns to the main menu through
 * SwitchMenu. Holding DeleteSave for deleteTime seconds drains the icon's fill, then deletes the
 * save at the selected slot and reloads that slot's display. Releasing the button early resets the
 * timer and the icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ChooseGameMenuFunctions : BaseMenuFunctions
{
    [SerializeField]
    MainMenuFunctions mainMenu;

    [Header("Delete Save")]
    [SerializeField]
    Text deleteSaveText;
    [SerializeField]
    Image deleteSaveIcon;
    [SerializeField]
    Image deleteSaveBG;
    [SerializeField]
    AudioClip deleteSound;
    bool deleted;

    [SerializeField]
    List<SlotData> slotData = new List<SlotData>();
    [SerializeField]
    float deleteTime = 5f;
    float deleteStart = -1;

    protected override void Start()
    {
        // The delete label is entry 3 of the "menuNames" table.
        deleteSaveText.text = SpaceOut(Localization.loadedMenus[LOCALSTRING][3]);
        base.Start();
    }

    void Update()
    {
        if (!mh.menuEnabled)
        {
            return;
        }

        if (InputHandler.GetButton(Button.Back, ButtonState.Down))
        {
            SwitchMenu(mainMenu);
        }

        if (InputHandler.GetButton(Button.DeleteSave, ButtonState.State))
        {
            if (!deleted)
            {
                // A deleteStart of -1 means no hold is in progress, so the first held frame stamps
                // the start time.
                if (deleteStart < 0)
                {
                    deleteStart = Time.time;
                }

                // Example: with deleteTime 5, holding for 2 s gives t = 0.4 and a fill of 0.6.
                float t = (Time.time - deleteStart) / deleteTime;
                deleteSaveIcon.fillAmount = 1 - t;

                if (t >= 1)
                {
                    // The deleted latch stays set until release, so one hold deletes exactly one
                    // slot.
                    deleted = true;
                    deleteSaveIcon.fillAmount = 1;

                    if (deleteSound)
                    {
                        AudioPool.PlayOneShot(deleteSound);
                    }
                    // mh.index serves as both the save slot and the index into slotData, so the
                    // two lists must line up.
                    PlayerStats.DeleteSave(mh.index);
                    slotData[mh.index].LoadSlotData();
                }
            }
        }
        else if (deleteStart > 0)
        {
            deleted = false;
            deleteStart = -1;
            deleteSaveIcon.fillAmount = 1;
        }
    }

    /// <summary>
    /// Same spacing rule as ButtonHandler.SpaceOut.
    /// </summary>
    string SpaceOut(string input)
    {
        string newString = string.Empty;

        for (int i = 0; i < input.Length; i++)
        {
            newString += input.Substring(i, 1);
            if (i < input.Length - 1 && input.Substring(i, 1) != " ")
            {
                newString += " ";
            }
        }

        return newString;
    }
}
