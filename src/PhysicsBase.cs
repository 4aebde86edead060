/*
 * Runs a custom raycast-driven 2D physics step for a box-shaped object in place of Unity rigidbody
 * physics. Each FixedUpdate folds queued impulses into the velocity and passes it through
 * CalcPhysics. CalcPhysics adds the persistent force and applies tether limits. It then advances
 * the box in half-box steps until the Raycaster probes report a contact, and pushes the box out
 * along the summed hit normals. The resulting nextPosition is reached by lerping from prevPosition
 * in Update, so transform.position only sits on the physics position at the start of each fixed
 * step. Velocities are stored as per-step displacements, which is why forces and limits are
 * multiplied by fixedDeltaTime.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class PhysicsBase : MonoBehaviour {

    const string MOVING = "Moving";

    /// <summary>
    /// Indices into raycasters and normalEffects of the rays flagged as ground casts; only their
    /// push-outs are summed into groundNormal.
    /// </summary>
    protected List<int> groundVals = new List<int>();

    static float fDTSquared = 0;

    /// <summary>
    /// Layers probed by the four default rays; a zero mask makes SetRaycasts add none, so the
    /// object then has no collision rays.
    /// </summary>
    public LayerMask mask;
    /// <summary>
    /// Hits on these layers still trigger CollideWith, but the ray is then cast again without them,
    /// so they push nothing out themselves.
    /// </summary>
    public LayerMask ignoreLayers;
    [SerializeField]
    protected bool followSlope = false;
    public bool kinematic = false;
    public bool immovable = false;

    [SerializeField]
    public Vector2 persistentForce = new Vector2(0, -0.75f);

    [SerializeField]
    protected float fullStickSlope = 0;
    [SerializeField]
    protected float stickRange = 0;

    public float mass = 1f;
    public float friction = 0.25f;
    public float maxSlope = 60f;
    public float maxSpeed = 4f;
    public float maxFall = 20f;
    public float maxJump = 15f;

    public Vector2 startLocation { get; private set; }      //Position in level
    /// <summary>
    /// Collider size scaled by local scale, set in Start; it sets both the ray lengths and the step
    /// length in CalcPhysics.
    /// </summary>
    public Vector2 box;                             //Size
    public Vector2 boxOffset;                       
    /// <summary>
    /// Push-out vector from the latest collision pass; its direction gives the slope angle used for
    /// the next step's persistent force.
    /// </summary>
    protected Vector2 normalAdjust;
    public Vector2 groundNormal { get; protected set; }
    protected float angle;

    protected Vector3 prevPosition;                 //Previous Position, used for lerp
    protected Vector3 nextPosition;                 //Position to update to at next fixed update

    /// <summary>
    /// Stored as a displacement per fixed step, not per second.
    /// </summary>
    public Vector2 velocity;                        //Velocity applied to Character
    public Vector2 pendingVelocity;                 //Velocity to be applied during next LateFixedUpdate
    /// <summary>
    /// AddImpulse writes here, and the value moves into pendingVelocity at the start of the next
    /// FixedUpdate. An impulse raised during a step, for example from CollideWith, is therefore not
    /// wiped when that step clears pendingVelocity.
    /// </summary>
    protected Vector2 nextPendingVelocity;                 //Velocity to be applied during next LateFixedUpdate

    /// <summary>
    /// Extra velocity added every fixed step until persistentEndTime; both are set by
    /// AddPersistForce.
    /// </summary>
    protected Vector2 persistentAdd;                 
    protected float persistentEndTime;              

    protected List<Raycaster> raycasters = new List<Raycaster>();
    /// <summary>
    /// Per-ray push-out from the last collision check, index-aligned with raycasters; zero where
    /// that ray hit nothing.
    /// </summary>
    protected List<Vector2> normalEffects = new List<Vector2>();

    private bool tethered = false;
    /// <summary>
    /// Parallel lists where index i of each describes one tether; tetherObject holds null for
    /// tethers fixed to a point.
    /// </summary>
    private List<Vector2> tetherFocus = new List<Vector2>();
    private List<Transform> tetherObject = new List<Transform>();
    private List<float> tetherRadius = new List<float>();

    /// <summary>
    /// Contacts from the latest CheckCollisions pass, with matching normals in colNormals at the
    /// same index; both are cleared at every pass.
    /// </summary>
    public List<Collider2D> cols { get; protected set; }
    public List<Vector2> colNormals { get; protected set; }
    protected List<Collider2D> childColliders = new List<Collider2D>();

    /// <summary>
    /// Applied in Update as degrees per second about z while there are no contacts; any foreign hit
    /// in CheckCollisions resets it to zero.
    /// </summary>
    public float rotationPerFrame { get; protected set; }

    /// <summary>
    /// When set, nextPosition is clamped into boundsMin..boundsMax each step.
    /// </summary>
    protected bool bounded = false;
    public Vector2 boundsMin { get; protected set; }
    public Vector2 boundsMax { get; protected set; }

    /// <summary>
    /// Fixed-step lerp positions start at the current position, so the first Update does not jump.
    /// </summary>
    protected virtual void Start() {
        startLocation = transform.position;
        colNormals = new List<Vector2>();
        cols = new List<Collider2D>();

        // The field is static, so only the first instance to start computes it.
        if (fDTSquared == 0) 
            fDTSquared = Time.fixedDeltaTime * Time.fixedDeltaTime;

        BoxCollider2D bc = GetComponent<BoxCollider2D>();
        nextPosition = transform.position;
        // The box must be known before SetRaycasts, since each Raycaster derives its length from
        // it.
        box = Vector2.Scale(bc.size, transform.localScale);
        boxOffset = Vector2.Scale(bc.offset, transform.localScale);
        SetRaycasts();

        // Colliders on this object and its children are collected so rays that hit them are
        // skipped.
        childColliders = new List<Collider2D>(transform.GetComponentsInChildren<Collider2D>());

        nextPosition = transform.position;
        prevPosition = transform.position;

        velocity = Vector2.zero;

        // Immovable objects get slope limits of 90 degrees, so persistent force is fully rotated
        // toward any surface up to vertical. Their friction is large enough to cancel horizontal
        // velocity on any step with contact.
        if (immovable) {
            friction = 9001f;
            maxSlope = 90f;
            fullStickSlope = 90f;
            stickRange = 90f;
        }
    }

    //Add activator for update frame based on special requirements
    protected void SetActivator(Transform t, bool add) {
        // Does nothing without a GameMaster instance; the Contains check stops the transform being
        // added twice or removed when absent.
        if (!GameMaster.Instance) return;
        if (GameMaster.Instance.frameActivators.Contains(transform) != add) {
            if (add) GameMaster.Instance.frameActivators.Add(transform);
            else GameMaster.Instance.frameActivators.Remove(transform);
        }
    }

    /// <summary>
    /// Builds four rays from the box centre, and only the downward one is a ground ray. Ray order
    /// matters, because groundVals and normalEffects are indexed by it.
    /// </summary>
    protected virtual void SetRaycasts() {
        if(mask == 0) {
            return;
        }
        AddRaycaster(Vector2.zero, Vector2.down, mask, true);
        AddRaycaster(Vector2.zero, Vector2.up, mask);
        AddRaycaster(Vector2.zero, Vector2.left, mask);
        AddRaycaster(Vector2.zero, Vector2.right, mask);
    }

    /// <summary>
    /// Render-frame work: interpolates between the two fixed-step positions, spins or aligns the
    /// sprite, and refreshes tether foci from their moving objects.
    /// </summary>
    protected virtual void Update() {
        if (GameMaster.Instance.isPaused) {
            return;
        }

        if (!kinematic) {
            // The fraction is how far this frame lies into the current fixed step; 0.01 s into a
            // 0.02 s step gives 0.5, halfway from prevPosition to nextPosition.
            transform.position = Vector3.Lerp(prevPosition, nextPosition, (Time.time - Time.fixedTime) / Time.fixedDeltaTime);
        }

        if (rotationPerFrame != 0 && cols.Count < 1) {
            transform.localRotation = Quaternion.Euler(0, 0, transform.localEulerAngles.z + rotationPerFrame * Time.deltaTime);
        }

        if(followSlope) {
            // Turns the ground normal into a z rotation; a normal of (0,1) gives 90 - 90 = 0, so
            // the sprite stays upright on flat ground.
            Quaternion spriteRotation = groundNormal != Vector2.zero ? 
                Quaternion.Euler(0, 0, Mathf.Atan2(groundNormal.y, groundNormal.x) * Mathf.Rad2Deg - 90)
                : Quaternion.identity;
            transform.localRotation = Quaternion.Lerp(transform.localRotation, spriteRotation, Time.deltaTime * 10f);
        }

        // Recomputed from the list here, so a tether added between frames affects CalcPhysics only
        // after the next Update.
        tethered = tetherFocus.Count > 0;
        if(tethered) {
            for(int i = 0; i < tetherObject.Count; i++) {
                // Point tethers have a null object and keep their fixed focus.
                if(tetherObject[i]) tetherFocus[i] = tetherObject[i].position;
            }
        }
    }

    /// <summary>
    /// Runs one physics step on demand, outside Unity's fixed-step schedule.
    /// </summary>
    public void ForceFixed() {
        FixedUpdate();
    }

    //Physics Update
    protected virtual void FixedUpdate() {
        if (GameMaster.Instance.isPaused) {
            return;
        }

        // Impulses queued since the last step join pendingVelocity now; pendingVelocity enters
        // velocity once through CalcPhysics and is cleared at the end.
        pendingVelocity += nextPendingVelocity;
        nextPendingVelocity = Vector2.zero;

        if (Time.time < persistentEndTime) {            //Hacky method to add velocity to player after being latched onto by MiniHeavy
            velocity += persistentAdd;
        }

        if (!kinematic) {
            // Snapping the transform to the last target makes the raycasts in CalcPhysics start
            // from the physics position, not an interpolated one.
            prevPosition = nextPosition;
            transform.position = prevPosition;
        }

        if (!immovable) {
            velocity = CalcPhysics(velocity + pendingVelocity);
        } else {
            // Immovable objects skip queued impulses and never keep horizontal velocity.
            velocity = CalcPhysics(velocity);
            velocity.x = 0;
        }

        // Tiny motion is zeroed to stop endless drift; any magnitude below 0.0001 (squared 1e-8)
        // counts as stopped.
        if (velocity.sqrMagnitude < .00000001f || kinematic) {
            velocity = Vector2.zero;
        }
        
        pendingVelocity = Vector2.zero;
    }

    /// <summary>
    /// Registers a ray and its normalEffects slot at the same index; ground rays also record that
    /// index. Immovable objects never get ground rays, so their groundNormal stays zero.
    /// </summary>
    protected void AddRaycaster(Vector2 origin, Vector2 dir, LayerMask mask, bool isGround = false) {
        if (immovable) isGround = false;
        Raycaster r = new Raycaster();
        r.Init(mask, origin, dir, box, transform);
        r.SetAsGround(isGround);
        raycasters.Add(r);
        normalEffects.Add(Vector2.zero);
        if (isGround) groundVals.Add(normalEffects.Count - 1);
    }

    protected void AddRaycaster(Vector2 origin, Vector2 dir) {
        // -1 sets every layer bit.
        LayerMask allLayers = -1;
        AddRaycaster(origin, dir, allLayers, false);
    }

    //
    //Custom physics calculation, applied to Character velocity and position every update
    //
    public Vector2 CalcPhysics(Vector2 v) {
        //Adjust perisitent gravity based on angle
        if(normalAdjust != Vector2.zero) {
            // Angle between persistentForce and the surface's inward direction, signed by which
            // way the surface faces. On flat ground with downward force, -normalAdjust also points
            // down, so the angle is 0.
            angle = Vector2.Angle(persistentForce, -normalAdjust) * -Mathf.Sign(normalAdjust.x);
        } else {
            angle = 0;
        }
        // v is already a per-step displacement; the persistent force arrives scaled by
        // fixedDeltaTime.
        Vector2 add = v + AddPersistentForce(angle);

        if (tethered) {
            add = AdjustForTethers(add);
        }

        //Move in steps of half the box so fast movement does not pass through colliders
        float stepLength = Mathf.Min(box.x, box.y) / 2f;
        int steps = 0;
        Vector2 stepMove = Vector2.zero;
        Vector2 stepNormal = Vector2.zero;
        // Each pass lengthens the trial move by one step until it covers the whole move or a
        // contact appears. With box 1x2 the step is 0.5; a move of 1.2 tries 0.5, 1.0 and 1.2,
        // then exits because 1.5 exceeds 1.2. A zero move still checks once at the current
        // position.
        while(add.magnitude >= steps * stepLength && stepNormal == Vector2.zero) {
            steps++;
            stepMove = add.normalized * Mathf.Min(steps * stepLength, add.magnitude);
            Vector2 checkPos = (Vector2)transform.position + boxOffset + stepMove;
            CheckCollisions(checkPos, out stepNormal);
        }
        // The push-out from the first contact step becomes normalAdjust, and the move stops at
        // that step.
        normalAdjust = stepNormal;
        add = stepMove;

        // Must follow the assignment of normalAdjust, since it removes push-outs from rays that
        // saw both sides of a thin collider.
        CheckBadRaycasts();

        Vector2 move = add + normalAdjust;
        // Built from prevPosition, which FixedUpdate just copied to the transform, so it matches
        // the position the rays used.
        nextPosition = prevPosition + (Vector3)move;

        if (immovable) nextPosition.x = prevPosition.x;
        if(bounded) {
            nextPosition.x = Mathf.Clamp(nextPosition.x, boundsMin.x, boundsMax.x);
            nextPosition.y = Mathf.Clamp(nextPosition.y, boundsMin.y, boundsMax.y);
        }

        // The result becomes the new velocity only if the push-out did not shorten the move, or if
        // the first contact is tagged Moving and its normal lies within 90 degrees of the move.
        // Otherwise the incoming velocity is kept.
        if((normalAdjust + add).sqrMagnitude - add.sqrMagnitude < 0.0000001f
            || cols.Count > 0 && cols[0].tag == MOVING && Mathf.Abs(Vector2.Angle(colNormals[0], move)) < 90f) {
            v = move;
        }

        // On slopes steeper than maxSlope only maxFall applies, on both axes; friction and the
        // jump cap are skipped.
        if(Mathf.Abs(angle) > maxSlope) {
            return ClampSpeed(v, maxFall, maxFall);
        }

        if (tethered) {                                 //Skip everything below if tethered for more fluid swinging.
            return v;
        }

        // Friction acts only while touching something and removes friction*fixedDeltaTime from v.x
        // per step. If that would flip the sign, v.x becomes zero instead: v.x 0.002 with friction
        // 0.25 at 0.02 s gives 0.005, which would reverse, so x stops.
        float normalSub = 0;
        if (normalAdjust != Vector2.zero) {
            normalSub = friction * Time.fixedDeltaTime * Mathf.Sign(v.x);
        }

        if ((v.x - normalSub) * v.x <= 0) {
            normalSub = v.x;
        }
        v -= new Vector2(normalSub, 0);

        v.y = Mathf.Min(v.y, maxJump);
        return ClampSpeed(v, maxSpeed, maxFall);
    }

    /// <summary>
    /// Pulls the candidate position back onto each tether's circle when it lies outside. With focus
    /// at the origin, radius 2 and a candidate at (3,0), the correction is (1,0), so the move ends
    /// at (2,0). Tethers apply in list order, so a later correction can move the box outside an
    /// earlier circle.
    /// </summary>
    private Vector2 AdjustForTethers(Vector2 add) {
        for (int i = 0; i < tetherFocus.Count; i++) {
            Vector2 tetherNormal = Vector2.zero;
            Vector2 curpos = transform.position + (Vector3)boxOffset + (Vector3)add;
            // Any overshoot past the radius is pulled straight back toward the focus.
            float distance = (curpos - tetherFocus[i]).magnitude;
            if (distance > tetherRadius[i]) {
                tetherNormal = (curpos - tetherFocus[i]).normalized * (distance - tetherRadius[i]);
                add -= tetherNormal;
            }
        }
        return add;
    }

    /// <summary>
    /// Blends persistentForce with a copy rotated by angle, with weight 1 up to fullStickSlope,
    /// fading to 0 at fullStickSlope + stickRange. With 30 and 20, an angle of 40 gives weight 1 -
    /// 10/20 = 0.5, and 50 or more uses the plain force. If both are zero, the plain force is
    /// always used.
    /// </summary>
    private Vector2 AddPersistentForce(float angle) {
        if(Mathf.Abs(angle) < fullStickSlope + stickRange) {
            Vector2 rotatedGravity = Quaternion.Euler(0, 0, angle) * persistentForce;
            float add = Mathf.Abs(angle) <= fullStickSlope ? 1 : 0;
            if (add != 1 && stickRange != 0) {
                add = Mathf.Clamp01(1 - (Mathf.Abs(angle) - fullStickSlope) / stickRange);
            }
            Vector2 newForce = persistentForce * (1 - add) +
                                rotatedGravity * add;
            return newForce * Time.fixedDeltaTime;
        } else {
            return persistentForce * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Casts every ray from the trial position, and each hit adds its push-out to normal; later
    /// rays start from the position already shifted by that sum. The pass repeats while any ray
    /// hits, at most three times, and normal, groundNormal and the contact lists keep accumulating
    /// across passes.
    /// </summary>
    private void CheckCollisions(Vector2 pos, out Vector2 normal) {                                    //Uses raycasts to approximate the effect of collisions
        cols.Clear();
        colNormals.Clear();
        normal = Vector2.zero;
        groundNormal = Vector2.zero;
        bool recast = true;
        RaycastHit2D hit = new RaycastHit2D();

        int count = 0;
        while(recast && count < 3) {
            count++;
            recast = false;
        for(int i = 0; i < raycasters.Count; i++) {
            // With followSlope the rays turn with the ground as the sprite does, upright on flat
            // ground. groundNormal keeps adding up through the loop, so later rays use the normal
            // found so far.
            Quaternion gr = groundNormal != Vector2.zero ?
                Quaternion.Euler(0, 0, Mathf.Atan2(groundNormal.y, groundNormal.x) * Mathf.Rad2Deg - 90)
                : Quaternion.identity;
            Vector2 resDir = followSlope ? (Vector2)(gr * raycasters[i].mainDirection) : raycasters[i].mainDirection;
            hit = raycasters[i].Raycast(pos + raycasters[i].mainOrigin + normal, resDir);
            // Misses and hits on this object's own colliders clear that ray's push-out; any other
            // hit stops the spin set by AddRotation.
            if (hit.collider == null || childColliders.Contains(hit.collider)) {
                normalEffects[i] = Vector2.zero;
                continue;
            } else if (rotationPerFrame != 0) {
                rotationPerFrame = 0;
            }

            PhysicsBase pb = hit.collider.GetComponent<PhysicsBase>();
            // The bitwise test checks whether the hit's layer is in ignoreLayers. Such hits still
            // call CollideWith, even when no PhysicsBase was found. The ray is then cast again
            // from the unshifted origin without those layers, and only a hit from that second cast
            // pushes.
            if(ignoreLayers == (ignoreLayers | (1 << hit.collider.gameObject.layer))) {           //Ignore layers do not affect physics
                if (!pb) pb = hit.collider.GetComponentInParent<PhysicsBase>();
                CollideWith(pb, hit.collider);
                hit = raycasters[i].Raycast(pos + raycasters[i].mainOrigin, resDir, ignoreLayers);
                if (hit.collider == null) continue;

            } else {
                if (!pb) pb = hit.collider.GetComponentInParent<PhysicsBase>();
                //Use Collide With custom per character physics, like launching the character when colliding with platforms detected in a child component
                if (pb && pb != this)
                    CollideWith(pb, hit.collider);
            }

                // A contact is added unless both its normal and its collider are already listed.
                if (!colNormals.Contains(hit.normal) || !cols.Contains(hit.collider)) {
                    cols.Add(hit.collider);
                    colNormals.Add(hit.normal);
                }

                                                                                            //Sorta works: the fraction refers to how many fractions of the length of the raycast
                recast = true;
            //Draws the raycast that hit something
            if(!draw) {
                draw = true;
                drawPos = pos;
            }                
            // Push-out is the hit normal times the part of the ray inside the collider; a ray of
            // length 1 hitting at fraction 0.75 pushes 0.25 along the normal.
            normalEffects[i] = (hit.normal) * ((1 - hit.fraction) * raycasters[i].distance);
            // Only ground rays feed groundNormal, which also tilts the later rays when followSlope
            // is on.
            if (groundVals.Contains(i))
                groundNormal += normalEffects[i];
            normal += hit.normal * ((1 - hit.fraction) * raycasters[i].distance);             
        }
        }

    }

    /// <summary>
    /// Position of the first contact, outlined once by OnDrawGizmos and then cleared.
    /// </summary>
    private Vector2 drawPos;
    private bool draw = false;

    bool CheckStopRotation() {                                                  //I don't know if something else would need to check for rotation, so I made this a seperate method...I guess it doesn't hurt
        return true;
    }

    /// <summary>
    /// Finds pairs of rays whose push-outs cancel, as when both sides of a thin collider are hit,
    /// and removes one of the pair from normalAdjust. A ground ray is kept over a non-ground one;
    /// otherwise inward casts from each ray's far end decide. Failing that, the push-out whose
    /// direction is closer to the velocity is removed, and equal angles remove neither. Skipped
    /// while velocity is zero.
    /// </summary>
    private void CheckBadRaycasts() {
        if (velocity == Vector2.zero) {
            return;
        }

        for (int a = 0; a < normalEffects.Count - 1; a++) {
            if (normalEffects[a] == Vector2.zero) {
                continue;
            }
            for(int b = a+1; b < normalEffects.Count; b++) {
                // A squared length under 0.001 treats near-opposite vectors as cancelling.
                if((normalEffects[a] + normalEffects[b]).sqrMagnitude < 0.001f) {      //See through thin
                    if(raycasters[a].isGroundCast && !raycasters[b].isGroundCast) {
                        normalAdjust -= normalEffects[b];
                    } else if(!raycasters[a].isGroundCast && raycasters[b].isGroundCast) {
                        normalAdjust -= normalEffects[a];
                    } else {
                        RaycastHit2D innerA = raycasters[a].Raycast(transform.position + (Vector3)raycasters[a].mainOrigin + (Vector3)raycasters[a].mainDirection * raycasters[a].distance, -raycasters[a].mainDirection);
                        RaycastHit2D innerB = raycasters[b].Raycast(transform.position + (Vector3)raycasters[b].mainOrigin + (Vector3)raycasters[b].mainDirection * raycasters[b].distance, -raycasters[b].mainDirection);
                        if(innerA.distance > 0 && innerB.distance == 0) {
                            normalAdjust -= normalEffects[a];
                        } else if(innerA.distance == 0 && innerB.distance > 0) {
                            normalAdjust -= normalEffects[b];
                        } else {
                            float angleNormA = Mathf.Atan2(normalEffects[a].y, normalEffects[a].x) * Mathf.Rad2Deg;
                            float angleNormB = Mathf.Atan2(normalEffects[b].y, normalEffects[b].x) * Mathf.Rad2Deg;
                            float angleVel = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
                            float aAngle = Mathf.Abs(Mathf.DeltaAngle(angleNormA, angleVel));
                            float bAngle = Mathf.Abs(Mathf.DeltaAngle(angleNormB, angleVel));
                            if(aAngle < bAngle) {
                                normalAdjust -= normalEffects[a];
                            } else if(aAngle > bAngle) {
                                normalAdjust -= normalEffects[b];
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called from CheckCollisions for hits on another PhysicsBase, and for every hit on an ignored
    /// layer; overrides replace the default impulse exchange.
    /// </summary>
    protected virtual void CollideWith(PhysicsBase pb, Collider2D hit) {             //overriden by character base for proper collision, immovables don't collide
        DefaultCollision(pb, hit);
    }

    /// <summary>
    /// Queues an impulse along the sum of three unit vectors: the offset from the other centre,
    /// this body's push-out and the other's velocity direction. Its size is the other's speed times
    /// half the mass ratio; other mass 2, own mass 1 and other speed 0.1 give 0.1 * 2 / 1 * 0.5 =
    /// 0.1.
    /// </summary>
    protected void DefaultCollision(PhysicsBase pb, Collider2D hit) {
        if (immovable || !pb) return;
        Vector2 dir = ((Vector2)transform.position - (Vector2)pb.transform.position).normalized + normalAdjust.normalized + pb.velocity.normalized;
        dir = dir.normalized;
        dir *= pb.velocity.magnitude;
        AddImpulse(dir * pb.mass / mass * 0.5f);
    }

    /// <summary>
    /// Limits are per second and are converted to per step; x is clamped both ways and y only
    /// downward. maxSpeed 4 at 0.02 s allows 0.08 per step.
    /// </summary>
    private Vector2 ClampSpeed(Vector2 v, float xLimit, float yLimit) {
        float xMax = xLimit * Time.fixedDeltaTime;
        float yMax = yLimit * Time.fixedDeltaTime; //max speed in x direction, fall speed in y
        return new Vector2(Mathf.Clamp(v.x, -xMax, xMax), Mathf.Max(v.y, -yMax));
    }

    /// <summary>
    /// Impulses add up until the next FixedUpdate folds them in.
    /// </summary>
    public void AddImpulse(Vector2 force, bool ignoreKinematic = false) {
        if (!immovable || ignoreKinematic) {
            nextPendingVelocity += force;
        }
    }

    /// <summary>
    /// A new call replaces the previous force and end time instead of adding to them.
    /// </summary>
    public void AddPersistForce(Vector2 force, float duration) {
        persistentAdd = force;
        persistentEndTime = Time.time + duration;
    }

    public void AddRotation(float rotation) {
        rotationPerFrame = rotation;
    }

    /// <summary>
    /// Clears queued impulses too, so nothing from before reappears next step.
    /// </summary>
    public void ZeroVelocity() {
        velocity = nextPendingVelocity = pendingVelocity = Vector2.zero;
    }

    /// <summary>
    /// Re-tethering the same transform only updates its radius; its focus follows the transform in
    /// each Update.
    /// </summary>
    public void AddTether(Transform obj, float radius) {
        int ind = tetherObject.IndexOf(obj);
        if (ind > -1) {
            tetherRadius[ind] = radius;
        } else { 
            tetherObject.Add(obj);
            tetherRadius.Add(radius);
            tetherFocus.Add(obj.position);
        }
    }

    public void AddTether(Vector2 focus, float radius) {
        // Point tethers are matched with Vector2 Equals, so the same focus must be passed to
        // update or remove an entry.
        int ind = tetherFocus.IndexOf(focus);
        if (ind > -1) {
            tetherRadius[ind] = radius;
        } else { 
            tetherObject.Add(null);
            tetherRadius.Add(radius);
            tetherFocus.Add(focus);
        }
    }

    /// <summary>
    /// Removes the same index from all three lists to keep them aligned.
    /// </summary>
    public void RemoveTether(Vector2 focus) {
        int ind = tetherFocus.IndexOf(focus);
        if(ind > -1) {
            tetherObject.RemoveAt(ind);
            tetherRadius.RemoveAt(ind);
            tetherFocus.RemoveAt(ind);
        }
    }

    public void RemoveTether(Transform obj) {
        int ind = tetherObject.IndexOf(obj);
        if (ind > -1) {
            tetherObject.RemoveAt(ind);
            tetherRadius.RemoveAt(ind);
            tetherFocus.RemoveAt(ind);
        }
    }
    public void RemoveAllTethers() {
        tethered = false;
        tetherObject.Clear();
        tetherRadius.Clear();
        tetherFocus.Clear();
        // Also resets the world rotation, which followSlope or spin may have changed.
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Setting both lerp ends and the transform stops Update from interpolating across the jump.
    /// </summary>
    public virtual void Teleport(Vector3 pos) {
        nextPosition = pos;
        prevPosition = pos;
        transform.position = pos;
    }

    /// <summary>
    /// Shifts only the target, so the change appears over the current fixed step and carries into
    /// the next step, which starts from nextPosition.
    /// </summary>
    public virtual void Adjust(Vector3 adjustment) {
        nextPosition += adjustment;
    }

    private void OnDrawGizmos() {
        if (draw) {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(drawPos + new Vector2(box.x / 2, box.y / 2), drawPos + new Vector2(box.x / 2, box.y / -2));
            Gizmos.DrawLine(drawPos + new Vector2(box.x / 2, box.y / -2), drawPos + new Vector2(box.x / -2, box.y / -2));
            Gizmos.DrawLine(drawPos + new Vector2(box.x / -2, box.y / -2), drawPos + new Vector2(box.x / -2, box.y / 2));
            Gizmos.DrawLine(drawPos + new Vector2(box.x / -2, box.y / 2), drawPos + new Vector2(box.x / 2, box.y / 2));
            draw = false;
        }

        Gizmos.color = Color.blue;
        // Velocity is per step, so dividing by deltaTime draws it roughly per second.
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)velocity / Time.deltaTime);
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.white;
        for(int i = 0; i < tetherFocus.Count; i++) {
            Gizmos.DrawWireSphere(tetherFocus[i], tetherRadius[i]);
        }
    }

    private string DebugVector(Vector2 v) {
        return "( " + v.x + " , " + v.y + " )";
    }
}
