/*
 * Hides its own game object once three seconds of real time have passed since it was last enabled.
 */
using UnityEngine;

public class SavingIconHider : MonoBehaviour
{
    const float saveTimer = 3f;

    float enabledAt;

    private void OnEnable()
    {
        enabledAt = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        if(Time.realtimeSinceStartup - enabledAt >= saveTimer)
        {
            gameObject.SetActive(false);
        }
    }
}
