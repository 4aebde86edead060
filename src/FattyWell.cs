/*
 * When the item is added, asks the bird to remove the object two units above this well, then fires
 * this object's animation trigger as the callback.
 */
using UnityEngine;

public class FattyWell : MonoBehaviour, InventoryItem {

    public void OnItemAdd()
    {
        Bird.Instance.RemoveObjectAt(transform.position + new Vector3(0, 2), TriggerAnim);
    }

    public void TriggerAnim()
    {
        GetComponent<AnimationTrigger>().TriggerAnimation(false);
    }
    public void OnLoadGame() { }
    public void OnInstantiate() { }
}
