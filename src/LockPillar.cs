/*
 * Animation trigger that also requires the key item. On activation the bird drops its carried
 * object at the keyhole, and only when that completes does UnlockDoor remove the key and run the
 * base activation.
 */
using UnityEngine;

public class LockPillar : AnimationTrigger {

	[Header("Lock Pillar")]
	[SerializeField]
	private string key;
	[SerializeField]
	private Vector2 keyholePosition;

	protected override bool CheckForActivate() {
        if(!PlayerStats.Instance.GetItem(key)) {
			return false;
		}
		return base.CheckForActivate();
	}

	protected override void Activate () {
		Bird.Instance.RemoveObjectAt((Vector2)transform.position + keyholePosition, UnlockDoor, true);
	}

	public void UnlockDoor () {
		PlayerStats.Instance.RemoveItem(key);
		base.Activate();
	}

	protected override void OnDrawGizmos () {
		Gizmos.color = Color.green;
		// keyholePosition is an offset from the pillar, drawn here in green.
		Gizmos.DrawWireSphere(transform.position + (Vector3)keyholePosition, 0.15f);
		Gizmos.color = Color.blue;
		base.OnDrawGizmos();
	}
}
