/*
 * When curIndex is 1, this calls TriggerOverlay(false), adds the itemGet item to PlayerStats and
 * increments curIndex. So the base TriggerAnim then runs with the index at 2.
 */
using UnityEngine;

public class NailsReceiver : ItemReceiver
{
    [SerializeField]
    string itemGet;
    [SerializeField]
    OverlayTrigger trigger;
    protected override void TriggerAnim()
    {
        if (curIndex == 1)
        {
            trigger.TriggerOverlay(false);
            PlayerStats.Instance.AddItem(itemGet, false, false);
            curIndex++;
        }
        base.TriggerAnim();
    }
}
