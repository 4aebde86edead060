/*
 * Waits one second after Start, then turns on play-on-awake for a particle system, using this
 * object's own one if none is assigned.
 */
using System.Collections;
using UnityEngine;

public class DisablePlayOnAwake : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem particles;

	private IEnumerator Start()
	{
		if (!particles)
		{
			particles = GetComponent<ParticleSystem>();
		}
		yield return new WaitForSeconds(1f);
		ParticleSystem.MainModule main = particles.main;
		main.playOnAwake = true;
	}
}
