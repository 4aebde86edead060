using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using UnityEngine;

/// <summary>
/// The player: reads InputHandler each frame and moves through PhysicsBase. Velocities are
/// displacements per fixed step, so speeds and forces below are per second and scaled by
/// fixedDeltaTime when applied.
/// </summary>
public class NewPlayer : PhysicsBase, IWaterable {

    const string ENEMY = "Enemy";
    const string ATTACK = "Attack";
    const string HURT = "Hurt";

    public delegate void PlayerDelegate();
    public PlayerDelegate onHealthChange;
    public PlayerDelegate onMaxHealthChange;
    public PlayerDelegate onDeath;

    public static NewPlayer Instance { get; private set; }

    public bool disabled;
    public bool awake = true;
    public bool giveFinalSong;

    [Header("Abilities")]
    public bool hasSword;
    public bool swordSharpened;
    public bool hasGauntlets;
    public bool hasSkateBoard;
    public bool hasGlider;

    public bool onSkateboard;
    public bool onGlider;
    public bool onTether;
    public Transform tether;

    [Header("Movement")]
    public float runForce = 1f;                     //Added to x velocity each step while input is held
    public float jumpForce = 15f;                   //Upward speed of a jump, set as velocity.y * fixedDeltaTime
    public float swimForce = 6f;
    public float skateSpeed = 8f;
    public float skateFriction = 0.05f;
    public float glideMaxFall = 2f;
    public float waterGravityScale = 0.35f;
    public float waterMaxFall = 3f;
    public float throwForce = 10f;

    [Header("Attack")]
    public Transform swingBox;                      //Child on layer "Swing", active only while attacking
    public GameObject pushbox;                      //Child collider on layer "PushBox"
    public float attackTime = 0.15f;               //Shorter than the hit delays of levers (0.2 s) and pylons (0.3 s)

    [Header("Health")]
    public float invulnTime = 1.5f;
    public float deathFloatUpSpeed = 2f;
    public float deathFadeOut = 2f;
    public float deathFadeIn = 1f;

    [Header("Sounds")]
    public AudioClip[] jumpSound;
    public AudioClip[] attackSounds;
    public AudioClip dieSound, getUpSound, wakeUpSound, spawnSound, cutVine;

    public List<GemLockScreenChange> gemLocks = new List<GemLockScreenChange>();

    public PlayerAnimator anim { get; private set; }
    public Stepper step;

    public int health { get; private set; }
    private int p_maxHealth = 4;
    /// <summary>
    /// Setting it fires onMaxHealthChange, so HealthHandler follows changes made from anywhere.
    /// </summary>
    public int maxHealth {
        get {
            return p_maxHealth;
        }
        set {
            p_maxHealth = value;
            health = Mathf.Min(health, value);
            if (onMaxHealthChange != null) onMaxHealthChange();
        }
    }

    private float invulnEnd = 0;
    public bool invulnerable {
        get {
            return Time.time < invulnEnd;
        }
    }

    private bool p_outOfControl;
    private float outOfControlStart;
    private float outOfControlEnd;
    /// <summary>
    /// Control comes back on landing, or when the time given to ThrowPlayer runs out.
    /// </summary>
    public bool outOfControl {
        get {
            return p_outOfControl;
        }
        set {
            p_outOfControl = value;
            outOfControlStart = Time.time;
            outOfControlEnd = float.MaxValue;
        }
    }

    public int dir { get; private set; }            //Current input direction: -1, 0 or 1
    public int faceDir { get; private set; } = 1;
    public bool jumping { get; private set; }
    public bool wasJumping { get; private set; }    //Whether the last landing came from a jump
    public bool isAttacking { get; private set; }
    public bool attackingDown { get; private set; }
    public bool inWater { get; private set; }
    public bool isSkating {
        get {
            return onSkateboard && OnGround();
        }
    }

    private float moveInput;
    private bool jumpHeld;
    private bool wasGrounded = true;
    private float attackStart;
    private Vector3 swingOffset;

    private float baseMaxSpeed;
    private float baseFriction;
    private float baseMaxFall;
    private Vector2 baseGravity;

    private BloomOptimized bloom;
    private float bloomThreshold;
    private float bloomIntensity;

    private void Awake() {
        // The player persists across loads; a copy brought by a later scene destroys itself.
        if (Instance && Instance != this) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        anim = GetComponentInChildren<PlayerAnimator>();
        health = maxHealth;
        // Always subscribed, so FadeLoader's death handling runs even with no boss listening.
        onDeath += Revive;

        swingOffset = swingBox.localPosition;
        swingBox.gameObject.SetActive(false);
    }

