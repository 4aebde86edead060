/*
 * Base behaviour for a menu panel that sits beside a MenuHandler. Start fills the title from the
 * localized "menuNames" table. EnableMenu and DisableMenu apply lists of animator values and
 * switch the handler's buttons on or off. SwitchMenu runs a coroutine that waits 0.15 s of real
 * time, disables this menu, waits disableDuration, then enables the target menu. Subclasses store
 * a callback in onFadeOut, and TriggerFunction runs it once and clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MenuHandler))]
public class BaseMenuFunctions : MonoBehaviour
{
    public const string LOCALSTRING = "menuNames";

    protected delegate void StartDelegate();

    protected MenuHandler p_mh;
    protected StartDelegate onFadeOut;

    [Header("Title Header")]
    [SerializeField]
    Text titleHeader;
    [SerializeField]
    int titleID;

    [Header("")]
    [SerializeField]
    protected Animator animator;

    [System.Serializable]
    struct AnimSet
    {
        public List<AnimValue> anims;
    }
    [SerializeField]
    List<AnimSet> animSets;

    [SerializeField]
    public List<AnimValue> onEnableVars;
    [SerializeField]
    public List<AnimValue> onDisableVars;
    [SerializeField]
    float disableDuration;

    public MenuHandler mh
    {
        get
        {
            // The MenuHandler is looked up lazily and cached on first access.
            if (null == p_mh) p_mh = GetComponent<MenuHandler>();
            return p_mh;
        }
    }

    protected virtual void Start()
    {
        if (titleHeader)
        {
            // titleID must be a valid index into the "menuNames" table, and the table must be
            // loaded before Start runs.
            titleHeader.text = Localization.loadedMenus[LOCALSTRING][titleID];
        }
    }

    public virtual void TriggerFunction()
    {
        if (onFadeOut != null)
        {
            onFadeOut();
        }
        // Clearing the callback makes each stored action one-shot, so a second call does nothing
        // until a new one is assigned.
        onFadeOut = null;
    }

    public void SetMenuAnim(int set)
    {
        if (!animator)
        {
            return;
        }

        // set must index an existing entry in animSets. Without an animator, the method returns
        // before touching the list.
        for (int i = 0; i < animSets[set].anims.Count; i++)
        {
            animSets[set].anims[i].SetValue(animator);
        }
    }

    public virtual void EnableMenu()
    {
        // The object is activated before the animator values are applied. DisableMenu never
        // deactivates it again; it only changes the animator values and the buttons.
        gameObject.SetActive(true);

        if (animator)
        {
            for (int i = 0; i < onEnableVars.Count; i++)
            {
                onEnableVars[i].SetValue(animator);
            }
        }
        mh.SetButtons(true);
    }

    [ContextMenu("Disable")]
    public virtual void DisableMenu()
    {
        if (animator)
        {
            for (int i = 0; i < onDisableVars.Count; i++)
            {
                onDisableVars[i].SetValue(animator);
            }
        }
        mh.SetButtons(false);
        // Resets the handler's index, so the next open starts from index 0.
        mh.index = 0;
    }

    public virtual void SwitchMenu(BaseMenuFunctions newMenu)
    {
        StartCoroutine(SwitchMenuCo(newMenu));
    }

    IEnumerator SwitchMenuCo(BaseMenuFunctions newMenu)
    {
        // Real-time waits keep the switch running even when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(.15f);
        DisableMenu();
        yield return new WaitForSecondsRealtime(disableDuration);
        newMenu.EnableMenu();
    }
}
