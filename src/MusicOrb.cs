/*
 * Makes a breakable orb that plays a looping positional sound and, while it is magic, hovers about
 * one unit above the ground. Each hit plays the next note in hitSounds. Breaking the orb releases
 * the screen lock and spawns a coin if a CoinHolder is present. It then either starts the assigned
 * cutscene or sets the song to unlock and opens dialogue. Assign supplies the song, the notes and
 * the mode.
 */
using UnityEngine;

[RequireComponent(typeof(DialogueParser))]
public class MusicOrb : Breakable {
 private Animator animator;    
 [Header("Music Orb")]
 [SerializeField] private GameObject orbHitParticles;
 [SerializeField] private LayerMask groundCast;
 [SerializeField] private AudioClip persistentSound;
 [SerializeField] private float soundRange;
 private bool loopStarted;
 private int unlockSong;
 [Header("Special Settings")]
 public CutsceneTrigger cutscene;
 private float minGrav = -0.05f;
 private float maxGrav = 0.05f;
 private bool isMagic = true;
 private DialogueParser dp;
 private AnimatorFunctions af;
 protected override void Start() {
  dp = GetComponent<DialogueParser>();
  animator = GetComponent<Animator>();
  base.Start();
 }
 protected override void Update() {
  // The loop starts on the first Update, and its key carries the instance ID so that BreakObject
  // stops the same loop.
  if (!loopStarted) {
    loopStarted = true;
    AudioPool.PlayLoop(persistentSound, "orbSound" + GetInstanceID(), 0, 0.25f, 1, true, 1, true, true, transform, soundRange);
  }
  RaycastHit2D groundHit = Physics2D.Raycast(transform.position, Vector2.down, 15, groundCast);
  if (isMagic) {
    // Distance 0.5 gives 0.5, clamped to 0.05 upward, and distance 3 gives -2, clamped to -0.05,
    // so the orb settles near 1 unit above the ground. A missed raycast leaves the distance at 0,
    // which pushes upward.
    float push = 1 - groundHit.distance;
    persistentForce = new Vector2(0f, Mathf.Clamp(push, minGrav, maxGrav));
  }
  base.Update();
 }
 protected override void FixedUpdate() {
  if (isMagic) {
    velocity.x = 0f;
    // Fall and rise speeds are limited per fixed step, and sideways motion is cancelled.
    velocity.y = Mathf.Clamp(velocity.y, maxFall * -Time.fixedDeltaTime, maxJump * Time.fixedDeltaTime);
  }
  base.FixedUpdate();
 }
 public override void TriggerHitParticle() {
  orbHitParticles.transform.localPosition = Vector2.zero;
  animator.SetTrigger("Hit");
 }
 protected override void PlayHitSound() {
  if (hitSounds.Count > 0) {
    // The note index is maxHealth - health - 1, so with 5 notes and health 4 it plays note 0.
    AudioPool.PlayOneShot(hitSounds[maxHealth - health - 1], 1);
  }
 }
 protected override void BreakObject(Collider2D hit) {
  // The break plays the last note in the list.
  AudioPool.PlayOneShot(hitSounds[maxHealth - 1], 1);
  AudioPool.StopLoop("orbSound" + GetInstanceID());
  CameraMovement.c.active.SetScreenLock(false);
  CoinHolder cs = GetComponent<CoinHolder>();
  if (cs) {
    cs.SpawnCoin();
  }
  base.BreakObject(hit);
  if (cutscene) {
    cutscene.TriggerCutscene(false);
  }
  else {
    NewPlayer.Instance.anim.SetSongToUnlock(unlockSong);
    dp.EnterDialogue(null);
  }
 }
 public void Assign(int song, System.Collections.Generic.List<AudioClip> notes, bool magic = true, CutsceneTrigger ct = null) {
  unlockSong = song;
  hitSounds = notes;
  // Health equals the number of notes, so every note gets one hit.
  maxHealth = health = notes.Count;
  isMagic = magic;
  cutscene = ct;
  if (ct) {
    cutscene.transform.position = new Vector3(1000, 1000, 0);
  }
  // A non-magic orb locks the screen and drops to the ground under a steady downward force, using
  // normal physics limits.
  if (!isMagic) {
    CameraMovement.c.active.SetScreenLock(true);
    persistentForce = new Vector2(0f, -0.75f);
    friction = 0.5f;
    maxSlope = 60f;
    maxSpeed = 20f;
    maxFall = 20f;
    maxJump = 15f;
  }
 }
}
