/*
 * Runs a looping, hand-animated demo of a block-tapping memory task on localCanvas. Start
 * registers the canvas with InsightManager if Camera.main and InsightManager.Instance already
 * exist; otherwise Update does it on a later frame, and Update also plays the first audio
 * instruction once. While playing, each Update expires pending deselects and steps one trial
 * state. The trial lights a sequence of blocks, moves a hand to tap them with click effects,
 * waits, then switches lists and repeats. TogglePause flips playing and shows the overlay, and
 * NextScreen tears the canvas down after the last instruction page.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DemoCorsiBlocks : MonoBehaviour, IDemoInsightAssessment
{
    // Custom type
    private class DeselectAfterTime
    {
        /// <summary>
        /// A block whose sprite Update resets to unselected once timer, advanced only while
        /// playing, passes interval (0.5 s); the entry is then removed from deselectAfterTime.
        /// </summary>
        public GameObject highlightedObj;
        public float timer;
        public float interval = 0.5f;

        public DeselectAfterTime(GameObject obj)
        {
            highlightedObj = obj;
        }
    }

    private List<DeselectAfterTime> deselectAfterTime;

    // Screens
    public GameObject localCanvas;

    // Image Objects
    public List<Image> imageObjects;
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
    /// Both sprite lists are indexed by currentBuildIndex, so each needs more than
    /// currentBuildIndex entries.
    /// </summary>
    public List<Sprite> unselectedSprite;
    public List<Sprite> selectedSprite;

    public Sprite sameSprite;
    public Sprite reverseSprite;

    /// <summary>
    /// Click effects spawned by ProcessMoving; TogglePause destroys every one recorded here when
    /// pausing.
    /// </summary>
    private List<GameObject> clickObjs;

    private bool instructionsFired;
    private bool cameraLoaded;
    /// <summary>
    /// Starts false, so the demo opens paused with the overlay shown until TogglePause is first
    /// called.
    /// </summary>
    private bool playing;
    /// <summary>
    /// The tap branch of ProcessMoving runs on every frame for clickWaitInterval, so this flag
    /// limits each tap to one click effect and one submit-button change.
    /// </summary>
    private bool clickCreated;
    /// <summary>
    /// The overlay alpha is captured in Start so ToggleOverlay can restore it after hiding the
    /// overlay with alpha 0.
    /// </summary>
    private float startAlpha = 1f;

    private GameObject clickPrefab;

    // Instruction
    private int currentInstructionPage;
    private int maxInstructionPage = 3;

    /// <summary>
    /// Selects the trial: 0 plays forwardList with forwardPositions, and 1 plays reverseList with
    /// reversePositions. Each list holds 1-based block numbers ending in -1. The -1 maps to index
    /// -2, matches no block, and only the three numbers are ever highlighted or selected.
    /// </summary>
    private int currentList;
    private int currentListPosition;

    /// <summary>
    /// Trial cycle driven from Update: Highlighting, Moving, Clicking, Idle, then back to
    /// Highlighting with the next list.
    /// </summary>
    private enum TrialState
    {
        Highlighting,
        Moving,
        Clicking,
        Idle
    }
    private TrialState trialState;
    private float highlightTimer;
    private float highlightInterval = 1f;
    private float handMoveTimer;
    private float handMoveInterval = 1f;
    private float handClickTimer;
    private float handClickInterval = 1f;
    private float trialTimer;
    private float trialInterval = 2f;
    /// <summary>
    /// Time after handMoveInterval during which the hand stays shrunk on its target, so each tap
    /// stage lasts 1.25 s.
    /// </summary>
    private const float clickWaitInterval = 0.25f;

    // Forward List
    private List<int> forwardList = new List<int>()
    {
        3,7,9,-1
    };

    // Reverse List
    private List<int> reverseList = new List<int>()
    {
        6, 4, 1, -1
    };

    /// <summary>
    /// The hand starts its first move from here, and ResetHand returns it here between trials.
    /// </summary>
    private Vector3 handStartPos = new Vector3(50, -130, 0);
    /// <summary>
    /// One hand target per list entry, walked in order. The last entry equals reversePositions[0],
    /// which the reverse walk reaches last, so both trials make their fourth tap at the same point.
    /// </summary>
    private List<Vector3> forwardPositions = new List<Vector3>()
    {
        new Vector3(91, 68, 0),
        new Vector3(-204, -38, 0),
        new Vector3(219, -50, 0),
        new Vector3(70, -145, 0)
    };
    /// <summary>
    /// Walked from the last entry to the first: move k targets index 3 - k and starts from index 4
    /// - k, which is the previous target.
    /// </summary>
    private List<Vector3> reversePositions = new List<Vector3>()
    {
        new Vector3(70, -145, 0),
        new Vector3(104, -16, 0),
        new Vector3(211, 117, 0),
        new Vector3(-142, 66, 0)
    };

    private int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    /// <summary>
    /// Registers the canvas and hides it unless currentScreenIndex is 3. At index 3 it is shown and
    /// the first instruction plays once. It then places the hidden hand, sets the direction per app
    /// type, lights the first block of the chosen list and fades the submit button.
    /// </summary>
    private void Start()
    {
        clickObjs = new List<GameObject>();

        deselectAfterTime = new List<DeselectAfterTime>();

        localCanvas.AddComponent<MainCameraSetter>();

        clickPrefab = (GameObject)Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset;

        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                // Everything is loaded
                cameraLoaded = true;

                InsightManager.Instance.demoCanvas = localCanvas;

                localCanvas.SetActive(false);

                if (InsightManager.Instance.currentScreenIndex == 3)
                {
                    localCanvas.SetActive(true);
                    instructionsFired = true;
                    InsightManager.Instance.PlayAudioInstruction("corsiblocksInstruction1");
                }
            }
            else
            {
                // Main camera exists, but the Insight Manager is not yet defined
                cameraLoaded = false;
            }
        }
        else
        {
            // Main camera doesn't exist
            cameraLoaded = false;
        }

        handImageObj.transform.localPosition = handStartPos;
        handImageObj.SetActive(false);

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            directionTextObj.text = MCP.Text("insight_assessment10_practice01_sidebaraction02");

            directionImageObj.gameObject.SetActive(false);

            // The junior app only ever plays the reverse list, and ProcessIdle keeps it at 1.
            currentList = 1;
        }
        else
        {
            directionTextObj.text = MCP.Text("insight_assessment02_practice01_sidebaraction01");
            directionImageObj.sprite = sameSprite;
        }
        
        HighlightObjects(false);

        // Start runs before any Update hides the overlay, so this holds the overlay's authored
        // alpha.
        startAlpha = pauseOverlay.GetComponent<Image>().color.a;

        FadeSubmitButton(true);
    }

    /// <summary>
    /// Pausing freezes every timer and pending deselect, because none of them advance outside the
    /// playing branch.
    /// </summary>
    private void Update()
    {
        // This is checking if the Camera is set up
        if (!cameraLoaded && Camera.main != null && InsightManager.Instance != null)
        {
            // Main camera and Insight Manager are loaded, time to set up canvas
            cameraLoaded = true;

            InsightManager.Instance.demoCanvas = localCanvas;

            localCanvas.SetActive(false);
        }

        // This is checking if the audio instructions have been played yet
        if (!instructionsFired && Camera.main != null && InsightManager.Instance != null
            && InsightManager.Instance.currentScreenIndex == 3)
        {
            instructionsFired = true;
            InsightManager.Instance.PlayAudioInstruction("corsiblocksInstruction1");
        }

        if (playing)
        {
            for (int i=0; i<deselectAfterTime.Count; i++)
            {
                deselectAfterTime[i].timer += Time.deltaTime;

                if (deselectAfterTime[i].timer > deselectAfterTime[i].interval)
                {
                    deselectAfterTime[i].highlightedObj.GetComponent<Image>().sprite = unselectedSprite[currentBuildIndex];

                    deselectAfterTime.RemoveAt(i);
                    // Step back so the entry shifted into slot i by RemoveAt is not skipped.
                    i--;
                }
            }

            switch(trialState)
            {
                case TrialState.Highlighting:
                    SetDirectionActive(false);
                    ProcessHighlighting();
                    break;
                case TrialState.Moving:
                    SetDirectionActive(true);
                    ProcessMoving();
                    break;
                case TrialState.Clicking:
                    SetDirectionActive(true);
                    ProcessClicking();
                    break;
                case TrialState.Idle:
                    SetDirectionActive(false);
                    ProcessIdle();
                    break;
            }

            // Called every frame, so the overlay always follows playing.
            ToggleOverlay(false);
        }
        else
        {
            ToggleOverlay(true);
        }
    }

    /// <summary>
    /// Hiding zeroes the Image alpha rather than deactivating the overlay, and showing restores
    /// startAlpha. BuildColorSwapper only runs while the overlay is shown.
    /// </summary>
    private void ToggleOverlay(bool showOverlay)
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
            c.a = 0;
        }

        pauseOverlay.GetComponent<Image>().color = c;
    }

    /// <summary>
    /// Only the click effects are cleared on pause. Trial state and timers are kept, so resuming
    /// continues mid-trial.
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

    /// <summary>
    /// The direction hint is hidden during Highlighting and Idle and shown during Moving and
    /// Clicking. The junior app type is left untouched, so its direction image, hidden in Start,
    /// stays hidden.
    /// </summary>
    private void SetDirectionActive(bool active)
    {
        if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            directionTextObj.gameObject.SetActive(active);
            directionImageObj.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Shows the button in solid colours for 0.5 s, then returns it to the faded look.
    /// </summary>
    private IEnumerator HighlightSubmitButton()
    {
        submitButtonImage.color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary, 1);

        submitButtonText.color = Color.white;

        yield return new WaitForSeconds(0.5f);

        FadeSubmitButton(true);
    }

    /// <summary>
    /// With fade false the button is white with secondary-colour text at full alpha; with fade true
    /// both drop to 0.25 alpha.
    /// </summary>
    private void FadeSubmitButton(bool fade)
    {
        Color newWhite = Color.white;
        Color newPurple = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary, 1);

        if (fade)
        {
            newWhite.a = 0.25f;
            newPurple.a = 0.25f;
        }

        submitButtonImage.color = newWhite;

        submitButtonText.color = newPurple;
    }

    /// <summary>
    /// With _unselectAll every block gets the unselected sprite. Otherwise only the block at
    /// currentListPosition of the active list is selected. Example: forward list at position 1
    /// holds 7, so imageObjects[6] lights.
    /// </summary>
    private void HighlightObjects(bool _unselectAll)
    {
        for (int i=0; i<imageObjects.Count; i++)
        {
            if (_unselectAll)
            {
                imageObjects[i].sprite = unselectedSprite[currentBuildIndex];
                continue;
            }

            bool highlight = false;

            if (currentList == 0)
            {
                if (i == forwardList[currentListPosition] - 1)
                {
                    highlight = true;
                }
            }
            else
            {
                if (i == reverseList[currentListPosition] - 1)
                {
                    highlight = true;
                }
            }

            if (highlight)
            {
                imageObjects[i].sprite = selectedSprite[currentBuildIndex];
            }
            else
            {
                imageObjects[i].sprite = unselectedSprite[currentBuildIndex];
            }
        }
    }

    /// <summary>
    /// Each block stays lit for the first second, all blocks clear for the next second, and after
    /// two seconds the position advances. Forward: positions 0, 1 and 2 light blocks 3, 7 and 9.
    /// Advancing to 3 fails 3 &lt; 4 - 1, so the -1 is never shown, and the hand appears for
    /// Moving.
    /// </summary>
    private void ProcessHighlighting()
    {
        highlightTimer += Time.deltaTime;

        if (highlightTimer > highlightInterval)
        {
            // human choice pause
            if (highlightTimer < highlightInterval * 2)
            {
                HighlightObjects(true);
            }
            else
            {
                currentListPosition++;

                int countListAmount = currentList == 0 ? forwardList.Count : reverseList.Count;

                if (currentListPosition < countListAmount - 1)
                {
                    HighlightObjects(false);

                    highlightTimer = 0;
                }
                else
                {
                    HighlightObjects(true);
                    handImageObj.SetActive(true);

                    trialState = TrialState.Moving;
                    currentListPosition = 0;
                    handMoveTimer = 0;
                }
            }
        }
    }

    /// <summary>
    /// Each tap takes 1.25 s. For the first second the hand lerps toward its target. After that it
    /// shrinks to 0.75, the target block is selected and queued for deselect, and one click effect
    /// spawns. At 1.25 s the hand regains full size and the next position begins. Four taps are
    /// made, one per list entry, before Clicking starts.
    /// </summary>
    private void ProcessMoving()
    {
        handMoveTimer += Time.deltaTime;

        float t = 1f;

        int currentListAmount = currentList == 0 ? forwardList.Count : reverseList.Count;

        if (handMoveTimer > handMoveInterval)
        {
            // Set to selected
            List<int> currentList_S = currentList == 0 ? forwardList : reverseList;

            int currentListPosition_S = currentListPosition;

            if (currentList == 1)
            {
                // Reverse taps read the list backwards: Count - 2 - position gives 2, 1, 0, -1, so
                // blocks 1, 4 and 6 are selected.
                currentListPosition_S = currentList_S.Count - 2 - currentListPosition;
            }

            // The reverse fourth tap gives -1 and is skipped here. The forward fourth tap reads
            // the -1 terminator, whose index -2 fails the next check.
            if (currentListPosition_S >= 0)
            {
                int currentItemIndex = currentList_S[currentListPosition_S]-1;

                if (currentItemIndex >= 0)
                {
                    imageObjects[currentItemIndex].sprite = selectedSprite[currentBuildIndex];

                    deselectAfterTime.Add(new DeselectAfterTime(imageObjects[currentItemIndex].gameObject));
                }
            }

            if (!clickCreated)
            {
                clickCreated = true;

                GameObject newClick = Instantiate(clickPrefab);
                newClick.transform.SetParent(localCanvas.transform);

                RectTransform rt = handImageObj.GetComponent<RectTransform>();

                Vector3 newPos = handImageObj.transform.position;
                // Offsets the effect from the hand's pivot by fractions of the hand's rect size.
                newPos.x -= rt.rect.width * 0.025f;
                newPos.y += rt.rect.height * 0.05f;

                newClick.transform.position = newPos;
                clickObjs.Add(newClick);

                // Every tap here undoes the fade, and the fourth tap (position 3 of 4) also starts
                // the submit flash, which ends faded.
                if (currentListPosition < currentListAmount)
                {
                    FadeSubmitButton(false);

                    if (currentListPosition == currentListAmount - 1)
                    {
                        StartCoroutine(HighlightSubmitButton());
                    }
                }
                else
                {
                    FadeSubmitButton(true);
                }
            }

            handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

            if (handMoveTimer > handMoveInterval + clickWaitInterval)
            {
                clickCreated = false;
                currentListPosition++;
                handImageObj.transform.localScale = Vector3.one;

                if (currentListPosition < currentListAmount)
                {
                    handMoveTimer = 0;
                }
                else
                {
                    // Stop Moving and start clicking
                    trialState = TrialState.Clicking;
                    currentListPosition = 0;
                    handClickTimer = 0;
                }
            }
        }
        else
        {
            // t runs from 0 to 1 over handMoveInterval.
            t = handMoveTimer / handMoveInterval;

            if (currentListPosition < currentListAmount)
            {
                Vector3 end = Vector3.zero;
                Vector3 start = handStartPos;

                if (currentList == 0)
                {
                    end = forwardPositions[currentListPosition];

                    if (currentListPosition > 0)
                    {
                        start = forwardPositions[currentListPosition - 1];
                    }
                }
                else
                {
                    end = reversePositions[reversePositions.Count - 1 - currentListPosition];

                    if (currentListPosition > 0)
                    {
                        start = reversePositions[reversePositions.Count - currentListPosition];
                    }
                }

                handImageObj.transform.localPosition = Vector3.Lerp(start, end, t);
            }
        }
    }

    /// <summary>
    /// Holds the hand in place for handClickInterval, then hides it and enters Idle.
    /// </summary>
    private void ProcessClicking()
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
    /// After trialInterval, resets the hand and picks the next list, then lights its first block.
    /// That first block uses currentListPosition 0, left by ProcessMoving.
    /// </summary>
    private void ProcessIdle()
    {
        trialTimer += Time.deltaTime;

        if (trialTimer > trialInterval)
        {
            ResetHand();

            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                currentList = 1;

                directionTextObj.text = MCP.Text("insight_assessment10_practice01_sidebaraction02");
                directionImageObj.sprite = reverseSprite;
            }
            else
            {
                // Going from 1 to 2 wraps back to 0, so other app types alternate forward and
                // reverse trials and swap the text and direction sprite to match.
                currentList++;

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
            }

            HighlightObjects(false);

            trialState = TrialState.Highlighting;
            highlightTimer = 0;
        }
    }

    /// <summary>
    /// Clears all trial timers and returns the hidden hand to handStartPos.
    /// </summary>
    private void ResetHand()
    {
        handMoveTimer = 0f;
        handClickTimer = 0;
        trialTimer = 0;
        highlightTimer = 0;

        trialState = TrialState.Highlighting;

        handImageObj.SetActive(false);
        handImageObj.transform.localPosition = handStartPos;
    }

    /// <summary>
    /// Counts instruction pages. With maxInstructionPage at 3, the third call from page 0 stops the
    /// audio and destroys the demo canvas.
    /// </summary>
    public void NextScreen()
    {
        currentInstructionPage++;
        if (currentInstructionPage >= maxInstructionPage)
        {
            InsightManager.Instance.StopAudioInstructions();
            Destroy(this.localCanvas);
        }
    }

    /// <summary>
    /// Only decrements the page counter; nothing on screen changes here.
    /// </summary>
    public void PrevScreen()
    {
        currentInstructionPage--;
    }
}
