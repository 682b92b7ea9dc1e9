/*
 * Animates a vertical fill bar from empty up to value/maxvalue of its parent's height over
 * duration seconds. The fill and text colour blend from the low to the high colour while the label
 * counts up. StartAnimation finds the Background, Foreground and Text children and the per-build
 * colours through SetUpBar, zeroes the fill, and restarts the Animate coroutine. autoStart runs
 * this from Start. Animate sets animDone false at the start and true half a second after the bar
 * reaches its final size.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SimpleBar : MonoBehaviour
{
    public float duration = 1;
    public float maxvalue = 10;
    /// <summary>
    /// Each colour array is indexed by currentBuildIndex, so it needs an entry for every build
    /// index in use.
    /// </summary>
    public ColourBank.ColourType[] lowColorType;
    public ColourBank.ColourType[] highColorType;
    public ColourBank.ColourType[] bgColorType;
    public bool showText = true;
    public string symbol;
    public float value;
    public bool autoStart;
    public bool showAsPercentage;
    public bool showAsDecrement;
    public bool showAsFraction;
    private float startTime;
    private float maxHeight;
    private Color lowColor;
    private Color highColor;
    private Color bgColor;
    private TextMeshProUGUI text;
    private Image foreground;
    private Image background;
    public bool animDone;
    public bool AnimDone { get { return animDone; } }
    private int currentBuildIndex = SolriVioUtility.GetBuildIndex();
    private Coroutine activeCoroutine;

    // Use this for initialization
    void Start()
    {
        if (autoStart)
            StartAnimation();
    }

    private void SetUpBar()
    {
        GameObject b = transform.Find("Background").gameObject;
        GameObject f = transform.Find("Foreground").gameObject;
        GameObject t = transform.Find("Text").gameObject;

        background = b.GetComponent<Image>();
        foreground = f.GetComponent<Image>();
        text = t.GetComponent<TextMeshProUGUI>();
        lowColor = SolriVioUtility.SetColorFromColorType(lowColorType[currentBuildIndex]);
        highColor = SolriVioUtility.SetColorFromColorType(highColorType[currentBuildIndex]);
        bgColor = SolriVioUtility.SetColorFromColorType(bgColorType[currentBuildIndex]);
        

        // Setup the background
        if (value > 0)
            background.color = new Color(bgColor.r, bgColor.g, bgColor.b, bgColor.a);
        // setup the text
        text.color = lowColor;
        foreground.color = lowColor;

        // The full-bar height is the parent's rect height, and the fill is sized upward from the
        // parent's bottom edge.
        maxHeight = foreground.transform.parent.GetComponent<RectTransform>().rect.height;
    }

    IEnumerator Animate()
    {
        animDone = false;

        // Animate the bar in, starting from low
        while (true)
        {
            // t runs from 0 to 1 over duration. For example, with value 7, maxvalue 10, maxHeight
            // 200 and t 0.4, the fill is 56 high and the percentage text reads 28.
            float t = (Time.time - startTime) / duration;
            if (t >= 1)
                break;
            foreground.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, maxHeight * (value / maxvalue) * t);
            // The colour factor uses 1 in place of a maxvalue of 0, so the blend divides by a
            // non-zero number.
            Color thisColor = Color.Lerp(lowColor, highColor, (value / (maxvalue != 0 ? maxvalue : 1)) * t);
            text.color = thisColor;
            if (showText)
            {
                // Percentage takes priority over decrement, which takes priority over fraction.
                // Fraction shows the final numbers for the whole animation; decrement counts down,
                // so 10 minus 2.8 shows 7.
                if (showAsPercentage)
                    text.text = ((value / maxvalue) * 100 * t).ToString("F0") + symbol;
                else if (showAsDecrement)
                    text.text = (maxvalue - (value * t)).ToString("F0") + symbol;
                else if (showAsFraction)
                    text.text = value.ToString() + "/" + maxvalue.ToString();
                else
                    text.text = ((value * t)).ToString("F0") + symbol;
            }
            yield return null;
        }
        // Once t reaches 1, the text and fill are set to their exact final values, since the last
        // frame may stop short of them.
        if (showText)
        {
            if (showAsPercentage)
                text.text = ((value / maxvalue) * 100).ToString("F0") + symbol;
            else if (showAsDecrement)
                text.text = (maxvalue - value).ToString("F0") + symbol;
            else if (showAsFraction)
                text.text = value.ToString() + "/" + maxvalue.ToString();
            else
                text.text = value.ToString("F0") + symbol;
        }

        foreground.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, maxHeight * (value / maxvalue));

        // This overwrites the public duration, so any later StartAnimation call also fills over
        // 0.5 seconds.
        duration = 0.5f;
        startTime = Time.time;
        while (true)
        {
            float t = (Time.time - startTime) / duration;
            if (t >= 1)
                break;
            yield return null;
        }

        animDone = true;
    }
    
    public void StartAnimation()
    {
        SetUpBar();

        if (foreground == null)
            Start();
        startTime = Time.time;
        foreground.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 0);

        // Any running animation is stopped first so that two coroutines never resize the same bar.
        if (activeCoroutine != null)
            StopCoroutine(activeCoroutine);
        activeCoroutine = StartCoroutine(Animate());
    }
}
