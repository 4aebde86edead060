/*
 * Fires after BreakObject is called; activation only sets isVisual.
 */
using UnityEngine;

public class BreakTrigger : Trigger {
    bool broken;

    protected override bool CheckForActivate() {
        return broken;
    }

    protected override void Activate() {
        isVisual = true;
    }

    internal void BreakObject() {
        broken = true;
    }
}
