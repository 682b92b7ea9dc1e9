/*
 * Plays a self-running demo of a memory question, driven by a small state machine that Update
 * advances. A hand image moves to the correct checkbox, ticks it, then moves to the submit button
 * and presses it. ChangeState is the only way to change phase: it runs CleanUpState on the old
 * phase and then InitState on the new one. So per-phase setup and teardown live in those two
 * switches, while the UpdateX methods handle timing. The phases share the timers, clickCreated,
 * handAnimStartPos and currentQuestionIndex. Nothing advances until the main camera and
 * InsightManager exist and TogglePause has unpaused the demo, which starts paused.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DemoMemoryAssessment : MonoBehaviour, IDemoInsightAssessment
{
    /// <summary>
    /// Demo phases. Outside the long-term variant they loop ShowingImage, ReadingQuestion,
    /// SelectingAnswer, ClickingSubmit. Init is passed through once, on the first unpaused frame.
    /// </summary>
    public enum InternalState
    {
        Init,
        ShowingImage,
        ReadingQuestion,
        SelectingAnswer,
        ClickingSubmit
    }

    /// <summary>
    /// Localized text for one question and its answer labels; answerStrings is indexed in step with
    /// checkboxObjs.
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

    public GameObject localCanvas;

    public GameObject memoryImageObj;
    public GameObject answeringObjectParent;
    public List<GameObject> checkboxObjs;

    public Image submitButtonImage;
    public TextMeshProUGUI submitButtonText;

    public GameObject pauseOverlay;
    public Image pauseImage;
    public GameObject pauseText;
    public GameObject handImageObj;

    public GameObject debugListener;

    /// <summary>
    /// Click effects spawned by the hand, destroyed on pause and when the image phase starts.
    /// </summary>
    private List<GameObject> clickObjs;
    private GameObject clickPrefab;

    /// <summary>
    /// When set, the memory image phase is skipped: Init goes straight to ReadingQuestion, and the
    /// loop returns there instead of to ShowingImage.
    /// </summary>
    public bool longTermAssessment;

    /// <summary>
    /// Both lists are indexed by currentBuildIndex. At rest the button uses the unhighlight colour
    /// and its text the highlight colour; the pair is swapped while the hand presses submit.
    /// </summary>
    public List<ColourBank.ColourType> submitUnhighlightColor;
    public List<ColourBank.ColourType> submitHighlightColor;

    /// <summary>
    /// Starts true, so the demo sits behind the pause overlay until TogglePause is first called.
    /// </summary>
    bool isPaused = true;

    /// <summary>
    /// The press branches run every frame once their timer passes, so this flag limits each press
    /// to one click effect; CleanUpState resets it.
    /// </summary>
    bool clickCreated = false;
    /// <summary>
    /// Set once the main camera and InsightManager are found; until then Update returns early.
    /// </summary>
    bool cameraLoaded = false;

    InternalState internalState = InternalState.Init;

    int currentQuestionIndex = 0;
    int maxQuestions = 1;

    // For visual effect
    float startAlpha = 1.0f;

    /// <summary>
    /// Each phase timer counts up with Time.deltaTime, and its own update method zeroes it when
    /// leaving the phase.
    /// </summary>
    float showingTimer;
    float showingInterval = 5.0f;

    float readingQuestionTimer = 0.0f;
    float readingQuestionInterval = 5.0f;

    float selectingAnswerTimer = 0.0f;
    float selectingAnswerInterval = 1.5f;

    float selectingSubmitTimer = 0.0f;
    float selectingSubmitInterval = 2f;

    /// <summary>
    /// Extra time the hand stays pressed after reaching its target, before the next step.
    /// </summary>
    const float clickWaitInterval = 0.5f;

    /// <summary>
    /// Start point of the current hand lerp. It is handStartPos for the answer move, and wherever
    /// the hand stopped for the move to submit.
    /// </summary>
    Vector3 handAnimStartPos = Vector3.zero;
    Vector3 handStartPos = new Vector3(200.0f, -135.0f, 0.0f);
    /// <summary>
    /// Canvas-local hand targets, one per checkbox, chosen by the zero-based correct answer.
    /// </summary>
    List<Vector3> answerPositions = new List<Vector3>
    {
         new Vector3(-260.5f, 16.0f, 0.0f),
         new Vector3(-260.5f, -16.0f, 0.0f),
         new Vector3(-260.5f, -50.0f, 0.0f),
         new Vector3(-260.5f, -86.0f, 0.0f)
    };

    Vector3 submitPos = new Vector3(184.5f, -128.0f, 0.0f);

    /// <summary>
    /// One-based correct answer per question index. UpdateAnsweringQuestion subtracts one, so a
    /// value of 3 selects checkboxObjs[2] and answerPositions[2].
    /// </summary>
    private List<int> correctAnswerList = new List<int>
    {
        1,
        3,
        2,
        4,
        3
    };

    List<QuestionData> questionData = new List<QuestionData>();

    /// <summary>
    /// Evaluated once when the component is constructed, then used to index every colour list.
    /// </summary>
    int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    void Start()
    {
        clickObjs = new List<GameObject>();
        questionData = new List<QuestionData>();
        localCanvas.AddComponent<MainCameraSetter>();
        clickPrefab = (GameObject)Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset;

        // Ensure we can find the main camera
        if (!(Camera.main == null) && InsightManager.Instance != null)
        {
            // Hands the canvas to InsightManager and hides it. If either lookup fails now, Update
            // repeats this check on later frames.
            cameraLoaded = true;
            InsightManager.Instance.demoCanvas = localCanvas;
            localCanvas.SetActive(false);
        }
        else
        {
            cameraLoaded = false;
        }

        questionData.Clear();
        // For i = 0 the base key ends in 01, and each checkbox's answer appends _answer01,
        // _answer02 and so on.
        for (int i = 0; i < maxQuestions; ++i)
        {
            string assessment_base = "insight_assessment05a_demoquestion0" + (i + 1);
            questionData.Add(new QuestionData());
            questionData[i].questionString = MCP.Text(assessment_base);
            // Starts with four entries, which the checkboxes overwrite, so checkboxObjs must hold
            // at most four.
            var answerStrings = new List<string> { "Answer One", "Answer Two", "Answer Three", "Answer Four" };
            for (int j = 0; j < checkboxObjs.Count; ++j)
            {
                string answerKey = assessment_base + "_answer0" + (j + 1);
                answerStrings[j] = MCP.Text(answerKey);
            }
            questionData[i].answerStrings = answerStrings;
        }

        // Cache this for future use
        startAlpha = pauseOverlay.GetComponent<Image>().color.a;

        // internalState is already Init, so no cleanup runs; only InitState's Init setup does,
        // filling the question and answer labels.
        ChangeState(InternalState.Init);
    }

    /// <summary>
    /// Undoes what a phase left on screen before the next one starts. The ClickingSubmit branch
    /// also returns the hand, button colours and checkboxes to their starting look for the next
    /// question.
    /// </summary>
    void CleanUpState(InternalState _state)
    {
        switch (_state)
        {
            case InternalState.ShowingImage:
                memoryImageObj.SetActive(false);
                break;
            case InternalState.SelectingAnswer:
                // Restores the hand from its pressed 0.75 scale.
                handImageObj.transform.localScale = Vector3.one;
                clickCreated = false;
                break;
            case InternalState.ClickingSubmit:
                answeringObjectParent.SetActive(false);
                handImageObj.SetActive(false);
                handImageObj.transform.localPosition = handStartPos;
                handAnimStartPos = Vector3.zero;
                clickCreated = false;
                handImageObj.transform.localScale = Vector3.one;

                // Reset original colors
                submitButtonImage.color = SolriVioUtility.SetColorFromColorType(submitUnhighlightColor[currentBuildIndex], 1.0f);
                submitButtonText.color = SolriVioUtility.SetColorFromColorType(submitHighlightColor[currentBuildIndex], 1.0f);

                // Remove any marks
                for (int i = 0; i < checkboxObjs.Count; ++i)
                {
                    checkboxObjs[i].GetComponent<Toggle>().isOn = false;
                }
                break;
            case InternalState.Init:
            case InternalState.ReadingQuestion:
            default:
                break;
        }
    }

    /// <summary>
    /// Sets up the phase being entered. It is called only through ChangeState, after the previous
    /// phase's cleanup.
    /// </summary>
    void InitState(InternalState _state)
    {
        switch (_state)
        {
            case InternalState.Init:
                answeringObjectParent.SetActive(false);
                memoryImageObj.SetActive(false);
                handImageObj.SetActive(false);

                handImageObj.transform.localPosition = handStartPos;

                submitButtonImage.color = SolriVioUtility.SetColorFromColorType(submitUnhighlightColor[currentBuildIndex], 1.0f);
                submitButtonText.color = SolriVioUtility.SetColorFromColorType(submitHighlightColor[currentBuildIndex], 1.0f);

                // Set question, answers
                answeringObjectParent.GetComponent<TextMeshProUGUI>().text = questionData[currentQuestionIndex].questionString;
                for (int i = 0; i < checkboxObjs.Count; ++i)
                {
                    checkboxObjs[i].transform.Find("Label").GetComponent<TextMeshProUGUI>().text = questionData[currentQuestionIndex].answerStrings[i];
                }
                break;
            case InternalState.ShowingImage:
                // Just show the image over the whole screen
                memoryImageObj.SetActive(true);
                // Restarting the loop goes back to the first question and removes click effects
                // left from the previous pass.
                currentQuestionIndex = 0;
                for (int i = 0; i < clickObjs.Count; ++i)
                {
                    Destroy(clickObjs[i]);
                }
                break;
            case InternalState.ReadingQuestion:
                answeringObjectParent.SetActive(true);
                break;
            case InternalState.SelectingAnswer:
                handImageObj.SetActive(true);
                // The answer move always starts from the fixed rest position.
                handAnimStartPos = handStartPos;
                break;
            case InternalState.ClickingSubmit:
                // The submit move starts where the answer move left the hand, over the ticked
                // checkbox.
                handAnimStartPos = handImageObj.transform.localPosition;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Order matters: cleanup must see the old internalState before it is replaced, and InitState
    /// must see the new one.
    /// </summary>
    void ChangeState(InternalState _state)
    {
        CleanUpState(internalState);
        internalState = _state;
        InitState(internalState);
    }

    /// <summary>
    /// The timer only advances while Update runs this phase, so the image stays up for just over
    /// five seconds of unpaused time.
    /// </summary>
    void UpdateShowingImage()
    {
        showingTimer += Time.deltaTime;
        if (showingTimer > showingInterval)
        {
            showingTimer = 0.0f;

            ChangeState(InternalState.ReadingQuestion);
        }
    }

    void UpdateReadingQuestion()
    {
        readingQuestionTimer += Time.deltaTime;
        if (readingQuestionTimer > readingQuestionInterval)
        {
            readingQuestionTimer = 0.0f;

            ChangeState(InternalState.SelectingAnswer);
        }
    }

    /// <summary>
    /// For the first 1.5 s the hand lerps from handAnimStartPos to the correct answer. After that
    /// it ticks the checkbox, spawns one click and holds the pressed scale. At 2.0 s (1.5 + 0.5) it
    /// moves on to ClickingSubmit.
    /// </summary>
    void UpdateAnsweringQuestion()
    {
        selectingAnswerTimer += Time.deltaTime;
        if (selectingAnswerTimer > selectingAnswerInterval)
        {
            int correctAnswerIndex = correctAnswerList[currentQuestionIndex] - 1;
            // Skips the checkbox tick for a non-positive entry in correctAnswerList.
            if (correctAnswerIndex >= 0)
            {
                // Check the correct answer
                checkboxObjs[correctAnswerIndex].GetComponent<Toggle>().isOn = true;
            }

            if (!clickCreated)
            {
                clickCreated = true;
                GameObject clickObj = Instantiate(clickPrefab);
                clickObj.transform.SetParent(localCanvas.transform);
                Vector3 pos = handImageObj.transform.position;
                // Offsets the effect left by 2.5% of the hand's rect width and up by 5% of its
                // height, applied to its world position.
                pos.x -= handImageObj.GetComponent<RectTransform>().rect.width * 0.025f;
                pos.y += handImageObj.GetComponent<RectTransform>().rect.height * 0.05f;
                clickObj.transform.position = pos;
                clickObjs.Add(clickObj);
            }
            handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);
            if (selectingAnswerTimer > selectingAnswerInterval + clickWaitInterval)
            {
                selectingAnswerTimer = 0.0f;
                ChangeState(InternalState.ClickingSubmit);
            }
        }
        else
        {
            // t runs from 0 to 1 over the interval; at 0.75 s, t is 0.5 and the hand is halfway to
            // the answer.
            float t = selectingAnswerTimer / selectingAnswerInterval;
            int correctAnswer = correctAnswerList[currentQuestionIndex] - 1;
            Vector3 answerPos = answerPositions[correctAnswer];
            Vector3 pos = Vector3.Lerp(handAnimStartPos, answerPos, t);
            handImageObj.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Timeline from 0 s: until 2 s the hand lerps to submitPos. From 2 to 2.5 s it is pressed, one
    /// click spawns and the button colours swap. From 2.5 to 4.5 s the hand and colours return to
    /// rest. Past 4.5 s (2 × 2 + 0.5) the next question or loop begins.
    /// </summary>
    void UpdateSubmitting()
    {
        selectingSubmitTimer += Time.deltaTime;
        if (selectingSubmitTimer > selectingSubmitInterval)
        {
            if (!clickCreated)
            {
                clickCreated = true;
                GameObject clickObj = Instantiate(clickPrefab);
                clickObj.transform.SetParent(localCanvas.transform);
                Vector3 pos = handImageObj.transform.position;
                pos.x -= handImageObj.GetComponent<RectTransform>().rect.width * 0.025f;
                pos.y += handImageObj.GetComponent<RectTransform>().rect.height * 0.05f;
                clickObj.transform.position = pos;
                clickObjs.Add(clickObj);
            }
            if (selectingSubmitTimer < selectingSubmitInterval + clickWaitInterval)
            {
                handImageObj.transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);
                submitButtonImage.color = SolriVioUtility.SetColorFromColorType(submitHighlightColor[currentBuildIndex], 1.0f);
                submitButtonText.color = SolriVioUtility.SetColorFromColorType(submitUnhighlightColor[currentBuildIndex], 1.0f);
            }
            else
            {
                handImageObj.transform.localScale = Vector3.one;
                submitButtonImage.color = SolriVioUtility.SetColorFromColorType(submitUnhighlightColor[currentBuildIndex], 1.0f);
                submitButtonText.color = SolriVioUtility.SetColorFromColorType(submitHighlightColor[currentBuildIndex], 1.0f);
            }
            if (selectingSubmitTimer > selectingSubmitInterval * 2 + clickWaitInterval)
            {
                selectingSubmitTimer = 0.0f;

                // Change to the next question
                currentQuestionIndex++;
                // With maxQuestions at 1 the index goes from 0 to 1 and always wraps here; the
                // mode decides whether the image is shown again.
                if (currentQuestionIndex >= maxQuestions)
                {
                    if (longTermAssessment)
                    {
                        // Go back around for the next question
                        currentQuestionIndex = 0;
                        ChangeState(InternalState.ReadingQuestion);
                    }
                    else
                    {
                        // Back to the start
                        ChangeState(InternalState.ShowingImage);
                    }
                }
                else
                {
                    // Do next question now
                    ChangeState(InternalState.ReadingQuestion);
                }

                // Relabels after the state change, since InitState only fills labels for Init. By
                // now the index has been reset, either above or by the ShowingImage setup.
                answeringObjectParent.GetComponent<TextMeshProUGUI>().text = questionData[currentQuestionIndex].questionString;
                for (int i = 0; i < checkboxObjs.Count; ++i)
                {
                    checkboxObjs[i].transform.Find("Label").GetComponent<TextMeshProUGUI>().text = questionData[currentQuestionIndex].answerStrings[i];
                }
            }
        }
        else
        {
            float t = selectingSubmitTimer / selectingSubmitInterval;
            Vector3 pos = Vector3.Lerp(handAnimStartPos, submitPos, t);
            handImageObj.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Called from outside to start and stop the demo. Pausing removes the spawned click effects
    /// but keeps timers and state, so unpausing resumes mid-phase.
    /// </summary>
    public void TogglePause()
    {
        isPaused = !isPaused;

        if (isPaused)
        {
            for (int i = clickObjs.Count - 1; i >= 0; --i)
            {
                Destroy(clickObjs[i]);
            }
        }
    }

    /// <summary>
    /// Hiding zeroes the overlay image's alpha rather than deactivating it, and showing restores
    /// the alpha cached in Start.
    /// </summary>
    void ToggleOverlay(bool showOverlay)
    {
        pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
        pauseImage.enabled = showOverlay;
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
    /// Retries the camera and InsightManager lookup each frame until both exist, then advances the
    /// active phase while unpaused.
    /// </summary>
    void Update()
    {
        if (!cameraLoaded)
        {
            // Ensure we can find the main camera
            if (!(Camera.main == null) && InsightManager.Instance != null)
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

        if (!isPaused)
        {
            switch (internalState)
            {
                // Init lasts one frame: the first unpaused Update picks the starting phase by
                // mode.
                case InternalState.Init:
                {
                    if (longTermAssessment)
                    {
                        ChangeState(InternalState.ReadingQuestion);
                    }
                    else
                    {
                        ChangeState(InternalState.ShowingImage);
                    }
                }
                break;
                case InternalState.ShowingImage:
                {
                    UpdateShowingImage();
                }
                break;
                case InternalState.ReadingQuestion:
                {
                    UpdateReadingQuestion();
                }
                break;
                case InternalState.SelectingAnswer:
                {
                    UpdateAnsweringQuestion();
                }
                break;
                case InternalState.ClickingSubmit:
                {
                    UpdateSubmitting();
                }
                break;
            }

            // Applied every frame rather than only on toggle, so the overlay matches isPaused
            // after each Update.
            ToggleOverlay(false);
        }
        else
        {
            ToggleOverlay(true);
        }
    }

    // Handle navigation from other objects
    public void NextScreen()
    {
        // Does nothing
    }

    public void PrevScreen()
    {
        // Does nothing
    }
}
