/*
 * Each frame shows the object's children while the Player object is strictly inside requiredBounds
 * and hides them otherwise.
 */
using UnityEngine;
public class RectActivator : MonoBehaviour
{
    public GameObject pete;
    public Rect requiredBounds;
	// Use this for initialization
	void Start()
    {
        pete = GameObject.Find("Player");
    }
	
	// Update is called once per frame
	void Update()
    {
        // The bounds treat y as the top edge, with height reaching down: for x 0, y 10, width 5
        // and height 4, the player must be within x 0 to 5 and y 6 to 10, edges excluded.
        if (pete.transform.position.x > requiredBounds.x) {
            if (pete.transform.position.x < (requiredBounds.x + requiredBounds.width)) {
                if (pete.transform.position.y < requiredBounds.y) {
                    if (pete.transform.position.y > (requiredBounds.y - requiredBounds.height)) {
                        ActivateChildren(true);
                        return;
                    }
                }
            }
        }
        ActivateChildren(false);
    }

    private void ActivateChildren(bool setActive)
    {
        for (int i = 0; i < transform.childCount; ++i) {
            GameObject child = transform.GetChild(i).gameObject;
            if (child != null) {
                child.SetActive(setActive);
            }
        }
    }
}
