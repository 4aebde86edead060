/*
 * Fires a named Animator trigger once, at Start.
 */
using UnityEngine;

public class SetAnimTrigger : MonoBehaviour
{
	[SerializeField]
	private string triggerName;

	private void Start()
	{
		GetComponent<Animator>().SetTrigger(triggerName);
	}
}
