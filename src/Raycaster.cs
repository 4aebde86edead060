/*
 * Wraps one directional ray tied to a parent transform, sized to reach from its origin to the edge
 * of the box. PhysicsBase calls Init with the box once per ray and then Raycast on every collision
 * pass. Raycast returns the first hit that is not the parent or a direct child of it. Ground rays
 * remember their last origin and whether they rest on a platform, so layer 9 colliders can be
 * landed on from above but are skipped while the ray rises.
 */
using UnityEngine;

public class Raycaster {
    private const string MOVING = "Moving";

    static LayerMask onlySwing = 1 << 10;

    LayerMask mask;

    public float distance;

    public RaycastHit2D[] hit { get; private set; }

    public Vector2 mainOrigin;
    public Vector2 mainDirection;

    public Transform parent;
    public bool isGroundCast;
    private bool canCollideWithPlatform = false;
    private bool badCollide = false;

    /// <summary>
    /// Origin and direction of the latest cast; for ground rays prevOrigin.y also decides whether
    /// platforms are included.
    /// </summary>
    Vector2 prevOrigin;
    Vector2 prevDirection;
    float prevTime;

    public Raycaster() {
        mask = -1;
        prevOrigin = Vector2.zero;
        prevDirection = Vector2.zero;
    }

    public Raycaster (LayerMask mask) {
        this.mask = mask;
        prevOrigin = Vector2.zero;
        prevDirection = Vector2.zero;
    }

    /// <summary>
    /// Distance runs from origin to the box edge along direction. Straight rays use half the box
    /// side minus the origin offset: box (1,2), zero origin and direction down give 1. Diagonal
    /// rays take the nearer crossing of the line y = slope*x + intercept with the box's sides.
    /// </summary>
    public void Init(LayerMask mask, Vector2 origin, Vector2 direction, Vector2 box, Transform t) {
        this.mask = mask;
        parent = t;
        direction.Normalize();

        mainOrigin = origin;
        mainDirection = direction;

        prevOrigin = (Vector2)t.position + origin;
        prevDirection = direction;

        if (direction.x == 0) {                                         //Find distance for raycasts in 4 directions
            distance = Mathf.Abs(box.y / 2 * direction.y - origin.y);
        } else {                                                        
            float slope = direction.y / direction.x;                    //y = mx + b
            if (slope == 0) {
                distance = Mathf.Abs(box.x / 2 * direction.x - origin.x);
            } else {
                float bX = box.x / 2 * Mathf.Sign(direction.x);
                float bY = box.y / 2 * Mathf.Sign(direction.y);
                float yIntercept = origin.y - origin.x * slope;
                float distX = Vector2.Distance(origin, new Vector2(bX, slope * bX + yIntercept));
                float distY = Vector2.Distance(origin, new Vector2((bY - yIntercept) / slope, bY));
                distance = Mathf.Min(distX, distY);
            }
        }

    }

    /// <summary>
    /// Recomputes distance for a new box size, keeping mask, origin and direction.
    /// </summary>
    public void UpdateBox(Vector2 box) {
        Init(mask, mainOrigin, mainDirection, box, parent);
    }

    public void SetAsGround(bool isGround) {
        isGroundCast = isGround;
    }

    public RaycastHit2D Raycast(Vector2 origin, Vector2 dir, int ignoreLayers = 0) {
        LayerMask useMask;
        if (isGroundCast) {
            // Platforms are included while the ray is level with or below its last origin, or
            // while it already rests on a platform.
            if (prevOrigin.y >= origin.y || canCollideWithPlatform) { 
                useMask = mask + (1 << 9);
            } else {
                useMask = mask;
            }
        } else {
            useMask = mask;
        }

        // Removes the ignored bits only when all of them are in the mask.
        if(useMask == (useMask | ignoreLayers)) {
            useMask -= ignoreLayers;                //Ignoring layers
        }

        // When the mask is exactly this single bit, no cast happens unless the player is
        // attacking.
        if(useMask == onlySwing && !NewPlayer.Instance.isAttacking) {
            return new RaycastHit2D();
        }

        hit = Physics2D.RaycastAll(origin, dir, distance, useMask);

        for (int i = 0; i < hit.Length; i++) {
            // A platform hit in the first quarter of the ray that is not tagged Moving is passed
            // over and clears the resting state. A platform reached that deep inside the box is
            // therefore not snapped onto.
            if (hit[i].collider != null && hit[i].collider.transform != parent && hit[i].collider.transform.parent != parent) {
                if (hit[i].collider.gameObject.layer == 9) { //platform
                    if (hit[i].fraction < 0.25f && hit[i].collider.tag != MOVING) {
                        canCollideWithPlatform = false;
                        badCollide = true;
                    } else {
                        canCollideWithPlatform = true;
                        prevOrigin = origin;
                        prevDirection = dir;
                        return hit[i];
                    }
                } else {
                    canCollideWithPlatform = false;
                    prevOrigin = origin;
                    prevDirection = dir;
                    return hit[i];
                }
            }
            badCollide = false;
        }
        // On a miss the origin is still recorded, so the next ground cast compares against it.
        prevOrigin = origin;
        prevDirection = dir;
        return new RaycastHit2D();
    }

    public RaycastHit2D[] RaycastAll() {
        return Physics2D.RaycastAll(mainOrigin + (Vector2)parent.transform.position, mainDirection, distance, mask);
    }

    public void RemoveFromMask(string layer) {
        // Subtracts the bit only when set, so repeated calls leave other bits intact.
        int bit = 1 << LayerMask.NameToLayer(layer);
        if (mask == (mask | bit)) {
            mask -= bit;
        }
    }

    public void AddToMask(string layer) {
        // Adds the bit only when unset, so repeated calls do not carry into other bits.
        int bit = 1 << LayerMask.NameToLayer(layer);
        if(mask != (mask | bit)) {
            mask += bit;
        }
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(prevOrigin, prevOrigin + prevDirection * distance);
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.green;
        Gizmos.DrawLine(prevOrigin, prevOrigin + prevDirection * distance);
    }
}
