/*
 * Shrink plays a pop sound, disables the box collider and moves the sprite to the Foreground
 * layer. Update then eases the object toward a fixed local position and 5 percent scale over half
 * a second.
 */
using UnityEngine;

public class Fatty : MonoBehaviour
{
	[SerializeField]
	private AudioClip popSound;

	private bool shrinking;

	private float shrinkStart;

	private float shrinkTo = 0.05f;

	private float shrinkTime = 0.5f;

	private Vector2 newPos = new Vector2(5.332f, -9.865f);

	public void Shrink()
	{
		AudioPool.PlayOneShot(this.popSound, 1f, 1f);
		this.shrinkStart = Time.time;
		this.shrinking = true;
		base.GetComponent<BoxCollider2D>().enabled = false;
		base.GetComponent<SpriteRenderer>().sortingLayerName = "Foreground";
		base.GetComponent<SpriteRenderer>().sortingOrder = 3;
	}

	private void Update()
	{
		if (this.shrinking)
		{
			if (Time.time - this.shrinkStart < this.shrinkTime)
			{
				base.transform.localPosition = Vector2.Lerp(base.transform.localPosition, this.newPos, Time.deltaTime * 5f);
				base.transform.localScale = Vector3.Lerp(base.transform.localScale, Vector3.one * this.shrinkTo, Time.deltaTime * 10f);
			}
			else
			{
				// A per-frame lerp never quite reaches its target, so once shrinkTime has passed
				// the final pose is snapped in exactly.
				base.transform.localPosition = this.newPos;
				base.transform.localScale = Vector3.one * this.shrinkTo;
				this.shrinking = false;
			}
		}
	}
}
