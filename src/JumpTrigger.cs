/*
 * Draws a cyan unit wire cube at its position when selected in the editor.
 */
using UnityEngine;

// Jump trigger
public class JumpTrigger : MonoBehaviour {
	private void OnDrawGizmosSelected () {
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube (transform.position, Vector3.one);
	}
}
