/*
 * Drives the on-screen dialogue panel as a single static instance that a DialogueParser fills
 * through static fields and calls. The parser sets the name, the line to say, the choice texts and
 * totalChoices, then calls StartChoice, which types the line out one character per tick. When
 * typing ends, the choice boxes appear, and Update lets the player move the highlight or confirm.
 * Confirming hands the selected index back to currentDialogue.SelectChoice. selected, totalChoices
 * and typing are static, so only one conversation can be shown at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class DialogueHandler : MonoBehaviour
{
    [SerializeField]
    AudioClip talkIteration, switchSelection, confirmSelection;
    public Text nameBox, sayBox;
    public Transform gradient;

    public Animator anim;
    public List<Animator> choiceBoxAnims { get; private set; }
    public List<Animator> selectBoxAnims { get; private set; }
    /// <summary>
    /// Animator parameter names shared by the panel, choice and selection-box animators.
    /// </summary>
    const string VISIBLE = "visible", SELECTED = "selected", PRESS = "press";

    public static DialogueHandler dh;

    public List<Text> choiceBox = new List<Text>();
    public List<Image> selectBox = new List<Image>();

    public static DialogueParser currentDialogue;

    /// <summary>
    /// Index of the highlighted choice, kept between 0 and totalChoices - 1 by Select.
    /// </summary>
    public static int selected;
    public static int totalChoices;

    [SerializeField]
    public Sprite defaultAvatar;

    [SerializeField]
    public Image avatar;

    public List<string> choices = new List<string>();

    /// <summary>
    /// The first instance becomes dh; a later one destroys its parent object.
    /// </summary>
    void Start()
    {
        if (dh == null)
            dh = this;
        else
            Destroy(transform.parent.gameObject);

        nameBox = transform.Find("Name").GetComponent<Text>();
        sayBox = transform.Find("DialogueBox").GetComponent<Text>();
        gradient = transform.Find("Gradient");

        anim = GetComponent<Animator>();

        // Looks for up to three children named TextOption0..2 and TextSprite0..2; missing ones are
        // skipped, so the lists can be shorter than three.
        for (int i = 0; i < 3; i++)
        {
            Transform tempChoice = transform.Find("TextOption" + i);
            if (tempChoice)
                choiceBox.Add(tempChoice.GetComponent<Text>());
            Transform tempSprite = transform.Find("TextSprite" + i);
            if (tempSprite)
                selectBox.Add(tempSprite.GetComponent<Image>());
        }
        // The animator lists stay index-aligned with choiceBox and selectBox, which Disable,
        // Select and EndTyping rely on.
        choiceBoxAnims = new List<Animator>();
        for (int i = 0; i < choiceBox.Count; i++)
            choiceBoxAnims.Add(choiceBox[i].GetComponent<Animator>());

        selectBoxAnims = new List<Animator>();
        for (int i = 0; i < selectBox.Count; i++)
            selectBoxAnims.Add(selectBox[i].GetComponent<Animator>());
    }

    public static void Enable()
    {
        dh.anim.SetBool(VISIBLE, true);

        dh.gradient.gameObject.SetActive(true);
        dh.nameBox.gameObject.SetActive(true);
        dh.sayBox.gameObject.SetActive(true);
    }
    static float typeSpeed = 0.025f;
    public static void StartChoice()
    {
        dh.sayBox.text = string.Empty;
        // Static typing blocks up/down navigation and makes the select button finish the line
        // early.
        typing = true;
        // Type runs at once and then every 0.025 seconds until EndTyping cancels it.
        dh.GetComponent<DialogueHandler>().InvokeRepeating("Type", 0, typeSpeed);
    }
    public static void Disable()
    {
        // Hides only the first totalChoices boxes, which are the ones EndTyping showed.
        for (int i = 0; i < totalChoices; i++)
        {
            dh.choiceBoxAnims[i].SetBool(VISIBLE, false);
            dh.selectBoxAnims[i].SetBool(VISIBLE, false);
        }
        dh.anim.SetBool(VISIBLE, false);
        PlayerStats.inDialogue = false;
    }

    public void HideAllChildren()
    {
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(false);
        // Turns the name, text and gradient back on if the panel animator is still visible.
        SetSayBox(anim.GetBool(VISIBLE));
    }
    
    void SetSayBox(bool on)
    {
        gradient.gameObject.SetActive(on);
        nameBox.gameObject.SetActive(on);
        sayBox.gameObject.SetActive(on);
    }

    void Update()
    {
        if (!PlayerStats.inDialogue || PianoHandler.pianoActive || GameMaster.Instance.isPaused) return;
        // While typing, up and down are ignored, and select only skips to the full line.
        if ((InputHandler.GetAxis(Axis.Vertical, AxisState.Positive) == 1 || InputHandler.GetAxis(Axis.MenuVertical, AxisState.Positive) == 1 || InputHandler.GetButton(Button.MenuUp, ButtonState.Down)) && !typing)
        {
            Select(-1);
        }
        else if ((InputHandler.GetAxis(Axis.Vertical, AxisState.Negative) == 1 || InputHandler.GetAxis(Axis.MenuVertical, AxisState.Negative) == 1 || InputHandler.GetButton(Button.MenuDown, ButtonState.Down)) && !typing)
        {
            Select(1);
        }
        else if (InputHandler.GetButton(Button.MenuSelect, ButtonState.Down))
        {
            if (typing)
                EndTyping();
            else
            {
                AudioPool.PlayOneShot(confirmSelection);
                anim.SetTrigger(PRESS);
                currentDialogue.SelectChoice(selected);
            }
        }
    }

    void Select(int dir)
    {
        AudioPool.PlayOneShot(switchSelection);

        // Example with three choices: selected 2 plus 1 clamps to 2, and 0 minus 1 clamps to 0.
        selected = Mathf.Clamp(selected + dir, 0, totalChoices - 1);
        for (int i = 0; i < choiceBox.Count; i++)
        {
            if (i >= totalChoices) continue;
            if (i == selected)
            {
                choiceBoxAnims[i].SetBool(SELECTED, true);
                selectBoxAnims[i].SetBool(SELECTED, true);
            }
            else
            {
                choiceBoxAnims[i].SetBool(SELECTED, false);
                selectBoxAnims[i].SetBool(SELECTED, false);
            }
        }
    }
    void SetSprite(Image i, Text t, Sprite s)
    {
        i.sprite = s;
    }

    int typePointer;

    /// <summary>
    /// Example with say "Hi": the first tick shows "", the second shows "H" and moves the pointer
    /// to 2, which reaches Length and calls EndTyping to show "Hi".
    /// </summary>
    void Type()
    {
        dh.sayBox.text = currentDialogue.say.Substring(0, typePointer);
        AudioPool.PlayOneShot(talkIteration, 1, UnityEngine.Random.Range(0.7f, 1.1f));
        typePointer++;
        if (typePointer >= currentDialogue.say.Length)
            EndTyping();
    }

    static bool typing = false;
    void EndTyping()
    {
        // Stops the repeating Type call before the state is reset.
        CancelInvoke();
        typing = false;
        typePointer = 0;
        dh.sayBox.text = currentDialogue.say;
        for (int i = 0; i < totalChoices; i++)
        {
            dh.choiceBox[i].gameObject.SetActive(true);
            dh.selectBox[i].gameObject.SetActive(true);
            // A box past choices.Count is still shown but keeps its old text.
            if (i < choices.Count)
            {
                dh.choiceBox[i].text = choices[i];
                SetSelectBoxSize(i, dh.choiceBox[i].preferredWidth);
            }
            dh.choiceBoxAnims[i].SetBool(VISIBLE, true);
            dh.selectBoxAnims[i].SetBool(VISIBLE, true);
        }
        // Select(-1) refreshes the highlight, clamping selected to 0 after SelectChoice or
        // EnterDialogue reset it.
        dh.GetComponent<DialogueHandler>().Select(-1);
    }

    void SetSelectBoxSize(int index, float w)
    {
        RectTransform rt = dh.selectBox[index].GetComponent<RectTransform>();
        // Widths above 850 get 200 added, so 900 becomes 1100; anything narrower uses a fixed
        // 1000.
        rt.sizeDelta = new Vector2((w > 850) ? w + 200 : 1000, rt.sizeDelta.y);
    }

    public void SetAvatar(Sprite spriteAvatar)
    {
        if (spriteAvatar)
            avatar.sprite = spriteAvatar;
        else
            avatar.sprite = defaultAvatar;
    }

    [SerializeField]
    private Sprite selectedSprite, defaultSprite;

    private Transform sselect, lselect, sel;
    private bool small;
}
