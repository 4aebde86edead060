/*
 * Before each hit is applied, the sprite is swapped to a damage state. With health h above 1, it
 * shows states[h - 2]: health 3 shows states[1], and health 2 shows states[0]. At health 1 the
 * sprite stays unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class WoodenBox : Breakable
{
    [SerializeField]
    List<Sprite> states = new List<Sprite>();

    protected override void GetHit(PhysicsBase pb, Collider2D hit)
    {
        if (health > 1)
        {
            GetComponent<SpriteRenderer>().sprite = states[health - 2];
        }

        base.GetHit(pb, hit);
    }
}
