/*
 * Shows the grindstone sprite and enables its item trigger, then disables this component so it
 * happens only once.
 */
using UnityEngine;

public class GrindstoneShow : MonoBehaviour {
    [SerializeField] private SpriteRenderer Stone;
    [SerializeField] private ItemTrigger Trigger;
    public AudioClip Placed;


    void Update()
    {
        // Once the animation trigger reports it has fired, the stone is shown without the placed
        // sound.
        if (GetComponent<AnimationTrigger>().hasBeenTriggered)
        {
            GiveSharpSword(false);
        }
    }

    /// <summary>
    /// This parameterless overload always plays the placed sound.
    /// </summary>
    public void GiveSharpSword(){
        GiveSharpSword(true);
    }

    public void GiveSharpSword(bool playSound = true)
    {
        Stone.enabled = true;
        if(playSound)
            AudioPool.PlayOneShot(Placed);
        Trigger.enabled = true;
        enabled = false;
    }
}
