/*
 * Pulses a set of UI elements while the component is enabled: each frame a shared lerpTime
 * ping-pongs between 0 and 1. That value drives three effects at once: the scale of
 * objectsToScale, the outline width of textToScale, and the blend of the icon's Image colour
 * toward a highlight colour. The highlight colour is chosen by the current build index from
 * OnEnable. OnDisable resets the timer and puts scale, outline and icon colour back to their
 * resting values.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class ScaleAndHighlight : MonoBehaviour
{
    public GameObject[] objectsToScale;
    public TextMeshProUGUI[] textToScale;
    public GameObject iconToScaleAndHighlight;
    
    /// <summary>
    /// Indexed by the build index, so it needs an entry for each scene this component is used in.
    /// </summary>
    public Color[] highlightColours;

    /// <summary>
    /// Re-read every Update from the first text's colour, or white if there is no text; OnDisable
    /// restores the icon to it.
    /// </summary>
    private Color startingIconColour;
    float lerpTime = 0f;
    /// <summary>
    /// Direction of the ping-pong: false counts lerpTime up, true counts it down.
    /// </summary>
    bool timeFlag = false;
    Image iconImage;

    int currentBuildIndex;

    void Start()
    {
        if(iconToScaleAndHighlight != null)
        {
            iconImage = iconToScaleAndHighlight.GetComponent<Image>();
        }
    }

    void OnEnable()
    {
        // Cached here so the highlight colour follows the scene active when the component was
        // enabled.
        currentBuildIndex = SolriVioUtility.GetCurrentBuildIndex();
        lerpTime = 0f;
        timeFlag = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (textToScale.Length > 0)
            startingIconColour = textToScale[0].color;
        else
            startingIconColour = Color.white;

        // Direction flips only after lerpTime passes a bound, so it can overshoot slightly.
        // Mathf.Lerp clamps t to 0..1, so scale stays within 1 to 1.15 and outline within 0 to
        // 0.75.
        if (lerpTime > 1f)
        {
            timeFlag = true;
        }
        if (lerpTime < 0f)
        {
            timeFlag = false;
        }
        if (timeFlag == false) lerpTime += Time.deltaTime;
        else lerpTime -= Time.deltaTime;

        for (int i = 0; i < objectsToScale.Length; i++)
        {
            objectsToScale[i].transform.localScale = new Vector3(Mathf.Lerp(1f, 1.15f, lerpTime), Mathf.Lerp(1f, 1.15f, lerpTime), Mathf.Lerp(1f, 1.15f, lerpTime));
        }

        foreach (TextMeshProUGUI text in textToScale)
        {
            text.outlineColor = highlightColours[currentBuildIndex];
            text.outlineWidth = Mathf.Lerp(0f, 0.75f, lerpTime);

            // Toggles the text object off and on each frame after changing its outline settings.
            text.gameObject.SetActive(false);
            text.gameObject.SetActive(true);
        }

        if(iconImage != null)
            iconImage.color = Color.Lerp(startingIconColour, highlightColours[currentBuildIndex], lerpTime);
    }

    void OnDisable()
    {
        lerpTime = 0f;
        timeFlag = false;

        for (int i = 0; i < objectsToScale.Length; i++)
        {
            objectsToScale[i].transform.localScale = Vector3.one;
        }

        foreach (TextMeshProUGUI text in textToScale)
        {
            text.outlineColor = Color.black;
            text.outlineWidth = 0f;
        }

        if(iconImage != null)
            iconImage.color = startingIconColour;
    }
    
}
