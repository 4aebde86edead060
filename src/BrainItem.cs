/*
 * A dialogue that hands a brain object to the bird and can put it back. Start records the brain's
 * parent, local transform and sprite sorting so Reset can restore them. When dialogue ends with
 * takingBrainStuff set, any brain the bird already carries is dropped and reset. The flag is then
 * swapped for brainStuff and the bird carries this brain, with SetOrder matching its sorting to
 * the bird.
 */
using UnityEngine;

public class BrainItem : DialogueParser {

	private const string BRAINSTUFF = "brainStuff";
	private const string TAKINGBRAINSTUFF = "takingBrainStuff";

	[SerializeField]
	private Transform brainObject;
	[SerializeField]
	public Cauldron.BrainType brainType;
	[SerializeField]
	private AudioClip getSound;

	private Transform defParent;
	private Vector3 defPosition, defScale, defRotation;
	private string defLayer;
	private int defOrder;

	private bool resetable = false;

	protected override void Start () {
		defParent = brainObject.parent;
		defPosition = brainObject.localPosition;
		defScale = brainObject.localScale;
		defRotation = brainObject.localEulerAngles;
		SpriteRenderer sr = brainObject.GetComponentInChildren<SpriteRenderer>();
		defLayer = sr.sortingLayerName;
		defOrder = sr.sortingOrder;
		base.Start();
		// resetable is set only after the defaults are captured, so an earlier Reset cannot write
		// unset values.
		resetable = true;
	}

	protected override void EndDialogue () {
		if(PlayerStats.Instance.GetItem(TAKINGBRAINSTUFF)) {
			if(getSound) {
				AudioPool.PlayOneShot(getSound, 1, 1, true);
			}

			// The held object counts as a brain only if it has a BrainHookDialogue child and a
			// BrainItem below it; that child's BrainItem restores it to its recorded place.
			if(Bird.Instance.carriedObject && Bird.Instance.carriedObject.Find("BrainHookDialogue") && Bird.Instance.carriedObject.GetComponentInChildren<BrainItem>()) {
				BrainItem heldBrain = Bird.Instance.carriedObject.gameObject.transform.Find("BrainHookDialogue").GetComponent<BrainItem>();
				Bird.Instance.RemoveObject(false);
				heldBrain.Reset();

				Debug.Log("Remove object");
			}
            PlayerStats.Instance.RemoveItem(TAKINGBRAINSTUFF);
			PlayerStats.Instance.AddItem(BRAINSTUFF);
			Bird.Instance.CarryObjectAt(transform.position, brainObject, Vector2.zero, SetOrder);
			// Disabling the dialogue trigger stops this brain from being talked to again until
			// Reset re-enables it.
			dt.enabled = false;
		}
		base.EndDialogue();
	}

	public void SetOrder () {
		string sortingLayer = Bird.Instance.GetComponent<SpriteRenderer>().sortingLayerName;
		int sortingOrder = Bird.Instance.GetComponent<SpriteRenderer>().sortingOrder;

		SpriteRenderer sr = brainObject.GetComponentInChildren<SpriteRenderer>();
		sr.sortingLayerName = sortingLayer;
		sr.sortingOrder = sortingOrder;
	}

	public void Reset() {
		// A brain the bird is still carrying is left where it is.
		if(!resetable || Bird.Instance.carriedObject == brainObject) {
			return;
		}
		brainObject.parent = defParent;
		brainObject.localPosition = defPosition;
		brainObject.localScale = defScale;
		brainObject.localEulerAngles = defRotation;
		SpriteRenderer sr = brainObject.GetComponentInChildren<SpriteRenderer>();
		sr.sortingLayerName = defLayer;
		sr.sortingOrder = defOrder;
		dt.enabled = true;
	}
}
