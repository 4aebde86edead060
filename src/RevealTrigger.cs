/*
 * Trigger that, once activated, fades its SpriteRenderer from opaque to transparent over
 * revealTime seconds.
 */
using System.Collections;
using UnityEngine;

public class RevealTrigger : Trigger
{
    SpriteRenderer revealer;
    float revealStart;
    float revealTime = 1f;
    bool revealing;

    public override void OnEnable()
    {
        // revealer is set in Awake, which Unity runs before OnEnable.
        revealer.color = new Color(1, 1, 1, 1);
        // && binds tighter than ||. The sprite stays transparent if a reveal is under way or this
        // trigger is already recorded as used.
        if (revealing && revealer || refresh < TriggerRefresh.Persistent && PlayerStats.FindTrigger(this))
        {
            revealer.color = new Color(1, 1, 1, 0);
        }

        base.OnEnable();
    }

    public override void Awake()
    {
        revealer = GetComponent<SpriteRenderer>();
        isVisual = true;
        base.Awake();
    }

    public IEnumerator Reveal()
    {
        while (Time.time - revealStart < revealTime)
        {
            if (revealing)
            {
                // Example: 0.25 s into a 1 s reveal gives an alpha of 0.75.
                revealer.color = new Color(1, 1, 1, 1 - (Time.time - revealStart) / revealTime);
            }
            yield return null;
        }

        // The end sets alpha to exactly 0, whatever the last frame's step left.
        revealer.color = new Color(1, 1, 1, 0);
    }

    protected override bool CheckForActivate()
    {
        // A reveal in progress blocks further activations.
        if (revealing)
        {
            return false;
        }

        return base.CheckForActivate();
    }

    protected override void Activate()
    {
        revealStart = Time.time;
        revealing = true;
        StartCoroutine(Reveal());
    }
}
