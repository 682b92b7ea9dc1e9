/*
 * Runs a memory test in two modes chosen by longTermMemory. In short-term mode it plays a 3-2-1
 * countdown, shows one of two memory images for up to 46 seconds, then asks multiple-choice
 * questions; long-term mode goes straight to the questions. Start picks the image and question set
 * from the parity of the member's insight number, loads the questions from a JSON text resource
 * and hands the local canvas and sidebar texts to InsightManager. ChangeState runs CleanUpState
 * for the old stage and InitState for the new one, while Update drives timers, titles, the submit
 * button and pause handling per stage. Each answer is scored as text when submitted; after the
 * last question the results are serialised to JSON and posted with retries, and the scene is
 * unloaded on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MemoryAssessment : MonoBehaviour, IInsightAssessment
{
    /// <summary>
    /// Stages of the assessment, entered only through ChangeState. Init just hides the UI and
    /// forwards at once, to Questions in long-term mode or to ShowObjects otherwise.
    /// </summary>
    public enum InternalState
    {
        Init,
        ShowObjects,
        HideObjects,
        Questions
    }

    /// <summary>
    /// One question as parsed from the JSON resource, with every value kept as a string.
    /// givenAnswer and isCorrect are written during the run, isCorrect as "1" or "0", and
    /// correctAnswer is compared as text with the selected answer number.
    /// </summary>
    [System.Serializable]
    public class QuestionInfo
    {
        public string question;
        public string answerOne;
        public string answerTwo;
        public string answerThree;
        public string answerFour;
        public string questionNumber;
        public string trialType;
        public string correctAnswer;
        public string givenAnswer;
        public string isCorrect;
    }

    /// <summary>
    /// Result row for the server: the scoring fields of QuestionInfo without the question and
    /// answer texts.
    /// </summary>
    [System.Serializable]
    public class OutgoingQuestionInfo
    {
        public string questionNumber;
        public string trialType;
        public string correctAnswer;
        public string givenAnswer;
        public string isCorrect;

        public OutgoingQuestionInfo() { }

        public OutgoingQuestionInfo(string _questionNumber, string _trialType, string _correctAnswer, string _givenAnswer, string _isCorrect)
        {
            questionNumber = _questionNumber;
            trialType = _trialType;
            correctAnswer = _correctAnswer;
            givenAnswer = _givenAnswer;
            isCorrect = _isCorrect;
        }
    }

    /// <summary>
    /// Root object serialised to JSON when posting; SetOutgoingData fills its list.
    /// </summary>
    [System.Serializable]
    public class AssessmentData
    {
        public List<OutgoingQuestionInfo> questionInfo;
    }

    #region Public Variables

    public GameObject submitButtonObj;
    /// <summary>
    /// Two entries are addressed: Start hides entries 0 and 1, and alternatingIndex chooses which
    /// one the ShowObjects stage displays and the pause check hides.
    /// </summary>
    public List<GameObject> memoryImageObj;
    /// <summary>
    /// Shown only in the HideObjects stage; leaving that stage hides it and resets the dial.
    /// </summary>
    public SimpleDial timerObj;
    public GameObject questionParentObj;
    /// <summary>
    /// NextQuestion writes labels on entries 0 to 3 and disables those four at the end, so the list
    /// needs at least four entries; SelectAnswer walks however many entries there are.
    /// </summary>
    public List<GameObject> questionToggleObjs; // 0-4
    public GameObject questionNumberObj;
    public GameObject answerBackground;
    public TextMeshProUGUI countdownText;
    public GameObject localCanvas;
    /// <summary>
    /// Chooses the mode: the 05b or 05a text keys, the question files, the spoken instruction, the
    /// number passed to PostInsightData and the scene unloaded on success.
    /// </summary>
    public bool longTermMemory;

    #endregion

    #region Private Variables

    private bool cameraLoaded;
    private bool instructionAudioFired;
    /// <summary>
    /// Re-entry guard, set while SelectAnswer is changing toggle states.
    /// </summary>
    private bool selectingCheckbox;

    private AssessmentData outgoingData;
    /// <summary>
    /// -1 means nothing is selected; Update keeps the submit button disabled while it holds that
    /// value.
    /// </summary>
    private int currentAnswer = -1;
    /// <summary>
    /// Starts at -1 so the first NextQuestion call moves to question 0.
    /// </summary>
    private int currentQuestionIndex = -1;
    /// <summary>
    /// Filled in Start from one of the four resources below and scored in place by SubmitAnswer or
    /// GenerateFakeData.
    /// </summary>
    public List<QuestionInfo> questionInfo;

    /// <summary>
    /// Resource paths, without extension, for the two long-term question sets; alternatingIndex 0
    /// takes the first, 1 the second.
    /// </summary>
    public const string delayedRecallOne = "Insight_Assets/Text/Delayed Recall 1_v1.4";
    public const string delayedRecallTwo = "Insight_Assets/Text/Delayed Recall 2_v1.4";

    /// <summary>
    /// Resource paths for the two short-term question sets, chosen the same way.
    /// </summary>
    public const string immediateRecallOne = "Insight_Assets/Text/Immediate Recall 1_v1.5";
    public const string immediateRecallTwo = "Insight_Assets/Text/Immediate Recall 2_v1.5";

    /// <summary>
    /// 0 or 1 from the parity of the member's insight number, so consecutive numbers alternate
    /// between the two images and question sets.
    /// </summary>
    private int alternatingIndex;

    private List<string> instructionList;

    /// <summary>
    /// Replaced in Start by a path that depends on mode and alternatingIndex; LoadTestData reads
    /// the resource at this path.
    /// </summary>
    private string testPath = "Test/ImmediateMemory1TestData";    //Path to json file under Resources folder

    public const bool testGenerateTestData = true;

    /// <summary>
    /// Answers used by GenerateFakeData, matched to questionInfo by index.
    /// </summary>
    private List<TestData> testData;

    /// <summary>
    /// Seconds the ShowObjects and HideObjects stages last before Update switches to Questions;
    /// showTimer counts up toward it.
    /// </summary>
    private float showInterval = 46;
    private float showTimer = 0f;

    /// <summary>
    /// True while the pause check in Update has hidden the memory image, so that only an image
    /// hidden by that check is shown again on resume.
    /// </summary>
    private bool hasBeenActive = false;

    /// <summary>
    /// Defaults to Init, the first enum value, before Start calls ChangeState.
    /// </summary>
    private InternalState internalState;

    #endregion

    //Initial setup
    private void Start()
    {
        // Created here so SetOutgoingData can fill its list later.
        outgoingData = new AssessmentData();

        if (localCanvas != null && localCanvas.GetComponent<Canvas>() != null)
        {
            // Added only when localCanvas actually carries a Canvas component.
            localCanvas.AddComponent<MainCameraSetter>();
        }

        if (longTermMemory)
        {
            instructionList = new List<string>()
                {
                    MCP.Text("insight_assessment05b_instruction01_sidebartext")
                };
        }
        else
        {
            instructionList = new List<string>()
                {
                    MCP.Text("insight_assessment05a_instruction01_sidebartext01")
                };
        }

        // Without a member profile alternatingIndex keeps its default of 0. Example: insight
        // number 6 gives 0 and 7 gives 1.
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
        {
            if (MCP.userInfo.memberProfile.currentInsightNumberVanity % 2 == 0)
            {
                alternatingIndex = 0;
            }
            else
            {
                alternatingIndex = 1;
            }
        }
        // Both images start hidden; ShowObjects later shows only the chosen one.
        memoryImageObj[0].SetActive(false);
        memoryImageObj[1].SetActive(false);
        Debug.LogWarning("Option: " + alternatingIndex.ToString());
        // Builds, for example, "Test/Insight/Memory/ShortTerm/Second/01_full_random" for
        // short-term mode with alternatingIndex 1; the branches below assign the same final
        // strings.
        testPath = "Test/Insight/Memory/";

        if (longTermMemory)
        {
            testPath += "LongTerm/";
        }
        else
        {
            testPath += "ShortTerm/";
        }

        if (alternatingIndex == 0)
        {
            testPath += "First/";
        }
        else
        {
            testPath += "Second/";
        }

        testPath += "01_full_random";

        // The chosen resource must exist and be a TextAsset, since jsonTextFile is dereferenced
        // without a check before LitJson parses the list.
        if (alternatingIndex == 0)
        {
            if (longTermMemory)
            {
                var jsonTextFile = Resources.Load(delayedRecallOne) as TextAsset;
                questionInfo = LitJson.JsonMapper.ToObject<List<QuestionInfo>>(jsonTextFile.text);
                testPath = "Test/Insight/Memory/LongTerm/First/01_full_random";
            }
            else
            {
                var jsonTextFile = Resources.Load(immediateRecallOne) as TextAsset;
                questionInfo = LitJson.JsonMapper.ToObject<List<QuestionInfo>>(jsonTextFile.text);
                testPath = "Test/Insight/Memory/ShortTerm/First/01_full_random";
            }
        }
        else
        {
            if (longTermMemory)
            {
                var jsonTextFile = Resources.Load(delayedRecallTwo) as TextAsset;
                questionInfo = LitJson.JsonMapper.ToObject<List<QuestionInfo>>(jsonTextFile.text);
                testPath = "Test/Insight/Memory/LongTerm/Second/01_full_random";
            }
            else
            {
                var jsonTextFile = Resources.Load(immediateRecallTwo) as TextAsset;
                questionInfo = LitJson.JsonMapper.ToObject<List<QuestionInfo>>(jsonTextFile.text);
                testPath = "Test/Insight/Memory/ShortTerm/Second/01_full_random";
            }
        }


        // this catches if loading the main camera fails, its the biggest dependency in this scene
        if (InsightManager.Instance != null)
        {
            if (InsightManager.Instance != null)
            {
                // With the manager present, setup happens now and Update's late-setup branch stays
                // off.
                cameraLoaded = true;

                if (longTermMemory)
                {
                    InsightManager.Instance.SetBrainSkills(true, true, true, MCP.Text("insight_assessment05b_bookend01_sidebartext"),
                    MCP.Text("insight_assessment05b_instruction01_reference"), MCP.Text("insight_assessment05b_instruction01_reference_popbody"), MCP.Text("insight_assessment05b_instruction01_title"));
                }
                else
                {
                    InsightManager.Instance.SetBrainSkills(true, true, true, MCP.Text("insight_assessment05a_bookend01_sidebartext"),
                    MCP.Text("insight_assessment05a_instruction01_reference"), MCP.Text("insight_assessment05a_instruction01_reference_popbody"), MCP.Text("insight_assessment05a_instruction01_title"));
                }

                // The manager gets the local canvas as both its practice and main canvas, and the
                // canvas stays hidden until NextState shows it again.
                InsightManager.Instance.practiceCanvas = localCanvas;
                InsightManager.Instance.mainCanvas = localCanvas;

                if (longTermMemory)
                {
                    InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment05b_instruction01_title"));
                }
                else
                {
                    InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment05a_instruction01_title"));
                }


                if (longTermMemory)
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment05b_instruction01_title"),
                instructionList, true);
                }
                else
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment05a_instruction01_title"),
                instructionList, true);
                }

                InsightManager.Instance.ShowMainAssessmentOverlay(false);
                localCanvas.SetActive(false);
            }
        }
        else if (MCP.userInfo != null)
        {
            // A signed-in user but no manager yet: Update finishes the setup once Camera.main and
            // the manager both exist.
            cameraLoaded = false;
        }
        else
        {
            // No manager and no user, as when the scene runs on its own, so there is nothing to
            // wait for and the late setup is skipped.
            cameraLoaded = true;
        }

        // internalState is still Init here, so the cleanup does nothing and InitState forwards at
        // once to the first real stage.
        ChangeState(InternalState.Init);

        instructionAudioFired = false;
    }

    /// <summary>
    /// Undoes what the current stage turned on. It switches on the field internalState, which
    /// ChangeState has not yet replaced when it calls this.
    /// </summary>
    private void CleanUpState(InternalState _state)
    {
        switch (internalState)
        {
            case InternalState.Init:
                {
                    break;
                }
            case InternalState.ShowObjects:
                {
                    memoryImageObj[alternatingIndex].SetActive(false);
                    break;
                }
            case InternalState.HideObjects:
                {
                    timerObj.gameObject.SetActive(false);
                    // Resetting here means the next entry to HideObjects starts the dial from its
                    // initial position.
                    timerObj.ResetDial();
                    break;
                }
            case InternalState.Questions:
                {
                    // Leaving Questions hides the question UI, but answerBackground is left as it
                    // is.
                    questionParentObj.SetActive(false);
                    questionNumberObj.SetActive(false);
                    submitButtonObj.SetActive(false);
                    break;
                }
        }
    }

    /// <summary>
    /// Set by CountdownBeforeImmediateRecall when the 3-2-1 countdown ends; in short-term mode it
    /// gates the show timer and the debug skip buttons.
    /// </summary>
    private bool doneCountdown = false;
    /// <summary>
    /// Makes Update start the countdown coroutine only once.
    /// </summary>
    private bool triggerCountdown = false;

    /// <summary>
    /// Sets up the stage just stored in internalState. The Init case calls ChangeState from inside,
    /// so the next stage is entered within this same call.
    /// </summary>
    private void InitState(InternalState _state)
    {
        switch (internalState)
        {
            case InternalState.Init:
                {
                    // Hides the image, questions and dial and resets the dial, so the run starts
                    // from a blank screen whatever state the objects were saved in.
                    timerObj.gameObject.SetActive(false);
                    memoryImageObj[alternatingIndex].SetActive(false);
                    questionParentObj.SetActive(false);
                    questionNumberObj.SetActive(false);
                    submitButtonObj.SetActive(false);
                    timerObj.ResetDial();

                    // this skips showing the dials for long term memory
                    if (longTermMemory)
                    {
                        ChangeState(InternalState.Questions);
                    }
                    else
                    {
                        ChangeState(InternalState.ShowObjects);
                    }


                    break;
                }
            case InternalState.ShowObjects:
                {
                    // Reset so each entry to the stage counts the full interval.
                    showTimer = 0;

                    // if its short term memory wait for the countdown
                    if (!longTermMemory)
                    {
                        // Run on the manager when it is present, otherwise on this component.
                        if (InsightManager.Instance != null)
                        {
                            InsightManager.Instance.StartCoroutine(InitialiseShowObjectsAfterCountdown());
                        }
                        else
                        {
                            this.StartCoroutine(InitialiseShowObjectsAfterCountdown());
                        }
                    }
                    else //otherwise just show the leaves
                    {
                        InitialiseShowObjects();
                    }


                    break;
                }
            case InternalState.HideObjects:
                {
                    showTimer = 0;
                    // The dial animates while Update counts the same 46-second interval used by
                    // ShowObjects.
                    this.StartCoroutine(ActivateTimer());

                    break;
                }
            case InternalState.Questions:
                {
                    // Shows the question UI, and NextQuestion loads question 0 and clears the
                    // selection through SelectAnswer(-1).
                    questionParentObj.SetActive(true);
                    questionNumberObj.SetActive(true);
                    submitButtonObj.SetActive(true);

                    answerBackground.SetActive(true);

                    NextQuestion();

                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.SetLongTitleUnderline(true);
                        if (!longTermMemory)
                        { // short assessment MCs unlocked after picture disappears - lt assessment unlocked at the same time as boy
                            InsightManager.Instance.ShowMainAssessmentOverlay(true);
                        }
                    }

                    break;
                }
        }

    }

    /// <summary>
    /// Shows the chosen memory image, hides the answer background and asks the manager to hide its
    /// overlay while the image is up.
    /// </summary>
    private void InitialiseShowObjects()
    {
        memoryImageObj[alternatingIndex].SetActive(true);
        answerBackground.SetActive(false);

        if (InsightManager.Instance != null)
        {
            InsightManager.Instance.SetLongTitleUnderline(true, true);
            InsightManager.Instance.ShowMainAssessmentOverlay(false);
        }
    }

    /// <summary>
    /// Polls doneCountdown once per frame and shows the image on the first frame after the
    /// countdown ends.
    /// </summary>
    private IEnumerator InitialiseShowObjectsAfterCountdown()
    {
        while (!doneCountdown) { yield return null; }
        InitialiseShowObjects();
    }

    /// <summary>
    /// Every stage change goes through here: cleanup of the old stage first, then setup of the new
    /// one.
    /// </summary>
    private void ChangeState(InternalState newState)
    {
        CleanUpState(internalState);
        internalState = newState;
        InitState(internalState);
    }

    /// <summary>
    /// Runs on this component, so Unity stops it if this object is deactivated during the
    /// tenth-of-a-second delay.
    /// </summary>
    private IEnumerator ActivateTimer()
    {
        timerObj.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        timerObj.StartAnimation();
    }

    // Main loop
    private void Update()
    {
        // this catches if loading the main camera fails, its the biggest dependency in this scene
        if (!cameraLoaded && Camera.main != null && InsightManager.Instance != null)
        {
            // Late setup for when Start ran before the manager existed. It runs once, because
            // cameraLoaded stays true afterward.
            cameraLoaded = true;

            if (localCanvas != null && localCanvas.GetComponent<Canvas>() != null)
            {
                localCanvas.AddComponent<MainCameraSetter>();
            }
            InsightManager.Instance.SetBrainSkills(true, true, true, MCP.Text(longTermMemory ? "insight_assessment05b_bookend01_sidebartext" : "insight_assessment05a_bookend01_sidebartext"),
                MCP.Text(longTermMemory ? "insight_assessment05b_instruction01_reference" : "insight_assessment05a_instruction01_reference"), MCP.Text(longTermMemory ? "insight_assessment05b_instruction01_reference_popbody" : "insight_assessment05a_instruction01_reference_popbody"), MCP.Text(longTermMemory ? "insight_assessment05b_instruction01_title" : "insight_assessment05a_instruction01_title"));
            InsightManager.Instance.SetupSelfAssessmentIntro();

            InsightManager.Instance.practiceCanvas = localCanvas;
            InsightManager.Instance.mainCanvas = localCanvas;
            localCanvas.SetActive(false);
            // Hiding the canvas stopped the wait that Start ran on this component, so it now runs
            // on the manager.
            if (internalState == InternalState.ShowObjects && !longTermMemory)
            {
                InsightManager.Instance.StartCoroutine(InitialiseShowObjectsAfterCountdown());
            }

            if (longTermMemory)
            {
                InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment05b_instruction01_title"));
                InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment05b_instruction01_title"),
                instructionList, true);
            }
            else
            {
                InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment05a_instruction01_title"));
                InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment05a_instruction01_title"),
                instructionList, true);
            }
        }

        // Plays the mode's spoken instruction once, on the first frame the manager reports screen
        // index 3.
        if (!instructionAudioFired && Camera.main != null && InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex == 3)
        {
            instructionAudioFired = true;

            if (longTermMemory)
            {
                InsightManager.Instance.PlayAudioInstruction("longTermMemoryInstruction1");
            }
            else
            {
                InsightManager.Instance.PlayAudioInstruction("shortTermMemoryInstruction1");
            }
        }

        // BRAIN TRIAL DEBUG BUTTONS
        if (MCP.isDebug)
        {
            // Keys 1 to 4 pass 0 to 3 to SelectAnswer and submit straight away, so the recorded
            // givenAnswer is "0" to "3".
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha1))
            {
                SelectAnswer(0);
                SubmitAnswer();
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha2))
            {
                SelectAnswer(1);
                SubmitAnswer();
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha3))
            {
                SelectAnswer(2);
                SubmitAnswer();
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha4))
            {
                SelectAnswer(3);
                SubmitAnswer();
            }
        }


        switch (internalState)
        {
            case InternalState.Init:
                {
                    break;
                }
            case InternalState.ShowObjects:
                {
                    // The countdown starts only in short-term mode, and only once no active
                    // BrainSkillsPage or InstructionsPage object can be found by name.
                    if (!triggerCountdown && !longTermMemory && GameObject.Find("BrainSkillsPage") == null && GameObject.Find("InstructionsPage") == null)
                    {
                        this.StartCoroutine(CountdownBeforeImmediateRecall(3f, null));
                        triggerCountdown = true;
                    }

                    // Reads as (doneCountdown && !longTermMemory) || longTermMemory: long-term
                    // mode counts at once, short-term mode only after the countdown. Example: at
                    // showTimer 10.7 the title shows 35, the integer part of 46 - 10.7; once
                    // showTimer passes 46 the stage switches to Questions.
                    if (doneCountdown && !longTermMemory || longTermMemory)
                    {
                        showTimer += Time.deltaTime;
                        if (showTimer > showInterval)
                        {
                            ChangeState(InternalState.Questions); // continue with questions
                        }

                        if (InsightManager.Instance != null)
                        {
                            string subtitle = MCP.Text("sessions_dynamic_repeat_timer") + ": <b>" + (int)(showInterval - showTimer) + "</b>";
                            InsightManager.Instance.SetTitleText(subtitle);

                        }
                    }

                    break;
                }
            case InternalState.HideObjects:
                {
                    // Same 46-second limit as ShowObjects, but without a title update.
                    showTimer += Time.deltaTime;
                    if (showTimer > showInterval)
                    {
                        ChangeState(InternalState.Questions); // continue with questions
                    }

                    break;
                }
            case InternalState.Questions:
                {
                    if (InsightManager.Instance != null)
                    {
                        // Title is the two text parts followed by the one-based insight index, so
                        // index 0 shows 1.
                        string subtitle = MCP.Text("insight_assessment05a_instruction01_maintitle_a") + MCP.Text("insight_assessment05a_instruction01_maintitle_b") +
                            (InsightManager.Instance.currentInsightIndex + 1);
                        InsightManager.Instance.SetTitleText(subtitle);
                    }

                    // Submit is enabled only while currentAnswer is not -1, so the
                    // SelectAnswer(-1) call in NextQuestion disables it until the next choice.
                    if (submitButtonObj != null)
                    {
                        if (currentAnswer == -1)
                        {
                            submitButtonObj.GetComponent<Button>().interactable = false;
                        }
                        else
                        {
                            submitButtonObj.GetComponent<Button>().interactable = true;
                        }
                    }

                    break;
                }
        }

        // main pause on timeScale 0 check
        if (Mathf.Approximately(Time.timeScale, 0f))
        {
            // While paused, the image is hidden and hasBeenActive remembers that, so resuming
            // restores it. Time.deltaTime is zero at time scale 0, so the show timer does not
            // advance either.
            if (memoryImageObj[alternatingIndex].activeInHierarchy == true)
            {
                memoryImageObj[alternatingIndex].SetActive(false);
                hasBeenActive = true;
            }
        }
        else
        {
            if (hasBeenActive == true)
            {
                memoryImageObj[alternatingIndex].SetActive(true);
                hasBeenActive = false;
            }
        }

        // show main assessment overlay when MCs become available
        if (InsightManager.Instance != null)
        {
            // In long-term mode the overlay follows the question panel every frame: shown while
            // the panel is active, hidden otherwise.
            if (longTermMemory && questionParentObj != null && questionParentObj.activeInHierarchy)
            {
                InsightManager.Instance.ShowMainAssessmentOverlay(true);
            }
            else if (longTermMemory && questionParentObj != null && !questionParentObj.activeInHierarchy)
            {
                InsightManager.Instance.ShowMainAssessmentOverlay(false);
            }
        }


        // enable the skip timer button
        if (skipTimerButton != null)
        {
            // Skip-timer button: debug mode only, hidden during Questions, and in short-term mode
            // only after the countdown has finished.
            skipTimerButton.gameObject.SetActive(
                    MCP.isDebug
                    && internalState != InternalState.Questions
                    && (longTermMemory
                        || (!longTermMemory && doneCountdown)
                        )
                );
        }

        if (skipAllAssessmentButton != null)
        {
            // Skip-all button: same rule as the skip-timer button, but it also stays visible
            // during Questions.
            skipAllAssessmentButton.gameObject.SetActive(MCP.isDebug
                && ((longTermMemory) || (!longTermMemory && doneCountdown))
                );
        }
    }
    /// <summary>
    /// Optional debug buttons; Update changes their visibility only when they are assigned.
    /// </summary>
    public GameObject skipTimerButton;
    public GameObject skipAllAssessmentButton;




    // showing 3,2,1 countdown with a var to trigger a SoundManager.beep at the same time.
    private IEnumerator CountdownBeforeImmediateRecall(float timerInterval, Action afterCountdown = null)
    {
        // Counts down from timerInterval, while the first value shown is 3 whatever the interval.
        // The text changes and beeps once when the remaining time drops below 2 and once below 1,
        // tracked by timerBeeps. Example with 3 s: about 1 s in it shows 2, about 2 s in it shows
        // 1, and at 3 s the long beep plays and the text is hidden.
        float timer = timerInterval;

        bool[] timerBeeps = new bool[2];
        SetCountdown(3f, SoundManager.beep);
        CountdownActive(true);

        while (timer > 0)
        {
            // Yielding first means time starts being subtracted on the next frame.
            yield return null;

            // only do the countdown if the leaving popup has not appeared
            if (GameObject.Find("LeavingPopupPanel") == null)
            {
                // Time stands still while a LeavingPopupPanel object is active, so the countdown
                // resumes where it stopped.
                timer -= Time.smoothDeltaTime;
            }

            // check for the first beep (start at 2 - because main init starts at 3)
            if (timer < 2f && timerBeeps[0] == false)
            {
                SetCountdown(2f, SoundManager.beep);

                CountdownActive(true);
                timerBeeps[0] = true;
            }
            // check for the second beep
            if (timer < 1f && timerBeeps[1] == false)
            {
                SetCountdown(1f, SoundManager.beep);
                CountdownActive(true);
                timerBeeps[1] = true;
            }
        }
        // Sets the text to 1 with the long beep, then hides it; doneCountdown is set last, after
        // the optional callback has run.
        SetCountdown(1f, SoundManager.longBeep);
        CountdownActive(false);

        afterCountdown?.Invoke();
        doneCountdown = true;
    }

    // countdown text
    private void CountdownActive(bool active)
    {
        countdownText.gameObject.SetActive(active);
    }

    // countdown text
    private void SetCountdown(float timer, AudioClip beep = null)
    {
        // The clip is optional. The shown number is the integer part of timer, so 2.9 would show
        // 2.
        if (beep != null)
        {
            SoundManager.Instance.PlaySound(beep);
        }
        countdownText.text = ((int)timer).ToString();
    }

    private Color GetBuildSelectedColor()
    {
        return SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary, 1f);
    }

    private ColourBank.ColourType GetBuildSelectedColorType()
    {
        return ColourBank.ColourType.Secondary;
    }

    
    //--Question Code-----------------------------------------------------
    private void SetOutgoingData()
    {
        // Copies the scoring fields of every question, in order, into a new list that replaces any
        // earlier one.
        List<OutgoingQuestionInfo> questionList = new List<OutgoingQuestionInfo>();

        for (int i = 0; i < questionInfo.Count; i++)
        {
            OutgoingQuestionInfo _question = new OutgoingQuestionInfo(
                _questionNumber: questionInfo[i].questionNumber,
                _trialType: questionInfo[i].trialType,
                _correctAnswer: questionInfo[i].correctAnswer,
                _givenAnswer: questionInfo[i].givenAnswer,
                _isCorrect: questionInfo[i].isCorrect
            );

            questionList.Add(_question);
        }

        outgoingData.questionInfo = questionList;
    }


    private void NextQuestion()
    {
        // Moving past the last index finishes the test. With 10 questions, the call after index 9
        // reaches 10 and posts results; an empty list finishes on the very first call.
        currentQuestionIndex += 1;
        if (currentQuestionIndex > questionInfo.Count - 1)
        {
            SetOutgoingData();
            if (MCP.userInfo != null)
            {
                // This branch dereferences InsightManager.Instance without a check, so posting
                // needs the manager. Without user info, the success handler runs directly instead.
                string jsonData = LitJson.JsonMapper.ToJson(outgoingData);
                InsightManager.Instance.loadingPanelObj.SetActive(true);
                StartCoroutine(InsightManager.Instance.PostInsightData(
                    PostInsightDataSuccess,
                    PostInsightDataFailed,
                    longTermMemory ? 52 : 51,
                    jsonData
                    ));
            }
            else
            {
                PostInsightDataSuccess();
            }
            // Answers can no longer be changed once the last question is done.
            if (questionToggleObjs[0] != null)
            {
                questionToggleObjs[0].GetComponent<Toggle>().interactable = false;
                questionToggleObjs[1].GetComponent<Toggle>().interactable = false;
                questionToggleObjs[2].GetComponent<Toggle>().interactable = false;
                questionToggleObjs[3].GetComponent<Toggle>().interactable = false;
            }
        }
        else
        {
            // Shows the one-based position and the total, upper-cased: index 2 of 10 gives the
            // label text followed by 3/10.
            questionNumberObj.GetComponent<TextMeshProUGUI>().text = (MCP.Text("insight_assessment12a_mainassessment_label01") + (currentQuestionIndex + 1).ToString() + "/" + questionInfo.Count.ToString()).ToUpper();
            questionParentObj.GetComponent<TextMeshProUGUI>().text = questionInfo[currentQuestionIndex].question;
            // Each toggle's text is set on its child object named Label.
            questionToggleObjs[0].transform.Find("Label").GetComponent<TextMeshProUGUI>().text = questionInfo[currentQuestionIndex].answerOne;
            questionToggleObjs[1].transform.Find("Label").GetComponent<TextMeshProUGUI>().text = questionInfo[currentQuestionIndex].answerTwo;
            questionToggleObjs[2].transform.Find("Label").GetComponent<TextMeshProUGUI>().text = questionInfo[currentQuestionIndex].answerThree;
            questionToggleObjs[3].transform.Find("Label").GetComponent<TextMeshProUGUI>().text = questionInfo[currentQuestionIndex].answerFour;
        }
        // Clears every toggle and sets currentAnswer to -1 for the new question.
        SelectAnswer(-1);
    }

    /// <summary>
    /// Turns on the toggle at index answer - 1 and turns off every other one, so answer 1 lights
    /// toggle 0 and -1 or 0 lights none; currentAnswer keeps the value exactly as passed.
    /// </summary>
    public void SelectAnswer(int answer)
    {
        // Called by the toggles
        if (!selectingCheckbox)
        {
            // Setting isOn can raise the toggle's change event, which calls back into this method;
            // the flag makes that nested call return without changing anything.
            selectingCheckbox = true;
            currentAnswer = answer;
            for (int i = 0; i < questionToggleObjs.Count; i++)
            {
                if (questionToggleObjs[i] != null)
                {
                    if (currentAnswer-1 == i)
                    {
                        questionToggleObjs[i].GetComponent<Toggle>().isOn = true;

                        // dont play audio when instructions are playing
                        bool audio = true;
                        // Screen index 3 is the same check Update uses before playing the spoken
                        // instruction.
                        if (Camera.main != null && InsightManager.Instance != null && InsightManager.Instance.currentScreenIndex == 3)
                        {
                            audio = false;
                        }
                        if (audio) {
                            SoundManager.Instance.PlaySound(SoundManager.buttonClick);
                        }
                    }
                    else
                    {
                        questionToggleObjs[i].GetComponent<Toggle>().isOn = false;
                    }
                }
            }
            selectingCheckbox = false;
        }
    }

    public void SubmitAnswer()
    {
        // Scores the current question by comparing currentAnswer as text with correctAnswer: 2
        // against "2" gives "1", anything else "0". After the final question the index equals
        // Count, so further submits only play the click.
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        //Checking answer if it's correct and write down data
        if (currentQuestionIndex < questionInfo.Count)
        {
            questionInfo[currentQuestionIndex].givenAnswer = currentAnswer.ToString();
            if (currentAnswer.ToString() == questionInfo[currentQuestionIndex].correctAnswer)
            {
                questionInfo[currentQuestionIndex].isCorrect = "1";
            }
            else
            {
                questionInfo[currentQuestionIndex].isCorrect = "0";
            }
            NextQuestion();
        }
    }
    //--End Question Code-----------------------------------------------------

    public void SkipRemember()
    {
        // On the next frame the showTimer > showInterval check passes once any time has elapsed,
        // ending ShowObjects or HideObjects; in short-term ShowObjects the timer only runs after
        // the countdown.
        showTimer = showInterval;
    }

    private int GetNumberOfCorrectAnswers()
    {
        // Counts rows whose isCorrect is "1" in outgoingData, so SetOutgoingData must have run
        // first, because the list is null before that.
        int correctAnswers = 0;

        for (int i = 0; i < outgoingData.questionInfo.Count; i++)
        {
            if (outgoingData.questionInfo[i].isCorrect == "1")
            {
                correctAnswers++;
            }
        }
        return correctAnswers;
    }

    public void NextState()
    {
        // Does nothing without a main camera and the manager; otherwise it advances the manager a
        // screen and shows the canvas that Start hid.
        if (Camera.main != null && InsightManager.Instance != null)
        {
            InsightManager.Instance.NextScreen(false);

            localCanvas.SetActive(true);

            InsightManager.Instance.ShowMainAssessmentOverlay(false);
        }
    }

    //--Begin Generating Fake data------------------------------------------------
    private struct TestData
    {
        /// <summary>
        /// Field names must match the JSON objects in the test resources that LitJson reads into
        /// this struct.
        /// </summary>
        public string trialNumber;
        public string givenAnswer;
        public string answerTime;
    }


    private void GenerateTestData()
    {
        // Every field of entry i is i + 1 as text, so entry 0 holds 1, 1 and 1; the list is only
        // logged as JSON.
        testData = new List<TestData>();

        for (int i = 0; i < questionInfo.Count; i++)
        {
            TestData _answer = new TestData()
            {
                trialNumber = (i + 1).ToString(),
                givenAnswer = (i + 1).ToString(),
                answerTime = (i + 1).ToString(),
            };

            testData.Add(_answer);
        }

        string jsonData = LitJson.JsonMapper.ToJson(testData);
        Debug.Log("TestData: " + jsonData);
    }
    private void LoadTestData()
    {
        // Whatever was generated is replaced at once by the file at testPath, which must exist.
        if (testData == null)
        {
            GenerateTestData();
        }

        var jsonTextFile = Resources.Load<TextAsset>(testPath);
        string jsonString = jsonTextFile.text;
        testData = LitJson.JsonMapper.ToObject<List<TestData>>(jsonString);
    }

    public void GenerateFakeData()
    {
        LoadTestData();
        // Test answers are matched to questions by index, so the resource needs at least as many
        // entries as there are questions; scoring follows the same text comparison as
        // SubmitAnswer.
        for (int i = 0; i < questionInfo.Count; i++)
        {
            questionInfo[i].givenAnswer = testData[i].givenAnswer;
            if (questionInfo[i].givenAnswer == questionInfo[i].correctAnswer)
            {
                questionInfo[i].isCorrect = "1";
            }
            else
            {
                questionInfo[i].isCorrect = "0";
            }
        }

        SetOutgoingData();

        // Posting happens only when a main camera, the manager and user info all exist; every
        // other case goes straight to the success handler.
        string jsonData = LitJson.JsonMapper.ToJson(outgoingData);

        // Post Data to insights
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                InsightManager.Instance.ResetIntroTextPosition();

                if (MCP.userInfo != null)
                {
                    InsightManager.Instance.loadingPanelObj.SetActive(true);
                    StartCoroutine(InsightManager.Instance.PostInsightData(
                        PostInsightDataSuccess,
                        PostInsightDataFailed,
                        longTermMemory ? 52 : 51,
                        jsonData
                        ));
                }
                else
                {
                    PostInsightDataSuccess();
                }
            }
            else
            {
                PostInsightDataSuccess();
            }
        }
        else
        {
            PostInsightDataSuccess();
        }
    }

    //--End Generating Fake data------------------------------------------------

    public void RetryPostInsightData(int assessmentNumber, string json, Action success)
    {
        // Starts a new retry sequence at number 0 through the failure handler.
        InsightManager.Instance.loadingPanelObj.SetActive(true);

        PostInsightDataFailed(0, assessmentNumber, json, success);
    }

    public void PostInsightDataSuccess()
    {
        // Without a main camera or the manager this does nothing, so the scene stays loaded.
        if (Camera.main != null && InsightManager.Instance != null)
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            InsightManager.Instance.SetLongTitleUnderline(false);
            InsightManager.Instance.ResetIntroTextPosition();

            InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment05a_instruction01_title"),
                instructionList, false);

            // The argument is true only when the manager's current screen index is 4.
            InsightManager.Instance.NextScreen(InsightManager.Instance.currentScreenIndex == 4);

            InsightManager.Instance.SetResultDialsDefault();

            // Unloads this mode's scene by name, so these names must match the scenes in the
            // build.
            SceneManager.UnloadSceneAsync(longTermMemory ? "LongTermMemoryAssessment" : "ShortTermMemoryAssessment");
            InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment05a_instruction01_title"));
        }
    }

    public void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, Action success)
    {
        // Retries by starting PostInsightData again with the same payload and the retry number it
        // was given. Once that number exceeds 3, for example at 4, it hides the loading panel and
        // hands over to the manager's own failure handling.
        if (_retryNumber > 3)
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            InsightManager.Instance.PostInsightDataFailed(assessmentNumber, json, success);
        }
        else
        {
            this.StartCoroutine(InsightManager.Instance.PostInsightData(
                success,
                PostInsightDataFailed,
                assessmentNumber,
                json,
                _retryNumber
                ));
        }
    }

    // global skip button
    public void SkipAllAssessment()
    {
        // Fills in answers from the test resource and posts them, which ends the assessment at
        // once.
        GenerateFakeData();
    }
}
