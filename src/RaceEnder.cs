/*
 * Decides and announces the race result. MarkFinish must run before EndRace: it records a win if
 * the player is left of the racer at that moment. EndRace loads the win or lose dialogue and
 * sounds and plays the matching song. It then makes the racer's dialogue start automatically
 * within range 5 and subscribes the race reset to the next screen transition.
 */
using UnityEngine;

public class RaceEnder : MonoBehaviour {

	[Header("Dialogue Files")]
	[SerializeField]
	private string raceLost;
	[SerializeField]
	private string raceWon;
	[Header("")]
	[SerializeField]
	private Transform gomboyssa;
	[SerializeField]
	private DialogueParser gomDP;
	[SerializeField]
	private DialogueTrigger gomDT;
	[SerializeField]
	private GomboyssaRace gomRace;
	[SerializeField]
	private AudioClip winSong, loseSong;
	[SerializeField]
	private AudioClip[] saySoundsWin;
	[SerializeField]
	private AudioClip[] saySoundsLose;

	private bool playerWon = false;
	
	public void MarkFinish () {
		playerWon = NewPlayer.Instance.transform.position.x < gomboyssa.position.x;
	}

	public void EndRace () {
		gomDP.filePath = playerWon ? raceWon : raceLost;
		gomDP.saySounds = playerWon ? saySoundsWin : saySoundsLose;

		if(playerWon) {
			AudioPool.PlayOneShot(winSong, 1, 1, true);
		} else {
			AudioPool.PlayOneShot(loseSong, 1, 1, true);
		}

		gomDP.LoadDialogue();
		gomDP.finished = false;
		gomDT.range = 5;
		gomDT.automatic = true;
		CameraMovement.onScreenTransition += gomRace.ResetRace;
	}
}
