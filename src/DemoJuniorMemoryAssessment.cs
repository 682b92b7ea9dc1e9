/*
 * Runs a self-playing demonstration of a memory question: an image is shown with a countdown, then
 * a question panel appears, an animated hand ticks the answer checkboxes in order, moves to and
 * presses a submit button, and the cycle repeats. ChangeState drives an InternalState machine by
 * calling CleanUpState for the old state and InitState for the new one. While unpaused, Update
 * calls one per-state update method each frame. With longTermAssessment set, the image phase is
 * skipped and the cycle loops from ReadingQuestion. Nothing advances until the main camera and
 * InsightManager both exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using UnityEngine.Networking;
using static MCP;
using TMPro;

public class DemoJuniorMemoryAssessment : MonoBehaviour, IDemoInsightAssessment
{
    public GameObject localCanvas;
    
    public GameObject memoryImageObj;

    /// <summary>
    /// Panel holding the question and checkboxes, shown from ReadingQuestion until ClickingSubmit
    /// is cleaned up.
    /// </summary>
    public GameObject answeringObjectParent;
    /// <summary>
    /// Order must match answerPositions and the 1-based numbers in correctAnswerList; Start also
    /// indexes a four-entry placeholder list by checkbox, so at most four checkboxes fit.
    /// </summary>
    public List<Toggle> checkboxObjs;
    /// <summary>
    /// When true, the image phase is skipped and each cycle restarts at ReadingQuestion.
    /// </summary>
    public bool longTermAssessment = false;

    public GameObject pauseOverlay;
    public Image pauseImage;
    public GameObject pauseText;
    public GameObject handImageObj;
    public GameObject debugListener;

    private List<GameObject> clickObjs;
    private GameObject clickPrefab;

    public TextMeshProUGUI timerText;
    /// <summary>
    /// Starts true, so the demo is frozen behind the overlay until TogglePause is first called.
    /// </summary>
    private bool isPaused = true;
    /// <summary>
    /// Limits each press to one click effect while the hand is held past a phase's interval; reset
    /// in the animating branch and in CleanUpState.
    /// </summary>
    private bool clickCreated = false;
    private bool cameraLoaded = false;

    /// <summary>
    /// Phases of one demo cycle, in the order they normally run.
    /// </summary>
    public enum InternalState
    {
        Init = 0,
        ShowingImage = 1,
        ReadingQuestion = 2,
        SelectingAnswer = 3,
        ClickingSubmit = 4,
    }
    private InternalState internalState = InternalState.Init;

    /// <summary>
    /// Localised question text and its answer texts, built in Start.
    /// </summary>
    private class QuestionData
    {
        public string questionString;
        public List<string> answerStrings;

        public QuestionData()
        {
            answerStrings = new List<string>();
        }
    }


    /// <summary>
    /// Counts ticked answers during SelectingAnswer and is bumped once more after submit; it goes
    /// back to 0 when a new cycle begins.
    /// </summary>
    private int currentQuestionIndex = 0;

    /// <summary>
    /// Number of questions built in Start and the threshold checked after each submit.
    /// </summary>
    private int maxQuestions = 1;

    private float startAlpha = 1.0f;

    // timers for each phase
    private float showingTimer = 0;
    /// <summary>
    /// Phase durations in seconds, compared against sums of Time.deltaTime; the 5 s showing
    /// interval equals the literal 5 the countdown text counts down from.
    /// </summary>
    private float showingInterval = 5.0f;
    private float readingQuestionTimer = 0;
    private float readingQuestionInterval = 5.0f;
    private float selectingAnswerTimer = 0;
    private float selectingAnswerInterval = 1.5f;
    private float selectingSubmitTimer = 0;
    private float selectingSubmitInterval = 2.0f;

    /// <summary>
    /// How long the hand stays pressed on submit after the click effect appears.
    /// </summary>
    private const float clickWaitInterval = 0.5f;

    /// <summary>
    /// Start of the current hand animation: handStartPos for the first answer, and the hand's last
    /// answer position for the submit move.
    /// </summary>
    private Vector3 handAnimStartPos = Vector3.zero;
    private Vector3 handStartPos = new Vector3(200,-135,0);
    /// <summary>
    /// Local canvas targets for the hand, indexed by checkbox index (answer number minus 1).
    /// </summary>
    private List<Vector3> answerPositions = new List<Vector3> {
                                                                new Vector3(139, -8f, 0f),
                                                                new Vector3(139, -155f, 0f), 
                                                            };
    private Vector3 submitPos = new Vector3(-3, -149, 0);
    /// <summary>
    /// Correct answers as 1-based checkbox numbers, ticked in list order.
    /// </summary>
    private List<int> correctAnswerList = new List<int> { 1, 2, };
    private List<QuestionData> questionData;

    /// <summary>
    /// Read when the component is constructed, before Start runs.
    /// </summary>
    private int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    void Start()
    {
        clickObjs = new List<GameObject>();
        questionData = new List<QuestionData>();
        localCanvas.AddComponent<MainCameraSetter>();
        handImageObj.transform.localPosition = handStartPos;
        handImageObj.SetActive(false);

        // Shows the full 5 before the countdown starts.
        timerText.text = MCP.Text("sessions_dynamic_repeat_timer") + ": <b>" + 5.ToString();
        clickPrefab = (GameObject)Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset;

        // load directly if camera is already there
        if (Camera.main != null)
        {
            //fix failing when assessment in demo panel
            if (InsightManager.Instance != null)
            {
                // Marks the camera as loaded so that Update does not register the canvas again.
                cameraLoaded = true;

                InsightManager.Instance.demoCanvas = localCanvas;
                localCanvas.SetActive(false);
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

        // Builds maxQuestions entries with keys derived from the question number; e.g. question 1
        // uses "insight_assessment05a_demoquestion01" and its first answer
        // "insight_assessment05a_demoquestion01_answer01". The English placeholders are
        // overwritten for each checkbox and kept for any unused slots.
        questionData.Clear();

        for (int i = 0; i < maxQuestions; i++)
        {
            var qString = "insight_assessment05a_demoquestion0" + (i + 1).ToString();

            questionData.Add(new QuestionData());
            questionData[i].questionString = MCP.Text(qString);

            var ansStrings = new List<String> { "Answer One", "Answer Two", "Answer Three", "Answer Four" };
            for (int j = 0; j < checkboxObjs.Count; j++)
            {
                var stringID = qString + "_answer0" + (j + 1).ToString();
                ansStrings[j] = MCP.Text(stringID);
            }
            questionData[i].answerStrings = ansStrings;
        }

        startAlpha = pauseOverlay.GetComponent<Image>().color.a;

        // Enters Init; CleanUpState runs first on the default Init state, which has no cleanup
        // case.
        this.ChangeState(InternalState.Init);
    }

    /// <summary>
    /// Undoes what a state set up; because ChangeState calls it before the new state's InitState,
    /// cleaning up ClickingSubmit resets the hand, hides the panel and unticks every box before the
    /// next cycle.
    /// </summary>
    private void CleanUpState(InternalState _state)
    {
        switch (_state)
        {
            case InternalState.ShowingImage:
                memoryImageObj.SetActive(false);
                break;
            case InternalState.SelectingAnswer:
                // Lets the submit phase spawn its own click effect.
                clickCreated = false;
                break;
            case InternalState.ClickingSubmit:

                handImageObj.transform.localScale = Vector3.one; // reset the scale
                answeringObjectParent.SetActive(false);
                handImageObj.SetActive(false);

                handImageObj.transform.localPosition = handStartPos;
                handAnimStartPos = Vector3.zero;
                clickCreated = false;

                for (int buttonIndex = 0; buttonIndex < checkboxObjs.Count; buttonIndex++)
                {
                    checkboxObjs[buttonIndex].isOn = false;
                }

                break;
            case InternalState.ReadingQuestion:
                break;
        }
    }

    /// <summary>
    /// Sets up the state ChangeState has just entered; ClickingSubmit records the hand's current
    /// position as the start of its move to submit.
    /// </summary>
    private void InitState(InternalState _state)
    {
        switch (_state)
        {
            case InternalState.Init:
                {
                    memoryImageObj.SetActive(false);
                    handImageObj.SetActive(false);
                    handImageObj.transform.localPosition = handStartPos;
                    answeringObjectParent.SetActive(false);
                }
                break;
            case InternalState.ShowingImage:
                {
                    // long term assessment doesn't show image
                    if (longTermAssessment == false)
                    {
                        // show the image
                        memoryImageObj.SetActive(true);

                        // reset the counter
                        currentQuestionIndex = 0;
                        
                        // remove any existing clicks
                        for(int i = 0; i < clickObjs.Count; i++)
                        {
                            GameObject.Destroy(clickObjs[i]);
                        }
                    }
                }
                break;

            case InternalState.ReadingQuestion:
                memoryImageObj.SetActive(false);
                answeringObjectParent.SetActive(true);
                break;
            case InternalState.SelectingAnswer:
                handImageObj.SetActive(true);
                handAnimStartPos = handStartPos;
                break;
            case InternalState.ClickingSubmit:
                handAnimStartPos = handImageObj.transform.localPosition;
                break;
        }
    }

    private void ChangeState(InternalState _state)
    {
        // do clean up
        CleanUpState(internalState);

        // change the state
        internalState = _state;

        // do init
        InitState(internalState);
    }

    private void UpdateShowingImage()
    {
        showingTimer += Time.deltaTime;

        // Countdown: at 2.7 s elapsed, the int cast gives 2 and the text shows 3.
        timerText.text = MCP.Text("sessions_dynamic_repeat_timer") + ": <b>" + (5 - (int)showingTimer).ToString();

        if (showingTimer > showingInterval)
        {
            showingTimer = 0;
            this.ChangeState(InternalState.ReadingQuestion);
        }
    }

    private void UpdateReadingQuestion()
    {
        readingQuestionTimer += Time.deltaTime;

        if (readingQuestionTimer > readingQuestionInterval)
        {
            readingQuestionTimer = 0;
            this.ChangeState(InternalState.SelectingAnswer);
        }
    }

    /// <summary>
    /// Each answer has two phases: while the timer is below selectingAnswerInterval the hand lerps
    /// toward the answer's checkbox; once past it, the box is ticked, the index advances, a click
    /// effect spawns and the hand shrinks to look pressed.
    /// </summary>
    private void UpdateAnsweringQuestion()
    {
        selectingAnswerTimer += Time.deltaTime;

        if (selectingAnswerTimer > selectingAnswerInterval)
        {
            // Trace with {1, 2}: after 1.5 s box 0 is ticked, the index becomes 1 and, since
            // answers remain, the timer resets so the hand moves from answerPositions[0] to
            // answerPositions[1]. After another 1.5 s box 1 is ticked, the index becomes 2, the
            // timer is not reset, and the check below switches to ClickingSubmit in that same
            // frame.
            int checkboxIndex = (correctAnswerList[currentQuestionIndex] - 1);
            // A zero entry gives -1 and is skipped, so no box is ticked and the index does not
            // advance.
            if (checkboxIndex >= 0)
            {
                checkboxObjs[checkboxIndex].isOn = true;
                currentQuestionIndex++;
            }

            // create the click effect
            if (clickCreated == false)
            {
                clickCreated = true;

                var click = GameObject.Instantiate(clickPrefab);
                click.transform.SetParent(localCanvas.transform);
                RectTransform rt = handImageObj.GetComponent<RectTransform>();
                var clickPos = handImageObj.transform.position;
                clickPos.x -= rt.rect.width * 0.025f;
                clickPos.y += rt.rect.height * 0.05f;
                click.transform.position = clickPos;
                clickObjs.Add(click);

                if (currentQuestionIndex < correctAnswerList.Count)
                {
                    selectingAnswerTimer = 0;
                }
            }

            // do the click
            handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1);

            if (selectingAnswerTimer > selectingAnswerInterval && currentQuestionIndex == correctAnswerList.Count)
            {
                selectingAnswerTimer = 0;
                this.ChangeState(InternalState.ClickingSubmit);
            }
        }
        else
        {
            clickCreated = false;
            // animate the hand towards the checkbox of the answer
            float lerp = selectingAnswerTimer / selectingAnswerInterval;

            if (lerp > 0.1f)
            {
                handImageObj.transform.localScale = new Vector3(1, 1, 1);
            }



            int checkboxIndex = (correctAnswerList[currentQuestionIndex] - 1);

            Vector3 startPos;

            if (currentQuestionIndex == 0)
            {
                startPos = handAnimStartPos;
            }
            else
            {
                // For later answers the move starts at the position of the checkbox just before
                // the target, which is the previous answer when the answers are consecutive
                // checkboxes.
                startPos = answerPositions[checkboxIndex - 1];
            }

            Vector3 endPos = answerPositions[checkboxIndex];

            // animate between answer positions
            Vector3 animatingPos = Vector3.Lerp(startPos, endPos, lerp);
            handImageObj.transform.localPosition = animatingPos;
        }
    }

    /// <summary>
    /// Timeline with the 2 s interval and 0.5 s click wait: from 0 to 2 s the hand moves to
    /// submitPos; from 2 to 2.5 s a click effect is spawned and the hand is pressed; from 2.5 to
    /// 4.5 s the hand is at full size; after 4.5 s the cycle continues.
    /// </summary>
    private void UpdateSubmitting()
    {
        selectingSubmitTimer += Time.deltaTime;

        if (selectingSubmitTimer > selectingSubmitInterval)
        {
            // create the click effect
            if (clickCreated == false)
            {
                clickCreated = true;

                var click = GameObject.Instantiate(clickPrefab);
                click.transform.SetParent(localCanvas.transform);
                RectTransform rt = handImageObj.GetComponent<RectTransform>();
                var clickPos = handImageObj.transform.position;
                clickPos.x -= rt.rect.width * 0.025f;
                clickPos.y += rt.rect.height * 0.05f;
                click.transform.position = clickPos;
                clickObjs.Add(click);
            }


            if (selectingSubmitTimer < selectingSubmitInterval + clickWaitInterval)
            {
                handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1);
            }
            else
            {
                handImageObj.transform.localScale = Vector3.one;
            }

            if (selectingSubmitTimer > (selectingSubmitInterval * 2) + clickWaitInterval)
            {
                selectingSubmitTimer = 0;

                // With two answers the index is already 2, so it becomes 3, which is at least
                // maxQuestions of 1 and ends the cycle.
                currentQuestionIndex++;

                // checking if state should change
                if (currentQuestionIndex >= maxQuestions)
                {

                    if (longTermAssessment)
                    {
                        //reset question to 0 for long term memory to begin again
                        currentQuestionIndex = 0;
                        this.ChangeState(InternalState.ReadingQuestion);
                    }
                    else
                    {
                        // Entering ShowingImage resets the index and destroys earlier click
                        // effects in InitState.
                        this.ChangeState(InternalState.ShowingImage);
                    }

                }
                else
                {
                    this.ChangeState(InternalState.ReadingQuestion);
                }

            }
        }
        else
        {
            float lerp = selectingSubmitTimer / selectingSubmitInterval;

            if (lerp > 0.1f)
            {
                handImageObj.transform.localScale = new Vector3(1, 1, 1);
            }

            // animate towards the submit button
            Vector3 animatingPos = Vector3.Lerp(handAnimStartPos, submitPos, lerp);
            handImageObj.transform.localPosition = animatingPos;
        }
    }

    // called from playbutton
    public void TogglePause()
    {
        // Pausing destroys the click effects, walking the list from the end; the state machine
        // stays where it was, so resuming continues the same phase.
        isPaused = !isPaused;
        if (isPaused && clickObjs.Count>0)
        {
            for (int i = clickObjs.Count - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(clickObjs[i]);
            }
        }
    }

    /// <summary>
    /// Hides the overlay by zeroing the image alpha and disabling its parts; showing it restores
    /// startAlpha from Start. Update calls it every frame.
    /// </summary>
    private void ToggleOverlay(bool showOverlay)
    {
        pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
        pauseImage.enabled = showOverlay;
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

    void Update()
    {
        // if not loaded check if all the main camera objects are ready
        if (cameraLoaded == false)
        {
            // Returns early each frame until both exist, so no state runs and the overlay is not
            // touched before then.
            if (Camera.main != null && InsightManager.Instance != null)
            {
                cameraLoaded = true;
                
                InsightManager.Instance.demoCanvas = localCanvas;

                localCanvas.SetActive(false);
            }
            else
            {
                cameraLoaded = false;
                return;
            }
        }

        // only update when playing
        if (!isPaused)
        {
            switch(internalState)
            {
                case InternalState.Init:
                    // Init lasts one unpaused frame and moves straight to the first visible phase.
                    if(longTermAssessment)
                    {
                        this.ChangeState(InternalState.ReadingQuestion);
                    }
                    else
                    {
                        this.ChangeState(InternalState.ShowingImage);
                    }
                    break;
                case InternalState.ShowingImage:
                    this.UpdateShowingImage();
                    break;
                case InternalState.ReadingQuestion:
                    this.UpdateReadingQuestion();
                    break;
                case InternalState.SelectingAnswer:
                    this.UpdateAnsweringQuestion();
                    break;
                case InternalState.ClickingSubmit:
                    this.UpdateSubmitting();
                    break;
            }

            this.ToggleOverlay(false);
        }
        else
        {
            this.ToggleOverlay(true);
        }
    }

    /// <summary>
    /// Empty: moving between screens has no effect on this demo.
    /// </summary>
    public void NextScreen()
    {
    }

    public void PrevScreen()
    {
    }
}
