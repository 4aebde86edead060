/*
 * Simulates a ball that spins its Art child to match horizontal travel and hops away from attacks.
 * It also throws the player back when the player's pushbox presses it against something on its
 * opposite side. A bounce-back strips "PushBox" from every raycaster mask and rolls the ball
 * toward the player until ResetWallBool, invoked later, restores the mask and clears
 * bouncingOffWall. Attacks likewise mask out attackLayer for 0.25 s.
 */
using UnityEngine;

public class SquishyBall : Attackable {
    [SerializeField] private AudioClip bounceBackSound;
    [SerializeField] private AudioClip[] hitSounds;
    protected Transform art;
    protected Bouncer bouncer;
    public float playerDrag;
    private Vector2 prevPos;
    protected SpriteRenderer sr;
    private float pX;
    private float pY;

    [Header("Squishy Ball")]
    [SerializeField] private bool bouncy = true;
    [SerializeField] private float bounceBackForce = 15f;
    [SerializeField] private float hitForce = 20f;
    private float mainRollSpeed = 3f;
    /// <summary>
    /// Negative means no bounce-back is active. Otherwise it holds the roll-back speed factor.
    /// </summary>
    private float bouncingOffWall = -1f;
    private int rayCount = 8;

    protected override void Start() {
        art = transform.Find("Art");
        bouncer = GetComponentInChildren<Bouncer>();
        sr = art.GetComponent<SpriteRenderer>();
        if (sr) {
            SetSpriteVals();
        }
        SetActivator(transform, true);
        base.Start();
    }

    protected virtual void OnEnable() {
        SetActivator(transform, true);
    }

    protected virtual void OnDisable() {
        SetActivator(transform, false);
    }

    protected virtual void OnDestroy() {
        SetActivator(transform, false);
    }

    /// <summary>
    /// With rayCount 8 the loop runs for i 0 to 3, giving angles 90, 135, 180 and 225 plus their
    /// opposites: eight rays 45° apart. Unity's approximate vector equality flags only the
    /// straight-down ray, despite cos 90° rounding.
    /// </summary>
    protected override void SetRaycasts() {
        for (int i = 0; i < rayCount / 2f; i++) {
            float rad = (90 + 360f / rayCount * i) * Mathf.Deg2Rad;

            Vector2 pushDir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));

