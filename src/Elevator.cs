/*
 * Drives a vertical platform between bottomY and topY. FixedUpdate computes nextPos from prevPos,
 * and Update interpolates between the two each frame. Each player landing reaches CheckForDrop
 * through the Stepper's stepActions and spends one jumpHealth; when it runs out, the platform
 * either drops steadily (autoDrop) or springs down a step. OnTrigger starts a release that carries
 * riders up at releaseVelocity; at topY, LaunchObjects throws them upward. Screen transitions snap
 * the platform to an end through SetPlatformPos and switch it on or off through EnableCheck. The
 * releasing, dropTime, bounceStartTime and atBottom fields decide which motion runs.
 */
using UnityEngine;

public class Elevator : Springer, ITriggerable {

	//consts
	private const string UNTAGGED = "Untagged";
	private const string MOVING = "Moving";

	//sounds.
	[SerializeField] private AudioClip squeak;
	[SerializeField] private AudioClip start;
	[SerializeField] private AudioClip stop;
	[SerializeField] private AudioClip moving;
	[SerializeField] private AudioClip launching;

	private Animator indicatorLights;
	public ShakeValue screenShake1;
	
	//movement
	public float topY;
	public float bottomY;

	private float dropVelocity;
	public float releaseVelocity = 30f;
	[SerializeField] private float launchScaling = 0.75f;
	/// <summary>
	/// Set to a default in OnEnable and recomputed by OnTrigger for each release.
	/// </summary>
	private float launchForce = -1;

	private float dropBaseV = 2;
	private float dropAccel = 10;
	private float dropDuration = .5f;
	private float dropMaxSpeed = 4;
	private float bounceTarget;

	/// <summary>
	/// Negative until Update first derives it from the player's jump force and gravity; it is the
	/// window in which repeated steps don't count as new jumps.
	/// </summary>
	private float jumpDelay = -1;

	private float bounceDuration = 0.75f;
	/// <summary>
	/// A value below zero means no spring bounce is running.
	/// </summary>
	private float bounceStartTime = -1;
	[SerializeField] private float bounceDropDist = .75f;
	private float smallBounceV = -2f;

	//graphics
	public float emissionRate = 10f;
	public float jumpEmissionMult = 3f;
	private float activeEmissionRate;
	private float lastEmission;

	private float soundRange = 8f;
	/// <summary>
	/// Time of the last step on the platform; LaunchObjects can push it into the future.
	/// </summary>
	private float lastHit;
	/// <summary>
	/// Last time anything rode the platform; after 2 s without riders, jumpHealth refills.
	/// </summary>
	private float lastContact;
	private bool releasing;
	private bool atBottom;

	//references
	private MovingPlatform_Friction mp;

	private float gearSize = 1f;
	public Transform leftGear;
	private ParticleSystem leftEmitter;
	public Transform rightGear;
	private ParticleSystem rightEmitter;

	//Setup
	private Vector3 nextPos;
	private Vector3 prevPos;

	private float dropTime = -1;

	public bool autoDrop;
	private float dropForceLeniency = 0.5f;

	[SerializeField] private int jumpHealth;
	private int jumpsNeeded = 2;

	public bool setOnScreenChange = true;
	public bool allowTop = true;
	public bool allowBottom = true;
	[HideInInspector] public bool setTop;
	[HideInInspector] public bool setBottom;
	[HideInInspector] public float tempPos;

	private BoxCollider2D box;
	private Stepper s;
	private bool mpEnabled;

	/// <summary>
	/// Keeps the delegates from being added twice, since OnEnable runs from Start and again from
	/// Unity.
	/// </summary>
	private bool addedToDelegate;

	private ElevatorActivate activateTrigger;

	/////////////////////////////////////////////////////////////////////////////
	/////////START//////////START/////////START/////////START/////////START//////
	/////////////////////////////////////////////////////////////////////////////
	
