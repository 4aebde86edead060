/*
 * Makes a snake boss that stays asleep until the player comes within dialogueRange while the fatty
 * can be eaten and the player holds the "RollableFatty" item. The fight starts once that dialogue
 * has just ended. ActionCheck picks a phase attack when the next attack is due and otherwise moves
 * the boss toward the player. Each attack coroutine waits for advanceRoutine to become true, and
 * later clears activeRoutine and calls EndAttack. Spiders come from a pool built in SetAttacks,
 * and activating one adds to currentSpiders.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(DialogueParser))]
public class SnakeBoss : BossBase {
    [Header("Snake Boss")]
    [SerializeField] private float dialogueRange;
    private float sqrDialogueRange;
    [SerializeField] private AudioClip enterSound;
    [SerializeField] private float minX;
    [SerializeField] private float maxX;
    [SerializeField] private RollableFatty fatty;
    [SerializeField] private GameObject fattyPrefab;
    [SerializeField] private int totalSpiders;
    [SerializeField] private Transform spiderPrefab;
    private int currentSpiders;
    private int attacksPer;
    private int maxAttacks = 3;
    [SerializeField] private float stuckFor = 3;
    [SerializeField] private float whipDuration = 3;
    private DialogueParser dp;
    private bool over;
    private List<GameObject> spiderPool = new List<GameObject>();
    protected override void Start() {
        sqrDialogueRange = dialogueRange * dialogueRange;
        dp = GetComponent<DialogueParser>();
        bossAchievement = Achievements.ID.SnakeCharmer;
        fightTimeLimit = 5 * 60;
        base.Start();
    }
    protected override void SetAttacks() {
        AddAttack(Strike, new int[] { 0, 1, 2, 3, 4 });
        AddAttack(Whip, new int[] { 1, 2, 4});
        AddAttack(SpitSpider, new int[] { 2, 3, 4, 4 });
        AddAttack(Whip, new int[] { 3 });
        // Builds one inactive spider per allowed spider, so spitting turns on existing objects.
        for (int i = 0; i < totalSpiders; i++) {
            GameObject g = Instantiate(spiderPrefab).gameObject;
            g.SetActive(false);
            spiderPool.Add(g);
        }
    }
    protected override void ActionCheck() {
        if (Time.time > nextAttackTime && attacksPerPhase.Count > 0) {
            // attacksPer only goes back to zero here, when firstAttack is set.
            if (firstAttack) attacksPer = 0;
            else attacksPer++;

            int totalAttacks = attacksPerPhase[currentPhase].Count;
            int randomAttack;
            // Once attacksPer goes past maxAttacks (3), index 0 is always chosen. Before that the
            // first attack takes the last index, and later attacks pick at random.
            if (attacksPer > maxAttacks) randomAttack = 0;
            else {
                randomAttack = firstAttack ? totalAttacks - 1 : Random.Range(0, totalAttacks);
            }
            activeRoutine = StartCoroutine(attacksPerPhase[currentPhase][randomAttack]());    //Start attack in the current phase
            firstAttack = false;
        }
        else BossMovement();
    }
    protected override void Update() {
        if (!activated) CheckForDialogue();
        else {
            // "Over" means within 1 unit of the player horizontally, and Strike reads it to decide
            // whether the boss gets stuck.
            over = Mathf.Abs(transform.position.x - NewPlayer.Instance.transform.position.x) < 1;
            animator.SetBool("OverPete", over);
            base.Update();
            // The clamp is applied after base.Update, so no movement leaves the boss outside minX
            // to maxX.
            float cx = Mathf.Clamp(transform.localPosition.x, minX, maxX);
            transform.localPosition = new Vector3(cx, transform.localPosition.y, transform.localPosition.z);
        }
    }
    private void CheckForDialogue() {
        // This check runs before the dialogue guard, so the fight can start on the frame the
        // dialogue ends.
        if (dp.justExited && activeRoutine == null) StartFight();
        if (PlayerStats.inDialogue) return;

        // Comparing squared lengths avoids a square root, and the justExited check keeps the
        // dialogue from opening again straight away.
        if ((NewPlayer.Instance.transform.position - transform.position).sqrMagnitude < sqrDialogueRange && fatty.canBeEaten && !dp.justExited && PlayerStats.Instance.GetItem("RollableFatty")) {
            animator.SetBool("Sleeping", false);
            dp.EnterDialogue(enterSound);
        }
    }
    protected override IEnumerator IntroMovement() {
        // The boss eases toward the fatty's x at a rate of deltaTime times 2, then snaps into
        // place once within 0.01 and starts the music loop.
        while (Mathf.Abs(transform.position.x - fatty.transform.position.x) > 0.01f) {
            Vector3 newPos = new Vector3(fatty.transform.position.x, transform.position.y, transform.position.z);
            transform.position = Vector3.Lerp(transform.position, newPos, Time.deltaTime * 2f);
            yield return null;
        }
        transform.position = new Vector3(fatty.transform.position.x, transform.position.y, transform.position.z);
        AudioPool.PlayLoop(null, "music", 1, 0, 0.75f);
    }
    protected override void BossMovement() {
        float max = 4;
        float min = 2;

        Vector3 nextPos = new Vector3(NewPlayer.Instance.transform.position.x, transform.position.y, transform.position.z);
        float dist = Mathf.Abs(transform.position.x - NewPlayer.Instance.transform.position.x);

        // Speed grows with distance: 0 gives 2, 8 gives 4, and 16 gives 6, because the result is
        // not capped.
        float v = (dist / 8f) * (max - min) + min;
        transform.position = Vector3.MoveTowards(transform.position, nextPos, Time.deltaTime * v);
    }
    protected override void KillPlayer() {
        // Makes a new edible fatty 4 units to the left and hands it to BossAnimatorFunctions. Then
        // it destroys every pooled spider and empties the pool.
        fatty = Instantiate(fattyPrefab).GetComponent<RollableFatty>();
        fatty.transform.position = transform.position + Vector3.left * 4f;
        fatty.transform.parent = transform.root;
        GetComponent<BossAnimatorFunctions>().object1 = fatty.gameObject;
        fatty.SetEdible();
        fatty.canBeEaten = true;

        for (int i = 0; i < spiderPool.Count; i++) {
            Destroy(spiderPool[i].gameObject);
        }
        spiderPool.Clear();
        currentSpiders = 0;
        base.KillPlayer();
    }
    protected override void KillBoss() {
        for (int i = 0; i < spiderPool.Count; i++) { 
            if (spiderPool[i].GetComponent<Spider>().isActiveAndEnabled) spiderPool[i].GetComponent<Spider>().KillObject();
        }
        base.KillBoss();
    }
    private IEnumerator Strike() {
        animator.SetBool("Attacking", true);
        advanceRoutine = false;
        while (!advanceRoutine) yield return null;

        bool stuck = !over;
        if (stuck) {
            // The time stuck shrinks with the phase: stuckFor 3 in phase 2 of 5 phases gives 2.6
            // seconds.
            yield return new WaitForSeconds(stuckFor - ((float)currentPhase/attacksPerPhase.Count));
            animator.SetBool("Attacking", false);
            advanceRoutine = false;
            while (!advanceRoutine) yield return null;
        }
        else animator.SetBool("Attacking", false);

        EndAttack();
        activeRoutine = null;
    }
    private IEnumerator Whip() {
        float limit = 5;
        float speed = 2;
        animator.SetBool("Whipping", true);
        float startX = transform.position.x;
        advanceRoutine = false;
        while (!advanceRoutine) yield return null;
        float whipStart = Time.time;
        while (Time.time < whipStart + whipDuration) {
            // The whip follows the player at 2 units per second, but never goes more than 5 units
            // from where it started.
            float nextX = Mathf.Clamp(NewPlayer.Instance.transform.position.x, startX - limit, startX + limit);
            Vector3 nextPos = new Vector3(nextX, transform.position.y, transform.position.z);
            transform.position = Vector3.MoveTowards(transform.position, nextPos, Time.deltaTime * speed);
            yield return null;
        }
        animator.SetBool("Whipping", false);
        activeRoutine = null;
        EndAttack();
    }
    private IEnumerator SpitSpider() {
        for (int i = 0; i < spiderPool.Count; i++) {
            // Every pooled spider whose Spider component is disabled is swapped for a new inactive
            // one, and currentSpiders is lowered by one for each swap.
            if (spiderPool[i].GetComponent<Spider>().enabled) continue;

                GameObject newSpider = Instantiate(spiderPrefab).gameObject;
                newSpider.SetActive(false);
                GameObject oldSpider = spiderPool[i];
                spiderPool[i] = newSpider;
                Destroy(oldSpider);
                currentSpiders--;
        }

        // If every spider is out, another random attack starts in its place and this routine ends.
        if (currentSpiders >= totalSpiders) {
            int totalAttacks = attacksPerPhase[currentPhase].Count;
            int randomAttack = Random.Range(0, totalAttacks);

            activeRoutine = StartCoroutine(attacksPerPhase[currentPhase][randomAttack]());    //Start attack in the current phase
            yield break;
        }

        animator.SetBool("Spitting", true);
        // Random.Range with ints leaves out the upper bound, so this spits 1 to 3, capped by the
        // free slots; for example, 5 allowed with 4 out gives 1.
        int spitSpiders = Random.Range(1, 4);
        spitSpiders = Mathf.Min(spitSpiders, totalSpiders - currentSpiders);

        for (int i = 0; i < spitSpiders; i++) {
            advanceRoutine = false;
            while (!advanceRoutine) yield return null;
            Vector3 spawnPos = transform.position;
            // Each spit turns on the first inactive pooled spider at the boss's position and gives
            // it a random sideways push.
            for (int j = 0; j < spiderPool.Count; j++) {
                if (spiderPool[j].activeInHierarchy) continue;
                spiderPool[j].SetActive(true);
                currentSpiders++;
                spiderPool[j].GetComponent<Spider>().Teleport(spawnPos);
                spiderPool[j].GetComponent<Spider>().AddImpulse(new Vector2(Random.Range(-20f, 20f) * Time.fixedDeltaTime, 0));
                break;
            }
        }
        animator.SetBool("Spitting", false);
        activeRoutine = null;
        EndAttack();
    }
    private void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, dialogueRange);
    }
}
