/*
 * A companion sprite that bobs in place inside its cage or, once freed, trails the player and
 * flies to points to pick up or drop objects. Update picks the mode from free each frame. Flutter
 * and CagedFlutter both write offset, which FollowPlayer or CagedFlutter then turn into a
 * position. Carry and drop requests set movingTo and hasTarget, and a coroutine held in routine
 * waits until FollowPlayer clears hasTarget on arrival before it parents or releases the object.
 * Carried objects hang from a child tether point that RotateTether turns toward the bird. Instance
 * finds one bird lazily, and extra birds destroy themselves in Start and OnLoadGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bird : MonoBehaviour, InventoryItem
{
	public delegate void BirdActionDelegate();

	[SerializeField]
	private Sprite[] frames;

	[SerializeField]
	private float animSpeed;

	[SerializeField]
	private AudioClip gateUnlock;

	public TrailRenderer trail;

	public Gradient origTrailColor;

	private int animFrame;

	[SerializeField]
	private Vector2 rootOffset;

	private Vector2 offset;

	private Transform player;

	private Vector2 movingTo;

	private bool hasTarget;

	private float dist;

	private float speed;

	private float minSpeed = 0.5f;

	private float maxSpeed = 2f;

	private float minDist = 0.5f;

	private float flip;

	[SerializeField]
	public bool free;

	private Coroutine routine;

	public PhysicsBase tetherPoint { get; private set; }

	public Transform carriedObject { get; private set; }

	private static Bird instance = null;

	public static Bird Instance
	{
		get
		{
			// Unity treats a destroyed object as false, so the lookup runs again whenever the
			// cached bird is missing or gone.
			if (!Bird.instance)
			{
				Bird.instance = UnityEngine.Object.FindObjectOfType<Bird>();
			}
			return Bird.instance;
		}
	}

	private void Start()
	{
		// OnInstantiate calls Start by hand. A bird that already has its player skips setup, so it
		// does not get a second Animate loop.
		if (this.player)
		{
			return;
		}
		if (Bird.Instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		this.player = GameObject.Find("Player").transform;
		// A caged bird bobs around the world position it was placed at. Once freed, rootOffset is
		// an offset from the player instead.
		if (!this.free)
		{
			this.rootOffset = base.transform.position;
		}
		this.offset = this.rootOffset;
		this.SetupTether();
		this.origTrailColor = this.trail.colorGradient;
		base.InvokeRepeating("Animate", 0f, this.animSpeed);
	}

	private void SetupTether()
	{
		if (this.tetherPoint)
		{
			return;
		}
		// This is built lazily here and from CarryObject, so carrying works even before Start has
		// run.
		this.tetherPoint = new GameObject("TetherPoint", new Type[]
		{
			typeof(PhysicsBase)
		}).GetComponent<PhysicsBase>();
		this.tetherPoint.transform.parent = base.transform;
		this.tetherPoint.transform.localPosition = Vector3.zero;
		this.tetherPoint.AddTether(base.transform, 0.1f);
	}

	private void Update()
	{
		// flip eases toward the player's faceDir at a rate of 5 per second and mirrors the free
		// bird's horizontal offset.
		this.flip = Mathf.Lerp(this.flip, this.player.GetComponent<NewPlayer>().faceDir, Time.deltaTime * 5f);
		if (this.free)
		{
			this.Flutter();
			this.FollowPlayer();
		}
		else
		{
			this.CagedFlutter();
		}
		this.RotateTether();
	}

	private void Flutter()
	{
		this.offset.y = this.rootOffset.y + Mathf.Sin(Time.time * 3f) / 1.5f;
		// With rootOffset (-0.75, 0.75) and flip 1, x swings between -1.25 and -0.25 and y between
		// about 0.08 and 1.42, relative to the player.
		this.offset.x = this.flip * this.rootOffset.x + Mathf.Cos(Time.time * 1.15f) / 2f;
	}

	private void Animate()
	{
		// InvokeRepeating calls this every animSpeed seconds, and the modulo wraps the frame back
		// to 0.
		this.animFrame = (this.animFrame + 1) % this.frames.Length;
		base.GetComponent<SpriteRenderer>().sprite = this.frames[this.animFrame];
	}

	private void CagedFlutter()
	{
		this.offset.y = this.rootOffset.y + Mathf.Sin(Time.time * 3f) / 6f;
		base.transform.position = this.offset;
	}

	public void FreeBird(bool playSound = true)
	{
		this.free = true;
		if (playSound)
		{
			AudioPool.PlayOneShot(this.gateUnlock, 1f, 1f);
		}
		// The bird is detached from its parent first because DontDestroyOnLoad applies only to
		// root objects. Only Instance is kept across loads.
		Bird.Instance.transform.SetParent(null);
	    if (this == Bird.Instance)
	    {
	        DontDestroyOnLoad(this);
	    }
		SpriteRenderer sr = base.GetComponent<SpriteRenderer>();
		sr.sortingLayerName = "Player";
		sr.sortingOrder = 0;
		base.GetComponent<DialogueParser>().enabled = false;
		DialogueTrigger dialogueTrigger = base.GetComponent<DialogueTrigger>();
		dialogueTrigger.DestroyInteract();
		dialogueTrigger.enabled = false;
		// From here on, rootOffset is read relative to the player rather than as a world position.
		this.rootOffset = new Vector2(-0.75f, 0.75f);
	}

	public void CarryObject(Transform obj)
	{
		this.CarryObject(obj, Vector2.zero);
	}

	public void CarryObject(Transform obj, Vector2 localPos)
	{
		this.SetupTether();
		// Only one object is carried at a time. A second request is ignored while one is held.
		if (this.carriedObject)
		{
			return;
		}
		this.carriedObject = obj;
		PhysicsBase physics = obj.GetComponent<PhysicsBase>();
		if (physics)
		{
			// Disabling its physics stops the object from moving itself while it rides on the
			// tether point.
			physics.enabled = false;
		}
		obj.parent = this.tetherPoint.transform;
		obj.localPosition = localPos;
		obj.localRotation = Quaternion.identity;
	}

	public void CarryObjectAt(Vector2 pos, Transform obj)
	{
		this.CarryObjectAt(pos, obj, Vector2.zero);
	}

	public void CarryObjectAt(Vector2 pos, Transform obj, Vector2 localPos, Bird.BirdActionDelegate action = null)
	{
		this.hasTarget = true;
		// The bird aims so that the object hung at localPos ends near pos. For example, pos (10,
		// 5) with localPos (0, -1) sends the bird to (10, 6).
		this.movingTo = pos - localPos;
		if (this.routine != null)
		{
			// Replacing the running routine drops its pending carry or drop, and that routine's
			// action is never called.
			base.StopCoroutine(this.routine);
		}
		this.routine = base.StartCoroutine(this.CarryCo(obj, localPos, action));
	}

	private IEnumerator CarryCo(Transform obj, Vector2 localPos, Bird.BirdActionDelegate action = null)
	{
		// Only FollowPlayer clears hasTarget, on arrival, and FollowPlayer runs only while the
		// bird is free.
		while (this.hasTarget)
		{
			yield return null;
		}
		this.CarryObject(obj, localPos);
		this.routine = null;
		if (action != null)
		{
			action();
		}
		yield break;
	}

	public void RemoveObject(bool destroy = true)
	{
		if (!this.carriedObject)
		{
			return;
		}
		if (destroy)
		{
			UnityEngine.Object.Destroy(this.carriedObject.gameObject);
			// Destroy takes effect at the end of the frame, so the name is still readable for this
			// log.
			Debug.Log("destroy: + " + this.carriedObject.gameObject.name);
		}
		else
		{
			Debug.Log("attempting to not destroy: + " + this.carriedObject.gameObject.name);
			PhysicsBase physics = this.carriedObject.GetComponent<PhysicsBase>();
			// An object with physics has its tether to the bird removed, and one without physics
			// is unparented.
			if (physics)
			{
				physics.RemoveTether(base.transform);
				Debug.Log("attempting to remove tether: + " + this.carriedObject.gameObject.name);
			}
			else
			{
				Debug.Log("attempting to make parent null: + " + this.carriedObject.gameObject.name);
				this.carriedObject.parent = null;
			}
		}
		this.carriedObject = null;
	}

	public void RemoveObjectAt(Vector2 pos, Bird.BirdActionDelegate action = null, bool destroy = true)
	{
		// A running carry or remove is waited out rather than stopped, so drops queue behind
		// pickups; RemoveCo takes up its point only once it starts.
		if (this.routine == null)
		{
			this.routine = base.StartCoroutine(this.RemoveCo(pos, action, destroy));
			return;
		}
		base.StartCoroutine(this.QueueRemove(this.RemoveCo(pos, action, destroy)));
	}

	private IEnumerator RemoveCo(Vector2 pos, Bird.BirdActionDelegate action = null, bool destroy = true)
	{
		this.hasTarget = true;
		// Unlike CarryObjectAt, the drop point is used as given, with no local offset.
		this.movingTo = pos;
		while (this.hasTarget)
		{
			yield return null;
		}
		this.RemoveObject(destroy);
		this.routine = null;
		if (action != null)
		{
			action();
		}
		yield break;
	}

	private IEnumerator QueueRemove(IEnumerator removeCoroutine)
	{
		// Several queued drops each poll this. Whichever sees routine free first claims it, so the
		// drops run one at a time.
		while (this.routine != null)
		{
			yield return null;
		}
		this.routine = base.StartCoroutine(removeCoroutine);
		yield break;
	}

	private void FollowPlayer()
	{
		// The bird heads for movingTo while a request is pending, and otherwise for its offset
		// from the player.
		Vector2 target = (!this.hasTarget) ? ((Vector2)this.player.position + this.offset) : this.movingTo;
		this.dist = ((Vector2)base.transform.position - target).sqrMagnitude;
		// dist is the squared distance, so a minDist of 0.5 means arrival within about 0.71 units.
		if (this.dist > this.minDist)
		{
			this.speed = Mathf.Lerp(this.speed, this.maxSpeed, Time.deltaTime);
		}
		else
		{
			this.hasTarget = false;
			this.speed = Mathf.Lerp(this.speed, this.minSpeed, Time.deltaTime);
		}
		// A lerp by deltaTime * speed closes a fixed share of the gap each frame: at speed 2 and
		// 60 frames a second, about 3.3 percent.
		base.transform.position = Vector2.Lerp(base.transform.position, target, Time.deltaTime * this.speed);
	}

	private void RotateTether()
	{
		float angle = this.tetherPoint.transform.eulerAngles.z;
		Vector2 toBird = base.transform.position - this.tetherPoint.transform.position;
		// Atan2 gives the bird's direction from the tether point. Subtracting 90 degrees turns the
		// tether's local up axis toward that direction, and LerpAngle eases across the 360 degree
		// wrap.
		float targetAngle = Mathf.Atan2(toBird.y, toBird.x) * Mathf.Rad2Deg - 90f;
		this.tetherPoint.transform.eulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(angle, targetAngle, Time.deltaTime * 5f));
	}

	public void OnInstantiate()
	{
		this.Start();
		// The bird is freed without the unlock sound and then placed on the player.
		Bird.Instance.FreeBird(false);
		Bird.Instance.transform.position = NewPlayer.Instance.transform.position;
	}

	public void OnItemAdd()
	{
		Bird.Instance.FreeBird();
		Bird.Instance.GetComponent<InventoryTrigger>().Enable();
	}

	public void OnLoadGame()
	{
	    // A duplicate left over after a load removes itself, so the singleton stays unique.
	    if (Bird.Instance != this)
	    {
	        Destroy(gameObject);
	    }
	}
}
