/*
 * Plays a doorbell sound. A MindDoor on the same object plays its own; otherwise AnimatorFunctions
 * plays sound 4 when the sequence equals the opened doors, and sound 1 if not.
 */
using UnityEngine;

public class DoorbellSound : MonoBehaviour {

    MindDoor md;

	// Use this for initialization
	void Start () {
        md = GetComponent<MindDoor>();
	}
	
    public void PlayDoorbellSound()
    {
        if (md)
            md.PlayDoorbell();
        else if (MindDoor.sequence == MindDoor.openedDoors)
            GetComponent<AnimatorFunctions>().PlaySound4();
        else
            GetComponent<AnimatorFunctions>().PlaySound1();
    }
}
