/*
 * Shows the mesh once the player has the "powerPlant" item. Start sets both the on flag and the
 * mesh visibility from the item. Update then polls every frame until the item appears, switches
 * the mesh on and stops checking.
 */
using UnityEngine;

public class SmogActivator : MonoBehaviour {

    MeshRenderer mr;

    bool on = false;

    const string POWERPLANT = "powerPlant";

    [SerializeField]
    ParticleSystem particles;

    // Use this for initialization
    void Start ()
    {
        mr = GetComponent<MeshRenderer>();

        // The chained assignment gives on and mr.enabled the same value, so a player who already
        // has the item sees the mesh at once.
        on = mr.enabled = PlayerStats.Instance.GetItem(POWERPLANT);

    }
	
	// Update is called once per frame
	void Update ()
    {
        if (on)
            return;

        if (PlayerStats.Instance.GetItem(POWERPLANT))
        {
            on = true;
            mr.enabled = true;
        }
    }
}
