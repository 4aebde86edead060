/*
 * Gives an item when the player presses Action while touching it, as long as neither dialogue nor
 * pause is active. It then forces any sibling AnimationTrigger and OverlayTrigger to play at once.
 */
using UnityEngine;

public class ItemTrigger : Trigger
{
    [SerializeField] string itemToAdd;
    AnimationTrigger at;
    OverlayTrigger ot;

    public override void Awake()
    {
        at = GetComponent<AnimationTrigger>();
        ot = GetComponent<OverlayTrigger>();
        isVisual = true;
        base.Awake();
    }

    public void Start() {
        SetInteract();
    }

    protected override bool CheckForActivate()
    {
        // The prompt follows touching every frame, even on frames with no button press.
        var isTouching = !PlayerStats.inDialogue && !GameMaster.Instance.isPaused && base.CheckForActivate();
        interact.SetBool("Hidden", !isTouching);
        if (!InputHandler.GetButton(Button.Action, ButtonState.Down))
            return false;
        return isTouching;
    }

    protected override void Activate()
    {
        interact.SetBool("Hidden", true);
        PlayerStats.Instance.AddItem(itemToAdd);
        if (at)
            at.TriggerAnimation(true);
        if (ot)
            ot.TriggerOverlay(true);
    }
}
