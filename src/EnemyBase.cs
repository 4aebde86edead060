/*
 * Drives a ground enemy that wakes when the player comes near, steers along floors with probes and
 * charges at the player. Each FixedUpdate in range, CheckProbes evaluates every probe into
 * probeTriggers and calls the matching Trigger methods, which write currentInput; ApplyMovement
 * then turns currentInput into an impulse before the base physics step. TriggerAttack sets
 * isAttacking and starts a coroutine that waits attackReadyTime before Attack sets a lunge input;
 * TriggerDown later clears isAttacking, and GetHit cancels it. Subclasses change behaviour by
 * overriding CreateProbes and the Trigger methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyBase : Breakable {
	private const string CHARGE = "Charge";
	private const string HIT = "Hit";
	private const string DEFAULT = "Default";
	private const string MOVING = "Moving";
	private const string PLAYER = "Player";
	public float movementSpeed = 5.0f;
	public float activateRange = 12.0f;
	public int damage = 1;
	public AudioClip attackHitSound;
	public AudioClip attackHitMusic;
	public Animator anim;
	public bool inRange;
	public bool stayInRange;
	public bool isAttacking = false;
	public float attackStart;
	private float screenBoxMargin = 2f;
	private List<Probe> probes = new List<Probe>();
	/// <summary>
	/// Indexed by Probe.Type; marks which types have at least one probe, so CheckProbes only fires
	/// triggers for probe types this enemy created. The size 5 matches the five enum values.
	/// </summary>
	private bool[] usedTriggers = new bool[5];
	/// <summary>
	/// Latest result per Probe.Type, rebuilt by each CheckProbes; subclasses read and overwrite it
	/// through GetProbe and SetProbe.
	/// </summary>
	private bool[] probeTriggers = new bool[5];
	protected Vector2 currentInput = Vector2.zero;
	protected Vector2 prevInput = Vector2.zero;
	[SerializeField] protected float attackReadyTime = 1.0f;
	protected bool hasMovingParameter;
	protected NewPlayer player;

	/// <summary>
	/// One sensor: the first constructor makes a raycast probe, the second a distance check against
	/// the player (areaCheck).
	/// </summary>
	protected class Probe {
		public enum Type {
			Up, Down, Left, Right, Attack
		}
		private int playerLayer;
		public Type type;
		public bool inverted;
		public Raycaster raycaster;
		private bool areaCheck;
		public Vector2 distance;
		private float sqrRange;

		public Transform parent {
			get;
			private set;
		}

		public Probe(Transform p, Type t, Raycaster r, bool invert = false) {
			this.parent = p;
			this.type = t;
			this.raycaster = r;
			this.inverted = invert;
			this.areaCheck = false;
			playerLayer = LayerMask.NameToLayer(PLAYER);
		}

		public Probe(Transform p, Type t, float range, bool invert = false) {
			this.parent = p;
			this.type = t;
			this.sqrRange = range * range;
			this.inverted = invert;
			this.areaCheck = true;
			playerLayer = LayerMask.NameToLayer(PLAYER);
		}

		public bool CheckProbe() {
			if (areaCheck) {
				return AreaCheckProbe();
			}
			Vector2 origin = raycaster.parent.position;
			Collider2D hit = raycaster.Raycast(origin + raycaster.mainOrigin, raycaster.mainDirection).collider;
			bool isTrigger;
			// Attack rays also hit ordinary mask layers, so they only count when the collider is
			// on the Player layer. Example: an inverted Down probe with no hit gives isTrigger
			// false, and false == !true returns true.
			if (type == Type.Attack && hit) {
				// check if player layer
				isTrigger = hit.gameObject.layer == playerLayer;
			} else {
				// check if non-null
				isTrigger = hit != null;
			}
			// return value xnor inverted
			return isTrigger == !inverted;
		}

		/// <summary>
		/// Only Attack area probes can return true. Example: range 4 gives sqrRange 16; the player
		/// offset by (3, 2) gives 13 &lt; 16, so it triggers.
		/// </summary>
		private bool AreaCheckProbe() {
			if (type != Type.Attack) {
				return false;
			} else {
				// return distance from player lower than sqrRange
				distance = NewPlayer.Instance.transform.position - parent.position;
				return distance.sqrMagnitude < sqrRange;
			}
		}
	}

	protected override void Start () {
		base.Start();
		ScreenBox sb = GetComponentInParent<ScreenBox>();
		if (sb) {
			// x spans the screen box width less the margin on each side, y spans the full height
			// above and below the centre. Example: width 20, height 10, centre (0, 0) gives bounds
			// (-8, -10) to (8, 10).
			Vector2 boundsOffset = new Vector2(sb.width / 2 - screenBoxMargin, sb.height);
			SetBounds(sb.center - boundsOffset, sb.center + boundsOffset);
		}
		anim = GetComponent<Animator>();
		// Cached so Update does not scan the animator parameters every frame.
		hasMovingParameter = anim && HasParameter(MOVING);
		player = NewPlayer.Instance;
		// Squared once so FixedUpdate can compare against sqrMagnitude; running this again would
		// square it again.
		activateRange *= activateRange; // stored as square
		CreateProbes();
	}

	#region probes

	protected virtual void CreateProbes() {
		// Left and Right cast down and outward, so they hit while there is floor ahead on that
		// side; Down is a short ground check; the two Attack rays reach 5 extra units horizontally
		// each way.
		AddProbe(Vector2.zero, new Vector2(-2f, -1f), Probe.Type.Left, length: 3f);
		AddProbe(Vector2.zero, new Vector2(2f, -1f), Probe.Type.Right, length: 3f);
		AddProbe(Vector2.zero, Vector2.down, Probe.Type.Down, length: 0.25f);
		AddProbe(Vector2.zero, Vector2.up, Probe.Type.Up);
		AddProbe(Vector2.zero, Vector2.left, Probe.Type.Attack, length: 5f); 
		AddProbe(Vector2.zero, Vector2.right, Probe.Type.Attack, length: 5f);
	}

	protected void AddProbe(Vector2 origin, Vector2 direction, Probe.Type type, bool invert = false, float length = 0, bool overrideDown = false) {
		// Attack probes add the Player layer to the mask so the ray can reach the player; other
		// probes use the mask alone.
		LayerMask m = (type == Probe.Type.Attack) ? (LayerMask)(mask | (1 << LayerMask.NameToLayer(PLAYER))) : mask;
		bool isDown = type == Probe.Type.Down || overrideDown;

		Probe p = new Probe(transform, type, new Raycaster(), invert);
		p.raycaster.Init(m, origin + boxOffset, direction, box, transform);
		p.raycaster.SetAsGround(isDown);
		if (length > 0f) { 
			// Length is added to the distance Init set; 0 keeps that default.
			p.raycaster.distance += length;
		}
		probes.Add(p);
		usedTriggers[(int)type] = true;
	}

	protected void AddAreaProbe(Vector2 origin, float range, bool invert = false) {
		Probe p = new Probe(transform, Probe.Type.Attack, range, invert);
		probes.Add(p);
		usedTriggers[(int)(Probe.Type.Attack)] = true;
	}

	#endregion

	/// <summary>
	/// Random.value never exceeds 1, so with chance 1f an orb always spawns when the player is
	/// below max health.
	/// </summary>
	protected override void BreakObject(Collider2D hit) {
		if (NewPlayer.Instance.health < NewPlayer.Instance.maxHealth)
			SpawnLifeOrb(1f);
		base.BreakObject(hit);
		screenShakeDie.Shake();
		GameMaster.FreezeTime(0.2f);
		SetLayer(DEFAULT, gameObject);
	}

	/// <summary>
	/// Recurses depth-first so every descendant gets the layer, not just direct children.
	/// </summary>
	private void SetLayer (string layer, GameObject go) {
		go.layer = LayerMask.NameToLayer(layer);
		for (int i = 0; i < go.transform.childCount; i++) {
			SetLayer(layer, go.transform.GetChild(i).gameObject);
		}
	}

	protected override void Update () {
		// While in dialogue or with the player disabled, neither animation nor physics steps for
		// this enemy.
		if (PlayerStats.inDialogue) return;
		if (NewPlayer.Instance.disabled) return;
		if (anim && hasMovingParameter) {
			anim.SetBool(MOVING, currentInput.x != 0);
		}
		if (!player) {
			player = NewPlayer.Instance;
		}
		base.Update();
	}

	protected override void FixedUpdate () {
		if (PlayerStats.inDialogue) return;
		if (NewPlayer.Instance.disabled) return;
		
		// Taken before probes change currentInput, so prevInput holds the previous step's input.
		prevInput = currentInput;

		if (player == null) return;
		if (((Vector2)player.transform.position - (Vector2)transform.position).sqrMagnitude < activateRange) {
			CheckProbes();
			ApplyMovement();
			// Aware sounds play only on the step the enemy enters range; with stayInRange, inRange
			// stays true after leaving, so they never repeat.
			if (!inRange) {
				if (awareSound) {
					AudioPool.PlayOneShot(awareSound,  1, UnityEngine.Random.Range(0.8f, 1.1f));
				}
				if (awareVoice) {
					AudioPool.PlayOneShot(awareVoice,  1, UnityEngine.Random.Range(0.8f, 1.1f));
				}
				inRange = true;
			}
		} else {
			// Out of range the enemy stops steering.
			currentInput = Vector2.zero;
			if (!stayInRange) {
				inRange = false;
			}
		}
		// ApplyMovement has already run this step, so Attack's upward 10 is applied for at most
		// one step before being cleared here, while the horizontal lunge persists.
		if (isAttacking) {
			currentInput.y = 0f;
		}
		base.FixedUpdate();
	}

	protected virtual void CheckProbes() {
		// Up, Down, Left and Right start true and are ANDed, so every probe of that type must
		// pass; Attack starts false and is ORed, so any attack probe suffices. A type with no
		// probes stays true, which is why usedTriggers gates the calls below.
		probeTriggers = new bool[]{true, true, true, true, false};
		for (int i = 0; i < probes.Count; i++) {
			if (probes[i].type == Probe.Type.Attack) {
				probeTriggers[(int)(Probe.Type.Attack)] = (probes[i].CheckProbe() || probeTriggers[(int)Probe.Type.Attack]);
			} else {
				probeTriggers[(int)probes[i].type] = (probes[i].CheckProbe() && probeTriggers[(int)probes[i].type]);
			}
		}

		// Order matters: TriggerDown may clear isAttacking before Left and Right check it, and
		// TriggerLeft may clear the Left result or set currentInput before TriggerRight reads
		// them.
		if (probeTriggers[(int)Probe.Type.Up] && usedTriggers[(int)Probe.Type.Up]) {
			TriggerUp();
		}
		if (probeTriggers[(int)Probe.Type.Down] && usedTriggers[(int)Probe.Type.Down]) {
			TriggerDown();
		}
		if (probeTriggers[(int)Probe.Type.Left] && usedTriggers[(int)Probe.Type.Left]) {
			TriggerLeft();
		}
		if (probeTriggers[(int)Probe.Type.Right] && usedTriggers[(int)Probe.Type.Right]) {
			TriggerRight();
		}
		if (probeTriggers[(int)Probe.Type.Attack] && usedTriggers[(int)Probe.Type.Attack]) {
			TriggerAttack();
		}
	}

	protected bool GetProbe(Probe.Type type) {
		return probeTriggers[(int)type];
	}
	protected void SetProbe(Probe.Type type, bool value) {
		probeTriggers[(int)type] = value;
	}

	/// <summary>
	/// StopAllCoroutines stops a pending WaitForAttack, so an interrupted charge never lunges.
	/// </summary>
	protected override void GetHit (PhysicsBase pb, Collider2D hit) {
		if (isAttacking) {
			isAttacking = false;
			StopAllCoroutines();
		}
		if (anim && HasParameter(HIT)) {
			anim.SetTrigger(HIT);
		}
		screenShakeHit.Shake();
		GameMaster.FreezeTime(0.18f);
		if (NewPlayer.Instance.attackingDown) {
			NewPlayer.Instance.ForceJump(NewPlayer.Instance.jumpForce);
		}
		base.GetHit(pb, hit);
	}

	/// <summary>
	/// Lets subclasses skip this class's hit reaction and run only the base handling.
	/// </summary>
	protected void BaseGetHit (PhysicsBase pb, Collider2D hit) {
		base.GetHit(pb, hit);
	}

	private void SpawnLifeOrb(float chance) {
		if (Random.value <= chance) {
			GameObject orb = Instantiate(GameMaster.Instance.lifeOrbPrefab);
			LifeOrb lo = orb.GetComponent<LifeOrb>();
			lo.Init(transform.position);
		}
	}

	protected virtual void TriggerUp() {
	}
	protected virtual void TriggerDown() {
		// Clears the attack only once attackReadyTime plus 0.25 s has passed, so landing during
		// the wind-up does not end it. Example: attackReadyTime 1 clears after 1.25 s.
		if (isAttacking && Time.time - attackStart > attackReadyTime + 0.25f) {
			isAttacking = false;
		}
	}
	protected virtual void TriggerLeft() {
		// Steers only when not attacking and the down probe hit this step.
		if (isAttacking || !GetProbe(Probe.Type.Down)) {
			return;
		}
		// camera doesn't want them to jump off the screen
		ScreenBox a = CameraMovement.c.active;
		// At or past the active screen box's left edge no input is set, and the Left result is
		// cleared so TriggerRight sees no floor to the left.
		if (transform.position.x <= a.transform.position.x - a.width / 2f) {
			SetProbe(Probe.Type.Left, false);
		} else {
			// Keeps the current direction when both sides have floor. Example: x is -1, Left sets
			// -1 again, Right sees Left true and x -1 and returns; from x 0, the enemy goes left.
			if (GetProbe(Probe.Type.Right) && currentInput.x == 1f) {
				return;
			}
			currentInput.x = -1f;
		}
	}
	protected virtual void TriggerRight() {
		if (isAttacking || !GetProbe(Probe.Type.Down)) {
			return;
		}
		// camera doesn't want them to jump off the screen
		ScreenBox a = CameraMovement.c.active;
		if (transform.position.x >= a.transform.position.x + a.width / 2f) {
			SetProbe(Probe.Type.Right, false);
		} else {
			if (GetProbe(Probe.Type.Left) && currentInput.x == -1f) {
				return;
			}
			currentInput.x = 1f;
		}
	}
	protected virtual void TriggerAttack() {
		if (isAttacking) {
			return;
		}
		isAttacking = true;
		attackStart = Time.time;
		if (anim && HasParameter(CHARGE)) {
			anim.SetTrigger(CHARGE);
		}
		// The target is captured now, so the lunge aims where the player stood when the charge
		// began.
		StartCoroutine(WaitForAttack(player.transform.position));
	}
	protected virtual IEnumerator WaitForAttack(Vector2 target) {
		yield return new WaitForSeconds(attackReadyTime);
		Attack(target);
	}
	protected virtual void Attack(Vector2 target) {
		currentInput.y = 10f;
		// Mathf.Sign returns 1 for zero. Example: target x 3, own x 5 gives x -15.
		currentInput.x = Mathf.Sign(target.x - transform.position.x) * 15f;
	}

	protected virtual void ApplyMovement() {
		// Scaled by the fixed step: with a 0.02 s step, an x of 15 adds 0.3 per step.
		AddImpulse(currentInput * Time.fixedDeltaTime);
	}

	public void RemoveBounds() {
		bounded = false;
		boundsMin = Vector2.zero;
		boundsMax = Vector2.zero;
	}
	public void SetBounds(Vector2 min, Vector2 max) {
		bounded = true;
		boundsMin = min;
		boundsMax = max;
	}

	/// <summary>
	/// Lunges at once at the player's current position, without the wind-up or setting isAttacking.
	/// </summary>
	public virtual void StartAttack() {
		Attack(player.transform.position);
	}

	/// <summary>
	/// Linear scan; only the Moving result is cached, so GetHit and TriggerAttack scan each time.
	/// </summary>
	private bool HasParameter(string p) {
		AnimatorControllerParameter[] parameters = anim.parameters;
		for (int i = 0; i < parameters.Length; i++) {
			if (parameters[i].name == p) {
				return true;
			}
		}
		return false;
	}
}
