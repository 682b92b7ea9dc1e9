/*
 * Runs a looping, self-playing demo of an attention task: a hand image moves to a grid answer
 * button, presses it, hides, and the next trial's text appears in a grid cell. Update drives
 * everything each frame, and only advances the hand's state machine (Moving, ClickDown, ClickUp,
 * Idle) while playing is true; otherwise it shows the pause overlay. The demo has two phases,
 * Letters then Numbers, each with four trials that wrap around, and NextScreen and PrevScreen
 * switch between them. Canvas visibility and audio are tied to InsightManager.Instance reporting
 * screen index 3.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DemoAttentionAssessment : MonoBehaviour, IDemoInsightAssessment
{
    private enum DemoState
    {
        Letters,
        Numbers
    }

    private enum TrialState
    {
        Moving,
        ClickDown,
        ClickUp,
        Idle
    }

    public GameObject topLeftGridImageObj;
    public GameObject topRightGridImageObj;
    public GameObject bottomLeftGridImageObj;
    public GameObject bottomRightGridImageObj;

    /// <summary>
    /// Click marker objects created at each press, kept so TogglePause can destroy them.
    /// </summary>
    private List<GameObject> clickObjs;

    public Image topLeftButtonImage;
    public TextMeshProUGUI topLeftButtonText;
    public Image topRightButtonImage;
    public TextMeshProUGUI topRightButtonText;
    public Image bottomLeftButtonImage;
    public TextMeshProUGUI bottomLeftButtonText;
    public Image bottomRightButtonImage;
    public TextMeshProUGUI bottomRightButtonText;
    public GameObject handImageObj;
    public GameObject pauseOverlay;
    public Image pauseIcon;
    public GameObject pauseText;
    public GameObject localCanvas;

    public GameObject debugListener;

    /// <summary>
    /// Indexed by currentBuildIndex, so it needs an entry at every build index GetBuildIndex can
    /// return.
    /// </summary>
    public ColourBank.ColourType[] highlightedColor;

    /// <summary>
    /// Records whether the canvas has been registered with InsightManager; while false, Update
    /// keeps retrying the registration each frame.
    /// </summary>
    private bool cameraLoaded;

    /// <summary>
    /// Phase durations in seconds: 1s travelling to the button, 1s for the press (split 0.25s down
    /// and 0.75s up), then 2s idle. One trial therefore takes about 4s, rounded up to whole frames.
    /// </summary>
    float handMoveInterval = 1f;
    float handClickInterval = 1f;
    float trialInterval = 2f;

    /// <summary>
    /// Replaced in Start by the overlay's authored alpha, so unpausing hides it at alpha 0 and
    /// pausing restores that exact alpha.
    /// </summary>
    float startAlpha = 1f;
    /// <summary>
    /// Starts false, so the demo opens paused with the overlay shown until TogglePause is called.
    /// </summary>
    bool playing;
    DemoState demoState;
    TrialState trialState;
    /// <summary>
    /// Time accumulated in the current Moving, Click or Idle phase. Each phase resets its own timer
    /// when it hands over.
    /// </summary>
    float handMoveTimer;
    float handClickTimer;
    float trialTimer;

    GameObject clickPrefab;

    /// <summary>
    /// Local-space positions under the hand's parent. Each trial interpolates from
    /// handStartPosition to the entry at currentTrialNumber.
    /// </summary>
    Vector3 handStartPosition;
    List<Vector3> letterHandPosition;
    List<Vector3> numberHandPosition;

    /// <summary>
    /// Field initialiser, evaluated once when the component is constructed, not per frame.
    /// </summary>
    int currentBuildIndex = SolriVioUtility.GetBuildIndex();
    int currentTrialNumber;
    /// <summary>
    /// Cell codes: 1 is top left, 2 top right, 3 bottom left, 4 bottom right. ProcessingIdle reads
    /// the entry for the new trial to decide which grid cell gets that trial's string.
    /// </summary>
    List<int> letterPositions; // grid conversion
    List<int> numberPositions; // grid conversion
    List<string> letterStrings;
    List<string> numberStrings;

    // Start is called before the first frame update
    void Start()
    {
        // Must exist before any press adds to it or TogglePause iterates it.
        clickObjs = new List<GameObject>();

        localCanvas.AddComponent<MainCameraSetter>();

        clickPrefab = Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset as GameObject;

        // The four hand targets: o and q share x -63, p and r share x 105, with o/p on the upper
        // row (y -128) and q/r on the lower row (y -180).
        handStartPosition = new Vector3(50f, -150f, 0f);

        Vector3 o = new Vector3(-63f, -128f, 0f);
        Vector3 p = new Vector3(105f, -128f, 0f);
        Vector3 q = new Vector3(-63f, -180f, 0f);
        Vector3 r = new Vector3(105f, -180f, 0f);

        // Letters trials go left, right, right, left, and Numbers alternate left, right, matching
        // the index order of the position lists below.
        letterHandPosition = new List<Vector3> { o, p, p, o };
        numberHandPosition = new List<Vector3> { q, r, q, r };

        letterStrings = new List<string> { "O3", "V4", "P5", "A9" };
        numberStrings = new List<string> { "E8", "M1", "U6", "I1" };

        letterPositions = new List<int> { 1, 2, 1, 2 }; // number here is the position gameObj should be placed.
        numberPositions = new List<int> { 3, 4, 3, 4 };

        // When the manager already exists, the canvas is registered and hidden here; Update later
        // shows it once the manager's screen index is 3.
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                InsightManager.Instance.demoCanvas = localCanvas;

                localCanvas.SetActive(false);
            }
        }

        // Clears all four cells, then shows trial 0 (currentTrialNumber is still 0) in the
        // top-left cell, matching letterPositions[0] == 1.
        topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
        topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
        bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
        bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;

        topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = letterStrings[currentTrialNumber];

        startAlpha = pauseOverlay.GetComponent<Image>().color.a; // initialise starting alpha of pauseOverlay
    }

    /// <summary>
    /// Sets cameraLoaded true and plays the first instruction only when a main camera and the
    /// manager exist and the screen index is 3. If the manager exists but the index differs,
    /// cameraLoaded keeps its previous value.
    /// </summary>
    public void OnEnable()
    {
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                if (InsightManager.Instance.currentScreenIndex == 3)
                {
                    cameraLoaded = true;

                    InsightManager.Instance.PlayAudioInstruction("attentionInstruction1");
                }
            }
            else
            {
                cameraLoaded = false;
            }
        }
        else
        {
            cameraLoaded = false;
        }
    }

    /// <summary>
    /// Restarts the current trial's timing and makes the hand visible again after Idle hid it. It
    /// does not move the hand; MoveHand places it from handStartPosition on the next playing frame.
    /// </summary>
    void ResetHand()
    {
        handMoveTimer = 0f;
        handClickTimer = 0f;
        trialTimer = 0f;
        trialState = TrialState.Moving;
        handImageObj.SetActive(true);
    }

    // this one has its own hand.
    void ProcessHand()
    {
        // ClickDown and ClickUp share one handler, which itself branches on the sub-state.
        switch (trialState)
        {
            case TrialState.Moving:
                MoveHand();
                break;
            case TrialState.ClickDown:
            case TrialState.ClickUp:
                ProcessingClicking();
                break;
            case TrialState.Idle:
                ProcessingIdle();
                break;
        }
    }

    void MoveHand()
    {
        // t stays 1 on the frame the interval is exceeded, so the hand lands exactly on its target
        // instead of overshooting. Example: at 0.5s, t = 0.5 / 1 = 0.5, which puts the hand
        // halfway along.
        handMoveTimer += Time.deltaTime;

        float t = 1f;

        // Runs once per trial, because the state leaves Moving here; the highlight and click
        // marker are created only on that frame.
        if (handMoveTimer > handMoveInterval)
        {
            trialState = TrialState.ClickDown;

            handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1f); // mocking the click animation

            // Set highlight of the clicked button in here.
            if (demoState == DemoState.Letters)
            {
                // Letters trials 0 and 3 light the top-left button and trials 1 and 2 the
                // top-right one, following the hand's x in letterHandPosition.
                if (currentTrialNumber == 0 || currentTrialNumber == 3)
                {
                    topLeftButtonImage.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    topLeftButtonText.color = Color.white;
                }
                else
                {
                    topRightButtonImage.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    topRightButtonText.color = Color.white;
                }
            }
            else
            {
                // Numbers trials 0 and 2 light the bottom-right button and trials 1 and 3 the
                // bottom-left one.
                if (currentTrialNumber == 0 || currentTrialNumber == 2)
                {
                    bottomRightButtonImage.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    bottomRightButtonText.color = Color.white;
                }
                else
                {
                    bottomLeftButtonImage.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    bottomLeftButtonText.color = Color.white;
                }
            }

            // The marker is parented under the canvas child "MainGame" and placed just up and
            // right of the hand, offset by 2.5% of its rect. Example: a 100×100 rect shifts it by
            // 2.5 units on each axis.
            GameObject clickObj = Instantiate(clickPrefab);
            clickObj.transform.SetParent(localCanvas.transform.Find("MainGame"));

            Vector3 pos = handImageObj.transform.position;
            pos.x += (handImageObj.GetComponent<RectTransform>().rect.width * 0.025f);
            pos.y += (handImageObj.GetComponent<RectTransform>().rect.height * 0.025f);
            clickObj.transform.position = pos;
            clickObjs.Add(clickObj);
        }
        else
        {
            t = handMoveTimer / handMoveInterval;
        }

        Vector3 newPos = Vector3.zero;

        if (demoState == DemoState.Letters)
        {
            newPos = letterHandPosition[currentTrialNumber];
            // Only the Letters branch keeps the hand's current z. In the Numbers branch z comes
            // from the list (0).
            newPos.z = handImageObj.transform.localPosition.z;
        }
        else
        {
            newPos = numberHandPosition[currentTrialNumber];
        }

        Vector3 position = Vector3.Lerp(handStartPosition, newPos, t);
        handImageObj.transform.localPosition = position;
    }

    private void ProcessingClicking()
    {
        handClickTimer += Time.deltaTime;

        // After 0.25s the press releases: scale returns to 1 and the button flips to white with
        // coloured text, the same look ResetHighlight sets. The timer then restarts for the 0.75s
        // release phase.
        if (trialState == TrialState.ClickDown)
        {
            if (handClickTimer > (handClickInterval * 0.25f))
            {
                trialState = TrialState.ClickUp;

                handImageObj.transform.localScale = Vector3.one; // mocking the click animation

                handClickTimer = 0f;

                if (demoState == DemoState.Letters)
                {
                    if (currentTrialNumber == 0 || currentTrialNumber == 3)
                    {
                        topLeftButtonImage.color = Color.white;
                        topLeftButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    }
                    else
                    {
                        topRightButtonImage.color = Color.white;
                        topRightButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    }
                }
                else
                {
                    if (currentTrialNumber == 0 || currentTrialNumber == 2)
                    {
                        bottomRightButtonImage.color = Color.white;
                        bottomRightButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    }
                    else
                    {
                        bottomLeftButtonImage.color = Color.white;
                        bottomLeftButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
                    }
                }
            }
        }
        else if (trialState == TrialState.ClickUp)
        {
            // Timed from the reset above, so release lasts handClickInterval × 0.75 after the 0.25
            // press, 1s in total.
            if (handClickTimer > (handClickInterval * 0.75f))
            {
                trialState = TrialState.Idle;

                handImageObj.SetActive(false);

                handClickTimer = 0f;
            }
        }
    }

    private void ProcessingIdle()
    {
        trialTimer += Time.deltaTime;

        // After 2s idle, the next trial starts. The index wraps at the active list's length, so 3
        // goes back to 0.
        if (trialTimer > trialInterval)
        {
            ResetHand();

            handImageObj.transform.localPosition = handStartPosition;
            trialState = TrialState.Moving;

            trialTimer = 0f;

            currentTrialNumber++;
            if (currentTrialNumber >= (demoState == DemoState.Letters ? letterHandPosition.Count : numberHandPosition.Count))
            {
                currentTrialNumber = 0;
            }

            if (demoState == DemoState.Letters)
            {
                // Each branch blanks all four cells first, so only the new trial's cell shows
                // text. Example: Letters trial 1 has letterPositions[1] == 2, so "V4" goes to the
                // top-right cell.
                if (letterPositions[currentTrialNumber] == 1) // top left
                {
                    topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
                    bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;

                    topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = letterStrings[currentTrialNumber];
                }
                else
                {
                    topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
                    bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;

                    topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = letterStrings[currentTrialNumber];
                }
            }
            else if (demoState == DemoState.Numbers)
            {
                // Example: Numbers trial 2 has numberPositions[2] == 3, so "U6" goes to the
                // bottom-left cell, while trials 1 and 3 use bottom right.
                if (numberPositions[currentTrialNumber] == 3) // bottom left
                {
                    topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
                    bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;

                    bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = numberStrings[currentTrialNumber];
                }
                else
                {
                    topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                    bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
                    bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;

                    bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = numberStrings[currentTrialNumber];
                }
            }
        }
    }

    void Update()
    {
        // Registration is retried here for managers that appear after Start and OnEnable. It also
        // shows the canvas whenever it is inactive and the screen index is 3. That second check
        // reads InsightManager.Instance directly.
        if (Camera.main != null)
        {
            if (!cameraLoaded)
            {
                if (InsightManager.Instance != null)
                {
                    cameraLoaded = true;

                    InsightManager.Instance.demoCanvas = localCanvas;

                    if (InsightManager.Instance.currentScreenIndex == 3)
                    {
                        InsightManager.Instance.PlayAudioInstruction("attentionInstruction1");
                    }

                    localCanvas.SetActive(false);
                }
            }

            if (!localCanvas.activeInHierarchy)
            {
                if (InsightManager.Instance.currentScreenIndex == 3)
                {
                    localCanvas.SetActive(true);
                }
            }
        }

        // if we are playing, run update function, else, do nothing.
        if (playing)
        {
            ProcessHand();
            ToggleOverlay(false);
        }
        else
        {
            ToggleOverlay(true);
        }
    }

    /// <summary>
    /// Also toggles the BuildColorSwapper together with the overlay, so it is only enabled while
    /// the overlay is visible.
    /// </summary>
    private void ToggleOverlay(bool showOverlay)
    {
        pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
        pauseIcon.enabled = showOverlay;
        pauseText.SetActive(showOverlay);

        Color tempColor = pauseOverlay.GetComponent<Image>().color;
        if (showOverlay)
        {
            tempColor.a = startAlpha; // set to existing alpha value to avoid confusion with colors.
        }
        else
        {
            tempColor.a = 0f;
        }

        pauseOverlay.GetComponent<Image>().color = tempColor;
    }

    public void TogglePause()
    {
        // Unpausing resumes the current trial where its timers left off. Pausing only destroys the
        // click markers and keeps the hand, highlight and trial state.
        playing = !playing;

        if (!playing)
        {
            // delete all instantiated clicks here.
            for (int i = clickObjs.Count - 1; i >= 0; i--)
            {
                Destroy(clickObjs[i]);
            }
        }
    }

    /// <summary>
    /// Puts all four buttons in the resting look of a white fill with highlight-coloured text,
    /// clearing any press left mid-click.
    /// </summary>
    void ResetHighlight()
    {
        topLeftButtonImage.color = Color.white;
        topLeftButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
        topRightButtonImage.color = Color.white;
        topRightButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);

        bottomLeftButtonImage.color = Color.white;
        bottomLeftButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
        bottomRightButtonImage.color = Color.white;
        bottomRightButtonText.color = SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1f);
    }

    public void NextScreen()
    {
        Debug.Log("AttentionDemo::NextScreen: " + demoState.ToString());
        ResetHighlight();

        // From Letters it switches to Numbers and restarts at trial 0, with numberStrings[0] in
        // bottom left (numberPositions[0] == 3). From Numbers it destroys the whole demo canvas,
        // which ends the demo.
        switch (demoState)
        {
            case DemoState.Letters:
                demoState = DemoState.Numbers;

                if (InsightManager.Instance != null)
                {
                    if (InsightManager.Instance.currentScreenIndex == 3)
                    {
                        InsightManager.Instance.PlayAudioInstruction("attentionInstruction2");
                    }
                }

                ResetHand();

                currentTrialNumber = 0;
                topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
                bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
                bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
                bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = numberStrings[currentTrialNumber]; // initial bottom left placement

                break;
            case DemoState.Numbers:
                Destroy(localCanvas);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Always returns to Letters trial 0, whatever the current phase, replaying the first
    /// instruction when the screen index is 3 and restoring the Start layout with "O3" in the
    /// top-left cell.
    /// </summary>
    public void PrevScreen()
    {
        demoState = DemoState.Letters;
        ResetHighlight();

        if (InsightManager.Instance != null)
        {
            if (InsightManager.Instance.currentScreenIndex == 3)
            {
                InsightManager.Instance.PlayAudioInstruction("attentionInstruction1");
            }
        }

        ResetHand();

        currentTrialNumber = 0;
        topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
        topRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
        bottomLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
        bottomRightGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty; ;
        topLeftGridImageObj.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = letterStrings[currentTrialNumber];
    }
}
