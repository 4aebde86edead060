/*
 * Runs a multi-phase boss fight with a hit count per phase, attacks registered per phase by
 * subclasses, and one tracked coroutine at a time for the intro, each attack, phase changes and
 * death. Start fetches components and hooks screen transitions, then Initialize builds the attack
 * table and resets state. Update picks attacks through ActionCheck whenever no routine runs, the
 * fight is activated and the boss is not singing. Each hit lowers health, and at zero EndPhase
 * either moves to the next phase and starts singing or calls KillBoss on the last one. Long
 * coroutines wait on advanceRoutine, which Advance sets, so outside callers pace each step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BossSaveTrigger))]
public class BossBase : Attackable {
  protected delegate IEnumerator AttackAction();

  // This coroutine is where a lot of the delegate calling happens.
  // Since a coroutine is blocking, it's hard to advance it without some sort of animation event that will signal the state of the current attack.
  // So if the Advance() function is called, advanceRoutine will be set to true and will allow the current coroutine to advance.
  Coroutine p_activeRoutine;
  /// <summary>
  /// Assigning a new coroutine stops the one already stored, so a new routine replaces the old one
  /// instead of running beside it, and assigning null stops it.
  /// </summary>
  public Coroutine activeRoutine {
    get { return p_activeRoutine; }
    set {
      if (p_activeRoutine != null)
        StopCoroutine(p_activeRoutine);
      p_activeRoutine = value;
    }
  }

  [Header("Intro Dialogue")]
  [SerializeField] DialogueParser dialogue;

  [Header("Memory Orb Values")]
  [SerializeField] public int unlockSong;
  [SerializeField] protected List<AudioClip> orbNotes;
  [SerializeField] AudioClip noteSingClip;
  [Header("Boss Singing")]
  [SerializeField] float noteDuration = 1f;
  /// <summary>
  /// Pitches sung in order during the death sequence, one every noteDuration seconds.
  /// </summary>
  [SerializeField] List<float> notePitches;

  [Header("Default Animation Values")]
  [SerializeField] protected List<AnimValue> defAnimVals = new List<AnimValue>();
  [SerializeField] protected List<AnimValue> defaultAnimValues = new List<AnimValue>();

  /// <summary>
  /// Indexed by phase, then by attack; filled through AddAttack from SetAttacks.
  /// </summary>
  protected List<List<AttackAction>> attacksPerPhase = new List<List<AttackAction>>();
  /// <summary>
  /// One entry per phase: its count sets maxPhases and each value is the hits that phase takes, so
  /// it must not be empty or Initialize fails reading index 0.
  /// </summary>
  [SerializeField] protected List<int> healthPerPhase = new List<int>();

  [SerializeField] protected List<AnimValue> bossIntroAnims = new List<AnimValue>();
  [SerializeField] protected List<AnimValue> transitionToSinging = new List<AnimValue>();
  [SerializeField] protected List<AnimValue> transitionToDying = new List<AnimValue>();
  [SerializeField] protected List<AnimValue> deathTriggers = new List<AnimValue>();

  protected List<MusicNote> notes = new List<MusicNote>();

  protected float nextAttackTime;

  /// <summary>
  /// While true, ActionCheck uses the phase's last registered attack instead of a random one;
  /// EndPhase sets it again for each new phase.
  /// </summary>
  protected bool firstAttack = true;
  protected Animator animator;
  protected ScreenBox parentSB;

  [Header("Boss")]
  [Tooltip("Set this to true if the boss should respond physically to attacks.")][SerializeField] protected bool isPhysical;
  [SerializeField] protected BoxCollider2D hurtBox;
  [SerializeField] string startAnimation;
  [SerializeField] protected AnimValue getHitAnim;
  [SerializeField] protected AnimValue stopSingingAnim;
  [SerializeField] protected float deathThroesTime;
  [SerializeField] protected float deathPauseTime;
  [SerializeField] public Animator bossTitle;
  [SerializeField] protected AudioClip bossMusic;
  [SerializeField] protected float minTimeBetween;
  [SerializeField] protected float maxTimeBetween;

  protected Spine.Unity.SkeletonAnimator skeletonAnimator;

  protected int currentPhase;
  protected int maxPhases;
  protected int health;
  protected bool activated;
  protected bool isSinging;
  protected bool advanceRoutine;
  bool dying;

  protected Achievements.ID bossAchievement;
  /// <summary>
  /// The achievement unlocks in KillBoss only when the time from the end of the intro to the kill
  /// is at most fightTimeLimit seconds.
  /// </summary>
  protected float fightStartTime;
  protected float fightTimeLimit;

  protected override void Start() {
    // These must be fetched before CheckActive and Initialize, which both use animator.
    animator = GetComponent<Animator>();
    skeletonAnimator = GetComponent<Spine.Unity.SkeletonAnimator>();
    parentSB = GetComponentInParent<ScreenBox>();
    CameraMovement.onScreenTransition += CheckActive;
    CheckActive();

    Initialize();
    base.Start();
  }

  /// <summary>
  /// Resets the fight to its opening state and is also used by KillPlayer after a player death; the
  /// table is cleared before SetAttacks so repeated calls do not duplicate attacks.
  /// </summary>
  protected void Initialize() {
    attacksPerPhase.Clear();
    SetAttacks();
    maxPhases = healthPerPhase.Count;
    health = healthPerPhase[0];
    currentPhase = 0;
    SetSkinPerPhase();
    activated = false;
    isSinging = false;
    dying = false;
    firstAttack = true;
    nextAttackTime = 0f;
    if (activeRoutine != null)
    {
      StopCoroutine(activeRoutine);
      activeRoutine = null;
    }
    for (int i = 0; i < defaultAnimValues.Count; i++)
      defaultAnimValues[i].SetValue(animator);
    // Layer 0 jumps straight to startAnimation.
    animator.Play(startAnimation, 0);
  }

  protected virtual void SetAttacks()
  {
  }

  protected virtual void OnDestroy()
  {
    CameraMovement.onScreenTransition -= CheckActive;
  }

  protected override void Update() {
    if (GameMaster.Instance.isPaused)
      return;
    // Non-physical bosses detect hits by testing the player's swing point against hurtBox;
    // physical ones are hit through the collisions handled by the base class.
    if (!isPhysical && hurtBox)
      BasicHitCheck();
    if (activeRoutine == null && activated && !isSinging)
      ActionCheck();
    if (isPhysical)
      base.Update();
  }

  protected virtual void ActionCheck()
  {
    // Example: with three attacks in the current phase the first pick is index 2, and later picks
    // come from Random.Range over 0 to 2, since its upper bound is exclusive. Between attacks the
    // boss moves instead.
    if (Time.time > nextAttackTime && attacksPerPhase.Count > 0)
    {
      int attackCount = attacksPerPhase[currentPhase].Count;
      int idx = firstAttack ? attackCount-1 : Random.Range(0, attackCount);
      activeRoutine = StartCoroutine(
        attacksPerPhase[currentPhase][idx]()
      );
      firstAttack = false;
    }
    else
      BossMovement();
  }

  protected override void FixedUpdate() {
    if (isPhysical)
      base.FixedUpdate();
  }

  protected override void CollideWith(PhysicsBase pb, Collider2D hit) {
    if (dying)
      return;
    // If the boss has a physics collider or is not singing, get hit
    if (hit.gameObject.layer == LayerMask.NameToLayer(attackLayer) && !isSinging)
      GetHit(pb, hit);
    // If the boss has a body collider but is singing, just collide with it. This way the BossTitle moves back and forth when it's hit
    else
      base.CollideWith(pb, hit);
  }

  protected override void GetHit(PhysicsBase pb, Collider2D hit) {
    // Hits within iDuration of the last counted hit are ignored.
    if (Time.time - iTimer < iDuration)
      return;
    if (isPhysical)
      TriggerAttackedCollision(pb, hit);
    RemoveSwing();
    Invoke("Recover", iDuration);
    health--;
    // Example: with healthPerPhase 3 and 5, the third hit ends phase 0 and sets health to 5; five
    // more hits reach the last phase's end and KillBoss runs.
    if (health <= 0)
      EndPhase();
    else
      getHitAnim.SetValue(animator);
    iTimer = Time.time;
  }

  protected virtual void BasicHitCheck()
  {
    if (!hurtBox.gameObject.activeInHierarchy || !hurtBox.enabled || dying)
      return;
    // A hit needs the player to be mid-attack and outside the invulnerability window.
    if (Time.time - iTimer < iDuration || !NewPlayer.Instance.isAttacking)
      return;
    Vector2 p = NewPlayer.Instance.swingBox.position;
    Vector2 hurtPosition = (Vector2)hurtBox.transform.position + hurtBox.offset;
    // The box extends half its size from its centre on each side, scaled by the absolute
    // transform scale so a flipped object still gives min below max.
    Vector2 max = hurtPosition + hurtBox.size / 2 * (Vector2)V3Abs(hurtBox.transform.localScale);
    Vector2 min = hurtPosition - hurtBox.size / 2 * (Vector2)V3Abs(hurtBox.transform.localScale);
    // Comparisons are strict, so a swing point exactly on the box edge does not count; singing
    // also blocks hits here.
    if (p.x > min.x && p.y > min.y && p.x < max.x && p.y < max.y && !isSinging)
    {
      health--;
      getHitAnim.SetValue(animator);
      if (health <= 0)
        EndPhase();
      iTimer = Time.time;
    }
  }

  Vector3 V3Abs(Vector3 i)
  {
    return new Vector3(Mathf.Abs(i.x), Mathf.Abs(i.y), Mathf.Abs(i.z));
  }

  protected virtual void BossMovement()
  {
  }

  /// <summary>
  /// Hooked to the player's death in BossIntroCo and unhooked here so it runs once per attempt; it
  /// restores the boss to its start and destroys the notes so SpawnNotes can build a fresh set.
  /// </summary>
  protected virtual void KillPlayer()
  {
    NewPlayer.Instance.onDeath -= KillPlayer;
    Initialize();
    if (!isPhysical)
      transform.position = startLocation;
    else
      Teleport(startLocation);
    for (int i = 0; i < notes.Count; i++)
      Destroy(notes[i].gameObject);
    notes.Clear();
    CameraMovement.c.active.SetScreenLock(false);
  }

  /// <summary>
  /// Called on every screen transition. Skipped once the player's stats hold this boss's save
  /// trigger; otherwise the animator runs only while the camera's active screen box is the one
  /// holding this boss, and its sounds stop when it is not.
  /// </summary>
  protected virtual void CheckActive()
  {
    if (PlayerStats.FindTrigger(GetComponent<BossSaveTrigger>()))
      return;
    animator.enabled = CameraMovement.c.active == parentSB;
    if (!animator.enabled)
    {
      animator.StopPlayback();
      GetComponent<BossAnimatorFunctions>().StopAllSounds();
    }
    else if (animator.enabled)
    {
      for (int i = 0; i < defAnimVals.Count; i++)
        defAnimVals[i].SetValue(animator);
      // Restarts the clip currently on layer 0 by name after the default values are applied.
      animator.Play(animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);
    }
    if (GetComponent<DialogueParser>())
      GetComponent<DialogueParser>().justExited = false;
  }

  protected virtual void EndPhase()
  {
    // The title is destroyed at the first phase end and stays null from then on.
    if (bossTitle)
    {
      Destroy(bossTitle.gameObject);
      bossTitle = null;
    }
    if (activeRoutine != null)
    {
      StopCoroutine(activeRoutine);
      activeRoutine = null;
    }
    // Example: with two phases, ending phase 1 meets maxPhases-1, so the boss dies instead of
    // advancing.
    if (currentPhase >= maxPhases-1)
    {
      KillBoss();
      return;
    }
    currentPhase++;
    // Singing blocks attacks and hits until EndSinging clears it.
    isSinging = true;
    firstAttack = true;
    health = healthPerPhase[currentPhase];
    SetAnimList(transitionToSinging);
  }

  protected virtual void SetSkinPerPhase()
  {
    // Looks for a skin named after the phase, such as skinPhase1, and keeps the current skin when
    // none exists.
    if (skeletonAnimator.skeleton.data.FindSkin("skinPhase" + currentPhase) != null && currentPhase < maxPhases)
      skeletonAnimator.skeleton.SetSkin("skinPhase" + currentPhase);
  }

  protected virtual IEnumerator BossIntroCo()
  {
    if (dialogue)
      PlayerStats.Instance.EndTalk(dialogue.filePath);
    // The player stays disabled until the intro animations signal Advance.
    NewPlayer.Instance.disabled = true;
    NewPlayer.Instance.onDeath += KillPlayer;
    yield return StartCoroutine(IntroMovement());
    SetAnimList(bossIntroAnims);
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    NewPlayer.Instance.disabled = false;
    activated = true;
    fightStartTime = Time.time;
    CameraMovement.c.active.SetScreenLock(true);
    activeRoutine = null;
    // The first attack waits the usual random gap plus two extra seconds.
    nextAttackTime = Time.time + Random.Range(minTimeBetween, maxTimeBetween) + 2f;
    yield break;
  }

  protected virtual IEnumerator IntroMovement()
  {
    yield break;
  }

  [ContextMenu("Kill Boss")]
  protected virtual void KillBoss()
  {
    // Only a started fight can be killed, which also covers the context-menu entry.
    if (!activated)
      return;
    dying = true;
    NewPlayer.Instance.onDeath -= KillPlayer;
    NewPlayer.Instance.SetInvuln(5f);

    if (activeRoutine != null)
      StopCoroutine(activeRoutine);
    activeRoutine = StartCoroutine(KillBossCo());
    if (Time.time - fightStartTime <= fightTimeLimit)
      Achievements.Unlock(bossAchievement);
  }

  protected virtual IEnumerator KillBossCo()
  {
    // Fills the final phase's note, since SingNote only fills notes of phases already passed.
    notes[currentPhase].FillNote();
    SetAnimList(transitionToDying);
    for (int i = 0; i < notePitches.Count; i++)
    {
      // Each pitch plays on the same BossNote loop for noteDuration seconds, so four pitches take
      // four times noteDuration.
      AudioPool.PlayLoop(noteSingClip, "BossNote", 1f, 1f, 0f, true, notePitches[i]);
      yield return new WaitForSeconds(noteDuration);
    }
    AudioPool.StopLoop("BossNote");
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    yield return new WaitForSeconds(deathThroesTime);
    SetAnimList(deathTriggers);
    // Passes no clip to the music loop once the death triggers are set.
    AudioPool.PlayLoop(null, "music", 1f, 0f, 0.5f, true, 1f);
    advanceRoutine = false;
    while (!advanceRoutine)
      yield return null;
    yield return new WaitForSeconds(deathPauseTime);
    GetComponent<BossSaveTrigger>().TriggerBossSave();
    activeRoutine = StartCoroutine(CondenseNotes());
  }

  protected virtual IEnumerator CondenseNotes()
  {
    for (int i = 0; i < notes.Count; i++)
      notes[i].MergeNote();
    activeRoutine = null;
    yield break;
  }

  /// <summary>
  /// Releases a coroutine waiting in a while (!advanceRoutine) loop; each wait clears the flag
  /// first, so an earlier call cannot skip a later wait.
  /// </summary>
  public void Advance()
  {
    advanceRoutine = true;
  }

  public virtual void SpawnNotes()
  {
    // Cannot be called twice, since you only want one set of notes
    if (notes.Count > 0)
      return;
    // One note per phase; only the first receives the unlock song and orbNotes.
    for (int i = 0; i < maxPhases; i++)
    {
      MusicNote n = Instantiate(GameMaster.Instance.notePrefab).GetComponent<MusicNote>();
      if (i == 0)
        n.CreateNote(i, maxPhases, unlockSong, orbNotes, null);
      else
        n.CreateNote(i, maxPhases);
      notes.Add(n);
    }
  }

  public void EndAttack()
  {
    // Sets the random gap before the next attack and releases the current attack's wait.
    nextAttackTime = Time.time + Random.Range(minTimeBetween, maxTimeBetween);
    Advance();
  }

  public virtual void StartFight()
  {
    // Ignored while any routine runs, so the intro cannot start twice.
    if (activeRoutine != null)
      return;
    activeRoutine = StartCoroutine(BossIntroCo());
  }

  public void StartMusic()
  {
    if (bossTitle)
    {
      TitleHandler th = bossTitle.GetComponent<TitleHandler>();
      if (th)
        th.Activate();
      bossTitle.SetTrigger("Play");
    }
    AudioPool.PlayLoop(bossMusic, "music", 1f, 1f, 0f, true, 1f);
  }

  public virtual void SingNote()
  {
    // EndPhase has already advanced currentPhase, so currentPhase-1 is the phase just finished;
    // the skin then switches to the new phase and a life orb spawns at the boss.
    notes[currentPhase-1].FillNote();
    SetSkinPerPhase();
    LifeOrb l = Instantiate(GameMaster.Instance.lifeOrbPrefab).GetComponent<LifeOrb>();
    l.Init(transform.position);
  }

  public virtual void EndSinging()
  {
    isSinging = false;
    stopSingingAnim.SetValue(animator);
  }

  protected void SetAnimList(List<AnimValue> values)
  {
    for (int i = 0; i < values.Count; i++)
      values[i].SetValue(animator);
  }

  /// <summary>
  /// Adds the attack to each listed phase, growing the table as needed: AddAttack(a, 3) on an empty
  /// table creates lists for phases 0 to 3 and leaves 0 to 2 empty. The last attack added to a
  /// phase becomes its opening attack in ActionCheck.
  /// </summary>
  protected void AddAttack(AttackAction attack, params int[] phases)
  {
    for (int i = 0; i < phases.Length; i++)
    {
      while (attacksPerPhase.Count <= phases[i])
        attacksPerPhase.Add(new List<AttackAction>());
      attacksPerPhase[phases[i]].Add(attack);
    }
  }

}
