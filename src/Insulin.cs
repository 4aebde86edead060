/*
 * A dialogue trigger that only updates once the player holds both the foundSimeon and Bird items.
 * It is also an inventory item whose separately spawned graphic the bird carries. On instantiation
 * the graphic is attached immediately, or the object is destroyed if popped is held. On add, the
 * bird goes to the graphic, then AfterGrab plays the sounds and enables the InventoryTrigger.
 */
using UnityEngine;

public class Insulin : DialogueTrigger, InventoryItem {

    [SerializeField] private Transform graphic;
    public AudioClip birdFlutter, itemGet;

    protected override void Update() {
        if(!PlayerStats.Instance)
            return;
        if(!PlayerStats.Instance.GetItem("foundSimeon") || !PlayerStats.Instance.GetItem("Bird"))
            return;

        base.Update();
    }


	public void OnInstantiate() {
        // The serialized prefab reference is replaced by the new instance, so later scaling and
        // OnLoadGame act on the copy.
        graphic = Instantiate(graphic);
        if(!PlayerStats.Instance.GetItem("popped")) {
            GiveToBird(true);
        } else {
            Destroy(gameObject);
        }
    }
    public void OnItemAdd() {
        GiveToBird();
    }

    public void OnLoadGame() {
        if(graphic) {
            Destroy(graphic.gameObject);
        }
    }

    private void GiveToBird(bool fromInstantiate = false) {
		graphic.GetComponentInChildren<SpriteRenderer>().sortingLayerName = Bird.Instance.GetComponent<SpriteRenderer>().sortingLayerName;
		graphic.GetComponentInChildren<SpriteRenderer>().sortingOrder = Bird.Instance.GetComponent<SpriteRenderer>().sortingOrder;

        // Shrinks the graphic by 10 percent on each call.
        graphic.localScale *= 0.9f;

        if(!fromInstantiate) {
            // Carrying via CarryObjectAt passes the AfterGrab callback; the instantiate path
            // attaches without one, so no sound plays.
            Bird.Instance.CarryObjectAt(graphic.transform.position, graphic, new Vector2(0, -0.35f), AfterGrab);
        } else {
            Bird.Instance.CarryObject(graphic, new Vector2(0, -0.35f));
        }
    }

    private void AfterGrab() {
        AudioPool.PlayOneShot(birdFlutter);
        AudioPool.PlayOneShot(itemGet);
        if(GetComponent<InventoryTrigger>()) {
            GetComponent<InventoryTrigger>().Enable();
        }
    }

}