    protected override void Start() {
        // Enemies are passed through but still reported to CollideWith, where they hurt.
        mask = mask | 1 << LayerMask.NameToLayer(ENEMY);
        ignoreLayers = ignoreLayers | 1 << LayerMask.NameToLayer(ENEMY);
        base.Start();

        baseMaxSpeed = maxSpeed;
        baseFriction = friction;
        baseMaxFall = maxFall;
        baseGravity = persistentForce;

        SetActivator(transform, true);
    }

    protected override void Update() {
        base.Update();
        if (GameMaster.Instance.isPaused) {
            return;
        }

        if (isAttacking && Time.time - attackStart > attackTime) {
            EndAttack();
        }

        if (disabled || outOfControl || PlayerStats.inDialogue) {
            moveInput = 0;
            dir = 0;
            jumpHeld = false;
            return;
        }

        moveInput = InputHandler.GetAxis(Axis.Horizontal);
        dir = moveInput > 0 ? 1 : (moveInput < 0 ? -1 : 0);
        // Facing is held during a swing so the swing box stays on the side it opened.
        if (dir != 0 && !isAttacking) {
            faceDir = dir;
        }

        jumpHeld = InputHandler.GetButton(Button.Jump, ButtonState.State);
        if (InputHandler.GetButton(Button.Jump, ButtonState.Down)) {
            Jump();
        }
        if (InputHandler.GetButton(Button.Attack, ButtonState.Down)) {
            Attack();
        }
        if (hasSkateBoard && InputHandler.GetButton(Button.Skateboard, ButtonState.Down)) {
            ToggleSkateboard();
        }
    }

    protected override void FixedUpdate() {
        if (GameMaster.Instance.isPaused) {
            return;
        }

        UpdateGlider();
        SetMovementValues();

        if (moveInput != 0) {
            velocity.x += moveInput * runForce * Time.fixedDeltaTime;
        }

        base.FixedUpdate();

        bool grounded = OnGround();
        if (grounded) {
            if (outOfControl && Time.time - outOfControlStart > 0.2f) {
                p_outOfControl = false;
            }

            Stepper s = GroundStepper();
            if (!wasGrounded || (s && s != step)) {
                wasJumping = jumping;
                jumping = false;
                if (!wasGrounded) {
                    anim.HandleLanding();
                }
                if (s) {
                    step = s;
                    s.TriggerStep();
                }
            }
        }
        wasGrounded = grounded;

        if (outOfControl && Time.time > outOfControlEnd) {
            p_outOfControl = false;
        }
        if (onTether) {
            jumping = false;
        }
    }

    public bool OnGround() {
        return groundNormal != Vector2.zero;
    }

    /// <summary>
    /// Each surface carries its own Stepper; bounce pads and elevators hook stepActions on theirs.
    /// </summary>
    private Stepper GroundStepper() {
        for (int i = 0; i < cols.Count; i++) {
            if (colNormals[i].y > 0.5f) {
                Stepper s = cols[i].GetComponentInParent<Stepper>();
                if (s) return s;
            }
        }
        return null;
    }

    private void SetMovementValues() {
        maxSpeed = onSkateboard ? skateSpeed : baseMaxSpeed;
        friction = onSkateboard ? skateFriction : baseFriction;
        persistentForce = inWater ? baseGravity * waterGravityScale : baseGravity;
        if (inWater) {
            maxFall = waterMaxFall;
        } else if (onGlider) {
            maxFall = glideMaxFall;
        } else {
            maxFall = baseMaxFall;
        }
    }

    private void Jump() {
        if (onTether) {
            tether.GetComponent<ChainNode>().DetachPlayer();
            if (GameMaster.Instance.vineJump) AudioPool.PlayOneShot(GameMaster.Instance.vineJump);
        } else if (!inWater && (!OnGround() || jumping)) {
            return;
        }
        velocity.y = (inWater ? swimForce : jumpForce) * Time.fixedDeltaTime;
        jumping = true;
    }

    /// <summary>
    /// The glider opens while jump is held on the way down and closes on release or on landing.
    /// </summary>
    private void UpdateGlider() {
        if (onGlider) {
            if (!jumpHeld || OnGround() || onTether || inWater) {
                SetGlider(false);
            }
        } else if (hasGlider && jumpHeld && velocity.y < 0 && !OnGround() && !onTether && !inWater) {
            SetGlider(true);
        }
    }

    private void SetGlider(bool open) {
        onGlider = open;
        AudioClip clip = open ? GameMaster.Instance.umbrellaOpen : GameMaster.Instance.umbrellaClose;
        if (clip) AudioPool.PlayOneShot(clip);
        if (open) {
            anim.PlayAnim(0, "SailStart", "Sail");
        }
    }

