/*
 * Each frame a small box probe beside the cannon looks for any of three egg colliders. A matching
 * egg loses its RollableFatty component and is moved to the egg spot with the same index.
 */
using UnityEngine;
public class Cannon : MonoBehaviour
{
    private RaycastHit2D eggCheck;

    public Vector2[] eggSpots;
    public BoxCollider2D[] eggs;
    private int index;
    private Vector2 boxOrigin;

    // Use this for initialization
    private void Start()
    {
        // The probe point is fixed at start, 0.75 units right of the cannon.
        boxOrigin = new Vector2(transform.position.x + .75f, transform.position.y);
    }

    // Update is called once per frame
    private void Update()
    {
        // A zero-distance cast reports only colliders already overlapping the 0.25-unit box.
        eggCheck = Physics2D.BoxCast(boxOrigin, Vector2.one * .25f, 0, Vector2.down, 0);
        if (eggCheck.collider == eggs[0])
        {
            index = 0;
            SetEgg();
        }
        if (eggCheck.collider == eggs[1])
        {
            index = 1;
            SetEgg();
        }
        if (eggCheck.collider == eggs[2])
        {
            index = 2;
            SetEgg();
        }
    }

    private void SetEgg()
    {
        Destroy(eggs[index].gameObject.GetComponent<RollableFatty>());
        eggs[index].gameObject.transform.position = eggSpots[index];
    }
}
