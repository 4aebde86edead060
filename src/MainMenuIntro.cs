/*
 * Plays the main menu intro on a timed sequence: the two ambience loops fade in, then the music
 * loop, and then the menu object is activated. Outro fades those loops out again using the same
 * keys Start passed to PlayLoop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuIntro : MonoBehaviour
{
    [SerializeField] private GameObject mainMenuObj;
    [SerializeField] private float soundDelay;
    [SerializeField] private float menuDelay;

    [Header("Audio")]
    [SerializeField] private AudioClip music;
    [SerializeField] private float musicVol;
    [SerializeField] private AudioClip ambience1;
    [SerializeField] private float amb1Vol;
    [SerializeField] private AudioClip ambience2;
    [SerializeField] private float amb2Vol;

    [Header("")]
    [SerializeField] private float fadeInTime;
    [SerializeField] private float fadeOutTime;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(soundDelay / 2);

        
        AudioPool.PlayLoop(ambience2, "ambience2", 0, amb2Vol, fadeInTime);
        AudioPool.PlayLoop(ambience1, "ambience1", 0, amb1Vol, fadeInTime);

        yield return new WaitForSeconds(soundDelay / 2);
        AudioPool.PlayLoop(music, "music", 0, musicVol, fadeInTime);

        // The waits add up, so the menu appears menuDelay seconds after start. With soundDelay 2
        // and menuDelay 5, the ambience starts at 1 s, the music at 2 s and the menu at 5 s.
        yield return new WaitForSeconds(menuDelay - soundDelay);
        mainMenuObj.SetActive(true);
        yield break;
    }

    public void Outro()
    {
        AudioPool.StopLoop("music", fadeOutTime);
        AudioPool.StopLoop("ambience1", fadeOutTime);
        AudioPool.StopLoop("ambience2", fadeOutTime);
    }
}
