/*
 * An animation trigger whose objects and animator can start switched off. Activating it wakes a
 * linked activator, which then plays its own animation on the next screen transition.
 */
using UnityEngine;

public class JellyBoyssaActivator : AnimationTrigger {
    [Header("Jellyboyssa")]
    public GameObject Grindstone;
    public GameObject Jelly;
    [SerializeField] JellyBoyssaActivator enableJellyboyssa;
    [SerializeField] bool startDisabled;

    public GameObject[] objects;

    public override void Awake()
    {
        if (startDisabled)
        {
            // Runs before base.Awake, so the objects are already off when the base setup runs.
            SetObjects(false);
        }
        base.Awake();
    }

    protected override void Activate()
    {
        ActivateNext();
        base.Activate();
    }

    public void SetObjects(bool on)
    {
        anim.enabled = on;
        for(int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(on);
        }
    }

    public void ActivateNext()
    {
        if (enableJellyboyssa)
        {
            enableJellyboyssa.SetObjects(true);
            enableJellyboyssa.startDisabled = false;
            // JellyLeave unsubscribes itself, so the linked trigger fires only on the first
            // transition after this.
            CameraMovement.onScreenTransition += enableJellyboyssa.JellyLeave;
        }
    }

    public void JellyLeave()
    {
        CameraMovement.onScreenTransition -= JellyLeave;
        TriggerAnimation(false);
    }

    /// <summary>
    /// Shows the jelly and grindstone, then disables this component.
    /// </summary>
    void ActivateJellyBoss()
    {
        Jelly.SetActive(true);
        Grindstone.SetActive(true);
        this.enabled = false;
    }
}
