/*
 * A hittable radio that steps through nine sounds. Hits inside the invulnerability window are
 * ignored. Each accepted hit stops all sounds, plays the sound for the current index and advances
 * the index. When the index equals correctSound, a coroutine waits correctDelay and then fires the
 * trigger on JellyBeeAnimation, unless another hit cancels it first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellySpeedController : Attackable
{
    public Moving_Platform[] Jellies;
    BossAnimatorFunctions SoundPlayer;
    [SerializeField]Animator radioAnimator;

    int speedIndex;

    Coroutine correctRoutine;
    [Header("Correct Sound")]
    [SerializeField]int correctSound;
    [SerializeField]float correctDelay;

    AnimationTrigger animTrigger;
    protected override void Start()
    {
        SoundPlayer = GetComponent<BossAnimatorFunctions>();
        kinematic = true;
        base.Start();
    }

    protected override void GetHit(PhysicsBase pb, Collider2D hit)
    {
        // iTimer and iDuration come from the base class; a hit within iDuration of the last
        // accepted hit returns early.
        if (Time.time - iTimer < iDuration)
            return;
        IncSound();
        RemoveSwing();
        Invoke("Recover", iDuration);
        iTimer = Time.time;
    }

    void IncSound()
    {
        radioAnimator.SetTrigger("Hit");
        SoundPlayer.StopAllSounds();
        // Any new hit cancels a pending correct-sound wait, so the trigger fires only if no
        // further hit lands during correctDelay.
        if(correctRoutine != null)
        {
            StopCoroutine(correctRoutine);
            correctRoutine = null;
        }
        switch (speedIndex)
        {
            case 0:
                SoundPlayer.PlaySound1();
                break;
            case 1:
                SoundPlayer.PlaySound2();
                break;
            case 2:
                SoundPlayer.PlaySound3();
                break;
            case 3:
                SoundPlayer.PlaySound4();
                break;
            case 4:
                SoundPlayer.PlaySound5();
                break;
            case 5:
                SoundPlayer.PlaySound6();
                break;
            case 6:
                SoundPlayer.PlaySound7();
                break;
            case 7:
                SoundPlayer.PlaySound8();
                break;
            case 8:
                SoundPlayer.PlaySound9();
                break;
        }
        if(speedIndex == correctSound)
        {
            if (correctRoutine != null)
                StopCoroutine(correctRoutine);
            correctRoutine = StartCoroutine(PlayedCorrectSoundCo());
        }
        // The index wraps through 0–8; for example, index 8 becomes 9 % 9 = 0.
        speedIndex = ++speedIndex % 9;
    }

    IEnumerator PlayedCorrectSoundCo()
    {
        GameObject animGO = GameObject.Find("JellyBeeAnimation");
        // The found trigger is cached, and the scene search repeats only while nothing is cached.
        if (null != animGO && !animTrigger)
        {
            animTrigger = animGO.GetComponent<AnimationTrigger>();
        }

        if (!animTrigger)
        {
            yield break;
        }

        if (animTrigger.gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(correctDelay);
            if (correctRoutine != null)
            {
                animTrigger.TriggerAnimation(false);
            }
            correctRoutine = null;
            yield break;
        }
    }
}
