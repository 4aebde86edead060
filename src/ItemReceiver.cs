/*
 * Each delivered item plays the next untriggered animation in animsOnReceive. If
 * moveBirdToPosition is set, the bird first goes to the offset position, and the animation runs
 * from its callback. curIndex is the cursor into the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemReceiver : MonoBehaviour, InventoryItem {

    [SerializeField] private List<AnimationTrigger> animsOnReceive = new List<AnimationTrigger>();
    protected int curIndex = 0;
    [SerializeField] private bool moveBirdToPosition = false;
    [SerializeField] private Vector2 positionOffset = Vector2.zero;

    protected virtual void Start() {
        // curIndex starts at the number of entries already triggered.
        for(int i = 0; i < animsOnReceive.Count; i++) {
            if(animsOnReceive[i].hasBeenTriggered)
                curIndex++;
        }
    }

    public virtual void OnItemAdd() {
        if(moveBirdToPosition)
            Bird.Instance.RemoveObjectAt((Vector2)transform.position + positionOffset, TriggerAnim);
        else
            TriggerAnim();
    }

    protected virtual void TriggerAnim() {
        // Entries triggered elsewhere are skipped. Once the list runs out, further deliveries do
        // nothing.
        while(curIndex < animsOnReceive.Count && animsOnReceive[curIndex].hasBeenTriggered)
            curIndex++;

        if(curIndex >= animsOnReceive.Count)
            return;

        animsOnReceive[curIndex].TriggerAnimation();
        if(curIndex < animsOnReceive.Count)
            curIndex++;
    }

    #region Interaction

    public void OnInstantiate() {

    }
    public void OnLoadGame() {

    }
    #endregion
}
