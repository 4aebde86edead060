/*
 * Moves a thrown knife along its own facing until a short forward raycast hits the stop layers,
 * then leaves it stuck, fades it out and deactivates it. Throw sets the position and a random spin
 * and starts the flight; Reset restores alpha, flags and layer and switches the object off instead
 * of destroying it, so the same knife can be thrown again.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(SpriteRenderer))]
public class Knife : MonoBehaviour
{
    [SerializeField]
    private float throwSpeed;
    [SerializeField]
    private LayerMask stopMask;
    [SerializeField]
    private float fadeDelay = 1f;
    [SerializeField]
    private float fadeDuration = 1f;
    SpriteRenderer sr;
    [SerializeField]
    bool isThrowing;
    /// <summary>
    /// -1 marks that the stuck timer has not started yet.
    /// </summary>
    private float stuckStart = -1f;

    bool inGround;

    int defaultLayer;

    void Start()
    {
        defaultLayer = gameObject.layer;
        sr = GetComponent<SpriteRenderer>();
    }

    public void Throw(Vector3 pos)
    {
        transform.position = pos;
        // The random angle sets the flight direction, because Translate below moves along the
        // local right axis.
        transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0, 360));
        isThrowing = true;
    }

    public void Reset()
    {
        inGround = false;
        isThrowing = false;
        stuckStart = -1f;
        SetA(1f);
        gameObject.SetActive(false);
        // Undoes the layer change made when the knife sticks.
        gameObject.layer = defaultLayer;
    }

    void Update()
    {
        if(isThrowing)
        {
            transform.Translate(Vector3.right * Time.deltaTime * throwSpeed);

            if(HitGround())
            {
                inGround = true;
                isThrowing = false;
                // A stuck knife is moved to layer 0 until Reset restores its own layer.
                gameObject.layer = 0;
            }
        }
        else if(inGround)
        {
            if(stuckStart < 0f)
            {
                stuckStart = Time.time;
            }

            if(Time.time - stuckStart > fadeDelay)
            {
                // With both delays at 1 s, 1.5 s after sticking percent is 0.5 and alpha 0.5; at 2
                // s it reaches 1 and Reset runs.
                float percent = (Time.time - stuckStart - fadeDelay) / fadeDuration;
                SetA(1f - percent);

                if(percent >= 1f)
                {
                    Reset();
                }
            }
        }
    }

    bool HitGround()
    {
        // Probes only 0.25 units along the knife's facing.
        return Physics2D.Raycast(transform.position, transform.rotation * Vector2.right, 0.25f, stopMask).collider != null;
    }

    void SetA(float a)
    {
        sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, a);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        // The gizmo line is drawn longer than the 0.25 probe.
        Gizmos.DrawLine(transform.position, transform.position + (transform.rotation * Vector2.right) * 0.4f);
        Gizmos.DrawSphere(transform.position, 0.025f);
    }
}
