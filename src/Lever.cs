/*
 * A lever toggled by the player's attack. While the player is attacking, a swing box within
 * triggerRange of the trigger point flips the lever, sets the animator Direction and runs
 * OnTrigger or OffTrigger. Those methods notify the first ITriggerable on triggerTarget, push the
 * on or off value list to animatorTarget and replay it, and give an item when turning on. Awake
 * forces Persistent refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class Lever : Trigger
{
    public bool oneTime;
    [SerializeField] GameObject triggerTarget;
    ITriggerable triggerInterface;
    [SerializeField] bool onlyOn;
    [SerializeField] AnimationTrigger animatorTarget;
    [HideInInspector] public bool on;
    [SerializeField] bool forceAnim;
    float lastHit;
    Animator anim;
    public int onDirection = 1;
    [SerializeField] List<AnimValue> toggleOnValues = new List<AnimValue>(), toggleOffValues = new List<AnimValue>();
    [SerializeField] string giveItem = string.Empty;
    [SerializeField] float delay = .2f;

    public override void Awake()
    {
        refresh = TriggerRefresh.Persistent;
        anim = GetComponent<Animator>();
        base.Awake();
    }

    public void Start()
    {
        if (triggerTarget)
        {
            var tar = triggerTarget.GetComponents(typeof(Component));
            for (int i = 0; i < tar.Length; i++)
            {
                if (tar[i] is ITriggerable)
                {
                    triggerInterface = (ITriggerable)tar[i];
                    break;
                }
            }
        }
    }

    protected override bool CheckForActivate() {
        // delay stops one swing from toggling the lever more than once. With 0.2, hits within 0.2
        // s of the last toggle are ignored. A oneTime lever stops responding once it is on.
        if (Time.time - lastHit < delay || (oneTime && on))
            return false;
        if(NewPlayer.Instance.isAttacking)
            return (((Vector2)NewPlayer.Instance.swingBox.position) - TriggerPoint).magnitude < triggerRange;
        return false;
    }

    protected override void Activate() {
        on = !on;
        lastHit = Time.time;
        // Direction is onDirection when on and its negation when off, for example 1 and -1.
        anim.SetInteger("Direction", on ? onDirection : onDirection * -1);
        // With onlyOn set, every hit runs OnTrigger, even when on has flipped back to false.
        if (on || onlyOn) {
            OnTrigger();
        } else {
            OffTrigger();
        }
    }

    protected virtual void OnTrigger()
    {
        if (triggerTarget != null) triggerInterface.OnTrigger();
        if (animatorTarget)
        {
            // This assigns the list reference itself, so the AnimationTrigger uses this lever's
            // list until the next toggle.
            animatorTarget.triggerValues = toggleOnValues;
            animatorTarget.TriggerAnimation(forceAnim);
        }
        if (giveItem != string.Empty)
            PlayerStats.Instance.AddItem(giveItem);
    }

    protected virtual void OffTrigger()
    {
        if (triggerTarget != null) triggerInterface.OffTrigger();
        if (animatorTarget)
        {
            animatorTarget.triggerValues = toggleOffValues;
            animatorTarget.TriggerAnimation(forceAnim);
        }
    }
}
