/*
 * Watches the MetalBox on the same object. On the first frame it is no longer active and enabled,
 * this fires the item's launch trigger and then disables itself, so the trigger fires once.
 */
using UnityEngine;

public class MushroomActivator : MonoBehaviour
{
    MetalBox box;
    public Animator item;

    void Start ()
    {
        box = GetComponent<MetalBox>();
	}
    private void Update()
    {
        if(!box.isActiveAndEnabled)
        {
            item.SetTrigger("launch");
            enabled = false;
        }
    }
}
