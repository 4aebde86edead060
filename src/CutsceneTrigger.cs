/*
 * Plays a full-screen video cutscene. It is armed by TriggerCutscene, by a held "cutscene" item,
 * or by player contact when playerActivated is set. RunCutscene fades to black, plays the prepared
 * video with subtitles and fades out near its end. It then swaps activateObject and disableObject,
 * restores the camera effects and health UI, and returns control to the player. On enable, a
 * trigger already saved applies the same end state without playing the video.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Video;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

[RequireComponent(typeof(Subtitles))]
public class CutsceneTrigger : Trigger
{
    float fadeTime = 1;
    [SerializeField] public VideoPlayer videoPlayer;
    [SerializeField] GameObject disableObject;
    [SerializeField] BloomOptimized bloomCameraEffect;
    [SerializeField] VignetteAndChromaticAberration vignetteCameraEffect;
    [SerializeField] ColorCorrectionRamp colorCorrectionEffect;
    [SerializeField] GameObject activateObject;
    [SerializeField] bool playerActivated;
    bool activating;
    [SerializeField] bool wakePlayerAfter;
    [SerializeField] Transition transition;
    bool hideHealthUI;
    Subtitles subs;

    public void Start()
    {
        // The count includes this component. The result decides in OnEnable whether a saved
        // trigger disables only this component or the whole GameObject.
        if(gameObject.GetComponents(typeof(MonoBehaviour)).Length > 1)
        {
            isVisual = true;
        }
        videoPlayer.time = 0.0f;
        videoPlayer.gameObject.SetActive(false);
        subs = GetComponent<Subtitles>();
    }

    public void TriggerCutscene(bool hideHealth = false)
    {
        activating = true;
        hideHealthUI = hideHealth;
    }

    public override void OnEnable()
    {
        if (refresh < TriggerRefresh.OneTime && PlayerStats.FindTrigger(this))
        {
            if (!isVisual)
                gameObject.SetActive(false);
            else
                enabled = false;
            if (activateObject)
                activateObject.SetActive(true);
            if (disableObject)
                disableObject.SetActive(false);
            GameMaster.Instance.playingCutscene = false;
            FadeLoader.RefreshScreenTriggers();
        }
    }

    protected override bool CheckForActivate()
    {
        if (playerActivated)
            return base.CheckForActivate();
        return activating || PlayerStats.Instance.GetItem("cutscene");
    }

    protected override void Activate()
    {
        activating = false;
        PlayerStats.Instance.RemoveItem("cutscene");
        // The coroutine is hosted on FadeLoader, so it keeps running even if this GameObject is
        // deactivated in the meantime.
        FadeLoader.fl.StartCoroutine(RunCutscene());
    }

    public IEnumerator RunCutscene()
    {
        AudioPool.StopAllLoops(fadeTime);
        videoPlayer.GetComponent<AudioSource>().volume = AudioPool.effectsVolume;
        GameMaster.Instance.playingCutscene = true;
        NewPlayer.Instance.disabled = true;
        // Fades only when the screen is not already mostly black (alpha under 0.5). Either way,
        // the screen is then forced fully black.
        if (FadeLoader.fl.fader.color.a < .5f)
            yield return FadeLoader.FadeToCoroutine(false, fadeTime, Color.black);
        FadeLoader.fl.fader.color = Color.black;
        videoPlayer.gameObject.SetActive(true);
        videoPlayer.Prepare();
        // Polls each frame until Prepare finishes, so that playback and the clip length are ready.
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }
        // When hideHealthUI is false, the health display is hidden during the video and shown
        // again afterwards. When it is true, the display is left alone.
        if (!hideHealthUI)
            GameMaster.Instance.health.gameObject.SetActive(false);
        EnableCameraEffects(false);
        videoPlayer.Play();
        GameMaster.StartSubtitles(videoPlayer, subs.subDict);
        yield return FadeLoader.FadeToCoroutine(true, fadeTime, Color.black);

        // Waits the clip length minus one fade, so the fade-out ends as the video does. For
        // example, a 10 s clip with fadeTime 1 waits 9 s.
        yield return new WaitForSeconds((float)videoPlayer.clip.length - fadeTime);
        yield return FadeLoader.FadeToCoroutine(false, fadeTime, Color.black);
        videoPlayer.gameObject.SetActive(false);
        yield return new WaitForSeconds(.25f);
        if (activateObject)
            activateObject.SetActive(true);
        if (disableObject)
            disableObject.SetActive(false);
        EnableCameraEffects(true);
        if(!hideHealthUI)
            GameMaster.Instance.health.gameObject.SetActive(true);
        if (wakePlayerAfter && !transition)
            NewPlayer.Instance.anim.WakeUp();
        else
            NewPlayer.Instance.disabled = false;
        GameMaster.Instance.playingCutscene = false;
        FadeLoader.RefreshScreenTriggers();
        // With a transition, new sounds stay blocked and the transition is moved onto the player.
        // Without one, sounds are unblocked and the screen fades back in.
        if (transition)
        {
            AudioPool.stopNewSounds = true;
            transition.transform.position = NewPlayer.Instance.transform.position;
        }
        else
        {
            AudioPool.stopNewSounds = false;
            yield return FadeLoader.FadeToCoroutine(true, fadeTime, Color.black);
        }
        yield break;
    }

    public void EnableCameraEffects(bool enableEffect)
    {
        if (bloomCameraEffect) bloomCameraEffect.enabled = enableEffect;
        if (vignetteCameraEffect) vignetteCameraEffect.enabled = enableEffect;
        if (colorCorrectionEffect) colorCorrectionEffect.enabled = enableEffect;
    }
}
