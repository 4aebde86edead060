/*
 * Steps through phases, one per activation, starting with one activation in Start. On each step,
 * every phase's listed objects are switched on. Their direct children are then shown only for the
 * current phase, and each RandomAnim door's chance is set to a quarter per phase reached. Once the
 * last phase is active, further activations return at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhaseChanger : Trigger
{

    [System.Serializable]
    public class PhaseList
    {
        public List<GameObject> objects = new List<GameObject>();
    }

	public int phase = -1;

    public List<PhaseList> phases = new List<PhaseList>();

    public List<RandomAnim> doors = new List<RandomAnim>();


    public void Start()
    {
 
            Activate();
        
    }
    protected override void Activate()
    {

        // With an empty list, Count - 1 is -1, which equals the starting phase, so nothing
        // happens.
        if (phase == phases.Count - 1)
        {
            return;
        }
        // Phase starts at -1, so Start selects phase 0 and the doors get (0 + 1) * 0.25 = 0.25.
        // Phase 3 gives 1.0.
        phase = Mathf.Min(phase + 1, phases.Count - 1);

        for (int i = 0; i < phases.Count; i++)
        {
            for (int j = 0; j < phases[i].objects.Count; j++)
            {
                phases[i].objects[j].SetActive(true);
                // Only direct children are toggled, so every listed parent stays active whatever
                // the phase.
                foreach (Transform t in phases[i].objects[j].transform)
                {
                    t.gameObject.SetActive(i == phase);
                }
            }
        }

        for (int i = 0; i < doors.Count; i++)
        {
            doors[i].chanceForAnimation = (phase + 1) * 0.25f;
        }
    }
}
