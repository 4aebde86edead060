/*
 * Plays footstep, jump and land sounds from the StepperLibrary preset chosen by stepperType, using
 * the preset at index 5 instead whenever the player is in water; slide sounds always use
 * stepperType. TriggerStep runs any subscribers of stepActions. Volumes are copied into vols at
 * Start, so later changes take effect only where vols is rebuilt, as Mute does.
 */
using System;
using UnityEngine;
public class Stepper : MonoBehaviour
{
    public delegate void StepDelegate();
    public StepDelegate stepActions;
    [SerializeField]
    private float stepVol = 1f,
                  jumpVol = 1f,
                  landVol = 1f;
    [HideInInspector]
    public int stepperType;
    private float[] vols;
    private StepperLibrary sl;
    [HideInInspector]
    public bool slippery;

    [HideInInspector]
    private float slidePitchMin = .75f;
    [HideInInspector]
    private float slidePitchMax = 1.2f;
    [HideInInspector]
    public Transform jumpPoint;
    [HideInInspector]
    public Vector2 bestJump = Vector2.one;
    [HideInInspector]
    public float jumpThreshold;

    private void Start()
    {
        vols = new float[] {stepVol, jumpVol, landVol};
        sl = StepperLibrary.sl;
    }
    public void AdvanceSound(Soundtype t)
    {
        if (!sl) {
            sl = StepperLibrary.sl;
        }
        // No step sounds while a scene is loading.
        if (FadeLoader.fl.isLoading) {
            return;
        }
        AudioClip clip;
        if (t.Equals(Soundtype.step)) {
            clip = sl.stepperPresets[(NewPlayer.Instance.inWater) ? 5 : stepperType].RandomStepSound();
        } else if (t.Equals(Soundtype.jump)) {
            clip = sl.stepperPresets[(NewPlayer.Instance.inWater) ? 5 : stepperType].RandomJumpSound();
        } else if (t.Equals(Soundtype.land)) {
            clip = sl.stepperPresets[(NewPlayer.Instance.inWater) ? 5 : stepperType].RandomLandSound();
        } else {
            clip = sl.stepperPresets[(NewPlayer.Instance.inWater) ? 5 : stepperType].RandomStepSound();
        }
        // vols is indexed by the Soundtype value, so it must fall within 0 to 2 in the order step,
        // jump, land; pitch is random between 0.7 and 1.1.
        AudioPool.PlayOneShot(clip, vols[(int)t], UnityEngine.Random.Range(0.7f, 1.1f));
    }

    public void TriggerStep()
    {
        if (stepActions != null) {
            stepActions();
        }
    }

    public void PlaySlideSound(float input)
    {
        if (!sl || !sl.stepperPresets[stepperType].slideSound) {
            return;
        }
        // Input 0 gives pitch 0.75, 1 gives 1.2 and 0.5 gives 0.975; input is also passed as two
        // more loop arguments.
        float extraPitch = slidePitchMin + ((slidePitchMax - slidePitchMin) * input);
        AudioPool.PlayLoop(sl.stepperPresets[stepperType].slideSound, "Sliding", input, input, 0f, true, extraPitch, true);
    }

    public void StopSlideSound()
    {
        if (!sl || !sl.stepperPresets[stepperType].slideSound) {
            return;
        }
        // Stops the loop by the same "Sliding" key PlaySlideSound uses.
        AudioPool.StopLoop("Sliding");
    }

    public void Mute()
    {
        stepVol = 0f;
        jumpVol = 0f;
        landVol = 0f;
        // vols holds copies of the values, so it is rebuilt for the mute to take effect.
        vols = new float[] {stepVol, jumpVol, landVol};
    }
}