	protected override void Start () {
		base.Start();
		// Calls OnEnable explicitly so setup also happens here; OnEnable does nothing unless this
		// root is the active scene.
		OnEnable();

		prevPos = transform.position;
		nextPos = prevPos;

		if (transform.Find("IndicatorLights") != null) {
			indicatorLights = transform.Find("IndicatorLights").GetComponent<Animator>();
		}

		activateTrigger = GetComponent<ElevatorActivate>();
		if (activateTrigger && activateTrigger.enabled) {
			activateTrigger.CheckEnable();
		}
	}
	
	private void OnEnable() {
		if (FadeLoader.fl.activeScene != transform.root.name) {
			return;
		}
		jumpHealth = jumpsNeeded;
		launchForce = NewPlayer.Instance.jumpForce * Time.fixedDeltaTime * 2;

		UpdateMath();

		//get lefttiness and rightiness
		if (leftGear) {
			leftEmitter = leftGear.GetComponentInChildren<ParticleSystem>();
			// Gear circumference: extents.x of 0.5 gives a diameter of 1 and about 3.14 units of
			// travel per full turn.
			gearSize = leftGear.GetComponent<SpriteRenderer>().sprite.bounds.extents.x * 2 * Mathf.PI;
		}
		if (rightGear) {
			if (!leftGear) {
				gearSize = rightGear.GetComponent<SpriteRenderer>().sprite.bounds.extents.x * 2 * Mathf.PI;
			}
			rightEmitter = rightGear.GetComponentInChildren<ParticleSystem>();
		}


		//get stuff
		
		box = GetComponent<BoxCollider2D>();

        if (!mp)
        {
            mp = gameObject.AddComponent<MovingPlatform_Friction>();
        }
		mp.transferMomentum = false;

		s = GetComponent<Stepper>();

		prevPos = transform.position;
		nextPos = prevPos;

		// With setOnScreenChange, transitions reposition the platform (SetPlatformPos then calls
		// EnableCheck); otherwise they only toggle it. CheckForDrop is added only while
		// stepActions is still empty.
		if (!addedToDelegate) {
		    if (setOnScreenChange) {
		        CameraMovement.onScreenTransition += SetPlatformPos;
		    } else {
		        CameraMovement.onScreenTransition += EnableCheck;
		    }
		    if (s.stepActions == null)
		    {
		        s.stepActions += CheckForDrop;
		    }
		    addedToDelegate = true;
		}
	}

	private void OnDestroy() {
		if (addedToDelegate) {
			if (setOnScreenChange) {
				CameraMovement.onScreenTransition -= SetPlatformPos;
			} else {
				CameraMovement.onScreenTransition -= EnableCheck;
			}
		}
	}
	
	public void OnTrigger() {
		if (activateTrigger) {
			activateTrigger.TriggerElevator();
		}
		releasing = true;
		bounceStartTime = -1;
		// partial is the share of travel still left: with bottomY 0, topY 10 and y 2 it is 0.8, so
		// launchForce = 30 * 0.75 * 0.8 * dt.
		float partial = 1 - (nextPos.y - bottomY) / (topY - bottomY);
		launchForce = releaseVelocity * launchScaling * partial * Time.fixedDeltaTime;
        if (launching) {
			AudioPool.SimpleLoop3D(launching, "launching" + GetInstanceID(), transform, soundRange);
		}
	}

	public void OffTrigger() {
		
	}
	
	private void Update() {
		if (jumpDelay < 0) {
			jumpDelay = NewPlayer.Instance.jumpForce / NewPlayer.Instance.persistentForce.y * -2 * Time.fixedDeltaTime;
		}
		// The fraction of the current fixed step already elapsed, so the platform moves smoothly
		// between physics steps.
		transform.position = Vector3.Lerp(prevPos, nextPos, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);
		GearRotation();
		EmitParticles();
	}

	private void GearRotation() {
		if (leftGear) {
			// Turns each gear by travel divided by circumference: 0.1 units on a gear of
			// circumference π gives about 11.5°, and the right gear turns the other way.
			leftGear.localEulerAngles = new Vector3(0, 0, 
			                                        leftGear.localEulerAngles.z + 
			                                        (nextPos.y - prevPos.y) / gearSize * 360);
		}
		if (rightGear) {
			rightGear.localEulerAngles = new Vector3(0, 0,
			                                         rightGear.localEulerAngles.z +
			                                         (prevPos.y - nextPos.y) / gearSize * 360);
		}
	}

