/*
 * Runs a jelly boss that sleeps until bells are rung, opens dialogue when the player comes close
 * after every bell is rung, and starts the fight once that dialogue closes. During the fight each
 * frame either launches an attack coroutine chosen from the current phase's list or drifts toward
 * a wobbling point above the player, kept inside world-space bounds. A player hit stuns it,
 * delaying the next attack; when the stun runs out a ShakeOff coroutine briefly disables its
 * colliders. The `stunned` timestamp and `activeRoutine` are the shared state that gates attacks,
 * movement and fight start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DialogueParser))]
public class JellyBoss : BossBase
{
    [Header("Jelly Boss")]
    [SerializeField]
    private float dialogueRange;
    DialogueParser dp;
    [SerializeField]
    private AudioClip enterSound;
    /// <summary>
    /// Squared once in Start so the distance check can compare against sqrMagnitude without a
    /// square root.
    /// </summary>
    float sqrDialogueRange;
    [SerializeField]
    private AudioClip zapOnSound;
    float lastZapTime;
    [SerializeField]
    private GameObject destroyOnBattleStart;
    /// <summary>
    /// Centre that trails the player; the actual `target` wobbles around it.
    /// </summary>
    Vector2 targetCenter;
    Vector2 target;
    [SerializeField]
    Vector2 minBounds;
    [SerializeField]
    Vector2 maxBounds;
    [SerializeField]
    LayerMask groundCast;
    [SerializeField]
    private float floatUpToStart = 4f;
    [SerializeField]
    private float targetMoveSpeed = 1f;
    [SerializeField]
    private float moveSpeed = 2f;
    [SerializeField]
    LightningBall lightningBall;
    [SerializeField]
    List<Collider2D> colliders = new List<Collider2D>();

    /// <summary>
    /// -1 means not stunned; otherwise the Time.time at which the stun began.
    /// </summary>
    float stunned = -1f;
    [SerializeField]
    float stunDuration = 2.5f;

    /// <summary>
    /// Private gravity for the Bounce arc, separate from the physics engine's gravity.
    /// </summary>
    float fakeGravity = -25f;
    float xBounceSpeed = 4f;

    protected override void Start()
    {
        // Converts the bounds to world space, so this must run exactly once.
        minBounds += (Vector2)transform.parent.position;
        maxBounds += (Vector2)transform.parent.position;
        // Detaches the lightning ball so it falls on its own instead of following the boss.
        lightningBall.transform.parent = null;

        dp = GetComponent<DialogueParser>();
        sqrDialogueRange = dialogueRange * dialogueRange;
        bossAchievement = Achievements.ID.MondraMaster;
        fightTimeLimit = 300f;
        // Called after the fields above are set, so the base start-up sees the boss-specific
        // achievement and time limit.
        base.Start();    
    }

    protected override void SetAttacks()
    {
        // Lightning is registered with a wider set of numbers than Bounce, which is listed only
        // with 2, 3 and 4.
        AddAttack(Lightning, 0, 1, 2, 3, 4);
        AddAttack(Bounce, 2, 3, 4);
    }

    protected override void Update()
    {
        if(!activated)
        {
            CheckForDialogue();
        }
        else
        {
            base.Update();
        }
        
    }

    protected override void ActionCheck()
    {
        // Attacks only once the cooldown has passed, attacks exist and the boss is not stunned;
        // every other frame is spent moving.
        if(Time.time > nextAttackTime && attacksPerPhase.Count > 0 && stunned < 0f)
        {
            int attackCount = attacksPerPhase[currentPhase].Count;
            // The very first attack is always the last entry of the current phase's list; after
            // that any entry is equally likely.
            int curIndex = firstAttack ? attackCount - 1 : Random.Range(0, attackCount);
            activeRoutine = StartCoroutine(attacksPerPhase[currentPhase][curIndex].Invoke());

            firstAttack = false;
        }
        else
        {
            BossMovement();
        }
    }

    void CheckForDialogue()
    {
        // Checked before the inDialogue early return, so the fight can start on the frame the
        // dialogue closes, provided no routine is running.
        if(dp.justExited && activeRoutine == null)
        {
            StartFight();
        }

        if(PlayerStats.inDialogue)
            return;

        // Needs the player in range and the allBellsRung flag; the justExited test keeps the
        // dialogue from reopening right after it closes.
        if((NewPlayer.Instance.transform.position - transform.position).sqrMagnitude < sqrDialogueRange && PlayerStats.Instance.GetItem("allBellsRung") && !dp.justExited)
        {
            dp.EnterDialogue(enterSound);
        }
    }

    protected override void CheckActive()
    {
        base.CheckActive();
        CheckBells();
 

        if(animator.enabled && PlayerStats.Instance.GetItem("allBellsRung"))
        {
            animator.SetBool("Asleep", false);  //Boss now wakes up and gets ready to start the arena
        }
    }
    public void CheckBells()
    {
        // BellsRung becomes 1 when any single bell is rung.
        if(animator.enabled)
        {
           if(PlayerStats.Instance.GetItem("bell0") || PlayerStats.Instance.GetItem("bell1") || PlayerStats.Instance.GetItem("bell2"))
           {
               animator.SetInteger("BellsRung", 1);
           }
        }

        if(animator.enabled)
        {
           // Any pair of rung bells overwrites that with 2, e.g. bell0 and bell2 set gives 2,
           // bell1 alone gives 1.
           if((PlayerStats.Instance.GetItem("bell0") && PlayerStats.Instance.GetItem("bell1")) || (PlayerStats.Instance.GetItem("bell0") && PlayerStats.Instance.GetItem("bell2")) || (PlayerStats.Instance.GetItem("bell1") && PlayerStats.Instance.GetItem("bell2")))
           {
               animator.SetInteger("BellsRung", 2);
           }
        }
        Debug.Log("Checked bells! bell1 is: " + PlayerStats.Instance.GetItem("bell1"));
    }

    protected override IEnumerator IntroMovement()
    {   
        SetAnimList(bossIntroAnims);
        destroyOnBattleStart.SetActive(false);
        float startY = transform.position.y;
        // Rises floatUpToStart units, 4 by default, over 0.15 seconds.
        float endY = startY + floatUpToStart;

        float startTime = Time.time;

        while(Time.time - startTime < 0.15f)
        {
            float newY = Mathf.Lerp(startY, endY, (Time.time - startTime) / 0.15f);

            transform.position = new Vector3(transform.position.x, newY, transform.position.z);

            yield return null;
            
        }
        // Snaps to the exact end height, since the last loop frame stops short of t = 1.
        transform.position = new Vector3(transform.position.x, endY, transform.position.z);
        // Seeds the movement centre here so BossMovement starts from the floated position instead
        // of pulling back down.
        targetCenter = transform.position;
    }

    protected override void BasicHitCheck()
    {
        if(!hurtBox.gameObject.activeInHierarchy)
            return;

        if(Time.time - iTimer < iDuration || !NewPlayer.Instance.isAttacking)
            return;

        // The player's swing point must lie strictly inside the hurt box; touching an edge does
        // not count, and no hit lands while singing.
        Vector2 hitPos = NewPlayer.Instance.swingBox.position;
        
        // The test area spans half the size each way from the box centre, the box itself.
        Vector2 hurtCenter = (Vector2)hurtBox.transform.position + hurtBox.offset;
        Vector2 hitMax = hurtCenter + hurtBox.size / 2;
        Vector2 hitMin = hurtCenter - hurtBox.size / 2;

        if (hitPos.x > hitMin.x && hitPos.y > hitMin.y && hitPos.x < hitMax.x && hitPos.y < hitMax.y && !isSinging)
        {
            health--;
            GetHitTrigger();
            if(health <= 0)
            {
                EndPhase();
            }
            // Restarting iTimer gives iDuration seconds of invulnerability before the next hit can
            // land.
            iTimer = Time.time;
        }
    }

    /// <summary>
    /// A lethal hit clears any stun; otherwise a stun starts only if none is running, so repeated
    /// hits do not extend it. Each new stun pushes the next attack back by stunDuration + 1, 3.5 s
    /// by default.
    /// </summary>
    void GetHitTrigger()
    {
        if(health <= 0)
        {
            stunned = -1f;
        }
        else if(stunned < 0f)
        {
            stunned = Time.time;
            nextAttackTime += stunDuration + 1f;
        }

        getHitAnim.SetValue(animator);
    }

    protected override void BossMovement()
    {
        if(stunned > 0f)
        {
            // After stunDuration seconds the stun ends and ShakeOff plays, its routine stored so
            // fight logic sees it as busy.
            if(Time.time - stunned > stunDuration)
            {
                stunned = -1f;
                activeRoutine = StartCoroutine(ShakeOff());
            }
        
        }
        else
        {
            //Targetcenter moves seperately from the target so when the boss loses downard momentum it doesn't drop
            if(!NewPlayer.Instance.onTether)
            {
                // Aims 5 units above the player; while the player is tethered the centre stays
                // where it was.
                Vector3 newCenter = new Vector3(NewPlayer.Instance.transform.position.x, NewPlayer.Instance.transform.position.y + 5f, transform.position.z);
                targetCenter = Vector3.MoveTowards(targetCenter, newCenter, targetMoveSpeed * Time.deltaTime);
            }
            

            // Adds a unit-radius offset with slightly different x and y frequencies, giving a
            // slow, non-repeating wobble before clamping to the bounds.
            target = targetCenter + new Vector2(Mathf.Sin(Time.time * 1.1f), Mathf.Cos(Time.time));
            target = ClampVector2(target);
            transform.position = Vector3.MoveTowards(transform.position, target, moveSpeed * Time.deltaTime);
        }
    }

    protected override void KillBoss()
    {
        if(!activated)
            return;
        
        base.KillBoss();
        // A dying boss also throws a nearby player off.
        ShakePlayer();
    }

    IEnumerator ShakeOff()
    {
        animator.SetTrigger("ShakeOff");
        // Colliders stay off until the flag is set, then are restored and the routine slot is
        // freed.
        SetColliders(false);
        // Reset to false here, so something other than this coroutine must set it true to let the
        // shake-off finish.
        advanceRoutine = false;

        while(!advanceRoutine)
        {
            yield return null;
        }

        stunned = -1f;

        SetColliders(true);
        activeRoutine = null;
    }

    void SetColliders(bool on)
    {
        for(int i = 0; i < colliders.Count; i++)
        {
            colliders[i].enabled = on;
        }
    }

    Vector2 ClampVector2(Vector2 vector)
    {
        return new Vector2(Mathf.Clamp(vector.x, minBounds.x, maxBounds.x), Mathf.Clamp(vector.y, minBounds.y, maxBounds.y));
    }

    public void ShakePlayer()
    {
        //Player can be forced off jelly
        if(!activated)
            return;
            
        // 36 is 6 squared: only a player within 6 units is thrown, with strength 3.7.
        if(((Vector2)NewPlayer.Instance.transform.position - (Vector2)transform.position).sqrMagnitude < 36f)
            NewPlayer.Instance.ThrowPlayer(transform.position, 3.7f);
    }

    IEnumerator Lightning()
    {
        animator.SetTrigger("Shock");

        // Same handshake as ShakeOff: the ball is released only after the flag turns true
        // following the Shock trigger.
        advanceRoutine = false;

        while(!advanceRoutine)
        {
            yield return null;
        }

        lightningBall.Activate(transform.position);
        
        EndAttack();
        activeRoutine = null;
    }

    IEnumerator Bounce()
    {
        // Integer Random.Range excludes the upper bound, so phase 2 gives 1 or 2 bounces, and
        // phase 0 or 1 gives exactly 1.
        int amount = Random.Range(1, currentPhase + 1);
        
        animator.SetBool("Bouncing", true);

        for(int i = 0; i < amount; i++)
        {
            float yDist = maxBounds.y - transform.position.y;
            // Launch speed from v = sqrt(2gh) so the arc peaks at maxBounds.y, e.g. 4 units below
            // it with gravity 25 gives sqrt(200) ≈ 14.1.
            float currentForce = Mathf.Sqrt(Mathf.Abs(2f * yDist * fakeGravity));
            // Horizontal direction toward the player is fixed for the whole bounce.
            float xDir = Mathf.Sign(NewPlayer.Instance.transform.position.x - transform.position.x);

            RaycastHit2D groundHit = new RaycastHit2D();

            // Stops only when falling and within 0.85 units of ground, so a jump that starts on
            // the ground still leaves it first.
            while(groundHit.collider == false || currentForce > 0f)
            {
                //Using raycast to check distance from ground
                groundHit = Physics2D.Raycast(transform.position, Vector2.down, 0.85f, groundCast);
                
                //Moving up then down 
                transform.position += new Vector3(xDir * xBounceSpeed * Time.deltaTime, currentForce * Time.deltaTime, 0);

                //Jelly affected by fake gravity independent from world gravity
                currentForce += fakeGravity * Time.deltaTime;

                yield return null;
            }
                // Pound plays on landing, with a one-frame pause before the next bounce.
                animator.SetTrigger("Pound");
            yield return null;
        }
        animator.SetBool("Bouncing", false);
        EndAttack();
        activeRoutine = null;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Shows the dialogue trigger radius in the editor.
        Gizmos.DrawWireSphere(transform.position, dialogueRange);
    }
}
