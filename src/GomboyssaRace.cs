/*
 * Starts and resets a race around a dialogue character. Start records the dialogue file, say
 * sounds and trigger range. Each frame, when the startedRace item appears, it is consumed, the
 * dialogue is marked finished and the race animator value is set. ResetRace restores the recorded
 * dialogue setup, sets the reset value and unsubscribes itself from screen transitions; RaceEnder
 * subscribes it.
 */
using UnityEngine;

[RequireComponent(typeof(DialogueParser))]
public class GomboyssaRace : MonoBehaviour {

	private const string STARTRACE = "startedRace";

	private DialogueParser dp;
	private DialogueTrigger dt;
	[SerializeField]
	private Animator raceAnim;
	[SerializeField]
	private AnimValue raceVal, resetRaceVal;

	private string defDialogue;
	private AudioClip[] defSaySounds;
	[SerializeField]
	private float defRange;

	// Use this for initialization
	private void Start () {
		dp = GetComponent<DialogueParser>();
		dt = GetComponent<DialogueTrigger>();
		defDialogue = dp.filePath;
		defRange = dt.range;
		defSaySounds = new AudioClip[dp.saySounds.Length];
		// The sounds are copied into a new array, so later changes to elements of the parser's
		// array don't alter the saved set.
		for(int i = 0; i < dp.saySounds.Length; i++) {
			defSaySounds[i] = dp.saySounds[i];
		}
	}

	private void Update () {
		if(PlayerStats.Instance.GetItem(STARTRACE)) {
			StartRace();
		}
	}

	private void StartRace () {
		defRange = dt.range;
		PlayerStats.Instance.RemoveItem(STARTRACE);
		dp.finished = true;
		raceVal.SetValue(raceAnim);
	}

	public void ResetRace () {
		resetRaceVal.SetValue(raceAnim);
		dp.filePath = defDialogue;
		dp.saySounds = defSaySounds;
		dt.range = defRange;
		dt.automatic = false;
		dp.finished = false;
		dp.LoadDialogue();
		CameraMovement.onScreenTransition -= ResetRace;
	}
}
