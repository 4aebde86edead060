/*
 * Spawns the card at cardID under the parent ScreenBox, unless that card is already owned, then
 * disables itself so later calls return early.
 */
using UnityEngine;

public class CardHolder : MonoBehaviour {
    public int cardID;

    public void SpawnCard() {
        if (GameMaster.Instance.comaCards[cardID].owned || !enabled) {
            return;
        }

        ComaCard newCard = Instantiate(GameMaster.Instance.comaCards[cardID], transform.position, Quaternion.identity);
        newCard.transform.parent = GetComponentInParent<ScreenBox>().transform;
        enabled = false;
    }
}
