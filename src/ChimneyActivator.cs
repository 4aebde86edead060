using UnityEngine;

public class ChimneyActivator : MonoBehaviour
{
    private const string POWERPLANT = "powerPlant";
    private const string ANIMTOPLAY = "Turn On";

    private Animator anim;

    // Keep track of if we have turned it on yet
    private bool on;

    private void Start()
    {
        anim = GetComponent<Animator>();
    }

    /// <summary>
    /// OnEnable runs before Start on the first enable, so anim is still null then and nothing is
    /// replayed.
    /// </summary>
    private void OnEnable()
    {
        // If we have turned it on, and we are re-enabled, reset.
        if (on && anim)
        {
            anim.SetBool("On", true);
            // Disabling the object resets the Animator, so the state is played directly again.
            anim.Play(ANIMTOPLAY);
            return;
        }
    }

    void Update()
    {
        // If we have turned it on, no need to do more checks.
        if (on) return;

        // If the player has gotten the item, turn on the chimney
        if (PlayerStats.Instance.GetItem(POWERPLANT))
        {
            on = true;
            anim.SetBool("On", true);
        }
    }
}
