/*
 * Drives the player's Spine skeleton animation from the player's state each frame, and turns
 * animation events into sounds, particle bursts and state changes. Start sets the crossfade times
 * between animations and subscribes to the animation events. Update picks one looping animation on
 * track 0, checking in order: a pending note celebration, sleep, tether, ground movement, then
 * air. Other objects call the public methods to trigger one-off animations such as landing, death
 * or wake-up. Every animation goes through PlayAnim, which ignores a request to restart the
 * animation already playing.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using Event = Spine.Event;

public class PlayerAnimator : MonoBehaviour
{
	private SkeletonAnimation sa;

	private float lastLand;

	private LayerMask groundLayerMask;

	public bool fireTime;

	private int songToUnlock;

	public float minFallHeight = 2f;

	private float celebrateTime = -1f;

	[SerializeField]
	private ParticleSystem batPoofEmitter;

	private void Start()
	{
		sa = GetComponentInChildren<SkeletonAnimation>();
		// Each shift sets the bit for one layer, and adding the two values gives a mask that hits
		// both. For example, Ground on layer 8 and Platform on layer 9 give 256 + 512 = 768.
		groundLayerMask = (1 << LayerMask.NameToLayer("Ground")) + (1 << LayerMask.NameToLayer("Platform"));
		sa.state.Data.SetMix("Die", "WakeUp", 0.1f);
		sa.state.Data.SetMix("WakeUp", "Stand", 0.25f);
		sa.state.Data.SetMix("Run", "Stand", 0.25f);
		sa.state.Data.SetMix("Run", "Jump", 0.1f);
		sa.state.Data.SetMix("Stand", "Run", 0.1f);
		sa.state.Data.SetMix("Stand", "Jump", 0.1f);
		sa.state.Data.SetMix("Jump", "Y Bounce", 0.04f);
		sa.state.Data.SetMix("Y Bounce", "Run", 0.2f);
		sa.state.Data.SetMix("Y Bounce", "Stand", 1f);
		sa.state.Data.SetMix("Stand", "Y Bounce", 0.2f);
		sa.state.Data.SetMix("Run", "Y Bounce", 0.05f);
		sa.state.Data.SetMix("Sail", "Stand", 0.1f);
		sa.state.Data.SetMix("SailStart", "Stand", 0.1f);
		sa.state.Data.SetMix("SailStart", "Run", 0.1f);
		sa.state.Data.SetMix("Run", "SailStart", 0.1f);
		sa.state.Data.SetMix("Jump", "SailStart", 0.1f);
		// HandleEvent is called when a playing animation reaches one of its named keyframe events.
		sa.state.Event += HandleEvent;
	}

	private void HandleEvent(TrackEntry entry, Event e)
	{
		if (GameMaster.Instance.isPaused)
		{
			return;
		}
		// The footstep, slide, land, jump and trail events only run when the player has a step
		// component, because the emit helpers look up their particle preset through it.
		if (NewPlayer.Instance.step)
		{
			if (e.Data.Name == "Footstep")
			{
				NewPlayer.Instance.step.AdvanceSound(Soundtype.step);
				// Integer Random.Range leaves out its upper bound, so each footstep emits 5 to 7
				// step particles and 1 or 2 poof particles.
				StepEmit(Random.Range(5, 8));
				PoofEmit(Random.Range(1, 3));
			}
			if (e.Data.Name == "Slide")
			{
				SlideEmit(Random.Range(10, 15));
			}
			if (e.Data.Name == "Land")
			{
				NewPlayer.Instance.step.AdvanceSound(Soundtype.land);
				StepEmit(5);
				PoofEmit(3);
			}
			if (e.Data.Name == "Jump")
			{
				NewPlayer.Instance.step.AdvanceSound(Soundtype.jump);
				StepEmit(5);
				PoofEmit(3);
				AudioPool.PlayLoop(NewPlayer.Instance.jumpSound[Random.Range(0, NewPlayer.Instance.jumpSound.Length)], "playerJump", 0.35f, 0.35f, 0f, loop: false, 1f, useSpatialAudio: true);
			}
			if (e.Data.Name == "Jump Trail")
			{
				PoofEmit(1);
			}
		}
		if (e.Data.Name == "Attack")
		{
			batPoofEmitter.Emit(10);
			AudioPool.PlayOneShot(NewPlayer.Instance.attackSounds[Random.Range(0, NewPlayer.Instance.attackSounds.Length)], 0.4f, 1f, useSpatialAudio: true);
		}
		if (e.Data.Name == "Wake Up Sound")
		{
			AudioPool.PlayOneShot(NewPlayer.Instance.wakeUpSound, 1f, 1f, useSpatialAudio: true);
		}
		if (e.Data.Name == "Get Up Sound")
		{
			AudioPool.PlayOneShot(NewPlayer.Instance.getUpSound, 1f, 1f, useSpatialAudio: true);
		}
		// This event closes the sequence begun by WakeUp(). Setting awake lets Update drive
		// animations again, while control is handed back only outside a cutscene.
		if (e.Data.Name == "Wake Up")
		{
			if (!GameMaster.Instance.playingCutscene)
			{
				NewPlayer.Instance.disabled = false;
			}
			NewPlayer.Instance.awake = true;
		}
		if (e.Data.Name == "Spawn Sound")
		{
			AudioPool.PlayOneShot(NewPlayer.Instance.spawnSound, 1f, 1f, useSpatialAudio: true);
		}
		if (e.Data.Name == "Clear Track 2")
		{
			sa.state.ClearTrack(2);
		}
	}

	private void Update()
	{
		if (GameMaster.Instance.isPaused)
		{
			return;
		}
		if (fireTime)
		{
			PlayAnim(0, "GetNote", loop: true);
			return;
		}
		// A celebration is running while celebrateTime holds a time stamp, and -1 means none. Once
		// the two seconds set by CelebrateSong pass, the player is re-enabled and the next song is
		// started.
		if (celebrateTime > -1f)
		{
			if (Time.time > celebrateTime)
			{
				celebrateTime = -1f;
				NewPlayer.Instance.disabled = false;
				PauseMenuFunctions.AutoNextSong(songToUnlock);
			}
			else
			{
				PlayAnim(0, "GetNote", loop: true);
			}
		}
		else
		{
			// While the player is not awake, Update sets nothing, so the Die and WakeUp animations
			// play to their end without being replaced.
			if (!NewPlayer.Instance.awake)
			{
				return;
			}
			sa.Skeleton.FlipX = NewPlayer.Instance.faceDir == -1;
			RaycastHit2D groundHit = Physics2D.Raycast(base.transform.position, Vector2.down, float.PositiveInfinity, groundLayerMask);
			if (NewPlayer.Instance.onTether && !NewPlayer.Instance.jumping)
			{
				PlayAnim(0, "Swing", loop: true);
			}
			else if (NewPlayer.Instance.OnGround() && !NewPlayer.Instance.jumping && !PlayerStats.inDialogue && !NewPlayer.Instance.disabled)
			{
				if (NewPlayer.Instance.isSkating)
				{
					PlayAnim(0, "Skate", loop: true);
				}
				else if (InputHandler.GetAxis(Axis.Horizontal) != 0f)
				{
					PlayAnim(0, "Run", loop: true);
				}
				else
				{
					PlayAnim(0, "Stand", loop: true);
					sa.state.TimeScale = 1f;
				}
			}
			else
			{
				if (NewPlayer.Instance.onGlider)
				{
					return;
				}
				if (!NewPlayer.Instance.OnGround() && !NewPlayer.Instance.disabled)
				{
					// A short drop does not switch to Jump. With minFallHeight at 2, stepping off
					// a ledge with ground 1.5 units below keeps the current animation, while
					// ground 3 units below, or no ground hit at all, plays Jump.
					if (NewPlayer.Instance.jumping || !groundHit.collider || groundHit.distance > minFallHeight)
					{
						if (NewPlayer.Instance.onSkateboard)
						{
							PlayAnim(0, "EquipSkateboard", loop: true);
						}
						else if (!sa.AnimationName.Equals("UnequipSkateboard"))
						{
							PlayAnim(0, "Jump", loop: true);
						}
						return;
					}
				}
				// Grounded-but-blocked and airborne-but-blocked cases both end here, so dialogue
				// or a disabled player shows Stand.
				if ((PlayerStats.inDialogue || NewPlayer.Instance.disabled) && NewPlayer.Instance.awake)
				{
					PlayAnim(0, "Stand", loop: true);
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when a new animation was started. Because a repeated name returns early,
	/// Update can call this every frame without restarting the loop. Y Bounce is exempt so that
	/// each landing replays it.
	/// </summary>
	public bool PlayAnim(int track, string name, bool loop = false)
	{
		if (!sa)
		{
			sa = GetComponentInChildren<SkeletonAnimation>();
		}
		if (sa.AnimationName.Equals(name) && !name.Equals("Y Bounce"))
		{
			return false;
		}
		try
		{
			sa.state.SetAnimation(track, name, loop);
		}
		catch (System.ArgumentException arg)
		{
			Debug.LogError(arg);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The follow-up animation is queued, looping, only when the first one actually started. If the
	/// first was already playing, nothing is queued.
	/// </summary>
	public bool PlayAnim(int track, string name, string nextName)
	{
		if (PlayAnim(track, name))
		{
			sa.state.AddAnimation(track, nextName, loop: true, 0f);
			return true;
		}
		return false;
	}

	public void ToggleAnim(bool pause)
	{
		sa.timeScale = (pause ? 0f : 1f);
	}

	public void CollectEffect()
	{
		// Track 1 plays over the track 0 loop, so the Hurt flash does not interrupt running or
		// standing.
		PlayAnim(1, "Hurt");
		GameMaster.Instance.coinsAnimator.SetTrigger("collect");
	}

	public void HandleLanding()
	{
		// lastLand starts at 0. Landings closer together than half a second play the bounce once:
		// landings at 10.0 and 10.6 both bounce, but one at 10.3 is ignored.
		if (Time.time - lastLand > 0.5f)
		{
			lastLand = Time.time;
			PlayAnim(1, "Y Bounce");
		}
	}

	public void WakeUp()
	{
		// The player stays disabled and not awake until the WakeUp animation fires its "Wake Up"
		// event.
		NewPlayer.Instance.awake = false;
		NewPlayer.Instance.disabled = true;
		PlayAnim(0, "WakeUp");
	}

	public void DieAnimation()
	{
		NewPlayer.Instance.awake = false;
		PlayAnim(0, "Die");
		AudioPool.PlayOneShot(NewPlayer.Instance.dieSound, 1f, 1f, useSpatialAudio: true);
	}

	private void StepEmit(int count)
	{
		// The preset is chosen by the current stepper type. Nothing is emitted if that preset has
		// no emitter assigned.
		if (StepperLibrary.sl.stepperPresets[NewPlayer.Instance.step.stepperType].stepEmitter)
		{
			StepperLibrary.sl.stepperPresets[NewPlayer.Instance.step.stepperType].stepEmitter.Emit(count);
		}
	}

	private void PoofEmit(int count)
	{
		if (StepperLibrary.sl.stepperPresets[NewPlayer.Instance.step.stepperType].poofEmitter)
		{
			StepperLibrary.sl.stepperPresets[NewPlayer.Instance.step.stepperType].poofEmitter.Emit(count);
		}
	}

	private void SlideEmit(int count)
	{
		if (StepperLibrary.sl.stepperPresets[NewPlayer.Instance.step.stepperType].slideEmitter)
		{
			StepperLibrary.sl.stepperPresets[NewPlayer.Instance.step.stepperType].slideEmitter.Emit(count);
		}
	}

	public void SetSongToUnlock(int song)
	{
		// Values outside 0 to 4 are clamped, so 7 becomes 4 and -1 becomes 0.
		songToUnlock = Mathf.Clamp(song, 0, 4);
	}

	public void CelebrateSong()
	{
		CelebrateSong(songToUnlock);
	}

	public void CelebrateSong(int celebrateSong)
	{
		// Update ends the celebration two seconds from now and, until then, holds GetNote and
		// keeps the player disabled.
		celebrateTime = Time.time + 2f;
		NewPlayer.Instance.disabled = true;
		songToUnlock = Mathf.Clamp(celebrateSong, 0, 4);
		PlayAnim(0, "GetNote", loop: true);
	}
}
