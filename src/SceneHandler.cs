/*
 * Sets up a scene root each time it is enabled. It records trigger start positions once, and then
 * acts only if this object's name matches the active scene. In that case it applies the audio
 * snapshot, health display, player skin, scene saveables and autosave, and may start an opening
 * cutscene. The cutscene coroutine waits for loading from a save to finish, then either plays the
 * cutscene with the player disabled or runs the intro fade. While the cutscene starts, Update
 * keeps the screen black until its video is playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class SceneHandler : MonoBehaviour
{
	[SerializeField]
	private AudioMixerSnapshot snapshot;

	[SerializeField]
	private string newPlayerSkin;

	[SerializeField]
	public CutsceneTrigger startCutsceneTrigger;

	[SerializeField]
	private bool freshStart;

	[SerializeField]
	public bool hideHealth;

	private bool startingCutscene;

	private bool setTriggers;

	[Header("Autosave")]
	[SerializeField]
	private bool autoSave;

	[SerializeField]
	private bool savePos;

	[SerializeField]
	private Vector2 entryPointForSave;

	[SerializeField]
	private float entryRange;

	private void OnEnable()
	{
		SetTriggersStartPos();
		// Trigger positions are recorded even for a scene that is not active, but everything below
		// is skipped for it.
		if (FadeLoader.fl.activeScene != base.name)
		{
			return;
		}
		if (snapshot)
		{
			snapshot.TransitionTo(0f);
			Debug.Log("Set snapshot to " + snapshot.name);
		}
		FadeLoader.fl.hideHealth = hideHealth;
		if (GameMaster.Instance.health)
		{
			GameMaster.Instance.health.gameObject.SetActive(!hideHealth);
			if (!hideHealth)
			{
				GameMaster.Instance.health.SetupHearts();
			}
		}
		if (newPlayerSkin.Length > 0)
		{
			NewPlayer.Instance.GetComponentInChildren<Spine.Unity.SkeletonAnimation>().skeleton.SetSkin((Spine.Skin)null);
			NewPlayer.Instance.GetComponentInChildren<Spine.Unity.SkeletonAnimation>().skeleton.SetSkin(newPlayerSkin);
		}
		if (startCutsceneTrigger)
		{
			StartCoroutine(CutsceneCheck());
		}
		PlayerStats.LoadSceneSaveables();
		// Autosaves only when the player is within entryRange of the entry point. Squared values
		// are compared, so a range of 2 accepts a squared distance under 4.
		if (autoSave && ((Vector2)NewPlayer.Instance.transform.position - entryPointForSave).sqrMagnitude < entryRange * entryRange)
		{
			SaveGame(savePos);
		}
	}

	private void SetTriggersStartPos()
	{
		if (!setTriggers)
		{
			Trigger[] triggers = base.gameObject.GetComponentsInChildren<Trigger>(true);
			for (int i = 0; i < triggers.Length; i++)
			{
				triggers[i].SetStartPos();
			}
			setTriggers = true;
		}
	}

	private IEnumerator CutsceneCheck()
	{
		// The screen is kept black while loading from a save is still in progress.
		FadeLoader.fl.fader.color = Color.black;
		while (LoadScene.loadFromSave)
		{
			yield return null;
		}
		// The cutscene plays only if its trigger is not already recorded in the player's stats.
		if (!PlayerStats.FindTrigger(startCutsceneTrigger))
		{
			startingCutscene = true;
			NewPlayer.Instance.disabled = true;
			AudioPool.stopNewSounds = true;
			startCutsceneTrigger.TriggerCutscene(hideHealth);
			if (freshStart)
			{
				// On a fresh start, the player's cosmetics are hidden five seconds after the
				// cutscene begins.
				Invoke("NoCosmetics", 5f);
			}
		}
		else
		{
			FadeLoader.StartIntroFade();
		}
	}

	private void NoCosmetics()
	{
		if (freshStart)
		{
			NewPlayer.Instance.GetComponent<PlayerCosmetics>().HideAll();
		}
	}

	private void Update()
	{
		if (startingCutscene)
		{
			FadeLoader.fl.fader.color = Color.black;
			if (startCutsceneTrigger.videoPlayer.isPlaying)
			{
				startingCutscene = false;
			}
		}
	}

	/// <summary>
	/// When the position is saved, the scene name and the player's current position become the
	/// previous save point.
	/// </summary>
	private void SaveGame(bool savePosition)
	{
		if (savePosition)
		{
			PlayerStats.Instance.prevSavePoint.Set(base.name, NewPlayer.Instance.transform.position);
		}
	}
}
