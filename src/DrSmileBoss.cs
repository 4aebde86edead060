using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DialogueParser))]
public class DrSmileBoss : BossBase {
  const string SPIKES = "Spikes";
  const string EXPLODE = "Explode";
  const string SHOOT = "Shoot";
  const string HIT = "Hit";
  const string SING = "Sing";
  const string WAKE = "Wake";
  const string DISAPPEAR = "Dissapear";
  const string DYING = "Dying";
  const string AWAKE = "Awake";
  const string RESET = "Reset";

  const string ROTATION = "Rotation";
  const string FOURSPIKES = "ReleaseSpikes";
  const string TWOSPIKES = "ReleaseSpikesSmall";
  const string RETRACTSPIKES = "SheethSpikes";
  const string PHASE = "Phase";

  DialogueParser dp;
  [SerializeField] float dialogueRange;
  [SerializeField] AudioClip enterSound;
  float sqrDialogueRange;
  Vector3 defaultFocus;
  Vector3 focus;

  [Header("Stage Animators")]
  [SerializeField] Animator rotator;
  [SerializeField] Animator groundSpikes;
  [SerializeField] Animator room;
  [SerializeField] List<Transform> flipObjects;

  [Header("Knives")]
  [SerializeField] GameObject knifePrefab;
  [SerializeField] int totalKnives;
  [SerializeField] float throwDelay;
  [SerializeField] Vector2 reappearPosition;

  [SerializeField] AudioClip flipSound;
  [SerializeField] ShakeValue flipShake;

  [Header("End of Fight")]
  [SerializeField] CutsceneTrigger endCutscene;

  [HideInInspector] public bool spikesUp;
  bool isFlipped;

  // Flipping
  [Header("Disappearing Act")]
  [SerializeField] float flipSoundDelay = 1f;
  [SerializeField] float vanishDuration = 4f;
  int attacksSinceFlip;
  /// <summary>
  /// Index is currentPhase, so there must be at least as many entries as phases.
  /// </summary>
  int[] attacksBetween = new int[]{2, 3, 4, 4, 5};    // Flip every # of attacks, indexed by phase
  float hoverTime = -1f;
  float xHover = 2f;
  float yHover = 0.5f;

  List<Knife> knifePool = new List<Knife>();

  protected override void Start() {
    dp = GetComponent<DialogueParser>();
    sqrDialogueRange = dialogueRange * dialogueRange;
    defaultFocus = transform.position;
    PoolKnives();
    bossAchievement = Achievements.ID.DrDestroyer;
    fightTimeLimit = 7f * 60f;
    base.Start();
  }

  void PoolKnives()
  {
    for (int i = 0; i < totalKnives; i++)
    {
      GameObject k = Instantiate(knifePrefab, transform.position, Quaternion.identity);
      k.name = "Knife " + i;
      k.SetActive(false);
      knifePool.Add(k.GetComponent<Knife>());
    }
  }

  protected override void SetAttacks()
  {
    AddAttack(ThrowKnives, 0, 1, 2, 3, 4);
    AddAttack(Spikes, 1, 2, 3, 4);
    AddAttack(Laser, 3, 4);
  }

  protected override void Update()
  {
    // Before the fight, the boss only checks for dialogue; finishing dialogue starts the fight.
    if (!activated && activeRoutine == null)
      CheckForDialogue();
    else
      base.Update();
  }

  void CheckForDialogue()
  {
    if (dp.justExited && activeRoutine == null)
    {
      StartFight();
      return;
    }
    if (PlayerStats.inDialogue)
      return;
    if ((NewPlayer.Instance.transform.position - transform.position).sqrMagnitude < sqrDialogueRange)
    {
      dp.EnterDialogue(enterSound);
    }
  }

