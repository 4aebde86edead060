/*
 * Keeps the menu's back and delete-save icons matching the current control type, both at start and
 * whenever input changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuIcons : MonoBehaviour {
    [SerializeField] List<Image> backIcons = new List<Image>();
    [SerializeField] List<Image> deleteSaveIcons = new List<Image>();

	// Use this for initialization
	void Start () {
        InputHandler.Instance.onInputChange += ChangeIcons;
        ChangeIcons();
	}

    private void OnDestroy()
    {
        // InputHandler may already be gone during teardown, so the handler is removed only if it
        // still exists.
        if(InputHandler.Instance)
            InputHandler.Instance.onInputChange -= ChangeIcons;
    }

    void ChangeIcons()
    {
        for (int i = 0; i < backIcons.Count; i++)
        {
            // Both sprite arrays are indexed by the control type's enum value.
            backIcons[i].sprite = GameMaster.Instance.menuBackIcons[(int)InputHandler.control];
        }
        for (int i = 0; i < deleteSaveIcons.Count; i++)
        {
            deleteSaveIcons[i].sprite = GameMaster.Instance.deleteSaveIcons[(int)InputHandler.control];
        }
    }
}
