/*
 * A sentry that fires a beam along its local down axis. While its timer is above 2 seconds, it
 * raycasts against collisionMask and draws the line and flare to the hit point. If the ray's
 * collider is the player's BoxCollider2D, it hurts the player by 1 and resets the timer. For the
 * next 2 seconds the line and flare are hidden, with a sound at each switch.
 */
using UnityEngine;

public class Sentry : MonoBehaviour {

    float maxDistance = 1000;
    
    [SerializeField]
    float turnOffTime = 2;

    BoxCollider2D peteCollider;
    LineRenderer sightLine;

    [SerializeField]
    GameObject flareHit;

    [SerializeField]
    LayerMask collisionMask;

    [SerializeField]
    AudioClip turnOffSound, turnOnSound;
    // Use this for initialization
    void Start ()
    {
        sightLine = GetComponent<LineRenderer>();
        peteCollider = NewPlayer.Instance.GetComponent<BoxCollider2D>();

    }
	
	// Update is called once per frame
	void Update ()
    {
        // The timer counts seconds since the last hit. Its default of 2 means the beam is on from
        // the first frame.
        turnOffTime += Time.deltaTime;

        // The threshold is fixed at 2, so the serialized turnOffTime only sets the first delay. A
        // value of 0 keeps the beam off for the first 2 seconds.
        if (turnOffTime > 2)
        {
            if (!sightLine.enabled)
            {
                sightLine.enabled = true;
                flareHit.SetActive(true);
                AudioPool.PlayOneShot(turnOnSound);
            }

            // If the ray hits nothing, hit.point is the default zero vector, so the flare and the
            // line end go to the world origin.
            RaycastHit2D hit = Physics2D.Raycast(transform.position, transform.TransformDirection(Vector2.down), maxDistance, collisionMask);

            flareHit.transform.position = hit.point;

            sightLine.SetPosition(0, transform.position);
            sightLine.SetPosition(1, hit.point);

            // A disabled player is not hurt, and the beam stays on.
            if (hit.collider == peteCollider && !NewPlayer.Instance.disabled)
            {
                NewPlayer.Instance.Hurt(1);
                turnOffTime = 0;
            }
        }
        else if (sightLine.enabled)
        {
            AudioPool.PlayOneShot(turnOffSound);
            sightLine.enabled = false;
            flareHit.SetActive(false);
        }
        

    }

}
