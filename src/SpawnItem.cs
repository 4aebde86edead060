/*
 * Inventory item that, when added, plays its pickup sound if set and spawns prefabItem at the
 * bird, passing the add on to that BasicItem.
 */
using UnityEngine;

public class SpawnItem : MonoBehaviour, InventoryItem {

	[SerializeField]
	private GameObject prefabItem;
	[SerializeField]
	private AudioClip getSound;

	public void OnInstantiate () {
		
	}

	public void OnItemAdd () {
		if(null != getSound) {
			AudioPool.PlayOneShot(getSound, 1, 1, true);
		}
		// The prefab must carry a BasicItem component for the next call.
		BasicItem bi = Instantiate(prefabItem, Bird.Instance.transform.position, Quaternion.identity).GetComponent<BasicItem>();
		bi.OnItemAdd();
	}
	public void OnLoadGame () {
		
	}

}
