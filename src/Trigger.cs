/*
 * Base proximity trigger. Update does nothing unless this trigger's root object name matches
 * FadeLoader's active scene and the trigger is not already recorded as used. Otherwise it keeps
 * the interact prompt in place and asks CheckForActivate. On true it calls Activate, then records
 * the use: NewSave triggers through PlayerStats.AddTrigger, other non-Persistent ones through
 * FadeLoader.AddRefreshTrigger. Unless customDisable is set, a visual trigger then disables its
 * component and any other deactivates its object. Subclasses override CheckForActivate and
 * Activate, call SetInteract for a prompt, and must call base.Awake.
 */
using UnityEngine;

public class Trigger : MonoBehaviour
{
    [SerializeField]
    public TriggerRefresh refresh = TriggerRefresh.OnSceneLoad;
    [HideInInspector]
    protected bool customDisable;

    public float triggerRange;
    [SerializeField]
    protected float triggerPosition;
    protected float tRangeSqr;

    [HideInInspector]
    public bool isVisual;

    protected Animator interact;
    [HideInInspector]
    public bool useInteractOffset;
    [HideInInspector]
    public Vector2 interactOffset;

    Transform root;
    string rootName;
    public Vector2 startPos
    {
        get;
        private set;
    }

    string RootName
    {
        get
        {
            // The cached name is refreshed whenever the trigger is reparented under a different
            // root.
            if (root == null || root != transform.root)
            {
                root = transform.root;
                rootName = root.name;
            }
            return rootName;
        }
    }

    /// <summary>The point triggerPosition above the trigger, where the gizmo draws the range and
    /// range checks measure from.</summary>
    protected Vector2 TriggerPoint
    {
        get { return (Vector2)transform.position + Vector2.up * triggerPosition; }
    }

    public void SetStartPos()
    {
        // The Vector3 converts to Vector2, dropping z.
        startPos = new Vector3(transform.position.x, transform.position.y + triggerPosition, transform.position.z);
    }

    public virtual void Awake()
    {
        // Any later change to triggerRange must recompute this square, as RandomAnim does.
        tRangeSqr = triggerRange * triggerRange;
    }

    protected void SetInteract()
    {
        interact = Instantiate(InputHandler.interactPrefab).GetComponent<Animator>();

        if (!useInteractOffset)
        {
            // The default prompt sits half the range above the trigger, e.g. 2 units up for a
            // range of 4.
            interactOffset = new Vector2(0, triggerRange / 2);
        }

        interact.transform.position = transform.position + (Vector3)interactOffset;
        interact.transform.parent = transform;
        HideInteract();
        // Subscribes so the prompt hides on screen transitions; OnDestroy unsubscribes only if a
        // prompt exists.
        CameraMovement.onScreenTransition += HideInteract;
    }

    public void HideInteract()
    {
        if (!interact || !interact.gameObject.activeInHierarchy)
        {
            return;
        }

        // Moves the prompt far away until Update places it again.
        interact.transform.position = new Vector3(9001, 9001);
        interact.SetBool("Hidden", true);
        interact.Play("Hide", -1, 1);
    }

    public virtual void OnEnable()
    {
        // The checks rely on enum order: values below Persistent count as recordable. A used
        // trigger is switched off the same way as in Update.
        if (refresh < TriggerRefresh.Persistent && PlayerStats.FindTrigger(this))
        {
            if (!isVisual)
            {
                gameObject.SetActive(false);
            }
            else
            {
                enabled = false;
            }
        }
    }

    public virtual void Update()
    {
        if (FadeLoader.fl.activeScene != RootName || (refresh < TriggerRefresh.Persistent && PlayerStats.FindTrigger(this)))
        {
            return;
        }

        if (interact)
        {
            interact.transform.position = transform.position + (Vector3)interactOffset;
            interact.transform.rotation = Quaternion.identity;
        }

        if (CheckForActivate())
        {
            Activate();
            // Persistent triggers are never recorded or disabled, so they can fire on every frame
            // the check passes.
            if (refresh != TriggerRefresh.Persistent)
            {
                if (refresh == TriggerRefresh.NewSave)
                {
                    PlayerStats.AddTrigger(this);
                }
                else
                {
                    FadeLoader.AddRefreshTrigger(this);
                }

                if (!customDisable)
                {
                    if (isVisual)
                    {
                        enabled = false;
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        if (interact)
        {
            CameraMovement.onScreenTransition -= HideInteract;
        }
    }

    protected virtual bool CheckForActivate()
    {
        if (GameMaster.Instance.isPaused)
        {
            return false;
        }

        // Squared distance avoids a square root. At range 3, the player must be closer than 3
        // units (squared 9) to the point triggerPosition above the trigger, and a disabled player
        // never triggers.
        return ((Vector2)NewPlayer.Instance.transform.position - TriggerPoint).sqrMagnitude < tRangeSqr && !NewPlayer.Instance.disabled;
    }

    protected virtual void Activate()
    {
    }

    protected virtual void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(new Vector3(transform.position.x, transform.position.y + triggerPosition, transform.position.z), triggerRange);
        if (useInteractOffset)
        {
            Gizmos.color = Color.yellow;
            // The prompt gizmo is drawn only for a custom offset.
            Gizmos.DrawWireSphere(transform.position + (Vector3)interactOffset, .25f);
        }
    }
}
