/*
 * This is the final button of the letter-door puzzle. A press of Action while the button is usable
 * compares MindDoor's shared record with the full sequence. On a match it clears the record, opens
 * the big door, disables the player and locks this button. On a mismatch it opens and shakes the
 * trap door, and the trap door closes again on the next CameraMovement screen transition.
 */
using UnityEngine;

public class MegaDoorButton : Trigger
{
    [SerializeField]
    Animator megaDoorAnim;
    [SerializeField]
    Animator trapDoor;
    [SerializeField]
    Transform platform;
    [SerializeField]
    AudioClip platformDropSound;

    Vector3 defaultPlatformPos;

    bool correct = false;


    public override void Awake()
    {
        refresh = TriggerRefresh.Persistent;
        isVisual = true;
        base.Awake();
    }

    public void Start()
    {
        SetInteract();

        Stepper st = trapDoor.GetComponentInChildren<Stepper>();
        // ShakeTrapDoor is added only when stepActions is empty, so it is never added on top of an
        // existing handler.
        if (st && st.stepActions == null)
        {
            st.stepActions += ShakeTrapDoor;
        }
    }

    protected override bool CheckForActivate()
    {
        bool check = !correct && !GameMaster.Instance.isPaused && base.CheckForActivate();
        // Hidden is set from check before the input test, so the prompt shows whenever the button
        // is usable, even on frames without a press.
        interact.SetBool("Hidden", !check);
        if (!InputHandler.GetButton(Button.Action, ButtonState.Down))
            return false;
        return check;
    }

    protected override void Activate()
    {
        interact.SetTrigger("Press");

        // This is an exact string comparison: with sequence "debab", only a record equal to
        // "debab" opens the big door.
        if (MindDoor.openedDoors == MindDoor.sequence)
        {
            GetComponent<Animator>().SetTrigger("Doorbell");
            OpenMegaDoor();
        }
        else
        {
            GetComponent<Animator>().SetTrigger("Wrong");
            OpenTrapDoor();
        }
    }

    void OpenMegaDoor()
    {
        MindDoor.openedDoors = "";
        megaDoorAnim.SetTrigger("Open");
        NewPlayer.Instance.disabled = true;
        // Once true, this keeps CheckForActivate false, so the button cannot fire again.
        correct = true;
    }

    void OpenTrapDoor()
    {
        trapDoor.SetBool("Open", true);
        trapDoor.SetTrigger("Shake");

        // ResetTrapDoor unsubscribes itself, so each subscription runs once, on the next
        // transition.
        CameraMovement.onScreenTransition += ResetTrapDoor;
    }

    public void ResetTrapDoor()
    {
        trapDoor.gameObject.SetActive(true);
        trapDoor.SetBool("Open", false);

        CameraMovement.onScreenTransition -= ResetTrapDoor;
    }

    public void ShakeTrapDoor()
    {
        trapDoor.SetTrigger("Shake");
    }
}
