/*
 * Hides itself at start, then after Activate drops straight down until a short downward raycast
 * finds ground. On impact it hides the main sprite and collider and switches on the sub-lightning
 * pieces at that spot, pushing the first two apart horizontally. Once splitDistance / splitSpeed
 * seconds have passed each piece is reset to unit scale and switched off; Activate is the only way
 * back to falling.
 */
using UnityEngine;

public class LightningBall : MonoBehaviour
{
    [SerializeField]
    private float fallSpeed = 3f;
    [SerializeField]
    private float splitSpeed = 4f;
    [SerializeField]
    private float splitDistance = 3f;

    [Header("Static References")]
    [SerializeField]
    private GameObject[] subLightning;
    [SerializeField]
    private LayerMask groundCast;
    [SerializeField]
    private BoxCollider2D mainCollider;
    [SerializeField]
    private SpriteRenderer mainGraphic;

    bool activated;
    /// <summary>
    /// `split` takes priority over `activated` in Update.
    /// </summary>
    bool split;
    float splitStartTime;
    
    void Start()
    {
        for(int i = 0; i < subLightning.Length; i++)
        {
            subLightning[i].SetActive(false);
        }

        // Starts inactive; Activate switches it back on.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if(split)
        {
            Split();
        }
        else if(activated)
        {
            Fall();
        }

        
    }

    void Fall()
    {
        transform.position -= new Vector3(0f, fallSpeed * Time.deltaTime, 0f);

        // Lands when ground is within 0.5 units below.
        if(Physics2D.Raycast(transform.position, Vector2.down, 0.5f, groundCast))
        {
            mainCollider.enabled = false;
            mainGraphic.enabled = false;
            split = true;
            splitStartTime = Time.time;
            
            for(int i = 0; i < subLightning.Length; i++)
            {
                subLightning[i].SetActive(true);
                subLightning[i].transform.position = transform.position;
            }
        }
    }

    void Split()
    {
        // Time needed to travel splitDistance, e.g. 3 / 4 = 0.75 s, so at 0.375 s the percent is
        // 0.5.
        float splitPercent = (Time.time - splitStartTime) / (splitDistance / splitSpeed);

        // Only the first two pieces move, in opposite directions, so at least two pieces must be
        // assigned.
        subLightning[0].transform.position += new Vector3(splitSpeed * Time.deltaTime, 0f, 0f);
        subLightning[1].transform.position -= new Vector3(splitSpeed * Time.deltaTime, 0f, 0f);

        if(splitPercent > 1)
        {
            for(int i = 0; i < subLightning.Length; i++)
            {
                // Scale is reset so a piece shows at normal size when reused.
                subLightning[i].transform.localScale = Vector3.one;
                subLightning[i].SetActive(false);
            }
        }
    }

    public void Activate(Vector2 pos)
    {
        gameObject.SetActive(true);
        transform.position = pos;
        mainCollider.enabled = true;
        mainGraphic.enabled = true;
        activated = true;
        // Clearing split lets Update fall again on a repeat use.
        split = false;
    }
}
