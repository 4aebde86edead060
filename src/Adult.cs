/*
 * An enemy that notices the player through an area probe, waits through an alarm delay, then runs
 * at them and starts timed attacks when close. TriggerAttack sets seePlayer and trackingPlayer
 * when the player is within sightHeight vertically. Update fires the notice trigger once and,
 * after alarmTime, decides whether to keep running. ApplyMovement chases only after that delay and
 * never during an attack. ChasePlayer picks the input direction, flips the sprite and hands off to
 * base movement. StopRunning resets all sighting state, so the next sighting starts the alarm
 * again.
 */
using UnityEngine;
using UnityEngine.Audio;

public class Adult : EnemyBase {
    [Header("Adult Values")]
    [SerializeField]
    private GameObject attackBox;
    public AudioClip clashSound;

    private const string NOTICE = "Notice";
    private const string RUNNING = "Running";
    private const string RUNTYPE = "RunType";
    private const string ATTACK = "Attack";
    private const float alarmTime = 1.1f;
    /// <summary>
    /// Compared with a squared distance, so 6 means about 2.45 units.
    /// </summary>
    private const float attackDistance = 6f;
    private const float attackDuration = 1.29f;
    private const float deflectForce = 3f;
    private const float yHitOffset = 1.5f;
    private const float stopRunningAt = 10f;
    /// <summary>
    /// A value of -1 means the player has not been noticed yet.
    /// </summary>
    private float alarmed = -1f;
    private float faceDir = -1f;
    private float sightHeight = 1f;
    private bool seePlayer;
    private bool trackingPlayer;
    private float defaultXScale;

    protected override void CreateProbes() {
        AddProbe(Vector2.zero, Vector2.left, Probe.Type.Left, true, 0.1f, false);
        AddProbe(Vector2.zero, Vector2.right, Probe.Type.Right, true, 0.1f, false);
        AddAreaProbe(Vector2.zero, 8f, false);
        defaultXScale = transform.localScale.x;
    }

    protected override void OnEnable() {
        base.OnEnable();
        // Clears any chase left over from an earlier activation.
        if (seePlayer) {
            StopRunning();
        }
        ZeroVelocity();
    }

    private void OnDisable() {
        ResetAttack();
        StopRunning();
    }

    private void ResetAttack() {
        attackBox.SetActive(false);
        isAttacking = false;
    }

    protected override void Update() {
        if (isAttacking) {
            RunAttack();
        }

        if (seePlayer) {
            if (alarmed < 0f) {
                anim.SetTrigger(NOTICE);
                alarmed = Time.time;
            } else if (Time.time - alarmed > alarmTime) {
                CheckStillSee();
            }
        }
        base.Update();
    }

    private void CheckStillSee() {
        // Leaving the vertical sight band only stops tracking; the enemy keeps running in its
        // facing direction.
        if (Mathf.Abs(NewPlayer.Instance.transform.position.y - transform.position.y) > sightHeight) {
            StopSeeing();
        }
        // Running stops in two cases. The first is when the enemy is not tracking and the player
        // is more than stopRunningAt away horizontally. The second is when the enemy is within
        // 0.25 of the bound it faces.
        if (!trackingPlayer && Mathf.Abs(NewPlayer.Instance.transform.position.x - transform.position.x) > stopRunningAt ||
            (transform.position.x - boundsMin.x < 0.25f && faceDir < 0f) ||
            (boundsMax.x - transform.position.x < 0.25f && faceDir > 0f)) {
            StopRunning();
        }
    }

    private void RunAttack() {
        if (Time.time - attackStart > attackDuration) {
            isAttacking = false;
        }
    }

    protected override void ApplyMovement() {
        if (isAttacking) {
            return;
        }
        if (seePlayer && Time.time - alarmed > alarmTime) {
            ChasePlayer();
        }
    }

    private void ChasePlayer() {
        bool left = GetProbe(Probe.Type.Left);
        bool right = GetProbe(Probe.Type.Right);
        float x = NewPlayer.Instance.transform.position.x - transform.position.x;
        float dist = ((Vector2)NewPlayer.Instance.transform.position - (Vector2)transform.position).sqrMagnitude;
        // Without tracking, the enemy keeps its current heading instead of turning toward the
        // player.
        if (!trackingPlayer) {
            x = faceDir;
        }
        faceDir = Mathf.Sign(x);
        // Squared distance: a player 2 units away gives 4 and starts an attack; at 3 units it
        // gives 9 and does not.
        if (dist < attackDistance && !isAttacking) {
            isAttacking = true;
            attackStart = Time.time;
            anim.SetTrigger(ATTACK);
        }
        // The enemy moves only if the probe on the side it heads toward is set; otherwise tracking
        // drops and no base movement runs this step.
        if (left && x < 0f) {
            currentInput.x = -1f;
        } else if (right && x > 0f) {
            currentInput.x = 1f;
        } else {
            StopSeeing();
            return;
        }
        transform.localScale = new Vector3(defaultXScale * faceDir, transform.localScale.y, transform.localScale.z);
        // A run variant of 0, 1 or 2 is picked only when it goes from standing to running.
        if (prevInput.x == 0f && currentInput.x != 0f) {
            anim.SetInteger(RUNTYPE, Random.Range(0, 3));
            anim.SetBool(RUNNING, true);
        }
        base.ApplyMovement();
    }

    private void StopSeeing() {
        trackingPlayer = false;
    }

    private void StopRunning() {
        if (!anim) {
            return;
        }
        seePlayer = false;
        trackingPlayer = false;
        currentInput.x = 0f;
        alarmed = -1f;
        if (anim) {
            anim.SetBool(RUNNING, false);
        }
    }

    protected override void TriggerLeft() {
        ScreenBox sb = CameraMovement.c.active;
        // Clears the left probe at or past the active screen box's left edge, so ChasePlayer will
        // not move further left while it stays cleared.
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
        if (seePlayer) {
            return;
        }
        if (Mathf.Abs(NewPlayer.Instance.transform.position.y - transform.position.y) < sightHeight) {
            seePlayer = true;
            trackingPlayer = true;
        }
    }

    private void Deflect(PhysicsBase pb) {
        if (clashSound) {
            AudioPool.PlayOneShot(clashSound);
        }
        Vector2 dir = (pb.transform.position - transform.position).normalized * deflectForce;
        // The normalized direction times 3 has y at most 3, so this clamp raises y to 5.
        dir.y = Mathf.Clamp(dir.y, 5f, 10f);
        // Cancels the current velocity before adding the deflection, so the result does not depend
        // on prior motion.
        pb.AddImpulse(-pb.velocity, false);
        pb.AddImpulse(dir * Time.fixedDeltaTime, false);
        NewPlayer.Instance.outOfControl = true;
    }
}
