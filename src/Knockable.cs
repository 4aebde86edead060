/*
 * Reacts when the player comes within range of position plus offset: an entry plays a knock
 * animation and starts a two-second wobble window, and an entry during that window, if
 * canKnockOver, breaks the object, zeroing and disabling any Breakable and spawning a card from
 * any CardHolder. Once broken, FixedUpdate does nothing and re-enabling shows the end of BreakLeft
 * and destroys its children.
 */
using UnityEngine;

public class Knockable : MonoBehaviour {

	[SerializeField] private float range;
	[SerializeField] private Vector2 offset;
	[SerializeField] private bool canKnockOver = true;
	private Animator anim;
	private bool inTrigger;
	private bool wasInTrigger;
	private bool broken;
	private float wobbleStart = -1f;

	private void Start () {
		range *= range; // store as square
		anim = GetComponent<Animator>();
	}
	
	private void OnEnable () {
		if (broken) {
			// Normalized time 1 jumps to the last frame of BreakLeft.
			anim.Play("BreakLeft", -1, 1f);
			foreach (Transform child in transform) {
				Destroy(child.gameObject);
			}
		}
	}

	private void FixedUpdate () {
		if (broken) {
			return;
		}

		// wobbleStart of -1 means no wobble window is open.
		if (wobbleStart > 0f) {
			if (Time.time - wobbleStart > 2f) {
				wobbleStart = -1f;
			}
		}

		Vector2 diff = transform.position + (Vector3)offset - NewPlayer.Instance.transform.position;
		wasInTrigger = inTrigger;
		inTrigger = diff.sqrMagnitude < range;

		// Fires only on the step the player enters, not while staying inside.
		if (inTrigger && !wasInTrigger) {
			if (wobbleStart < 0f || !canKnockOver) {
				anim.SetTrigger(diff.x < 0f ? "KnockLeft" : "KnockRight");
				wobbleStart = Time.time;
			} else {
				anim.SetTrigger(diff.x < 0f ? "BreakLeft" : "BreakRight");
				broken = true;
				// break
				Breakable breakable = GetComponent<Breakable>();
				CardHolder cardHolder = GetComponent<CardHolder>();
				if (breakable) {
					breakable.health = 0;
					breakable.enabled = false;
				}
				if (cardHolder) {
					cardHolder.SpawnCard();
				}
			}
		}
	}
}
