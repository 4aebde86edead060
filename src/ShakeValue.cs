/*
 * Serializable camera-shake settings. Shake assigns this instance to CameraMovement.c.currentShake
 * and sets endTime to duration seconds from now.
 */
using System;
using UnityEngine;

[Serializable]
public class ShakeValue
{
    public float force;
    public float duration;
    public float endTime;

    public void Shake()
    {
        CameraMovement.c.currentShake = this;
        endTime = Time.time + duration;
    }
}
