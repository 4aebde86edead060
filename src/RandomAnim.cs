/*
 * Trigger that, when activated, applies triggerValues to an Animator with probability
 * chanceForAnimation. With onCameraEnter set, the range becomes the camera's half-width.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomAnim : Trigger
{
    public bool onCameraEnter;

    [SerializeField]
    Animator anim;

    public List<AnimValue> triggerValues = new List<AnimValue>();
    public float chanceForAnimation = 1f;

    public override void Awake()
    {
        if (!anim)
        {
            anim = GetComponent<Animator>();
        }

        isVisual = true;
        base.Awake();
    }

    public void Start()
    {
        if (onCameraEnter)
        {
            Camera cam;
            CameraMovement c = CameraMovement.c;
            if (!c)
            {
                cam = Camera.main;
            }
            else
            {
                cam = c.GetComponent<Camera>();
            }
            // Example: an orthographic size of 5 at aspect 16/9 gives a range of about 8.89.
            triggerRange = cam.orthographicSize * cam.aspect;
            // The squared range is recomputed because Awake squared the earlier value.
            tRangeSqr = triggerRange * triggerRange;
        }
    }

    protected override void Activate()
    {
        // Random.value lies in [0, 1]. A chance of 1 always plays, and 0.3 plays roughly three
        // activations in ten.
        if (Random.value > chanceForAnimation)
        {
            return;
        }

        for (int i = 0; i < triggerValues.Count; i++)
        {
            triggerValues[i].SetValue(anim);
        }
    }
}
