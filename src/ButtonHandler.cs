/*
 * Drives one menu button through its Animator's "selected", "visible" and "press" parameters.
 * OnEnable finds the parent MenuHandler, fills the localized label with spaced-out letters, widens
 * the selection graphics once to fit the text, and pushes the selected and visible flags into the
 * animator. A positive delayTime freezes the animator at speed 0. CompareTo orders buttons from
 * top to bottom by world y. If useOptionalButton is set, Update also invokes onClick on a hardware
 * button press while the menu is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ButtonHandler : MonoBehaviour, System.IComparable<ButtonHandler>
{
    public const string LOCALSTRING = "buttonNames";

    public const string SELECTED = "selected";
    public const string VISIBLE = "visible";
    public const string PRESS = "press";

    MenuHandler menuHandler;
    Animator p_animator;
    [SerializeField]
    protected Text buttonText;

    [Header("")]
    [SerializeField]
    public Raw buttonInput;
    [SerializeField]
    public float delayTime;

    [Header("Text Label")]
    [SerializeField]
    int localizationID = -1;
    [SerializeField]
    protected float textPadding = 175;

    [SerializeField]
    public bool selected;
    [SerializeField]
    public bool visible = true;

    [SerializeField]
    bool useOptionalButton;
    [SerializeField]
    public Button inputButton;
    public UnityEvent onClick;

    protected bool resized;

    public Animator animator
    {
        get
        {
            if (null == p_animator) p_animator = GetComponent<Animator>();
            return p_animator;
        }
    }

    /// <summary>
    /// The higher button sorts first, so y = 2 comes before y = -1. Equal heights compare as 0.
    /// </summary>
    public int CompareTo(ButtonHandler other)
    {
        if (transform.position.y > other.transform.position.y)
        {
            return -1;
        }
        if (transform.position.y < other.transform.position.y)
        {
            return 1;
        }

        return 0;
    }

    void OnEnable()
    {
        menuHandler = GetComponentInParent<MenuHandler>();
        // The default of -1 means the button has no localized label.
        if (localizationID > -1 && null != buttonText)
        {
            buttonText.text = SpaceOut(Localization.loadedMenus[LOCALSTRING][localizationID]);
        }

        // The resize runs only once per instance, however many times the button is re-enabled.
        if (!resized)
        {
            Resize();
        }

        animator.SetBool(SELECTED, selected);
        animator.SetBool(VISIBLE, visible);

        if (delayTime > 0)
        {
            // Speed 0 holds the animator on its current frame.
            animator.speed = 0;
        }
    }

    protected virtual void Resize()
    {
        // Left-aligned labels are not resized. Other labels need children named "SelectionBox" and
        // "SelectionPixels".
        if (null != buttonText && buttonText.alignment != TextAnchor.MiddleLeft)
        {
            RectTransform selectionBox = transform.Find("SelectionBox").GetComponent<RectTransform>();
            RectTransform selectionPixels = transform.Find("SelectionPixels").GetComponent<RectTransform>();

            Vector2 boxSize = selectionBox.sizeDelta;
            Vector2 pixSize = selectionPixels.sizeDelta;

            // Example: a preferred width of 300 plus padding 175 gives 475. If the box was 400
            // wide, the offset is 75, and the pixel strip widens by the same 75.
            float newWidth = buttonText.preferredWidth + textPadding;
            float offset = newWidth - boxSize.x;

            selectionBox.sizeDelta = new Vector2(newWidth, boxSize.y);
            selectionPixels.sizeDelta = new Vector2(pixSize.x + offset, pixSize.y);
        }

        resized = true;
    }

    void Update()
    {
        // menuHandler comes from OnEnable, so this must not run before the first enable.
        if (!useOptionalButton || !menuHandler.menuEnabled)
        {
            return;
        }

        if (InputHandler.GetButton(inputButton, ButtonState.Down))
        {
            if (onClick != null)
            {
                onClick.Invoke();
            }
        }
    }

    public virtual void TriggerButton()
    {
        GetComponent<Animator>().SetTrigger(PRESS);
        if (onClick != null)
        {
            onClick.Invoke();
        }
    }

    public void Select()
    {
        animator.SetBool(SELECTED, true);
    }

    public void Deselect()
    {
        animator.SetBool(SELECTED, false);
    }

    public void SetVisible(bool on)
    {
        animator.SetBool(VISIBLE, on);

        // A button missing from the handler's list makes the handler rebuild its button set.
        if (menuHandler && !menuHandler.buttons.Contains(this))
        {
            menuHandler.UpdateNewButtons(true);
        }
    }

    public bool IsVisible()
    {
        return animator.GetBool(VISIBLE);
    }

    /// <summary>
    /// Inserts a space after every non-space character except the last. "PLAY" becomes "P L A Y",
    /// and "NEW GAME" becomes "N E W  G A M E", with two spaces at the word gap.
    /// </summary>
    string SpaceOut(string input)
    {
        string newString = string.Empty;

        for (int i = 0; i < input.Length; i++)
        {
            newString += input.Substring(i, 1);
            if (i < input.Length - 1 && input.Substring(i, 1) != " ")
            {
                newString += " ";
            }
        }

        return newString;
    }
}
