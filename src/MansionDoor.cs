/*
 * A transition door that opens only once the player has learned at least four songs; otherwise it
 * plays a locked-door dialogue.
 */
using UnityEngine;

public class MansionDoor : Transition {

    const int songLimit = 4;

    [Header("Mansion")]
    [SerializeField] AudioClip dialogueSound;
    DialogueParser dp;

    protected override void Start()
    {
        dp = GetComponent<DialogueParser>();
        base.Start();
    }

    protected override void Activate()
    {
        if (interact)
        {
            interact.SetTrigger("Press");
            interact.SetBool("Hidden", true);
        }
        if (PlayerStats.Instance.songsLearned >= songLimit)
        {
            OpenDoor();
        }
        else
        {
            DoorLockedDialogue();
        }
    }

    void OpenDoor()
    {
        // Opening also requires the base Transition's started flag.
        if (started)
        {
            // The save point is set to the destination and saved before loading, so the game
            // resumes past this door.
            PlayerStats.Instance.prevSavePoint.Set(TransitionToScene, TransitionToCoords);
            PlayerStats.Save();
            if (transitionSound)
            {
                AudioPool.PlayOneShot(transitionSound);
            }
            FadeLoader.Load(TransitionToScene, TransitionToCoords, fadeOutDuration, fadeInDuration);
        }
    }

    void DoorLockedDialogue()
    {
        dp.EnterDialogue(dialogueSound);
    }
}
