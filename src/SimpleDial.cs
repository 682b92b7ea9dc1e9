/*
 * Drives a UI dial made of named child objects: a filled ring, optional backgrounds, single or
 * two-line numeric labels, a divider, a sprite, a centre dot and a loading spinner. Init finds and
 * caches those children when the object starts or is enabled. The first Update applies colours
 * picked by build index, sets which children are visible and can start the animation.
 * StartAnimation runs the Animate coroutine, which grows the ring fill and its colour toward
 * value/maxvalue over duration, writes the matching label text each frame, optionally spins the
 * dial, then sets animDone.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class SimpleDial : MonoBehaviour
{
    /// <summary>
    /// Target reading; the fill ends at value divided by maxvalue, with a maxvalue of 0 treated as
    /// 1 for the fill, colour and percentage.
    /// </summary>
    public float value = 0;                
    /// <summary>
    /// Seconds the fill stage takes; Animate divides elapsed time by this to get progress n from 0
    /// toward 1.
    /// </summary>
    public float duration = 1;          
    /// <summary>
    /// Seconds for the 360 degree Y-axis spin that follows the fill when spinAtEnd is set.
    /// </summary>
    public float spinDuration = 0.5f;      
    /// <summary>
    /// Appended after the number in the percentage, decrement and plain formats, but not in the
    /// fraction format.
    /// </summary>
    public string symbol = string.Empty;                 
    public float maxvalue = 10;         
    public Sprite spriteImage;          
    public bool autoStart = false;      
    public bool showAsPercentage;       
    public bool showAsDecrement;
    public bool showAsFraction;
    public bool showAsImage;            
    public bool showDualText;
    public bool showDivider;
    public bool spinAtEnd = true;       
    /// <summary>
    /// Used to build a fixed-point format string such as "F2", so 3.14159 shows as "3.14".
    /// </summary>
    public int decimalPoints;           
    /// <summary>
    /// Written to the bottom text of the two-line layout during first-frame setup; the numeric text
    /// only goes to the single and top labels.
    /// </summary>
    public string botTextOutput = string.Empty;         
    /// <summary>
    /// Set by OverrideText; while true, Animate leaves every label's text alone, and nothing in
    /// this class sets it back to false.
    /// </summary>
    private bool textOverwritten;
    /// <summary>
    /// Reference time for both animation stages; ResetDial and StartAnimation reset it, and Animate
    /// resets it again before the spin.
    /// </summary>
    public float startTime;                
    private Text textS;                 
    private Text textDT;                
    private Text textDB;                
    private TextMeshProUGUI textSTMP;                 
    private TextMeshProUGUI textDTTMP;                
    private TextMeshProUGUI textDBTMP;                
    private GameObject dividerObj;      
    private Transform centreTrans;      
    private Image foreground;    
    private Image background;     
    private Image backgroundShadow; 
    /// <summary>
    /// Makes the colour and visibility setup in Update run once; it is never set back to true, so
    /// the setup does not rerun after a re-enable.
    /// </summary>
    private bool firstFrame = true;
    /// <summary>
    /// -1 means no override; any other value is applied to the bottom text only during first-frame
    /// setup.
    /// </summary>
    private int bottomTextFontSize = -1;
    public bool animDone = false;
    public bool dotAnimatingWithRing = false;
    public bool loadingNeeded;
    /// <summary>
    /// Alpha used for the start colour; highAlpha is used for the colour reached at full scale.
    /// </summary>
    public float lowAlpha = 1f;
    public float highAlpha = 1f;
    /// <summary>
    /// Each colour array is indexed by currentBuildIndex, so each entry holds the colour to use for
    /// one build index.
    /// </summary>
    public ColourBank.ColourType[] lowColorType;
    public ColourBank.ColourType[] highColorType;
    public ColourBank.ColourType[] bgColorType;
    public float[] bgAlpha;
    /// <summary>
    /// Chooses the slot in the colour and alpha arrays; Update drops it to 0 when any array is too
    /// short for it.
    /// </summary>
    private int currentBuildIndex = SolriVioUtility.GetBuildIndex();
    private Color lowColor;
    private Color highColor;
    private Color bgColor;
    private Transform myTransform;
    private GameObject fgObject;
    private GameObject bgObject;
    private GameObject bgsObject;
    private GameObject txtSingleObject;
    private GameObject txtDualTopObject;
    private GameObject txtDualBotObject;
    private GameObject spriteDial;
    private GameObject loadingSpinner;
    /// <summary>
    /// Holds the running Animate coroutine so StartAnimation can stop it before starting a new one.
    /// </summary>
    private Coroutine animRoutine;
    public bool AnimDone => animDone;

    /// <summary>
    /// Init also runs from OnEnable, which Unity calls before Start on the first activation, so the
    /// lookups run twice then and again on every later enable.
    /// </summary>
    void Start() 
    {
        Init();
    }

    private void OnEnable() 
    {
        Init();        
    }

    /// <summary>
    /// Looks up children by exact name, so renaming a child in the hierarchy disconnects it. Each
    /// label looks for both a legacy Text and a TextMeshProUGUI component, and later code updates
    /// whichever one is present.
    /// </summary>
    private void Init()
    {
        fgObject = transform.Find("Foreground").gameObject;
        bgObject = transform.Find("Background") == null ? null : transform.Find("Background").gameObject;
        bgsObject = transform.Find("BackgroundShadow") == null ? null : transform.Find("BackgroundShadow").gameObject;
        txtSingleObject = transform.Find("TextSingle") == null ? null : transform.Find("TextSingle").gameObject;
        txtDualTopObject = transform.Find("TextDualTop") == null ? null : transform.Find("TextDualTop").gameObject;
        txtDualBotObject = transform.Find("TextDualBot") == null ? null : transform.Find("TextDualBot").gameObject;
        spriteDial = transform.Find("DialSprite") == null ? null : transform.Find("DialSprite").gameObject;
        dividerObj = transform.Find("Divider") == null ? null : transform.Find("Divider").gameObject;
        loadingSpinner = transform.Find("LoadingSpinner") == null ? null : transform.Find("LoadingSpinner").gameObject;
        centreTrans = transform.Find("Centre");

        //cache components
        background = bgObject != null ? bgObject.GetComponent<Image>() : null;
        backgroundShadow = bgsObject != null ? bgsObject.GetComponent<Image>() : null;
        foreground = fgObject != null ? fgObject.GetComponent<Image>() : null;
        textSTMP = txtSingleObject != null ? txtSingleObject.GetComponent<TextMeshProUGUI>() : null;
        textDTTMP = txtDualTopObject != null ? txtDualTopObject.GetComponent<TextMeshProUGUI>() : null;
        textDBTMP = txtDualBotObject != null ? txtDualBotObject.GetComponent<TextMeshProUGUI>() : null;

        textS = txtSingleObject != null ? txtSingleObject.GetComponent<Text>() : null;
        textDT = txtDualTopObject != null ? txtDualTopObject.GetComponent<Text>() : null;
        textDB = txtDualBotObject != null ? txtDualBotObject.GetComponent<Text>() : null;

        // Shows the spinner on each Init while loadingNeeded is set; StartAnimation hides it
        // again.
        if (loadingNeeded && loadingSpinner != null)
        {
            loadingSpinner.gameObject.SetActive(true);
        }
    }

    void Update()
    {             
        // Runs one-time setup on the first frame the Foreground child has been found, rather than
        // in Init, which also runs on every enable.
        if (firstFrame && fgObject != null)
        {

            // Falls back to index 0 when any colour array, or a non-empty bgAlpha array, has no
            // slot for the build index. For example, with index 2 and only two lowColorType
            // entries, index 0 is used for every array.
            if (currentBuildIndex > lowColorType.Length - 1 ||
                currentBuildIndex > highColorType.Length - 1 ||
                currentBuildIndex > bgColorType.Length - 1 ||
                (bgAlpha.Length != 0 && currentBuildIndex > bgAlpha.Length - 1))
            {
                Debug.LogWarning("CurrentBuildIndex Out Of Range; Setting To 0");
                currentBuildIndex = 0;
            }

            lowColor = SolriVioUtility.SetColorFromColorType(lowColorType[currentBuildIndex], lowAlpha);
            highColor = SolriVioUtility.SetColorFromColorType(highColorType[currentBuildIndex], highAlpha);

            // An empty bgAlpha array means the background colour is fully opaque.
            if (bgAlpha.Length != 0)
            {
                bgColor = SolriVioUtility.SetColorFromColorType(bgColorType[currentBuildIndex], bgAlpha[currentBuildIndex]);
            }
            else
            {
                bgColor = SolriVioUtility.SetColorFromColorType(bgColorType[currentBuildIndex], 1);
            }

            if(background != null)
            {
                background.color = bgColor;
            }

            if (backgroundShadow != null)
            {
                backgroundShadow.color = bgColor;
            }

            if (foreground != null)
            {
                foreground.color = lowColor;
            }

            // Copies the ring's current colour to the Dot child of Centre once, during setup;
            // Animate's later colour changes are not passed on to the dot.
            if (dotAnimatingWithRing && centreTrans != null)
            {
                centreTrans.Find("Dot").GetComponent<Image>().color = transform.Find("Foreground").GetComponent<Image>().color;        
            }            
            if (textSTMP != null)
            {
                textSTMP.color = lowColor;         
            }     
            if (textDTTMP != null)
            {
                textDTTMP.color = lowColor;         
            }            
            if (textDBTMP != null)
            {
                textDBTMP.color = lowColor;           
                textDBTMP.text = botTextOutput;                
            }            
            if(textS != null)
            {
                textS.color = lowColor;
            }            
            if (textDT != null)
            {
                textDT.color = lowColor;
            }
            if (textDB != null)
            {
                textDB.color = lowColor;
                textDB.text = botTextOutput;
            }
            if (dividerObj != null)
            {
                dividerObj.GetComponent<Image>().color = lowColor;
            }
            // Runs before myTransform is cached a few lines below, so StartAnimation skips its
            // rotation reset on this call; the spin stage only runs frames later, after the
            // assignment.
            if (autoStart)
            {
                StartAnimation();
            }
            // Visibility rules: the single label appears when neither dual text nor image mode is
            // set, dual labels and the divider only when image mode is off, and the sprite only in
            // image mode.
            if (txtSingleObject != null)
            {
                txtSingleObject.SetActive(!showDualText && !showAsImage);
            }
            if (txtDualTopObject != null)
            {
                txtDualTopObject.SetActive(showDualText && !showAsImage);
            }
            // The bottom label is shown or hidden only when it has a TextMeshPro component.
            if (txtDualBotObject != null && textDBTMP != null)
            {
                txtDualBotObject.SetActive(showDualText && !showAsImage);
                textDBTMP.text = botTextOutput;
            }
            if (dividerObj != null)
            {
                dividerObj.SetActive(showDivider && !showAsImage);
            }
            if (spriteDial != null)
            {
                spriteDial.SetActive(showAsImage);
                spriteDial.GetComponent<Image>().sprite = spriteImage;
            }
            myTransform = transform;

            firstFrame = false;

            // Applies a size from SetBottomTextSize, which therefore must be called before this
            // first-frame pass to have any effect.
            if (bottomTextFontSize != -1)
            {
                if (textDB != null)
                {
                    textDB.fontSize = bottomTextFontSize;
                }
                if (textDBTMP != null)
                {
                    textDBTMP.fontSize = bottomTextFontSize;
                }
            }

            // Moves the ring to just after the background in sibling order, so it draws directly
            // on top of it. A background that is already the last child is handled separately by
            // making the ring last.
            if(foreground != null && background != null)
            {
                int backgroundSiblingIndex = background.transform.GetSiblingIndex();

                if(backgroundSiblingIndex == transform.childCount-1)
                {
                    foreground.transform.SetAsLastSibling();
                }
                else
                {
                    foreground.transform.SetSiblingIndex(backgroundSiblingIndex + 1);
                }
            }
        }
        // Turns the centre around Z by the fill fraction so the dot follows the ring's leading
        // edge; a fill of 0.25 gives -90 degrees.
        if (dotAnimatingWithRing && centreTrans != null)
        {
            centreTrans.localRotation = Quaternion.Euler(new Vector3(0, 0, -foreground.fillAmount * 360));
        }
    }

    /// <summary>
    /// Empties the ring and restarts the timing. Because Animate reads startTime each frame,
    /// calling this while the fill stage runs restarts the fill from zero.
    /// </summary>
    public void ResetDial()
    {
        animDone = false;
        startTime = Time.time;
        if(foreground != null)
        {
            foreground.fillAmount = 0;
        }
    }

    /// <summary>
    /// Fill stage: n = elapsed time / duration, and the fill is (value/maxvalue) * n. For value 7,
    /// maxvalue 10 and duration 1, at 0.5 seconds the fill is 0.35. The loop ends when n reaches 1,
    /// so the last frame of the loop may fall short of the target, and the code after it writes
    /// exact final values.
    /// </summary>
    IEnumerator Animate()
    {
        animDone = false;
        while (true)
        {
            float n = (Time.time - startTime) / duration;
            if (n >= 1) break;
            if (foreground != null)
            {
                foreground.fillAmount = (value / (maxvalue == 0 ? 1 : maxvalue)) * n;
            }
            // Colour t uses the same fraction as the fill; Color.Lerp clamps t to 0..1, so a value
            // above maxvalue stays at highColor.
            Color col = Color.Lerp(lowColor, highColor, (value / (maxvalue == 0 ? 1 : maxvalue)) * n);
            if (textSTMP != null)
            {                
                textSTMP.color = col;
            }            
            if(textDTTMP != null)
            {
                textDTTMP.color = col;                
            }
            if (textDBTMP != null)
            {
                textDBTMP.color = col;
            }
            if (textS != null)
            {
                textS.color = col;
            }
            if (textDT != null)
            {
                textDT.color = col;
            }
            if (textDB != null)
            {
                textDB.color = col;
            }
            if (foreground != null)
            {
                foreground.color = col;                
            }
            if (!textOverwritten)
            {

                // The label formats are exclusive and checked in order: percentage, decrement,
                // fraction, plain number. Image mode writes no text only when none of the first
                // three is set.
                if (showAsPercentage)
                {
                    if (textSTMP != null)
                    {
                        // Percentage of full scale scaled by progress; for value 3, maxvalue 4 and
                        // n 0.5 this gives 37.5 before formatting.
                        textSTMP.text = ((value / (maxvalue == 0 ? 1 : maxvalue) * 100) * n).ToString("F" + decimalPoints.ToString()) + symbol;
                    }                    
                    if(textDTTMP != null)
                    {
                        textDTTMP.text = ((value / (maxvalue == 0 ? 1 : maxvalue) * 100) * n).ToString("F" + decimalPoints.ToString()) + symbol;                        
                    }
                    if (textS != null)
                    {
                        textS.text = ((value / (maxvalue == 0 ? 1 : maxvalue) * 100) * n).ToString("F" + decimalPoints.ToString()) + symbol;
                    }
                    if (textDT != null)
                    {
                        textDT.text = ((value / (maxvalue == 0 ? 1 : maxvalue) * 100) * n).ToString("F" + decimalPoints.ToString()) + symbol;
                    }
                }
                else if (showAsDecrement)
                {
                    if (textSTMP != null)
                    {
                        // Counts down from maxvalue; for maxvalue 10 and value 7 the label goes
                        // from 10 to 3.
                        textSTMP.text = ((maxvalue - (value * n)).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                    if (textDTTMP != null)
                    {
                        textDTTMP.text = ((maxvalue - (value * n)).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                    if (textS != null)
                    {
                        textS.text = ((maxvalue - (value * n)).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                    if (textDT != null)
                    {
                        textDT.text = ((maxvalue - (value * n)).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                }
                else if (showAsFraction)
                {
                    if (textSTMP != null)
                    {
                        // The numerator grows with progress while the denominator shows maxvalue
                        // unchanged, including 0, with default formatting.
                        textSTMP.text = ((value * n).ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                    }
                    if (textDTTMP != null)
                    {
                        textDTTMP.text = ((value * n).ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                    }
                    if (textS != null)
                    {
                        textS.text = ((value * n).ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                    }
                    if (textDT != null)
                    {
                        textDT.text = ((value * n).ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                    }
                }
                else if (!showAsImage)
                {
                    if (textSTMP != null)
                    {
                        textSTMP.text = ((value * n).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                    if (textDTTMP != null)
                    {
                        textDTTMP.text = ((value * n).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                    if (textS != null)
                    {
                        textS.text = ((value * n).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                    if (textDT != null)
                    {
                        textDT.text = ((value * n).ToString("F" + decimalPoints.ToString()) + symbol);
                    }
                }
            }
            yield return null;
        }
        // Writes the exact end-state text, because the loop stops before n reaches 1.
        if (!textOverwritten)
        {
            if (showAsPercentage)
            {
                if (textSTMP != null)
                {
                    textSTMP.text = ((value / (maxvalue == 0 ? 1 : maxvalue)) * 100).ToString("F" + decimalPoints.ToString()) + symbol;
                }
                if (textDTTMP != null)
                {
                    textDTTMP.text = ((value / (maxvalue == 0 ? 1 : maxvalue)) * 100).ToString("F" + decimalPoints.ToString()) + symbol;
                }
                if (textS != null)
                {
                    textS.text = ((value / (maxvalue == 0 ? 1 : maxvalue)) * 100).ToString("F" + decimalPoints.ToString()) + symbol;
                }
                if (textDT != null)
                {
                    textDT.text = ((value / (maxvalue == 0 ? 1 : maxvalue)) * 100).ToString("F" + decimalPoints.ToString()) + symbol;
                }
            }
            else if (showAsDecrement)
            {
                if (textSTMP != null)
                {
                    textSTMP.text = ((maxvalue - value).ToString("F" + decimalPoints.ToString()) + symbol);
                }
                if (textDTTMP != null)
                {
                    textDTTMP.text = ((maxvalue - value).ToString("F" + decimalPoints.ToString()) + symbol);
                }
                if (textS != null)
                {
                    textS.text = ((maxvalue - value).ToString("F" + decimalPoints.ToString()) + symbol);
                }
                if (textDT != null)
                {
                    textDT.text = ((maxvalue - value).ToString("F" + decimalPoints.ToString()) + symbol);
                }
            }
            else if (showAsFraction)
            {
                if (textSTMP != null)
                {
                    textSTMP.text = (value.ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                }
                if (textDTTMP != null)
                {
                    textDTTMP.text = (value.ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                }
                if (textS != null)
                {
                    textS.text = (value.ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                }
                if (textDT != null)
                {
                    textDT.text = (value.ToString("F" + decimalPoints.ToString()) + "/" + maxvalue.ToString());
                }
            }
            else if (!showAsImage)
            {
                if (textSTMP != null)
                {
                    textSTMP.text = (value.ToString("F" + decimalPoints.ToString()) + symbol);
                }
                if (textDTTMP != null)
                {
                    textDTTMP.text = (value.ToString("F" + decimalPoints.ToString()) + symbol);
                }
                if (textS != null)
                {
                    textS.text = (value.ToString("F" + decimalPoints.ToString()) + symbol);
                }
                if (textDT != null)
                {
                    textDT.text = (value.ToString("F" + decimalPoints.ToString()) + symbol);
                }
            }
        }
        if(foreground != null)
        {
            // Sets the exact final fill, value/maxvalue, with the same 0-to-1 substitution for
            // maxvalue.
            foreground.fillAmount = (value / (maxvalue == 0 ? 1 : maxvalue));
        }
        
        // Reusing startTime restarts the clock for the spin stage.
        startTime = Time.time;
        if (spinAtEnd)
        {
            while (true)
            {
                float n = (Time.time - startTime) / spinDuration;
                if (n >= 1) break;
                if(myTransform != null)
                {

                    // A full turn around the Y axis over spinDuration; the rotation is set back to
                    // zero once the loop ends.
                    myTransform.localRotation = Quaternion.Euler(new Vector3(0, 360 * n, 0));
                }
                yield return null;
            }
        }

        if(myTransform != null)
        {
            myTransform.localRotation = Quaternion.Euler(Vector3.zero);
        }

        // Set only after the fill and any spin have finished, and read through AnimDone.
        animDone = true;
    }

    /// <summary>
    /// Resets the fill and rotation, then starts a fresh Animate coroutine. Any earlier coroutine
    /// is stopped first so only one writes the ring at a time.
    /// </summary>
    public void StartAnimation()
    {
        if (loadingSpinner != null)
        {
            loadingSpinner.SetActive(false);
        }

        if (foreground != null)
        {   
            // Animate measures progress from startTime, so resetting it here makes the fill start
            // from zero.
            startTime = Time.time;
            foreground.fillAmount = 0f;
        }
        
        if(myTransform != null)
        {
            myTransform.localRotation = Quaternion.Euler(Vector3.zero);
        }        

        // Coroutines cannot start on an inactive object; in that case only the reset above takes
        // place.
        if (gameObject.activeInHierarchy)
        {
            if (animRoutine != null)
            {
                StopCoroutine(animRoutine);
            }
            animRoutine = StartCoroutine(Animate());
        }
    }

    /// <summary>
    /// Stores a size that is applied only during the first-frame setup in Update.
    /// </summary>
    public void SetBottomTextSize(int _fontSize)
    {
        bottomTextFontSize = _fontSize;
    }

    /// <summary>
    /// Sets the fill directly, bypassing the animation; a running Animate coroutine overwrites it
    /// on its next frame.
    /// </summary>
    public void SetFillAmount(float percent)
    {

        if (foreground != null)
        {
            foreground.fillAmount = percent;
        }

    }

    /// <summary>
    /// Writes the same text to the single and top labels in both component types, and disables
    /// Animate's text updates from then on. A font size of -1, the default, leaves font sizes
    /// unchanged.
    /// </summary>
    public void OverrideText(string _text, int _fontSize = -1)
    {
        textOverwritten = true;

        if (textSTMP != null)
        {
            textSTMP.text = _text;
            if (_fontSize != -1)
            {
                textSTMP.fontSize = _fontSize;
            }
        }
        if (textDTTMP != null)
        {
            textDTTMP.text = _text;
            if (_fontSize != -1)
            {
                textDTTMP.fontSize = _fontSize;
            }
        }
        if (textS != null)
        {
            textS.text = _text;
            if (_fontSize != -1)
            {
                textS.fontSize = _fontSize;
            }
        }
        if (textDT != null)
        {
            textDT.text = _text;
            if (_fontSize != -1)
            {
                textDT.fontSize = _fontSize;
            }
        }
    }
}
