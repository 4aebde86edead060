/*
 * Handles being struck by colliders on the attack layer: such contacts go to GetHit instead of the
 * base collision handling. GetHit applies knockback, takes the attack layer out of each
 * raycaster's mask, and schedules Recover to add it back after iDuration seconds. iTimer holds the
 * time of the last hit and blocks further hits until that window ends.
 */
using UnityEngine;

public class Attackable : PhysicsBase {

    /// <summary>
    /// Starting at -1 lets a hit at time 0 through when iDuration is 1: 0 - (-1) = 1, which is not
    /// less than 1.
    /// </summary>
    protected float iTimer = -1;
    [SerializeField] protected float iDuration = 1f;
    private Color defColor;
    protected string attackLayer = "Swing";

    protected override void Start() {
        mask = mask | 1 << LayerMask.NameToLayer(attackLayer);
        ignoreLayers = ignoreLayers | 1 << LayerMask.NameToLayer(attackLayer);
        base.Start();
    }

    protected override void CollideWith(PhysicsBase pb, Collider2D hit) {
        // A contact on the attack layer never reaches base.CollideWith.
        if(hit.gameObject.layer == LayerMask.NameToLayer(attackLayer)) {
            GetHit(pb, hit);
        } else {
            base.CollideWith(pb, hit);
        }
    }

    protected virtual void GetHit(PhysicsBase pb, Collider2D hit) {
        // If you're invincible, don't go any further
        if(Time.time - iTimer < iDuration)
            return;

        TriggerAttackedCollision(pb, hit);
        RemoveSwing();
        Invoke("Recover", iDuration);
        iTimer = Time.time;

        // The direction points away from the hit source, with normalAdjust added and the sum
        // normalised, then scaled to one physics step. y is then overwritten, so the upward kick
        // is always one fixedDeltaTime whatever the direction.
        Vector2 impulse = ((Vector2)transform.position - (Vector2)hit.transform.position).normalized + normalAdjust.normalized;
        impulse = impulse.normalized;
        impulse *= Time.fixedDeltaTime;
        impulse.y = Time.fixedDeltaTime;
        AddImpulse(impulse, true);
    }

    #region Events

    protected virtual void TriggerAttackedCollision(PhysicsBase pb, Collider2D hit) {
        if(immovable)
            return;

        // Use any general collider
        if(!pb)
            ColliderHit(hit);
        // Or a rigidbody
        else
            PhysicsHit(pb);
    }

    protected virtual void ColliderHit(Collider2D hit) {
        Vector2 force = ((Vector2)transform.position - (Vector2)hit.transform.position).normalized
                        + normalAdjust.normalized;
        force = force.normalized;
        Vector2 impulse = force * 3;
        impulse *= Time.fixedDeltaTime;
        // Example with fixedDeltaTime 0.02 and force (1,0): the impulse is (0.06,0). y is raised
        // to 0.12, and because 0.06 is below 0.08, x becomes 0.08.
        impulse.y = Mathf.Max(impulse.y, 6 * Time.fixedDeltaTime);
        if(Mathf.Abs(impulse.x) < 4 * Time.fixedDeltaTime) { // If x is 0, push off x-normal at least
            impulse.x = 4 * Time.fixedDeltaTime * Mathf.Sign(force.x);
        }

        AddImpulse(impulse);
    }

    protected virtual void PhysicsHit(PhysicsBase pb) {
        Vector2 force = ((Vector2)transform.position - (Vector2)pb.transform.position).normalized
                        + normalAdjust.normalized
                        + pb.velocity.normalized;
        force = force.normalized;
        // Unlike ColliderHit, this is not multiplied by fixedDeltaTime, so its size follows the
        // attacker's speed. Only y is clamped to between 3 and 6 fixedDeltaTime.
        Vector2 impulse = force * pb.velocity.magnitude;
        impulse.y = Mathf.Clamp(impulse.y, 3 * Time.fixedDeltaTime, 6 * Time.fixedDeltaTime);
        if(Mathf.Abs(impulse.x) < 4 * Time.fixedDeltaTime) { // If x is 0, push off x-normal at least
            impulse.x = 4 * Time.fixedDeltaTime * Mathf.Sign(force.x);
        }

        AddImpulse(ModifyForce(impulse, pb));
    }

    protected virtual Vector2 ModifyForce(Vector2 force, PhysicsBase pb) {
        // Example: an attacker of mass 2 hitting this object of mass 4 gives force * 2 / 4 * 0.5,
        // a quarter of the impulse.
        return force * pb.mass / mass * 0.5f;
    }
    #endregion

    /// <summary>
    /// The attack layer is removed for the invincibility window. Recover, invoked iDuration later
    /// from GetHit, adds it back.
    /// </summary>
    protected virtual void RemoveSwing() {
        foreach(Raycaster r in raycasters) {
            r.RemoveFromMask(attackLayer);
        }
    }

    protected virtual void Recover() {
        foreach(Raycaster r in raycasters) {
            r.AddToMask(attackLayer);
        }
    }
}
