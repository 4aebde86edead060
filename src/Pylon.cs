/*
 * Makes an object a hit switch. Each physics step it checks whether the player is attacking with
 * the swing box close enough, then plays a hit animation, turns on and plays a sound picked by the
 * shared PylonHandler's soundIndex. It turns off once timer seconds pass with no new hit, and
 * PylonDoor reads its on flag.
 */
using UnityEngine;
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimatorFunctions))]
public class Pylon : MonoBehaviour
{
    public bool on = false;
    private Animator anim;
    private AnimatorFunctions soundPlayer;
    [SerializeField]
    private PylonHandler controller;
    private float lastHit;

    // Anims
    private const string ACTIVE = "active";
    private const string HIT = "hit";

    // pylon stuff
    public float timer = 5f;
    /// <summary>
    /// Minimum seconds between hits; hits closer together than this are ignored.
    /// </summary>
    private float delay = .3f;
    /// <summary>
    /// Compared with squared distance, so a value of 4 means a reach of 2 units.
    /// </summary>
    [SerializeField]
    private float range = 1f;

    void Start()
    {
        anim = GetComponent<Animator>();
        soundPlayer = GetComponent<AnimatorFunctions>();
        if (controller == null) {
            controller = GetComponentInParent<PylonHandler>();
        }
    }

    private void PlaySound()
    {
        // soundIndex 0, 1 and 2 pick the first three sounds; any other value plays the fourth.
        switch (controller.soundIndex) {
        case 0:
            soundPlayer.PlaySound1();
            break;
        case 1:
            soundPlayer.PlaySound2();
            break;
        case 2:
            soundPlayer.PlaySound3();
            break;
        default:
            soundPlayer.PlaySound4();
            break;
        }
    }

    void FixedUpdate()
    {
        if (CheckActivate()) {
            TriggerPylon();
        }
        // Times out timer seconds after the last hit unless a new hit renews lastHit.
        if ((Time.time - lastHit) > timer) {
            anim.SetBool(ACTIVE, false);
            on = false;
        }
    }

    private bool CheckActivate()
    {
        if ((Time.time - lastHit) < delay) {
            return false;
        }
        if (NewPlayer.Instance.isAttacking) {
            return ((Vector2)NewPlayer.Instance.swingBox.position - (Vector2)transform.position).sqrMagnitude < range;
        }
        return false;
    }

    private void TriggerPylon()
    {
        lastHit = Time.time;
        anim.SetTrigger(HIT);
        anim.SetBool(ACTIVE, true);
        on = true;
        if (controller) {
            PlaySound();
        }
    }

    void OnDisable()
    {
        // With lastHit at 0, the pylon accepts a hit at once on re-enable and turns off once
        // Time.time exceeds timer.
        lastHit = 0f;
    }
}
