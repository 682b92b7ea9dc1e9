/*
 * Draws one horizontal results row with initial, latest and best bars, a number label, a target
 * band and a star, and sizes them from the row's own RectTransform every frame. Callers store end
 * values through SetBar, SetTarget and SetTargetStarOn, then run AnimateBar as a coroutine.
 * AnimateBar starts one AnimateBarProcess per bar, and each one eases its working value from 1 to
 * the stored value while Update redraws widths from those working values. When the best bar
 * finishes, the target band can fade in, and the star then pulses if it was switched on.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultsBar : MonoBehaviour
{
    public enum ResultsBarType
    {
        INITIAL,
        LATEST,
        BEST,
        TARGET,
        BACKING
    }

    // General
    public TextMeshProUGUI resultsBarTitle;

    // Bars
    public Transform barBacking;
    public Transform initialBar;
    public Transform latestBar;
    public Transform bestBar;
    public Transform numberBar;
    public Transform targetBar;
    public Transform star;
    public Transform subcategoryAccessButton;

    /// <summary>
    /// Update sets the minimum widths of these areas to 25%, 70% and 5% of the row width.
    /// </summary>
    public LayoutElement titleArea;
    public LayoutElement barValuesArea;
    public LayoutElement starArea;

    // Colours
    public Color starColour;

    // Heights
    const float HEIGHT_FACTOR_NORMAL = 0.68f;
    /// <summary>
    /// Bars use 68% of the value area's height and the target band 90%, so the band reaches above
    /// and below the bars.
    /// </summary>
    const float HEIGHT_FACTOR_TARGET = 0.9f;

    // Bar Sizes
    private float minBarWidth;

    // Storage
    private float initialValue = 1;
    /// <summary>
    /// With initialValue above, these are the end values set by SetBar, read as percentages of the
    /// usable width; AnimateBar compares them to decide which bars to hide.
    /// </summary>
    private float latestValue = 1;
    private float bestValue = 1;

    /// <summary>
    /// Update draws from these values every frame; the coroutines move them from 1 toward the
    /// stored values, so they start at 1.
    /// </summary>
    private float workingInitialValue = 1;
    private float workingLatestValue = 1;
    private float workingBestValue = 1;

    /// <summary>
    /// Target band edges in percent, capped at 100 by SetTarget; the band fades in only when both
    /// are above zero.
    /// </summary>
    private float lowTarget = 0;
    private float highTarget = 0;
    private bool targetStarOn = false;

    // Start is called before the first frame update
    void Start()
    {
        // Zero the target band's alpha so it stays hidden until AnimateTargetIn fades it in.
        targetBar.GetComponent<Image>().color = new Color(targetBar.GetComponent<Image>().color.r, targetBar.GetComponent<Image>().color.g, targetBar.GetComponent<Image>().color.b, 0);
    }

    private void Update()
    {
        // With a row 800 wide, the three areas get minimum widths of 200, 560 and 40, and
        // minBarWidth becomes 22.4, so no bar is drawn narrower than 4% of the value area.
        float baseObjectWidth = GetComponent<RectTransform>().sizeDelta.x;
        titleArea.minWidth = baseObjectWidth * 0.25f;
        barValuesArea.minWidth = baseObjectWidth * 0.7f;
        starArea.minWidth = baseObjectWidth * 0.05f;

        // Work out minBarWidth
        minBarWidth = barValuesArea.minWidth * 0.04f;

        // Set Bar widths
        SetBarWidthAndHeights();

        // Star sizes
        Vector2 starValues = starArea.GetComponent<RectTransform>().sizeDelta;
        // The star is sized to 60% of its area's smaller side and kept square; a 40 by 30 area
        // gives an 18 by 18 star.
        float starAreaWidth = Mathf.Min(starValues.x, starValues.y);
        star.GetComponent<RectTransform>().sizeDelta = new Vector2(starAreaWidth - (starAreaWidth * 0.4f),
                                                                   starAreaWidth - (starAreaWidth * 0.4f));
    }

    private void SetBarWidthAndHeights()
    {
        // The usable width is the value area width less 0.75%; a 400-wide area gives 397.
        Vector2 values = barValuesArea.GetComponent<RectTransform>().sizeDelta;
        float chartMaximumValue = 100.0f;

        // Backing
        float widthValue = Mathf.Clamp((values.x - (values.x * 0.0075f)) * chartMaximumValue, minBarWidth, values.x - (values.x * 0.0075f));
        barBacking.GetComponent<RectTransform>().sizeDelta = new Vector2(widthValue, values.y * HEIGHT_FACTOR_NORMAL);
        barBacking.localPosition = new Vector3(barBacking.localPosition.x, barBacking.localPosition.y, 0);

        // Initial
        chartMaximumValue = workingInitialValue > 100 ? 100 / 100.0f : workingInitialValue / 100.0f;
        widthValue = Mathf.Clamp((values.x - (values.x * 0.0075f)) * chartMaximumValue, minBarWidth, values.x - (values.x * 0.0075f));
        initialBar.GetComponent<RectTransform>().sizeDelta = new Vector2(widthValue, values.y * HEIGHT_FACTOR_NORMAL);
        initialBar.localPosition = new Vector3(initialBar.localPosition.x, initialBar.localPosition.y, 0);

        // Latest
        chartMaximumValue = workingLatestValue > 100 ? 100 / 100.0f : workingLatestValue / 100.0f;
        widthValue = Mathf.Clamp((values.x - (values.x * 0.0075f)) * chartMaximumValue, minBarWidth, values.x - (values.x * 0.0075f));
        latestBar.GetComponent<RectTransform>().sizeDelta = new Vector2(widthValue, values.y * HEIGHT_FACTOR_NORMAL);
        latestBar.localPosition = new Vector3(latestBar.localPosition.x, latestBar.localPosition.y, 0);

        // Best
        chartMaximumValue = workingBestValue > 100 ? 100 / 100.0f : workingBestValue / 100.0f;
        widthValue = Mathf.Clamp((values.x - (values.x * 0.0075f)) * chartMaximumValue, minBarWidth, values.x - (values.x * 0.0075f));
        bestBar.GetComponent<RectTransform>().sizeDelta = new Vector2(widthValue, values.y * HEIGHT_FACTOR_NORMAL);
        bestBar.localPosition = new Vector3(bestBar.localPosition.x, bestBar.localPosition.y, 0);
        // The number bar copies the best bar's width and shows the working best value truncated to
        // an integer, so its label counts up while the bar animates.
        numberBar.GetComponent<RectTransform>().sizeDelta = new Vector2(widthValue, values.y * HEIGHT_FACTOR_NORMAL);
        numberBar.localPosition = new Vector3(numberBar.localPosition.x, numberBar.localPosition.y, 0);
        numberBar.Find("BarNumber").GetComponent<TextMeshProUGUI>().text = ((int)workingBestValue).ToString();
            
        // Target
        float localLowTarget = lowTarget / 100;
        float localHighTarget = (highTarget - lowTarget) / 100;

        float targetWidthValue = Mathf.Clamp((values.x - (values.x * 0.0075f)) * localHighTarget, 0, values.x - (values.x * 0.0075f));

        targetBar.localPosition = new Vector3((values.x - (values.x * 0.0075f)) * localLowTarget, targetBar.localPosition.y, targetBar.localPosition.z);
        targetBar.GetComponent<RectTransform>().sizeDelta = new Vector2(targetWidthValue, values.y * HEIGHT_FACTOR_TARGET);
    }

    /// <summary>
    /// Only INITIAL, LATEST and BEST store a value; TARGET and BACKING change nothing.
    /// </summary>
    public void SetBar(ResultsBarType barResultsType, float barValue)
    {
        switch (barResultsType)
        {
            case ResultsBarType.INITIAL:
                initialValue = barValue;
                break;
            case ResultsBarType.LATEST:
                latestValue = barValue;
                break;
            case ResultsBarType.BEST:
                bestValue = barValue;
                break;
        }

        // If the latest is below or equal to the the initial values, then user had same score or did worse than the previous time
        // so in this case latest will == initial value
        if (barResultsType == ResultsBarType.LATEST)
        {
            // This reads initialValue, so INITIAL has to be set before LATEST; a latest of 30 with
            // an initial of 40 becomes 40.
            if ((latestValue < initialValue) ||
                Mathf.Approximately(initialValue, latestValue))
            {
                latestValue = initialValue;
            }
        }
    }

    public void TurnOffTargetBarAreas()
    {
        targetBar.gameObject.SetActive(false);
        star.gameObject.SetActive(false);
    }

    public void SetTarget(float _lowTarget, float _highTarget)
    {
        lowTarget = (_lowTarget > 100) ? 100 : _lowTarget;
        highTarget = (_highTarget > 100) ? 100 : _highTarget;
    }

    public void SetTargetStarOn(bool _targetStarOn)
    {
        targetStarOn = _targetStarOn;
    }

    /// <summary>
    /// Must run as a coroutine; it waits for two end-of-frame points before comparing the stored
    /// values.
    /// </summary>
    public IEnumerator AnimateBar()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // A bar equal to another is hidden: latest when it matches initial, and best when it
        // matches latest or initial. Hidden bars still get their working values animated.
        if (Mathf.Approximately(latestValue, initialValue))
        {
            latestBar.gameObject.SetActive(false);
        }

        if (Mathf.Approximately(latestValue, bestValue))
        {
            bestBar.gameObject.SetActive(false);
        }

        if (Mathf.Approximately(bestValue, initialValue))
        {
            bestBar.gameObject.SetActive(false);
        }

        // The three coroutines run side by side, and each writes only its own working value.
        StartCoroutine(AnimateBarProcess(initialBar, ResultsBarType.INITIAL, initialValue));
        StartCoroutine(AnimateBarProcess(latestBar, ResultsBarType.LATEST, latestValue));
        StartCoroutine(AnimateBarProcess(bestBar, ResultsBarType.BEST, bestValue));
    }

    public IEnumerator AnimateBarProcess(Transform bar, ResultsBarType barResultsType, float barValueTo, float speed = 1.0f)
    {
        // Reset the target band's alpha at the start of every bar, so a replayed animation fades
        // the band in again.
        targetBar.GetComponent<Image>().color = new Color(targetBar.GetComponent<Image>().color.r, targetBar.GetComponent<Image>().color.g, targetBar.GetComponent<Image>().color.b, 0);

        bool isNear = false;
        float timer = 0.0f;

        while (isNear == false)
        {
            // SmoothStep clamps its fraction, so at speed 1 the value eases from 1 to the target
            // over about one second of smoothed frame time, and the loop stops once the timer
            // passes 1.
            timer += Time.smoothDeltaTime * speed;

            if (barResultsType == ResultsBarType.INITIAL)
            {
                workingInitialValue = Mathf.SmoothStep(1, barValueTo, timer);
            }

            if (barResultsType == ResultsBarType.LATEST)
            {
                workingLatestValue = Mathf.SmoothStep(1, barValueTo, timer);
            }

            if (barResultsType == ResultsBarType.BEST)
            {
                workingBestValue = Mathf.SmoothStep(1, barValueTo, timer);
            }

            isNear = (timer > 1.0f);

            yield return null;
        }

        if (barResultsType == ResultsBarType.INITIAL)
        {
            workingInitialValue = barValueTo;
        }

        if (barResultsType == ResultsBarType.LATEST)
        {
            workingLatestValue = barValueTo;
        }

        if (barResultsType == ResultsBarType.BEST)
        {
            workingBestValue = barValueTo;
        }

        // Only the best bar's finish starts the target fade, and only when both targets are
        // positive and MCP.userInfo.simplifiedInsightRequired is false.
        if ((barResultsType == ResultsBarType.BEST) && (lowTarget > 0) && (highTarget > 0) && (MCP.userInfo.simplifiedInsightRequired == false))
        {
            StartCoroutine(AnimateTargetIn(speed));
        }
    }

    public IEnumerator AnimateTargetIn(float speed = 1.0f)
    {
        bool isNear = false;
        float timer = 0.0f;

        while (isNear == false)
        {
            timer += Time.smoothDeltaTime * speed;

            // Fade the alpha from 0 to 1 and keep the image's colour channels.
            targetBar.GetComponent<Image>().color = new Color(targetBar.GetComponent<Image>().color.r, targetBar.GetComponent<Image>().color.g, targetBar.GetComponent<Image>().color.b, Mathf.SmoothStep(0, 1, timer));

            isNear = (timer > 1.0f);

            yield return null;
        }

        targetBar.GetComponent<Image>().color = new Color(targetBar.GetComponent<Image>().color.r, targetBar.GetComponent<Image>().color.g, targetBar.GetComponent<Image>().color.b, 1);

        // The star pulse runs at speed 3, so each of its three phases takes about a third of a
        // second.
        if (targetStarOn)
        {
            StartCoroutine(AnimateStar(3.0f));
        }
    }

    /// <summary>
    /// Three eased phases: the star grows from 0 to 1, swells to 1.2, then settles back to 1.
    /// Inside the loops the two-argument Vector3 sets the z scale to 0, and the assignment after
    /// each loop puts z back to 1.
    /// </summary>
    public IEnumerator AnimateStar(float speed = 1.0f)
    {
        bool isNear = false;
        float timer = 0.0f;

        while (isNear == false)
        {
            timer += Time.smoothDeltaTime * speed;

            star.localScale = new Vector3(Mathf.SmoothStep(0, 1, timer), Mathf.SmoothStep(0, 1, timer));

            isNear = (timer > 1.0f);

            yield return null;
        }

        star.localScale = Vector3.one;
        isNear = false;
        timer = 0.0f;

        while (isNear == false)
        {
            timer += Time.smoothDeltaTime * speed;

            star.localScale = new Vector3(Mathf.SmoothStep(1, 1.2f, timer), Mathf.SmoothStep(1, 1.2f, timer));

            isNear = (timer > 1.0f);

            yield return null;
        }

        star.localScale = new Vector3(1.2f, 1.2f, 1);
        isNear = false;
        timer = 0.0f;

        while (isNear == false)
        {
            timer += Time.smoothDeltaTime * speed;

            star.localScale = new Vector3(Mathf.SmoothStep(1.2f, 1, timer), Mathf.SmoothStep(1.2f, 1, timer));

            isNear = (timer > 1.0f);

            yield return null;
        }

        star.localScale = Vector3.one;
    }
}
