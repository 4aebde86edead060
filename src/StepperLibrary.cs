/*
 * Holds named presets of step, jump and land sounds plus particle prefabs, and exposes the first
 * instance as a static. Once the player exists, Update instantiates each preset's particle prefab
 * as a child of the player, along with its slide prefab when one is set. The new emitters follow
 * the Base bone of the player's skeleton, and the resulting particle systems are stored back in
 * the preset.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class StepperLibrary : MonoBehaviour
{
	[System.Serializable]
	public class StepperObject
	{
		public string name;

		public List<AudioClip> stepSounds = new List<AudioClip>();

		public List<AudioClip> jumpSounds = new List<AudioClip>();

		public List<AudioClip> landSounds = new List<AudioClip>();

		public AudioClip slideSound;

		public Transform particlePrefab;

		public Transform slidePrefab;

		[HideInInspector]
		public ParticleSystem stepEmitter;

		[HideInInspector]
		public ParticleSystem poofEmitter;

		[HideInInspector]
		public ParticleSystem slideEmitter;

		/// <summary>
		/// The upper bound of an integer Random.Range is excluded, so any index can be picked. An
		/// empty list makes the indexer throw.
		/// </summary>
		public AudioClip RandomStepSound()
		{
			return stepSounds[Random.Range(0, stepSounds.Count)];
		}

		public AudioClip RandomJumpSound()
		{
			return jumpSounds[Random.Range(0, jumpSounds.Count)];
		}

		public AudioClip RandomLandSound()
		{
			return landSounds[Random.Range(0, landSounds.Count)];
		}
	}

	public static StepperLibrary sl;

	public List<StepperObject> stepperPresets = new List<StepperObject>();

	private bool particlesSet;

	private void Start()
	{
		// Only the first StepperLibrary to start becomes sl.
		if (!sl)
		{
			sl = this;
		}
	}

	private void Update()
	{
		if (particlesSet)
		{
			return;
		}
		// Retries every frame until the player exists, then runs once.
		if (!NewPlayer.Instance)
		{
			return;
		}
		for (int i = 0; i < stepperPresets.Count; i++)
		{
			if (stepperPresets[i].particlePrefab)
			{
				// The Transform converts to bool here, so a slide emitter is made only when
				// slidePrefab is assigned.
				CreateParticles(stepperPresets[i], stepperPresets[i].slidePrefab);
			}
		}
		particlesSet = true;
	}

	private void CreateParticles(StepperObject s, bool makeSlideEmitter)
	{
		List<BoneFollower> followers = new List<BoneFollower>();
		List<GameObject> emitters = new List<GameObject>();
		// In both lists, index 0 is the step emitter and index 1 is the optional slide emitter, so
		// the lists stay aligned.
		followers.Add(s.particlePrefab.GetComponent<BoneFollower>());
		emitters.Add(Object.Instantiate(s.particlePrefab, NewPlayer.Instance.transform).gameObject);
		emitters[0].name = s.name + " Emitter";
		if (makeSlideEmitter)
		{
			followers.Add(s.slidePrefab.GetComponent<BoneFollower>());
			emitters.Add(Object.Instantiate(s.slidePrefab, NewPlayer.Instance.transform).gameObject);
			emitters[1].name = s.name + " Slide Emitter";
		}
		for (int i = 0; i < followers.Count; i++)
		{
			// When the prefab carries no BoneFollower, a new one is added to the instance.
			if (!followers[i])
			{
				followers[i] = (BoneFollower)emitters[i].AddComponent(typeof(BoneFollower));
			}
			// Only the Base bone's position is followed. Rotation, depth, scale and flip stay the
			// emitter's own.
			followers[i].skeletonRenderer = NewPlayer.Instance.transform.Find("Spine GameObject (PeteSkeleton)").GetComponent<SkeletonRenderer>();
			followers[i].boneName = "Base";
			followers[i].followBoneRotation = false;
			followers[i].followZPosition = false;
			followers[i].followLocalScale = false;
			followers[i].followSkeletonFlip = false;
		}
		s.stepEmitter = emitters[0].GetComponent<ParticleSystem>();
		// The step prefab must contain a child named Step Poof Emitter.
		s.poofEmitter = emitters[0].transform.Find("Step Poof Emitter").GetComponent<ParticleSystem>();
		if (makeSlideEmitter)
		{
			s.slideEmitter = emitters[1].GetComponent<ParticleSystem>();
		}
	}
}
