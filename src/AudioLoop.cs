/*
 * On activation, starts a looping sound through AudioPool unless a required Breakable is assigned
 * and disabled. StopLoop ends the loop under the same name.
 */
using UnityEngine;

public class AudioLoop : Trigger {
    [SerializeField] AudioClip sound;
    [SerializeField] string soundName;
    [SerializeField] bool unique;
    [SerializeField] float startVol;
    [SerializeField] float endVol;
    [SerializeField] float transitionTime;
    [SerializeField] bool is3D;
    [SerializeField] Breakable requiredBreakableToPlay;
    [SerializeField] bool useEffects = true;

    protected override void Activate() {
        // An unassigned breakable sets no condition; an assigned one must still be enabled.
        if (requiredBreakableToPlay == null || (requiredBreakableToPlay && requiredBreakableToPlay.enabled)) {
            AudioPool.PlayLoop(sound, GetSoundName(), startVol, endVol, transitionTime, true, 1, useEffects, is3D, transform, triggerRange);
        }
    }

    string GetSoundName() {
        if (unique) {
            // Appending the instance ID keeps each copy's loop separate, and StopLoop builds the
            // same name to stop it.
            return soundName + gameObject.GetInstanceID();
        }
        return soundName;
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.green;
        base.OnDrawGizmos();
    }

    public void StopLoop() {
        AudioPool.StopLoop(GetSoundName());
    }
}
