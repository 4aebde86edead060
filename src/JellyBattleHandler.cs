/*
 * Keeps the jelly battle object hidden until the player holds the Gomgirlssa item, rechecking on
 * each screen transition. It is destroyed once the grindstone or sharpened item is held.
 */
using UnityEngine;

public class JellyBattleHandler : MonoBehaviour {
    const string GRINDSTONE = "BirdGrindstone", SHARPENED = "sharpened";
    const string jellyCheck = "FoundGomgirlssa";
    bool addedToDelegate;

    private void Awake()
    {
        // The flag keeps the handler from being subscribed twice.
        if (!addedToDelegate)
        {
            CameraMovement.onScreenTransition += JellyEnableCheck;
            addedToDelegate = true;
        }
    }

    private void OnDestroy()
    {
        CameraMovement.onScreenTransition -= JellyEnableCheck;
        addedToDelegate = false;
    }

    public void JellyEnableCheck()
    {
        // Destroy takes effect at the end of the frame, so the rest of this call still runs.
        if (PlayerStats.Instance.GetItem(GRINDSTONE) || PlayerStats.Instance.GetItem(SHARPENED))
            Destroy(gameObject);
        if (PlayerStats.Instance.GetItem(jellyCheck))
        {
            gameObject.SetActive(true);
            // Once shown, the object stops listening so later transitions do not hide it again.
            CameraMovement.onScreenTransition -= JellyEnableCheck;
            addedToDelegate = false;
        }
        else
            gameObject.SetActive(false);
    }
}
