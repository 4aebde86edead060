/*
 * A screen-change door that transitions only when the player holds the gem key item; without it,
 * the door enters a locked-door dialogue.
 */
using UnityEngine;

[RequireComponent (typeof(DialogueParser))]
public class GemLockScreenChange : ScreenChangeAction {
    const string key = "gemKey";
    DialogueParser dp;

    [SerializeField] AudioClip doorLockedSound;

    public override void Start()
    {
        isVisual = true;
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
        // With the key, the screen fades to the new position and this lock is recorded in the
        // player's list. Once two locks are recorded, the achievement unlocks.
        if (PlayerStats.Instance.GetItem(key)){
            if (transitionSound)
            {
                AudioPool.PlayOneShot(transitionSound);
            }
            FadeLoader.fl.StartCoroutine(FadeLoader.FadeScreens(newPosition, Color.black, fadeDuration, blackDuration));
            // The Contains check stops repeat visits to the same lock from counting twice toward
            // the achievement.
            if (!NewPlayer.Instance.gemLocks.Contains(this))
            {
                NewPlayer.Instance.gemLocks.Add(this);
            }
            if(NewPlayer.Instance.gemLocks.Count >= 2)
            {
                Achievements.Unlock(Achievements.ID.DetectivePete);
            }
        }
        else
        {
            dp.EnterDialogue(doorLockedSound);
        }
    }
}
