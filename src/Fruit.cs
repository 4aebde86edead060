/*
 * Pops a fruit into particles and, when explode is set, briefly places circular colliders on each
 * layer in blastLayers. Pop detaches the particles and blast from the fruit so they stay active
 * while the fruit is deactivated, then a coroutine hosted on GameMaster turns off the blast after
 * blastDuration and returns the particles, inactive, under parentNode after delay. Awake expects
 * children named PopParticles and ExplodeParticles; OnEnable hides them again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fruit : SquishyBall {

	public float lifetime = 5f;
	public bool explode;
	public float explodeRadius;
	private float blastDuration = 0.5f;
	[SerializeField] private LayerMask blastLayers;
	private GameObject popParticles;
	private GameObject explodeParticles;
	private GameObject blast;
	[SerializeField] private AudioClip popSound;
	private string soundName;
	[SerializeField] private List<AudioClip> squishSounds = new List<AudioClip>();

	private void Awake () {
		// The instance ID makes the name unique, so each fruit's squish loop is tracked separately
		// in AudioPool.
		soundName = "Squish - " + GetInstanceID();
		// Each fruit's own particle children; transform.Find also finds them when inactive.
		popParticles = transform.Find("PopParticles").gameObject;
		explodeParticles = transform.Find("ExplodeParticles").gameObject;
		if (explode) {
			CreateHitboxes();
		}
	}

	protected override void OnEnable () {
		base.OnEnable();
		popParticles.SetActive(false);
		explodeParticles.SetActive(false);
	}

	public void SetColor (Color c) {
		if (sr) {
			sr.color = c;
		}
	}

	public void Pop (ChainNode parentNode) {
		popParticles.transform.parent = null;
		popParticles.transform.position = transform.position;
		popParticles.SetActive(true);
		if (popSound) AudioPool.SimpleOneShot3D(popSound, 1, transform, 20.0f);
		if (explode) {
			explodeParticles.transform.parent = null;
			explodeParticles.transform.position = transform.position;
			explodeParticles.SetActive(true);
			EnableBlast();
		}
		// Run on GameMaster because coroutines on this object stop when it is deactivated on the
		// next line.
		GameMaster.Instance.StartCoroutine(ReparentChildren(2f, parentNode.transform, popParticles, explodeParticles));
		gameObject.SetActive(false);
	}

	private void CreateHitboxes () {
		blast = new GameObject("Blast");
		// for each blastable layer
		for (int i = 0; i < 32; i++) {
			// OR-ing bit i leaves the mask unchanged only if that layer is already in it. Example:
			// mask 0b1010 makes colliders for layers 1 and 3, each named after its layer and on
			// that layer, all with radius explodeRadius.
			if (blastLayers == (blastLayers | (1 << i))) {
				string layerName = LayerMask.LayerToName(i);
				GameObject ch = new GameObject(layerName + "Attack", typeof(CircleCollider2D));
				// set radius
				CircleCollider2D cir = ch.GetComponent<CircleCollider2D>();
				cir.radius = explodeRadius;
				// set parent to blast
				ch.transform.parent = blast.transform;
				ch.transform.localPosition = Vector2.zero;
				ch.layer = i;
			}
		}
		blast.transform.parent = transform;
		blast.SetActive(false);
	}

	private void EnableBlast () {
		blast.transform.parent = null;
		blast.transform.position = transform.position;
		blast.SetActive(true);
	}

	private void DisableBlast () {
		blast.transform.parent = transform;
		blast.transform.localPosition = Vector2.zero;
		blast.SetActive(false);
	}

	public IEnumerator ReparentChildren (float delay, Transform parent, params GameObject[] children) {
		// Timeline from Pop: blast off at blastDuration (0.5 s), particles returned at delay (2 s
		// in Pop).
		yield return new WaitForSeconds(blastDuration);
		if (explode) DisableBlast();
		yield return new WaitForSeconds(delay - blastDuration);
		for (int i = 0; i < children.Length; i++) {
			children[i].transform.parent = parent;
			// reposition relative to parent
			children[i].transform.localPosition = Vector2.zero;
			children[i].SetActive(false);
		}
	}

	protected override void TriggerBounceBack (float modifier = 1f, float rollBackSpeed = 1f) {
		// Starts a random squish loop only when none under this fruit's name is playing.
		if (squishSounds.Count > 0 && !AudioPool.IsPlaying(soundName)) {
			AudioPool.PlayLoop(squishSounds[Random.Range(0, squishSounds.Count)], soundName, 1f);
		}
		base.TriggerBounceBack(modifier, rollBackSpeed);
	}
}
