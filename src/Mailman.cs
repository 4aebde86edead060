/*
 * A dialogue trigger that fires the overlay on the same object when its item is added.
 */
using UnityEngine;

public class Mailman : DialogueTrigger, InventoryItem {

    public void OnInstantiate() { }
    public void OnLoadGame() { }

    public void OnItemAdd()
    {
        GetComponent<OverlayTrigger>().TriggerOverlay(false);
    }
}
