/*
 * Moves an object forward along its local up axis while turning it at a random, smoothed rate, and
 * wraps its position around the edges of a ScreenBox found on its parent or grandparent. When the
 * player is inside a square around it, its speed eases toward eighteen times the base speed;
 * otherwise it eases back to the base speed.
 */
using UnityEngine;

public class Dragonfly : MonoBehaviour
{
	[SerializeField]
	private float rotateSpeedMax = 1f;

	private float rotateSpeed;

	private float counter;

	[SerializeField]
	private float speed = 1f;

	private float speedTemp = 1f;

	private float rotateSpeedSmooth;

	[SerializeField]
	private float smoothing = 1f;

	[SerializeField]
	private float hitMargin = 1.35f;

	private Vector3 maxRange;

	private Vector3 minRange;

	[SerializeField]
	private ScreenBox screenbox;

	private NewPlayer Pete;

	private void Start()
	{
		Pete = NewPlayer.Instance;
		speedTemp = speed;
		if (base.transform.parent.GetComponent<ScreenBox>() != null)
		{
			screenbox = base.transform.parent.GetComponent<ScreenBox>();
		}
		else if (base.transform.parent.transform.parent.GetComponent<ScreenBox>() != null)
		{
			screenbox = base.transform.parent.transform.parent.GetComponent<ScreenBox>();
		}
	}

	private void Update()
	{
		counter += Time.deltaTime;
		// A new threshold is drawn every frame, so the target rate changes after a random interval
		// of under five seconds rather than a fixed one.
		if (counter > Random.Range(0f, 5f))
		{
			rotateSpeed = Random.Range(-rotateSpeedMax, rotateSpeedMax);
			counter = 0f;
		}
		// Eases the applied rate toward the target by a fraction of the gap each frame. With
		// smoothing 1 at 60 fps, about 1/60 of the gap is closed per frame.
		rotateSpeedSmooth += (rotateSpeed - rotateSpeedSmooth) * Time.deltaTime * smoothing;
		base.gameObject.transform.Rotate(Vector3.back * Time.deltaTime * rotateSpeedSmooth);
		base.gameObject.transform.Translate(Vector3.up * speedTemp * Time.deltaTime);
		// This is a box of half-size hitMargin around the object, and only x and y are tested
		// below. With 1.35, the player must be within 1.35 units on both axes.
		minRange = base.transform.position - new Vector3(hitMargin, hitMargin, hitMargin);
		maxRange = base.transform.position + new Vector3(hitMargin, hitMargin, hitMargin);
		if (Pete.transform.position.x >= minRange.x && Pete.transform.position.x <= maxRange.x && Pete.transform.position.y >= minRange.y && Pete.transform.position.y <= maxRange.y && Pete != null)
		{
			// With speed 1 the target is 18, so the object darts away while the player is close.
			speedTemp += ((speed * 18f) - speedTemp) * Time.deltaTime * smoothing;
		}
		else
		{
			speedTemp += (speed - speedTemp) * Time.deltaTime * smoothing;
		}
		// Leaving past one edge puts the object on the opposite edge and keeps the other
		// coordinate as it was.
		if (screenbox != null)
		{
			if (base.transform.position.x > screenbox.transform.position.x + screenbox.width / 2f)
			{
				base.transform.position = new Vector3(screenbox.transform.position.x - screenbox.width / 2f, base.transform.position.y, base.transform.position.z);
			}
			if (base.transform.position.x < screenbox.transform.position.x - screenbox.width / 2f)
			{
				base.transform.position = new Vector3(screenbox.transform.position.x + screenbox.width / 2f, base.transform.position.y, base.transform.position.z);
			}
			if (base.transform.position.y > screenbox.transform.position.y + screenbox.height / 2f)
			{
				base.transform.position = new Vector3(base.transform.position.x, screenbox.transform.position.y - screenbox.height / 2f, base.transform.position.z);
			}
			if (base.transform.position.y < screenbox.transform.position.y - screenbox.height / 2f)
			{
				base.transform.position = new Vector3(base.transform.position.x, screenbox.transform.position.y + screenbox.height / 2f, base.transform.position.z);
			}
		}
	}
}
