/*
 * Each enable sets the named Animator bool from paramBool, then resets paramBool to false.
 */
using UnityEngine;

public class AnimEnabler : MonoBehaviour
{
    [SerializeField]
    string parameterName;
    public bool paramBool;

    void OnEnable()
    {
        GetComponent<Animator>().SetBool(parameterName, paramBool);
        paramBool = false;
    }
}
