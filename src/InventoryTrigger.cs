/*
 * Saves an inventory pickup. Enable marks it activated, and the next Update adds it to player
 * stats once. On enable, if the trigger is already saved, the sibling InventoryItem is restored
 * through OnLoadGame.
 */
using UnityEngine;

public class InventoryTrigger : Trigger {
    bool activated, hasTriggered;

    public override void OnEnable() {
        refresh = TriggerRefresh.NoRefresh;
        hasTriggered = false;
        if (PlayerStats.FindTrigger(this) && !activated) {
            Debug.Log("Triggered on load");
            InventoryItem ii = GetComponent<InventoryItem>();
            if (ii != null) {
                ii.OnLoadGame();
            }
            hasTriggered = true;
        }
    }

    public override void Update() {
        if (activated && !hasTriggered) {
            PlayerStats.AddTrigger(this);
            hasTriggered = true;
        }
    }

    public void Enable() {
        activated = true;
    }
}
