/*
 * Keeps the list of pylons and the sound index they share; Increase and Decrease move the index by
 * one within 0 to maxSounds.
 */
using UnityEngine;
public class PylonHandler : MonoBehaviour
{
    public int soundIndex = 0;
    public int maxSounds = 3;
    public Pylon[] pylons;

    public void Increase()
    {
        if (soundIndex < maxSounds) {
            soundIndex++;
        }
    }
    public void Decrease()
    {
        if (soundIndex > 0) {
            soundIndex--;
        }
    }
    public bool Complete()
    {
        for (int i = 0; i < pylons.Length; ++i) {
            if (pylons[i].on) {
                return false;
            }
        }
        return true;
    }
}
