/*
 * Plays a looping demonstration in which a hand image glides from a fixed start point to a target,
 * presses, releases, hides, waits, and then the next trial's picture is shown. Each frame, Update
 * ties the canvas to InsightManager, reveals it on screen index 3, and, while playing, steps the
 * hand through the Moving, ClickDown, ClickUp and Idle states. Timers, trialState,
 * currentTrialNumber and demoState are shared by these steps. NextScreen and PrevScreen switch
 * between the Letters and Numbers phases, and TogglePause starts or stops the animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The four top and four bottom image objects work as one group: every picture change activates
/// exactly one of them and deactivates the other seven.
/// </summary>
public class DemoJuniorTaskSwitching : MonoBehaviour, IDemoInsightAssessment
{
    public GameObject topLargeFruitImageObj;
    public GameObject topSmallFruitImageObj;
    public GameObject topLargeAnimalImageObj;
    public GameObject topSmallAnimalImageObj;

    public GameObject bottomLargeFruitImageObj;
    public GameObject bottomSmallFruitImageObj;
    public GameObject bottomLargeAnimalImageObj;
    public GameObject bottomSmallAnimalImageObj;

    public GameObject handImageObj;

    public GameObject pauseOverlay;
    public Image pauseIcon;
    public GameObject pauseText;

    public GameObject localCanvas;
    public GameObject debugListener;

    /// <summary>
    /// Press markers spawned by MoveHand, kept so TogglePause can destroy them when the demo
    /// pauses.
    /// </summary>
    private List<GameObject> clickObjs;

    /// <summary>
    /// Set once the canvas has been handed to InsightManager, so Update does that registration only
    /// once.
    /// </summary>
    private bool cameraLoaded = false;

    private bool playing = false;

    private DemoState demoState = DemoState.Letters;

    /// <summary>
    /// One trial lasts about four seconds: 1 s of movement, 0.25 s pressed, 0.75 s released, then 2
    /// s idle before the next picture.
    /// </summary>
    private float handMoveInterval = 1f;
    private float handMoveTimer = 0f;

    private float handClickInterval = 1f;
    private float handClickTimer = 0f;

    private float trialInterval = 2f;
    private float trialTimer = 0f;


    /// <summary>
    /// Alpha of the pause overlay as authored, captured in Start so ToggleOverlay can restore it
    /// after fading the overlay to 0.
    /// </summary>
    private float startAlpha = 1f;

    int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    private GameObject clickPrefab;

    private int currentTrialNumber = 0;

    /// <summary>
    /// Hand targets in the hand's local coordinates; the two rows share x values and the two
    /// columns share y values.
    /// </summary>
    private Vector3 topLeft = new Vector3(-70f, -117f, 0f);
    private Vector3 topRight = new Vector3(106f, -117f, 0f);
    private Vector3 bottomLeft = new Vector3(-70f, -175f, 0f);
    private Vector3 bottomRight = new Vector3(106f, -175f, 0f);

    /// <summary>
    /// Picture codes per trial index: 1 large fruit, 2 large animal, 3 small fruit, 4 small animal,
    /// in the top row for Letters and the bottom row for Numbers.
    /// </summary>
    List<int> letterPositions;
    List<int> numberPositions;

    TrialState trialState = TrialState.Moving;

    /// <summary>
    /// The hand target lists are indexed by currentTrialNumber in step with the picture lists.
    /// Letters goes to topRight for the fruit trials 0 and 2 and to topLeft for the animal trials 1
    /// and 3. Numbers goes to bottomLeft for the large trials 0 and 1 and to bottomRight for the
    /// small trials 2 and 3.
    /// </summary>
    Vector3 handStartPosition;
    List<Vector3> letterHandPosition;
    List<Vector3> numberHandPosition;

    void Start()
    {
        clickObjs = new List<GameObject>();
        localCanvas.AddComponent<MainCameraSetter>();

        // Template cloned by MoveHand for each press marker.
        clickPrefab = Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset as GameObject;

        topLargeFruitImageObj.SetActive(false);
        topSmallFruitImageObj.SetActive(false);
        topLargeAnimalImageObj.SetActive(false);
        topSmallAnimalImageObj.SetActive(false);

        bottomLargeFruitImageObj.SetActive(false);
        bottomSmallFruitImageObj.SetActive(false);
        bottomLargeAnimalImageObj.SetActive(false);
        bottomSmallAnimalImageObj.SetActive(false);


        // Start point sits vertically between the two target rows, so each trial's motion begins
        // from the same place.
        handStartPosition = new Vector3(50f, -150f, 0f);

        letterHandPosition = new List<Vector3>() { topRight, topLeft, topRight, topLeft };
        numberHandPosition = new List<Vector3>() { bottomLeft, bottomLeft, bottomRight, bottomRight };


        letterPositions = new List<int>() { 1, 2, 3, 4 };

        numberPositions = new List<int>() { 1, 2, 3, 4 };

        // When InsightManager exists, the canvas is registered and hidden here. Update shows it
        // again once the manager reports screen index 3.
        if (Camera.main != null)
        { 
            if (InsightManager.Instance != null)
            {
                InsightManager.Instance.demoCanvas = localCanvas;
                localCanvas.SetActive(false);
            }
        }
   
        // Trial 0 of the Letters phase shows the top large fruit, matching letterPositions[0] ==
        // 1.
        topLargeFruitImageObj.SetActive(true);

        startAlpha = pauseOverlay.GetComponent<Image>().color.a;
    }

    /// <summary>
    /// Only sets cameraLoaded to true when re-enabled on screen index 3, and plays the first
    /// instruction then. A missing manager or camera clears the flag so Update retries the
    /// registration. With a manager on another screen, the flag is left unchanged.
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
                    InsightManager.Instance.PlayAudioInstruction("taskSwitchingInstruction1");
                    return;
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
    /// Clears all three timers and returns to Moving so the next trial starts from zero. It does
    /// not move the hand or change currentTrialNumber; callers do that.
    /// </summary>
    private void ResetHand()
    {
       
        handMoveTimer = 0f;
        handClickTimer = 0f;
        trialTimer = 0f;
        trialState = TrialState.Moving;
        handImageObj.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // First frame where both a main camera and InsightManager exist: hand the canvas over,
        // play the first instruction if on screen 3, and hide the canvas.
        if (!cameraLoaded && Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                cameraLoaded = true;
                InsightManager.Instance.demoCanvas = localCanvas;

                if (InsightManager.Instance.currentScreenIndex == 3)
                {
                    InsightManager.Instance.PlayAudioInstruction("taskSwitchingInstruction1");
                }
                localCanvas.SetActive(false); 
            }
        }

        // Runs after the registration above, so on screen 3 the canvas hidden there is shown again
        // in the same frame.
        if (!localCanvas.activeInHierarchy && InsightManager.Instance.currentScreenIndex == 3)
        {
            localCanvas.SetActive(true);
        }

        // The overlay is refreshed every frame from playing, so TogglePause only needs to flip the
        // flag.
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
    /// ClickDown and ClickUp share one handler that branches on trialState itself.
    /// </summary>
    private void ProcessHand()
    { 
        switch (trialState)
        {
            case TrialState.Moving:
                MoveHand();
                break;
            case TrialState.ClickDown:
                ProcessingClicking();
                break;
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
    /// Interpolates from handStartPosition toward the current trial's target by handMoveTimer /
    /// handMoveInterval. For example, at 0.5 s toward topRight (106, -117), the hand is at (78,
    /// -133.5). Once the timer passes the interval, lerpAmount stays 1 so the hand lands exactly on
    /// the target.
    /// </summary>
    private void MoveHand()
    {
        handMoveTimer += Time.deltaTime;
        float lerpAmount = 1f;

        if (handMoveTimer > handMoveInterval)
        {
            // Reaching the target starts the press: the hand shrinks to 75% and a click marker is
            // spawned.
            trialState = TrialState.ClickDown;
            handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

            GameObject clickObj = Instantiate(clickPrefab);
            clickObj.transform.SetParent(localCanvas.transform);

            RectTransform handRect = handImageObj.GetComponent<RectTransform>();

            // Offsets the marker left by 2.5% of the hand's width and up by 5% of its height. A
            // 100 by 100 rect moves it 2.5 left and 5 up.
            Vector3 newPosition = handImageObj.transform.position;
            newPosition.x -= (handRect.rect.width * 0.025f);
            newPosition.y += (handRect.rect.height * 0.05f);

            clickObj.transform.position = newPosition;

            clickObjs.Add(clickObj);
        }
        else
        {
            lerpAmount = handMoveTimer / handMoveInterval;
        }

        // Target is read after any state change above, so the final frame of movement still places
        // the hand on the target.
        Vector3 trialHandPos = Vector3.zero;

        if (demoState == DemoState.Letters)
        {
            trialHandPos = letterHandPosition[currentTrialNumber];
        }
        else
        {
            trialHandPos = numberHandPosition[currentTrialNumber];
        }

        Vector3 newHandPos = Vector3.Lerp(handStartPosition, trialHandPos, lerpAmount);
        handImageObj.transform.localPosition = newHandPos;
    }

    /// <summary>
    /// handClickTimer is reset at each transition, so ClickDown lasts a quarter of
    /// handClickInterval and ClickUp the remaining three quarters.
    /// </summary>
    private void ProcessingClicking()
    {
        handClickTimer += Time.deltaTime;

        if (trialState == TrialState.ClickDown)
        {
            if (handClickTimer > (handClickInterval * 0.25f))
            {
                trialState = TrialState.ClickUp;
                handImageObj.transform.localScale = Vector3.one;
                handClickTimer = 0f;
            }
        }
        else if (trialState == TrialState.ClickUp)
        {
            if (handClickTimer > (handClickInterval * 0.75f))
            {
                trialState = TrialState.Idle;
                // Hiding the hand ends the visible part of the trial; ResetHand shows it again
                // when Idle finishes.
                handImageObj.SetActive(false);
                handClickTimer = 0f;
            }
        }
    }

    /// <summary>
    /// After trialInterval seconds the hand returns to its start point, currentTrialNumber
    /// advances, and the picture for the new index is shown. The index wraps to 0 after the last
    /// entry of the current phase's target list (4 entries), so the four trials loop.
    /// </summary>
    private void ProcessingIdle()
    {
        trialTimer += Time.deltaTime;

        if (trialTimer > trialInterval)
        {
            ResetHand();
            Vector3 newHandPos = handStartPosition;

            handImageObj.transform.localPosition = newHandPos;
            trialState = TrialState.Moving;
            trialTimer = 0f;

            currentTrialNumber += 1;

            if (demoState == DemoState.Letters)
            {
                if (currentTrialNumber >= letterHandPosition.Count)
                {
                    currentTrialNumber = 0;
                }
            }
            else
            {
                if (currentTrialNumber >= numberHandPosition.Count)
                {
                    currentTrialNumber = 0;
                }
            }

            // Chooses the picture from the phase's picture list at the new index. Any code other
            // than 1 to 3 falls to the small-animal case.
            if (demoState == DemoState.Letters)
            {
                if (letterPositions[currentTrialNumber] == 1)
                {
                    topLargeFruitImageObj.SetActive(true);
                    topSmallFruitImageObj.SetActive(false);
                    topLargeAnimalImageObj.SetActive(false);
                    topSmallAnimalImageObj.SetActive(false);

                    bottomLargeFruitImageObj.SetActive(false);
                    bottomSmallFruitImageObj.SetActive(false);
                    bottomLargeAnimalImageObj.SetActive(false);
                    bottomSmallAnimalImageObj.SetActive(false);
                }
                else if (letterPositions[currentTrialNumber] == 2)
                {
                    topLargeAnimalImageObj.SetActive(true);

                    topLargeFruitImageObj.SetActive(false);
                    topSmallFruitImageObj.SetActive(false);
                    topSmallAnimalImageObj.SetActive(false);

                    bottomLargeFruitImageObj.SetActive(false);
                    bottomSmallFruitImageObj.SetActive(false);
                    bottomLargeAnimalImageObj.SetActive(false);
                    bottomSmallAnimalImageObj.SetActive(false);
                }
                else if (letterPositions[currentTrialNumber] == 3)
                {
                    topSmallFruitImageObj.SetActive(true);

                    topLargeFruitImageObj.SetActive(false);
                    topLargeAnimalImageObj.SetActive(false);
                    topSmallAnimalImageObj.SetActive(false);

                    bottomLargeFruitImageObj.SetActive(false);
                    bottomSmallFruitImageObj.SetActive(false);
                    bottomLargeAnimalImageObj.SetActive(false);
                    bottomSmallAnimalImageObj.SetActive(false);
                }
                else
                {
                    topSmallAnimalImageObj.SetActive(true);

                    topLargeFruitImageObj.SetActive(false);
                    topSmallFruitImageObj.SetActive(false);
                    topLargeAnimalImageObj.SetActive(false);

                    bottomLargeFruitImageObj.SetActive(false);
                    bottomSmallFruitImageObj.SetActive(false);
                    bottomLargeAnimalImageObj.SetActive(false);
                    bottomSmallAnimalImageObj.SetActive(false);
                }
            }
            else
            {
                // The Numbers phase uses the same codes but lights the bottom row.
                if (numberPositions[currentTrialNumber] == 1)
                {
                    bottomLargeFruitImageObj.SetActive(true);

                    topLargeFruitImageObj.SetActive(false);
                    topSmallFruitImageObj.SetActive(false);
                    topLargeAnimalImageObj.SetActive(false);
                    topSmallAnimalImageObj.SetActive(false);

                    bottomSmallFruitImageObj.SetActive(false);
                    bottomLargeAnimalImageObj.SetActive(false);
                    bottomSmallAnimalImageObj.SetActive(false);
                }
                else if (numberPositions[currentTrialNumber] == 2)
                {
                    bottomLargeAnimalImageObj.SetActive(true);

                    topLargeFruitImageObj.SetActive(false);
                    topSmallFruitImageObj.SetActive(false);
                    topLargeAnimalImageObj.SetActive(false);
                    topSmallAnimalImageObj.SetActive(false);

                    bottomLargeFruitImageObj.SetActive(false);
                    bottomSmallFruitImageObj.SetActive(false);
                    bottomSmallAnimalImageObj.SetActive(false);
                }
                else if (numberPositions[currentTrialNumber] == 3)
                {
                    bottomSmallFruitImageObj.SetActive(true);

                    topLargeFruitImageObj.SetActive(false);
                    topSmallFruitImageObj.SetActive(false);
                    topLargeAnimalImageObj.SetActive(false);
                    topSmallAnimalImageObj.SetActive(false);

                    bottomLargeFruitImageObj.SetActive(false);
                    bottomLargeAnimalImageObj.SetActive(false);
                    bottomSmallAnimalImageObj.SetActive(false);
                }
                else
                {
                    bottomSmallAnimalImageObj.SetActive(true);

                    topLargeFruitImageObj.SetActive(false);
                    topSmallFruitImageObj.SetActive(false);
                    topLargeAnimalImageObj.SetActive(false);
                    topSmallAnimalImageObj.SetActive(false);

                    bottomLargeFruitImageObj.SetActive(false);
                    bottomSmallFruitImageObj.SetActive(false);
                    bottomLargeAnimalImageObj.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Showing the overlay restores startAlpha, enables the pause icon, text and color swapper.
    /// Hiding it sets the image alpha to 0 and turns all three off.
    /// </summary>
    private void ToggleOverlay(bool showOverlay)
    {
        pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
        pauseIcon.enabled = showOverlay;
        pauseText.SetActive(showOverlay);

        Color tempColor = pauseOverlay.GetComponent<Image>().color;

        if (showOverlay)
        {
            tempColor.a = startAlpha;
        }
        else
        {
            tempColor.a = 0f;
        }

        pauseOverlay.GetComponent<Image>().color = tempColor;
    }

    /// <summary>
    /// Pausing destroys every press marker spawned so far, iterating from the end of the list.
    /// </summary>
    public void TogglePause()
    {
        playing = !playing;

        if (!playing)
        {
            for (int i = clickObjs.Count - 1; i >= 0; i--)
            {
                Destroy(clickObjs[i]);
            }
        }
    }

    private enum DemoState { Letters, Numbers };

    private enum TrialState { Moving, ClickDown, ClickUp, Idle };



    /// <summary>
    /// From Letters, moves to Numbers, plays the second instruction on screen 3, and restarts at
    /// trial 0 with the bottom large fruit. The hand's position is left unchanged here. From
    /// Numbers, it destroys the whole demo canvas.
    /// </summary>
    public void NextScreen()
    {
        Debug.Log("AttentionDemo::NextScreen: " + demoState);

        switch (demoState)
        {
            case DemoState.Letters:
                demoState = DemoState.Numbers;
                if (InsightManager.Instance.currentScreenIndex == 3)
                {
                    InsightManager.Instance.PlayAudioInstruction("taskSwitchingInstruction2");
                }
                ResetHand();
                currentTrialNumber = 0;

                bottomLargeFruitImageObj.SetActive(true);

                topLargeFruitImageObj.SetActive(false);
                topSmallFruitImageObj.SetActive(false);
                topLargeAnimalImageObj.SetActive(false);
                topSmallAnimalImageObj.SetActive(false);

                bottomSmallFruitImageObj.SetActive(false);
                bottomLargeAnimalImageObj.SetActive(false);
                bottomSmallAnimalImageObj.SetActive(false);
                break;
            case DemoState.Numbers:
                Destroy(localCanvas);
                break;
        }
    }

    /// <summary>
    /// Always returns to the Letters phase at trial 0, whatever the current phase, and replays the
    /// first instruction on screen 3.
    /// </summary>
    public void PrevScreen()
    {
        demoState = DemoState.Letters;
        if (InsightManager.Instance.currentScreenIndex == 3)
        {
            InsightManager.Instance.PlayAudioInstruction("taskSwitchingInstruction1");
        }

        ResetHand();
        currentTrialNumber = 0;

        // Restores the same starting picture that Start shows.
        topLargeFruitImageObj.SetActive(true);

        topSmallFruitImageObj.SetActive(false);
        topLargeAnimalImageObj.SetActive(false);
        topSmallAnimalImageObj.SetActive(false);

        bottomLargeFruitImageObj.SetActive(false);
        bottomSmallFruitImageObj.SetActive(false);
        bottomLargeAnimalImageObj.SetActive(false);
        bottomSmallAnimalImageObj.SetActive(false);
    }
}
