/*
 * Left click stores the clicked world point and calls pb.AddTether with it and 5, the same radius
 * the gizmo circle draws. Right click calls RemoveAllTethers and hides the gizmo.
 */
using UnityEngine;

public class CreateTether : MonoBehaviour {

    public PhysicsBase pb;
    Vector2 point;
    bool tether = false;

	// Update is called once per frame
	void Update ()
    {
	    if(Input.GetMouseButtonDown(0))
        {
            // ScreenToWorldPoint returns a Vector3, and assigning it to the Vector2 drops z.
            point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pb.AddTether(point, 5);
            tether = true;
        }

        if(Input.GetMouseButtonDown(1))
        {
            pb.RemoveAllTethers();
            tether = false;
        }
	}

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        // Only the latest click is kept, so after several left clicks the gizmo shows just the
        // last point.
        if (tether)
            Gizmos.DrawWireSphere(point, 5);
    }
}
