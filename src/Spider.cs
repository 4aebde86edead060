/*
 * Spider enemy AI that alternates random move and stop periods, jumps at targets the area probe
 * finds, and reacts to hits by freezing and being knocked back. ApplyMovement switches between
 * moving and stopping using lastMovementTime and movementToggleTime, and cancels steps toward a
 * side whose probe is false. TriggerDown runs on landing and clears the hit and attack state.
 * After a hit, maxSpeed drops to hitMaxSpeed until a landing after invincibility ends.
 */
using UnityEngine;

public class Spider : EnemyBase {

    [Header("Spider AI")]
    [SerializeField] private float hitMagnitude = 12f;
    [SerializeField] private bool canAttack = true;
    [SerializeField] private float movementToggleTime = 0.5f;
    [SerializeField] private float minMovementTime = 0.1f;
    [SerializeField] private float maxMovementTime = 0.5f;
    [SerializeField] private float minStopTime = 0.5f;
    [SerializeField] private float maxStopTime = 1f;
    private float minIgnore = 0.5f, maxIgnore = 2f;
    private bool isMoving, gettingHit;
    private float lastMovementTime;
    private float ignoreTimer;
    private float ignoreDuration;
    private float defaultMaxSpeed, hitMaxSpeed;

    private bool onGround;
    [SerializeField] private AudioClip jumpSound;

    protected override void CreateProbes() {
        // Add basic probes
        AddProbe(Vector2.zero, Vector2.left, Probe.Type.Left, true, 0.1f, false);
        AddProbe(Vector2.zero, Vector2.right, Probe.Type.Right, true, 0.1f, false);
        AddProbe(Vector2.zero, new Vector2(-2, -1), Probe.Type.Left, false, 2f, true);
        AddProbe(Vector2.zero, new Vector2(2, -1), Probe.Type.Right, false, 2f, true);
        AddProbe(Vector2.zero, Vector2.down, Probe.Type.Down, false, 0.25f, false);
        AddProbe(Vector2.zero, Vector2.up, Probe.Type.Up, false, 0f, false);

        // Add attack probe
        if(canAttack) {
            // The area probe exists only when canAttack is set at probe creation.
            AddAreaProbe(Vector2.zero, 5, false);
        }

        defaultMaxSpeed = maxSpeed;
        // With the default hitMagnitude of 12, hitMaxSpeed is 6.
        hitMaxSpeed = hitMagnitude / 2;

    }

    protected override void Update() {
        // Horizontal input is zeroed while idle, so base.Update gets no leftover movement.
        if(!isMoving && !isAttacking) {
            currentInput.x = 0f;
        }
        base.Update();
    }
    protected override void ApplyMovement() {
        // When onGround is false, one movement step is skipped and the flag is set, so the next
        // step runs.
        if(!onGround) {
            onGround = true;
            return;
        }

        // If attacked, just freeze where you are for a while
        if(Time.time - iTimer < iDuration || gettingHit) {
            currentInput = Vector2.zero;
            return;
        }

        // If we've been either stopped or moving enough
        // Then randomly decide what to do (move/stop)
        if(Time.time - lastMovementTime > movementToggleTime && !isAttacking) {
            isMoving = !isMoving;

            if(isMoving) {
                // The same field holds the length of both move and stop periods, drawn from the
                // matching range each time the state switches.
                movementToggleTime = Random.Range(minMovementTime, maxMovementTime);

                bool left = GetProbe(Probe.Type.Left);
                bool right = GetProbe(Probe.Type.Right);

                // Move in a random or forced direction
                if(left == right)
                    currentInput.x = Random.Range(0, 2) * 2 - 1;
                else
                    currentInput.x = (left ? -1 : 0) + (right ? 1 : 0);
            } else {
                movementToggleTime = Random.Range(minStopTime, maxStopTime);
                currentInput.x = 0f;
            }

            lastMovementTime = Time.time;
        }

        // If you want to move off of a ledge
        // Let's make sure you're safe off of it
        if( (!GetProbe(Probe.Type.Left) && currentInput.x < 0) ||
        (!GetProbe(Probe.Type.Right) && currentInput.x > 0) ) {
            if(!isAttacking) {
                currentInput.x = 0f;
                // Zeroing the period makes the next step's toggle check pass at once, ending the
                // move.
                movementToggleTime = 0;
            }
        }

        if(isMoving || isAttacking)
            base.ApplyMovement();

    }

    protected override void TriggerLeft() {
        ScreenBox sb = CameraMovement.c.active;
        // At or past the left edge of the active screen box, the left probe is forced false, so
        // the ledge check stops leftward movement.
        if(transform.position.x <= sb.transform.position.x - sb.width / 2) {
            SetProbe(Probe.Type.Left, false);
            return;
        }


    }
    protected override void TriggerRight() {
        ScreenBox sb = CameraMovement.c.active;
        if(transform.position.x >= sb.transform.position.x + sb.width / 2) {
            SetProbe(Probe.Type.Right, false);
            return;
        }
    }

    protected override void TriggerAttack() {
        // No attack while ignoring or moving. Otherwise 60 percent of triggers start an ignore
        // period of 0.5 to 2 seconds instead.
        if(Time.time - ignoreTimer < ignoreDuration || isMoving)
            return;

        if(Random.value > 0.4f) {
            ignoreTimer = Time.time;
            ignoreDuration = Random.Range(minIgnore, maxIgnore);
            return;
        }
        base.TriggerAttack();
    }

    protected override void GetHit(PhysicsBase pb, Collider2D hit) {

        gettingHit = true;
        maxSpeed = hitMaxSpeed;
        // Knockback pushes away from the player. Example with fixedDeltaTime 0.02 and hitMagnitude
        // 12: x is ±0.24 and y is 0.08, added after the base knockback.
        float impulse = Mathf.Sign(transform.position.x - NewPlayer.Instance.transform.position.x) * Time.fixedDeltaTime;
        impulse *= hitMagnitude;
        base.GetHit(pb, hit);
        AddImpulse(new Vector2(impulse, Mathf.Abs(impulse) / 3), false);
    }

    protected override void Attack(Vector2 target) {
        if(Time.time - iTimer < iDuration || gettingHit)
            return;

        if(jumpSound)
            AudioPool.PlayOneShot(jumpSound);
        // The jump input is y 15 and x ±3 toward the target's side.
        currentInput.y = 15;
        currentInput.x = Mathf.Sign(target.x - transform.position.x) * 3;
        anim.SetBool("Jumping", true);
    }

    protected override void TriggerDown() {
        if(!isAttacking)
            anim.SetBool("Jumping", false);

        onGround = true;
        gettingHit = false;
        if(Time.time - iTimer > iDuration)
            maxSpeed = defaultMaxSpeed;

        // An attack ends only on a landing at least attackReadyTime plus 0.25 seconds after
        // attackStart. Resetting lastMovementTime starts a fresh period.
        if(isAttacking && Time.time - attackStart > attackReadyTime + 0.25f) {
            lastMovementTime = Time.time;
            currentInput.x = 0;
            isAttacking = false;
        }
    }

}
