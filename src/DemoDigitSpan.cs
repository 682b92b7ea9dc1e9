/*
 * Runs a looping, self-playing demo of a digit span task: a sequence of number tiles is announced
 * by audio, then a hand image moves to each tile and ends on the submit button. Update drives a
 * state machine that cycles Highlighting, Moving, Clicking and Idle, and each phase's Process
 * method advances its own timer and hands off to the next. All phases share currentList (forward
 * or reverse), currentListPosition and the sentinel-terminated digit lists. Playback runs only
 * while playing is true; otherwise a pause overlay is shown. On the junior app type every trial
 * runs in reverse, and the other app types alternate forward and reverse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DemoDigitSpan : MonoBehaviour, IDemoInsightAssessment
{
    /// <summary>
    /// Pairs a tile that was lit during the hand animation with its own timer; Update restores the
    /// tile's unselected colour once timer passes interval, then drops the entry.
    /// </summary>
    class DeselectAfterTime
    {
        public GameObject highlightedObj;
        public float timer;
        public float interval = 0.5f;

        public DeselectAfterTime(GameObject obj)
        {
            highlightedObj = obj;
        }
    }

    /// <summary>
    /// Update cycles through these states in the order Idle, Highlighting, Moving, Clicking and
    /// back to Idle.
    /// </summary>
    enum TrialState
    {
        Highlighting,
        Moving,
        Clicking,
        Idle
    }

    List<DeselectAfterTime> deselectAfterTime;

    public GameObject localCanvas;
    public List<GameObject> imageObjects;
    public Image directionImageObj;
    public TextMeshProUGUI directionTextObj;
    public Image submitButtonImage;
    public TextMeshProUGUI submitButtonText;
    public GameObject pauseOverlay;
    public Image pauseIcon;
    public GameObject pauseText;
    public GameObject handImageObj;

    public GameObject debugListener;

    /// <summary>
    /// Both colour lists are indexed by currentBuildIndex, so each must hold an entry for every
    /// build index that can be returned.
    /// </summary>
    public List<ColourBank.ColourType> unselectedSprite;
    public List<ColourBank.ColourType> selectedSprite;
    public Sprite sameSprite;
    public Sprite reverseSprite;
    /// <summary>
    /// Start fills the first twelve slots, so slot n - 1 holds the clip for digit n.
    /// </summary>
    public AudioClip[] numberAudioClip;
    public AudioClip sameClip;
    public AudioClip reverseClip;
    List<GameObject> clickObjs;
    /// <summary>
    /// Set once the instruction audio has been started, so that Update does not restart it every
    /// frame.
    /// </summary>
    bool instructionsFired = false;
    /// <summary>
    /// Set once the canvas has been handed to InsightManager; Update retries while it stays false.
    /// </summary>
    bool cameraLoaded = false;
    bool playing = false;
    /// <summary>
    /// Guards ProcessMoving so that only one click effect is spawned per hand step, even though
    /// that branch runs on every frame of the press.
    /// </summary>
    bool clickCreated = false;
    /// <summary>
    /// Overlay alpha captured in Start, restored whenever the pause overlay is shown again.
    /// </summary>
    float startAlpha = 1;
    GameObject clickPrefab;

    int currentInstructionPage = 0;
    int maxInstructionPage = 3;

    // 0 == forwards, 1 == reverse
    int currentList = 1;
    int currentListPosition = 0;

    /// <summary>
    /// Entries are 1-based tile numbers, and the trailing -1 marks the submit-button step. The
    /// count of four therefore means three digit steps plus one submit step, and this count drives
    /// both the highlighting and the moving loops.
    /// </summary>
    List<int> forwardList = new List<int> { 3, 7, 9, -1 };
    List<int> reverseList = new List<int> { 6, 4, 1, -1 };

    TrialState trialState = TrialState.Idle;

    float highlightTimer;
    float highlightInterval = 1;

    float handMoveTimer;
    float handMoveInterval = 1;

    float handClickTimer;
    float handClickInterval = 1;

    float trialTimer;
    float trialInterval = 2;
    /// <summary>
    /// Length of the hand's press, after its one-second move, before it steps on; also how long the
    /// submit button stays lit.
    /// </summary>
    const float clickWaitInterval = 0.5f;

    Vector3 handStartPos = new Vector3(50, -130, 0);
    /// <summary>
    /// One hand target per forwardList entry, in order. The last entry is the submit-button spot,
    /// and it equals reversePositions[0].
    /// </summary>
    List<Vector3> forwardPositions = new List<Vector3>
    {
        new Vector3(122, 14, 0),
        new Vector3(-51, -82.5f, 0),
        new Vector3(-108, 14, 0),
        new Vector3(10, -185, 0)
    };

    /// <summary>
    /// Walked from the end during reverse trials: step 0 aims at index 3 and step 3 at index 0, the
    /// submit spot.
    /// </summary>
    List<Vector3> reversePositions = new List<Vector3>
    {
        new Vector3(10, -185, 0),
        new Vector3(6, -103, 0),
        new Vector3(102, -42, 0),
        new Vector3(63.5f, 116, 0)
    };

    const string juniorBackwardsClipPath = "Audio/Insight/ZP30J/insight_assessment10_practice01_sidebaraction02_ZP30J";
    /// <summary>
    /// Field initializer, evaluated when the component is constructed; it selects the colour from
    /// each colour list.
    /// </summary>
    int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    private void Start()
    {
        // Forces every tile to 30 by 30 before any highlighting.
        foreach (GameObject obj in imageObjects)
        {
            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(30, 30);
        }

        clickObjs = new List<GameObject>();
        deselectAfterTime = new List<DeselectAfterTime>();

        localCanvas.AddComponent<MainCameraSetter>();

        clickPrefab = (GameObject)Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset;
        sameClip = (AudioClip)Resources.LoadAsync("Audio/Insight/insight_assessment02_practice01_sidebaraction01").asset;

        // The junior app type gets its own reverse-direction clip, while other app types use the
        // standard one.
        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            reverseClip = (AudioClip)Resources.LoadAsync(juniorBackwardsClipPath).asset;
        else
            reverseClip = (AudioClip)Resources.LoadAsync("Audio/Insight/insight_assessment02_practice01_sidebaraction02").asset;

        // Builds paths with a two-digit suffix: i = 7 gives "insight_numbers_07", and i = 12 gives
        // "insight_numbers_12". Each clip is stored at i - 1.
        for (int i = 1; i <= 12; ++i)
        {
            string clipPath = "Audio/Numbers/insight_numbers_";

            if (i < 10)
                clipPath += "0";

            numberAudioClip[i - 1] = (AudioClip)Resources.LoadAsync(clipPath + i).asset;
        }

        // The canvas can be registered only when both a main camera and InsightManager exist.
        // Otherwise cameraLoaded stays false and Update keeps retrying each frame.
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                cameraLoaded = true;
                InsightManager.Instance.demoCanvas = localCanvas;
                localCanvas.SetActive(false);

                // When the manager is already on screen index 3, the canvas is shown and the first
                // instruction audio starts immediately, and instructionsFired stops Update from
                // replaying it.
                if (InsightManager.Instance.currentScreenIndex == 3)
                {
                    localCanvas.SetActive(true);
                    instructionsFired = true;
                    InsightManager.Instance.PlayAudioInstruction("digitspanInstruction1");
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

        // The hand starts hidden at its rest position; ProcessHighlighting reveals it when the
        // Moving phase begins.
        handImageObj.transform.localPosition = handStartPos;
        handImageObj.SetActive(false);

        // Sets the opening direction label and icon to match the first trial: reverse on the
        // junior app type, same-order on the others.
        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            directionTextObj.text = MCP.Text("insight_assessment10_practice01_sidebaraction02");
            directionImageObj.sprite = reverseSprite;
            currentList = 1;
            reverseClip = (AudioClip)Resources.LoadAsync(juniorBackwardsClipPath).asset;
        }
        else
        {
            directionTextObj.text = MCP.Text("insight_assessment02_practice01_sidebaraction01");
            directionImageObj.sprite = sameSprite;
        }

        HighlightObjects(true);
        // Must run before any ToggleOverlay call, because the overlay alpha is zeroed while
        // playing.
        startAlpha = pauseOverlay.GetComponent<Image>().color.a;
        FadeSubmitButton(true);
    }

    void Update()
    {
        // Registers the canvas late if the camera or manager was not ready in Start; in this path
        // the canvas is left hidden.
        if(!cameraLoaded && Camera.main != null)
        {
            if(InsightManager.Instance != null)
            {
                cameraLoaded = true;
                InsightManager.Instance.demoCanvas = localCanvas;
                localCanvas.SetActive(false);
            }
           
        }

        // Plays the first instruction the first time the manager reaches screen index 3,
        // independently of whether the canvas was registered.
        if (!instructionsFired && Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                if (InsightManager.Instance.currentScreenIndex == 3)
                {
                    instructionsFired = true;
                    InsightManager.Instance.PlayAudioInstruction("digitspanInstruction1");
                }
            }
        }

        if (playing)
        {
            // Deselection timers advance only while playing, so pausing freezes a lit tile until
            // play resumes.
            for (int i = 0; i < deselectAfterTime.Count; ++i)
            {
                deselectAfterTime[i].timer += Time.deltaTime;

                if (deselectAfterTime[i].timer > deselectAfterTime[i].interval)
                {
                    deselectAfterTime[i].highlightedObj.GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(unselectedSprite[currentBuildIndex], 1);
                    deselectAfterTime[i].highlightedObj.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = SolriVioUtility.SetColorFromColorType(unselectedSprite[currentBuildIndex], 1);

                    // If we've deselected an object we want to make sure to remove this element from the list to avoid redundant looping
                    deselectAfterTime.RemoveAt(i);
                    // Steps the index back after RemoveAt so that the element shifted into slot i
                    // is not skipped.
                    --i;
                    continue;
                }
            }

            // Direction text and icon show only while the hand is acting out the answer, and never
            // on the junior app type.
            switch (trialState)
            {
                case TrialState.Highlighting:
                    SetDirectionActive(false);
                    ProcessHighlighting();
                    break;
                case TrialState.Moving:
                    if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                        SetDirectionActive(true);
                    ProcessMoving();
                    break;
                case TrialState.Clicking:
                    if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                        SetDirectionActive(true);
                    ProcessClicking();
                    break;
                case TrialState.Idle:
                    SetDirectionActive(false);
                    ProcessIdle();
                    break;
            }

            // Called every frame in both branches, so the overlay always mirrors the playing flag.
            ToggleOverlay(false);
        }
        else
        {
            ToggleOverlay(true);
        }
    }

    /// <summary>
    /// Hides the overlay by zeroing its alpha rather than deactivating it, and also disables its
    /// colour swapper, icon and text.
    /// </summary>
    void ToggleOverlay(bool showOverlay)
    {
        pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
        pauseIcon.enabled = showOverlay;
        pauseText.SetActive(showOverlay);
        Color color = pauseOverlay.GetComponent<Image>().color;

        if (showOverlay)
        {
            color.a = startAlpha;
        }
        else
        {
            color.a = 0;
        }

        pauseOverlay.GetComponent<Image>().color = color;
    }

    /// <summary>
    /// Pausing leaves trialState and every timer untouched, so resuming continues the same phase.
    /// Click effects spawned so far are destroyed.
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

    void SetDirectionActive(bool active)
    {
        directionTextObj.gameObject.SetActive(active);
        directionImageObj.gameObject.SetActive(active);
    }

    /// <summary>
    /// Started only on the submit-button step. It swaps the button to a secondary-coloured
    /// background with white text, then fades it back after clickWaitInterval.
    /// </summary>
    IEnumerator HighlightSubmitButton()
    {
        // We wil only run this function when only one of the frames has been highlighted
        submitButtonImage.color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary, 1);
        submitButtonText.color = Color.white;

        yield return new WaitForSeconds(clickWaitInterval);

        FadeSubmitButton(true);
    }

    /// <summary>
    /// Passing false shows the button at full opacity (white image, secondary-coloured text).
    /// Passing true applies the same colours at 0.25 alpha.
    /// </summary>
    void FadeSubmitButton(bool fade)
    {
        Color imageColor = Color.white;
        Color textColor = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary, 1);

        if(fade)
        {
            // We will fade the submit button so that it's clearer that it isn't needed in the demo
            imageColor.a = 0.25f;
            textColor.a = 0.25f;
        }

        submitButtonImage.color = imageColor;
        submitButtonText.color = textColor;
    }

    /// <summary>
    /// With true, every tile gets the unselected colour. With false, only the tile whose index
    /// equals the current list entry minus one is lit, so the -1 sentinel lights no tile.
    /// </summary>
    void HighlightObjects(bool _unselectAll)
    {
        for (int i = 0; i < imageObjects.Count; ++i)
        {
            if (_unselectAll)
            {
                imageObjects[i].GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(unselectedSprite[currentBuildIndex], 1);
                imageObjects[i].transform.Find("Text").GetComponent<TextMeshProUGUI>().color = SolriVioUtility.SetColorFromColorType(unselectedSprite[currentBuildIndex], 1);
            }
            else
            {
                bool highlightObj = false;

                if (currentList == 0)
                {
                    if (i == forwardList[currentListPosition] - 1)
                    {
                        highlightObj = true;
                    }
                }
                else
                {
                    if (i == reverseList[currentListPosition] - 1)
                    {
                        highlightObj = true;
                    }
                }

                if (highlightObj)
                {
                    imageObjects[i].GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(selectedSprite[currentBuildIndex], 1);
                    imageObjects[i].transform.Find("Text").GetComponent<TextMeshProUGUI>().color = SolriVioUtility.SetColorFromColorType(selectedSprite[currentBuildIndex], 1);
                }
                else
                {
                    imageObjects[i].GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(unselectedSprite[currentBuildIndex], 1);
                    imageObjects[i].transform.Find("Text").GetComponent<TextMeshProUGUI>().color = SolriVioUtility.SetColorFromColorType(unselectedSprite[currentBuildIndex], 1);
                }
            }
        }
    }

    /// <summary>
    /// The digit at position 0 is announced by ProcessIdle before this state starts. Each later
    /// step waits two seconds. Between one and two seconds all tiles are reset, and at two seconds
    /// the position advances and the next digit is announced.
    /// </summary>
    void ProcessHighlighting()
    {
        highlightTimer += Time.deltaTime;
        if (highlightTimer > highlightInterval)
        {
            // We want to reset the highlighted objects in the middle of interval
            if (highlightTimer < highlightInterval * 2)
            {
                HighlightObjects(true);
                return;
            }

            // Must have reached either the end of the interval, or the end of the current image set
            currentListPosition += 1;
            int displayLength = currentList == 0 ? forwardList.Count : reverseList.Count;

            if (currentListPosition < displayLength - 1)
            {

                //no highlight
                int i = -1;

                if (currentList == 0)
                {
                    i = forwardList[currentListPosition];
                }
                else
                {
                    i = reverseList[currentListPosition];
                }

                if(i != -1)
                {
                    PlayAudioClip(i - 1);
                }
                highlightTimer = 0;
            }
            else
            {
                // Ends the announcement phase: it shows the hand, rewinds the position for the
                // Moving walk, and speaks the direction prompt.
                HighlightObjects(true);
                handImageObj.SetActive(true);
                trialState = TrialState.Moving;
                currentListPosition = 0;
                handMoveTimer = 0;

                //makes sure no audio plays if audio from the intial instructions is still playing
                bool isPlaying = true;
                if(InsightManager.Instance != null)
                {
                    if (SoundManager.Instance.IsSoundPlaying(InsightManager.Instance.currentAudioInstruction._AudioClip))
                    {
                        isPlaying = false;
                    }
                }            

                if (isPlaying)
                {
                    if (currentList == 0)
                    {
                        SoundManager.Instance.PlaySound(sameClip, "speech", 1, 1);
                    }else if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                    {
                        SoundManager.Instance.PlaySound(reverseClip, "speech", 1, 1);
                    }
                }
               
            }
        }
    }

    /// <summary>
    /// Each step lasts handMoveInterval plus clickWaitInterval. For the first second, the hand
    /// lerps from the previous target (or from its start position) to the current target. After
    /// that, it presses: the tile lights, a click effect is spawned, and the hand shrinks to 0.75
    /// scale. At 1.5 seconds the step advances, and after the last step the state switches to
    /// Clicking.
    /// </summary>
    void ProcessMoving()
    {
        handMoveTimer += Time.deltaTime;

        float lerpValue = 1;
        int displayLength = currentList == 0 ? forwardList.Count : reverseList.Count;

        if (handMoveTimer > handMoveInterval)
        {
            // First let's make sure to highlight the right element
            List<int> displayList = currentList == 0 ? forwardList : reverseList;
            int imagePosition = currentListPosition;
            // If we're at reverse then we need to reverse our positional lists
            if (currentList == 1)
            {
                // Reverse trials light the list from the end, excluding the sentinel. With Count
                // 4, position 0 maps to index 2 (tile 1), position 2 maps to index 0 (tile 6), and
                // position 3 maps to -1, which lights nothing.
                imagePosition = displayList.Count - 2 - currentListPosition;
            }

            if (imagePosition >= 0)
            {
                int currentPosition = displayList[imagePosition] - 1;
                // The sentinel -1 yields -2, so the submit-button step lights no tile.
                if (currentPosition >= 0)
                {
                    imageObjects[currentPosition].GetComponent<Image>().color = SolriVioUtility.SetColorFromColorType(selectedSprite[currentBuildIndex], 1);
                    imageObjects[currentPosition].transform.Find("Text").GetComponent<TextMeshProUGUI>().color = SolriVioUtility.SetColorFromColorType(selectedSprite[currentBuildIndex], 1);
                    // Registers the lit tile with the deselection list, so that Update restores
                    // its colour 0.5 seconds later.
                    deselectAfterTime.Add(new DeselectAfterTime(imageObjects[currentPosition]));
                }
            }

            if (!clickCreated)
            {
                clickCreated = true;
                GameObject clickObj = Instantiate(clickPrefab);
                clickObj.transform.SetParent(localCanvas.transform);
                RectTransform handRect = handImageObj.GetComponent<RectTransform>();
                Vector3 clickObjPosition = handImageObj.transform.position;
                // Places the click effect slightly left of and above the hand's pivot: 2.5% of its
                // width to the left and 5% of its height upward.
                clickObjPosition.x -= handRect.rect.width * 0.025f;
                clickObjPosition.y += handRect.rect.height * 0.05f;
                clickObj.transform.position = clickObjPosition;
                clickObjs.Add(clickObj);

                // We don't want to highlight when we're completely done with all the values
                if (currentListPosition < displayLength)
                {
                    FadeSubmitButton(false);

                    // Then we want to highlight the non-complete button
                    if (currentListPosition == displayLength - 1)
                    {
                        StartCoroutine(HighlightSubmitButton());
                    }
                }
                else
                {
                    // We don't need to highlight (just keep it faded)
                    FadeSubmitButton(true);
                }
            }

            handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1);

            // The press phase spans the half-second after the move. Resetting clickCreated lets
            // the next step spawn its own effect.
            if (handMoveTimer > handMoveInterval + clickWaitInterval)
            {
                clickCreated = false;
                currentListPosition += 1;
                handImageObj.transform.localScale = Vector3.one;

                if (currentListPosition < displayLength)
                {
                    handMoveTimer = 0;
                }
                else
                {
                    trialState = TrialState.Clicking;
                    currentListPosition = 0;
                    handClickTimer = 0;
                }
            }
        }
        else
        {
            // Runs only while handMoveTimer is at most handMoveInterval, so lerpValue stays within
            // 0 to 1.
            lerpValue = handMoveTimer / handMoveInterval;

            if (currentListPosition < displayLength)
            {
                Vector3 goalPos = Vector3.zero;
                Vector3 startPos = handStartPos;

                if (currentList == 0)
                {
                    goalPos = forwardPositions[currentListPosition];
                    if (currentListPosition > 0)
                    {
                        startPos = forwardPositions[currentListPosition - 1];
                    }
                }
                else
                {
                    // Mirrors the reverse lighting order. Position 0 aims at reversePositions[3],
                    // and the previous target for position p is index 4 - p, which was the goal of
                    // step p - 1.
                    goalPos = reversePositions[(reversePositions.Count - 1) - currentListPosition];
                    if (currentListPosition > 0)
                    {
                        startPos = reversePositions[reversePositions.Count - currentListPosition];
                    }
                }

                Vector3 handPos = Vector3.Lerp(startPos, goalPos, lerpValue);
                handImageObj.transform.localPosition = handPos;
            }
        }
    }

    /// <summary>
    /// Holds the hidden-button pose for handClickInterval, then hides the hand and starts the Idle
    /// countdown.
    /// </summary>
    void ProcessClicking()
    {
        handClickTimer += Time.deltaTime;
        if (handClickTimer > handClickInterval)
        {
            trialState = TrialState.Idle;
            handImageObj.SetActive(false);
            trialTimer = 0;
        }
    }

    /// <summary>
    /// After trialInterval, it resets the hand and timers, chooses the next direction, announces
    /// the first digit of that list, and starts Highlighting. currentListPosition is still 0 here,
    /// because it was rewound when Moving ended.
    /// </summary>
    void ProcessIdle()
    {
        int i = -1;

        trialTimer += Time.deltaTime;

        if (trialTimer > trialInterval)
        {
            ResetHand();

            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                currentList = 1;
                // On the junior app type, the value read here only gates whether audio plays; the
                // clip itself is chosen below.
                i = reverseList[currentList];
                directionTextObj.text = MCP.Text("insight_assessment10_practice01_sidebaraction02");
                directionImageObj.sprite = reverseSprite;
            }          
            else
            {
                // Toggles the list on non-junior builds: 1 becomes 2 and wraps to 0 (forward), and
                // 0 becomes 1 (reverse). The direction label and icon are updated to match.
                currentList += 1;

                if (currentList > 1)
                {
                    currentList = 0;
                    directionTextObj.text = MCP.Text("insight_assessment02_practice01_sidebaraction01");
                    directionImageObj.sprite = sameSprite;
                }
                else
                {
                    directionTextObj.text = MCP.Text("insight_assessment02_practice01_sidebaraction02");
                    directionImageObj.sprite = reverseSprite;
                }

                if (currentList == 0)
                {
                    i = forwardList[currentListPosition];
                }
                else
                {
                    i = reverseList[currentListPosition];
                }
            }

            if (i != -1)
            {
                //the hardcoded index here makes juniors play audio from the instructions page
                if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    PlayAudioClip(i - 1);
                }
                else
                {
                    // Index 5 is the clip loaded from the "06" path in Start.
                    PlayAudioClip(5);
                }
                             
            }

            // ResetHand already sets this state; it is set again here together with zeroing
            // highlightTimer, so the first two-second step starts cleanly.
            trialState = TrialState.Highlighting;
            highlightTimer = 0;
        }
    }

    /// <summary>
    /// Returns every phase timer to zero and hides the hand at its start position, ready for the
    /// next trial.
    /// </summary>
    void ResetHand()
    {
        handMoveTimer = 0;
        handClickTimer = 0;
        trialTimer = 0;
        highlightTimer = 0;
        trialState = TrialState.Highlighting;
        handImageObj.SetActive(false);
        handImageObj.transform.localPosition = handStartPos;
    }

    /// <summary>
    /// Expects a zero-based index into numberAudioClip, so digit n is passed as n - 1.
    /// </summary>
    void PlayAudioClip(int i)
    {
        // The flag is true when playback is allowed. It becomes false only if the manager exists
        // and its current instruction clip is still sounding; with no manager, the clip plays.
        bool isPlaying = true;
        if(InsightManager.Instance != null)
        {
            if (SoundManager.Instance.IsSoundPlaying(InsightManager.Instance.currentAudioInstruction._AudioClip))
            {
                isPlaying = false;
            }
        }       

        if (isPlaying)
        {
            SoundManager.Instance.PlaySound(numberAudioClip[i], "speech", 1, 1);
        }
    }

    /// <summary>
    /// After the third page, it stops the instruction audio and destroys the demo canvas.
    /// </summary>
    public void NextScreen()
    {
        currentInstructionPage += 1;
        if (currentInstructionPage >= maxInstructionPage)
        {
            InsightManager.Instance.StopAudioInstructions();
            GameObject.Destroy(localCanvas);
        }
    }

    /// <summary>
    /// Only moves the counter that NextScreen compares against maxInstructionPage.
    /// </summary>
    public void PrevScreen()
    {
        currentInstructionPage -= 1;
    }
}
