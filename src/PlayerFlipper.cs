/*
 * Mirrors the player vertically across this object's y (object at 10, player at 7 lands at 13),
 * stops them and recentres the camera.
 */
using UnityEngine;

public class PlayerFlipper : MonoBehaviour {
	public void FlipPlayer()
    {
        float height = transform.position.y * 2 - NewPlayer.Instance.transform.position.y;
        Vector2 newPos = new Vector2(NewPlayer.Instance.transform.position.x, height);

        NewPlayer.Instance.Teleport(newPos);
        NewPlayer.Instance.ZeroVelocity();
        CameraMovement.c.JumpToPlayer();
    }
}
