/*
 * Drives the pause screen's three slides (home, songbook and card album) from Update, which routes
 * input by the current slide value mirrored into the animator's currentSlide integer. The setters
 * for card set, card and song do the visual work themselves: they toggle animator flags, reorder
 * siblings and fill title and description text from localized line files loaded on first enable.
 * Changing slide resets the selections of the other slides and delays input on the new one. Two
 * static entry points start coroutines on the game master that open the pause and step the menu to
 * a newly unlocked song or card, and Update ignores input while one of them runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class PauseMenuFunctions : BaseMenuFunctions
{
    /// <summary>
    /// Slide values stored in the animator's currentSlide integer. Slide clamps between SONG and
    /// CARD, so the songbook sits left of home and the album right of it.
    /// </summary>
    private const int HOME = 0;
    private const int SONG = -1;
    private const int CARD = 1;

    private const string SLIDE = "currentSlide";
    private const string SONGINDEX = "songIndex";
    private const string INDEX = "Index";
    private const string SELECTED = "selected";
    private const string HIDDEN = "hidden";

    /// <summary>
    /// Shown in place of the title and description for any card or song that is not owned.
    /// </summary>
    private const string LOCKED_TITLE = "?";
    private const string LOCKED_DESC = "?  ?  ?";

    private string cardTitleString;
    private string songTitleString;
    private string pausedString;

    const string STAR = "Star Selection";

    #region Public Variables
    [Header("Interchangeable Icons")]
    [SerializeField] private Image tabLeft;
    [SerializeField] private Image tabRight;
    [SerializeField] private List<Image> back;
    [SerializeField] private List<Image> equipIcons;
    [SerializeField] private List<Image> disableOnPC;

    [Header("Global")]
    [SerializeField] private Image blurFilter;
    [SerializeField] private BaseMenuFunctions[] otherMenus;
    [SerializeField] private Image panelButtonLeft, panelButtonRight;
    [SerializeField] private Text panelText;

    [Header("Animators")]
    [SerializeField] private Animator panelAnim;
    [SerializeField] private Animator cardMenuAnim;
    [SerializeField] private Animator cardSetAnim;
    [SerializeField] private Animator musicMenuAnim;
    #endregion

    #region Cards
    [Header("Coma Cards")]
    [SerializeField] private Text cardTitle;
    [SerializeField] private Text cardDescription;
    [SerializeField] private string cardsFile;
    private string[] loadedCardsFile;

    /// <summary>
    /// Added to each card icon's local x position on first enable. Because the files load only
    /// once, the shift is not repeated on later enables.
    /// </summary>
    private const float ICON_OFFSET_FROM_PREFAB = 57.99999f;

    /// <summary>
    /// Number of cards in each album set, in order. Summing the counts before a set gives that
    /// set's first card index. Example: counts 4, 6, 5 put set 2 at cards 10 to 14.
    /// </summary>
    [SerializeField]
    private List<int> cardsPerSet = new List<int>();
    [SerializeField] private List<Animator> comaCards = new List<Animator>();
    private List<Image> comaCardStars = new List<Image>();
    [SerializeField] private List<Sprite> lockedCards = new List<Sprite>();
    [SerializeField] private List<Animator> cardIcons = new List<Animator>();

    [SerializeField] private Sprite defaultStar, equippedStar;
    [SerializeField] private AudioClip cardRevealClip;

    private PlayerCosmetics playerCos;
    #endregion

    #region Songbook
    [Header("Songbook")]
    [SerializeField] private Text songTitle;
    [SerializeField] private Text songDescription;
    [SerializeField] private string songsFile;
    private string[] loadedSongsFile;
    [SerializeField] private List<string> songNotes;
    [SerializeField] private List<Animator> noteAnimators;
    [SerializeField] private Image lockedSongIcon;
    [SerializeField] private List<Animator> songIcons;
    #endregion

    #region Properties
    public bool mainPause { get; private set; }
    public Coroutine auto { get; private set; }
    /// <summary>
    /// Splits each localized text file on CR and LF with empty entries removed, so blank lines
    /// don't count. Entries then pair up as title at 2n and description at 2n+1 for item n. Header
    /// strings come from entries 4 to 6 of this menu's list in Localization.loadedMenus.
    /// </summary>
    private void LoadFiles()
    {
        char[] charSeparator = new char[] { '\r', '\n' };
        loadedCardsFile = Resources.Load<TextAsset>("Localization/" + Localization.currentLanguage + "/" + cardsFile).text.Split(charSeparator, StringSplitOptions.RemoveEmptyEntries);
        loadedSongsFile = Resources.Load<TextAsset>("Localization/" + Localization.currentLanguage + "/" + songsFile).text.Split(charSeparator, StringSplitOptions.RemoveEmptyEntries);
        pausedString = Localization.loadedMenus[LOCALSTRING][4];
        songTitleString = Localization.loadedMenus[LOCALSTRING][5];
        cardTitleString = Localization.loadedMenus[LOCALSTRING][6];
    }

    public float lastSlide { get; private set; }
    /// <summary>
    /// Clamps to a valid set index, recomputes the cardMin to cardMax range and moves the selection
    /// into the new set. The range and selection change only when the set actually changes.
    /// </summary>
    public int cardSet { get { return _cardSet; } private set
        {
            value = Mathf.Clamp(value, 0, cardsPerSet.Count - 1);
            if (value != _cardSet)
            {
                // newMin doubles as the card to select, which defaults to the first card of the
                // set.
                int newMin = 0;

                for (int i = 0; i < value; i++)
                {
                    newMin += cardsPerSet[i];
                }

                cardMin = newMin;
                cardMax = newMin + cardsPerSet[value] - 1;

                // When MoveCard has already stepped the card into the new range, this picks the
                // set's last card when moving back and its first when moving forward. Example with
                // counts 4, 6: from card 4, MoveCard(-1) selects card 3, set 0 gets range 0 to 3,
                // and newMin becomes cardMax, which is 3.
                if (cardSelected >= cardMin && cardSelected <= cardMax)
                {
                    if (value < _cardSet)
                    {
                        newMin = cardMax;
                    }
                    else if (value > _cardSet)
                    {
                        newMin = cardMin;
                    }
                }

                if (slide == CARD)//If on Album screen when switching sets, the card is re-enabled once the screen slide animation ends
                {
                    comaCards[newMin].GetComponent<AnimEnabler>().paramBool = true;
                    // Moves the set icon highlight from the old set to the new one. This only
                    // happens while the album is showing.
                    cardIcons[_cardSet].SetBool(SELECTED, false);
                    cardIcons[value].SetBool(SELECTED, true);
                }

                cardSelected = newMin;
            }
            // Assigned even when unchanged, so the stored value is always the clamped one.
            _cardSet = value;
        } }
    int _cardSet;
    /// <summary>
    /// Clamps to the album's card count, moves the selected flag and draw order from the old card
    /// to the new one, then refreshes the title and description.
    /// </summary>
    public int cardSelected { get { return _cardSelected; } private set
        {
            value = Mathf.Clamp(value, 0, comaCards.Count - 1);
            if (value != _cardSelected)
            {
                comaCards[_cardSelected].SetBool(SELECTED, false);
                // The old card goes back to its saved sibling position before the new card's
                // position is saved and it moves to sibling index 9, so the swap can be undone on
                // the next change.
                comaCards[_cardSelected].transform.SetSiblingIndex(prevChildIndex);
                comaCards[value].SetBool(SELECTED, true);
                prevChildIndex = comaCards[value].transform.GetSiblingIndex();
                comaCards[value].transform.SetSiblingIndex(9);
            }

            //if card locked
            if (value >= GameMaster.Instance.comaCards.Count || !GameMaster.Instance.comaCards[value].owned)
            {
                cardTitle.text = LOCKED_TITLE;
                cardDescription.text = LOCKED_DESC;
            }
            else
            {
                // Card n uses entries 2n and 2n+1, clamped so an index past the file falls back to
                // the last pair. Example: card 3 reads entries 6 and 7.
                cardTitle.text = loadedCardsFile[Mathf.Clamp(value * 2, 0, loadedCardsFile.Length - 2)];
                cardDescription.text = loadedCardsFile[Mathf.Clamp(value * 2 + 1, 0, loadedCardsFile.Length - 1)];
            }

            _cardSelected = value;
        } }
    private int _cardSelected;

    private int cardMin;
    private int cardMax;

    private int prevChildIndex;//Stores the previous card index to revert the sibling index

    /// <summary>
    /// Clamps to the songNotes count, moves the highlight and passes the index to the music menu
    /// animator. It then shows localized text or the locked placeholders depending on ownership in
    /// PlayerStats. The text part runs even when the value is unchanged, so assigning 0 refreshes
    /// the display.
    /// </summary>
    public int songSelected { get { return _songSelected; } private set {
            value = Mathf.Clamp(value, 0, songNotes.Count - 1);
            if (value != _songSelected)
            {
                songIcons[_songSelected].SetBool(SELECTED, false);
                songIcons[value].SetBool(SELECTED, true);
            }
            _songSelected = value;

            musicMenuAnim.SetInteger(SONGINDEX, songSelected);

            bool songOwned = PlayerStats.Instance.songCollection[value];
            songTitle.text = songOwned ? loadedSongsFile[Mathf.Clamp(value * 2, 0, loadedSongsFile.Length - 2)] : LOCKED_TITLE;
            songDescription.text = songOwned ? loadedSongsFile[Mathf.Clamp(value * 2 + 1, 0, loadedSongsFile.Length - 1)] : LOCKED_DESC;
            lockedSongIcon.enabled = !songOwned;
        } }
    private int _songSelected;
    #endregion

    #region Inputs
    /// <summary>
    /// Local copy of the current slide, kept in step with the animator's currentSlide integer by
    /// Slide and DisableMenu.
    /// </summary>
    int slide;
    public const float slideDelay = 0.375f;

    /// <summary>
    /// Input delays and the flip time are in seconds and are compared against Time.unscaledTime.
    /// </summary>
    float cardInputDelay = 0.35f;
    float songInputDelay = 0.25f;
    /// <summary>
    /// -1 lets input through at once. Slide pushes these into the future when a slide is entered.
    /// </summary>
    float allowSongInput = -1f;
    float allowCardInput = -1f;
    float delayBetweenInputs = 0.6f;
    float cardFlipTime = 0.6f;
    #endregion

    /// <summary>
    /// Also called directly from EnableMenu. On first use it loads the text files and offsets the
    /// card icons. On every call it re-reads the slide, resets the card range to set 0 and resets
    /// the selections.
    /// </summary>
    private void OnEnable()
    {
        if (loadedSongsFile == null || loadedSongsFile.Length < 1)
        {
            LoadFiles();

            for (int i = 0; i < cardIcons.Count; i++)
            {
                cardIcons[i].transform.localPosition += new Vector3(ICON_OFFSET_FROM_PREFAB, 0f, 0f);
            }
        }

        panelText.text = pausedString;

        slide = animator.GetInteger(SLIDE);
        cardMin = 0;
        cardMax = cardsPerSet[0] - 1;
        // Captures the current card's sibling index before the cardSelected setter can restore a
        // stale one.
        prevChildIndex = comaCards[cardSelected].transform.GetSiblingIndex();
        songSelected = 0;
        cardSelected = 0;

        // Songs 0 to 4 each own five note animators in a row, so song i uses notes 5i to 5i+4,
        // hidden when the song is not owned. Example: song 2 controls notes 10 to 14.
        for (int i = 0; i < 5; i++)
        {
            var state = PlayerStats.Instance.songCollection[i];
            for (int j = 0; j < 5; j++)
            {
                noteAnimators[(i * 5) + j].SetBool(HIDDEN, !state);
                noteAnimators[(i * 5) + j].GetComponent<SetAnimBool>().trueOrFalse = !state;
            }
        }

        // Star images are found by child name once and cached in album order, so comaCardStars[i]
        // matches comaCards[i].
        if (comaCardStars.Count < 1)
        {
            for (int i = 0; i < comaCards.Count; i++)
            {
                comaCardStars.Add(comaCards[i].transform.Find(STAR).GetComponent<Image>());
            }
        }
    }

    /// <summary>
    /// Skips all input while an auto coroutine runs, when the game is not paused, or while
    /// overlayWait holds anything but -1.
    /// </summary>
    private void Update()
    {
        if (auto != null)
        {
            return;
        }

        if(!GameMaster.Instance.isPaused || GameMaster.Instance.overlayWait != -1f)
        {
            return;
        }

        // Tab switching is rate-limited to one change per slideDelay since the last slide.
        if (Time.unscaledTime - lastSlide > slideDelay)
        {
            if (InputHandler.GetButton(Button.MenuTabLeft, ButtonState.Down) && animator != null)
            {
                animator.SetInteger(SLIDE, Slide(-1));
            }

            if (InputHandler.GetButton(Button.MenuTabRight, ButtonState.Down) && animator != null)
            {
                animator.SetInteger(SLIDE, Slide(1));
            }
        }

        // With non-keyboard input, Back closes the pause only from the main pause menu, not after
        // SwitchMenu has opened another menu.
        if(!InputHandler.IsKeyboard && InputHandler.GetButton(Button.Back, ButtonState.Down) && mainPause)
        {
            GameMaster.TogglePause();
        }

        switch (slide)
        {
            case HOME:
                HomeInput();
                break;
            case SONG:
                SongInput();
                break;
            case CARD:
                CardInput();
                break;
        }
    }

    void HomeInput()
    {
        
    }

    void SongInput()
    {
        if (Time.unscaledTime < allowSongInput)
        {
            return;
        }

        // Any of three horizontal axes moves the song choice. The forward step stops at index 4,
        // matching the five song rows set up in OnEnable, and the setter clamps the backward step
        // at 0.
        if (InputHandler.GetAxis(Axis.MenuHorizontal2, AxisState.Positive) > 0 || InputHandler.GetAxis(Axis.MenuHorizontal, AxisState.Positive) > 0 || InputHandler.GetAxis(Axis.Horizontal, AxisState.Positive) > 0)
        {
            if (songSelected + 1 < 5)
            {
                songSelected++;
            }
        }
        else if (InputHandler.GetAxis(Axis.MenuHorizontal2, AxisState.Negative) > 0 || InputHandler.GetAxis(Axis.MenuHorizontal, AxisState.Negative) > 0 || InputHandler.GetAxis(Axis.Horizontal, AxisState.Negative) > 0)
        {
            songSelected--;
        }
    }

    void CardInput()
    {
        if (Time.unscaledTime < allowCardInput)
        {
            return;
        }

        // The second horizontal axis changes set. The other axes step card by card, which can
        // spill into the neighbouring set.
        if (InputHandler.GetAxis(Axis.MenuHorizontal2, AxisState.Positive) > 0)
        {
            MoveCardCategory(1);
        }
        else if (InputHandler.GetAxis(Axis.MenuHorizontal2, AxisState.Negative) > 0)
        {
            MoveCardCategory(-1);
        }

        if (InputHandler.GetAxis(Axis.MenuHorizontal, AxisState.Positive) > 0 || InputHandler.GetAxis(Axis.Horizontal, AxisState.Positive) > 0)
        {
            MoveCard(1);
        }
        else if (InputHandler.GetAxis(Axis.MenuHorizontal, AxisState.Negative) > 0 || InputHandler.GetAxis(Axis.Horizontal, AxisState.Negative) > 0)
        {
            MoveCard(-1);
        }

        // Only owned cards that carry a cosmetic can be equipped; album slots past the game
        // master's cards are locked. The player component is fetched lazily and can still be
        // missing, which is why it is null-checked twice.
        if (cardSelected < GameMaster.Instance.comaCards.Count && GameMaster.Instance.comaCards[cardSelected].applyCosmetic && GameMaster.Instance.comaCards[cardSelected].owned && InputHandler.GetButton(Button.Equip, ButtonState.Down))
        {
            if(null == playerCos)
            {
                playerCos = NewPlayer.Instance.GetComponent<PlayerCosmetics>();
            }

            if (null != playerCos)
            {
                // Equips the card's cosmetic, then re-marks the stars from the value the player
                // reports back.
                playerCos.Equip(GameMaster.Instance.comaCards[cardSelected].cosmeticIndex);
                UpdateStars(playerCos.equippedCosmetic);
            }
        }
    }

    /// <summary>
    /// Goes through the cardSet setter, which clamps and reselects, then passes the clamped set to
    /// the album animator.
    /// </summary>
    void MoveCardCategory(int dir)
    {
        cardSet += dir;
        cardMenuAnim.SetInteger(INDEX, cardSet);
    }

    /// <summary>
    /// At a set's edge, this steps the card index across first and then changes set, so the setter
    /// finds the card already inside the new range and keeps it. Otherwise the move is clamped
    /// inside the current set, so it stops at the ends of the first and last sets.
    /// </summary>
    void MoveCard(int dir)
    {
        if(cardSelected == cardMin && dir < 0 && cardSet > 0)
        {
            cardSelected--;
            MoveCardCategory(-1);
        }
        else if(cardSelected == cardMax && dir > 0 && cardSet < cardsPerSet.Count - 1)
        {
            cardSelected++;
            MoveCardCategory(1);
        }
        else
        {
            cardSelected = Mathf.Clamp(cardSelected + dir, cardMin, cardMax);
        }
    }

    /// <summary>
    /// Hides the other menus, marks this as the main pause, refreshes prompt icons for the current
    /// controls and applies the panel animator values. It then runs OnEnable before the base
    /// enable.
    /// </summary>
    public override void EnableMenu()
    {
        for (int i = 0; i < otherMenus.Length; i++)
        {
            otherMenus[i].gameObject.SetActive(false);
        }
        mainPause = true;
        SetIcons();
        blurFilter.enabled = true;

        if (panelAnim)
        {
            for (int i = 0; i < onEnableVars.Count; i++)
            {
                onEnableVars[i].SetValue(panelAnim);
            }
        }
        OnEnable();
        base.EnableMenu();
    }

    /// <summary>
    /// Returns to home and resets all selections at once, but the base disable waits 0.25 s of real
    /// time in DelayedDisable.
    /// </summary>
    public override void DisableMenu()
    {
        blurFilter.enabled = false;
        if (slide != HOME)
        {
            animator.SetInteger(SLIDE, HOME);
        }
        slide = HOME;
        SetHeader();

        if (panelAnim)
        {
            for (int i = 0; i < onDisableVars.Count; i++)
            {
                onDisableVars[i].SetValue(panelAnim);
            }
        }
        // cardSet is reset first so the range is back at set 0 before cardSelected is reset.
        cardSet = 0;
        cardSelected = 0;
        songSelected = 0;
        StartCoroutine(DelayedDisable());
    }

    IEnumerator DelayedDisable()
    {
        yield return new WaitForSecondsRealtime(0.25f);
        base.DisableMenu();
    }

    public override void SwitchMenu(BaseMenuFunctions newMenu)
    {
        mainPause = false;
        base.SwitchMenu(newMenu);
    }

    /// <summary>
    /// Each icon array on the game master is indexed by the numeric value of InputHandler.control.
    /// </summary>
    void SetIcons()
    {
        if (tabLeft)
        {
            tabLeft.sprite = GameMaster.Instance.menuTabLeftIcons[(int)InputHandler.control];
        }

        if (tabRight)
        {
            tabRight.sprite = GameMaster.Instance.menuTabRightIcons[(int)InputHandler.control];
        }

        for (int i = 0; i < back.Count; i++)
        {
            back[i].sprite = GameMaster.Instance.menuBackIcons[(int)InputHandler.control];
        }

        for (int i = 0; i < equipIcons.Count; i++)
        {
            equipIcons[i].sprite = GameMaster.Instance.confirmIcons[(int)InputHandler.control];
        }

        for (int i = 0; i < disableOnPC.Count; i++)
        {
            disableOnPC[i].enabled = !InputHandler.IsKeyboard;
        }
    }

    /// <summary>
    /// Restores normal time scale and saves stats before loading the title scene.
    /// </summary>
    public void ExitToMainMenu()
    {
        Time.timeScale = 1;
        PlayerStats.Save();
        LoadScene.Load("Title Screen", false, false, true);
    }

    /// <summary>
    /// Steps from the animator's slide value, clamped to SONG through CARD, and returns the new
    /// slide for the caller to write back. Example: on CARD, dir +1 clamps to 1, equals slide, and
    /// returns early with nothing reset.
    /// </summary>
    int Slide(int dir)
    {
        int subMenu = Mathf.Clamp(animator.GetInteger(SLIDE) + dir, SONG, CARD);

        if (subMenu == slide)
        {
            return slide;
        }

        slide = subMenu;
        mh.SetButtons(slide == HOME);

        // Leaving the album resets its selection. Entering it delays card input and rebuilds the
        // card faces and stars.
        if (slide != CARD)
        {
            cardSet = 0;
            cardSelected = 0;
        }
        else
        {
            allowCardInput = Time.unscaledTime + cardInputDelay;

            CheckAllCards();
        }

        if (slide != SONG)
        {
            songSelected = 0;
        }
        else
        {
            allowSongInput = Time.unscaledTime + songInputDelay;
        }

        SetHeader();

        // Timestamp read by Update's slideDelay check.
        lastSlide = Time.unscaledTime;

        return slide;
    }

    /// <summary>
    /// The outer slides hide the arrow that would lead past them, and the header text follows the
    /// slide.
    /// </summary>
    void SetHeader()
    {
        if (slide == SONG)
        {
            panelButtonLeft.enabled = false;
            panelButtonRight.enabled = true;
            panelText.text = songTitleString;
        }
        else if (slide == HOME)
        {
            panelButtonLeft.enabled = true;
            panelButtonRight.enabled = true;
            panelText.text = pausedString;
        }
        else if (slide == CARD)
        {
            panelButtonLeft.enabled = true;
            panelButtonRight.enabled = false;
            panelText.text = cardTitleString;
        }
    }

    /// <summary>
    /// Rebuilds every album card. Locked slots get a random locked sprite and no star. Owned cards
    /// get their image and, if they carry a cosmetic, a star that is marked equipped when
    /// cosmeticIndex equals equipped minus one. Card 0 ends as the only card flagged selected.
    /// </summary>
    void CheckAllCards()
    {
        if (null == playerCos)
        {
            playerCos = NewPlayer.Instance.GetComponent<PlayerCosmetics>();
        }

        int equipped = 0;

        if(null != playerCos)
        {
            equipped = playerCos.equippedCosmetic;
        }

        for (int i = 0; i < comaCards.Count; i++)
        {
            if (i >= GameMaster.Instance.comaCards.Count || !GameMaster.Instance.comaCards[i].owned)
            {
                if(i == 0)
                {
                    //First card is locked so make sure to update text
                    cardTitle.text = LOCKED_TITLE;
                    cardDescription.text = LOCKED_DESC;
                }
                LockCard(i);
            }
            else
            {
                comaCards[i].GetComponent<Image>().sprite = GameMaster.Instance.comaCards[i].image;
                if (GameMaster.Instance.comaCards[i].applyCosmetic)
                {
                    comaCardStars[i].gameObject.SetActive(true);
                    // The comparison treats equipped as one above cosmeticIndex, and equipped
                    // stays 0 when no player component is found, which matches no card. Example:
                    // equipped 3 stars the card with cosmeticIndex 2.
                    comaCardStars[i].sprite = GameMaster.Instance.comaCards[i].cosmeticIndex == equipped - 1 ? equippedStar : defaultStar;
                }
                else
                {
                    comaCardStars[i].gameObject.SetActive(false);
                }
            }

            comaCards[i].GetComponent<AnimEnabler>().paramBool = i == 0;
            comaCards[i].SetBool(SELECTED, i == 0);
        }
    }

    /// <summary>
    /// Applies the same equipped-minus-one rule as CheckAllCards, touching only cards that carry a
    /// cosmetic.
    /// </summary>
    void UpdateStars(int equipped)
    {
        for (int i = 0; i < GameMaster.Instance.comaCards.Count; i++)
        {
            if (!GameMaster.Instance.comaCards[i].applyCosmetic)
            {
                continue;
            }

            bool isEquipped = GameMaster.Instance.comaCards[i].cosmeticIndex == equipped - 1;

            comaCardStars[i].sprite = isEquipped ? equippedStar : defaultStar;
        }
    }

    /// <summary>
    /// Picks a random locked sprite on each call, so a locked card's face can differ each time the
    /// album is entered.
    /// </summary>
    void LockCard(int cardIndex)
    {
        comaCards[cardIndex].GetComponent<Image>().sprite = lockedCards[UnityEngine.Random.Range(0, lockedCards.Count)];
        comaCardStars[cardIndex].gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs the sequence on the game master rather than on this component. The handle is stored in
    /// auto so Update ignores input until the sequence ends.
    /// </summary>
    public static void AutoNextSong(int song)
    {
        PauseMenuFunctions pmf = GameMaster.Instance.pauseMenu.GetComponent<PauseMenuFunctions>();
        pmf.auto = GameMaster.Instance.StartCoroutine(pmf.AutoNextSongCo(song));
    }

    /// <summary>
    /// Unlocks the song, opens the pause, waits, slides left, then raises the selection once per
    /// 0.1 s of real time, song times in all.
    /// </summary>
    IEnumerator AutoNextSongCo(int song)
    {
        PlayerStats.Instance.UnlockSong(song);
        GameMaster.TogglePause();
        yield return new WaitForSecondsRealtime(delayBetweenInputs);
        animator.SetInteger(SLIDE, Slide(-1));

        for (int i = 0; i < song; i++)
        {
            yield return new WaitForSecondsRealtime(0.1f);
            songSelected++;
        }

        auto = null;
        yield break;
    }

    public static void AutoNewCard(int cardID)
    {
        PauseMenuFunctions pmf = GameMaster.Instance.pauseMenu.GetComponent<PauseMenuFunctions>();
        pmf.auto = GameMaster.Instance.StartCoroutine(pmf.AutoNewCardCo(cardID));
    }

    /// <summary>
    /// Opens the pause and slides right into the album. It then advances whole sets until the set
    /// range reaches id, and single cards until id is selected, waiting half of delayBetweenInputs
    /// between steps.
    /// </summary>
    IEnumerator AutoNewCardCo(int id)
    {
        GameMaster.TogglePause();

        yield return new WaitForSecondsRealtime(delayBetweenInputs);

        animator.SetInteger(SLIDE, Slide(1));

        yield return new WaitForSecondsRealtime(delayBetweenInputs);

        while (cardMax < id)
        {
            MoveCardCategory(1);
            yield return new WaitForSecondsRealtime(delayBetweenInputs * 0.5f);
        }

        while (cardSelected < id)
        {
            MoveCard(1);
            yield return new WaitForSecondsRealtime(delayBetweenInputs * 0.5f);
        }

        yield return new WaitForSecondsRealtime(delayBetweenInputs * 2);

        Vector3 defScale = comaCards[id].transform.localScale;
        // The card's animator is disabled so its scale can be driven directly during the flip.
        comaCards[id].GetComponent<Animator>().enabled = false;
        float start = Time.unscaledTime;
        while (Time.unscaledTime - start < cardFlipTime / 2)
        {
            // In the first half of the flip, x scale shrinks from full to 0 while y grows up to 10
            // percent larger. Example: with flip time 0.6, at 0.15 s perc is 0.5, giving half
            // width and 1.05 times height.
            float perc = (Time.unscaledTime - start) / (cardFlipTime / 2);
            float x = (1 - perc) * defScale.x;
            float y = defScale.y + (perc) * defScale.y * 0.1f;
            comaCards[id].transform.localScale = new Vector3(x, y, defScale.z);
            yield return null;
        }

        // At the flip's midpoint, when the card is narrowest, ownership is set and the face and
        // text swap to the real card.
        GameMaster.Instance.comaCards[id].owned = true;
        cardTitle.text = loadedCardsFile[Mathf.Clamp(id * 2, 0, loadedCardsFile.Length - 2)];
        cardDescription.text = loadedCardsFile[Mathf.Clamp(id * 2 + 1, 0, loadedCardsFile.Length - 1)];
        comaCards[id].GetComponent<Image>().sprite = GameMaster.Instance.comaCards[id].image;

        if(cardRevealClip != null)
        {
            AudioPool.PlayOneShot(cardRevealClip);
        }

        // Checked after ownership is set, so the new card counts.
        CheckCardsAchievement();

        if (GameMaster.Instance.comaCards[id].applyCosmetic)
        {
            comaCardStars[id].gameObject.SetActive(true);
            comaCardStars[id].sprite = defaultStar;
        }

        start = Time.unscaledTime;
        // The second half mirrors the first, widening x back while y shrinks to normal.
        while (Time.unscaledTime - start < cardFlipTime / 2)
        {
            float perc = (Time.unscaledTime - start) / (cardFlipTime / 2);
            float x = perc * defScale.x;
            float y = defScale.y + (1 - perc) * defScale.y * 0.1f;
            comaCards[id].transform.localScale = new Vector3(x, y, defScale.z);
            yield return null;
        }

        // The exact default scale is restored because the last frame's perc stops short of 1.
        comaCards[id].transform.localScale = defScale;
        comaCards[id].GetComponent<Animator>().enabled = true;

        auto = null;
        yield break;
    }

    /// <summary>
    /// Unlocks the achievement only when every card in the game master's list is owned, returning
    /// at the first card that is not.
    /// </summary>
    void CheckCardsAchievement()
    {
        for (int i = 0; i < GameMaster.Instance.comaCards.Count; i++)
        {
            if (!GameMaster.Instance.comaCards[i].owned)
            {
                return;
            }
        }
        
        Achievements.Unlock(Achievements.ID.CatchEmAll);
    }
}
