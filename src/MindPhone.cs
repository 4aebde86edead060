/*
 * When the item is added to the inventory, it plays the parent Animator's "Telephone" state from
 * time 0 on layer 0, then disables that Animator. The other callbacks do nothing.
 */
using UnityEngine;

public class MindPhone : MonoBehaviour, InventoryItem
{
    public void OnInstantiate() { }

    public void OnItemAdd()
    {
        Animator anim = GetComponentInParent<Animator>();
        anim.Play("Telephone", 0, 0);
        anim.enabled = false;
    }

    public void OnLoadGame()
    {
    }
}
