/*
 * A JellyBee whose target position is pinned to (170, 80) each physics step.
 */
using UnityEngine;
using UnityEngine.Audio;

public class JellyBoyssa : JellyBee {
    protected override void FixedUpdate() {
        targetPos = new Vector2(170f, 80f);
        base.FixedUpdate();
    }
}
