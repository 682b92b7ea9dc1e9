/*
 * Runs a junior picture-recall assessment as a small state machine driven by Update. Start picks
 * one of two question sets from the parity of the member's insight number, loads it from a JSON
 * text resource and fills the stimulus and answer images with sprites. Once Camera.main and
 * InsightManager are present, or when there is no user, it calls ChangeState(Init); otherwise
 * Update repeats that setup on a later frame. Short-term mode runs a 3-2-1 countdown, shows the
 * stimuli for 31 seconds, then shows the answer grid, while long-term mode goes straight to the
 * grid. Answers picked through SelectAnswer are scored as correct minus half the incorrect,
 * clamped to 0–6, and serialised with LitJson. The result is posted through InsightManager with
 * retries, or finished locally when there is no user.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;

using LitJson;
using TMPro;

using OneSignalPush.MiniJSON;

using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

[System.Serializable]
public class MemoryAssessmentJunior : MonoBehaviour, IInsightAssessment
{

    /// <summary>
    /// Start overwrites this from a JSON resource, so any value set in the Inspector is replaced
    /// before use.
    /// </summary>
    [SerializeField]
    public QuestionInfo questionInfo;

    /// <summary>
    /// Shape of the JSON question resource read by LitJson in Start. Each entry is a picture name
    /// whose lower-cased form completes the sprite path picrecall_&lt;name&gt;.
    /// </summary>
    public class QuestionInfo
    {
        /// <summary>
        /// Names shown in the viewing phase. Each gets a sprite in stimuliSprites, and names that
        /// differ only in case are loaded once.
        /// </summary>
        public List<string> stimuli;
        public List<string> answerStimuli;
        /// <summary>
        /// Wrong-answer pictures. An answer slot whose name appears here, by exact case-sensitive
        /// match, is left out of correctAnswers.
        /// </summary>
        public List<string> distractors;

        /// <summary>
        /// Names for the Image components under imageDisplayObj, by position. There must be at
        /// least as many entries as there are such Images.
        /// </summary>
        public List<string> insightStimuliNeeded;
        /// <summary>
        /// Names for the answer grid, by slot: index i labels displayList1[i] or displayList2[i]
        /// and is the value SelectAnswer(i) records. Entries not listed in distractors make up
        /// correctAnswers.
        /// </summary>
        public List<string> insightAnswerStimuliNeeded;
    }

    /// <summary>
    /// Result payload wrapped in AssessmentData and turned into JSON by LitJson. numberCorrect is
    /// sent as a string.
    /// </summary>
    public class OutgoingQuestionInfo
    {
        public List<string> givenAnswers;
        public List<string> correctAnswers;
        public string numberCorrect;
    }

    public class AssessmentData
    {
        public OutgoingQuestionInfo questionInfo;
    }

    /// <summary>
    /// Row shape for test data, built by GenerateTestData or read from testPath by LoadTestData.
    /// </summary>
    private struct TestData
    {
        public string trialNumber;
        public List<string> givenAnswer;
        public string answerTime;
    }

    /// <summary>
    /// Phases of the assessment. ChangeState moves between them, and Update runs per-frame timing
    /// for ShowObjects, HideObjects and Questions; Exiting does nothing, so a submitted run stays
    /// still.
    /// </summary>
    public enum InternalState { Init = 0, ShowObjects, HideObjects, Questions, Exiting }

    public Button submitButtonObj;
    public TextMeshProUGUI submitButtonText;
    public GameObject imageDisplayObj;
    /// <summary>
    /// Two answer-grid roots. The one at alternatingIndex is activated on entering Questions.
    /// </summary>
    public List<GameObject> answerStimuliDisplayObj;
    /// <summary>
    /// Answer slots for option 0 (displayList1) and option 1 (displayList2). Both are indexed like
    /// insightAnswerStimuliNeeded, and all of them are made non-interactable on submit.
    /// </summary>
    public List<GameObject> displayList1;
    public List<GameObject> displayList2;

    /// <summary>
    /// Toggles that mirror the selection in the matching display list; SelectAnswer switches them
    /// on and off.
    /// </summary>
    public List<Toggle> display1Toggles;
    public List<Toggle> display2Toggles;

    public SimpleDial timerObj;
    public TextMeshProUGUI countdownText;
    /// <summary>
    /// Shown when the user submits with nothing selected. While it is active in the hierarchy, the
    /// answer timer stands still.
    /// </summary>
    public Transform noAnswersPopup;

    public GameObject localCanvas;

    /// <summary>
    /// True selects delayed recall over immediate recall. This changes the question resource, the
    /// text keys, the audio cue, the scene to unload and the assessment id, and it skips the
    /// countdown and the viewing phase.
    /// </summary>
    public bool longTermMemory = false;
    /// <summary>
    /// Set once the manager-dependent setup has run, or once the standalone setup has run. While it
    /// is false, Update retries that setup every frame.
    /// </summary>
    private bool cameraLoaded = false;
    /// <summary>
    /// Limits the instruction audio to one play, when the manager reaches screen index 3.
    /// </summary>
    private bool instructionAudioFired = false;

    AssessmentData outgoingData;

    /// <summary>
    /// Either 0 or 1, taken from the parity of currentInsightNumberVanity. It picks the question
    /// resource, the display list and toggles, and the answer-grid root. Without a member profile
    /// it stays 0.
    /// </summary>
    private int alternatingIndex = 0;
    /// <summary>
    /// Seconds the stimuli stay up. The title shows whole seconds left, so it reads 30 after the
    /// first frame, since (int)(31 - 0.02) is 30.
    /// </summary>
    private float showIntervalForStimuli = 31.0f;
    /// <summary>
    /// Seconds allowed to answer before an automatic submit. The title countdown starts at 60 by
    /// the same truncation.
    /// </summary>
    private float showIntervalForAnswerStimuli = 61.0f;

    private List<string> instructionList;
    private List<string> givenAnswers;
    private List<string> correctAnswers;
    /// <summary>
    /// Sprites keyed by lower-cased picture name. All three maps are filled in Start and read with
    /// ToLower, so the casing of names in the JSON does not affect sprite lookup.
    /// </summary>
    private Dictionary<string, Sprite> stimuliSprites;
    private Dictionary<string, Sprite> answerStimuliSprites;
    private Dictionary<string, Sprite> distractorSprites;

    /// <summary>
    /// Seconds spent in the current timed phase. It resets to 0 on entering ShowObjects,
    /// HideObjects or Questions, and grows only by Time.deltaTime, so it stands still while
    /// Time.timeScale is 0.
    /// </summary>
    private float showTimer;
    /// <summary>
    /// Records that Update hid the stimulus images because time was paused. This lets Update show
    /// them again on resume without undoing any other hide.
    /// </summary>
    private bool hasBeenActive;

    /// <summary>
    /// Starts at Init, the enum's default. Start and Update rely on this, because the first
    /// ChangeState runs CleanUpState on Init, which has nothing to undo.
    /// </summary>
    private InternalState internalState;

    public const bool testGenerateTestData = false;

    /// <summary>
    /// Resources paths, without extension, of the four question sets; longTermMemory and
    /// alternatingIndex choose among them.
    /// </summary>
    public const string delayedRecallOne = "Insight_Assets/Text/Delayed Recall Junior 1_v1.1";
    public const string delayedRecallTwo = "Insight_Assets/Text/Delayed Recall Junior 2_v1.1";
    public const string immediateRecallOne = "Insight_Assets/Text/Immediate Recall Junior 1_v1.1";
    public const string immediateRecallTwo = "Insight_Assets/Text/Immediate Recall Junior 2_v1.1";

    /// <summary>
    /// Debug-only controls. Update recomputes their visibility every frame.
    /// </summary>
    public GameObject skipTimerButton;
    public GameObject skipAllAssessmentButton;

    /// <summary>
    /// Set when the short-term countdown ends. It releases InitialiseShowObjectsAfterCountdown and
    /// the viewing timer in Update.
    /// </summary>
    private bool doneCountdown = false;
    /// <summary>
    /// Keeps Update from starting the countdown coroutine more than once.
    /// </summary>
    private bool triggerCountdown = false;

    /// <summary>
    /// Builds the question data and visuals first, then hands over to InsightManager. When the
    /// camera or manager is not ready and there is a user, the hand-over is left to Update.
    /// </summary>
    void Start()
    {
        outgoingData = new AssessmentData();

        // The component is added only if localCanvas has a Canvas. Update repeats this when setup
        // is deferred.
        if (localCanvas != null && localCanvas.GetComponent<Canvas>() != null)
        {
            localCanvas.AddComponent<MainCameraSetter>();
        }

        if (longTermMemory == true)
        {
            instructionList = new List<string>() { MCP.Text("insight_assessment12b_instruction01_sidebartext") }; ;
        }
        else
        {
            instructionList = new List<string>() { MCP.Text("insight_assessment12a_instruction01_sidebartext01") }; ;
        }

        givenAnswers = new List<string>();
        correctAnswers = new List<string>();
        stimuliSprites = new Dictionary<string, Sprite>();
        answerStimuliSprites = new Dictionary<string, Sprite>();
        distractorSprites = new Dictionary<string, Sprite>();

        // For example, currentInsightNumberVanity 4 gives option 0, and 7 gives option 1.
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
        { 
            //odd insightNumber is option 1
            if (MCP.userInfo.memberProfile.currentInsightNumberVanity % 2 == 0)
            {
                alternatingIndex = 0;
            }
            else
            {
                alternatingIndex = 1;
            }
        }

        // Kept hidden until InitialiseShowObjects runs after the short-term countdown.
        imageDisplayObj.SetActive(false);

        Debug.LogWarning("Option: " + alternatingIndex);

        // Builds the Resources path for test data. The branches below assign the same path again
        // as a literal; for example, long-term option 1 gives LongTerm/Second/01_full_random.
        testPath = "Test/Insight/MemoryJunior/";

        if (longTermMemory == true)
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

        // Loads the chosen question set. A missing resource makes the as-cast null, and reading
        // .text then throws.
        if (alternatingIndex == 0)
        {
            if (longTermMemory == true)
            {
                questionInfo = JsonMapper.ToObject<QuestionInfo>((Resources.Load(delayedRecallOne) as TextAsset).text);
                testPath = "Test/Insight/MemoryJunior/LongTerm/First/01_full_random";
            }
            else
            {
                questionInfo = JsonMapper.ToObject<QuestionInfo>((Resources.Load(immediateRecallOne) as TextAsset).text);
                testPath = "Test/Insight/MemoryJunior/ShortTerm/First/01_full_random";
            }
        }
        else
        {
            if (longTermMemory == true)
            {
                questionInfo = JsonMapper.ToObject<QuestionInfo>((Resources.Load(delayedRecallTwo) as TextAsset).text);
                testPath = "Test/Insight/MemoryJunior/LongTerm/Second/01_full_random";
            }
            else
            {
                questionInfo = JsonMapper.ToObject<QuestionInfo>((Resources.Load(immediateRecallTwo) as TextAsset).text);
                testPath = "Test/Insight/MemoryJunior/ShortTerm/Second/01_full_random";
            }
        }

        // Each lower-cased name is loaded once. A name absent from Resources stores a null sprite
        // instead of throwing.
        foreach (string a in questionInfo.stimuli)
        {
            if (!stimuliSprites.ContainsKey(a.ToLower()))
            {
                Sprite addME = Resources.Load<Sprite>("Insight_Assets/Insight Picture Recall/Junior/picrecall_" + a.ToLower());
                stimuliSprites.Add(a.ToLower(), addME);
            }
        }
        foreach (string a in questionInfo.answerStimuli)
        {
            if (!answerStimuliSprites.ContainsKey(a.ToLower()))
            {
                Sprite addME = Resources.Load<Sprite>("Insight_Assets/Insight Picture Recall/Junior/picrecall_" + a.ToLower());
                answerStimuliSprites.Add(a.ToLower(), addME);
            }
        }
        foreach (string a in questionInfo.distractors)
        {
            if (!distractorSprites.ContainsKey(a.ToLower()))
            {
                Sprite addME = Resources.Load<Sprite>("Insight_Assets/Insight Picture Recall/Junior/picrecall_" + a.ToLower());
                distractorSprites.Add(a.ToLower(), addME);
            }
        }

        // The true argument includes inactive children, and the root's own Image is included too.
        // Each Image found takes the next insightStimuliNeeded entry and is renamed after it. The
        // name must also appear in stimuli, or the dictionary lookup throws.
        Image[] imageDisplayChildren = imageDisplayObj.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < imageDisplayChildren.Length; i++)
        {
            imageDisplayChildren[i].sprite = stimuliSprites[questionInfo.insightStimuliNeeded[i].ToLower()];
            imageDisplayChildren[i].transform.name = questionInfo.insightStimuliNeeded[i];
        }

        // Only the chosen option's list is filled. The distractor check decides which sprite map
        // to read, and each slot is renamed to its picture name.
        List<GameObject> selectedDisplayList = (alternatingIndex == 1) ? displayList2 : displayList1;
        for (int i = 0; i < selectedDisplayList.Count; i++)
        {
            // For example, with distractors [cat], a slot named cat takes its sprite from
            // distractorSprites and is later left out of correctAnswers.
            if (questionInfo.distractors.Contains(questionInfo.insightAnswerStimuliNeeded[i]))
            {
                selectedDisplayList[i].GetComponent<Image>().sprite = distractorSprites[questionInfo.insightAnswerStimuliNeeded[i].ToLower()];
                selectedDisplayList[i].transform.name = questionInfo.insightAnswerStimuliNeeded[i];
            }
            else
            {
                selectedDisplayList[i].GetComponent<Image>().sprite = answerStimuliSprites[questionInfo.insightAnswerStimuliNeeded[i].ToLower()];
                selectedDisplayList[i].transform.name = questionInfo.insightAnswerStimuliNeeded[i];
            }
        }

        // There are three outcomes. With a camera and a manager, the full setup runs now. With
        // MCP.userInfo null, a local setup runs. Otherwise cameraLoaded stays false and Update
        // retries.
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                cameraLoaded = true;
                if (longTermMemory == true)
                {
                    InsightManager.Instance.SetBrainSkills(
                            true,
                            true,
                            true,
                            MCP.Text("insight_assessment12b_bookend01_sidebartext"),
                            MCP.Text("insight_assessment12b_instruction01_reference"),
                            MCP.Text("insight_assessment12b_instruction01_reference_popbody"),
                            MCP.Text("insight_assessment12b_instruction01_title"));
                }
                else
                {
                    InsightManager.Instance.SetBrainSkills(
                            true,
                            true,
                            true,
                            MCP.Text("insight_assessment12a_bookend01_sidebartext"),
                            MCP.Text("insight_assessment12a_instruction01_reference"),
                            MCP.Text("insight_assessment12a_instruction01_reference_popbody"),
                            MCP.Text("insight_assessment12a_instruction01_title"));
                }

                // The manager now controls the local canvas, so it is hidden here; NextState shows
                // it again.
                InsightManager.Instance.practiceCanvas = localCanvas;
                InsightManager.Instance.mainCanvas = localCanvas;
                localCanvas.SetActive(false);
                if (longTermMemory == true)
                {
                    InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment12b_instruction01_title"));
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment12b_instruction01_title"), instructionList, true, null);
                }
                else
                {
                    InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment12a_instruction01_title"));
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment12a_instruction01_title"), instructionList, true, null);
                }
                // Init chains on at once, to ShowObjects in short-term mode or to Questions in
                // long-term mode.
                ChangeState(InternalState.Init);

                instructionAudioFired = false;

                // correctAnswers is filled once, in whichever setup branch runs, because
                // cameraLoaded stops Update from repeating it.
                foreach (string a in questionInfo.insightAnswerStimuliNeeded)
                {
                    if (!questionInfo.distractors.Contains(a))
                    {
                        correctAnswers.Add(a);
                    }
                }

                submitButtonText.text = MCP.Text("insight_assessment12b_mainassessment_button");
            }
            else if (MCP.userInfo == null)
            {
                // Standalone run: there are no manager calls, the canvas stays visible and the
                // state machine starts at once.
                cameraLoaded = true;
                ChangeState(InternalState.Init);

                instructionAudioFired = false;

                foreach (string a in questionInfo.insightAnswerStimuliNeeded)
                {
                    if (!questionInfo.distractors.Contains(a))
                    {
                        correctAnswers.Add(a);
                    }
                }

                submitButtonText.text = MCP.Text("insight_assessment12b_mainassessment_button");
            }
        }
        else if (MCP.userInfo == null)
        { 
            cameraLoaded = true;
            ChangeState(InternalState.Init);

            instructionAudioFired = false;

            foreach (string a in questionInfo.insightAnswerStimuliNeeded)
            {
                if (!questionInfo.distractors.Contains(a))
                {
                    correctAnswers.Add(a);
                }
            }

            submitButtonText.text = MCP.Text("insight_assessment12b_mainassessment_button");
        }

        // Runs in every branch, so the popup's texts and listeners are set even when the manager
        // setup is deferred.
        SetupNoAnswerPopup();
    }

    /// <summary>
    /// Undoes what the current phase showed. It switches on the field, not the argument, which
    /// works only because ChangeState calls it before overwriting internalState.
    /// </summary>
    private void CleanUpState(InternalState _state)
    {
        switch (internalState)
        {
            case InternalState.Init:
                break;
            case InternalState.ShowObjects:
                {
                    imageDisplayObj.SetActive(false);
                    break;
                }
            case InternalState.HideObjects:
                {
                    timerObj.gameObject.SetActive(false);
                    timerObj.ResetDial();
                    break;
                }
            case InternalState.Questions:
                {
                    submitButtonObj.gameObject.SetActive(false);
                    break;
                }
        }
    }

    /// <summary>
    /// Enters the phase that ChangeState has just stored in internalState; the argument is not
    /// read.
    /// </summary>
    private void InitState(InternalState _state)
    {
        switch (internalState)
        {
            // Hides the dial and the stimuli, resets the dial, then jumps to the first real phase,
            // so Update never sees Init.
            case InternalState.Init:
                {
                    timerObj.gameObject.SetActive(false);
                    imageDisplayObj.SetActive(false);
                    timerObj.ResetDial();

                    if (longTermMemory == true)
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
                    // In short-term mode the stimuli appear only after the countdown sets
                    // doneCountdown, and the submit button stays hidden meanwhile.
                    showTimer = 0;

                    if (longTermMemory == false)
                    {
                        submitButtonObj.gameObject.SetActive(false);

                        // Runs on InsightManager when present rather than on this object, so the wait
                        // continues even though the local canvas is deactivated during setup.
                        if (InsightManager.Instance != null)
                        {
                            InsightManager.Instance.StartCoroutine(InitialiseShowObjectsAfterCountdown());
                        }
                        else
                        {
                            StartCoroutine(InitialiseShowObjectsAfterCountdown());
                        }
                    }
                    else
                    {
                        InitialiseShowObjects();
                    }
                    break;
                }
            // The dial turns on at once, and ActivateTimer starts its animation after a short
            // delay. Update moves on to Questions after showIntervalForStimuli seconds.
            case InternalState.HideObjects:
                {
                    showTimer = 0;
                    StartCoroutine(ActivateTimer());

                    break;
                }
            // Shows the chosen option's answer grid and the submit button. The answer timer in
            // Update counts from 0 here.
            case InternalState.Questions:
                {
                    showTimer = 0;

                    answerStimuliDisplayObj[alternatingIndex].SetActive(true);
                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.SetLongTitleUnderline(true, true);
                    }
                    submitButtonObj.gameObject.SetActive(true);

                    break;
                }
        }
    }

    /// <summary>
    /// Shows the stimuli and keeps the submit button hidden while they are visible.
    /// </summary>
    private void InitialiseShowObjects()
    {
        imageDisplayObj.SetActive(true);
        submitButtonObj.gameObject.SetActive(false);

        if (InsightManager.Instance != null)
        {
            InsightManager.Instance.SetLongTitleUnderline(true, true);
        }
    }

    /// <summary>
    /// Polls once per frame until CountdownBeforeImmediateRecall sets doneCountdown, then reveals
    /// the stimuli.
    /// </summary>
    private IEnumerator InitialiseShowObjectsAfterCountdown()
    {
        while (!doneCountdown)
        {
            yield return null;
        }

        InitialiseShowObjects();
    }

    /// <summary>
    /// The order of these three lines matters: CleanUpState and InitState both read internalState,
    /// so cleanup must see the old phase and init must see the new one. Calls can nest, since
    /// InitState(Init) calls back into ChangeState.
    /// </summary>
    private void ChangeState(InternalState newState)
    {
        CleanUpState(internalState);
        internalState = newState;
        InitState(internalState);
    }

    /// <summary>
    /// Turns the dial on first and waits 0.1 seconds, so StartAnimation runs on an object that has
    /// already been active for that long.
    /// </summary>
    private IEnumerator ActivateTimer()
    {
        timerObj.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.1f);

        timerObj.StartAnimation();
    }

    /// <summary>
    /// Each frame it finishes any deferred setup, fires the instruction audio, advances the timed
    /// phases, hides the stimuli while paused, handles debug keys and sets debug button visibility.
    /// </summary>
    private void Update()
    {
        // Deferred copy of Start's manager setup. Unlike Start, it also calls
        // SetupSelfAssessmentIntro.
        if (cameraLoaded == false)
        {
            if (Camera.main != null)
            {
                if (InsightManager.Instance != null)
                {
                    cameraLoaded = true;

                    if (localCanvas != null && localCanvas.GetComponent<Canvas>() != null)
                    {
                        localCanvas.AddComponent<MainCameraSetter>();
                    }
                    InsightManager.Instance.SetBrainSkills(
                            true,
                            true,
                            true,
                            MCP.Text(longTermMemory ? "insight_assessment12b_bookend01_sidebartext" : "insight_assessment12a_bookend01_sidebartext"),
                            MCP.Text(longTermMemory ? "insight_assessment12b_instruction01_reference" : "insight_assessment12a_instruction01_reference"),
                            MCP.Text(longTermMemory ? "insight_assessment12b_instruction01_reference_popbody" : "insight_assessment12a_instruction01_reference_popbody"),
                            MCP.Text(longTermMemory ? "insight_assessment12b_instruction01_title" : "insight_assessment12a_instruction01_title"));
                    InsightManager.Instance.SetupSelfAssessmentIntro();

                    InsightManager.Instance.practiceCanvas = localCanvas;
                    InsightManager.Instance.mainCanvas = localCanvas;
                    localCanvas.SetActive(false);
                    if (longTermMemory == true)
                    {
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment12b_instruction01_title"));
                        InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment12b_instruction01_title"), instructionList, true, null);
                    }
                    else
                    {
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment12a_instruction01_title"));
                        InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment12a_instruction01_title"), instructionList, true, null);
                    }
                    // internalState is still Init here, so this starts the flow exactly as Start
                    // would.
                    ChangeState(InternalState.Init);

                    foreach (string a in questionInfo.insightAnswerStimuliNeeded)
                    {
                        if (!questionInfo.distractors.Contains(a))
                        {
                            correctAnswers.Add(a);
                        }
                    }

                    submitButtonText.text = MCP.Text("insight_assessment12b_mainassessment_button");

                    // Moves the popup onto the manager's canvas with a reset local transform.
                    // Start's SetupNoAnswerPopup does this only if the manager already exists at
                    // that point.
                    noAnswersPopup.SetParent(InsightManager.Instance.localCanvas.transform);
                    noAnswersPopup.localPosition = Vector3.zero;
                    noAnswersPopup.localRotation = Quaternion.identity;
                    noAnswersPopup.localScale = Vector3.one;
                }
            }
        }

        // Runs separately from setup. It waits for Camera.main, the manager and screen index 3,
        // then plays the mode's instruction clip once.
        if (instructionAudioFired == false)
        {
            if (Camera.main != null)
            {
                if (InsightManager.Instance != null)
                {
                    if (InsightManager.Instance.currentScreenIndex == 3)
                    {
                        instructionAudioFired = true;

                        if (longTermMemory == true)
                        {
                            InsightManager.Instance.PlayAudioInstruction("longTermMemoryInstruction1");
                        }
                        else
                        {
                            InsightManager.Instance.PlayAudioInstruction("shortTermMemoryInstruction1");
                        }
                    }
                }
            }
        }

        switch (internalState)
        {
            case InternalState.ShowObjects:
                {
                    // The countdown starts only when no active BrainSkillsPage or InstructionsPage
                    // object is found, since GameObject.Find skips inactive objects.
                    if (triggerCountdown == false && longTermMemory == false)
                    {
                        if (GameObject.Find("BrainSkillsPage") == null && GameObject.Find("InstructionsPage") == null)
                        {
                            StartCoroutine(CountdownBeforeImmediateRecall(3.0f, null));
                            triggerCountdown = true;
                        }
                    }

                    // Long-term mode runs the viewing timer without a countdown; short-term mode
                    // waits for doneCountdown.
                    if (doneCountdown == true || longTermMemory == true)
                    {
                        // For example, at 31.01 seconds the phase switches to Questions, whose
                        // entry resets showTimer to 0. The title written just below therefore
                        // shows 31 for that one frame.
                        showTimer += Time.deltaTime;
                        if (showTimer > showIntervalForStimuli)
                        {
                            ChangeState(InternalState.Questions);
                        }

                        if (InsightManager.Instance != null)
                        {
                            string timerTitle = MCP.Text("sessions_dynamic_repeat_timer") + ": <b>" + ((int)(showIntervalForStimuli - showTimer)).ToString() + "</b>";
                            InsightManager.Instance.SetTitleText(timerTitle);
                        }
                    }
                    break;
                }
            case InternalState.HideObjects:
                {
                    // Uses the same 31-second interval as the viewing phase before moving to
                    // Questions.
                    showTimer += Time.deltaTime;
                    if (showTimer > showIntervalForStimuli)
                    {
                        ChangeState(InternalState.Questions);
                    }
                    break;
                }
            case InternalState.Questions:
                {
                    // The answer clock stops while the no-answers popup is up, so time spent on
                    // the popup is not counted.
                    if (!noAnswersPopup.gameObject.activeInHierarchy)
                    {
                        showTimer += Time.deltaTime;
                        if (InsightManager.Instance != null)
                        {
                            string timerTitle = MCP.Text("sessions_dynamic_repeat_timer") + ": <b>" + ((int)(showIntervalForAnswerStimuli - showTimer)).ToString() + "</b>";
                            InsightManager.Instance.SetTitleText(timerTitle);
                        }

                        // On expiry the answers are submitted as they stand, and an empty
                        // selection becomes the NO ANSWERS GIVEN placeholder instead of opening
                        // the popup. Entering Exiting keeps this from firing again.
                        if (showTimer > showIntervalForAnswerStimuli)
                        {
                            SubmitAnswerProcess(true);
                        }
                    }
                    break;
                }
            case InternalState.Exiting:
                {
                    break;
                }
        }

        // While Time.timeScale is 0 the stimulus images are hidden, and hasBeenActive brings them
        // back on resume. Images that were already hidden stay hidden.
        if (Mathf.Approximately(Time.timeScale, 0.0f))
        {
            if (imageDisplayObj.activeInHierarchy)
            {
                imageDisplayObj.SetActive(false);
                hasBeenActive = true;
            }
        }
        else
        {
            if (hasBeenActive)
            {
                imageDisplayObj.SetActive(true);
                hasBeenActive = false;
            }
        }

        // Debug shortcuts select answer slots: keys 1–6 pick slots 0–5, and A, S, D, F, G and H
        // pick slots 6–11. Each needs a matching entry in the answer data, display list and
        // toggles.
        if (MCP.isDebug)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                SelectAnswer(0);
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                SelectAnswer(1);
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                SelectAnswer(2);
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                SelectAnswer(3);
            }

            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                SelectAnswer(4);
            }

            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                SelectAnswer(5);
            }

            if (Input.GetKeyDown(KeyCode.A))
            {
                SelectAnswer(6);
            }

            if (Input.GetKeyDown(KeyCode.S))
            {
                SelectAnswer(7);
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                SelectAnswer(8);
            }

            if (Input.GetKeyDown(KeyCode.F))
            {
                SelectAnswer(9);
            }

            if (Input.GetKeyDown(KeyCode.G))
            {
                SelectAnswer(10);
            }

            if (Input.GetKeyDown(KeyCode.H))
            {
                SelectAnswer(11);
            }
        }

        // Skip-timer shows only in debug, outside Questions, and in short-term mode only after the
        // countdown. Skip-all uses the same debug and mode conditions in any phase.
        if (skipTimerButton != null)
        { 
            skipTimerButton.gameObject.SetActive((MCP.isDebug && (internalState != InternalState.Questions) && (longTermMemory == true || (longTermMemory == false && doneCountdown == true))));
        }
            
        skipAllAssessmentButton.gameObject.SetActive((MCP.isDebug && (longTermMemory == true || (longTermMemory == false && doneCountdown == true))));
    }

    /// <summary>
    /// Counts down timerInterval seconds. It shows 3, then 2 and 1 with a beep as the remaining
    /// time drops below 2 and 1 seconds, then plays a long beep, runs the optional callback and
    /// sets doneCountdown last.
    /// </summary>
    private IEnumerator CountdownBeforeImmediateRecall(float timerInterval, Action afterCountdown = null)
    {
        // One flag per mid-countdown beep, so 2 and 1 each fire once even though the checks run
        // every frame.
        bool[] timerBeeps = new bool[2];

        float timer = timerInterval;

        SetCountdown(3.0f, SoundManager.beep);
        CountdownActive(true);

        while (timer > 0)
        {
            yield return null;

            // Time does not run down while an active object named LeavingPopupPanel exists.
            if (GameObject.Find("LeavingPopupPanel") == null)
            {
                timer -= Time.smoothDeltaTime;
            }

            // If one frame jumps from above 2 to below 1, both blocks run in that frame and the
            // text ends on 1.
            if (timer < 2.0f && timerBeeps[0] == false)
            {
                SetCountdown(2.0f, SoundManager.beep);
                CountdownActive(true);
                timerBeeps[0] = true;
            }

            if (timer < 1.0f && timerBeeps[1] == false)
            {
                SetCountdown(1.0f, SoundManager.beep);
                CountdownActive(true);
                timerBeeps[1] = true;
            }

        }
        // The text is set to 1 and hidden at once, so only the long beep marks the end.
        SetCountdown(1, SoundManager.longBeep);
        CountdownActive(false);

        if (afterCountdown != null)
            afterCountdown();

        // This flag releases both InitialiseShowObjectsAfterCountdown and the viewing timer in
        // Update on their next frame.
        doneCountdown = true;
    }

    private void CountdownActive(bool active)
    {
        countdownText.gameObject.SetActive(active);
    }

    /// <summary>
    /// Plays the optional clip on the sfx channel and writes the whole-second value; for example,
    /// 2.9 would show 2 because of the int cast.
    /// </summary>
    private void SetCountdown(float timer, AudioClip beep = null)
    {
        if (beep != null)
        {
            SoundManager.Instance.PlaySound(beep, "sfx", 1.0f, 1.0f);
        }

        //Timer is not animated, set the text directly
        countdownText.text = ((int)timer).ToString();
    }

    /// <summary>
    /// Returns the Secondary colour at full alpha from the colour bank. GetBuildSelectedColorType
    /// returns the same type.
    /// </summary>
    private Color GetBuildSelectedColor()
    {
        return SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary, 1.0f);
    }

    private ColourBank.ColourType GetBuildSelectedColorType()
    {
        return ColourBank.ColourType.Secondary;
    }

    /// <summary>
    /// The result holds the givenAnswers and correctAnswers list objects themselves, not copies, so
    /// it carries their contents as they are when serialised.
    /// </summary>
    private void SetOutgoingData()
    {
        OutgoingQuestionInfo info = new OutgoingQuestionInfo();
        info.givenAnswers = givenAnswers;
        info.correctAnswers = correctAnswers;
        info.numberCorrect = GetNumberCorrect(givenAnswers).ToString();

        outgoingData.questionInfo = info;
    }

    /// <summary>
    /// The score is correct picks minus half the wrong picks (integer division), clamped to 0–6.
    /// For example, 5 right and 3 wrong gives 5 - 1 = 4, and 1 right and 4 wrong gives -1, clamped
    /// to 0. The NO ANSWERS GIVEN placeholder counts as one wrong pick, which halves to 0.
    /// </summary>
    private int GetNumberCorrect(List<string> givenAnswers)
    {
        int incorrect = 0;
        for (int i = 0; i < givenAnswers.Count; i++)
        {
            if (correctAnswers.Contains(givenAnswers[i]) == false)
            {
                incorrect++;
            }
        }

        int correct = 0;
        for (int i = 0; i < givenAnswers.Count; i++)
        {
            if (correctAnswers.Contains(givenAnswers[i]) == true)
            {
                correct++;
            }
        }

        return Mathf.Clamp(correct - incorrect/2, 0, 6);
    }

    /// <summary>
    /// Toggles one answer slot. The first pick adds the slot's name to givenAnswers, dims its image
    /// to half alpha and turns its toggle on; picking it again reverses all three, so this method
    /// never adds a name twice.
    /// </summary>
    public void SelectAnswer(int _id)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);

        // _id indexes insightAnswerStimuliNeeded and the option's display and toggle lists
        // together, so all three must line up slot for slot.
        string answerValue = questionInfo.insightAnswerStimuliNeeded[_id];

        if (givenAnswers.Contains(answerValue) == false)
        {
            givenAnswers.Add(answerValue);
            if (alternatingIndex == 1)
            {
                displayList2[_id].GetComponent<Image>().color = new Color(1, 1, 1, 0.50f);
                display2Toggles[_id].isOn = true;
            }
            else
            {
                displayList1[_id].GetComponent<Image>().color = new Color(1, 1, 1, 0.50f);
                display1Toggles[_id].isOn = true;
            }
        }
        else
        {
            givenAnswers.Remove(answerValue);
            if (alternatingIndex == 1)
            {
                displayList2[_id].GetComponent<Image>().color = new Color(1, 1, 1, 1);
                display2Toggles[_id].isOn = false;
            }
            else
            {
                displayList1[_id].GetComponent<Image>().color = new Color(1, 1, 1, 1);
                display1Toggles[_id].isOn = false;
            }
        }
    }

    /// <summary>
    /// A manual submit with no picks opens the no-answers popup instead. A timer expiry always
    /// submits and skips the click sound.
    /// </summary>
    public void SubmitAnswerProcess(bool timerExpired = false)
    {
        if (!timerExpired)
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
        }

        if (!timerExpired && (givenAnswers.Count == 0))
        {
            ToggleNoAnswerPopup();
        }
        else
        {
            SubmitAnswer();
        }
    }

    /// <summary>
    /// Locks every answer control in both options, records the result, enters Exiting and sends the
    /// result. With no user, the success path runs straight away.
    /// </summary>
    public void SubmitAnswer()
    {
        // With this placeholder, an empty submission is still sent with one entry, and it scores
        // as one wrong pick, which gives 0.
        if (givenAnswers.Count == 0)
        {
            givenAnswers.Add("NO ANSWERS GIVEN");
        }

        submitButtonObj.interactable = false;
        for (int i = 0; i < display1Toggles.Count; i++)
        {
            display1Toggles[i].interactable = false;
        }

        for (int i = 0; i < displayList1.Count; i++)
        {
            displayList1[i].GetComponent<Button>().interactable = false;
        }

        for (int i = 0; i < display2Toggles.Count; i++)
        {
            display2Toggles[i].interactable = false;
        }

        for (int i = 0; i < displayList2.Count; i++)
        {
            displayList2[i].GetComponent<Button>().interactable = false;
        }

        SetOutgoingData();

        // Entering Exiting runs CleanUpState(Questions), which hides the submit button, and it
        // stops the Questions timer in Update.
        ChangeState(InternalState.Exiting);

        if (MCP.userInfo != null)
        {
            string json = JsonMapper.ToJson(outgoingData);

            InsightManager.Instance.loadingPanelObj.SetActive(true);
            // Posts to the delayed or immediate memory assessment id, starting at retry count 0.
            StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, (longTermMemory == true) ? (int)InsightManager.InsightAssessments.MemorySelfDelayed : (int)InsightManager.InsightAssessments.MemorySelf, json, 0));
        }
        else
        { 
            PostInsightDataSuccess();
        }
    }

    /// <summary>
    /// Ends the viewing phase early. With showTimer at the limit, the next Update in a running
    /// ShowObjects or HideObjects timer pushes it past the limit and changes to Questions.
    /// </summary>
    public void SkipRemember()
    {
        showTimer = showIntervalForStimuli;
    }

    /// <summary>
    /// Advances the manager's screen and shows the local canvas that setup hid. Without a manager
    /// it does nothing.
    /// </summary>
    public void NextState()
    {
        if (InsightManager.Instance != null)
        {
            InsightManager.Instance.NextScreen(false);
            localCanvas.SetActive(true);
        }
    }

    /// <summary>
    /// Finds the popup parts by child name under Background; each must exist, or the GetComponent
    /// call on the missing result throws. Texts use the 12a or 12b keys depending on mode.
    /// </summary>
    void SetupNoAnswerPopup()
    {
        Transform Background = noAnswersPopup.Find("Background");

        TextMeshProUGUI Title = Background.Find("Title").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI Description = Background.Find("Description").GetComponent<TextMeshProUGUI>();

        Button Submit = Background.Find("SubmitButton").GetComponent<Button>();
        Button Dismiss = Background.Find("DismissButton").GetComponent<Button>();
        Button Leave = Background.Find("LeaveButton").GetComponent<Button>();

        TextMeshProUGUI SubmitText = Submit.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI DismissText = Dismiss.transform.Find("Text").GetComponent<TextMeshProUGUI>();

        var insightNumber = (longTermMemory == true) ? "12b" : "12a";

        //Set Text
        Title.text = MCP.Text("insight_assessment"+ insightNumber + "_assessmentconfirm_title01");
        Description.text = MCP.Text("insight_assessment" + insightNumber + "_assessmentconfirm_text01");
        DismissText.text = MCP.Text("insight_assessment" + insightNumber + "_assessmentconfirm_button01");
        SubmitText.text = MCP.Text("insight_assessment" + insightNumber + "_assessmentconfirm_button02");

        //Submit Button function
        Submit.onClick.RemoveAllListeners();
        // Closes the popup and then submits, so an empty selection is sent as NO ANSWERS GIVEN.
        Submit.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
            ToggleNoAnswerPopup();
            SubmitAnswer();
        });

        //For Dismiss button function
        Dismiss.onClick.RemoveAllListeners();
        Dismiss.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
            ToggleNoAnswerPopup();
        });

        //For Leave button function
        Leave.onClick.RemoveAllListeners();
        // Leave gets Dismiss's event object itself, so both buttons run the same listeners, and a
        // listener added to either applies to both.
        Leave.onClick = Dismiss.onClick;

        // When the manager is present, the popup is moved onto its canvas and its local transform
        // is reset, so it appears in place over the shared UI.
        if (InsightManager.Instance != null)
        {
            noAnswersPopup.SetParent(InsightManager.Instance.localCanvas.transform);
            noAnswersPopup.localPosition = Vector3.zero;
            noAnswersPopup.localRotation = Quaternion.identity;
            noAnswersPopup.localScale = Vector3.one;
        }
    }

    public void ToggleNoAnswerPopup()
    {
        // Flips the popup based on activeInHierarchy, so if a parent of the popup is inactive,
        // this call always sets it active.
        noAnswersPopup.gameObject.SetActive(!noAnswersPopup.gameObject.activeInHierarchy);
    }


    List<TestData> testData;

    /// <summary>
    /// Makes one placeholder row per stimulus, numbered from 1, and logs the JSON. For example, the
    /// third row has trial 3, time 3 and answer [3].
    /// </summary>
    void GenerateTestData()
    {
        testData = new List<TestData>();

        for (int i = 0; i < questionInfo.stimuli.Count; i++)
        {
            TestData singleData = new TestData();
            singleData.trialNumber = (i + 1).ToString();
            singleData.answerTime = (i + 1).ToString();
            singleData.givenAnswer = new List<string>();
            singleData.givenAnswer.Add("[" + (i + 1).ToString() + "]");
            testData.Add(singleData);
        }

        string json = JsonMapper.ToJson(testData);
        Debug.Log("TestData: " + json);
    }

    /// <summary>
    /// Starts from generated rows, then replaces them with the resource at testPath. A load or
    /// parse failure is logged and leaves the generated rows in place.
    /// </summary>
    void LoadTestData()
    {
        if (testData == null)
        {
            GenerateTestData();
        }

        string finalString = null;
        try
        {
            // A missing resource gives null, and reading .text then throws; the catch turns this
            // into a log message.
            finalString = Resources.Load<TextAsset>(testPath).text;
        }
        catch (Exception ex)
        {
            Debug.LogError("Text Resource (" + testPath + ") has failed to load" + "\nError: " + ex.Message + "\nStack Trace: " + ex.StackTrace);
        }

        if (finalString != null)
        {
            try
            {
                testData = JsonMapper.ToObject<List<TestData>>(finalString);
            }
            catch (Exception ex)
            {
                Debug.LogError("Text Resource (" + testPath + ") has invalid json entries" + "\nJson: " + finalString + "\nError: " + ex.Message + "\nStack Trace: " + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Default test path. Start overwrites it for the chosen mode and option.
    /// </summary>
    string testPath = "Test/Insight/MemoryJunior/ShortTerm/First/01_full_random";

    /// <summary>
    /// Produces a random result instead of real answers and sends it the same way as SubmitAnswer,
    /// with givenAnswers set to SKIPPED.
    /// </summary>
    public void GenerateFakeData()
    {
        OutgoingQuestionInfo info = new OutgoingQuestionInfo();
        info.givenAnswers = new List<string>() { "SKIPPED" };
        info.correctAnswers = correctAnswers;

        // Random.Range with int bounds excludes the upper bound, so givenCorrect is 0 to 6. The
        // score treats the rest of six as wrong: 4 correct gives 4 - 2/2 = 3, and 1 correct gives
        // 1 - 5/2 = -1, clamped to 0.
        int givenCorrect = UnityEngine.Random.Range(0, 7);
        info.numberCorrect = Mathf.Clamp(givenCorrect - (6 - givenCorrect) / 2, 0, 6).ToString();

        outgoingData.questionInfo = info;

        InsightManager.Instance.ResetIntroTextPosition();

        string json = JsonMapper.ToJson(outgoingData);

        if (MCP.userInfo != null)
        { 
            InsightManager.Instance.loadingPanelObj.SetActive(true);
            StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, (longTermMemory == true) ? (int)InsightManager.InsightAssessments.MemorySelfDelayed : (int)InsightManager.InsightAssessments.MemorySelf, json, 0));
        }
        else
        { 
            PostInsightDataSuccess();
        }
    }

    /// <summary>
    /// Only writes an error log saying that external test data is not supported here.
    /// </summary>
    public void ApplyExternalTestData()
    {
        Debug.LogError("MemoryAssessmentJunior is not set up for testing");
    }

    /// <summary>
    /// Shows the loading panel and re-enters the retry path with count 0, which starts a new post.
    /// </summary>
    public void RetryPostInsightData(int assessmentNumber, string json, System.Action success)
    {
        InsightManager.Instance.loadingPanelObj.SetActive(true);
        PostInsightDataFailed(0, assessmentNumber, json, success);
    }

    /// <summary>
    /// Runs only when Camera.main and the manager exist. It hides loading, resets the title and
    /// instruction UI, advances the manager's screen, resets the result dials and unloads this
    /// assessment's scene by mode.
    /// </summary>
    public void PostInsightDataSuccess()
    {
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                InsightManager.Instance.loadingPanelObj.SetActive(false);
                InsightManager.Instance.SetLongTitleUnderline(false, false);
                InsightManager.Instance.ResetIntroTextPosition();
                InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment12a_instruction01_title"), instructionList, false, null);
                // The argument is true only when the manager is on screen index 4.
                InsightManager.Instance.NextScreen(InsightManager.Instance.currentScreenIndex == 4);

                InsightManager.Instance.SetResultDialsDefault();
                SceneManager.UnloadSceneAsync(longTermMemory == true ? "LongTermMemoryAssessmentJunior": "ShortTermMemoryAssessmentJunior");

                InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment12a_instruction01_title"));
            }
        }
    }

    /// <summary>
    /// Below the limit it posts again, passing on the retry number it received unchanged, with
    /// itself as the failure callback. Once a failure report arrives with a number above 3, it
    /// hides loading and hands the data to the manager's failure handler.
    /// </summary>
    public void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, System.Action success)
    {
        if (_retryNumber > 3)
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);

            InsightManager.Instance.PostInsightDataFailed(assessmentNumber, json, success);
        }
        else
        {
            StartCoroutine(InsightManager.Instance.PostInsightData(success, PostInsightDataFailed, assessmentNumber, json, _retryNumber));
        }
    }

    /// <summary>
    /// Debug skip that sends a random result through GenerateFakeData instead of waiting for
    /// answers.
    /// </summary>
    public void SkipAllAssessment()
    {
        GenerateFakeData();
    }
}
