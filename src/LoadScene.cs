/*
 * Switches scenes through an intermediate loading scene. Load stores the request in static fields,
 * clears or strips the current objects, then loads the scene named LoadScene. That scene's
 * component picks up the target in Start and loads it asynchronously. Update fills a progress bar,
 * fades it out, and only then lets the target activate. With preserved objects, it restores the
 * HUD and player.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity;
using Feelings;

public class LoadScene : MonoBehaviour {
	private AsyncOperation async;
	[SerializeField] private Transform progress;
    private Image progressImage;
	public static bool loadFromSave;
	public static bool loadToMain;
	public static bool preserveObjects;
	public static bool hasLoaded{ get; private set; }
	private float xScale;
	private bool finishedBar = false;
	private bool finishedLoad = false;
	private float fadeOutDelay = .75f;
	private float fadeOutDuration = 1f;
	private float fadeOutStart = -1f;

    /// <summary>
    /// Hand-off from Load to the next Start; Start clears it once the async load has begun.
    /// </summary>
    private static string sceneToLoad = string.Empty;

	private void Start(){
		async = SceneManager.LoadSceneAsync(sceneToLoad);
		// Held back so the new scene only appears after the bar has faded; Update sets it true.
		async.allowSceneActivation = false;
		xScale = progress.localScale.x;
		progress.localScale = new Vector3 (0, progress.localScale.y, 1);
        progressImage = progress.GetComponent<Image>();
        if (preserveObjects) {
			GameMaster.Instance.health.gameObject.SetActive (false);
			FadeLoader.fl.fader.gameObject.SetActive (false);
			GameMaster.Instance.pauseMenu.SetActive (false);
		}
        sceneToLoad = string.Empty;
	}

	private void Update(){
		// With activation withheld, Unity's async progress stops at 0.9, so 0.9 counts as fully
		// loaded.
		if(async.progress >= 0.9f){
			finishedBar = true;
		}
		// Target width is progress scaled so 0.9 means full: progress 0.45 gives half of xScale.
		// Each frame it moves by at most xScale times deltaTime, so a full bar takes at least one
		// second.
		progress.localScale = new Vector3(Mathf.MoveTowards(progress.localScale.x, xScale * Mathf.Clamp01(async.progress / 0.9f), xScale * Time.deltaTime), progress.localScale.y, 1);
		if(finishedBar && !finishedLoad){
			if(fadeOutStart < 0){
				// fadeOutStart starts at -1 and is set only once. Until the 0.75 s delay passes,
				// the ratio is negative and clamps to 0, so alpha stays 1.
				fadeOutStart = Time.time + fadeOutDelay;
			}
			// Example: 0.5 s after fadeOutStart, alpha = 1 - 0.5 = 0.5.
			float a = 1 - Mathf.Clamp01((Time.time - fadeOutStart) / fadeOutDuration);
			SetA(a);
			if((Time.time - fadeOutStart) > fadeOutDuration){
				loadToMain = false;
				finishedLoad = true;
				async.allowSceneActivation = true;
				// Only preserved objects survive the scene change, so only they need re-enabling
				// and setup.
				if(preserveObjects){
					GameMaster.Instance.health.gameObject.SetActive (true);
					FadeLoader.fl.fader.gameObject.SetActive (true);
					AudioPool.stopNewSounds = false;
					if (FadeLoader.fl.playWakeUpSequence) {
						GameMaster.Instance.health.Reset ();
						NewPlayer.Instance.anim.WakeUp ();
					} else {
						NewPlayer.Instance.disabled = false;
					}
					FadeLoader.StartIntroFade ();
					FadeLoader.fl.isLoading = false;
					if(Bird.Instance){
						FadeLoader.ActivateBirdTrail(true);
					}
					FinalLoading ();
				}
			}
		}
	}

	private void SetA(float a){
		progressImage.color = new Color (progressImage.color.r, progressImage.color.g, progressImage.color.b, a);
	}

	public static void Load(string scene, bool fromSave = false, bool preserve = false, bool toMain = false){
		hasLoaded = true;
		preserveObjects = preserve;
        sceneToLoad = scene;
		loadFromSave = fromSave;
		loadToMain = toMain;
		if(!preserveObjects){
			// Without preserve, every GameObject found is destroyed before the switch.
			GameObject[] objects = FindObjectsOfType<GameObject> ();
			foreach (GameObject go in objects) {
				Destroy (go);
			}
		}else if(NewPlayer.Instance){
			NewPlayer.Instance.RemoveAllTethers ();
			NewPlayer.Instance.onGlider = false;
			NewPlayer.Instance.onSkateboard = false;
			if(Bird.Instance && Bird.Instance.free){
				FadeLoader.ActivateBirdTrail (false);
				Bird.Instance.transform.position = Vector3.one * -9001;
			}
			// Player and a free bird are moved to the same distant fixed position before the
			// switch.
			NewPlayer.Instance.Teleport (Vector3.one * -9001);
		}
		SceneManager.LoadScene ("LoadScene");
	}

	private void FinalLoading(){
		if (NewPlayer.Instance.onDeath != null) {
			if (FadeLoader.fl.playWakeUpSequence || NewPlayer.Instance.health <= 0) {
				NewPlayer.Instance.anim.WakeUp ();
			}
		}
		NewPlayer.Instance.kinematic = false;
		NewPlayer.Instance.ForceFixed ();
		FadeLoader.RefreshSceneTriggers ();
		if (FadeLoader.fl.onLoad != null) {
			FadeLoader.fl.onLoad.Invoke ();
		}
		CameraMovement.c.camset.disabled = false;
		// Control returns here only when no hard-load routine exists and no wake-up sequence
		// plays.
		if(FadeLoader.fl.hardLoadRoutine == null && !FadeLoader.fl.playWakeUpSequence){
			NewPlayer.Instance.disabled = false;
		}
		if(NewPlayer.Instance.giveFinalSong){
			NewPlayer.Instance.giveFinalSong = false;
			PlayerStats.Instance.songCollection [4] = true;
			PlayerStats.Instance.songsLearned++;
		}
	}
}
