/*
 * A flying enemy that eases toward a point hoverHeight above the player while the player is in
 * range. The same class also serves as the missile it fires, chosen by explodeOnImpact.
 * FixedUpdate turns playerDifference into a target direction at maxSpeed and eases velocitySmooth
 * toward it. It adds a decaying knockback, hitSpeed, and stores the sum in velocity before the
 * base step. An attack fires the missile and schedules CanAttack after an idle time. As a missile
 * it faces its velocity, explodes when a short forward ray hits explosionHitMask, and ResetMissile
 * returns it to its launcher. Audio loops are keyed by instance ID, so each bee stops only its
 * own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class JellyBee : EnemyBase {
            [SerializeField]
    private AudioClip jumpSound;
        [SerializeField]
    private AudioClip chargeLoop;
        [SerializeField]
    private AudioClip shootSound;
        [SerializeField]
    private AudioClip sparkLoop;
    [SerializeField]
    private AudioClip persistentHumming;

    private float targetFloatRange = 2f;
    private float moveTime = -1f;
    private float minIdleTime = 7f;
    private float maxIdleTime = 7f;
    [SerializeField]
    private bool canAttack = true;
    protected Vector2 targetPos;
    private int dir;

    [SerializeField]
    private ParticleSystem trail;
    private ParticleSystem.EmissionModule emission;
    public BeeHive beeHive;

    [Header("Mika New Jelly Bee")]
    [SerializeField] private float hoverHeight = 1.5f;
    [SerializeField] private Vector2 velocitySmooth = Vector2.zero;
    [SerializeField] private Vector2 moveDirection = Vector2.zero;
    [SerializeField] private Vector2 velocityEasing = Vector2.zero;
    [SerializeField] private Vector2 maxSpeedRandomVariation = Vector2.zero;
    [SerializeField] private Vector2 hoverHeightRandomVariation = Vector2.zero;

    private float pVY;
    [SerializeField]
    private Vector3 playerDifference;
    [SerializeField]
    private float hitForce;
    private Vector2 hitSpeed;
    [SerializeField]
    private BoxCollider2D hurtBox;
    
    [SerializeField]
    private bool explodeOnImpact;
    [SerializeField]
    private JellyBee missile;
    [SerializeField]
    private LayerMask explosionHitMask;
    [SerializeField]
    private bool exploded;
    [SerializeField]
    private GameObject missileGraphics;
    private Transform origParent;

    protected override void Start() {
        // Per-instance random offsets, so bees in a group differ in speed and hover height.
        maxSpeed += UnityEngine.Random.Range(maxSpeedRandomVariation.x, maxSpeedRandomVariation.y);
        hoverHeight += UnityEngine.Random.Range(hoverHeightRandomVariation.x, hoverHeightRandomVariation.y);

        // Keyed by instance ID plus " Humming"; Explode and BreakObject stop the loop with the
        // same key.
        AudioPool.SimpleLoop3D(persistentHumming, GetInstanceID().ToString() + " Humming", transform, 10f);
        movementSpeed = 0.25f;
        targetPos = transform.position;
        // Random initial heading of -1 or 1.
        dir = UnityEngine.Random.Range(0, 2) * 2 - 1;
        base.Start();
    }

    private void OnDisable() {
        StopLoops();
    }

    protected override void SetRaycasts() {
        AddRaycaster(Vector2.zero, Vector2.up, mask, false);
        AddRaycaster(Vector2.zero, Vector2.down, mask, false);
        AddRaycaster(Vector2.zero, Vector2.left, mask, false);
        AddRaycaster(Vector2.zero, Vector2.right, mask, false);
    }

    protected override void CreateProbes() {
        AddAreaProbe(Vector2.zero, 5f, false);
    }

    protected override void FixedUpdate() {
        // While dialogue runs or the player is disabled, the whole physics step is skipped,
        // including the base step.
        if (PlayerStats.inDialogue || NewPlayer.Instance.disabled) {
            return;
        }

        // OBTAIN PLAYER POSITION AND CALCULATE DIFFERENCE TO BEE'S POSITIONS
        Vector3 playerPos = NewPlayer.Instance.transform.position;

        // Calculate the difference in x and y positions between the bee and the player.
        // This is used to figure out if the bee should hover above or chase the player.
        if (playerDifference.x != 0) {
            // A zero horizontal difference leaves moveDirection.x at its previous value.
            moveDirection.x = (Mathf.Sign(playerDifference.x) * maxSpeed);
        }

        if (playerDifference.y != -hoverHeight) {
            // Bee-to-player difference plus hoverHeight: with the player 1 unit above and
            // hoverHeight 1.5 the sum is 2.5, so the bee climbs at maxSpeed. The idle value of
            // -hoverHeight gives zero.
            moveDirection.y = (Mathf.Sign(playerDifference.y + hoverHeight) * maxSpeed);
        }
        else {
            moveDirection.y = (0);
        }

        // APPLY MOVEMENT BASED ON PLAYER DIFFERENCES
        if (Mathf.Abs(moveDirection.y - velocitySmooth.y) > 0.001 || Mathf.Abs(moveDirection.x - velocitySmooth.x) > 0.001) {
            // Each step closes a fraction fixedDeltaTime × easing of the gap; with easing 5 and
            // step 0.02 that is 10% per step.
            velocitySmooth += new Vector2((moveDirection.x - velocitySmooth.x) * Time.fixedDeltaTime * velocityEasing.x, (moveDirection.y - velocitySmooth.y) * Time.fixedDeltaTime * velocityEasing.y);
        }

        // SLOW DOWN THE HIT SPEED UNTIL BEE STABILISES
        if (Mathf.Abs(hitSpeed.x) > 0.001f || Mathf.Abs(hitSpeed.y) > 0.001f) {
            // Knockback loses a fixedDeltaTime share each step (2% at 0.02), decaying toward zero.
            hitSpeed -= hitSpeed * Time.fixedDeltaTime;
        }

        // APPLY FINAL VELOCITY 
        velocity = new Vector3(velocitySmooth.x + hitSpeed.x, velocitySmooth.y + hitSpeed.y, 0);

        // EXPLODE BEE IF THEY HIT GROUND 
        if (explodeOnImpact) {          
            if (HitGround()) {
                Explode();
            }
            else {
                // Faces the direction of travel: velocity (0, 1) gives 90 degrees.
                float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;

                // Apply facing direction using the 'velocity' vector 
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            }
        }

        // Updated after velocity is set, so it takes effect next step. When out of range or
        // exploded, x keeps its last direction and the vertical target settles to zero.
        if ((inRange || explodeOnImpact) && !exploded) {
            playerDifference = playerPos - transform.position;
        }
        else {
            playerDifference = new Vector3(0, -hoverHeight, 0);
        }

        base.FixedUpdate();
    }

    public void Jump() {
        anim.SetTrigger("Bounce");
        if (jumpSound) {
            AudioPool.SimpleOneShot3D(jumpSound, 1f, transform, 20f);
        }
        // With targetFloatRange 2 the factor is 1.5.
        velocity.y = -persistentForce.y * (targetFloatRange * 0.75f);
    }

    private bool CloseToBounds() {
        Vector2 pos = transform.position;
        float dist = 0.2f;
        // True when within 0.2 of the bound that dir heads toward.
        return (Mathf.Abs(pos.x - boundsMin.x) < dist && dir == -1) || (Mathf.Abs(pos.x - boundsMax.x) < dist && dir == 1);
    }

    private void Explode() {
        if (!exploded) {
            // Only the player takes damage, 1 point, if the forward ray hits them.
            if (HitGround().collider != null) {
                if (HitGround().collider.gameObject == NewPlayer.Instance.gameObject) {
                    NewPlayer.Instance.Hurt(1);
                }
            }

            if (persistentHumming) {
                AudioPool.StopLoop(GetInstanceID().ToString() + " Humming", 0.5f);
            }

            missileGraphics.SetActive(false);
            anim.SetTrigger("Explode");
            // Blocks repeat explosions and makes FixedUpdate stop tracking the player.
            exploded = true;

        }
    }

    protected override void TriggerAttack() {
        // Stamped only on the first trigger.
        if (moveTime < 0f) {
            moveTime = Time.time;
        }

        if (canAttack) {
            base.TriggerAttack();
            if (chargeLoop) {
                AudioPool.SimpleLoop3D(chargeLoop, GetInstanceID().ToString() + " Charge", transform, 20f);
            }
        }
    }

    protected override void Attack(Vector2 target) {
        anim.SetBool("Sparking", true);
        if (chargeLoop) {
            AudioPool.StopLoop(GetInstanceID().ToString() + " Charge");
        }

        if (sparkLoop) {
            AudioPool.SimpleLoop3D(sparkLoop, GetInstanceID().ToString() + " Spark", transform, 20f);
        }

        canAttack = false;
        RemoveSwing();
        AudioPool.PlayOneShot(shootSound);
        ShootMissile();
        EndElectrify();
    }  

    private void EndElectrify() {
        isAttacking = false;
        anim.SetBool("Sparking", false);
        StopLoops();
        Recover();
        // Both idle bounds are 7, so attacking resumes after 7 seconds.
        Invoke("CanAttack", UnityEngine.Random.Range(minIdleTime, maxIdleTime));
    }

    private void CanAttack() {
        canAttack = true;
    }

    private void ShootMissile() {
        // Kinematic while moved; both stored positions match the launcher, so the missile starts
        // at the launcher.
        missile.kinematic = true;
        missile.prevPosition = transform.position;
        missile.nextPosition = transform.position;
        missile.gameObject.SetActive(true);
        // Kept for ResetMissile; reparenting to the launcher's parent lets the missile move
        // independently of the launcher.
        missile.origParent = base.gameObject.transform;
        missile.transform.parent = base.transform.parent;
        missile.transform.position = base.transform.position;
        missile.kinematic = false;
    }

    protected override void GetHit(PhysicsBase pb, Collider2D hit) {
        if (!explodeOnImpact) {
            // Hurt box stays off for 1 second after a hit.
            StartCoroutine(DisableHurtBox());

            // Knockback points away from the player on each axis; a zero difference on an axis
            // gives no knockback on it.
            hitSpeed = new Vector2(
                (-System.Math.Sign(playerDifference.x) * hitForce),
                (-System.Math.Sign(playerDifference.y) * hitForce)
            );

            if (isAttacking) {
                anim.SetTrigger("CancelCharge");
            }
            StopLoops();
            // Pushes input away from whatever hit it.
            currentInput.x = Mathf.Sign(transform.position.x - hit.transform.position.x);
            base.GetHit(pb, hit);
        }
        else {
            // In missile mode, any hit explodes it.
            Explode();
        }
    }

    protected override void BreakObject(Collider2D hit) {
        // Missiles are never broken this way.
        if (!explodeOnImpact) {
            if (beeHive) {
                beeHive.totalBees -= 1;
            }
            if (missile) {
                // The missile object is destroyed together with its launcher.
                Destroy(missile.gameObject);
            }
            StopLoops();
            if (GetComponent<Animator>()) {
                GetComponent<Animator>().enabled = false;
            }

            if (persistentHumming) {
                AudioPool.StopLoop(GetInstanceID().ToString() + " Humming", 0.5f);
            }
            base.BreakObject(hit);
        }
    }

    private void StopLoops() {
        if (chargeLoop) {
            AudioPool.StopLoop(GetInstanceID().ToString() + " Charge");
        }

        if (sparkLoop) {
            AudioPool.StopLoop(GetInstanceID().ToString() + " Spark");
        }
    }

    private RaycastHit2D HitGround() {
        // A 0.25-unit ray along local right, which FixedUpdate aligns with velocity.
        return Physics2D.Raycast(
            transform.position,
            (transform.rotation * Vector3.right),
            0.25f,
            explosionHitMask
        );
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(transform.position, transform.position + (transform.rotation * Vector3.right) * 0.4f);
        Gizmos.DrawSphere(transform.position, 0.025f);
    }

    /// <summary>
    /// Readies the missile for reuse: clears eased velocity and the exploded flag, shows its
    /// graphics, returns it under its launcher and deactivates it.
    /// </summary>
    private void ResetMissile() {
        velocitySmooth = Vector3.zero;
        exploded = false;
        missileGraphics.SetActive(true);
        transform.position = origParent.transform.position;
        transform.parent = origParent;
        anim.SetTrigger("Reset");
        gameObject.SetActive(false);
    }

    private IEnumerator DisableHurtBox() {
        hurtBox.enabled = false;
        yield return new WaitForSeconds(1f);
        hurtBox.enabled = true;
    }
}
