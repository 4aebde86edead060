using UnityEngine;
using Spine.Unity;

public class GrindStoneActivator : MonoBehaviour
{
    public Transform grindstone;                                // The grindstone to drop from the boss' back


    private bool active = true;                                 // Track if the boss is active yet

    private JellyBee JellyScript;                               // Reference the boss
    private GrindStoneActivator self;                           // Reference the self

    private DialogueTrigger Trigger;                            // Reference the grindstone's dialogue trigger
    private PhysicsBase grindStonePhysics;                      // Reference the grindstone's physics base
    private BoneFollower Bone;                                  // Reference the drop's bone follower

    [SerializeField]
    private BeeHive[] hives;                                    // The hives that spawn bees during the fight

    private void Start()
    {
        JellyScript = GetComponent<JellyBee>();
        self = GetComponent<GrindStoneActivator>();

        Trigger = grindstone.GetComponent<DialogueTrigger>();
        grindStonePhysics = grindstone.GetComponent<PhysicsBase>();
        Bone = grindstone.GetComponent<BoneFollower>();

        // The stone's dialogue stays off until the boss dies.
        Trigger.enabled = false;
    }

    /// <summary>
    /// Health is polled every frame. Zero or less counts as dead, and active keeps Drop to a single
    /// run.
    /// </summary>
    void Update()
    {
        // If the boss is dead
        if (JellyScript.health <= 0 && active)
        {
            // Drop the grindstone off the boss
            Drop();
        }
    }

    /// <summary>
    /// Drop the grindstone off the boss
    /// </summary>
    private void Drop()
    {
        active = false;                                         // This will (probably) not be used again

        // The follower would keep pinning the stone to the bone, so it is released before the
        // teleport.
        Bone.enabled = false;                                   // Turn off the boness follower
        grindstone.rotation = Quaternion.identity;              // Fix the rotation

        grindStonePhysics.enabled = true;                       // Put the stone in the air
        // Teleports the stone to the boss's position so physics takes over from there.
        grindStonePhysics.Teleport(transform.position);         // Put the stone in the air

        Trigger.enabled = true;                                 // Turn on the dialogue trigger

        // Disabling this component stops Update. The hive and music shutdown below still runs this
        // frame.
        self.enabled = false;                                   // This will not be used again

        // Stop the boss activators
        for (int a = 0; a < hives.Length; a++)
            hives[a].maxBees = 0;

        // Stop the boss music
        AudioPool.StopLoop("music", 0f);
    }
}
