/*
 * An enemy that switches between walking and resting for random durations, and sometimes jumps at
 * the player. ApplyMovement acts only when onGround is set. TriggerDown sets it, and Update clears
 * it after the base update. A call that finds it clear sets it and skips movement. Walking
 * direction is random when both side probes agree; otherwise the enemy heads toward the side whose
 * probe is set. TriggerAttack ignores the player for a random time in about 60% of calls, and
 * Attack launches a jump toward the target.
 */
using UnityEngine;

public class EasyGuy : EnemyBase {
    [SerializeField]
    private float movementToggleTime = 0.5f; // 0 means full time rest (stop walking 50% of frames)
    [SerializeField]
    private float minMovementTime = 0.1f;
    [SerializeField]
    private float maxMovementTime = 0.5f;
    [SerializeField]
    private float minStopTime = 0.5f;
    [SerializeField]
    private float maxStopTime = 1f;
    [SerializeField]
    private AudioClip jumpSound;
    private float minIgnore = 0.5f;
    private float maxIgnore = 2f;
    private bool isMoving;

    private float lastMovementTime;
    private float ignoreTimer;
    private float ignoreDuration;
    private bool onGround;

    protected override void CreateProbes() {
        AddProbe(Vector2.zero, Vector2.left, Probe.Type.Left, true, 0.1f, false);
        AddProbe(Vector2.zero, Vector2.right, Probe.Type.Right, true, 0.1f, false);
        AddProbe(Vector2.zero, Vector2.down, Probe.Type.Down, false, 0.25f, false);
        AddProbe(Vector2.zero, Vector2.up, Probe.Type.Up, false);
    }

    protected override void Update() {
        if (!isMoving && !isAttacking) {
            // Resting without attacking zeroes horizontal input every frame.
            currentInput.x = 0f;
        }
        base.Update();
        onGround = false;
    }

    protected override void ApplyMovement() {
        if (!onGround) {
            onGround = true;
            return;
        }
        // After the current duration ends, the state flips and a new duration is drawn from the
        // walk or stop range.
        if (Time.time - lastMovementTime > movementToggleTime && !isAttacking) {
            isMoving = !isMoving;
            if (isMoving) {
                movementToggleTime = Random.Range(minMovementTime, maxMovementTime);
                bool left = GetProbe(Probe.Type.Left);
                bool right = GetProbe(Probe.Type.Right);
                if (left == right) {
                    // Random.Range(0, 2) yields 0 or 1, mapped to -1 or 1.
                    currentInput.x = Random.Range(0, 2) * 2f - 1f;
                } else {
                    // Left set and right clear gives -1 + 0 = -1.
                    currentInput.x = (left ? -1f : 0f) + (right ? 1f : 0f);
                }
            } else {
                movementToggleTime = Random.Range(minStopTime, maxStopTime);
                currentInput.x = 0f;
            }
            lastMovementTime = Time.time;
        }
        if (isMoving || isAttacking) {
            base.ApplyMovement();
        }
    }

    protected override void TriggerLeft() {
        ScreenBox sb = CameraMovement.c.active;
        if (transform.position.x <= sb.transform.position.x - sb.width / 2f) {
            SetProbe(Probe.Type.Left, false);
        }
    }

    protected override void TriggerRight() {
        ScreenBox sb = CameraMovement.c.active;
        if (transform.position.x >= sb.transform.position.x + sb.width / 2f) {
            SetProbe(Probe.Type.Right, false);
        }
    }

    protected override void TriggerAttack() {
        // No attack starts inside an ignore window or while walking.
        if (Time.time - ignoreTimer < ignoreDuration || isMoving) {
            return;
        }
        // About 60% of the time the player is ignored for 0.5 to 2 seconds.
        if (Random.value > 0.4f) {
            ignoreTimer = Time.time;
            ignoreDuration = Random.Range(minIgnore, maxIgnore);
        } else {
            base.TriggerAttack();
        }
    }

    protected override void Attack(Vector2 target) {
        if (jumpSound) {
            AudioPool.PlayOneShot(jumpSound);
        }
        // Jump input is 15 upward and 3 sideways toward the target.
        currentInput.y = 15f;
        currentInput.x = Mathf.Sign(target.x - transform.position.x) * 3f;
        anim.SetBool("Jumping", true);
    }

    protected override void TriggerDown() {
        if (!isAttacking) {
            anim.SetBool("Jumping", false);
        }
        // Marks the enemy grounded so the next ApplyMovement runs its walking logic.
        onGround = true;
        base.TriggerDown();
    }
}
