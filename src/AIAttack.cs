/*
 * Runs a hitbox that a parent object fires. Activation turns on the collider and any sprite or
 * mesh renderer, places the box at the parent, and can move it at a fixed velocity. FixedUpdate
 * advances a target position once per physics step, and Update interpolates between the last two
 * targets so the motion stays smooth between ticks. The attack ends when its lifetime passes or it
 * travels past the distance limit. With dieOnImpact and a nonzero velocity, it also ends when
 * either of two ground raycasts hits. Start must run before ActivateAttack, because it fetches the
 * collider and the parent.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class AIAttack : MonoBehaviour {
    public float lifeTime;
    public float distance;
    [SerializeField]
    private bool dieOnImpact;
    [SerializeField]
    private bool followSource;

    private Vector2 velocity;
    private BoxCollider2D box;
    private SpriteRenderer sr;
    private MeshRenderer mr;
    private bool visual;
    /// <summary>
    /// Holds the Time.time of activation, or -1 while inactive; Update and FixedUpdate do nothing
    /// while it is negative.
    /// </summary>
    private float alive = -1f;
    private Transform parent;
    private Vector2 origin;
    private List<Raycaster> rays = new List<Raycaster>();

    private Vector2 lastPosition;
    private Vector2 nextPosition;
    private LayerMask ground;

    private void Start() {
        ground = 1 << LayerMask.NameToLayer("Ground");
        box = GetComponent<BoxCollider2D>();
        sr = GetComponent<SpriteRenderer>();
        mr = GetComponent<MeshRenderer>();
        if (sr || mr) {
            visual = true;
        }
        box.enabled = false;
        // Squared so Update can compare it directly with sqrMagnitude; a limit of 3 becomes 9.
        distance *= distance;
        parent = transform.parent;
    }

    private void Update() {
        if (alive < 0f) {
            return;
        }
        if (Time.time - alive > lifeTime) {
            Deactivate();
        } else if (((Vector2)transform.position - origin).sqrMagnitude > distance) {
            Deactivate();
        } else if (dieOnImpact && velocity != Vector2.zero) {
            // One ray points along the launch velocity and one against it, both placed relative to
            // the current position.
            RaycastHit2D h = rays[0].Raycast((Vector2)transform.position + rays[0].mainOrigin, rays[0].mainDirection);
            RaycastHit2D h2 = rays[1].Raycast((Vector2)transform.position + rays[1].mainOrigin, rays[1].mainDirection);
            if (h.collider || h2.collider) {
                Deactivate();
                return;
            }
        }
        // Blend factor is how far the frame is into the physics step: with fixedDeltaTime 0.02 and
        // 0.01 s past fixedTime it is 0.5, halfway between targets.
        Vector2 d = Vector2.Lerp(lastPosition, nextPosition, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);
        if (followSource) {
            transform.localPosition = d;
        } else {
            transform.position = d;
        }
    }

    private void FixedUpdate() {
        if (alive < 0f || velocity == Vector2.zero) {
            return;
        }
        lastPosition = nextPosition;
        if (followSource) {
            // Velocity was already scaled to one physics step, so adding it once per FixedUpdate
            // moves v units per second.
            nextPosition = (Vector2)transform.localPosition + velocity;
        } else {
            nextPosition = (Vector2)transform.position + velocity;
        }
    }

    public void ActivateAttack() {
        // A zero velocity leaves the box in place, and no rays are created.
        ActivateAttack(Vector2.zero);
    }

    public void ActivateAttack(Vector2 v) {
        box.enabled = true;
        if (visual) {
            SetVisual(true);
        }
        alive = Time.time;
        origin = parent.transform.position;
        if (followSource) {
            nextPosition = Vector2.zero;
            transform.localPosition = nextPosition;
        } else {
            nextPosition = parent.transform.position;
            transform.position = nextPosition;
        }
        // Both ends start equal so the first interpolation does not jump.
        lastPosition = nextPosition;
        // Per-step displacement: v = (10, 0) with fixedDeltaTime 0.02 gives (0.2, 0).
        velocity = v * Time.fixedDeltaTime;
        // Old raycasters are cleared and two added on each activation, so rays[0] and rays[1]
        // belong to the current shot.
        rays.Clear();
        if (v != Vector2.zero && dieOnImpact) {
            rays.Add(new Raycaster());
            rays.Add(new Raycaster());
            rays[0].Init(ground, Vector2.zero, v, box.size, transform);
            rays[1].Init(ground, Vector2.zero, -v, box.size, transform);
        }
    }

    private void SetVisual(bool on) {
        if (sr) {
            sr.enabled = on;
        }
        if (mr) {
            mr.enabled = on;
        }
    }

    private void Deactivate() {
        alive = -1f;
        if (dieOnImpact && velocity != Vector2.zero) {
            rays.Clear();
        }
        box.enabled = false;
        SetVisual(false);
        transform.position = parent.transform.position;
    }
}
