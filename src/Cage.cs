/*
 * Breaking adds the bird to the inventory. If the bird is already free, the cage does not break at
 * all.
 */
using UnityEngine;

public class Cage : Breakable {

    protected override void BreakObject(Collider2D hit) {
        
        if(Bird.Instance.free)
            return;
        PlayerStats.Instance.AddItem("Bird", (InventoryItem)Bird.Instance, true);

        base.BreakObject(hit);
    }

}
