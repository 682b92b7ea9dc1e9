/*
 * Lays out a tooltip each frame. It measures the title and content text with an IMGUI style,
 * stretches their rects and the container to fit, applies padding as text margins and moves the
 * pointer arrow to the chosen side. Awake finds the Pointer, Title and Text children of
 * tooltipContainer, which must exist before any other method runs. NORMAL_PADDING is static, so
 * SetNormalPadding changes the default for every tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ToolTipPopup : MonoBehaviour
{
    /// <summary>
    /// Used whenever specificPadding is 0.
    /// </summary>
    private static float NORMAL_PADDING = 10.0f;

    private Image arrowImage;
    private TextMeshProUGUI titleText;
    private TextMeshProUGUI contentText;

    public GameObject tooltipContainer;

    public enum PointerLocation
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public PointerLocation pointerLocation = PointerLocation.Bottom;
    /// <summary>
    /// When true, overridePointerOffset is added to the pointer's edge position in place of the
    /// fixed defaults.
    /// </summary>
    public bool overridePointerLocation = true;
    public Vector3 overridePointerOffset = Vector3.zero;

    public bool ignoreReorderSibling = false;

    public float specificPadding = 0;
    public float specificHeightAdjustment = 0;

    void Awake()
    {
        this.SetNewValues();
    }

    private void OnEnable()
    {
        // Moving the tooltip and its parent to the end of their sibling lists draws them over
        // their siblings in the UI.
        if(!ignoreReorderSibling)
        {
            this.gameObject.transform.SetAsLastSibling();
            if(this.gameObject.transform.parent != null)
            {
                this.gameObject.transform.parent.transform.SetAsLastSibling();
            }
        }
    }

    public void SetNewValues()
    {
        arrowImage = tooltipContainer.transform.Find("Pointer").GetComponent<Image>();
        titleText = tooltipContainer.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        contentText = tooltipContainer.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        this.SetPointerPosition(pointerLocation);
    }

    GUIStyle GetStyleFromTextbox(TextMeshProUGUI text, bool bold)
    {
        GUIStyle st = new GUIStyle()
        {
            wordWrap = true,
            font = bold ? SolriVioUtility.defaultFontBold : SolriVioUtility.defaultFont,
            fontSize = (int)text.fontSize
        };

        return st;
    }

    float GetTextHeight(TextMeshProUGUI text, bool bold = false)
    {
        // Measures the wrapped height at the rect width minus 20, so a 200-wide text wraps at 180.
        // It uses the utility's default fonts and the text's font size truncated to an int.
        float height = GetStyleFromTextbox(text, bold).CalcHeight(new GUIContent(text.text), text.rectTransform.rect.width - 20);

        return height;
    }

    void Update()
    {
        RectTransform containerRect = GetComponent<RectTransform>();
        RectTransform titleRect = titleText.GetComponent<RectTransform>();
        RectTransform textRect = contentText.GetComponent<RectTransform>();


        //Change the title height
        Vector2 titleSize = titleRect.sizeDelta;
        titleSize.y = GetTextHeight(titleText, true);
        titleRect.sizeDelta = titleSize;

        Vector3 tempLocVec = textRect.localPosition;
        // Places the content text directly under the title, using the title's new height.
        tempLocVec.y = titleRect.localPosition.y - titleRect.rect.height;
        textRect.localPosition = tempLocVec;

        //Change the message height
        Vector2 textSize = textRect.sizeDelta;
        // The content rect gets the wrapped height plus padding above and below: a height of 40
        // with the default padding of 10 becomes 60.
        textSize.y = GetTextHeight(contentText, false) + ((this.specificPadding == 0) ? NORMAL_PADDING : specificPadding) * 2;
        textRect.sizeDelta = textSize;

        //Change the tooltip height
        float newHeight = 50.0f + specificHeightAdjustment + GetTextHeight(titleText, true) + GetTextHeight(contentText, false);
        Vector2 containerSize = containerRect.sizeDelta;
        containerSize.y = newHeight;
        containerRect.sizeDelta = containerSize;


        if(this.specificPadding == 0)
        {
            this.titleText.margin = new Vector4(NORMAL_PADDING, NORMAL_PADDING, NORMAL_PADDING, 0);
            this.contentText.margin = this.titleText.margin;
        }
        else
        {
            this.titleText.margin = new Vector4(this.specificPadding, this.specificPadding, this.specificPadding, 0);
            this.contentText.margin = this.titleText.margin;
        }
        
        // Every location except Top is placed again each frame, so the arrow follows the
        // container's resized edges.
        if(this.pointerLocation == PointerLocation.Left || this.pointerLocation == PointerLocation.Right || this.pointerLocation == PointerLocation.Bottom)
        {
            this.SetPointerPosition(this.pointerLocation);
        }        
    }
    
    public void SetPointerPosition(PointerLocation location)
    {
        this.pointerLocation = location;
        // With the pivot at the top centre, the rotations below turn the arrow about that point.
        this.arrowImage.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1.0f);
        RectTransform bgRect = tooltipContainer.GetComponent<RectTransform>();
        switch (this.pointerLocation)
        {
            case PointerLocation.Bottom:
                // Bottom and Top sit on the container's lower or upper edge, and Top is flipped
                // 180 degrees about X. Left and Right are inset from the side edges by the fixed
                // 14.4 and 14.5 and rotated about Z.
                arrowImage.transform.localPosition = overridePointerLocation ? new Vector3(overridePointerOffset.x, bgRect.rect.yMin + overridePointerOffset.y, 0) : new Vector3(0, bgRect.rect.yMin, 0);
                arrowImage.transform.localRotation = Quaternion.Euler(0, 0, 0);
                break;
            case PointerLocation.Top:
                arrowImage.transform.localPosition = overridePointerLocation ? new Vector3(overridePointerOffset.x, bgRect.rect.yMax + overridePointerOffset.y, 0) : new Vector3(0, bgRect.rect.yMax, 0);
                arrowImage.transform.localRotation = Quaternion.Euler(180, 0, 0);
                break;
            case PointerLocation.Left:
                arrowImage.transform.localPosition = overridePointerLocation ? new Vector3(bgRect.rect.xMin + overridePointerOffset.x + 14.4f, overridePointerOffset.y, 0) : new Vector3(bgRect.rect.xMin + 14.4f, 0, 0);
                arrowImage.transform.localRotation = Quaternion.Euler(0, 0, 270);
                break;
            case PointerLocation.Right:
                // Without the override, the Right arrow is lowered by a quarter of the container
                // height, for example to -25 for a height of 100.
                arrowImage.transform.localPosition = overridePointerLocation ? new Vector3(bgRect.rect.xMax + overridePointerOffset.x - 14.5f, overridePointerOffset.y, 0) : new Vector3(bgRect.rect.xMax - 14.5f, bgRect.rect.height * -0.25f, 0);
                arrowImage.transform.localRotation = Quaternion.Euler(0, 0, 90);
                break;
        }
    }

    public void SetTitle(string title)
    {
        titleText.text = title;
    }

    public void SetContent(string content)
    {
        contentText.text = content;
    }

    public static void SetNormalPadding(float par1NormalPadding)
    {
        NORMAL_PADDING = par1NormalPadding;
    }

    public void SetSpecificPadding(float par1SpecificPadding)
    {
        this.specificPadding = par1SpecificPadding;
    }
}
