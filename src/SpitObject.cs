/*
 * A breakable spit projectile that only becomes active after `Init`. `Init` runs the base start-up
 * and then removes the Enemy layer from its ignore and hit masks. Collisions are then filtered:
 * screen boxes, other spit, the Default layer and anything before `Init` are ignored; Enemy or
 * Player hits go to the base handling, and anything else damages the spit itself. Breaking also
 * destroys the object.
 */
using UnityEngine;

public class SpitObject : Breakable
{
    const string DEFAULT = "Default", playerLayer = "Player";
    private bool ready;

    public void Init()
    {
        attackLayer = "Enemy";
        maxHealth = 1;
        // Called here rather than by Unity so the attack layer and health are set before the base
        // start-up reads them.
        base.Start();
        ignoreLayers &= ~(1 << LayerMask.NameToLayer(attackLayer));
        mask &= ~(1 << LayerMask.NameToLayer(attackLayer));
        ready = true;
    }

    protected override void CollideWith(PhysicsBase pb, Collider2D hit)
    {
        if (!ready || hit.GetComponent<ScreenBox>() || hit.GetComponent<SpitObject>())
        {
            return;
        }
        if (hit.gameObject.layer == LayerMask.NameToLayer(DEFAULT))
        {
            return;
        }
        if (hit.gameObject.layer != LayerMask.NameToLayer(attackLayer) && hit.gameObject.layer != LayerMask.NameToLayer(playerLayer))
        {
            // Hitting any other layer breaks the spit itself rather than attacking.
            GetHit(pb, hit);
        }
        else
        {
            base.CollideWith(pb, hit);
        }
        
    }

    protected override void BreakObject(Collider2D hit)
    {
        base.BreakObject(hit);
        Destroy(gameObject);
    }
}
