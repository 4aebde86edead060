/*
 * Sets the player's disabled flag back to false, then moves each target transform to the player's
 * current position. The targets move, not the player.
 */
using UnityEngine;

public class MegaDoorTeleporter : MonoBehaviour
{
    [SerializeField]
    Transform[] targets;

    public void TeleportPlayer()
    {
        NewPlayer.Instance.disabled = false;
        for (int i = 0; i < targets.Length; i++)
        {
            targets[i].transform.position = NewPlayer.Instance.transform.position;
        }
    }
}
