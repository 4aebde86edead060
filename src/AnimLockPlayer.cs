/*
 * Plays a lock-in animation one time. When the base trigger check passes, the player is disabled
 * and the animation object is shown. A coroutine then waits waitFor seconds before it gives
 * control back and hides the object. On enable, for refresh modes ordered below OneTime, a trigger
 * already saved in player stats hides the object instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimLockPlayer : Trigger
{
    [SerializeField] float waitFor;
    [SerializeField] GameObject animPlay;
    bool triggered;

    public override void Awake()
    {
        isVisual = true;
        base.Awake();
    }

    public override void OnEnable()
    {
        if (refresh < TriggerRefresh.OneTime && PlayerStats.FindTrigger(this))
        {
            animPlay.SetActive(false);
        }
        base.OnEnable();
    }

    protected override bool CheckForActivate()
    {
        // triggered is never cleared, so each instance activates at most once in its lifetime.
        if (triggered)
            return false;
        return base.CheckForActivate();
    }

    protected override void Activate()
    {
        triggered = true;
        NewPlayer.Instance.disabled = true;
        animPlay.SetActive(true);
        StartCoroutine(WaitUntilAnim());
    }

    IEnumerator WaitUntilAnim()
    {
        yield return new WaitForSeconds(waitFor);
        NewPlayer.Instance.disabled = false;
        animPlay.SetActive(false);
    }

}
