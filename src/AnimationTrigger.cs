/*
 * Drives an Animator when the player reaches it. It fires automatically on touch, when Action is
 * pressed while touching, or when another script calls TriggerAnimation. Activation writes the
 * triggerValues list to the animator, or sets the Active bool when the list is empty.
 * hasBeenTriggered then blocks repeats unless the trigger is player-activated and Persistent. On
 * enable, a trigger already saved in player stats jumps straight to the end of endingAnimation, so
 * the scene loads in its finished state.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class AnimationTrigger : Trigger
{
    [SerializeField] public Animator anim;
    [SerializeField] private AudioClip interactSound;
    public bool allowPlayerActivation;
    public bool automatic;
    [SerializeField] public Vector2 requiredPlayerPosition;
    Vector3 playerDifference;

    public bool isTriggered
    {
        get
        {
            return p_isTriggered;
        }
        protected set
        {
            p_isTriggered = value;
        }
    }
    private bool p_isTriggered;
    public bool hasBeenTriggered
    {
        get
        {
            return p_hasBeenTriggered;
        }
        protected set
        {
            p_hasBeenTriggered = value;
        }
    }
    private bool p_hasBeenTriggered;
    public List<AnimValue> triggerValues = new List<AnimValue>();
    public string endingAnimation = "Animation";

    public override void Awake()
    {
        customDisable = true;
        if (!anim)
        {
            anim = GetComponent<Animator>();
        }
        isVisual = true;
        base.Awake();
    }

    public void Start()
    {
        if (allowPlayerActivation)
        {
            SetInteract();
        }
        // Start runs the enable logic again, this time after SetInteract has created the prompt.
        OnEnable();
    }

    public override void OnEnable()
    {
        // This offset is captured only on enable. The side check later uses it, not the player's
        // current position.
        playerDifference = NewPlayer.Instance.transform.position - gameObject.transform.position;
        hasBeenTriggered = false;
        if (refresh < TriggerRefresh.OneTime && PlayerStats.FindTrigger(this))
        {
            var af = anim.GetComponent<AnimatorFunctions>();
            if (triggerValues.Count < 1)
                anim.SetBool("Active", true);
            else
            {
                for (int i = 0; i < triggerValues.Count; i++)
                {
                    triggerValues[i].SetValue(anim);
                }
            }
            // A normalizedTime of 1 shows the state at its last frame without playing it through.
            // Any sounds from AnimatorFunctions are then stopped.
            anim.Play(endingAnimation, -1, 1);
            if (af)
                af.StopAllSounds();
            hasBeenTriggered = true;
        }
    }

    protected override bool CheckForActivate()
    {
        // Each axis sign is offset / |offset|, so -3 gives -1 and 2 gives 1. With
        // requiredPlayerPosition (1, 0) only x is checked, and a player who was on the left at
        // enable time (sign -1) is refused. With both components non-zero, both signs must match.
        // An offset of exactly 0 gives NaN, which never equals the required value.
        if ((playerDifference.x / Mathf.Abs(playerDifference.x) != requiredPlayerPosition.x && requiredPlayerPosition.x != 0 && requiredPlayerPosition.y == 0)
            || ((playerDifference.y / Mathf.Abs(playerDifference.y)) != requiredPlayerPosition.y && requiredPlayerPosition.y != 0 && requiredPlayerPosition.x == 0)
            || (((playerDifference.y / Mathf.Abs(playerDifference.y)) != requiredPlayerPosition.y ||
                (playerDifference.x / Mathf.Abs(playerDifference.x)) != requiredPlayerPosition.x) && (requiredPlayerPosition.y != 0 && requiredPlayerPosition.x != 0)))
            return false;
        if (hasBeenTriggered)
            return false;
        var isTouching = base.CheckForActivate();
        // A queued request from TriggerAnimation(false) wins over touching and input, and it is
        // used up here.
        if (isTriggered)
        {
            isTriggered = false;
            if (allowPlayerActivation)
                interact.SetBool("Hidden", true);
            return true;
        }
        if (allowPlayerActivation)
            interact.SetBool("Hidden", !isTouching);
        // Automatic triggers fire on touch alone. Otherwise Action must be pressed this frame
        // while the game is unpaused.
        if (automatic)
            return isTouching;
        if (InputHandler.GetButton(Button.Action, ButtonState.Down) && allowPlayerActivation && !GameMaster.Instance.isPaused)
        {
            if (interactSound)
                AudioPool.PlayOneShot(interactSound);
            return isTouching;
        }
        return false;
    }

    [ContextMenu("Activate")]
    protected override void Activate()
    {
        var th = anim.GetComponent<TitleHandler>();
        if (th)
            th.Activate();
        if (triggerValues.Count < 1)
            anim.SetBool("Active", true);
        else
        {
            for (int i = 0; i < triggerValues.Count; i++)
            {
                triggerValues[i].SetValue(anim);
            }
        }
        // Only a player-activated Persistent trigger stays reusable; every other combination locks
        // after one activation.
        if (!allowPlayerActivation || refresh != TriggerRefresh.Persistent)
        {
            hasBeenTriggered = true;
        }
        if (interact)
        {
            interact.SetTrigger("Press");
            interact.SetBool("Hidden", true);
        }
    }

    public void TriggerAnimation(bool force = false)
    {
        // With force set, Activate runs at once and skips CheckForActivate entirely. Otherwise the
        // request waits for the next CheckForActivate.
        if (force)
            Activate();
        else
            isTriggered = true;
    }

    internal void SetAnimator(Animator animator)
    {
        anim = animator;
    }
}
