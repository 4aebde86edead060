/*
 * Drives a vertical menu built from ButtonHandler children. Update turns select presses and held
 * vertical input into index changes, and the index setter keeps each button's selected state in
 * step with the index. SetButtons shows or hides the buttons through a coroutine that staggers
 * them by delayTime, and that coroutine only sets menuEnabled once it has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuHandler : MonoBehaviour
{
    public List<ButtonHandler> buttons = new List<ButtonHandler>();
    public bool menuEnabled { get; private set; }

    private float lastMoveTime;
    [SerializeField] private float repeatTime = 0.25f;

    [Tooltip("True: All buttons will disable simultaneously. \n False: All buttons stagger based on <delayTime>")]
    [SerializeField] private bool hideButtonsSimultaneous;
    [SerializeField] private bool loopMenu;

    private Coroutine routine;

    private int p_index;
    /// <summary>
    /// A new value deselects the old button and selects the new one, skipping either if it is out
    /// of range. The value is stored even when out of range, and setting the same value touches no
    /// button.
    /// </summary>
    public int index
    {
        get { return p_index; }
        set
        {
            if (value != p_index)
            {
                if (p_index < buttons.Count && p_index > -1)
                    buttons[p_index].Deselect();
                if (value < buttons.Count && value > -1)
                    buttons[value].Select();
            }
            p_index = value;
        }
    }

    private void OnEnable()
    {        
        buttons = new List<ButtonHandler>(transform.GetComponentsInChildren<ButtonHandler>());
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].animator.SetBool("selected", i == index);
            if (buttons[i].delayTime == 0)
                buttons[i].animator.speed = 1f;
        }
        SetButtons(true);
    }

    private void Update()
    {
        if (!menuEnabled)
            return;

        if (InputHandler.GetButton(Button.MenuSelect, ButtonState.Down))
            Select();

        float input = InputHandler.GetAxis(Axis.MenuVertical, AxisState.State, true) + InputHandler.GetAxis(Axis.Vertical, AxisState.State, true);
        // clear last move time if no input is made
        if (input == 0)
        {
            // Resetting this lets the next press move at once; held input then repeats every
            // repeatTime of unscaled time, which keeps working while timeScale is 0.
            lastMoveTime = 0;
            return;
        }

        // prevent movement before timer
        if (Time.unscaledTime - lastMoveTime < repeatTime)
            return;

        if (input > 0)
            MoveUp();
        else if (input < 0)
            MoveDown();

        lastMoveTime = Time.unscaledTime;
    }

    public void UpdateNewButtons(bool onlyVisible = true)
    {
        List<ButtonHandler> allButtons = new List<ButtonHandler>(transform.GetComponentsInChildren<ButtonHandler>());
        // clear buttons
        buttons.Clear();
        // recycle all buttons
        for (int i = 0; i < allButtons.Count; i++)
        {
            if(allButtons[i].IsVisible() || !onlyVisible)
            {
                buttons.Add(allButtons[i]);
            }
        }
        // Menu order comes from ButtonHandler's own comparison. The index is clamped through the
        // setter so the selection follows: index 5 with 3 buttons becomes 2.
        buttons.Sort();
        if (buttons.Count > 0)
            index = Mathf.Clamp(index, 0, buttons.Count - 1);
    }

    public void SetButtons(bool on)
    {
        // A show or hide already running is stopped and this call takes over from it; a hiding
        // menu takes no input from the moment its hide begins.
        if (routine != null)
            StopCoroutine(routine);
        if (!on)
            menuEnabled = false;

        routine = StartCoroutine(SetButtonsCo(on));
    }

    private IEnumerator SetButtonsCo(bool on)
    {
        float time = 0;
        float lastSet = 0f;
        // grab new buttons
        UpdateNewButtons(false);
        // prepare all buttons
        for (int i = 0; i < buttons.Count; i++)
        {
            // Showing makes every button visible at once but freezes its animator, while a
            // staggered hide leaves visibility to the loop below.
            if ((on || (!on && hideButtonsSimultaneous)))
                buttons[i].SetVisible(on);

            // get the last button delayTime
            if (buttons[i].delayTime > lastSet)
                lastSet = buttons[i].delayTime;

            // disable animation
            if (on)
                buttons[i].animator.speed = 0f;
        }
        if(!on && hideButtonsSimultaneous)
        {
            routine = null;
            menuEnabled = on;
            yield break;
        }
        // Each frame, any button whose delayTime has passed resumes animating, and the current one
        // is reselected, or that button is hidden when hiding. For example, delays of 0, 0.1 and
        // 0.2 start the buttons at those times and end the loop near 0.45 s.
        while(time < lastSet + 0.25f)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (time >= buttons[i].delayTime)
                {
                    if (on)
                    {
                        buttons[i].animator.speed = 1f;
                        if (index == i)
                        {
                            buttons[i].Select();
                        }
                    }
                    else
                        buttons[i].SetVisible(false);
                }
            }
            time += Time.unscaledDeltaTime;
            yield return null;
        }
        // Makes sure every animator runs, then clears routine and accepts input only after a show
        // has fully finished.
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].animator.speed = 1f;
        }
        routine = null;
        menuEnabled = on;
        yield break;
    }

    /// <summary>
    /// Changes input directly, but a show or hide that is still running will overwrite this value
    /// when it ends.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        menuEnabled = enabled;
    }

    private void MoveUp()
    {
        // When looping, the index wraps: with 4 buttons, moving up from 0 gives 3 and moving down
        // from 3 gives 0. Otherwise it stops at the ends.
        if (loopMenu)
            index = (index - 1 + buttons.Count) % buttons.Count;
        else
            index = Mathf.Max(0, index - 1);
    }

    private void MoveDown()
    {
        if (loopMenu)
            index = (index + 1) % buttons.Count;
        else
            index = Mathf.Min(buttons.Count - 1, index + 1);
    }

    private void Select()
    {
        // Checks the range and that the button still exists before triggering it.
        if (buttons.Count > index && index >= 0 && buttons[index])
            buttons[index].TriggerButton();
    }

}