            AddRaycaster(Vector2.zero, pushDir, mask, pushDir == Vector2.down);
            AddRaycaster(Vector2.zero, -pushDir, mask, -pushDir == Vector2.down);
        }
    }

    protected override void Update() {
        base.Update();

        float circumference = Mathf.PI * box.x;

        if (velocity.x != 0) {
            // The turn is distance / (π · box.x) · 360, negated for rightward motion. For example,
            // box.x 1 and a move of 0.157 turns 18° clockwise.
            art.localEulerAngles = new Vector3(0, 0, art.localEulerAngles.z + Mathf.Abs(prevPos.x - transform.position.x) / circumference * 360 * -Mathf.Sign(velocity.x));
            if (sr) {
                AdjustForOffset();
            }
        }

        prevPos = transform.position;
    }

    private void SetSpriteVals() {
        // These are the pivot's offset from the sprite centre as fractions of its size, e.g. 0 and
        // 0 for a centred pivot.
        pX = sr.sprite.pivot.x / sr.sprite.rect.width - 0.5f;
        pY = sr.sprite.pivot.y / sr.sprite.rect.height - 0.5f;
    }

    public void AdjustForOffset() {
        if (!sr) {
            return;
        }

        float rotRad = art.localEulerAngles.z * Mathf.Deg2Rad;
        // Rotates (pX, pY) by the art's current angle, so the art's local position follows the
        // pivot offset as it spins.
        float newX = Mathf.Sin(rotRad) * -pY + Mathf.Cos(rotRad) * pX;
        float newY = Mathf.Cos(rotRad) * pY + Mathf.Sin(rotRad) * pX;
        art.localPosition = new Vector3(newX, newY, 0);
    }

    protected override void FixedUpdate() {
        if (bouncingOffWall < 0) {
            bool turnAround = false;
            
            // The player's pushbox index in cols matches its entry in colNormals.
            int hitIndex = cols.IndexOf(NewPlayer.Instance.pushbox.GetComponent<Collider2D>());
            if (hitIndex > -1) {
                Vector2 colNor = colNormals[hitIndex];
                for (int i = 0; i < colNormals.Count; i++) {
                    // A contact normal more than 170° from the pushbox's means the ball is
                    // squeezed between the player and something opposite. Base physics still runs
                    // exactly once per step on every path.
                    if (Mathf.Abs(Vector2.Angle(colNor, colNormals[i])) > 170) {
                        turnAround = true;

                        // A bouncy ball throws at full strength and rolls back at speed 1.
                        // Otherwise strength is 0.75 and roll-back 0.15.
                        TriggerBounceBack(bouncy ? 1f : 0.75f, bouncy ? 1f : 0.15f);

                        base.FixedUpdate();
                        break;
                    }
                }
            }

            if (!turnAround) {
                base.FixedUpdate();
            }
        } else {
            base.FixedUpdate();
        }

        if (bouncingOffWall >= 0) {
            // At 50 Hz a bouncy roll is 0.02 · 1 · 3 = 0.06, times the x part of the direction
            // toward the player. velocity.y is capped at 0, so the ball cannot rise while rolling.
            float roll = Time.fixedDeltaTime * bouncingOffWall * mainRollSpeed;
            velocity.x = ((Vector2)(NewPlayer.Instance.transform.position - transform.position).normalized * roll).x;
            velocity.y = Mathf.Min(velocity.y, 0);
        }
    }

    protected virtual void TriggerBounceBack(float modifier = 1f, float rollBackSpeed = 1f) {
        bouncingOffWall = rollBackSpeed;
        NewPlayer.Instance.outOfControl = true;

        AudioPool.PlayLoop(bounceBackSound, "bounceBackSound");
        float force = Time.fixedDeltaTime * bounceBackForce * modifier;
        // Direction is (±1 toward the player, 0.5) normalised, about (0.894, 0.447). Its y part,
        // 6.7·dt at modifier 1, stays under the 10·dt clamp.
        Vector2 dir = new Vector2((Mathf.Sign(NewPlayer.Instance.transform.position.x - transform.position.x)), 0.5f).normalized * force;
        dir.y = Mathf.Clamp(dir.y, 0, 10 * Time.fixedDeltaTime);
        NewPlayer.Instance.AddImpulse(-NewPlayer.Instance.velocity, true);
        // The player's velocity is cancelled first, then the throw is applied with modifier
        // counted twice, so a non-bouncy throw is 0.5625 of full.
        NewPlayer.Instance.AddImpulse(dir * modifier, true);

        foreach (Raycaster ray in raycasters) {
            ray.RemoveFromMask("PushBox");
        }
        // The delay is 15/40 = 0.375 s at modifier 1, or about 0.28 s for a non-bouncy ball.
        Invoke("ResetWallBool", bounceBackForce / 40f * modifier);
    }

    private void ResetWallBool() {
        bouncingOffWall = -1f;
        foreach (Raycaster ray in raycasters) {
            ray.AddToMask("PushBox");
        }
    }

    protected override void CollideWith(PhysicsBase pb, Collider2D hit) {
        //if it's an attackable
        if (hit.gameObject.layer == LayerMask.NameToLayer(attackLayer)) {
            GetHit(pb, hit);
        } else if (pb is NewPlayer) {
            PushBack(pb);
        }

        // Default collision handling runs after either branch.
        DefaultCollision(pb, hit);
    }

    protected override void GetHit(PhysicsBase pb, Collider2D hit) {
        foreach (Raycaster ray in raycasters) {
            // Masking out attackLayer ignores further attack contacts until ResetAttackLayer runs
            // 0.25 s later.
            ray.RemoveFromMask(attackLayer);
        }
        //boing em
        Vector2 force = (transform.position - pb.transform.position).normalized;
        force = (force + pb.velocity).normalized;
        // Lifts the direction to at least 0.5 up, taking the same amount off x. For example (1, 0)
        // gives diff 0.5 and becomes (0.5, 0.5) before scaling by hitForce · dt.
        float diff = Mathf.Max(0, 0.5f - force.y);
        force.y = Mathf.Clamp(force.y + diff, 0.5f, 0.75f);
        force.x -= diff;
        force *= hitForce * Time.fixedDeltaTime;
        AddImpulse(force);

        if (bouncy) {
            // Plays only if the array is non-empty and its first clip is set.
            if (hitSounds.Length > 0 && hitSounds[0]) {
                AudioPool.PlayOneShot(hitSounds[Random.Range(0, hitSounds.Length)], 0.5f, 1f);
            }

            GetComponent<Squisher>().Bounce();
        }

        Invoke("ResetAttackLayer", 0.25f);
    }

    private void ResetAttackLayer() {
        foreach (Raycaster ray in raycasters) {
            ray.AddToMask(attackLayer);
        }
    }

    protected virtual void PushBack(PhysicsBase pb) {
        // Impulse is the pusher's x velocity times -playerDrag, e.g. vx 2 with playerDrag 0.3
        // gives -0.6.
        float newXForce = pb.velocity.x * -playerDrag;
        pb.AddImpulse(new Vector2(newXForce, 0));
    }
}
