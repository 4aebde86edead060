/*
 * An object with health that reacts to hits by shaking the screen, showing a pooled hit particle
 * and losing health. When health reaches zero it breaks: it hides its own renderer and collider,
 * activates its child parts and launches those with a PhysicsBase outward. Start builds the
 * particle pool from a child named "Hit Particles", sets health and hides the children. OnEnable
 * then restores unbroken objects to full health at their spawn position. Particles are unparented
 * while visible and put back by a HideParticle coroutine that runs on GameMaster.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Breakable : Attackable
{
    [SerializeField] private float maxLaunchForce = 0.75f;
    [SerializeField] private float minLaunchForce = 0.25f;
    [SerializeField] public int maxHealth = 1;
    [SerializeField] protected AudioClip deathSound;
    [SerializeField] protected AudioClip deathVoice;
    [SerializeField] protected List<AudioClip> hitSounds = new List<AudioClip>();
    [SerializeField] protected AudioClip awareVoice;
    [SerializeField] protected AudioClip awareSound;
    [SerializeField] private bool disableAnimationOnDeath;
    [SerializeField] private float deathVolume = 1f;
    public ShakeValue screenShakeHit;
    public ShakeValue screenShakeDie;
    private List<GameObject> hitParticles = new List<GameObject>();
    private List<Coroutine> hitRoutines = new List<Coroutine>();
    public int health;
    protected bool isDying;
    protected Vector3 spawnPos;
    private bool init;
    public EnemyGate enemyGate;

    /// <summary>
    /// The pool holds Min(10, maxHealth) particle objects: maxHealth 3 gives 3, maxHealth 25 gives
    /// 10.
    /// </summary>
    private const int hitPoolSize = 10;
    private Transform hitPool;
    private int hitPointer;
    /// <summary>
    /// Children with this tag stay active before the break and are hidden when it happens; all
    /// other children do the opposite.
    /// </summary>
    private static string ignoredTag = "IgnoreByBreakable";
    private Vector3 defHitPos;
    [SerializeField] private RotateGameObject rotateGameObject;

    [SerializeField] private bool breakOnstart;

    [SerializeField] private AudioLoop musicLoop;

    protected override void Start()
    {
        for (int i = 0; i < hitRoutines.Count; i++) { if (hitRoutines[i] != null) { StopCoroutine(hitRoutines[i]); } }
        hitRoutines.Clear();

        if (transform.Find("Hit Particles"))
        {
            hitPool = new GameObject("HitPool").transform;
            // Tagging the pool keeps it active through the child loop below, which hides every
            // untagged child.
            hitPool.tag = ignoredTag;
            hitPool.parent = transform;
            hitPool.localPosition = Vector3.zero;
            hitParticles.Add(transform.Find("Hit Particles").gameObject);
            hitRoutines.Add(null);
            hitParticles[0].transform.parent = hitPool;
            hitParticles[0].SetActive(false);
            // The original particle becomes slot 0, and its local offset under the pool is the
            // reset point for every copy.
            defHitPos = hitParticles[0].transform.localPosition;

            for (int i = 1; i < Mathf.Min(Breakable.hitPoolSize, maxHealth); i++)
            {
                hitParticles.Add(Instantiate(hitParticles[0]));
                hitParticles[i].transform.parent = hitPool;
                hitParticles[i].transform.localPosition = defHitPos;
                hitRoutines.Add(null);
            }
        }

        // OnEnable teleports the object back to this position.
        spawnPos = transform.position;

        health = maxHealth;
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(transform.GetChild(i).tag == ignoredTag);
        }
        base.Start();
        // Breaking with its own collider as the hit makes launchDirection zero, so the parts fly
        // only by their offsets and normalAdjust.
        if (breakOnstart && gameObject.GetComponent<BoxCollider2D>())
        { BreakObject(gameObject.GetComponent<BoxCollider2D>()); }
        // Unity calls OnEnable before the first Start, so this flag keeps that first call from
        // resetting anything.
        init = true;
    }

    protected virtual void OnEnable()
    {
        if (!init) { return; }
        // A broken object (health at zero or below) stays broken when re-enabled.
        if (health > 0)
        {
            health = maxHealth;
            if (!kinematic) { Teleport(spawnPos); }
        }
    }

    public void KillObject()
    {
        if (health <= 0) { return; }
        // Health goes to zero as on a breaking hit, so a second call or a re-enable finds it
        // broken and does nothing.
        health = 0;
        BreakObject(GetComponent<BoxCollider2D>());
    }

    protected override void GetHit(PhysicsBase pb, Collider2D hit)
    {
        screenShakeHit.Shake();
        TriggerHitParticle();
        // A hit within iDuration seconds of iTimer still shakes and shows particles but costs no
        // health.
        if (Time.time - iTimer > iDuration){ health--; }

        // With maxHealth 1, the first counted hit takes health to 0 and goes straight to
        // BreakObject; isDying stops a second break.
        if (health > 0f)
        {
            PlayHitSound();
            base.GetHit(pb, hit);
            if (rotateGameObject != null)
            {
                // This compounds: after two surviving hits the speed is 16 times the start value.
                rotateGameObject.speed *= 4f;
            }
        }
        else if (!isDying) { BreakObject(hit); }
    }

    protected virtual void BreakObject(Collider2D hit)
    {
        screenShakeDie.Shake();
        if (musicLoop) { musicLoop.StopLoop(); }
        CardHolder cardHolder = GetComponent<CardHolder>();
        if (cardHolder) { cardHolder.SpawnCard(); }
        CoinHolder coinSpawner = GetComponent<CoinHolder>();
        if (coinSpawner) { coinSpawner.SpawnCoin(); }
        isDying = true;
        // Looping sounds registered under this object's instance id are stopped.
        AudioPool.StopAllLoops(GetInstanceID().ToString());
        if (deathSound) { AudioPool.PlayOneShot(deathSound, deathVolume, Random.Range(0.8f, 1.1f)); }
        if (deathVoice) { AudioPool.PlayOneShot(deathVoice, deathVolume, Random.Range(0.8f, 1.1f)); }
        // Only the horizontal offset from the hitter is used, so the extra push on the parts
        // points sideways, away from it.
        Vector2 launchDirection = new Vector2(transform.position.x - hit.transform.position.x, 0f);

        if (GetComponent<SpriteRenderer>()) { GetComponent<SpriteRenderer>().enabled = false; }
        else { GetComponent<MeshRenderer>().enabled = false; }

        if (disableAnimationOnDeath && GetComponent<Animator>()) { GetComponent<Animator>().enabled = false; }
        if (enemyGate){ enemyGate.Advance(); }
        GetComponent<BoxCollider2D>().enabled = false;

        // Once the collider is off, the raycasters also drop the "Swing" layer.
        foreach (Raycaster ray in raycasters){ ray.RemoveFromMask("Swing"); }

        // One random force is shared by every part, so all parts fly at the same strength.
        float launchForce = Random.Range(minLaunchForce, maxLaunchForce);

        // Inactive children are included (true), since the parts are hidden until now.
        foreach (Transform part in gameObject.GetComponentsInChildren(typeof(Transform), true))
        {
            if (part == transform) {continue;}
            if (part.tag == ignoredTag) { part.gameObject.SetActive(false); continue; }
            else { part.gameObject.SetActive(true); }
            PhysicsBase pb = part.GetComponent<PhysicsBase>();
            if (pb)
            {
                pb.Teleport(part.transform.position);
                // Example: a part at local (1,0) with boxOffset zero and normalAdjust (0,1) sums
                // to (1,1), about (0.71,0.71) normalized, before the small random sideways term.
                Vector2 direction = ((Vector2)part.localPosition - boxOffset).normalized +
                normalAdjust.normalized + (launchDirection.normalized * Random.Range(-0.1f, 0.25f));
                direction.Normalize();

                Vector2 force = direction * launchForce;
                pb.AddImpulse(force);
                pb.AddRotation(Random.Range(-180f, 180f));
            }
            
        }

        if (GetComponent<BreakTrigger>()) { GetComponent<BreakTrigger>().BreakObject(); }
        // Disabling the component stops its own updates.
        enabled = false;
    }

    protected virtual void PlayHitSound()
    {
        if (hitSounds.Count > 0)
        { AudioPool.PlayOneShot(hitSounds[Mathf.Clamp(maxHealth - health - 1, 0, hitSounds.Count - 1)], 1f, Random.Range(0.8f, 1.1f)); }
    }

    public virtual void TriggerHitParticle()
    {
        // Slots are used in turn. A slot that is still showing is restarted, unless the pool has
        // only one particle; then the new hit shows nothing.
        if (hitParticles.Count <= 0) { return; }
        if (hitRoutines[hitPointer] != null)
        {            
            if (hitParticles.Count < 2) { return; }
            GameMaster.Instance.StopCoroutine(hitRoutines[hitPointer]);
            hitParticles[hitPointer].SetActive(false);
        }

        // Unparenting leaves the particle where it appeared while the object moves on.
        hitParticles[hitPointer].transform.parent = null;
        hitParticles[hitPointer].SetActive(true);
        hitRoutines[hitPointer] = GameMaster.Instance.StartCoroutine(HideParticle(hitPointer, 2f));

        hitPointer = (hitPointer + 1) % hitParticles.Count;
    }
    IEnumerator HideParticle(int p, float t)
    {
        yield return new WaitForSeconds(t);
        // Once the object is broken, the unparented particle is destroyed rather than pooled,
        // since nothing will show it again.
        if (health <= 0)
        {
            Destroy(hitParticles[p]);
        }
        else
        {
            hitParticles[p].transform.parent = hitPool;
            hitParticles[p].transform.localPosition = defHitPos;
            hitParticles[p].SetActive(false);
        }
        hitRoutines[p] = null;
    }

}
