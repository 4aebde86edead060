/*
 * At Start, copies the sorting layer and order set in the inspector onto the object's Renderer,
 * and onto a SkinnedMeshRenderer if one is present.
 */
using UnityEngine;

public class ChangeSortingLayer : MonoBehaviour
{
	[SerializeField]
	private string sortingLayer;

	[SerializeField]
	private int sortingOrder;

	private void Start()
	{
		if (base.GetComponent<Renderer>() != null)
		{
			base.GetComponent<Renderer>().sortingLayerName = this.sortingLayer;
			base.GetComponent<Renderer>().sortingOrder = this.sortingOrder;
		}
		if (base.GetComponent<SkinnedMeshRenderer>() != null)
		{
			base.GetComponent<SkinnedMeshRenderer>().sortingLayerName = this.sortingLayer;
			base.GetComponent<SkinnedMeshRenderer>().sortingOrder = this.sortingOrder;
		}
	}
}
