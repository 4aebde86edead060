/*
 * Moves bodies standing on a moving box collider with it. Start spaces upward rays across the box
 * width; each FixedUpdate UpdateOnPlatform collects non-kinematic PhysicsBase bodies the rays hit,
 * then AdjustObjects shifts them by the platform's displacement since the last step and adds an
 * impulse of the change in that displacement. Bodies that stepped off receive the last
 * displacement as an impulse, carrying them forward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof (BoxCollider2D))]
public class MovingPlatform_Friction : MonoBehaviour {

	private BoxCollider2D bc;
	private Vector2 box;
	private List<Raycaster> raycasters = new List<Raycaster>();
	private float raycastResolution = 3f;
	private float distance = 0.25f;
	private Vector2 lastPos;
	private Vector2 lastVelocity;
	private Vector2 velocity;
	[HideInInspector] public List<PhysicsBase> onPlatform = new List<PhysicsBase>();
	private List<PhysicsBase> newOnPlatform = new List<PhysicsBase>();
	[HideInInspector] public bool transferMomentum = true;

	private void Start () {
		bc = GetComponent<BoxCollider2D>();
		box = Vector2.Scale(bc.size, transform.localScale);
		lastPos = transform.position;
		// About three rays per unit of width, starting at the left edge and stopping short of the
		// right edge.
		for (float x = -box.x / 2; x < box.x / 2; x += 1f / raycastResolution) {
			Raycaster r = new Raycaster(-1);
			r.Init(-1, new Vector2(x + bc.offset.x, bc.offset.y), Vector2.up, box, transform);
			r.distance += distance;
			raycasters.Add(r);
		}
	}

	private void FixedUpdate () {
		UpdateOnPlatform();
		if (transferMomentum) {
			AdjustObjects();
		}
	}

	public void AdjustObjects () {
		// Displacement per fixed step, not per second.
		velocity = (Vector2)transform.position - lastPos;
		for (int i = 0; i < onPlatform.Count; i++) {
			// adjust world velocity
			onPlatform[i].Adjust(velocity);
			// adjust platform velocity
			onPlatform[i].AddImpulse(lastVelocity - velocity, false);
		}
		lastPos = transform.position;
		lastVelocity = velocity;
	}

	public void UpdateOnPlatform () {
		newOnPlatform.Clear();
		for (int i = 0; i < raycasters.Count; i++) {
			RaycastHit2D[] hits = raycasters[i].RaycastAll();
			for (int j = 0; j < hits.Length; j++) {
				PhysicsBase hit = hits[j].collider.GetComponent<PhysicsBase>();
				// Several rays can hit one body, so duplicates are skipped; kinematic bodies are
				// never carried.
				if (hit && !hit.kinematic && !newOnPlatform.Contains(hit)) {
					newOnPlatform.Add(hit);
				}
			}
		}
		if (transferMomentum) {
			for (int i = 0; i < onPlatform.Count; i++) {
				if (!newOnPlatform.Contains(onPlatform[i])) {
					// velocity still holds the previous step's displacement here, since
					// AdjustObjects updates it afterwards.
					onPlatform[i].AddImpulse(velocity, false);
				}
			}
		}
		onPlatform.Clear();
		for (int i = 0; i < newOnPlatform.Count; i++) {
			onPlatform.Add(newOnPlatform[i]);
		}
	}

	private void OnDrawGizmos () {
		Gizmos.color = Color.red;
		for (int i = 0; i < raycasters.Count; i++) {
			Gizmos.DrawLine(
				(Vector2)transform.position + raycasters[i].mainOrigin,
				(Vector2)transform.position + raycasters[i].mainOrigin + raycasters[i].mainDirection * raycasters[i].distance
			);
		}
	}
}
