/*
 * Opens a gate two seconds after all required breakables are broken, counting breaks in
 * totalBroken through Advance. On enable it registers itself with each enabled breakable. It also
 * advances for each one whose BreakTrigger PlayerStats already finds, so a reloaded scene can open
 * the gate again.
 */
using UnityEngine;

public class EnemyGate : MonoBehaviour {

    [SerializeField] private Breakable[] requiredBreakables;
    [SerializeField] private int totalBroken;
    [SerializeField] private AnimationTrigger gateAnimationTrigger;
    [SerializeField] private AnimationTrigger gateAnimationTrigger2;

    private void OnEnable() {
        Init();
    }

    private void Update() {
    }

    private void Init() {
        // Once any break has been counted, re-enabling skips registration, so saved triggers are
        // not counted twice.
        if(totalBroken > 0) {
            return;
        }

        if(gateAnimationTrigger2) {
            gateAnimationTrigger2.gameObject.GetComponent<AnimatorFunctions>().audio3D = true;
        }

        for(int i = 0; i < requiredBreakables.Length; i++) {
            if(requiredBreakables[i].enabled) {
                requiredBreakables[i].enemyGate = this;

                BreakTrigger bt = requiredBreakables[i].GetComponent<BreakTrigger>();
                if(bt && PlayerStats.FindTrigger(bt)) {
                    Advance();
                }
            }
        }
    }

    public void Advance() {
        totalBroken++;

        // The target is the whole array length, including entries that were disabled at Init.
        if(totalBroken >= requiredBreakables.Length) {
            Invoke("OpenDoor", 2f);
        }
    }

    private void OpenDoor() {
        gateAnimationTrigger.TriggerAnimation();
        if(gateAnimationTrigger2) {
            gateAnimationTrigger2.TriggerAnimation();
        }
    }
}
