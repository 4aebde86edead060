/*
 * Sets which ends of an elevator are allowed by copying setToTopTrigger and setToBottomTrigger
 * once TriggerElevator has been called. OnEnable is overridden to do nothing, so the saved-state
 * check runs only when CheckEnable is called. That call applies the flags, repositions the
 * platform and disables this component.
 */
using UnityEngine;

public class ElevatorActivate : Trigger {
    [Header("Elevator Trigger")]    
    [SerializeField] Elevator elevator;
    [SerializeField] bool setToTopDefault, setToBottomDefault;
    [Header("")]
    [SerializeField] bool setToTopTrigger, setToBottomTrigger;
    bool elevatorActivated;

    public override void Awake() {
        isVisual = true;
        base.Awake();
    }

    public void CheckEnable() {
        if (refresh < TriggerRefresh.OneTime && PlayerStats.FindTrigger(this)) {
            Activate();
            elevator.SetPlatformPos();
            elevatorActivated = true;
            enabled = false;
        }
    }

    public override void OnEnable() {
    }

    protected override bool CheckForActivate() {
        return elevatorActivated;
    }

    protected override void Activate() {
        elevator.allowTop = setToTopTrigger;
        elevator.allowBottom = setToBottomTrigger;
    }

    public void TriggerElevator() {
        if (elevatorActivated) {
            return;
        }
        elevatorActivated = true;
    }
}
