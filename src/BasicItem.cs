/*
 * An inventory item that, when created or added, copies the bird's sprite sorting layer and order
 * and has the bird carry it, passing PlayGet as the callback. On loading a saved game, a visual
 * item only hides its sprite, and any other item is destroyed.
 */
using UnityEngine;

public class BasicItem : MonoBehaviour, InventoryItem {

    [SerializeField] private AudioClip getSound;
    [SerializeField] private bool visual;
    [SerializeField] private Vector2 localOffset = Vector2.zero;
    [SerializeField] private bool changeSortingLayer = true;

    /// <summary>
    /// Same as OnItemAdd, except that the InventoryTrigger is not enabled.
    /// </summary>
    public void OnInstantiate() {
        GiveToBird();

        if(GetComponent<DialogueTrigger>()) {
            GetComponent<DialogueTrigger>().enabled = false;
        }

    }

    public void OnItemAdd() {
        GiveToBird();

        if(GetComponent<DialogueTrigger>()) {
            GetComponent<DialogueTrigger>().enabled = false;
        }
        if(GetComponent<InventoryTrigger>()) {
            GetComponent<InventoryTrigger>().Enable();
        }

    }

    public void OnLoadGame() {
        if(visual)
            GetComponent<SpriteRenderer>().enabled = false;
        else
            Destroy(gameObject);
    }

    private void GiveToBird() {
        SpriteRenderer spr = GetComponentInChildren<SpriteRenderer>();
        // Only the first SpriteRenderer found among the children is restyled. With
        // changeSortingLayer off, the item keeps its own layer.
        if(null != spr && changeSortingLayer) {
            string sortingLayer = Bird.Instance.GetComponent<SpriteRenderer>().sortingLayerName;
            int order = Bird.Instance.GetComponent<SpriteRenderer>().sortingOrder;

            GetComponentInChildren<SpriteRenderer>().sortingLayerName = sortingLayer;
            GetComponentInChildren<SpriteRenderer>().sortingOrder = order;
        }
        // The item's current position and localOffset are both passed, along with PlayGet as the
        // callback.
        Bird.Instance.CarryObjectAt(transform.position, transform, localOffset, PlayGet);
    }

    public void PlayGet() {
		// With no clip assigned, the pickup is silent.
		if(getSound)
        	AudioPool.PlayOneShot(getSound);
    }
}
