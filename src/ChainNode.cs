/*
 * Makes one node of a hanging chain act as a plain link, a grabbable fruit, or a cut point,
 * depending on nodeType. Start finds the node's index among its siblings and sets its sprite,
 * scale and raycast masks for that type. CollideWith then routes contact: a Grab node knocks the
 * player back or tethers them, depending on gauntlets. A Detach node hit on the attack layer
 * either splits the parent chain at this index or just wiggles. Deactivating a Grab node releases
 * its hidden fruit, which rots over the fruit's lifetime and then pops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChainNode : PhysicsBase {
	public enum NodeType { Chain, Grab, Detach }

	private Chain parentChain;
	private Vector3 mainScale;

	public NodeType nodeType;

	public bool isBomb;
	[SerializeField] public Sprite attachSprite;
	[SerializeField] public Sprite bombSprite;
	[SerializeField] public Sprite detachSprite;

	//ball variables
	public Fruit fruit;

	/// <summary>
	/// Backing value for active; the setter below also changes the fruit and the raycast masks.
	/// </summary>
	private bool p_active = true;
	private Coroutine ballDecay;
	public SpriteRenderer sr {get; private set;}

	//tether variables
	private int childLevel;
	/// <summary>
	/// Last time the player was seen still tethered; regrabbing needs 0.5 s to pass after this.
	/// </summary>
	private float tetherTime;
	private float wiggleTime = -1f;
	private float wiggleDuration = 0.3f;

	/// <summary>
	/// Only throttles the bounce sound to once per 0.5 s; the knock itself happens on every
	/// contact.
	/// </summary>
	private float lastKnock;

	//detach variables
	public LineRenderer disconnectLine;
	/// <summary>
	/// Used both to extend the raycast masks and to match the hit layer in CollideWith.
	/// </summary>
	private string attackLayer = "Swing";

	private BoxCollider2D boxCollider;

	//accessors
	
	
	public bool active {
		get {
			return p_active;
		}
		// Deactivating a Grab node spawns its fruit, stops raycasting against the player and hides
		// the node sprite; reactivating only restores the Player mask.
		set {
			if (!value && nodeType == NodeType.Grab) {
				EnableBall();
				RemovePlayer();
				sr.enabled = false;
			}
			if (value && nodeType == NodeType.Grab) {
				AddPlayer();
			}
			p_active = value;
		}
	}
    //METHODS
    protected override void Start () {
		//init stuff
		boxCollider = GetComponent<BoxCollider2D>();

		// Ends as the sibling index, e.g. 2 for the third child; KnockNode and DetachAtNode use
		// this value.
		childLevel = 0;
		while (childLevel < transform.parent.childCount) {
			if (transform.parent.GetChild(childLevel) == transform) break;
			childLevel++;
		}
		//proper setup
		if (nodeType == NodeType.Chain) {
			// Plain links are squashed to a tenth of their width.
			transform.localScale = new Vector3(0.1f,1,1);
		} else {
			sr = GetComponent<SpriteRenderer>();
			if (sr == null) {
				sr = gameObject.AddComponent<SpriteRenderer>();
			}
			parentChain = GetComponentInParent<Chain>();
			sr.sortingLayerName = parentChain.fruitLayerName;
			sr.sortingOrder = parentChain.fruitOrder;
			if (nodeType == NodeType.Grab) {
				mask = mask | (1 << LayerMask.NameToLayer("Player"));
				ignoreLayers = ignoreLayers | (1 << LayerMask.NameToLayer("Player"));
				sr.sprite = isBomb ? bombSprite : attachSprite;
                transform.localScale = Vector3.one;
				// Must run after sr.sprite is assigned, because it copies that sprite and reads
				// its rect and pivot.
				SetupSquishyBall();
			}
			if (nodeType == NodeType.Detach) {
				mask = mask | (1 << LayerMask.NameToLayer(attackLayer));
				ignoreLayers = ignoreLayers | (1 << LayerMask.NameToLayer(attackLayer));
				sr.sprite = detachSprite;
                transform.localScale = Vector3.one * 0.5f;
            }
		}

		// Captured after the type-specific scale so that SetScale multiplies from it.
		mainScale = transform.localScale;
		base.Start();
	}
	
	/// <summary>
	/// Four rays from the centre, one in each direction, all using the node's mask.
	/// </summary>
	protected override void SetRaycasts() {
		AddRaycaster(Vector2.zero, Vector2.up, mask, false);
		AddRaycaster(Vector2.zero, Vector2.down, mask, false);
		AddRaycaster(Vector2.zero, Vector2.left, mask, false);
		AddRaycaster(Vector2.zero, Vector2.right, mask, false);
	}

	public void AddGround() {
		for (int i = 0; i < raycasters.Count; i++) {
			raycasters[i].AddToMask("Ground");
		}
	}
	public void RemoveGround() {
		for (int i = 0; i < raycasters.Count; i++) {
			raycasters[i].RemoveFromMask("Ground");
		}
	}
	public void AddPlayer() {
		for (int i = 0; i < raycasters.Count; i++) {
			raycasters[i].AddToMask("Player");
		}
	}
	public void RemovePlayer() {
		for (int i = 0; i < raycasters.Count; i++) {
			raycasters[i].RemoveFromMask("Player");
		}
	}
	
	protected override void CollideWith(PhysicsBase pb, Collider2D hit) {
		// Plain links, inactive nodes and nodes with a disabled collider ignore every contact,
		// including the base handling.
		if (nodeType == NodeType.Chain || !active || !boxCollider.enabled) {
			return;
		}
		//pb collision check
		if (nodeType == NodeType.Grab && pb is NewPlayer) {
			// An invulnerable or disabled player is ignored without falling through to the base
			// collision.
			if (NewPlayer.Instance.invulnerable || NewPlayer.Instance.disabled) {
			} else if (!NewPlayer.Instance.hasGauntlets) {
				KnockPlayer();
			} else {
				InteractWithPlayer(pb as NewPlayer);
			}
		}
		//hit collision check
		else if (nodeType == NodeType.Detach && hit.gameObject.layer == LayerMask.NameToLayer(attackLayer)) {
			if (NewPlayer.Instance.swordSharpened) {
				parentChain.DetachAtNode(childLevel);
			} else {
				WiggleNode();
			}
		}else {
			base.CollideWith(pb, hit);
		}
	}

	private void InteractWithPlayer(NewPlayer p) {
		// While tethered, tetherTime keeps refreshing, so the grab branch opens only 0.5 s after
		// release; downward speed is cleared before teleporting.
		if (p.tether) {
			tetherTime = Time.time;
		}else if (Time.time - tetherTime > 0.5f) {
			p.velocity.y = Mathf.Max(0, p.velocity.y);
			p.Teleport(transform.position);
			p.tether = transform;
			parentChain.AttachPlayer(childLevel + 1);
            AudioPool.PlayOneShot(GameMaster.Instance.vineGrab);
        }
	}

	private void KnockPlayer() {
		// Spreads the knock back up the chain: full strength here, half on the previous node, a
		// quarter two nodes back.
		NewPlayer.Instance.ThrowPlayer(transform.position, 0.5f);
        if (Time.time - lastKnock > 0.5f) {
            AudioPool.PlayOneShot(GameMaster.Instance.bounceOffVine);
        }
        parentChain.KnockNode(childLevel, 1);
		parentChain.KnockNode(childLevel -1, 0.5f);
		parentChain.KnockNode(childLevel -2, 0.25f);
		lastKnock = Time.time;
	}

	private void WiggleNode() {
		parentChain.KnockNode(childLevel, 1);
		// The knock repeats on every hit, but the sound plays at most once per wiggleDuration.
		if (Time.time - wiggleTime > wiggleDuration) {
			wiggleTime = Time.time;
            AudioPool.PlayOneShot(GameMaster.Instance.vineWiggle);
        }
	}

	public void DetachPlayer() {
		GetComponentInParent<Chain>().DetachPlayer();
	}
	public void SetupSquishyBall() {
		string lookup = isBomb ? "Prefabs/BombFruit" : "Prefabs/BouncyFruit";
		fruit = Instantiate(Resources.Load<GameObject>(lookup)).GetComponent<Fruit>();
		fruit.transform.parent = transform.root;
		fruit.Teleport(transform.position);
		fruit.gameObject.SetActive(false);

		// A 64x64 sprite at 32 ppu scales the fruit to 2x2 units, and the child renderer's 0.5
		// scale cancels that, so the art draws at native size; a bottom-centre pivot gives
		// normPivot (0, -0.5).
		float width = sr.sprite.rect.width;
		float height = sr.sprite.rect.height;
		float ppu = sr.sprite.pixelsPerUnit;
		
		Vector2 normPivot = new Vector2(sr.sprite.pivot.x / width - .5f,
		                                sr.sprite.pivot.y / height - .5f);
		
		fruit.transform.localScale = new Vector3(width / ppu, height / ppu, 1f);
		
		
		SpriteRenderer s = fruit.GetComponentInChildren<SpriteRenderer>(true);
		s.sprite = sr.sprite;
		s.color = Color.white;
		s.transform.localScale = new Vector3(ppu / width,
		                                     ppu / height, 1);
		s.transform.localPosition = new Vector3(normPivot.x,
		                                        normPivot.y, 0);
		fruit.AdjustForOffset();
	}

	public void EnableBall() {
		//start roll and ball decay
		fruit.gameObject.SetActive(true);
		ResetBallPos();
		fruit.velocity = velocity;
		// Stops any earlier decay so that only one coroutine drives the fruit; it runs on the
		// fruit, not on this node.
		if (ballDecay != null) {
			fruit.StopCoroutine(ballDecay);
		}
		ballDecay = fruit.StartCoroutine(BallDecay());
	}
	
	IEnumerator BallDecay() {
		float start = Time.time;
		Color rotten = new Color(.4f,.25f,0f);
		// With a lifetime of 4 s, the fruit is halfway between white and brown at 2 s; when time
		// runs out it turns white again and pops.
		while (Time.time - start < fruit.lifetime) {
			fruit.SetColor(Color.Lerp(Color.white, rotten, (Time.time - start)/fruit.lifetime));
			yield return null;
		}
		fruit.SetColor(Color.white);
		fruit.Pop(this);
		ballDecay = null;
	}
	
	public void ResetBallPos() {
		Vector2 normPivot = new Vector2(sr.sprite.pivot.x / sr.sprite.rect.width - .5f,
		                                sr.sprite.pivot.y / sr.sprite.rect.height - .5f);
		SpriteRenderer s = fruit.GetComponentInChildren<SpriteRenderer>();
		
		// Converts the pivot offset into the fruit sprite's world units and places the fruit so
		// its art lines up with the node sprite.
		Vector2 pos = new Vector2(normPivot.x * s.sprite.rect.width / s.sprite.pixelsPerUnit,
		                          normPivot.y * s.sprite.rect.height / s.sprite.pixelsPerUnit);
		fruit.Teleport(transform.position - (Vector3)pos);
		fruit.transform.position = transform.position - (Vector3)pos;
	}

	public void SetScale(float s) {
		transform.localScale = mainScale * s;
	}
}
