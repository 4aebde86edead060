/*
 * A rectangular screen region given by center, width and height. At Start it wraps foreground
 * children in scaled parallax containers, records the parallax objects and their start positions,
 * hides all children, computes its bounds and adds four disabled edge colliders. Each frame it
 * checks GameMaster's frameActivators against those bounds. The player entering makes it call
 * CameraMovement.c.SetActive with this box, another activator entering switches collider-bearing
 * children on, and an empty box switches them off again. SetScreenLock and SetTopLock turn the
 * edge colliders on to wall the region in.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenBox : MonoBehaviour
{
	public enum CameraSize
	{
		Default,
		ZoomIn,
		ZoomOut,
		Custom
	}

	public enum BoxSize
	{
		MatchCameraSize,
		SlightParallax,
		Large,
		Custom
	}

	[HideInInspector]
	public ScreenBox.CameraSize cameraSize;

	[HideInInspector]
	public float width;

	[HideInInspector]
	public float height;

	[HideInInspector]
	public Vector2 center;

	[HideInInspector]
	public float camOrtho;

	[HideInInspector]
	public ScreenBox.BoxSize boundingSize = ScreenBox.BoxSize.Custom;

	[HideInInspector]
	public Vector2 focusOffset = Vector2.zero;

	public Vector2 playerOffset = Vector2.zero;

	private Transform player;

	[HideInInspector]
	public Vector2 min;

	[HideInInspector]
	public Vector2 max;

	[HideInInspector]
	public bool moveFocus;

	[HideInInspector]
	public Vector3 lastCamPos;

	[HideInInspector]
	public bool collidersActive;

	[HideInInspector]
	public bool moveWithTransform = true;

	/// <summary>
	/// AddScreenLocks fills this in the order top, right, bottom, left, and SetScreenLock and
	/// SetTopLock rely on that order.
	/// </summary>
	private List<BoxCollider2D> locks = new List<BoxCollider2D>();

	[SerializeField]
	private List<GameObject> lockGraphics = new List<GameObject>();

	public List<Transform> parallaxObjects { get; private set; }

	/// <summary>
	/// These are world positions taken after wrapping, in the same order as parallaxObjects.
	/// </summary>
	public List<Vector3> parallaxOrigins { get; private set; }

	private void Start()
	{
		// A box that has already been set up skips the rest, so children are not wrapped twice.
		if (this.parallaxObjects != null && this.parallaxObjects.Count > 0)
		{
			return;
		}
		CameraSettings camset = CameraMovement.c.camset;
		Vector2 viewSize = CameraMovement.c.OrthoSize(this.camOrtho);
		if (viewSize.x > this.width)
		{
			// This shrinks the ortho size so its width, at the camera's aspect, matches the box.
			// For example, width 16 at aspect 1.6 gives camOrtho 5.
			this.camOrtho = this.width / 2f / Camera.main.aspect;
			viewSize = CameraMovement.c.OrthoSize(this.camOrtho);
		}
		if (viewSize.y > this.height)
		{
			this.camOrtho = this.height / 2f;
			viewSize = CameraMovement.c.OrthoSize(this.camOrtho);
		}
		List<Transform> children = new List<Transform>();
		// The children are copied first because the loop below reparents them, which would disturb
		// a live enumeration of the transform.
		foreach (Transform child in base.transform)
		{
			children.Add(child);
		}
		for (int i = 0; i < children.Count; i++)
		{
			// Only children in front of orthoZero are wrapped. Transitions and containers that
			// already exist are left alone.
			if (!children[i].GetComponent<Transition>() &&
			    children[i].position.z < camset.orthoZero &&
				children[i].name != "ProceduralForegroundContainer")
			{
				// Example: orthoZero 0, orthoBack 10 and z -5 give depth 0.5. With width 40, a
				// view x of 20, height 20 and a view y of 12, travelX is 10 and travelY is 4.
				float depth = (camset.orthoZero - children[i].position.z) / (camset.orthoBack - camset.orthoZero);
				float travelX = depth * (this.width - viewSize.x);
				float travelY = depth * (this.height - viewSize.y);
				bool moreTravelX = travelX > travelY;

				GameObject container = new GameObject("ProceduralForegroundContainer");
				container.transform.SetParent(base.transform);
				container.transform.localPosition = new Vector3(0f, 0f, children[i].position.z);
				// The container keeps the child's local coordinate on the axis with less travel,
				// so scaling moves the child only along the other axis.
				container.transform.localPosition += (moreTravelX ? new Vector3(0f, children[i].localPosition.y, 0f) : new Vector3(children[i].localPosition.x, 0f, 0f));
				children[i].SetParent(container.transform);

				float travelRatio = moreTravelX ? (travelX / this.width) : (travelY / this.height);
				float margin = .1f;
				// Continuing the example, travelRatio is 10 / 40 = 0.25, and the scale is 1 + 0.25
				// * 1.1 = 1.275.
				container.transform.localScale = Vector3.one * (1f + travelRatio * (1f + margin));
			}
		}
		this.parallaxObjects = this.GetParallaxObjects();
		this.parallaxOrigins = new List<Vector3>();
		foreach (Transform parallaxObject in this.parallaxObjects)
		{
			this.parallaxOrigins.Add(parallaxObject.position);
		}

		// Every child is hidden here, including the new containers.
		foreach (Transform child in base.transform)
		{
			child.gameObject.SetActive(false);
		}
		this.min = new Vector2(this.center.x - this.width / 2f, this.center.y - this.height / 2f);
		this.max = new Vector2(this.center.x + this.width / 2f, this.center.y + this.height / 2f);
		this.AddScreenLocks();
		// The bounds and lastCamPos use center, not the transform position.
		this.lastCamPos = this.center + this.focusOffset;
	}

	private List<Transform> GetParallaxObjects()
	{
		List<Transform> objects = new List<Transform>();
		foreach (Transform child in base.transform)
		{
			// RectTransform children are skipped. Children tagged ParallaxGroup are flattened into
			// their members, and other children are added as they are.
			if (child is RectTransform)
			{
				continue;
			}
			if (child.tag == "ParallaxGroup")
			{
				objects.AddRange(this.RecursiveAdd(child));
			}
			else
			{
				objects.Add(child);
			}
		}
		return objects;
	}

	private List<Transform> RecursiveAdd(Transform t)
	{
		List<Transform> objects = new List<Transform>();
		foreach (Transform child in t)
		{
			if (child is RectTransform)
			{
				continue;
			}
			// A tagged group with no children is added as a single object.
			if (child.childCount > 0 && child.tag == "ParallaxGroup")
			{
				objects.AddRange(this.RecursiveAdd(child));
			}
			else
			{
				objects.Add(child);
			}
		}
		return objects;
	}

	private void Update()
	{
		// The first frame only caches the player, so CheckActive starts one frame later.
		if (this.player == null)
		{
			this.player = NewPlayer.Instance.transform;
			return;
		}
		this.CheckActive();
	}

	private void CheckActive()
	{
		bool anyInside = false;
		for (int i = 0; i < GameMaster.Instance.frameActivators.Count; i++)
		{
			// The bounds are strict, so an activator exactly on an edge counts as outside.
			if (GameMaster.Instance.frameActivators[i].position.x > this.min.x)
			{
				if (GameMaster.Instance.frameActivators[i].position.x < this.max.x)
				{
					if (GameMaster.Instance.frameActivators[i].position.y > this.min.y)
					{
						if (GameMaster.Instance.frameActivators[i].position.y < this.max.y)
						{
							anyInside = true;
							// While the box is already active, the player being inside only
							// records the current camera position.
							if (GameMaster.Instance.frameActivators[i] == NewPlayer.Instance.transform)
							{
								if (CameraMovement.c.active == this)
								{
									this.lastCamPos = CameraMovement.c.currentPos;
								}
								else
								{
									CameraMovement.c.SetActive(this);
								}
							}
							else if (!this.collidersActive)
							{
								// Other activators switch colliders on just once per entry.
								// Colliders are turned off only when no activator at all is
								// inside.
								this.collidersActive = true;
								this.SetColliders(base.transform, true);
							}
						}
					}
				}
			}
		}
		if (!anyInside && this.collidersActive)
		{
			this.collidersActive = false;
			this.SetColliders(base.transform, false);
		}
	}

	private void SetColliders(Transform t, bool enabled)
	{
		// The box that is CameraMovement.c.active always keeps its children on.
		if (CameraMovement.c.active == this)
		{
			enabled = true;
		}
		foreach (Transform child in t)
		{
			// Children carrying Breakable, Chain or BossBase are skipped, along with everything
			// under them.
			if (!child.GetComponent<Breakable>() &&
			    !child.GetComponent<Chain>() &&
			    !child.GetComponent<BossBase>())
			{
				if (child.childCount > 0)
				{
					this.SetColliders(child, true);
				}
				// A child is toggled if it has a ScreenChangeAction or a Collider2D on itself or
				// below.
				if (child.GetComponent<ScreenChangeAction>() ||
				    // has a collider
				    child.GetComponent<Collider2D>() ||
				    child.GetComponentInChildren<Collider2D>())
				{
					child.gameObject.SetActive(enabled);
				}
			}
		}
	}

	private void AddScreenLocks()
	{
		// Each wall is 2 thick and centred 1 outside an edge, so its inner face sits on the edge.
		// The top and bottom walls are 4 longer, to close the corners. For example, width 20 and
		// height 10 put the top wall at (0, 6), sized 24 by 2.
		float[] offsetsX = new float[]
		{
			0f,
			this.width / 2f + 1f,
			0f,
			this.width / -2f - 1f
		};
		float[] offsetsY = new float[]
		{
			this.height / 2f + 1f,
			0f,
			this.height / -2f - 1f,
			0f
		};
		float[] widths = new float[]
		{
			this.width + 4f,
			2f,
			this.width + 4f,
			2f
		};
		float[] heights = new float[]
		{
			2f,
			this.height + 4f,
			2f,
			this.height + 4f
		};
		for (int i = 0; i < 4; i++)
		{
			BoxCollider2D lockCollider = base.gameObject.AddComponent<BoxCollider2D>();
			lockCollider.offset = new Vector2(offsetsX[i], offsetsY[i]);
			lockCollider.size = new Vector2(widths[i], heights[i]);
			lockCollider.enabled = false;
			this.locks.Add(lockCollider);
		}
	}

	public void SetScreenLock(bool on)
	{
		// The left wall stands for the lock state because SetTopLock can change the top wall on
		// its own. This must run after Start has filled locks.
		if (this.locks[3].enabled == on)
		{
			return;
		}
		// While locked, the object sits on the Ground layer so the walls act as ground.
		base.gameObject.layer = LayerMask.NameToLayer(on ? "Ground" : "Default");
		for (int i = 0; i < this.locks.Count; i++)
		{
			this.locks[i].enabled = on;
		}
		for (int j = 0; j < this.lockGraphics.Count; j++)
		{
			this.lockGraphics[j].SetActive(on);
		}
	}

	public void SetTopLock(bool on)
	{
		this.locks[0].enabled = on;
	}

	public bool ContainsPoint(Vector2 point)
	{
		// Unlike min and max, this test uses the transform position, and its bounds are strict.
		return point.x < base.transform.position.x + this.width / 2f &&
		    point.x > base.transform.position.x - this.width / 2f &&
		    point.y < base.transform.position.y + this.height / 2f &&
		    point.y > base.transform.position.y - this.height / 2f;
	}

	private void OnDrawGizmos()
	{
		if (Application.isEditor)
		{
			// In the editor the bounds are recomputed on every draw, so the outline follows
			// inspector edits.
			this.min = new Vector2(this.center.x - this.width / 2f, this.center.y - this.height / 2f);
			this.max = new Vector2(this.center.x + this.width / 2f, this.center.y + this.height / 2f);
		}
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(this.center, 0.25f);
		Gizmos.DrawLine(this.min, new Vector2(this.min.x, this.max.y));
		Gizmos.DrawLine(new Vector2(this.min.x, this.max.y), this.max);
		Gizmos.DrawLine(this.max, new Vector2(this.max.x, this.min.y));
		Gizmos.DrawLine(new Vector2(this.max.x, this.min.y), this.min);
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(this.center + this.focusOffset, 0.25f);
	}

	private void OnDrawGizmosSelected()
	{
		if (Application.isEditor)
		{
			// The selected box is drawn in green, the same way as the red outline.
			this.min = new Vector2(this.center.x - this.width / 2f, this.center.y - this.height / 2f);
			this.max = new Vector2(this.center.x + this.width / 2f, this.center.y + this.height / 2f);
		}
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(this.center, 0.25f);
		Gizmos.DrawLine(this.min, new Vector2(this.min.x, this.max.y));
		Gizmos.DrawLine(new Vector2(this.min.x, this.max.y), this.max);
		Gizmos.DrawLine(this.max, new Vector2(this.max.x, this.min.y));
		Gizmos.DrawLine(new Vector2(this.max.x, this.min.y), this.min);
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(this.center + this.focusOffset, 0.25f);
	}
}
