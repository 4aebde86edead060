/*
 * Gives a firework random colours and launches it. The main emitter gets a start colour range
 * between a hue from the lower half of the wheel and one from the upper half. The splash emitter
 * gets a hue snapped to eighths. All colours use full value and saturation from 0.5 to 1.
 */
using UnityEngine;

public class Firework : MonoBehaviour {

	[SerializeField] private ParticleSystem parentEmitter;
	[SerializeField] private ParticleSystem mainEmitter;
	[SerializeField] private ParticleSystem splashEmitter;
	[SerializeField] private AudioClip fireWorkClip;

	[ContextMenu("Random Firework")]
	public void TestInit() {
		Init();
	}

	public void Init() {
		float color1 = Random.Range(0, 0.5f);
		float color2 = Random.Range(0.5f, 1);
		// The integer overload excludes 8, so the hue is one of 0, 0.125, up to 0.875.
		float color3 = (float)Random.Range(0, 8) / 8;

		Color col1 = Color.HSVToRGB(color1, Random.Range(0.5f, 1f), 1);
		Color col2 = Color.HSVToRGB(color2, Random.Range(0.5f, 1f), 1);
		Color col3 = Color.HSVToRGB(color3, Random.Range(0.5f, 1f), 1);

		var sMain = splashEmitter.main;
        sMain.startColor = col3;

		var mMain = mainEmitter.main;
        var mGradient = mMain.startColor;
        mGradient.colorMin = col1;
        mGradient.colorMax = col2;
        mMain.startColor = mGradient;

		AudioPool.PlayOneShot(fireWorkClip);
		parentEmitter.Play();
	}

}
