/*
 * Sets a named Animator bool to a fixed value every time this object is enabled.
 */
using UnityEngine;

public class SetAnimBool : MonoBehaviour
{
	[SerializeField]
	private string whichBool;

	[SerializeField]
	public bool trueOrFalse;

	private void OnEnable()
	{
		GetComponent<Animator>().SetBool(whichBool, trueOrFalse);
	}
}
