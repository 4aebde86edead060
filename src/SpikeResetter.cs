/*
 * Lever whose trigger resets the boss's spikes, only while they are up.
 */
using UnityEngine;

public class SpikeResetter : Lever
{
    [SerializeField]
    private DrSmileBoss bossScript;

    protected override void OnTrigger()
    {
        if(bossScript.spikesUp)
        {
            bossScript.ResetSpikes();
        }
    }
}
