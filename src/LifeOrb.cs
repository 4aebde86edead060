/*
 * Moves a healing orb along a timed path after Init: it rises two units over 1 s, bobs for 2 s,
 * then streaks to the player in 0.1 s and heals one point. Touching the orb earlier heals at once.
 * hasHealed keeps the heal to a single time, while the motion phases keep running until the object
 * is destroyed.
 */
using UnityEngine;

public class LifeOrb : MonoBehaviour {
	float floatUpDist = 2f;
	float floatUpTime = 1f;
	float hoverTime = 2f;
	float zoomToPlayerTime = 0.1f;
	float sqrCollectRadius = 0.25f;

	Vector2 spawnPos;
	Vector2 hoverPos;

	bool hasHealed;
	float healT;
	float startZoomT;

	float defX;
	float start;
	bool ready;

	public ParticleSystem Burst;

	// Sounds
	[SerializeField] AudioClip Hovering;
	[SerializeField] AudioClip Woosh;
	[SerializeField] AudioClip Explode;

	/// <summary>
	/// Update does nothing until this runs, since ready and the phase times are set here.
	/// </summary>
	public void Init (Vector2 pos) {
		spawnPos = pos;
		transform.position = spawnPos;
		start = Time.time;
		defX = transform.localScale.x;
		ready = true;

		healT = zoomToPlayerTime + hoverTime + floatUpTime;
		startZoomT = floatUpTime + hoverTime;
	}

	void Update () {
		if (!ready)
			return;

		if (!hasHealed)
			CheckPlayerCollect ();

		float time = Time.time - start;

		if (time > healT && !hasHealed)
			PlayerHeal ();
		else if (time > startZoomT)
			ZoomToPlayer ((time - startZoomT) / zoomToPlayerTime);
		else if (time > floatUpTime)
			Hover ((time - floatUpTime) / hoverTime);
		else
			FloatUp (time / floatUpTime);
	}

	private void PlayerHeal () {
		hasHealed = true;
		gameObject.GetComponent<SpriteRenderer> ().enabled = false;
		Burst.Emit (1);
		NewPlayer.Instance.Heal (1);
		AudioPool.PlayOneShot(Explode, 0.9f, 1f, true, false);
		Destroy (gameObject, 0.25f);
	}

	void ZoomToPlayer (float perc) {
		Vector2 pointTowards = NewPlayer.Instance.transform.position - transform.position;
		transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(pointTowards.y, pointTowards.x) * Mathf.Rad2Deg);

		transform.position = Vector2.Lerp (hoverPos, NewPlayer.Instance.transform.position, perc);

		float dist = pointTowards.magnitude - defX;
		// perc minus its square, times 4, is 0 at both ends and 1 at the midpoint, so with defX 1
		// and a distance of 5 the orb stretches to an x scale of 6 halfway.
		float dif = (perc - (perc * perc)) * dist * 4f;
		transform.localScale = new Vector3 (defX + dif, defX, defX);
	}

	void Hover (float perc) {
		// Over the 2 s hover the sine runs one full cycle, starting and ending at zero, so it
		// joins the end point of FloatUp.
		float yAdj = Mathf.Sin (perc * hoverTime * Mathf.PI) * 0.25f;
		hoverPos = spawnPos + new Vector2 (0f, floatUpDist + yAdj);
		transform.position = hoverPos;
	}

	void FloatUp (float perc) {
		transform.position = Vector2.Lerp (spawnPos, spawnPos + (Vector2.up * floatUpDist), perc);
	}

	void CheckPlayerCollect () {
		Vector2 diff = (Vector2) transform.position - (Vector2) NewPlayer.Instance.transform.position;
		float sqrDist = diff.sqrMagnitude;

		if (sqrDist < sqrCollectRadius)
			PlayerHeal ();
	}	
}
