/*
 * Proximity prompt for a piano, built apart from Trigger. Start spawns an interact icon, skins it
 * for the current control scheme, places it twice the range above, and finds the object named
 * "Player". Update shows the icon while the player is in range and no dialogue, pause or disabled
 * player blocks it. An Action press in range calls PianoHandler.Activate.
 */
using UnityEngine;
using Spine.Unity;

public class PianoTrigger : MonoBehaviour
{
    const string HIDE = "Hide";

    [SerializeField]
    float range;

    Transform player;
    Animator interact;
    bool wasInDialogue;

    void Start()
    {
        interact = Instantiate(Resources.Load<GameObject>("Prefabs/Interact Icon")).GetComponent<Animator>();
        interact.GetComponent<SkeletonAnimator>().initialSkinName = "Action - " + InputHandler.control.ToString();
        // The icon is placed with the unsquared range, before the squaring below.
        interact.transform.position = (Vector2)transform.position + new Vector2(0, range * 2);
        interact.transform.parent = transform;
        interact.SetBool("Hidden", true);
        player = GameObject.Find("Player").transform;

        // range is squared once so Update can compare it with sqrMagnitude, e.g. a range of 2
        // becomes 4.
        range *= range;
    }

    void OnEnable()
    {
        if (interact)
        {
            // Playing "Hide" at normalized time 1 jumps to the end of the hide animation.
            interact.Play(HIDE, -1, 1f);
        }
    }

    void Update()
    {
        if (PlayerStats.inDialogue || GameMaster.Instance.isPaused || NewPlayer.Instance.disabled)
        {
            interact.SetBool("Hidden", true);
            // Recording dialogue here lets the next frame tell that dialogue just ended.
            wasInDialogue = PlayerStats.inDialogue;
            return;
        }

        if (((Vector2)(transform.position - player.position)).sqrMagnitude < range)
        {
            interact.SetBool("Hidden", false);

            // An Action press in the first frame after dialogue ends is ignored, so the press that
            // closed dialogue does not open the piano.
            if (InputHandler.GetButton(Button.Action, ButtonState.Down) && !NewPlayer.Instance.disabled && !wasInDialogue)
            {
                interact.SetTrigger("Press");
                PianoHandler.Activate();
            }
        }
        else
        {
            interact.SetBool("Hidden", true);
        }

        wasInDialogue = PlayerStats.inDialogue;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        // Start has already squared range while playing.
        Gizmos.DrawWireSphere(transform.position, Application.isPlaying ? Mathf.Sqrt(range) : range);
    }
}
