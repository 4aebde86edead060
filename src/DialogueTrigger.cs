using UnityEngine;

[RequireComponent(typeof(DialogueParser))]//The object is responsible for displaying the dialogue, so we get that access too
/// <summary>
/// This class triggers the dialogue file to be read, then updates the sprites so it
/// shows on the level
/// </summary>
public class DialogueTrigger : MonoBehaviour {

    [SerializeField] public float range;//how close the player needs to be in order to trigger the dialogue
    

    [SerializeField] public bool automatic, instant;
    [HideInInspector] public bool useInteractOffset;
    [HideInInspector] public Vector2 interactOffset;
    [SerializeField] AudioClip startSound;

    bool hasTriggered;
    Transform player;
    Animator interact;
    DialogueParser dp;
    public bool canStart = true;

    void OnEnable()
    {
        HideInteract();
    }

    void Start()
    {
        interact = Instantiate(InputHandler.interactPrefab).GetComponent<Animator>();
        if (!useInteractOffset)
            interactOffset = new Vector3(0, range + 1, transform.position.z);
        interact.transform.position = transform.position + (Vector3)interactOffset;
        interact.transform.parent = transform.root;
        HideInteract();
        dp = GetComponent<DialogueParser>();
        // Squared once to compare against sqrMagnitude, e.g. 3 becomes 9; from here on range holds
        // the squared value, so the gizmo draws its root in play mode.
        range *= range;
    }

    void OnDisable()
    {
        HideInteract();
    }

    protected virtual void Update()
    {
        if (!player)
            player = NewPlayer.Instance.transform;
        // A negative talk value for this file marks the dialogue as finished.
        if (!dp.finished && PlayerStats.Instance.GetTalk(dp.filePath) < 0)
            dp.finished = true;
        if (interact)
        {
            interact.transform.position = transform.position + (Vector3)interactOffset;
            interact.transform.rotation = Quaternion.identity;
        }
        // Distance in 2D only; z is ignored.
        bool inRange = ((Vector2)(transform.position - player.position)).sqrMagnitude < range;
        if ((inRange || instant) && !PlayerStats.inDialogue && !GameMaster.Instance.isPaused)//if player is near, and it isn't already in dialogue
        {
            if (StartInteract())
            {
                if (!automatic)
                    interact.SetTrigger("Press");
                dp.EnterDialogue(startSound);
                // Keeps automatic dialogue from restarting until the player leaves range.
                hasTriggered = true;
            }
            else if (!dp.finished && !automatic)
                interact.SetBool("Hidden", false);
            else
                interact.SetBool("Hidden", true);
        }
        else
        {
            interact.SetBool("Hidden", true);
            if (!inRange)
                hasTriggered = false;
            // canStart is reset whenever the player is out of range or dialogue is busy.
            canStart = true;
        }
    }

    public void HideInteract()
    {
        // Skipped when the prompt is missing or inactive.
        if (!interact || !interact.gameObject.activeInHierarchy)
            return;
        // Moved far off-screen and snapped to the end of "Hide".
        interact.transform.position = new Vector3(9001, 9001);
        interact.SetBool("Hidden", true);
        interact.Play("Hide", -1, 1);
    }

    public void DestroyInteract()
    {
        if (interact)
            Destroy(interact.gameObject);
    }

    /// <summary>
    /// Use Virtual to automatically allow the method to be overridden in child classes
    /// </summary>
    /// <returns></returns>
    protected virtual bool StartInteract()
    {
        // The frame dialogue exits clears the flag and returns false, so the same Action press
        // does not reopen it.
        if (dp.justExited)
            return dp.justExited = false;
        else if (PlayerStats.inDialogue)
            return false;
        else if (!automatic)
            return InputHandler.GetButton(Button.Action, ButtonState.Down);
        // Automatic dialogue starts once per entry into range.
        return (!hasTriggered && canStart);
    }

    /// <summary>
    /// OnDraw gizmos takes precedent over TriggerGizmos for single objects
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, Application.isPlaying ? Mathf.Sqrt(range) : range);
        if (useInteractOffset)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position + (Vector3)interactOffset, .25f);
        }
    }
}
