/*
 * Makes an object act as a springboard. It hooks two handlers into a Stepper's step callback: one
 * launches the player with a random sound, and the other starts a squash-and-stretch spring on the
 * sprite. Update then advances that spring each frame until it settles.
 */
using UnityEngine;
using System.Collections.Generic;

public class Bouncer : MonoBehaviour {

	[SerializeField] private float bouncePower = 17.0f;
	private float bouncePowerOGS;
	[SerializeField] private Transform img;
	private Stepper s;
	private Vector3 defaultScale;
	private float acceleration = 0.0f;
	private float velocity = 0.0f;
	private float damping = 0.1f;
	private float scale = 0;
	private bool isBouncing;
	[SerializeField] private bool requireJump;
	[SerializeField] public List<AudioClip> bounceSounds;

	void Start(){
		if (img)
			defaultScale = img.localScale;
		s = GetComponent<Stepper>();
		// When the bouncer has its own sounds, the Stepper is muted so only one sound plays per
		// step.
		if (bounceSounds.Count > 0) {
			s.Mute ();
		}
	}

	void Update(){
		// Handlers are attached only while the callback is still empty, so they are added once
		// rather than every frame.
		if (s.stepActions == null) {
			s.stepActions += PlayerBounce;
			s.stepActions += BounceAnim;
		}
		if (isBouncing) {
			// Once velocity has decayed to nearly zero, the sprite snaps back to its default
			// scale and the spring stops.
			if (Mathf.Abs (velocity) < 0.00001f) {
				isBouncing = false;
				if (img)
					img.localScale = defaultScale;
			} else
				Bounce ();
		}
	}

	void BounceAnim(){
		if (img)
			img.localScale = Vector3.one;
		velocity = 0.05f;
		isBouncing = true;
	}

	void PlayerBounce(){
		// With requireJump set, a player who simply walks on is not launched.
		if (!requireJump || NewPlayer.Instance.wasJumping) {
			if (bounceSounds.Count > 0) {
				AudioPool.PlayOneShot (bounceSounds [Random.Range (0, bounceSounds.Count)]);
			}
			NewPlayer.Instance.ForceJump (bouncePower);
		}
	}

	void Bounce(){
		// This is a damped spring. Scale 0 and velocity 0.05 give f = 0.005, so velocity drops to
		// 0.045 while scale grows to 0.05. The Max keeps scale at -1 or above.
		float f = Time.deltaTime * scale + velocity * damping;
		acceleration = -f;
		scale = Mathf.Max (-1, scale + velocity);
		velocity += acceleration;
		if (img)
			img.localScale = new Vector3 (scale+defaultScale.x, defaultScale.y - scale, defaultScale.z);
	}
}
