/*
 * Dialogue whose script and voice sounds depend on which side the player is on; each screen
 * transition picks the left or right set and reloads it. Finishing the left-side dialogue fires
 * the gate animation and disables the dialogue trigger.
 */
using UnityEngine;

public class OldFattySwitcher : DialogueParser {

	[SerializeField]
	private string rightSideDialogue;
	[SerializeField]
	private string leftSideDialogue;
	[SerializeField]
	private AnimationTrigger gateTrigger;
	[SerializeField]
	private AudioClip[] saySoundsLeft;
	[SerializeField]
	private AudioClip[] saySoundsRight;

	private bool leftSide = false;

	private void Awake () {
		CameraMovement.onScreenTransition += SwitchDialogue;
	}

	private void OnDestroy () {
		CameraMovement.onScreenTransition -= SwitchDialogue;
	}

	public void SwitchDialogue () {
		//Find out if the player is on the left side, if so, switch dialogue
		leftSide = NewPlayer.Instance.transform.position.x < transform.position.x + 1.6f;
		filePath = leftSide ? leftSideDialogue : rightSideDialogue;
		saySounds = leftSide ? saySoundsLeft : saySoundsRight;
		LoadDialogue();
	}

	protected override void EndDialogue () {
		if(leftSide) {
			gateTrigger.TriggerAnimation();
			GetComponent<DialogueTrigger>().enabled = false;
		}
		base.EndDialogue();
	}
}
