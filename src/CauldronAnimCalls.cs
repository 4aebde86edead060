/*
 * Forwards animation events to the assigned cauldron's WrongExplosion and EnableBeaker.
 */
using UnityEngine;

public class CauldronAnimCalls : MonoBehaviour {

	[SerializeField]
	private Cauldron cauldron;

	public void WrongExplosion () {
		cauldron.WrongExplosion();
	}

	public void EnableBeaker () {
		cauldron.EnableBeaker();
	}
}
