/*
 * Runs a potion puzzle. Ending dialogue with AddToCauldron set takes the bird's carried object and
 * animates it falling into the cauldron, then adds the brain type found under it to the
 * ingredients. Each splash checks the ingredients against the recipe: an unknown type plays Wrong,
 * and a complete match sets CorrectPotion and fires the animation trigger. Animation events routed
 * through CauldronAnimCalls then reset every brain via WrongExplosion or EnableBeaker.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Cauldron : DialogueParser {

	public enum BrainType {
		Septiss,
		LipflinPin,
		CelluloidNode,
		LymphaticPump,
		VennialFlap,
		DMTExploder1,
		DMTExploder2,
		Testogina
	}

	private const string ADD = "AddToCauldron";
	private const string FINISHED = "CorrectPotion";


	private const string WRONG = "Wrong";
	private const string CORRECT = "Correct";
	private const string SPLASH = "Splash";

	[SerializeField]
	private Animator anim;
	[SerializeField]
	private AnimationTrigger animTrigger;

	[Header("Drop Items")]
	[SerializeField]
	private float dropTime;
	[SerializeField]
	private Vector2 dropStart;
	[SerializeField]
	private float dropStopY;
	[SerializeField]
	private float xRange;

	[Header("")]
	[SerializeField]
	private DialogueParser beakerDialogue;

	[SerializeField]
	private List<BrainType> recipe = new List<BrainType>();
	[SerializeField]
	private List<BrainItem> allBrainItems = new List<BrainItem>();

	private List<BrainType> ingredients = new List<BrainType>();

	protected override void Start () {
        // Until CorrectPotion is held, the beaker dialogue stays marked finished; EnableBeaker
        // clears that.
        if(!PlayerStats.Instance.GetItem(FINISHED)) {
            beakerDialogue.finished = true;
        }
		dropStart += (Vector2)transform.position;
		dropStopY += transform.position.y;
		base.Start();
	}

	protected override void EndDialogue () {
		if(PlayerStats.Instance.GetItem(ADD)) {
			PlayerStats.Instance.RemoveItem(ADD);
			// The carried object is captured before removal so the callback still has it, and the
			// fall's x is picked once, within xRange on either side of dropStart.
			Transform obj = Bird.Instance.carriedObject;
			Vector2 dropPoint = new Vector2(dropStart.x + Random.Range(-xRange, xRange), dropStart.y);
			Bird.Instance.RemoveObjectAt(dropStart, ()=>DropObject(obj, dropPoint), false);
		}
		base.EndDialogue();
	}

	private void DropObject (Transform obj, Vector2 point) {
		StartCoroutine(DropObjectCo(obj, point));
	}

	/// <summary>
	/// Moves the object straight down from point to dropStopY over dropTime seconds by linear
	/// interpolation; with dropTime 0.5, at 0.25 s perc is 0.5, so it is halfway down.
	/// </summary>
	private IEnumerator DropObjectCo (Transform obj, Vector2 point) {
		float start = Time.time;
		Vector2 endPoint = new Vector2(point.x, dropStopY);
		while(Time.time - start < dropTime) {
			float perc = (Time.time - start) / dropTime;
			obj.transform.position = Vector2.Lerp(point, endPoint, perc);
			yield return null;
		}

		// Objects without a BrainItem still splash and trigger a check but add no ingredient.
		BrainItem bi = obj.GetComponentInChildren<BrainItem>();
		if(null != bi) {
			ingredients.Add(bi.brainType);
		}
		anim.SetTrigger(SPLASH);
		CheckRecipe();
	}

	private void CheckRecipe () {
		// Each ingredient only has to appear somewhere in the recipe, and the potion completes
		// once the two counts are also equal.
		for(int i = 0; i < ingredients.Count; i++) {
			if(!recipe.Contains(ingredients[i])) {
				anim.SetTrigger(WRONG);
				return;
			}
		}

		if(ingredients.Count == recipe.Count) {
            PlayerStats.Instance.AddItem(FINISHED);
            animTrigger.TriggerAnimation();
        }
	}

	/// <summary>
	/// Both handlers empty the ingredients and reset every listed brain; EnableBeaker also reopens
	/// the beaker dialogue.
	/// </summary>
	public void WrongExplosion () {
		ingredients.Clear();
		for(int i = 0; i < allBrainItems.Count; i++) {
			allBrainItems[i].Reset();
		}
	}

	public void EnableBeaker () {
		ingredients.Clear();
		for(int i = 0; i < allBrainItems.Count; i++) {
			allBrainItems[i].Reset();
		}
		beakerDialogue.finished = false;
	}

	private void OnDrawGizmos () {
		Gizmos.color = Color.magenta;
		// Start has already turned the offsets into world positions while playing.
		Vector2 middle = Application.isPlaying ? dropStart : (Vector2)transform.position + dropStart;
		// Draws the drop range as a line with its centre marked and a cube at the stop height.
		Vector2 left = middle + new Vector2(-xRange, 0);
		Vector2 right = middle + new Vector2(xRange, 0);
		Vector2 end = new Vector2(middle.x, Application.isPlaying ? dropStopY : transform.position.y + dropStopY);
		Gizmos.DrawWireSphere(middle, 0.15f);
		Gizmos.DrawWireSphere(left, 0.05f);
		Gizmos.DrawWireSphere(right, 0.05f);
		Gizmos.DrawLine(left, right);
		Gizmos.DrawWireCube(end, Vector3.one * 0.15f);

	}
}
