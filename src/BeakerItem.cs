/*
 * Inventory item the bird holds as a beaker. On instantiate it tints the juice sprite, and on
 * instantiate or on adding it matches the bird's sprite sorting and has the bird carry it. Loading
 * a game destroys it.
 */
using UnityEngine;

public class BeakerItem : MonoBehaviour, InventoryItem {

	[SerializeField]
	private SpriteRenderer beaker;
	[SerializeField]
	private SpriteRenderer juice;

	[SerializeField]
	private Color juiceColor;

	[SerializeField]
	private Vector2 localOffset = Vector2.zero;

	public void OnInstantiate () {
		juice.color = juiceColor;
		GiveToBird();
	}

	public void OnItemAdd () {
		GiveToBird();
		GetComponent<InventoryTrigger>().Enable();
	}
	public void OnLoadGame () {
		Destroy(gameObject);
	}

	/// <summary>
	/// Both sprites copy the bird's sorting layer and order before the carry call, which also
	/// receives localOffset.
	/// </summary>
	private void GiveToBird () {
		string sortingLayer = Bird.Instance.GetComponent<SpriteRenderer>().sortingLayerName;
		int sortingOrder = Bird.Instance.GetComponent<SpriteRenderer>().sortingOrder;

		beaker.sortingLayerName = sortingLayer;
		beaker.sortingOrder = sortingOrder;

		juice.sortingLayerName = sortingLayer;
		juice.sortingOrder = sortingOrder;

        Bird.Instance.CarryObjectAt(transform.position, transform, localOffset);
	}
}
