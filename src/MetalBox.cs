/*
 * A breakable box that is damaged only by colliders on its attack layer, which Awake sets to
 * "Blast". A "Swing" collider makes the box deflect the body instead, at most once every 0.25 s.
 * Every other contact falls back to DefaultCollision.
 */
using UnityEngine;

public class MetalBox : Breakable {

    string swingLayer = "Swing";
    float deflectForce = 15;
    float lastDeflect = -1;

    void Awake()
    {
        attackLayer = "Blast";
    }

    protected override void CollideWith(PhysicsBase pb, Collider2D hit)
    {
        if (hit.gameObject.layer == LayerMask.NameToLayer(swingLayer) && Time.time - lastDeflect > 0.25f)
        {
            Deflect(pb);
        }
        else if (hit.gameObject.layer == LayerMask.NameToLayer(attackLayer))
        {
            GetHit(pb, hit);
        }
        else
        {
            DefaultCollision(pb, hit);
        }
    }

    protected virtual void Deflect(PhysicsBase pb)
    {
        lastDeflect = Time.time;
        // The direction points from the box to the body and is scaled to 15. Its vertical part is
        // then clamped to 5..10, so the push always lifts. For a body directly to the left, (-15,
        // 0) becomes (-15, 5).
        Vector2 newV = (pb.transform.position - transform.position).normalized * deflectForce;
        newV.y = Mathf.Clamp(newV.y, 5, 10);
        // The first impulse cancels the body's current velocity, and the second adds the new push
        // scaled by fixedDeltaTime.
        pb.AddImpulse(-pb.velocity);
        pb.AddImpulse(newV * Time.fixedDeltaTime);
        if (hitSounds.Count > 0)
            AudioPool.PlayOneShot(hitSounds[Random.Range(0, hitSounds.Count)]);

        // This flag is set on the player whichever body was deflected.
        NewPlayer.Instance.outOfControl = true;
    }
}
