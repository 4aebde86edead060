/*
 * Runs a coin that, when launched, jumps up with a random impulse and bounces on whatever contacts
 * the physics base reports. After maxBounces it stops physics, floats up and hovers. Start records
 * a spawn point, and OnEnable teleports the coin back there on every later enable, with a weaker
 * bounce. Update fires the collect animator trigger near the player. CollectCoin gives the reward
 * once, guarded by the sprite renderer's enabled flag.
 */
using UnityEngine;

public class Coin : PhysicsBase {
    private const string COLLECT = "collect";

    [Header("Coin")]
    [SerializeField] private bool inScene;
    public Sprite image;
    public Transform spawnParticleEffect;
    public Transform bounceParticleEffect;
    public Transform collectParticleEffect;
    public AudioClip spawnSound;
    public AudioClip bounceSound;
    public AudioClip collectSound;
    [SerializeField] private GameObject trailParticles;
    private Animator anim;
    [SerializeField] public bool launchOnAwake;

    private int maxBounces;
    private int totalBounces;
    private float keyTime;
    private float bounceForce = 15;
    private float bounceDiminish = 5;
    private float respawnBounceForce = 5;
    private float sitFor = 0.5f;
    private float floatSpeed = 1;
    private float hoverSpeed = 2f;
    private float yCenter = 0.5f;
    private float yVariance = 0.25f;
    private Vector3 target;
    private bool reachedCenter;

    private bool hasSpawned;
    private bool respawned;
    private Vector3 spawnPoint;

    private SpriteRenderer sr;


    protected override void Start() {
        base.Start();
        anim = GetComponent<Animator>();
        // Starts the grace window that FixedUpdate measures from before it counts a contact as a
        // bounce.
        keyTime = Time.time;
        maxBounces = 3;

        if (launchOnAwake) {
            // Horizontal kick is -3 to 3 and vertical 8 to 13, scaled by fixedDeltaTime like every
            // impulse in this class.
            AddImpulse(new Vector2(Random.Range(-3f, 3f), Random.Range(8f, 13f)) * Time.fixedDeltaTime);

            if (spawnParticleEffect) {
                CreateEffect(spawnParticleEffect);
            }
            if (spawnSound) {
                AudioPool.SimpleOneShot3D(spawnSound, 1f, transform, 8);
            }
            // A launched coin respawns 2 units above where it appeared. A placed coin respawns
            // exactly where it started.
            spawnPoint = transform.position + Vector3.up * 2f;
        } else {
            spawnPoint = transform.position;
        }

        hasSpawned = true;
        sr = GetComponent<SpriteRenderer>();
    }

    private void OnEnable() {
        // The first enable comes before Start, so hasSpawned is still false and nothing resets.
        // Later enables restart at force 5, so the bounces give 0, 0, 0 instead of 10, 5, 0.
        if (hasSpawned) {
            respawned = true;
            reachedCenter = false;
            totalBounces = 0;
            keyTime = Time.time;
            bounceForce = respawnBounceForce;

            Teleport(spawnPoint);
        }
    }
    
    protected override void Update() {
        // Collection is possible only after the first bounce, unless the coin is marked inScene.
        if (totalBounces > 0 || inScene) {
            // Squared XY distance under 2.5 means within about 1.58 units. The sr.enabled check
            // stops re-triggering once CollectCoin hides the sprite.
            bool nextToPlayer = ((Vector2)(transform.position - NewPlayer.Instance.transform.position)).sqrMagnitude < 2.5f && sr.enabled;

            if (nextToPlayer) {
                anim.SetTrigger(COLLECT);
            }
        }
        // When bouncing is done, base.Update is skipped and position is driven here. A launched
        // coin waits sitFor (0.5 s), then glides at floatSpeed until it is within 0.01 of
        // target.y, then hovers.
        if (totalBounces >= maxBounces) {
            if (Time.time - keyTime > sitFor && !reachedCenter && launchOnAwake) {
                transform.position = Vector3.MoveTowards(transform.position, target, floatSpeed * Time.deltaTime);
                if (Mathf.Abs(transform.position.y - target.y) < 0.01f) {
                    reachedCenter = true;
                    keyTime = Time.time;
                }
            } else if (reachedCenter || !launchOnAwake) {
                // Height is target.y plus sin((now - keyTime) * 2) * 0.25, a swing of ±0.25 units
                // with a period of about 3.14 s. A non-launched coin skips the glide and hovers at
                // once.
                transform.position = target + new Vector3(0, Mathf.Sin((Time.time - keyTime) * hoverSpeed) * yVariance);
            }
        } else {
            base.Update();
        }
    }

    protected override void FixedUpdate() {
        // Skipping the physics step leaves Update in sole control of position after the last
        // bounce.
        if (totalBounces >= maxBounces) {
            return;
        }

        base.FixedUpdate();

        if (respawned) {
            // A respawned coin has its horizontal velocity zeroed every step, so it falls and
            // bounces straight.
            velocity.x = 0;
        }
        // The 0.2 second delay keeps the launch contact from counting as a bounce. Force starts at
        // 15 and drops by 5 each bounce, so 10, 5 and then 0, never below 0.
        if (cols.Count > 0 && Time.time - keyTime > 0.2f) {
            bounceForce = Mathf.Max(0f, bounceForce - bounceDiminish);
            AddImpulse(colNormals[0].normalized * bounceForce * Time.fixedDeltaTime);
            if (bounceParticleEffect) {
                CreateEffect(bounceParticleEffect);
            }
            if (bounceSound) {
                AudioPool.SimpleOneShot3D(bounceSound, 1f, transform, 8);
            }
            totalBounces++;
            // On the third bounce (maxBounces is 3), keyTime restarts for the sitFor wait and the
            // float target is set 0.5 units above the landing spot.
            if (totalBounces >= maxBounces) {
                keyTime = Time.time;
                target = transform.position + Vector3.up * yCenter;
            }
        }
    }

    private void CollectCoin() {
        //if the coin isn't disabled, do the effects
        if (sr.enabled) {
            trailParticles.SetActive(false);
            sr.enabled = false;
            if (collectSound) {
                AudioPool.PlayOneShot(collectSound, Random.Range(0.8f, 1f), Random.Range(0.6f, 1.1f));
            }
            PlayerStats.Instance.coins++;
            GameMaster.Instance.SetCoinsUI();
            NewPlayer.Instance.anim.CollectEffect();
        }
        // Runs on every call, even after the reward was given.
        if (GetComponent<DialogueParser>() != null) {
            GetComponent<DialogueParser>().EnterDialogue(null);
        }
    }

    private void DestroyCoin() {
        Destroy(gameObject);
    }

    private void CreateEffect(Transform particle) {
        // The spawned effect instance is destroyed 3 seconds later.
        Destroy(Instantiate(particle, transform.position, Quaternion.identity).gameObject, 3);
    }
}
