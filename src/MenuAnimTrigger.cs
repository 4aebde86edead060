/*
 * Forwards TriggerFunction to the nearest BaseMenuFunctions on this object or a parent, and logs
 * an error if none exists.
 */
using UnityEngine;

public class MenuAnimTrigger : MonoBehaviour
{
    public void TriggerFunction()
    {
        BaseMenuFunctions functions = GetComponentInParent<BaseMenuFunctions>();
        if (!functions)
        {
            Debug.LogError("TriggerFunction called without a corresponding MenuFunction object.");
            return;
        }

        functions.TriggerFunction();
    }
}
