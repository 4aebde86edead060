/*
 * Trigger that loads another scene. Awake registers it with FadeLoader under its root scene name
 * unless lowFPSMode is on. Preload, called while that scene is active, preloads the destination
 * and marks the trigger started. Activation, automatic in range or on an Action press in manual
 * mode, saves a save point at the destination, disables the player and starts FadeLoader.Load. In
 * lowFPSMode, Start marks the trigger started without preloading.
 */
using UnityEngine;

public class Transition : Trigger
{
    [Header("Manual Settings")]
    [SerializeField]
    bool manualTransition;
    [SerializeField]
    protected AudioClip transitionSound;
    [SerializeField]
    bool playWakeUpSequence = false;

    [Header("Transition")]
    [SerializeField]
    protected string TransitionToScene;
    [SerializeField]
    protected int loadPriority;
    [SerializeField]
    protected Vector2 TransitionToCoords;
    [SerializeField]
    protected float fadeOutDuration;
    [SerializeField]
    protected float fadeInDuration;

    protected bool started;
    protected string parentScene = string.Empty;

    public override void Awake()
    {
        // A subclass may set parentScene before calling base.Awake; otherwise the root object's
        // name is used.
        if (parentScene == string.Empty)
        {
            parentScene = transform.root.name;
        }

        if (!GameMaster.lowFPSMode)
        {
            FadeLoader.AddTransition(parentScene, this);
        }

        base.Awake();
    }

    protected virtual void Start()
    {
        if (manualTransition)
        {
            SetInteract();
        }

        if (GameMaster.lowFPSMode)
        {
            started = true;
        }
    }

    public void Preload()
    {
        if (FadeLoader.fl.activeScene == parentScene)
        {
            FadeLoader.Preload(TransitionToScene, loadPriority);
            started = true;
        }
    }

    protected override bool CheckForActivate()
    {
        bool trigger = base.CheckForActivate() && !GameMaster.Instance.isPaused;
        if (!manualTransition)
        {
            return trigger;
        }

        // The prompt is touched only while it is active in the hierarchy.
        if (interact.gameObject.activeInHierarchy)
        {
            interact.SetBool("Hidden", !trigger);
        }
        if (!InputHandler.GetButton(Button.Action, ButtonState.Down))
        {
            return false;
        }

        return trigger;
    }

    protected override void Activate()
    {
        if (interact)
        {
            interact.SetTrigger("Press");
            interact.SetBool("Hidden", true);
        }

        if (manualTransition && transitionSound)
        {
            AudioPool.PlayOneShot(transitionSound);
        }

        // The scene loads only after Preload or in lowFPSMode; otherwise only the prompt and sound
        // respond.
        if (started)
        {
            // The save point is moved to the destination before saving, so a reload resumes there.
            PlayerStats.Instance.prevSavePoint.Set(TransitionToScene, TransitionToCoords);
            PlayerStats.Save();

            NewPlayer.Instance.disabled = true;
            FadeLoader.Load(TransitionToScene, TransitionToCoords, fadeOutDuration, fadeInDuration, Color.black, playWakeUpSequence);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // The colour is set before the base draw so the range sphere is yellow.
        base.OnDrawGizmos();
    }
}
