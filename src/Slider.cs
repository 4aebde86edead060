using UnityEngine;

public class Slider : ButtonHandler
{//Doesn't move between selections
    /*
     Requires being child of a "empty" gameobject that is centered to whatever Local Position we want for the dial
     Requires hierarchy as follows:
     -BaseButton (see below)
     --Imagine these children as if they're in a straight line with the gameObject above
     ---SelectionBox (Gameobject, RectTransform, CanvasRenderer, Image)(Static)(Image: SliderTab, Center top)
     ---SelectionPixels (Gameobject, RectTransform, CanvasRenderer, Image)(Static)(Image: PixelMask4, Center top)
     ---Line (Gameobject, RectTransform, CanvasRenderer, Image)(Static)(Image: Square8w, Width > Height, Center Left)
     ---SelectionBoxText (Gameobject, RectTransform, CanvasRenderer, Text)(Static)(Text: anchor center top)
     ---Knob (Gameobject, RectTransform, CanvasRenderer, Image)(Static)(Image: SliderDial, Center)
     */

    #region Public Variables
    [Header("Slider references")]
    [SerializeField] private AudioClip clickSound;
    [SerializeField] private RectTransform knob;
    [SerializeField] private RectTransform line;
    #endregion

    #region Hidden Variables
    [Header("Slider Values")]
    [SerializeField] private int totalPositions = 10;
    private float[] xPosArray = new float[0];
    private int sliderPos = 10;
    public float sliderValue = 1f;//Value of slider
    public float pixelPadding = 220f;
    #endregion

    /// <summary>
    /// Precomputes totalPositions+1 evenly spaced knob x positions across the line, from its left
    /// edge to its right edge. A line 200 wide centred at 0 with 10 positions gives -100, -80, …
    /// 100.
    /// </summary>
    private void Awake()
    {
        if (xPosArray.Length < totalPositions + 1)
        {
            xPosArray = new float[totalPositions + 1];
            //Get Line Length
            float lineLength = line.rect.width * line.transform.localScale.x;

            //Get local position of X
            float lineMiddlePos = line.transform.localPosition.x + (0.5f - line.pivot.x) * lineLength;

            float positionMin = lineMiddlePos - lineLength / 2;
            float positionMax = lineMiddlePos + lineLength / 2;

            float areaBetweenMinAndMax = (positionMax - positionMin) / totalPositions;//Equidistant: Float points

            for (int i = 0; i < (totalPositions + 1); i++)
            {
                xPosArray[i] = positionMin + i * areaBetweenMinAndMax;
            }
        }
    }

    protected override void Resize()
    {
        RectTransform box = transform.Find("SelectionBox").GetComponent<RectTransform>();
        RectTransform pixels = transform.Find("SelectionPixels").GetComponent<RectTransform>();
        RectTransform line = transform.Find("Line").GetComponent<RectTransform>();
        RectTransform text = transform.Find("SelectionBoxText").GetComponent<RectTransform>();

        Vector2 boxSize = box.sizeDelta;
        Vector2 pixelsSize = pixels.sizeDelta;
        Vector2 lineSize = line.sizeDelta;

        lineSize.x *= line.transform.localScale.x;

        Vector2 textSize = text.sizeDelta;
        textSize.x = buttonText.preferredWidth;
        text.sizeDelta = textSize;

        // The selection box width is the text, padding, a fixed 58 units and the scaled line
        // length. The pixel mask is wider by pixelPadding.
        float newWidth = buttonText.preferredWidth + textPadding + 58 + lineSize.x;

        float newPixelWidth = newWidth + pixelPadding;

        box.sizeDelta = new Vector2(newWidth, boxSize.y);
        pixels.sizeDelta = new Vector2(newPixelWidth, pixelsSize.y);

        float newPos = line.localPosition.x + lineSize.x + textPadding / 2;
        newPos -= newWidth / 2;
        box.localPosition = new Vector3(newPos, box.localPosition.y, box.localPosition.z);
        pixels.localPosition = new Vector3(newPos, pixels.localPosition.y, pixels.localPosition.z);

        resized = true;
    }

    public override void TriggerButton()
    {
        
    }

    public void Slide(int dir)
    {
        AudioPool.PlayOneShot(clickSound);

        // The value and the knob index are clamped separately. They stay in step only if
        // sliderValue starts at a multiple of 1/totalPositions; SlideTo ensures this.
        sliderValue = Mathf.Clamp01(sliderValue + (float)dir / totalPositions);

        sliderPos = Mathf.Clamp(sliderPos + dir, 0, totalPositions);

        if(onClick != null)
        {
            onClick.Invoke();
        }

        knob.localPosition = new Vector3(xPosArray[sliderPos], knob.localPosition.y, knob.localPosition.z);
    }

    /// <summary>
    /// Builds the position table on demand, because SlideTo may run before this object's Awake. The
    /// input is snapped to the nearest step: 0.46 with 10 positions becomes index 5 and value 0.5.
    /// </summary>
    public void SlideTo(float val)
    {
        Awake();
        //Used on Start methods
        float posDist = 1f / totalPositions;
        int index = Mathf.RoundToInt(val / posDist);
        sliderValue = index * posDist;
        sliderPos = Mathf.Clamp(index, 0, totalPositions);

        Debug.Log("Name: " + name + "\nPos Index: " + sliderPos + "\nKnob Pos: " + xPosArray[sliderPos]);

        knob.localPosition = new Vector3(xPosArray[sliderPos], knob.localPosition.y, knob.localPosition.z);
    }
}
