/*
 * Releases amount launching coins as children of the enclosing ScreenBox. It only acts when such a
 * parent exists and the player's maxHealth is at most 10, then plays the single- or multiple-coin
 * sound.
 */
using UnityEngine;

public class CoinHolder : MonoBehaviour {
    [SerializeField] private int amount = 1;

    public void SpawnCoin() {
        if (GetComponentInParent<ScreenBox>() && NewPlayer.Instance.maxHealth <= 10) {
            for (int i = 0; i < amount; i++) {
                // Each coin is offset by i/20 on both axes, so the third sits 0.1 up and right and
                // the coins don't overlap.
                GameObject coin = Instantiate(GameMaster.Instance.coinPrefab, new Vector3(transform.position.x + i / 20f, transform.position.y + i / 20f, transform.position.z), Quaternion.identity).gameObject;
                coin.GetComponent<Coin>().launchOnAwake = true;
                coin.transform.parent = GetComponentInParent<ScreenBox>().transform;
            }
            if (amount == 1) {
                AudioPool.PlayOneShot(GameMaster.Instance.releaseSingleCoin);
            } else {
                AudioPool.PlayOneShot(GameMaster.Instance.releaseMultipleCoins);
            }
        }
    }
}