	private void EmitParticles() {
		// activeEmissionRate is an interval in seconds between emissions; zero stops emission.
		if (activeEmissionRate > 0 && Time.time - lastEmission > activeEmissionRate) {
			if(leftEmitter) {
				leftEmitter.Emit(1);
			}
			if (rightEmitter) {
				rightEmitter.Emit(1);
			}
			lastEmission = Time.time;
		}
	}
	
	private void FixedUpdate() {
		if (FadeLoader.fl.activeScene != transform.root.name) {
			return;
		}
		if (Time.time - lastContact > 2) {
			jumpHealth = jumpsNeeded;
		}
		SetEmissionRate();
		// Must happen before nextPos is recomputed; Update interpolates from this pair.
		prevPos = nextPos;
		if (mpEnabled) {
			mp.UpdateOnPlatform();
			if (mp.onPlatform.Count > 0) {
				lastContact = Time.time;
			}
		}
		// Only one motion runs per step: release first, then an active bounce, then a drop.
		if (releasing) {
			nextPos = prevPos + new Vector3(0, releaseVelocity * Time.fixedDeltaTime, 0);
		} else if (Time.time - bounceStartTime < bounceDuration) {
			// Springs current toward bounceTarget, then copies it into the position.
			SpringStep(bounceTarget);
			nextPos.y = current;
		} else if (dropTime > 0) {
			// The speed is 2 + 10 * k², with k falling from 1 to 0 over 0.5 s, clamped to 2–4: it
			// stays at 4 until about 0.28 s, reaches 2.4 at 0.4 s and 2 after 0.5 s.
			float accel = Mathf.Clamp01(1 - (Time.time - dropTime)/dropDuration);
			accel *= accel;
			dropVelocity = Mathf.Clamp(dropBaseV + accel * dropAccel, dropBaseV, dropMaxSpeed);
			nextPos = prevPos - new Vector3(0, dropVelocity * Time.fixedDeltaTime, 0);
		}
		// CheckBounds may end a release and launch riders, so TeleportObjects then runs only if
		// the release is still going.
		CheckBounds();
		EndBouncing();
		if (releasing) {
			TeleportObjects();
		}
		transform.position = nextPos;
	}

	private void SetEmissionRate() {
		// A platform standing still emits nothing; after a recent jump or while releasing, it
		// emits every 1/30 s; otherwise every 0.1 s.
		if ((nextPos - prevPos).sqrMagnitude < 0.0001f) {
			activeEmissionRate = 0;
		}else if (Time.time - lastHit < jumpDelay || releasing) {
			activeEmissionRate = 1/(emissionRate * jumpEmissionMult);
		}else {
			activeEmissionRate = 1/emissionRate;
		}
	}
	
	private void CheckForDrop() {
		if (indicatorLights) {
			indicatorLights.SetInteger("jumpHealth", jumpHealth);
		}
		// Checked before lastHit is updated, so repeated steps inside jumpDelay don't count as
		// jumps.
		bool countsAsJump = Time.time - lastHit > jumpDelay;

		lastHit = Time.time;
		if (releasing) {
			return;
		}
		//jump detection stuff
		if (countsAsJump && 
		    NewPlayer.Instance.velocity.y <= NewPlayer.Instance.jumpForce * Time.fixedDeltaTime * dropForceLeniency) {
			if (activateTrigger) {
				activateTrigger.TriggerElevator();
			}
			if (squeak) {
				AudioPool.SimpleOneShot3D(squeak, 1, transform, 10);
			}
			// Landings at the bottom still bounce but don't use up jumpHealth.
			if (!atBottom) {
				jumpHealth--;
			}
			if (jumpHealth <= 0 && !atBottom) {
				if (autoDrop) {
					dropTime = Time.time;
					if (moving) {
						if (transform.position.y - bottomY > 0.01f) {
							AudioPool.SimpleLoop3D(moving, "moving" + GetInstanceID(), transform, soundRange);
						}
					}
				} else {
					current = nextPos.y;
					// Without autoDrop, the platform springs down bounceDropDist, kept within
					// range: from y 5 it goes to 4.25.
					bounceTarget = Mathf.Clamp(nextPos.y - bounceDropDist, bottomY, topY);
					bounceStartTime = Time.time;
				}
			}else {
				// A small bounce: it starts moving downward at smallBounceV and springs back to
				// the same height.
				current = nextPos.y;
				bounceTarget = current;
				v = smallBounceV;
				bounceStartTime = Time.time;
			}
			if (indicatorLights) {
				indicatorLights.SetInteger("jumpHealth", jumpHealth);
			}
		}
	}

