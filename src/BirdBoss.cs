/*
 * Runs a flying boss fight that is gated behind dialogue. Until `activated` is set, `Update` only
 * checks the player's distance and inventory items. Depending on those, it plays a cough sequence,
 * leaves dialogue to the trigger, or calls `StartFight`. After the intro coroutine sets
 * `activated`, `Update` defers to the base class, and `ActionCheck` switches between following the
 * player and starting one random attack coroutine for the current phase. The attacks share the
 * `target` point, the `activeRoutine` handle and the `hurtBox` state, and each clears
 * `activeRoutine` and calls `EndAttack` when it finishes. The debris pool, updraft and wasp pool
 * are built ahead of the fight, and `KillPlayer` destroys them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DialogueParser))]
public class BirdBoss : BossBase
{
    /// <summary>
    /// Animator parameter and state names used with `SetBool`, `SetTrigger` and `Play`.
    /// </summary>
    const string SPINNING = "Spinning", FLYING = "Flying", BLOWING = "Blowing", HIT = "Hit", SPIT = "Spit", DYING = "Dying", SCREAM = "Scream", COUGH = "Cough", SIT = "Sit";
    /// <summary>
    /// Item keys checked through `PlayerStats.GetItem`, which decide whether the cough sequence,
    /// dialogue or fight happens.
    /// </summary>
    const string BIRDBOSSSTART = "birdBossStart", POWERPLANT = "powerPlant", BIRDSONG = "birdSong";
    const string GLIDER = "glider";

    [Header("Bird Boss")]
    [SerializeField] float dialogueRange;
    /// <summary>
    /// Squared once in `Start` so the per-frame range check can compare `sqrMagnitude` without a
    /// square root; for example, a range of 3 gives 9.
    /// </summary>
    float sqrDialogueRange;
    [SerializeField] AudioClip enterSound;
    [SerializeField] Vector3 coughOrbPos;

    DialogueParser dp;
    DialogueTrigger dt;

    Vector2 target;
    /// <summary>
    /// Captured in `Start` so facing can be flipped by multiplying only the x sign, leaving the
    /// configured size intact.
    /// </summary>
    Vector3 defaultScale;
    Vector2[] fightPoints = new Vector2[] { new Vector2(-2f, -1f), new Vector2(0f, 0.5f), new Vector2(2f, 1.25f)};
    /// <summary>
    /// Running time fed to the sine in `Flutter`; it is never reset, so the sway keeps its phase
    /// between attacks.
    /// </summary>
    float flutterTime;

    float raiseUpDist = 6f, raiseUpTime = 0.75f, flutterFreq = 0.75f, flutterAmp = 1.75f;

    [SerializeField] int totalWasps;
    [SerializeField] Transform waspPrefab;
    List<GameObject> waspPool = new List<GameObject>();

    [SerializeField] Vector3 spitStart;

    /// <summary>
    /// Ring-buffer cursor into `debrisPool`, advanced modulo the pool size in `SpawnDebris`.
    /// </summary>
    int debIndex;
    List<BirdDebris> debrisPool = new List<BirdDebris>();
    int debrisPoolSize = 20;

    [SerializeField] List<Sprite> debrisGraphics = new List<Sprite>();
    float[] debrisYs = new float[] {-2.5f, -0.5f};

    float moveToBlowSpeed = 6f;
    [SerializeField] Vector2[] blowPoints;
    float blowTime = 10f;

    float debrisSpawn = 1.25f;

    [SerializeField] GameObject updraftPrefab;
    Updraft updraftObj;
    float updraftRange = 5f;

    [SerializeField] GameObject birdPostTalk;

    protected override void Start()
    {
        // Must run before `base.Start` in case the base start-up already triggers checks that rely
        // on these fields.
        sqrDialogueRange = dialogueRange * dialogueRange;
        dp = GetComponent<DialogueParser>();
        dt = GetComponent<DialogueTrigger>();

        defaultScale = transform.localScale;

        bossAchievement = Achievements.ID.FlutressFanatic;
        fightTimeLimit = 300f;

        base.Start();
    }

    protected override void SetAttacks()
    {
        // The int arrays list the phase indices each attack is available in: the updraft in every
        // phase 0–4, spit from phase 1, and blow from phase 2.
        AddAttack(CreateUpdraft, new int[] { 0, 1, 2, 3, 4 });
        AddAttack(Spit, new int[] { 1, 2, 3, 4 });
        AddAttack(Blow, new int[] { 2, 3, 4 });

        // Pre-builds the wasp pool, inactive and parented to the scene root, so spawned wasps do
        // not inherit the boss's flipped scale or movement.
        for (int i = 0; i < totalWasps; i++)
        {
            GameObject g = Instantiate(waspPrefab).gameObject;
            g.transform.SetParent(transform.root);
            g.SetActive(false);
            waspPool.Add(g);
        }
    }

    void PoolDebris()
    {
        for (int i = 0; i < debrisPoolSize; i++)
        {
            // `BirdDebris` carries `RequireComponent` attributes, so `AddComponent` here also adds
            // the `SpriteRenderer` and `BoxCollider2D` it needs.
            GameObject g = new GameObject("Debris " + i, new System.Type[] { typeof(BirdDebris) });
            debrisPool.Add(g.GetComponent<BirdDebris>());
        }
    }

    protected override void Update()
    {
        if (!activated)
        {
            CheckForDialogue();
        }
        else
        {
            base.Update();
        }
    }

    void CheckForDialogue()
    {
        if (PlayerStats.inDialogue)
        {
            return;
        }

        // Measured in 2D so depth differences between the player and the boss don't affect the
        // range.
        if (((Vector2)(NewPlayer.Instance.transform.position - transform.position)).sqrMagnitude < sqrDialogueRange)
        {
            // A disabled trigger without the birdSong item means `SetDialogue` has locked the talk
            // behind the cough sequence; the player stays frozen until `CoughDialogue` releases
            // them.
            if (!dt.enabled && !PlayerStats.Instance.GetItem(BIRDSONG))
            {
                animator.SetBool(COUGH, true);
                NewPlayer.Instance.disabled = true;
            }
            else if (PlayerStats.Instance.GetItem(BIRDBOSSSTART))
            {
                StartFight();
            }
        }
    }

    protected override void CheckActive()
    {
        // The animator only runs while the camera's active screen box is the one this boss belongs
        // to.
        animator.enabled = CameraMovement.c.active == parentSB;
        if (!animator.enabled)
        {
            animator.StopPlayback();
            GetComponent<BossAnimatorFunctions>().StopAllSounds();
        }
        else if (animator.enabled)
        {
            // Once birdSong is owned, re-entering the screen puts the bird straight into its
            // sitting pose instead of resuming the previous clip.
            if (PlayerStats.Instance.GetItem(BIRDSONG))
            {
                animator.SetBool(COUGH, true);
                animator.Play(SIT);
            }
            else if (animator.GetCurrentAnimatorClipInfo(0).Length > 0)
            {
                animator.Play(animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);
            }
        }

        if (GetComponent<DialogueParser>())
        {
            GetComponent<DialogueParser>().justExited = false;
            // `SetDialogue` runs on every activity change, so the trigger state always follows the
            // latest talk count and items.
            SetDialogue();
        }
    }

    void SetDialogue()
    {
        // Talk count for this dialogue file. Case 1 with powerPlant but no birdSong disables the
        // trigger, which is what makes the cough branch in `CheckForDialogue` reachable. Case 1
        // without powerPlant leaves `automatic` unchanged.
        int talk = PlayerStats.Instance.GetTalk(dp.filePath);
        dt.enabled = true;
        switch (talk)
        {
            case 0:
                dt.automatic = true;
                break;
            case 1:
                if (PlayerStats.Instance.GetItem(POWERPLANT))
                {
                    if (!PlayerStats.Instance.GetItem(BIRDSONG))
                    {
                        dt.enabled = false;
                    }
                    dt.automatic = false;
                }
                break;
            case 2:
                dt.automatic = true;
                break;
            default:
                dt.enabled = true;
                dt.automatic = true;
                break;
        }
    }

    public void CoughOrb()
    {
        MusicOrb m = Instantiate(GameMaster.Instance.musicOrbPrefab, coughOrbPos, Quaternion.identity).GetComponent<MusicOrb>();
        m.Assign(unlockSong, orbNotes);
        // Scaled by the fixed timestep because `AddImpulse` is applied per physics step; the orb
        // is thrown to the right and up.
        m.AddImpulse(new Vector2(9f, 4f) * Time.fixedDeltaTime);
        StartCoroutine(CoughDialogue());
    }

    IEnumerator CoughDialogue()
    {
        // Waits 1.5 seconds after the orb is spat before unfreezing the player and opening
        // dialogue.
        yield return new WaitForSeconds(1.5f);

        NewPlayer.Instance.disabled = false;
        dp.EnterDialogue(enterSound);
        yield break;
    }

    protected override void ActionCheck()
    {
        // `Random.Range` with ints excludes the upper bound, so `ind` is always a valid index into
        // the phase's list.
        if (Time.time > nextAttackTime && attacksPerPhase.Count > 0)
        {
            int attCount = attacksPerPhase[currentPhase].Count;
            int ind = Random.Range(0, attCount);

            activeRoutine = StartCoroutine(attacksPerPhase[currentPhase][ind]());
            firstAttack = false;
        }
        else
        {
            BossMovement();
        }
    }

    /// <summary>
    /// Moves `target` toward the player's x at a speed scaled by the horizontal gap: speed = gap/8
    /// × 1.5 + 0.5. A gap of 4 gives 1.25 units/s. Nothing clamps it, so a gap of 16 gives 3.5. The
    /// y value of `target` is kept.
    /// </summary>
    protected override void BossMovement()
    {
        float moveSpeedMax = 2f;
        float moveSpeedMin = .5f;

        Vector3 point = new Vector3(NewPlayer.Instance.transform.position.x, target.y, transform.position.z);
        float dist = Mathf.Abs(target.x - NewPlayer.Instance.transform.position.x);
        float maxDistance = 8;
        float speedMod = (dist / maxDistance) * (moveSpeedMax - moveSpeedMin) + moveSpeedMin;
        target = Vector3.MoveTowards(target, point, Time.deltaTime * speedMod);
        Flutter();
        // `Mathf.Sign` returns 1 for zero, so the bird faces right when directly above the player.
        transform.localScale = Vector3.Scale(defaultScale, new Vector3(Mathf.Sign(NewPlayer.Instance.transform.position.x - transform.position.x), 1,1));
    }

    /// <summary>
    /// Sways x around `target.x` by ±1.75 units with an angular frequency of 0.75 rad/s, a period
    /// of about 8.4 s; y is left untouched.
    /// </summary>
    void Flutter()
    {
        flutterTime += Time.deltaTime;
        float xPos = Mathf.Sin(flutterTime * flutterFreq) * flutterAmp;
        transform.position = new Vector3(target.x + xPos, transform.position.y, transform.position.z);
    }

    protected override IEnumerator BossIntroCo()
    {
        // The debris pool and updraft are created per attempt because `KillPlayer` destroys them.
        PoolDebris();
        updraftObj = Instantiate(updraftPrefab).GetComponent<Updraft>();
        updraftObj.gameObject.SetActive(false);

        NewPlayer.Instance.disabled = true;
        // Subscribed so a player death tears down this fight's pooled objects.
        NewPlayer.Instance.onDeath += KillPlayer;

        yield return StartCoroutine(IntroMovement());

        NewPlayer.Instance.disabled = false;

        activated = true;
        fightStartTime = Time.time;

        CameraMovement.c.active.SetScreenLock(true);
        hurtBox.enabled = true;

        activeRoutine = null;
        // The first attack is delayed by an extra 5 seconds beyond the normal random gap.
        nextAttackTime = Time.time + Random.Range(minTimeBetween, maxTimeBetween) + 5f;
    }

    protected override IEnumerator IntroMovement()
    {
        animator.SetBool(SPINNING, true);
        animator.SetBool(FLYING, true);
        yield return new WaitForSeconds(1f);
        StartMusic();
        SpawnNotes();

        float startTime = Time.time;
        Vector3 startPos = transform.position;
        // Rises linearly by `raiseUpDist` over `raiseUpTime`; at 0.375 s, `perc` is 0.5 and the
        // bird is 3 units up. The loop exits before `perc` reaches 1, so the final height is short
        // by at most one frame's step.
        while (Time.time - startTime < raiseUpTime)
        {
            float perc = (Time.time - startTime) / raiseUpTime;
            transform.position = new Vector3(startPos.x, startPos.y + raiseUpDist * perc, startPos.z);
            yield return null;
        }

        animator.SetBool(SPINNING, false);

        // Seeds `target` so `BossMovement` starts tracking from the raised position.
        target = transform.position;

        yield break;
    }

    protected override void KillPlayer()
    {
        for (int i = 0; i < debrisPool.Count; i++)
        {
            Destroy(debrisPool[i].gameObject);
        }
        debrisPool.Clear();
        debIndex = 0;

        Destroy(updraftObj.gameObject);
        updraftObj = null;

        hurtBox.enabled = false;

        // Resets the flag so the next attempt is treated as fresh.
        firstAttack = true;

        for (int i = 0; i < waspPool.Count; i++)
        {
            Destroy(waspPool[i].gameObject);
        }
        waspPool.Clear();

        base.KillPlayer();
    }

    protected override void KillBoss()
    {
        hurtBox.enabled = false;
        for (int i = 0; i < waspPool.Count; i++)
        {
            // Only wasps currently live are killed; inactive pool entries are left as they are.
            if (waspPool[i].GetComponent<JellyBee>().isActiveAndEnabled)
            {
                waspPool[i].GetComponent<JellyBee>().KillObject();
            }
        }
        base.KillBoss();
    }

    protected override IEnumerator CondenseNotes()
    {
        for (int i = 0; i < notes.Count; i++)
        {
            notes[i].BreakNote();
        }
        birdPostTalk.SetActive(true);
        activeRoutine = null;
        yield break;
    }

    IEnumerator CreateUpdraft()
    {
        // The boss can't be hurt while it repositions and rises.
        hurtBox.enabled = false;

        if (updraftObj.gameObject.activeInHierarchy)
        {
            updraftObj.Deactivate();
        }

        // Keeps the updraft within 5 units of the fight's start x. For example, with a start x of
        // 10 and the boss at 17, the updraft goes at x = 15, on the start row.
        float x = Mathf.Clamp(transform.position.x, startLocation.x - updraftRange, startLocation.x + updraftRange);
        Vector2 draftTarget = new Vector2(x, startLocation.y);

        // Stops once within √0.125 ≈ 0.35 units, then snaps exactly to the point.
        while ((((Vector2)transform.position) - draftTarget).sqrMagnitude > .125f)
        {
            transform.localScale = Vector3.Scale(defaultScale, new Vector3(Mathf.Sign(draftTarget.x - transform.position.x), 1f, 1f));
            Vector2 moveTo = Vector2.MoveTowards(transform.position, draftTarget, moveToBlowSpeed * Time.deltaTime);
            transform.position = new Vector3(moveTo.x, moveTo.y, transform.position.z);
            yield return null;
        }

        transform.position = new Vector3(draftTarget.x, draftTarget.y, transform.position.z);
        animator.SetBool(SPINNING, true);

        float startTime = Time.time;
        Vector3 startPos = transform.position;
        while (Time.time - startTime < raiseUpTime)
        {
            float perc = (Time.time - startTime) / raiseUpTime;
            transform.position = new Vector3(startPos.x, startPos.y + raiseUpDist * perc, startPos.z);
            // The updraft is released halfway up the rise; the `activeInHierarchy` check makes it
            // fire only once per climb.
            if (perc > .5f && !updraftObj.gameObject.activeInHierarchy)
            {
                updraftObj.Activate(draftTarget);
            }
            yield return null;
        }

        animator.SetBool(SPINNING, false);

        target = transform.position;

        hurtBox.enabled = true;

        EndAttack();

        activeRoutine = null;
        yield break;
    }

    IEnumerator Blow()
    {
        // `point` is 0 or 1, which maps `dir` to −1 (left edge) or +1 (right edge); `blowPoints`
        // needs at least two entries.
        int point = Random.Range(0, 2);
        int dir = point * 2 - 1;
        float boxCenter = CameraMovement.c.active.center.x;
        float camEdge = Camera.main.transform.position.x + Camera.main.orthographicSize * Camera.main.aspect * dir;
        float boxEdge = boxCenter + (CameraMovement.c.active.width / 2f - 2f) * dir;
        // Uses whichever edge is closer to the box centre: the camera's visible edge or the screen
        // box edge inset by 2. For example, with the centre at 0, width 20, camera at 0, size 5
        // and aspect 16:9, `boxEdge` is 8 and `camEdge` is about 8.89, so 8 is used.
        float edge = Mathf.Abs(camEdge - boxCenter) > Mathf.Abs(boxEdge - boxCenter) ? boxEdge : camEdge;
        Vector2 targ = new Vector2(edge, blowPoints[point].y);

        while ((((Vector2)transform.position) - targ).sqrMagnitude > .125f)
        {
            transform.localScale = Vector3.Scale(defaultScale, new Vector3(Mathf.Sign(targ.x - transform.position.x), 1f, 1f));
            Vector2 moveTo = Vector2.MoveTowards(transform.position, targ, moveToBlowSpeed * Time.deltaTime);
            transform.position = new Vector3(moveTo.x, moveTo.y, transform.position.z);
            yield return null;
        }

        transform.position = new Vector3(targ.x, targ.y, transform.position.z);
        // Faces inward toward the arena, opposite the edge it flew to.
        transform.localScale = Vector3.Scale(defaultScale, new Vector3(-dir, 1f, 1f));
        animator.SetBool(BLOWING, true);

        // Pushes the player away from the bird for the whole `blowTime`, using the same
        // per-physics-step scaling as the impulses.
        NewPlayer.Instance.AddPersistForce(Vector2.right * -dir * Time.fixedDeltaTime * .45f, blowTime);

        float endBlow = Time.time + blowTime;

        float nextSpawn = Time.time + debrisSpawn;
        while (Time.time < endBlow)
        {
            if (Time.time >= nextSpawn)
            {
                SpawnDebris(-dir);
                nextSpawn = Time.time + debrisSpawn;
            }
            yield return null;
        }

        animator.SetBool(BLOWING, false);
        // With x pinned to the current position, the move back to `target` is purely vertical.
        target.x = transform.position.x;

        // Settles within 0.05 in y; x already matches, so the bird does not drift sideways.
        while (Mathf.Abs(transform.position.y - target.y) > .05f)
        {
            Vector2 moveTo = Vector2.MoveTowards(transform.position, target, moveToBlowSpeed * Time.deltaTime);
            transform.position = new Vector3(moveTo.x, moveTo.y, transform.position.z);
            yield return null;
        }

        EndAttack();

        activeRoutine = null;
        yield break;
    }

    /// <summary>
    /// `debrisYs` holds two lanes, and one is left clear at random so the player always has a gap.
    /// The other lane gets 2 or 3 pieces, since the int upper bound of `Random.Range` is excluded.
    /// </summary>
    void SpawnDebris(int dir)
    {
        int avoidHeight = Random.Range(0, debrisYs.Length);
        int rows = Random.Range(2, 4);
        for (int j = 0; j < debrisYs.Length; j++)
        {
            if (j == avoidHeight)
            {
                continue;
            }
            for (int i = 0; i < rows; i++)
            {
                float height = transform.position.y + debrisYs[j];
                // Pieces start beyond the bird on the edge side, 5 units out and then every 1.75
                // units, with ±0.5 jitter, and travel in `dir` back across it.
                float x = transform.position.x - dir * (5f + i * 1.75f) + Random.Range(-.5f, .5f);
                debrisPool[debIndex].Launch(debrisGraphics[Random.Range(0, debrisGraphics.Count)], dir, height, x);
                // Wraps around, so under heavy spawning the oldest piece is relaunched even if it
                // is still flying.
                debIndex = (debIndex + 1) % debrisPool.Count;
            }
        }
    }

    IEnumerator Spit()
    {
        // Only starts the animation; the wasps themselves come from the public `SpawnSpit`, so the
        // attack ends immediately.
        animator.SetTrigger(SPIT);

        EndAttack();

        activeRoutine = null;
        yield break;
    }

    public void SpawnSpit()
    {
        // The spit offset is mirrored by the current facing.
        Vector2 startPos = transform.position + Vector3.Scale(spitStart, new Vector3(Mathf.Sign(transform.localScale.x), 1f, 1f));
        for (int j = 0; j < waspPool.Count; j++)
        {
            // Any pool entry whose `JellyBee` component is disabled is swapped for a fresh
            // inactive instance with a 100-unit activate range, and the old one is destroyed.
            if (waspPool[j].GetComponent<JellyBee>().enabled)
            {
                continue;
            }
            GameObject g = Instantiate(waspPrefab).gameObject;
            g.GetComponent<JellyBee>().activateRange = 100f;
            g.SetActive(false);
            GameObject oldWasp = waspPool[j];
            waspPool[j] = g;
            Destroy(oldWasp);
        }

        // Spawns `currentPhase + 1` wasps. Each takes the first inactive entry; if none is free,
        // that spawn is skipped.
        for (int i = 0; i <= currentPhase; i++)
        {
            for (int j = 0; j < waspPool.Count; j++)
            {
                if (waspPool[j].activeInHierarchy)
                {
                    continue;
                }

                waspPool[j].SetActive(true);
                waspPool[j].GetComponent<JellyBee>().Teleport(startPos + Random.insideUnitCircle);
                // Launch direction is 5 units toward the facing side and 5 down, each jittered by
                // ±2, then scaled by the fixed timestep like the other impulses.
                Vector2 dir = new Vector2(5f * Mathf.Sign(transform.localScale.x) + (Random.Range(-2f, 2f)), -5f + Random.Range(-2f, 2f));
                waspPool[j].GetComponent<JellyBee>().AddImpulse(dir * Time.fixedDeltaTime);

                break;
            }
        }
    }
}
