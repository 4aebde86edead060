/*
 * Animation trigger that also switches on an elevator waitForElevatorTime seconds after
 * activation.
 */
using UnityEngine;

public class ClockAnimationTrigger : AnimationTrigger {


	[Header("Clock Animation")]
	[SerializeField]
	private float waitForElevatorTime;
	[SerializeField]
	private GameObject elevator;

	public override void OnEnable () {
		hasBeenTriggered = false;
		// If the refresh mode is ordered before OneTime and PlayerStats records this trigger, the
		// end state is restored at once: last frame, sounds stopped, trigger values applied and
		// elevator on.
		if(refresh < TriggerRefresh.OneTime && PlayerStats.FindTrigger(this)) {
			AnimatorFunctions af = anim.GetComponent<AnimatorFunctions>();
			anim.Play(endingAnimation, -1, 1);
			if(af) {
				af.StopAllSounds();
			}
			for(int i = 0; i < triggerValues.Count; i++) {
				triggerValues[i].SetValue(anim);
			}

			elevator.SetActive(true);
			hasBeenTriggered = true;
		}
	}

	protected override void Activate () {
		base.Activate();
		// Invoke finds the method by its name, so this string must match EnableElevator.
		Invoke("EnableElevator", waitForElevatorTime);
	}

	private void EnableElevator () {
		Debug.Log("Enabled.");
		elevator.SetActive(true);
	}
}
