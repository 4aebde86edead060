/*
 * Fades a sprite in after a delay, holds it, then fades it out, with all timing measured from
 * Awake.
 */
using UnityEngine;
[RequireComponent(typeof(SpriteRenderer))]
public class FadeInOut : MonoBehaviour {
	private SpriteRenderer sr;
	[SerializeField]
	private float delay = 3, fadeDuration = 2, stayFor = 5;
	private float start;
	// Use this for initialization
	void Awake () {
		sr = GetComponent<SpriteRenderer>();
		sr.color = new Color(1, 1, 1, 0);
		start = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		float t = Time.time - start;
		if(t < delay)
			return;

		// Time now counts from the end of the delay. With the defaults the sprite fades in over
		// 0–2 seconds and fades out from 5 to 7, and Max keeps alpha at zero after that.
		t -= delay;
		if (t < fadeDuration) {
			sr.color = new Color(1, 1, 1, t/fadeDuration);
		} else if(t > stayFor){
			sr.color = new Color (1, 1, 1, Mathf.Max(0, 1 - (t - stayFor) / fadeDuration));
		}
	}
}
