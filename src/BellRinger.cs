/*
 * Rings a bell when a hit on the attack layer collides with it, swinging it away from the player,
 * and records the bell's first ring in PlayerStats. Progress is kept in items named "bell" plus
 * the ID and in "allBellsRung". When the last of the three bells is rung, the per-bell items are
 * replaced by allBellsRung, this bell's dialogue child is destroyed, and the final dialogue plays
 * at the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BellRinger : Attackable
{
    //Put this script on the actual bell/ring part of each bell. 
    //It will add the bell to the player's inventory if they were
    //attacking it in order to ring it.

    //Set Bell ID for this bell (0,1 or 2)

    private Animator Swings;
    private GameObject Dialouge;
    public GameObject Final;

    [Header("Bell Data")]
    [SerializeField]
    private int bellID = 0;
    [SerializeField]
    private string endAnimation;
    [SerializeField]
    private JellyBoss jellyBoss;

    private bool hasBeenRung = false;
    [SerializeField]
    private AudioClip Scream;
    
    protected override void Start()
    {
        Swings = gameObject.GetComponent<Animator>();
        // The first child is used as this bell's dialogue object; AddBell moves it onto the bell
        // and may destroy it.
        Dialouge = transform.GetChild(0).gameObject;
        if (PlayerStats.Instance.GetItem("allBellsRung") || PlayerStats.Instance.GetItem("bell" + bellID)) {
            hasBeenRung = true;
            // Playing endAnimation at normalized time 1 shows its last frame, so a bell rung
            // earlier starts already in its rung pose.
            if (endAnimation != string.Empty) {
                Swings.Play(endAnimation, -1, 1);
            }
        }
        base.Start();
    }

    protected override void CollideWith(PhysicsBase pb, Collider2D hit)
    {
        if (hit.gameObject.layer == LayerMask.NameToLayer(attackLayer))
        {
            if (!hasBeenRung)
            {
                Dialouge.transform.position = transform.position;
                AddBell();
            }
            // A player to the right triggers Wack Left, otherwise Wack Right; StopAllCoroutines
            // cancels the pending reset from an earlier hit so only the latest hit's reset runs.
            if (NewPlayer.Instance.transform.position.x > transform.position.x)
            {
                StopAllCoroutines();
                StartCoroutine(Animate1());
            }

            else
            {
                StopAllCoroutines();
                StartCoroutine(Animate2());
            }
        }
    }

    /// <summary>
    /// Sets one swing trigger, clears the opposite one, and clears its own after 0.1 seconds so an
    /// unconsumed trigger can't fire a later swing.
    /// </summary>
    IEnumerator Animate1()
    {
        Swings.SetTrigger("Wack Left");
        Swings.ResetTrigger("Wack Right");
        yield return new WaitForSeconds(.1f);
        Swings.ResetTrigger("Wack Left");
    }

    IEnumerator Animate2()
    {
        Swings.SetTrigger("Wack Right");
        Swings.ResetTrigger("Wack Left");
        yield return new WaitForSeconds(.1f);
        Swings.ResetTrigger("Wack Right");
    }

    void AddBell()
    {
        hasBeenRung = true;

        if (PlayerStats.Instance.GetItem("allBellsRung"))
        {
            return;
        }

        // Only the other two IDs are checked: if either is missing, this bell's item is stored,
        // the jelly boss (if assigned) re-checks the bells, and the method returns. Example:
        // bellID 1 with bell0 held and bell2 missing stores bell1. Only when both others are
        // present does control reach the finish below.
        for (int i = 0; i < 3; i++)
        {
            if (i != bellID)
            {
                if(!PlayerStats.Instance.GetItem("bell" + i))
                {
                    PlayerStats.Instance.AddItem("bell" + bellID, false, false);
                    if (jellyBoss) {
                        jellyBoss.GetComponent<AnimatorFunctions>().moveCameraToAnimation = true;
                        jellyBoss.CheckBells();
                        Debug.Log("Bell1 rung!:  " + PlayerStats.Instance.GetItem("bell1"));
                    }
                    return;
                }
            }
        }


        // The three per-bell items are replaced by the single allBellsRung flag, which Start and
        // AddBell check first.
        for (int i = 0; i < 3; i ++)
        {
            PlayerStats.Instance.RemoveItem("bell" + i);
        }

        PlayerStats.Instance.AddItem("allBellsRung", false, false);
        Destroy(Dialouge);
        Final.GetComponent<DialogueParser>().EnterDialogue(Scream);
        Final.transform.position = NewPlayer.Instance.transform.position;

       
    }

}