  protected override void ActionCheck()
  {
    // No attacks are chosen while the room is flipped.
    if (!isFlipped && Time.time > nextAttackTime && attacksPerPhase.Count > 0)
    {
      hoverTime = -1f;
      if (attacksSinceFlip < attacksBetween[currentPhase])
      {
        int attackCount = attacksPerPhase[currentPhase].Count;
        // If it is the first attack of the round, call the last attack instead of a random one.
        int idx = firstAttack ? attackCount-1 : Random.Range(0, attackCount);
        // If the Boss is currently doing the "Up/Down" attack, call that right away
        if (spikesUp)
          idx = 0;     // GroundSpikes function is always the first in the list
        // Repeat spike attacks do not count toward the next flip.
        if (!spikesUp)
          attacksSinceFlip++;
        activeRoutine = StartCoroutine(
          attacksPerPhase[currentPhase][idx]()
        );
        firstAttack = false;
      }
      else
      {
        // "Flips the room" - Disappears, collider moved, reappears, and ground spikes replaced with ceiling spikes
        activeRoutine = StartCoroutine(FlipRoom());
        attacksSinceFlip = 0;
      }
    }
    else
      BossMovement();
  }

  protected override void BasicHitCheck()
  {
    // The boss can only be hit while the room is flipped.
    if (!isFlipped)
      return;
    base.BasicHitCheck();
  }

  protected override void EndPhase()
  {
    // The base call stops the running routine, so the phase change coroutine can start here; on
    // the last phase KillBoss takes activeRoutine and this is skipped.
    base.EndPhase();

    if (activeRoutine == null)
      activeRoutine = StartCoroutine(AdvanceSmilePhase());
  }

  protected override void KillBoss()
  {
    rotator.SetInteger(ROTATION, 0);
    room.SetInteger(PHASE, 5);
    transform.localPosition = new Vector3(reappearPosition.x, reappearPosition.y, transform.position.z);
    focus = transform.position;
    // Death always flips the scene, whether or not it was already flipped.
    FlipEverything();
    NewPlayer.Instance.giveFinalSong = true;
    base.KillBoss();
  }

  protected override void KillPlayer()
  {
    if (isFlipped)
    {
      // Flips back without shake or teleport, since the player is respawning anyway.
      FlipEverything(false);
      isFlipped = false;
    }
    animator.SetBool(DISAPPEAR, false);
    hurtBox.enabled = true;
    rotator.SetInteger(ROTATION, 0);
    rotator.SetTrigger(RESET);
    groundSpikes.SetTrigger(RESET);
    spikesUp = false;
    attacksSinceFlip = 0;
    room.SetInteger(PHASE, 0);
    // Stops knife throwing and any flip in progress before the base reset.
    StopAllCoroutines();
    activeRoutine = null;
    base.KillPlayer();
  }

  IEnumerator AdvanceSmilePhase()
  {
    // Start disappearing
    animator.SetBool(DISAPPEAR, true);
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    AudioPool.PlayOneShot(flipSound);
    // Move the boss (Updates where its facing) and flip scenery
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    rotator.SetInteger(ROTATION, 0);
    FlipEverything();
    // The room is flipped back at each phase change, so every phase begins unflipped.
    isFlipped = false;
    yield return new WaitForSeconds(vanishDuration/2f);
    transform.position = defaultFocus;
    focus = transform.position;
    animator.SetBool(DISAPPEAR, false);
    animator.SetTrigger(SING);
    // Reappear, starting the phase and ending the attack
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    room.SetInteger(PHASE, currentPhase);   // Switches the floor tiles to the one the player should expect
    SingNote();
    activeRoutine = null;
    yield break;
  }

  protected override IEnumerator IntroMovement()
  {
    focus = defaultFocus;
    StartMusic();
    SpawnNotes();
    yield break;
  }

  // Hovers over the selected point
  protected override void BossMovement()
  {
    if (hoverTime < 0f)
      hoverTime = Time.time;
    Vector3 v = new Vector3(
      Mathf.Sin((Time.time - hoverTime)) * xHover,
      Mathf.Cos((Time.time - hoverTime)) * yHover,
      0f
    );
    // Eases toward an elliptical hover around focus, 2 units wide and 0.5 high.
    transform.position = Vector3.Lerp(transform.position, focus + v, Time.deltaTime * 10f);
  }

