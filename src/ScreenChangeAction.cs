/*
 * Trigger that moves things across a screen boundary. In instant mode, every frame each frame
 * activator within range is teleported by InstantJump, and the trigger never reports activation.
 * In manual mode it shows an interact prompt, and an Action press fades the screen through
 * FadeLoader.FadeScreens to newPosition.
 */
using UnityEngine;

public class ScreenChangeAction : Trigger
{
    public Vector2 newPosition;
    public Transform newPositionTarget;
    Vector2 offset;

    public bool instant;
    public AudioClip transitionSound;
    public float fadeDuration = 1f;
    public float blackDuration = .5f;

    public virtual void Start()
    {
        if (!instant)
        {
            // Only manual mode gets a prompt. In instant mode, interact stays null.
            SetInteract();
        }

        if (instant)
        {
            // offset keeps the authored value, so a zero axis can later mean that the target keeps
            // its relative position on that axis.
            offset = newPosition;
            if (newPositionTarget)
            {
                newPosition += (Vector2)newPositionTarget.position;
            }
        }
        else
        {
            // Manual mode requires newPositionTarget, whose position replaces the authored value.
            newPosition = newPositionTarget.position;
        }
    }

    protected override bool CheckForActivate()
    {
        if (instant)
        {
            foreach (Transform target in GameMaster.Instance.frameActivators)
            {
                if (((Vector2)target.position - TriggerPoint).sqrMagnitude < tRangeSqr)
                {
                    // A disabled player is skipped; other activators always move.
                    if (target != NewPlayer.Instance.transform || !NewPlayer.Instance.disabled)
                    {
                        InstantJump(target.GetComponent<PhysicsBase>());
                    }
                }
            }

            // Returning false keeps Trigger.Update from recording or disabling an instant trigger.
            return false;
        }

        bool trigger = base.CheckForActivate() && !GameMaster.Instance.isPaused;
        interact.SetBool("Hidden", !trigger);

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

        if (transitionSound)
        {
            AudioPool.PlayOneShot(transitionSound);
        }

        FadeLoader.fl.StartCoroutine(FadeLoader.FadeScreens(newPosition, Color.black, fadeDuration, blackDuration));
    }

    protected void InstantJump(PhysicsBase target)
    {
        if (instant)
        {
            if (target == NewPlayer.Instance)
            {
                // Camera settings are switched off only around the player's teleport.
                Camera.main.GetComponent<CameraSettings>().disabled = true;
            }

            // Example: with an authored (10, 0) and no target, a body 1 unit above the trigger
            // lands at x 10, y 1.
            Vector2 actualOffset = newPosition;
            if (offset.x == 0)
            {
                actualOffset.x += target.transform.position.x - transform.position.x;
            }
            if (offset.y == 0)
            {
                actualOffset.y += target.transform.position.y - transform.position.y;
            }

            target.Teleport(new Vector3(actualOffset.x, actualOffset.y, target.transform.position.z));

            if (target == NewPlayer.Instance)
            {
                Camera.main.GetComponent<CameraSettings>().disabled = false;
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.green;
            Vector3 pos = new Vector3(newPosition.x, newPosition.y, 0);
            // In edit mode newPosition is still the authored offset, so the target position is
            // added here.
            Gizmos.DrawWireSphere(newPositionTarget ? pos + newPositionTarget.position : pos, .25f);
        }
    }
}
