/*
 * Lever that steps a clock hand through the letters list, wrapping at the end, and
 * SelectLetterLever reads the current letter through GetLetter. Every screen transition returns
 * the hand to Position1 and letter 0 unless clockPuzzle is solved.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveHandLever : Lever {

	private const string MOVE = "Move";
	private const string STARTPOSITION = "Position1";

	private const string CLOCKPUZZLE = "clockPuzzle";

	[Header("Move Hand Lever")]
	[SerializeField]
	private Animator moveHand;
	[SerializeField]
	private List<string> letters;

	private int position = 0;

	public override void Awake () {
		CameraMovement.onScreenTransition += ResetPosition;
        if(PlayerStats.Instance.GetItem(CLOCKPUZZLE)) {
			enabled = false;
		}
		base.Awake();
	}

	private void OnDestroy () {
		CameraMovement.onScreenTransition -= ResetPosition;
	}

	public void ResetPosition () {
        if(PlayerStats.Instance.GetItem(CLOCKPUZZLE)) {
			return;
		}
		position = 0;
		// Normalized time 1 jumps straight to the end of the start pose.
		moveHand.Play(STARTPOSITION, 0, 1);
	}

	protected override void OnTrigger () {
		moveHand.SetTrigger(MOVE);
		// With four letters the index runs 0, 1, 2, 3, 0.
		position = (position + 1) % letters.Count;
	}

	public string GetLetter () {
		return letters[position];
	}
}