    private void ToggleSkateboard() {
        if (onTether || inWater) {
            return;
        }
        onSkateboard = !onSkateboard;
        if (!onSkateboard) {
            anim.PlayAnim(0, "UnequipSkateboard");
        }
    }

    private void Attack() {
        if (!hasSword || isAttacking) {
            return;
        }
        isAttacking = true;
        attackStart = Time.time;
        attackingDown = !OnGround() && InputHandler.GetAxis(Axis.Vertical) < 0;
        if (attackingDown) {
            swingBox.localPosition = new Vector3(0, -Mathf.Abs(swingOffset.x), swingOffset.z);
        } else {
            swingBox.localPosition = new Vector3(Mathf.Abs(swingOffset.x) * faceDir, swingOffset.y, swingOffset.z);
        }
        swingBox.gameObject.SetActive(true);
        anim.PlayAnim(1, ATTACK);
    }

    public void EndAttack() {
        isAttacking = false;
        attackingDown = false;
        swingBox.gameObject.SetActive(false);
    }

    public void ForceJump(float force) {
        velocity.y = force * Time.fixedDeltaTime;
        jumping = true;
    }

    /// <summary>
    /// Knocks the player up and away from a point, out of control for the given seconds or until
    /// landing.
    /// </summary>
    public void ThrowPlayer(Vector2 from, float time) {
        Vector2 throwDir = new Vector2(Mathf.Sign(transform.position.x - from.x), 1f).normalized;
        ZeroVelocity();
        AddImpulse(throwDir * throwForce * Time.fixedDeltaTime, true);
        outOfControl = true;
        outOfControlEnd = Time.time + time;
    }

    public void StopMovementModifiers() {
        onSkateboard = false;
        if (onGlider) SetGlider(false);
        velocity.x = 0;
    }

    protected override void CollideWith(PhysicsBase pb, Collider2D hit) {
        if (hit.gameObject.layer == LayerMask.NameToLayer(ENEMY)) {
            if (!invulnerable && !disabled && health > 0) {
                EnemyBase enemy = pb as EnemyBase;
                ThrowPlayer(hit.transform.position, 0.3f);
                Hurt(enemy ? enemy.damage : 1);
            }
            return;
        }
        base.CollideWith(pb, hit);
    }

    //Vines: the down ray stops taking one-way platforms while swinging
    public void RemovePlatform() {
        SetGroundCasts(false);
    }

    public void AddPlatform() {
        SetGroundCasts(true);
    }

    private void SetGroundCasts(bool isGround) {
        for (int i = 0; i < groundVals.Count; i++) {
            raycasters[groundVals[i]].SetAsGround(isGround);
        }
    }

    public void EnterWater() {
        inWater = true;
        onSkateboard = false;
        if (onGlider) SetGlider(false);
    }

    public void ExitWater() {
        inWater = false;
    }

    public void SetInvuln(float time) {
        invulnEnd = Time.time + time;
    }

    public void Heal(int amount) {
        health = Mathf.Min(health + amount, maxHealth);
        if (onHealthChange != null) onHealthChange();
    }

    public void Hurt(int damage) {
        if (invulnerable || health <= 0) {
            return;
        }
        health = Mathf.Max(0, health - damage);
        PlayerStats.Instance.hasTakenDamage = true;
        GameMaster.GetHurt();
        if (onHealthChange != null) onHealthChange();

        if (health <= 0) {
            Die();
            return;
        }
        SetInvuln(invulnTime);
        anim.PlayAnim(1, HURT);
    }

    /// <summary>
    /// Kinematic while FadeLoader floats the body up; FadeLoader clears it after the teleport to
    /// the save point, and calls onDeath (Revive) on the way.
    /// </summary>
    private void Die() {
        EndAttack();
        if (tether) {
            tether.GetComponent<ChainNode>().DetachPlayer();
        }
        StopMovementModifiers();
        disabled = true;
        ZeroVelocity();
        kinematic = true;
        anim.DieAnimation();
        PlayerStats.Instance.hasDied = true;
        FadeLoader.HardLoad(PlayerStats.Instance.prevSavePoint.scene, PlayerStats.Instance.prevSavePoint.pos, deathFadeOut, deathFadeIn);
    }

    /// <summary>
    /// FadeLoader calls onDeath on every load, so health is only refilled after a death.
    /// </summary>
    private void Revive() {
        if (health > 0) {
            return;
        }
        health = maxHealth;
        if (onHealthChange != null) onHealthChange();
        if (bloom) {
            bloom.threshold = bloomThreshold;
            bloom.intensity = bloomIntensity;
        }
    }

    public void GetBloomPresets() {
        bloom = Camera.main.GetComponent<BloomOptimized>();
        if (bloom) {
            bloomThreshold = bloom.threshold;
            bloomIntensity = bloom.intensity;
        }
    }
}
