/*
 * Implements the letter-door puzzle. Each MindDoor button holds one letter. A press appends it to
 * the static openedDoors if the result is still a prefix of the static sequence, and clears the
 * record otherwise. It then plays the matching AnimValue, a serialized Animator parameter write.
 * Because both strings are static, every button shares the same progress. A button whose letter
 * was accepted resets itself in Update or OnEnable once the record no longer ends with its letter.
 */
using UnityEngine;
[System.Serializable]
public class AnimValue
{
    public string valueName;
    public valueType type;
    public enum valueType { Float, Int, Bool, Trigger }
    public float fValue;
    public int iValue;
    public bool bValue;

    /// <summary>
    /// Writes only the parameter selected by type, so only the value field that matches type is
    /// used.
    /// </summary>
    public void SetValue(Animator target)
    {
        switch(type)
        {
            case valueType.Bool:
                target.SetBool(valueName, bValue);
                break;
            case valueType.Float:
                target.SetFloat(valueName, fValue);
                break;
            case valueType.Int:
                target.SetInteger(valueName, iValue);
                break;
            case valueType.Trigger:
                target.SetTrigger(valueName);
                break;
        }
    }
}
public class MindDoor : Trigger
{
    [SerializeField]
    string letter;
    [SerializeField]
    Animator parentDoor;
    [SerializeField]
    AnimValue triggerAnim, resetAnim, wrongAnim;
    [SerializeField]
    AudioClip doorbellSound, finalDoorbell;

    /// <summary>
    /// lastCorrect means this button's letter was accepted and has not yet been undone. final makes
    /// the last chime play once.
    /// </summary>
    bool lastCorrect, final;

    public static string openedDoors = "";
    public static string sequence = "debab";

    Animator anim;

    float activeTime = 1.5f, activeStart = -1;

	public override void Awake () {
        anim = GetComponent<Animator>();
        refresh = TriggerRefresh.Persistent;
        isVisual = true;
        base.Awake();
	}

    public override void OnEnable()
    {
        if (lastCorrect)
        {
            // An empty record or a different last letter means this button's press was undone
            // while it was disabled. Playing at normalized time 1 jumps straight to the end pose
            // of the state. This requires a non-empty letter.
            if (openedDoors.Length < 1 || openedDoors[openedDoors.Length - 1] != letter[0])
            {
                anim.Play("buttonReset", -1, 1);
                GetComponent<SpriteRenderer>().color = Color.white;
                lastCorrect = false;
            }
            else
            {
                anim.Play("buttonRight", -1, 1);
            }
        }
        base.OnEnable();
    }

    public void Start()
    {
        SetInteract();
    }

    protected override bool CheckForActivate()
    {
        // activeStart below zero blocks any new press until 1.5 s after the last activation.
        bool check = !lastCorrect && base.CheckForActivate() && activeStart < 0 && !GameMaster.Instance.isPaused;
        interact.SetBool("Hidden", !check);
        if (!InputHandler.GetButton(Button.Action, ButtonState.Down))
            return false;
        return check;
    }

    public override void Update()
    {
        if (lastCorrect)
        {
            if (openedDoors.Length < 1 || openedDoors[openedDoors.Length - 1] != letter[0])
            {
                resetAnim.SetValue(anim);
                lastCorrect = false;
            }
        }

        if (activeStart > 0 && Time.time - activeStart > activeTime)
        {
            activeStart = -1;
        }

        base.Update();
    }

    protected override void Activate()
    {
        activeStart = Time.time;

        // Once the whole sequence is entered, a press changes nothing but the Press prompt.
        if (openedDoors != sequence)
        {
            // With "debab" and record "de", letter "b" gives "deb", which is found at index 0 and
            // accepted. Letter "a" gives "dea", so the record is cleared to "" rather than
            // restarted at "a".
            if (sequence.IndexOf(openedDoors + letter) == 0)
            {
                openedDoors += letter;
                lastCorrect = true;
                triggerAnim.SetValue(anim);
            }
            else
            {
                openedDoors = "";
                wrongAnim.SetValue(anim);
            }
        }
        interact.SetTrigger("Press");
    }

    public void PlayDoorbell()
    {
        // The final chime needs the full record, a finalDoorbell clip, and this button holding the
        // sequence's last letter. Otherwise the normal bell plays only if the player is within 2
        // units, since the squared distance must be below 4.
        if (finalDoorbell && openedDoors == sequence && !final && sequence[sequence.Length - 1] == letter[0])
        {
            parentDoor.SetTrigger("Peak");
            AudioPool.PlayOneShot(finalDoorbell);
            final = true;
        }
        else if (((Vector2)(NewPlayer.Instance.transform.position - transform.position)).sqrMagnitude < 4)
            AudioPool.PlayOneShot(doorbellSound);
    }
}
