/*
 * Plays a looping demo for a reading assessment. A hand image moves alternately to the top-left
 * and top-right buttons, presses one, and then reveals a localized answer text in the center.
 * Update calls ProcessHand, which dispatches on trialState through Moving, ClickDown, ClickUp and
 * Idle; each step's method sets the next state and uses the shared hand, click and trial timers.
 * Nothing animates until TogglePause first sets playing. NextScreen and PrevScreen step between
 * two demo pages with different audio instructions, and NextScreen on the second page destroys the
 * canvas.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DemoReadingAssessment : MonoBehaviour, IDemoInsightAssessment
{
    /// <summary>
    /// Cycle order is Moving, ClickDown, ClickUp, Idle. The cycle starts at Idle, so the first move
    /// comes only after a full trialInterval.
    /// </summary>
    private enum TrialState
    {
        Moving,
        ClickDown,
        ClickUp,
        Idle
    }

    /// <summary>
    /// Which demo page is shown; it decides what NextScreen does.
    /// </summary>
    private enum DemoState
    {
        Letters,
        Numbers
    }

    public Image topLeftButtonImage;
    public Image topRightButtonImage;
    public GameObject centerObj;
    public TextMeshProUGUI centerText;

    public GameObject handImageObj;

    public GameObject pauseOverlay;
    public Image pauseIcon;
    public GameObject pauseText;
    public GameObject localCanvas;
    public GameObject debugListener;

    private List<GameObject> clickObjs;

    /// <summary>
    /// In seconds: the move takes 1, the press 0.25 down and 0.75 up (fractions of
    /// handClickInterval), the center text stays hidden for the first 0.5 of idle, and idle lasts 5
    /// before the next move.
    /// </summary>
    float handMoveInterval = 1.0f;
    float handClickInterval = 1.0f;
    float centerHiddenInterval = 0.5f;
    float trialInterval = 5.0f;

    float startAlpha = 1.0f;

    TrialState trialState = TrialState.Idle;

    public ColourBank.ColourType[] firstHighlightedColor;
    public ColourBank.ColourType[] secondHighlightedColor;
    public Sprite[] firstHighlightedSprite;
    public Sprite[] secondHighlightedSprite;
    public Sprite[] firstUnhighlightedSprite;
    public Sprite[] secondUnhighlightedSprite;

    int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    bool cameraLoaded;
    /// <summary>
    /// Defaults to false, so the pause overlay shows until TogglePause is first called.
    /// </summary>
    bool playing;
    DemoState demoState;

    float handMoveTimer;
    float handClickTimer;

    float trialTimer;

    GameObject clickPrefab;

    /// <summary>
    /// Index into letterHandPosition: 0 targets the left button and 1 the right; it wraps after the
    /// last entry.
    /// </summary>
    int currentTrialNumber;

    Vector3 handStartPosition;

    List<Vector3> letterHandPosition;
    
    void Start()
    {
        clickObjs = new List<GameObject>();
        localCanvas.AddComponent<MainCameraSetter>();
        clickPrefab = (GameObject)Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset;

        // Cached vars for speed
        handStartPosition = new Vector3(50.0f, -50.0f, 0.0f);

        Vector3 firstLetterPosition = new Vector3(-154.0f, 46.0f, 0.0f);
        Vector3 secondLetterPosition = new Vector3(177.0f, 46.0f, 0.0f);

        letterHandPosition = new List<Vector3>{
            firstLetterPosition,
            secondLetterPosition
        };

        centerText.text = MCP.Text("insight_assessment13_instruction01_answer01");

        centerText.gameObject.SetActive(false);

        handImageObj.SetActive(false);

        // Only hides the canvas here; OnEnable or Update sets cameraLoaded.
        if (!(Camera.main == null) && InsightManager.Instance != null)
        {
            InsightManager.Instance.demoCanvas = localCanvas;
            localCanvas.SetActive(false);
        }

        // Cache this for future use
        startAlpha = pauseOverlay.GetComponent<Image>().color.a;
    }
    
    /// <summary>
    /// Marks setup done and plays the first instruction only when this demo is the current screen;
    /// otherwise Update retries.
    /// </summary>
    public void OnEnable()
    {
        if (!(Camera.main == null))
        {
            if (InsightManager.Instance != null)
            {
                if (InsightManager.Instance.currentScreenIndex == (int)AppManager.Screens.DEMO_READING_ASSESSMENT)
                {
                    cameraLoaded = true;
                    InsightManager.Instance.PlayAudioInstruction("assessment13Instruction01");
                }
            }
            else
            {
                cameraLoaded = false;
                return;
            }
        }
        else
        {
            cameraLoaded = false;
        }
    }
    
    /// <summary>
    /// Returns to Idle with zeroed timers and the hand visible. The hand keeps its last position
    /// until the next Idle ends and moves it to handStartPosition.
    /// </summary>
    void ResetHand()
    {
        handMoveTimer = 0.0f;
        handClickTimer = 0.0f;
        trialTimer = 0.0f;
        trialState = TrialState.Idle;
        handImageObj.SetActive(true);
    }
    
    void ProcessHand()
    {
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
            default:
                break;
        }
    }

    /// <summary>
    /// Lerps from handStartPosition to the current trial's target over 1 s. Once past that, t is
    /// pinned at 1 so the hand lands exactly on the target. The hand then shrinks to the pressed
    /// scale and one click effect spawns, and the switch to ClickDown ends further calls here.
    /// </summary>
    void MoveHand()
    {
        handMoveTimer += Time.deltaTime;
        float t = 1.0f;
        if (handMoveTimer > handMoveInterval)
        {
            trialState = TrialState.ClickDown;

            handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);

            GameObject clickObj = Instantiate(clickPrefab);
            clickObj.transform.SetParent(localCanvas.transform);
            Vector3 pos = handImageObj.transform.position;
            pos.x -= handImageObj.GetComponent<RectTransform>().rect.width * 0.025f;
            pos.y += handImageObj.GetComponent<RectTransform>().rect.height * 0.05f;
            clickObj.transform.position = pos;
            clickObjs.Add(clickObj);
        }
        else
        {
            t = handMoveTimer / handMoveInterval;
        }
        Vector3 trialHandPos = Vector3.zero;
        trialHandPos = letterHandPosition[currentTrialNumber];

        Vector3 pos1 = Vector3.Lerp(handStartPosition, trialHandPos, t);
        handImageObj.transform.localPosition = pos1;
    }

    /// <summary>
    /// ClickDown keeps the target button highlighted and restores the hand scale after 0.25 s.
    /// ClickUp restores the button sprite and sets the center text for the trial while keeping it
    /// hidden. After a further 0.75 s it hides the hand and returns to Idle.
    /// </summary>
    void ProcessingClicking()
    {
        handClickTimer += Time.deltaTime;
        if (trialState == TrialState.ClickDown)
        {
            if (handClickTimer > handClickInterval * 0.25f)
            {
                trialState = TrialState.ClickUp;
                handImageObj.transform.localScale = Vector3.one;
                handClickTimer = 0.0f;
            }

            if (currentTrialNumber == 0)
            {
                topLeftButtonImage.sprite = firstHighlightedSprite[currentBuildIndex];
            }
            else
            {
                topRightButtonImage.sprite = secondHighlightedSprite[currentBuildIndex];
            }
        }
        else if (trialState == TrialState.ClickUp)
        {
            if (handClickTimer > handClickInterval * 0.75f)
            {
                trialState = TrialState.Idle;
                handImageObj.SetActive(false);
                handClickTimer = 0.0f;
            }

            if (currentTrialNumber == 0)
            {
                topLeftButtonImage.sprite = firstUnhighlightedSprite[currentBuildIndex];
            }
            else
            {
                topRightButtonImage.sprite = secondUnhighlightedSprite[currentBuildIndex];
            }

            // Trial 1, the right button, gets the second answer text; trial 0 gets the first.
            if (currentTrialNumber == 1)
            {
                centerText.text = MCP.Text("insight_assessment13_instruction01_answer02");
            }
            else
            {
                centerText.text = MCP.Text("insight_assessment13_instruction01_answer01");
            }

            centerText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The center text appears after 0.5 s of idle. After 5 s the hand returns to its start, the
    /// next trial begins and the index wraps, so from the initial 0 the first move goes to index 1,
    /// the right button.
    /// </summary>
    void ProcessingIdle()
    {
        trialTimer += Time.deltaTime;
        if (trialTimer > centerHiddenInterval)
        {
            centerText.gameObject.SetActive(true);
        }
        if (trialTimer > trialInterval)
        {
            ResetHand();
            Vector3 startPos = handStartPosition;
            handImageObj.transform.localPosition = startPos;
            trialState = TrialState.Moving;
            trialTimer = 0.0f;

            ++currentTrialNumber;

            if (currentTrialNumber >= letterHandPosition.Count)
            {
                currentTrialNumber = 0;
            }
        }
    }

    /// <summary>
    /// Hands the canvas to InsightManager once, then keeps it active whenever the current screen is
    /// this demo. Hiding and re-showing can happen in the same frame.
    /// </summary>
    void Update()
    {
        if (!(Camera.main == null))        
        {
            if (!cameraLoaded && InsightManager.Instance != null)
            {
                cameraLoaded = true;
                InsightManager.Instance.demoCanvas = localCanvas;
                if (InsightManager.Instance.currentScreenIndex == (int)AppManager.Screens.DEMO_READING_ASSESSMENT)
                {
                    InsightManager.Instance.PlayAudioInstruction("assessment13Instruction01");
                }
                localCanvas.SetActive(false);
            }
            if(!localCanvas.activeInHierarchy && InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex == (int)AppManager.Screens.DEMO_READING_ASSESSMENT)
            {
                localCanvas.SetActive(true);
            }
        }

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

    void ToggleOverlay(bool showOverlay)
    {
        pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
        pauseIcon.enabled = showOverlay;
        pauseText.SetActive(showOverlay);
        Color c = pauseOverlay.GetComponent<Image>().color;
        if (showOverlay)
        {
            c.a = startAlpha;
        }
        else
        {
            c.a = 0.0f;
        }
        pauseOverlay.GetComponent<Image>().color = c;
    }

    /// <summary>
    /// Pausing removes the spawned click effects; trialState and timers are kept, so unpausing
    /// resumes mid-step.
    /// </summary>
    public void TogglePause()
    {
        playing = !playing;

        if (!playing)
        {
            for (int i = clickObjs.Count - 1; i >= 0; --i)
            {
                Destroy(clickObjs[i]);
            }
        }
    }

    /// <summary>
    /// From the letters page, moves to the numbers page and restarts the hand cycle at trial 0, so
    /// its first move again goes to index 1. From the numbers page, stops the audio and destroys
    /// the canvas.
    /// </summary>
    public void NextScreen()
    {
        Debug.Log("AttentionDemo::NextScreen: " + demoState.ToString());

        switch (demoState)
        {
            case DemoState.Letters:
                demoState = DemoState.Numbers;
                if (InsightManager.Instance != null)
                {
                    if (InsightManager.Instance.currentScreenIndex == (int)AppManager.Screens.DEMO_READING_ASSESSMENT)
                    {
                        InsightManager.Instance.PlayAudioInstruction("assessment13Practice01");
                    }
                }
                ResetHand();
                currentTrialNumber = 0;
                break;
            case DemoState.Numbers:
                if (InsightManager.Instance != null)
                {
                    InsightManager.Instance.StopAudioInstructions();
                }
                Destroy(localCanvas);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Always returns to the letters page and restarts the hand cycle.
    /// </summary>
    public void PrevScreen()
    {
        demoState = DemoState.Letters;
        if (InsightManager.Instance != null)
        {
            if (InsightManager.Instance.currentScreenIndex == (int)AppManager.Screens.DEMO_READING_ASSESSMENT)
            {
                InsightManager.Instance.PlayAudioInstruction("assessment13Instruction01");
            }
        }
        ResetHand();
        currentTrialNumber = 0;
    }
}
