/*
 * Lever that appends the other lever's current letter to an input phrase and compares it to
 * phrase. The input keeps only its last phrase-length letters. A match records clockPuzzle, opens
 * the clock, stops the music loop and disables both levers. Screen transitions clear the input.
 */
using UnityEngine;

public class SelectLetterLever : Lever {

	private const string GLOW = "Glow";
	
	private const string CLOCKPUZZLE = "clockPuzzle";

	[SerializeField]
	private string phrase;
	private string inputPhrase;
	private int phraseLimit;

	[SerializeField]
	private Animator glow;
	[SerializeField]
	private MoveHandLever otherLever;
	[SerializeField]
	private AnimationTrigger openClock;

	public override void Awake () {
		CameraMovement.onScreenTransition += ResetPhrase;
		phraseLimit = phrase.Length;
        if(PlayerStats.Instance.GetItem(CLOCKPUZZLE)) {
			enabled = false;
		}
		base.Awake();
	}

	private void OnDestroy () {
		CameraMovement.onScreenTransition -= ResetPhrase;
	}

	public void ResetPhrase () {
		inputPhrase = string.Empty;
	}


	protected override void OnTrigger () {
		glow.SetTrigger(GLOW);
		AddLetter(otherLever.GetLetter());
		CheckPhrase();
	}

	private void AddLetter (string l) {
		inputPhrase += l;
		// Example: phrase length 3, input ABC plus D gives ABCD, trimmed to BCD, so earlier wrong
		// letters drop out.
		if(inputPhrase.Length > phraseLimit) {
			inputPhrase = inputPhrase.Substring(inputPhrase.Length - phraseLimit);
		}
	}

	private void CheckPhrase () {
		if(inputPhrase == phrase) {
            PlayerStats.Instance.AddItem(CLOCKPUZZLE);
			openClock.TriggerAnimation();
			AudioPool.StopLoop("music");
			enabled = false;
			otherLever.enabled = false;
		}
	}
}
