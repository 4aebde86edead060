/*
 * Applies a sauce layer to a RollableFatty that enters range. CheckForActivate finds the target
 * among GameMaster's frame activators and compares its squared distance with the trigger range.
 * Activation optionally starts dialogue, sets the layer and runs Fall on the target. Fall
 * overrides the target's vertical persistent force and drag until it leaves range, then restores
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FattySauce : Trigger
{
    [SerializeField] RollableFatty.Sauce sauce;
    [SerializeField] bool onCeiling;
    [SerializeField] float fallGrav, dragForce;
    RollableFatty target;
    DialogueParser dp;
    bool inCoroutine;

    public override void Awake()
    {
        base.Awake();
        dp = GetComponent<DialogueParser>();
    }

    protected override bool CheckForActivate()
    {
        if (target == null)
        {
            Transform rf = GameMaster.Instance.frameActivators.Find(x => x.GetComponent<PhysicsBase>() is RollableFatty);
            if (rf)
            {
                target = rf.GetComponent<RollableFatty>();
            }
            else
                return false;
            // This runs once, when the target is first found. Ceiling sauce uses drag 1 and keeps
            // its own fallGrav, while floor sauce copies the target's current vertical force into
            // fallGrav.
            if (onCeiling)
            {
                dragForce = 1;
            }
            else
                fallGrav = target.persistentForce.y;
        }
        return ((Vector2)target.transform.position - TriggerPoint).sqrMagnitude < tRangeSqr;
    }

    protected override void Activate()
    {
        if (!inCoroutine)
        {
            if(dp)dp.EnterDialogue(null);
            target.SetLayer(sauce);
            target.StartCoroutine(Fall());
        }
    }

    private IEnumerator Fall()
    {
        inCoroutine = true;
        // defaultGrav is restored and drag set to 0 once the target leaves range.
        float defaultGrav = target.persistentForce.y;
        target.persistentForce.y = fallGrav;
        target.playerDrag = dragForce;
        while (((Vector2)target.transform.position - TriggerPoint).sqrMagnitude < tRangeSqr)
            yield return null;
        inCoroutine = false;
        target.persistentForce.y = defaultGrav;
        target.playerDrag = 0;
    }
}
