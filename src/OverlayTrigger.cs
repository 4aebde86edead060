/*
 * Trigger that opens an overlay through GameMaster.StartOverlay. In normal mode it shows the
 * interact prompt while the player is in range, not in dialogue and the game is not paused. It
 * activates on an Action press made more than 0.25 s after the last overlay closed. In script
 * mode, activation comes only from TriggerOverlay, which sets a flag for the next Update or, when
 * forced, calls Activate at once. Activation also swaps the button-prompt sprites to match the
 * current control scheme.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayTrigger : Trigger
{
    bool activated;

    [SerializeField]
    bool scriptTrigger;

    [SerializeField]
    GameObject overlay;

    [Header("Button Prompts")]
    [SerializeField]
    Image jumpIcon;
    [SerializeField]
    Image attackIcon;
    [SerializeField]
    Image confirmIcon;
    [SerializeField]
    Image skateIcon;

    [Header("Overlay Fields")]
    [SerializeField]
    float delayOverlay;
    [SerializeField]
    float waitToConfirm;
    [SerializeField]
    AudioClip closeSound;

    public override void Awake()
    {
        // isVisual must be set before base.Awake. A used visual trigger disables this component
        // and leaves the object active.
        isVisual = true;
        base.Awake();
    }

    public void Start()
    {
        SetInteract();
    }

    public override void OnEnable()
    {
        // Clears any pending scripted request when the trigger is re-enabled.
        activated = false;
        base.OnEnable();
    }

    protected override bool CheckForActivate()
    {
        if (scriptTrigger)
        {
            return activated;
        }

        bool trigger = !PlayerStats.inDialogue && base.CheckForActivate() && !GameMaster.Instance.isPaused;
        // The prompt is updated before the press check, so it follows range every frame.
        interact.SetBool("Hidden", !trigger);

        if (!InputHandler.GetButton(Button.Action, ButtonState.Down))
        {
            return false;
        }

        // A press within 0.25 s of the last close does not reopen an overlay.
        return trigger && Mathf.Abs(Time.time - GameMaster.Instance.overlayLastClose) > 0.25f;
    }

    protected override void Activate()
    {
        interact.SetTrigger("Press");

        GameMaster.StartOverlay(overlay, delayOverlay, waitToConfirm,
                                confirmIcon ? confirmIcon.gameObject : null, closeSound);
        SetIcons();

        if (scriptTrigger)
        {
            // Clearing the flag means each TriggerOverlay call yields at most one activation.
            activated = false;
        }
    }

    public void TriggerOverlay(bool force = false)
    {
        if (force)
        {
            // A forced call skips CheckForActivate and Trigger.Update, so the use is neither
            // recorded nor disables the trigger.
            Activate();
        }
        else
        {
            activated = true;
        }
    }

    void SetIcons()
    {
        if (jumpIcon)
        {
            // (int)InputHandler.control indexes every icon array, so each array needs an entry for
            // each control value.
            jumpIcon.sprite = GameMaster.Instance.jumpIcons[(int)InputHandler.control];
        }

        if (attackIcon)
        {
            attackIcon.sprite = GameMaster.Instance.attackIcons[(int)InputHandler.control];
        }

        if (skateIcon)
        {
            if (InputHandler.IsKeyboard)
            {
                // Keyboard prompts use a wide 272x132 box; other schemes use a square 150x150 box.
                skateIcon.rectTransform.sizeDelta = new Vector2(272, 132);
            }
            else
            {
                skateIcon.rectTransform.sizeDelta = new Vector2(150, 150);
            }

            skateIcon.sprite = GameMaster.Instance.skateboardIcons[(int)InputHandler.control];
        }

        if (confirmIcon)
        {
            confirmIcon.sprite = GameMaster.Instance.confirmIcons[(int)InputHandler.control];
        }
    }
}