	//checks bounds on moving.
	private void CheckBounds() {
		if (nextPos.y <= bottomY) {
			// During a bounce the spring may go below bottomY without being clamped; the stop
			// sound plays only on the first arrival at the bottom.
			if (bounceStartTime < 0) {
				nextPos.y = bottomY;
				if (!atBottom) {
					StopSounds();
				}
			}
			dropTime = -1;
			atBottom = true;
			gameObject.tag = UNTAGGED;
		} else {
			atBottom = false;
			gameObject.tag = MOVING;
		}
		// Reaching the top ends the release, throws the riders up and silences the loops.
		if (nextPos.y > topY && releasing) {
			dropTime = -1;
			nextPos.y = topY;
			releasing = false;
			LaunchObjects();
			StopSounds();
		}
	}
	
	private void EndBouncing() {
		// When the bounce time is over, the position snaps to the target so the spring cannot
		// drift.
		if (bounceStartTime >= 0 && Time.time - bounceStartTime >= bounceDuration) {
			bounceStartTime = -1;
			nextPos.y = bounceTarget;
			if (bounceTarget == bottomY) {
				atBottom = true;
			}
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////
	/////////INTERACTION/INTERACTION/INTERACTION/INTERACTION/INTERACTION/////////
	/////////////////////////////////////////////////////////////////////////////
	private void LaunchObjects() {
		if (indicatorLights) {
			indicatorLights.SetInteger("jumpHealth", jumpsNeeded);
		}
		foreach (PhysicsBase p in mp.onPlatform) {
			// Finds the platform's world top edge and adds the rider's box offset and half its
			// height, so the rider rests on top and is then raised by launchForce.
			float posY = nextPos.y + (box.offset.y + box.size.y/2) * transform.localScale.y;
			posY += p.boxOffset.y + (p.box.y /2);

			Vector2 newPos = new Vector2(p.transform.position.x, launchForce + posY);

			p.Teleport(newPos);
			p.ForceFixed();
			p.ZeroVelocity();
			p.AddImpulse(new Vector2(0, launchForce));
        }
		// Moves lastHit forward by about the expected airtime, so steps until then don't count as
		// jumps and SetPlatformPos skips.
		lastHit = Time.time + (launchForce / NewPlayer.Instance.persistentForce.y * -2);
		jumpHealth = jumpsNeeded;
	}

	private void TeleportObjects() {
		foreach (PhysicsBase p in mp.onPlatform) {
			// Riders move with the platform; their horizontal speed is kept and their vertical
			// speed is cleared.
			p.Adjust(nextPos - prevPos);
			float velX = p.velocity.x;
			p.ZeroVelocity();
			p.AddImpulse(new Vector2(velX, 0));
		}
	}

	private void StopSounds() {
		if (moving) {
			AudioPool.StopLoop("moving" + GetInstanceID(), 0);
		}
		if (launching) {
			AudioPool.StopLoop("launching" + GetInstanceID(), 0);
		}
		// The stop sound is skipped while a scene is loading.
		if (stop && !FadeLoader.fl.isLoading) {
			AudioPool.SimpleOneShot3D(stop, 1, transform, soundRange);
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////
	/////////UTILITY/////////UTILITY///////UTILITY///////UTILITY///////UTILITY///
	/////////////////////////////////////////////////////////////////////////////
	
	public void SetPlatformPos() {
		// The platform stays where it is while releasing, while dropping with recent riders, or
		// within the jump window after a real step.
		if (releasing ||
		    (dropTime > 0 && !atBottom && Time.time - lastContact < 2) || 
		    (Time.time - lastHit < jumpDelay && lastHit != 0)) {
			return;
		}
		if (CheckForObjects() && !NewPlayer.Instance.disabled) {
			return;
		}
		
		jumpHealth = jumpsNeeded;
		dropTime = -1;
		//determine by the screen if we should drop or not.
		bool topActive = true;
		bool botActive = true;
		if (CameraMovement.c.active) {
			topActive = CameraMovement.c.active.ContainsPoint(new Vector2(transform.position.x, topY));
			botActive = CameraMovement.c.active.ContainsPoint(new Vector2(transform.position.x, bottomY));
		}
		// If exactly one end is on the active screen, the platform goes there; otherwise it goes
		// to the end nearer the player, within allowTop and allowBottom.
		if (topActive != botActive) {
			if (topActive && allowTop) {
				SetPos(false);
			}else if (botActive && allowBottom) {
				SetPos(true);
			}
		}else {
			float topSqrDist = ((Vector2)NewPlayer.Instance.transform.position - new Vector2(transform.position.x, topY)).sqrMagnitude;
			float botSqrDist = ((Vector2)NewPlayer.Instance.transform.position - new Vector2(transform.position.x, bottomY)).sqrMagnitude;

			if ((topSqrDist < botSqrDist && allowTop) || (allowTop && !allowBottom)) {
				SetPos(false);
			}else if (allowBottom) {
				SetPos(true);
			}
		}
		EnableCheck();
	}
	
	private void SetPos(bool bottom) {
		HardSet(bottom ? bottomY : topY);
		atBottom = bottom;
		if (moving) {
			AudioPool.StopLoop("moving" + GetInstanceID(), 0);
		}
	}
	
	/// <summary>
	/// prevPos and nextPos are set to the same value so that Update's interpolation doesn't slide
	/// the platform back.
	/// </summary>
	private void HardSet(float y) {
		prevPos = new Vector3(transform.position.x, y, transform.position.z);
		nextPos = prevPos;
		transform.position = prevPos;
	}
	
	private void EnableCheck() {
		// The platform stays active if the current screen contains it, if no screen is active, or
		// if any screen box with active colliders contains it.
		if (!GameMaster.Instance) return;
		//check if any screenboxes close.
		bool mpAdjust = false;
		for (int i = 0; i < GameMaster.Instance.screenBoxes.Count; i++) {
			if (!GameMaster.Instance.screenBoxes[i]) continue;
			if (GameMaster.Instance.screenBoxes[i].collidersActive && GameMaster.Instance.screenBoxes[i].ContainsPoint(transform.position)) {
				mpAdjust = true;
				break;
			}
		}

		//check for current screenbox
		if (!CameraMovement.c.active) {
			mpEnabled = true;
		} else {
			mpEnabled = CameraMovement.c.active.ContainsPoint(transform.position);
		}
		gameObject.SetActive(mpEnabled || mpAdjust);
	}

	private bool CheckForObjects() {
		for (int i = 0; i < mp.onPlatform.Count; i++) {
			// True when any rider is a frame activator; SetPlatformPos then leaves the platform in
			// place.
			if (GameMaster.Instance.frameActivators.Contains(mp.onPlatform[i].transform)) {
				return true;
			}
		}
		return false;
	}

	/////////////////////////////////////////////////////////////////////////////
	/////////EDITOR/////////EDITOR/////////EDITOR/////////EDITOR/////////EDITOR////
	/////////////////////////////////////////////////////////////////////////////

	public void OnDrawGizmos() {
		Vector3 top = new Vector3(transform.position.x, topY, transform.position.z);
		Vector3 bottom = new Vector3(transform.position.x, bottomY, transform.position.z);
		// tempPos previews an editor offset on whichever end is being set.
		if (setTop) {
			top += new Vector3(0, tempPos, 0);
		}else if (setBottom) {
			bottom += new Vector3(0, tempPos, 0);
		}
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(top, Vector3.one * 0.5f);
		Gizmos.DrawWireCube(bottom, Vector3.one * 0.5f);
		Gizmos.DrawLine(top, bottom);
	}
}
