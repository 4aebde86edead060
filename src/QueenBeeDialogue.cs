/*
 * When the dialogue ends, the fight begins. The queen bee's bounds keep their x minimum and
 * maximum but take minY as the lower y limit, and each hive's maxBees is set to totalBees.
 */
using UnityEngine;

public class QueenBeeDialogue : DialogueParser
{
    [Header("Fight Start")]
    [SerializeField]
    JellyBee queenBee;
    [SerializeField]
    float minY;
    [SerializeField]
    BeeHive[] hives;
    [SerializeField]
    int totalBees;

    protected override void EndDialogue()
    {
        base.EndDialogue();
        queenBee.SetBounds(new Vector2(queenBee.boundsMin.x, minY), queenBee.boundsMax);
        for (int i = 0; i < hives.Length; i++)
        {
            // Each hive gets the full totalBees, not a share of it.
            hives[i].maxBees = totalBees;
        }

    }
}