  IEnumerator ThrowKnives()
  {
    // Animation plays an almost 'explosive' effect, temporarily closing the boss's mouth
    animator.SetTrigger(EXPLODE);
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    // Activates knives from the pool and throws them from the boss's position
    for (int i = 0; i < totalKnives; i++)
    {
      // Uses every pooled knife in order, so totalKnives must not exceed the pool size.
      knifePool[i].gameObject.SetActive(true);
      knifePool[i].Throw(transform.position);
      yield return new WaitForSeconds(throwDelay);
    }
    // Ends the attack, resetting the cooldown and firing off everything necessary to loop the attacks.
    yield return new WaitForSeconds(5f);
    EndAttack();
    activeRoutine = null;
    yield break;
  }

  IEnumerator Laser()
  {
    // Opens its mouth, which triggers spikes to go up and down
    animator.SetTrigger(SPIKES);
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    groundSpikes.SetTrigger(TWOSPIKES);
    yield return new WaitForSeconds(0.5f);
    animator.SetTrigger(SHOOT);
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    yield return new WaitForSeconds(1f);
    EndAttack();
    activeRoutine = null;
    yield break;
  }

  IEnumerator Spikes()
  {
    // Opens its mouth
    animator.SetTrigger(SPIKES);
    spikesUp = true;
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    // Spikes shoot up
    groundSpikes.SetTrigger(FOURSPIKES);
    yield return new WaitForSeconds(2f);
    EndAttack();
    activeRoutine = null;
    yield break;
  }

  public void ResetSpikes()
  {
    spikesUp = false;
    groundSpikes.SetTrigger(RETRACTSPIKES);
  }

  IEnumerator FlipRoom()
  {
    // Just disappears
    animator.SetBool(DISAPPEAR, true);
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    hurtBox.enabled = false;
    AudioPool.PlayOneShot(flipSound);
    if (spikesUp)
      ResetSpikes();
    // Spikes are yanked out of the ground quickly, the boss spins around, the room flips, and the collider repositions.
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    rotator.SetInteger(ROTATION, 1);
    FlipEverything();
    isFlipped = true;
    yield return new WaitForSeconds(vanishDuration);
    transform.localPosition = new Vector3(reappearPosition.x, reappearPosition.y, transform.position.z);
    focus = transform.position;
    // Reappears. Should be entirely resettable at this point
    animator.SetBool(DISAPPEAR, false);
    hurtBox.enabled = true;
    EndAttack();
    activeRoutine = null;
    yield break;
  }

  public override void SpawnNotes()
  {
    // Cannot be called twice, since you only want one set of notes
    if (notes.Count > 0)
      return;
    for (int i = 0; i < maxPhases; i++)
    {
      MusicNote n = Instantiate(GameMaster.Instance.notePrefab).GetComponent<MusicNote>();
      if (i == 0)
        n.CreateNote(i, maxPhases, unlockSong, orbNotes, endCutscene);
      else
        n.CreateNote(i, maxPhases);
      notes.Add(n);
    }
  }

  void FlipEverything(bool useEffects = true)
  {
    for (int i = 0; i < flipObjects.Count; i++)
      flipObjects[i].localScale = new Vector3(flipObjects[i].localScale.x, flipObjects[i].localScale.y * -1f, flipObjects[i].localScale.z);
    if (useEffects)
      flipShake.Shake();
    // Mirrors the player's height about the rotator; with the rotator at y 3 and the player at y
    // 1, the player moves to y 5.
    float newY = rotator.transform.position.y*2f - NewPlayer.Instance.transform.position.y;
    Vector2 newPlayerPos = new Vector2(NewPlayer.Instance.transform.position.x, newY);
    if (useEffects)
    {
      NewPlayer.Instance.Teleport(newPlayerPos);
      NewPlayer.Instance.ZeroVelocity();
    }
  }
}
