/*
 * Plays one sound on activation. With is3D set it is placed at this transform within range;
 * otherwise it is non-positional, with no transform and zero range.
 */
using UnityEngine;

public class AudioOneShot : Trigger {
    [SerializeField] AudioClip sound;
    [SerializeField] float volume;
    [SerializeField] bool is3D;
    [SerializeField] float range = 5;
    [SerializeField] bool useEffects = true;
    protected override void Activate() {
        if (is3D) {
            AudioPool.PlayOneShot(sound, volume, 1, useEffects, true, transform, range);
        } else {
            AudioPool.PlayOneShot(sound, volume, 1, useEffects, false, null, 0);
        }
    }

    void OnDrawGizmos() {
        Gizmos.color = new Color(0, .5f, 0);
        base.OnDrawGizmos();
    }
}
