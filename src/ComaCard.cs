/*
 * Spawns a collectible card that pops upward, bounces a random number of times on contacts
 * reported by the base physics, then rises and bobs in place until the player collects it.
 * totalBounces against maxBounces is the switch between phases: below it the base physics runs,
 * and at or above it Update moves the card by hand. A prompt parented to the card shows only after
 * bouncing ends and the player is in reach. Re-enabling the object after Start restarts bouncing
 * from two units above the spawn point, with weaker bounces and no sideways drift.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ComaCard : PhysicsBase {
	[Header("Coma Card")]
	public int id;
	public bool owned;
	public Sprite image;
	public Transform spawnParticleEffect;
	public Transform bounceParticleEffect;
	public Transform collectParticleEffect;
	public AudioClip spawnSound;
	public AudioClip bounceSound;
	public AudioClip collectSound;
	[SerializeField] GameObject trailParticles;

	[Header ("Cosmetic")]
	public bool applyCosmetic;
	public int cosmeticIndex;

	// Values
	float upForce = 18f;
	float bounceForce = 15f;
	float bounceDiminish = 2f;
	int maxBounces;
	int totalBounces;
	float keyTime;
	float respawnBounceForce = 5f;
	float sitFor = 0.5f;
	float floatSpeed = 1f;
	float hoverSpeed = 2f;
	float yCenter = 1.5f;
	float yVariance = 0.25f;

	// Controls
	Vector3 target;
	bool reachedCenter;
	bool hasSpawned;
	bool respawned;
	Vector3 spawnPoint;

	Animator interact;
	SpriteRenderer sr;

	protected override void Start () {
		base.Start ();
		keyTime = Time.time;
		// Random.Range with ints excludes the upper bound, so the card bounces 5, 6 or 7 times.
		maxBounces = Random.Range(5, 8);
		AddImpulse(new Vector2(0, upForce) * Time.fixedDeltaTime);

		if (spawnParticleEffect)
			CreateEffect (spawnParticleEffect);
		if (spawnSound)
			AudioPool.SimpleOneShot3D (spawnSound, 1f, transform, 8f);

		hasSpawned = true;
		spawnPoint = transform.position + 2 * Vector3.up;
		SetInteract ();
		sr = GetComponent<SpriteRenderer>();
	}

	protected void SetInteract () {
		// Create instance
		interact = Instantiate (InputHandler.interactPrefab).GetComponent<Animator>();
		interact.transform.position = transform.position + Vector3.up;
		interact.transform.parent = transform;

		HideInteract ();
		// OnDestroy removes this handler; without that the static event would still hold the
		// destroyed card's method.
		CameraMovement.onScreenTransition += HideInteract;
	}

	void OnDestroy () {
		CameraMovement.onScreenTransition -= HideInteract;
	}

	void OnEnable () {
		// OnEnable runs before Start on first activation, while hasSpawned is still false, so only
		// later re-enables reset the card.
		if (hasSpawned) {
			respawned = true;
			reachedCenter = false;
			totalBounces = 0;
			keyTime = Time.time;
			// Starting from 5 with the drop of 2 per bounce, respawn bounces give impulses of 3, 1
			// and then 0.
			bounceForce = respawnBounceForce;
			Teleport (spawnPoint);
		}
	}

	public void HideInteract () {
		if (interact && interact.gameObject.activeInHierarchy) {
			// Parking the prompt far away hides it at once; Update puts it back above the card on
			// the next frame.
			interact.transform.position = new Vector3 (9001f, 9001f);
			interact.SetBool ("Hidden", true);
			interact.Play("Hide", -1, 1f);
		}
	}

	protected override void Update () {
		interact.transform.position = transform.position + Vector3.up;
		if (totalBounces >= maxBounces) {
			if (Time.time - keyTime > sitFor && !reachedCenter) {
				// After the 0.5 s pause the card climbs at 1 unit per second, so the 1.5-unit rise
				// to target takes about 1.5 s.
				transform.position = Vector3.MoveTowards (transform.position, target, floatSpeed * Time.deltaTime);
				if (Mathf.Abs(transform.position.y - target.y) < 0.01f) {
					reachedCenter = true;
					keyTime = Time.time;
				}
			} else if (reachedCenter) {
				transform.position = target + new Vector3 (0f, Mathf.Sin ((Time.time - keyTime) * hoverSpeed) * yVariance);
			}

			// A squared 2D distance under 2.5 means within about 1.58 units; the sprite check
			// blocks a second collect once CollectCard has hidden the sprite.
			bool canCollect = ((Vector2) (transform.position - NewPlayer.Instance.transform.position)).sqrMagnitude < 2.5f && sr.enabled;

			interact.SetBool("Hidden", !canCollect);
			if (canCollect && InputHandler.GetButton (Button.Action, ButtonState.Down) && !PlayerStats.inDialogue && !NewPlayer.Instance.disabled) {
				StartCoroutine(CollectCard ());
			}
		} else {
			base.Update ();
		}
	}

	protected override void FixedUpdate () {
		if (totalBounces >= maxBounces)
			return;

		base.FixedUpdate ();
		if (respawned)
			velocity.x = 0f;

		// keyTime is only reset at spawn, respawn and the final bounce, so this 0.2 s window
		// ignores contacts just after appearing rather than spacing out bounces.
		if (cols.Count > 0 && Time.time - keyTime > 0.2f) {
			// Each bounce is 2 weaker: from 15 the impulses are 13, 11, 9, 7, 5, never below 0.
			bounceForce = Mathf.Max(0f, bounceForce - bounceDiminish);
			AddImpulse (colNormals [0].normalized * bounceForce * Time.fixedDeltaTime);

			if (bounceParticleEffect)
				CreateEffect (bounceParticleEffect);
			if (bounceSound)
				AudioPool.SimpleOneShot3D (bounceSound, 1f, transform, 8f);

			totalBounces++;
			if (totalBounces >= maxBounces) {
				keyTime = Time.time;
				target = transform.position + (Vector3.up * yCenter);
			}
		}
	}

	IEnumerator CollectCard () {
		if (sr.enabled) {
			trailParticles.SetActive (false);
			sr.enabled = false;
			if (collectSound)
				AudioPool.SimpleOneShot3D (collectSound, 1f, transform, 8f);

			yield return new WaitForSeconds (1f);

			PauseMenuFunctions.AutoNewCard (id);
			Destroy (gameObject);
		}
	}

	void CreateEffect (Transform particle) {
		Destroy (Instantiate (particle, transform.position, Quaternion.identity).gameObject, 3f);
	}
}
