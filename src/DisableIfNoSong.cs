/*
 * Shows or hides a target object depending on whether the player owns a given song, and checks
 * again on Start and every time this component is enabled.
 */
using UnityEngine;

public class DisableIfNoSong : MonoBehaviour
{
	[SerializeField]
	private bool invert;

	[Tooltip("Cannot be this object! Otherwise it will disable it for good.")]
	[SerializeField]
	private GameObject whichObject;

	[Tooltip("Set to -1 if no song is required")]
	[SerializeField]
	private int requiredSongForSpawn = -1;

	private void Start()
	{
		Check();
	}

	private void OnEnable()
	{
		Check();
	}

	private void Check()
	{
		if (!whichObject)
		{
			whichObject = base.transform.GetChild(0).gameObject;
		}
		if (requiredSongForSpawn != -1)
		{
			// The object is active when song ownership differs from invert: an owned song shows it
			// with invert off and hides it with invert on.
			whichObject.SetActive(!(PlayerStats.Instance.songCollection[requiredSongForSpawn] == invert));
		}
	}
}
