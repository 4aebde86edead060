/*
 * Opens a door through its AnimationTrigger on each frame in which every pylon of the linked
 * PylonHandler is on. CreateAT is an editor menu action that adds and sets up that
 * AnimationTrigger to set the bool "open" on the Open animator.
 */
using UnityEngine;
[RequireComponent(typeof(AnimationTrigger))]
public class PylonDoor : MonoBehaviour
{
    public PylonHandler Controller;
    public Animator Open;
    AnimationTrigger at;

    private void Start()
    {
        at = GetComponent<AnimationTrigger>();
    }

    private bool Complete()
    {
        // An empty pylon array counts as complete.
        for (int i = 0; i < Controller.pylons.Length; ++i) {
            if (!Controller.pylons[i].on) {
                return false;
            }
        }
        return true;
    }

    void Update()
    {
        if (Complete()) {
            at.TriggerAnimation(false);
        }
    }

    [ContextMenu("Create AT")]
    void CreateAT()
    {
        at = GetComponent<AnimationTrigger>();
        if (!at) {
            at = gameObject.AddComponent<AnimationTrigger>();
            at.SetAnimator(Open);
            at.endingAnimation = "pylonDoorOpen";
            at.triggerValues.Add(new AnimValue());
            at.triggerValues[0].valueName = "open";
            at.triggerValues[0].type = AnimValue.valueType.Bool;
            at.triggerValues[0].bValue = true;
            at.refresh = TriggerRefresh.NoRefresh;
        }
    }
}
