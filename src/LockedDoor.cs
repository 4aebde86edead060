/*
 * A door kept shut by a lock until the player gets its item. Receiving the item or loading a save
 * hides the lock, plays the unlock sound and effect, enables the door transition and disables the
 * locked dialogue.
 */
using UnityEngine;

[RequireComponent(typeof(InventoryTrigger))]
[RequireComponent(typeof(DialogueTrigger))]
public class LockedDoor : MonoBehaviour, InventoryItem
{

    [SerializeField] GameObject doorLock;
    [SerializeField] AudioClip doorUnlockSound;
    [SerializeField] GameObject unlockEffect;
    [SerializeField] float effectDuration = 1;
    [SerializeField] ScreenChangeAction door;
    DialogueTrigger dialogue;

    private void Awake()
    {
        dialogue = GetComponent<DialogueTrigger>();
    }

    public void OnInstantiate() { }

    public void OnLoadGame()
    {
        DestroyLock();
        UnlockDoor();
    }

    public void OnItemAdd()
    {
        // Only the live pickup path enables the inventory trigger; loading a save skips it.
        GetComponent<InventoryTrigger>().Enable();
        DestroyLock();
        UnlockDoor();
    }

    void DestroyLock()
    {
        if (doorLock)
        {
            doorLock.SetActive(false);
        }
        if (doorUnlockSound)
        {
            AudioPool.PlayOneShot(doorUnlockSound);
        }
        if (unlockEffect)
        {
            unlockEffect.SetActive(true);
            // The effect is hidden again after effectDuration through a name-based Invoke.
            Invoke("DisableEffect", effectDuration);
        }
    }

    void DisableEffect()
    {
        unlockEffect.SetActive(false);
    }

    void UnlockDoor()
    {
        // door must be assigned; enabling it allows the transition while the locked dialogue is
        // switched off.
        door.enabled = true;
        dialogue.enabled = false;
    }
}
