/*
 * Simulates a moving boat by scrolling scenery instead of the boat, and only in the two boat
 * scenes. Each listed object slides along x at a speed set by its z depth. Once past the right
 * bound, it either wraps back to the left bound or, if untagged as looping, is switched off. While
 * `moveSpeed.x` is positive, the shoreline is also placed between its start and a point 85 units
 * away, and the first such frame starts the engine and music loops and swaps the walls.
 */
using UnityEngine;

public class BoatController : MonoBehaviour
{
    [SerializeField] Vector2 bounds;
    [SerializeField] Transform[] parallaxObjects;
    [SerializeField] Vector3 moveSpeed;
    [SerializeField] float wheelSpeedScale;
    [SerializeField] RotateGameObject waterWheel;
    [SerializeField] AudioClip engineSound;
    [SerializeField] AudioClip boatmusic;
    [SerializeField] ParticleSystem smoke;
    [SerializeField] GameObject Shoreline;
    [SerializeField] GameObject StartShoreLine;
    [SerializeField] PolygonCollider2D FrontWall;
    [SerializeField] PolygonCollider2D Backwall;
    [SerializeField] float TravelTime;
    float StartPos;
    float EndPos;
    float Offset;
    bool doOnce=false;

    const string LEVEL = "BoatLevel", REVERSE = "BoatReverseLevel", LOOPTAG = "LoopingGraphic";
	void Start()
    {
        // The shoreline's end point is 85 units toward the origin side, based on which side of x =
        // 0 it starts on.
        if (Shoreline.transform.position.x > 0)
        {
            Offset = -85;
        }
        else
        {
            Offset = 85;
        }
        StartPos = Shoreline.transform.position.x;
        EndPos = Shoreline.transform.position.x + Offset;
    }
	void Update()
    {
        if (FadeLoader.fl.activeScene != LEVEL && FadeLoader.fl.activeScene != REVERSE)
        {
            return;
        }

        if (moveSpeed.x > 0)
        {
            moveShoreLine();
        }
        for (int i = 0; i < parallaxObjects.Length; i++)
        {
            Debug.Log(parallaxObjects[i].gameObject.name);

            // Depth sets parallax speed. With z > 0 the speed is divided by z, with z = 0 it is
            // full speed, and with z < 0 it is multiplied by −z/2. For example, at speed 4, z = 2
            // gives 2 units/s and z = −4 gives 8.
            if (parallaxObjects[i].position.z > 0)
            {
                parallaxObjects[i].Translate(moveSpeed.x / parallaxObjects[i].position.z * Time.deltaTime, 0, 0);
            }
            else if (parallaxObjects[i].position.z == 0)
            {
                parallaxObjects[i].Translate(moveSpeed.x * Time.deltaTime, 0, 0);
            }
            else
            {
                parallaxObjects[i].Translate(Time.deltaTime * moveSpeed.x * parallaxObjects[i].position.z / -2, 0, 0);
            }

            SpriteRenderer s = parallaxObjects[i].GetComponent<SpriteRenderer>();
            MeshRenderer m = parallaxObjects[i].GetComponent<MeshRenderer>();
            // Objects with neither renderer get zero-size bounds, so they wrap exactly at the
            // bound values.
            Bounds b = new Bounds();
            if (s)
            {
                b = s.bounds;
            }
            else if (m)
            {
                b = m.bounds;
            }
            LoopObj(parallaxObjects[i], b);
        }
    }

    void LoopObj(Transform obj, Bounds b)
    {
        // The object must be more than about half its width (width/1.8) past `bounds.y` before it
        // wraps.
        if (obj.localPosition.x <= bounds.y + (b.size.x / 1.8f))
        {
            return;
        }

        if (obj.tag == LOOPTAG)
        {
            // Re-enters the same margin past `bounds.x`, so a looping graphic reappears off the
            // opposite side.
            obj.localPosition = new Vector3(bounds.x - (b.size.x / 1.8f), obj.localPosition.y, obj.localPosition.z);
        }
        else
        {
            obj.gameObject.SetActive(false);
        }
    }
    void moveShoreLine()
    {
        smoke.Emit(1);
        // The first moving frame enables the back wall, hides the start shoreline and starts the
        // engine and music loops once.
        if (!doOnce)
        {
            doOnce = true;
            Backwall.enabled = true;
            StartShoreLine.SetActive(false);
            AudioPool.PlayLoop(engineSound, "boatEngineSound", 1, 1, 0, true, 1, true);
            AudioPool.PlayLoop(boatmusic, "theme_enemy");
        }
        Shoreline.transform.position = new Vector3(Mathf.Lerp(StartPos, EndPos, TravelTime), Shoreline.transform.position.y, Shoreline.transform.position.z);
        waterWheel.speed = moveSpeed.x * wheelSpeedScale;
        // Near the end of travel, the front wall opens and both loops stop.
        if (TravelTime >= .95f)
        {
            FrontWall.enabled = false;
            AudioPool.StopLoop("boatEngineSound");
            AudioPool.StopLoop("theme_enemy");
        }
    }
}
