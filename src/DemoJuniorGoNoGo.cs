/*
 * Runs a looping go/no-go demonstration in which one of three animal images is shown and an
 * animated hand either moves to a target and clicks or moves to an empty spot and holds still.
 * While playing, Update drives a per-trial state machine through ProcessHand: Moving, then
 * ClickDown and ClickUp or MouseWait, then Idle. While paused it shows a pause overlay instead.
 * There are two sets of four trials; NextScreen and PrevScreen switch between them and play the
 * matching audio instruction through InsightManager. Hand targets and image codes are parallel
 * lists indexed by currentTrialNumber, so both lists of a set need the same length.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using UnityEngine.Networking;
using static MCP;

public class DemoJuniorGoNoGo : MonoBehaviour, IDemoInsightAssessment
{
    public GameObject catImageObj;
    public GameObject dogImageObj;
    public GameObject blackCatImageObj;
    public GameObject handImageObj;

    public GameObject pauseOverlay;
    public Image pauseIcon;
    public GameObject pauseText;

    public GameObject localCanvas;
    public GameObject debugListener;

    /// <summary>
    /// Read through SolriVioUtility when the component is constructed, before Start runs.
    /// </summary>
    int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    /// <summary>
    /// Durations in seconds, compared against sums of Time.deltaTime: hand travel time, click press
    /// length (25% down, 75% up), the hold on a no-go trial, and the pause between trials.
    /// </summary>
    private float handMoveInterval = 1.0f;
    private float handClickInterval = 1.0f;
    private float handWaitInterval = 5.0f;
    private float trialInterval = 2.0f;

    /// <summary>
    /// Alpha of the pause overlay image, captured in Start so ToggleOverlay can restore it after
    /// hiding the overlay by zeroing alpha.
    /// </summary>
    float startAlpha = 1.0f;

    /// <summary>
    /// Click effect objects spawned by MoveHand; TogglePause destroys them when playback stops.
    /// </summary>
    private List<GameObject> clickObjs;
    private bool cameraLoaded = false;
    /// <summary>
    /// Starts false, so the overlay is shown until TogglePause is first called.
    /// </summary>
    private bool playing = false;

    private enum DemoState
    {
        FirstSet,
        SecondSet
    }
    /// <summary>
    /// FirstSet uses firstSetHandPosition and firstSetPositions; SecondSet uses the second pair.
    /// </summary>
    private DemoState demoState = DemoState.FirstSet;

    private enum TrialState
    {
        Moving,
        ClickDown,
        ClickUp,
        MouseWait,
        Idle
    }
    
    float handMoveTimer = 0;
    float handClickTimer = 0;
    float trialTimer = 0;

    GameObject clickPrefab;

    /// <summary>
    /// Index into the current set's hand-position and image lists; ProcessingIdle wraps it to 0
    /// after the last entry.
    /// </summary>
    private int currentTrialNumber = 0;

    /// <summary>
    /// Image codes per trial: 1 shows the dog, 2 the cat, and any other value the black cat.
    /// </summary>
    private List<int> firstSetPositions;
    private List<int> secondSetPositions;

    private TrialState trialState = TrialState.Moving;

    /// <summary>
    /// Local canvas positions for the hand; a target equal to emptySpace marks a no-go trial, on
    /// which no click effect is made.
    /// </summary>
    private Vector3 topLeft = new Vector3(-74, -173f, 0f);
    private Vector3 topRight = new Vector3(107, -173f, 0f);
    private Vector3 emptySpace = new Vector3(15, -40f, 0f);

    Vector3 handStartPosition;
    private List<Vector3> firstSetHandPosition;

    private List<Vector3> secondSetHandPosition;
    
    void Start()
    {
        clickObjs = new List<GameObject>();
        localCanvas.AddComponent<MainCameraSetter>();
        // Loads the click effect prefab that MoveHand instantiates.
        clickPrefab = (GameObject) Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset;

        catImageObj.SetActive(false);
        dogImageObj.SetActive(false);
        blackCatImageObj.SetActive(false);

        handStartPosition = new Vector3(50, -150f, 0);
        // First set: cat trials (code 2) send the hand to topRight and dog trials (code 1) to
        // topLeft. Second set: dog trials go to topLeft and black-cat trials (code 3) to
        // emptySpace, where no click happens.
        firstSetHandPosition = new List<Vector3> { topRight, topLeft, topRight, topLeft };
        secondSetHandPosition = new List<Vector3> { topLeft, emptySpace, topLeft, emptySpace };

        firstSetPositions = new List<int> { 2, 1, 2, 1 };
        secondSetPositions = new List<int> { 1, 3, 1, 3 };

        // load directly if camera is already there
        if(Camera.main != null)
        {
            if(InsightManager.Instance != null)
            {
                InsightManager.Instance.demoCanvas = localCanvas;
                localCanvas.SetActive(false);
            }
        }

        // The cat matches firstSetPositions[0] = 2, the image for the first trial.
        catImageObj.SetActive(true);
        startAlpha = pauseOverlay.GetComponent<Image>().color.a;

    }

    /// <summary>
    /// This runs before Start on the first enable. It checks InsightManager.Instance for null,
    /// like Start and Update.
    /// </summary>
    public void OnEnable()
    {
        // cameraLoaded becomes true only when the camera, the manager and screen 3 are all
        // present; if the camera exists but either check fails, the flag keeps its value and
        // Update retries the registration.
        if(Camera.main != null)
        {
            if(InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex == 3)
            {
                cameraLoaded = true;
                InsightManager.Instance.PlayAudioInstruction("gonogoInstruction01");
            }
        }
        else
        {
            cameraLoaded = false;
        }
    }

    /// <summary>
    /// Restarts the current trial in the Moving state with zeroed timers and the hand visible; it
    /// does not move the hand or change the trial number, so callers do that themselves.
    /// </summary>
    private void ResetHand()
    {
        handMoveTimer = 0;
        handClickTimer = 0;
        trialTimer = 0;
        trialState = TrialState.Moving;
        handImageObj.SetActive(true);
    }

    /// <summary>
    /// Runs one frame of the trial state machine; Update calls it only while playing, so paused
    /// time does not advance any timer.
    /// </summary>
    private void ProcessHand()
    {
        switch (trialState)
        {
            case TrialState.Moving:
                {
                    MoveHand();
                    break;
                }
            case TrialState.ClickDown:
            case TrialState.ClickUp:
                {
                    ProcessingClicking();
                    break;
                }
            case TrialState.MouseWait:
                {
                    ProcessMouseWait();
                    break;
                }
            case TrialState.Idle:
                {
                    ProcessingIdle();
                    break;
                }
        }
    }

    private void MoveHand()
    {
        // lerp starts at 1 so the frame that crosses handMoveInterval puts the hand exactly on its
        // target; before that it is the elapsed fraction, e.g. 0.4 s of 1 s gives 0.4 of the way.
        handMoveTimer += Time.deltaTime;
        float lerp = 1;
        if (handMoveTimer > handMoveInterval)
        {
            trialState = TrialState.ClickDown;

            // On a no-go trial in the second set the hand arrives without shrinking or spawning a
            // click; ProcessingClicking then routes it to MouseWait.
            if(demoState != DemoState.SecondSet || (demoState == DemoState.SecondSet && secondSetHandPosition[currentTrialNumber] != emptySpace))
            {
                handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1);
                var click = GameObject.Instantiate(clickPrefab);
                click.transform.SetParent(localCanvas.transform);
                RectTransform rt = handImageObj.GetComponent<RectTransform>();
                var clickPos = handImageObj.transform.position;
                // Offsets the effect from the hand's position by 2.5% of the hand's width to the
                // left and 5% of its height upward.
                clickPos.x -= rt.rect.width * 0.025f;
                clickPos.y += rt.rect.height * 0.05f;
                click.transform.position = clickPos;
                clickObjs.Add(click);
            }
            
        }
        else
        {
            lerp = handMoveTimer / handMoveInterval;
        }

        Vector3 endPosition = Vector3.zero;

        if(demoState == DemoState.FirstSet)
        {
            endPosition = firstSetHandPosition[currentTrialNumber];
        }
        else
        {
            endPosition = secondSetHandPosition[currentTrialNumber];
        }

        Vector3 currentPos = Vector3.Lerp(handStartPosition, endPosition, lerp);
        handImageObj.transform.localPosition = currentPos;
    }

    private void ProcessingClicking()
    {
        handClickTimer += Time.deltaTime;
        // Empty-space trials skip the press entirely and go to MouseWait with the hand at full
        // size.
        if(demoState == DemoState.SecondSet && secondSetHandPosition[currentTrialNumber] == emptySpace)
        {
            UnityEngine.Debug.Log("SECONDSET EMPTY SPACE");
            handImageObj.transform.localScale = Vector3.one;
            handClickTimer = 0;
            trialState = TrialState.MouseWait;
        }
        else if (trialState == TrialState.ClickDown)
        {
            // With handClickInterval of 1 s, the hand stays pressed at 0.75 scale for 0.25 s, then
            // returns to full size for 0.75 s before hiding and going Idle.
            if(handClickTimer > handClickInterval * 0.25)
            {
                trialState = TrialState.ClickUp;
                handImageObj.transform.localScale = Vector3.one;
                handClickTimer = 0;
            }
        }
        else if (trialState == TrialState.ClickUp)
        {
            if (handClickTimer > handClickInterval * 0.75)
            {
                trialState = TrialState.Idle;
                handImageObj.SetActive(false);
                handClickTimer = 0;
            }
        }
    }

    private void ProcessingIdle()
    {
        // After trialInterval (2 s) with the hand hidden, the next trial starts: the hand returns
        // to its start point, the index advances and wraps (3 → 0 with four entries), and the
        // image for the new trial is shown.
        trialTimer += Time.deltaTime;
        if (trialTimer > trialInterval)
        {
            this.ResetHand();
            handImageObj.transform.localPosition = handStartPosition;
            trialState = TrialState.Moving;
            trialTimer = 0;
            ++currentTrialNumber;
            if (currentTrialNumber >= (demoState == DemoState.FirstSet ? firstSetHandPosition.Count : secondSetHandPosition.Count))
            {
                currentTrialNumber = 0;
            }

            // Exactly one of the three images is left active; e.g. first-set trial 1 has code 1,
            // so the dog is shown and the hand then moves to topLeft.
            if (demoState == DemoState.FirstSet)
            {
                if(firstSetPositions[currentTrialNumber] == 1)
                {
                    dogImageObj.SetActive(true);
                    catImageObj.SetActive(false);
                    blackCatImageObj.SetActive(false);
                }
                else if(firstSetPositions[currentTrialNumber] == 2)
                {
                    catImageObj.SetActive(true);
                    dogImageObj.SetActive(false);
                    blackCatImageObj.SetActive(false);
                }
                else
                {
                    blackCatImageObj.SetActive(true);
                    dogImageObj.SetActive(false);
                    catImageObj.SetActive(false);
                }
            }
            else
            {
                if (secondSetPositions[currentTrialNumber] == 1)
                {
                    dogImageObj.SetActive(true);
                    catImageObj.SetActive(false);
                    blackCatImageObj.SetActive(false);
                }
                else if (secondSetPositions[currentTrialNumber] == 2)
                {
                    catImageObj.SetActive(true);
                    dogImageObj.SetActive(false);
                    blackCatImageObj.SetActive(false);
                }
                else
                {
                    blackCatImageObj.SetActive(true);
                    dogImageObj.SetActive(false);
                    catImageObj.SetActive(false);
                }
            }
        }
    }

    private void ProcessMouseWait()
    {
        // No-go hold: the hand stays at emptySpace for handWaitInterval (5 s), then hides and goes
        // Idle, as after a click.
        handClickTimer += Time.deltaTime;
        if (handClickTimer > handWaitInterval)
        {
            trialState = TrialState.Idle;
            handImageObj.SetActive(false);
            handClickTimer = 0;
        }
    }

    void Update()
    {
        // Waits until both the main camera and InsightManager exist; the first time they do, the
        // canvas is registered and hidden, and the first instruction plays if screen 3 is current.
        if(!cameraLoaded)
        {
            if(Camera.main != null)
            {
                if(InsightManager.Instance != null)
                {
                    cameraLoaded = true;

                    InsightManager.Instance.demoCanvas = localCanvas;

                    if(InsightManager.Instance.currentScreenIndex == 3)
                    {
                        InsightManager.Instance.PlayAudioInstruction("gonogoInstruction01");
                    }

                    localCanvas.SetActive(false);
                    
                }
            }
        }

        // Shows the canvas again whenever it is inactive and screen 3 is current, which undoes the
        // hide done during registration.
        if(!localCanvas.activeInHierarchy && InsightManager.Instance.currentScreenIndex == 3)
        {
            localCanvas.SetActive(true);
        }

        if (playing)
        {
            this.ProcessHand();
            this.ToggleOverlay(false);
        }
        else
        {
            this.ToggleOverlay(true);
        }
    }

    /// <summary>
    /// Shows or hides the pause overlay; hiding sets the image alpha to 0 instead of deactivating
    /// it, and showing restores startAlpha. Update calls it every frame.
    /// </summary>
    private void ToggleOverlay(bool showOverlay)
    {
        pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
        pauseIcon.enabled = showOverlay;
        pauseText.SetActive(showOverlay);

        Color col = pauseOverlay.GetComponent<Image>().color;

        if (showOverlay)
        {
            col.a = startAlpha;
        }
        else
        {
            col.a = 0;
        }

        pauseOverlay.GetComponent<Image>().color = col;
    }


    // called from playbutton
    public void TogglePause()
    {
        // Pausing also destroys every spawned click effect, walking the list from the end.
        playing = !playing;
        if (!playing && clickObjs.Count > 0)
        {
            for (int i = clickObjs.Count - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(clickObjs[i]);
            }
        }
    }

    public void NextScreen()
    {
        Debug.Log("AttentionDemo::NextScreen: " + demoState.ToString());
        // From FirstSet, the demo moves to the second set and restarts at trial 0 with the dog
        // shown, matching secondSetPositions[0] = 1; from SecondSet, the practice instruction
        // plays and the demo canvas is destroyed.
        switch(demoState)
        {
            case DemoState.FirstSet:
                demoState = DemoState.SecondSet;
                if(InsightManager.Instance.currentScreenIndex == 3)
                {
                    InsightManager.Instance.PlayAudioInstruction("gonogoInstruction02");
                }
                this.ResetHand();
                currentTrialNumber = 0;
                dogImageObj.SetActive(true);
                catImageObj.SetActive(false);
                blackCatImageObj.SetActive(false);
                break;
            case DemoState.SecondSet:
                InsightManager.Instance.PlayAudioInstruction("gonogoPractice1");
                UnityEngine.Object.Destroy(localCanvas);
                break;
        }
    }

    public void PrevScreen()
    {
        // Returns to the first set at trial 0 with the cat shown, matching firstSetPositions[0] =
        // 2; the next Moving frame lerps the hand from handStartPosition.
        demoState = DemoState.FirstSet;
        if (InsightManager.Instance.currentScreenIndex == 3)
        {
            InsightManager.Instance.PlayAudioInstruction("gonogoInstruction01");
        }
        this.ResetHand();
        currentTrialNumber = 0;
        catImageObj.SetActive(true);
        dogImageObj.SetActive(false);
        blackCatImageObj.SetActive(false);
    }
}
