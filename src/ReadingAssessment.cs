/*
 * Runs a timed word-recognition assessment. It loads trial rows from a JSON resource and builds a
 * 155-trial sequence: five practice items, then 150 main items grouped by word length. Each word
 * appears in a centre textbox after a short delay, and number keys 1–5 or callers of the public
 * SelectAnswer record responses. SetState moves through Instructions, Practice, MainAssessment and
 * Finish; NextState starts each phase, and GenerateNextStimulus advances currentQuestion, skips
 * ahead after a strong block of ten and ends the run. Recorded answers in captureData are
 * serialised and posted through InsightManager, retrying through PostInsightDataFailed before the
 * scene unloads.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReadingAssessment : MonoBehaviour, IInsightAssessment
{
    /// <summary>
    /// True once setup has run; while false, Update repeats the Start setup every frame until a
    /// main camera and InsightManager exist or no user is signed in.
    /// </summary>
    private bool cameraLoaded;
    public List<BlockInfo> blockInfo;
    /// <summary>
    /// Ordered trial list built by SetAssessmentData: indices 0–4 are practice and 5–154 are main
    /// trials, indexed by currentQuestion.
    /// </summary>
    public List<BlockInfo> assessmentData;

    /// <summary>
    /// One entry per recorded answer. During practice only correct answers are added, so its count
    /// equals currentQuestion there.
    /// </summary>
    public List<CaptureData> captureData;

    public GameObject localCanvas;
    public GameObject beginButtonObj;

    public Button topMiddleButton, topLeftButton, topRightButton, bottomLeftButton, bottomRightButton;
    public GameObject centerObj;

    public GameObject centerTextbox;
    public TMPro.TextMeshProUGUI instructionTextObj, requestText, scoreTally, trialNumber, currentTrialTimerText, wholeTrialTimerText;
    /// <summary>
    /// True while the current word is visible; number keys and the six-second timeout only act
    /// while it is set.
    /// </summary>
    private bool centerShowing;

    /// <summary>
    /// Seconds the current word has been visible; it only advances in MainAssessment, so practice
    /// answers record 0.
    /// </summary>
    private float currentTimer;
    /// <summary>
    /// Delay before each word appears; showCenterTimer counts up to this value.
    /// </summary>
    private float showCenterInterval = 0.1f;
    /// <summary>
    /// A main-assessment word left unanswered for more than this many seconds is recorded as answer
    /// -1.
    /// </summary>
    private float questionInterval = 6f;
    /// <summary>
    /// Starts at 0 for each word, or at -2 for the first main word, and counts up to
    /// showCenterInterval.
    /// </summary>
    private float showCenterTimer;

    /// <summary>
    /// Hard limit on the main phase: once it passes assessmentInterval (180 s), the state moves to
    /// Finish.
    /// </summary>
    private float assessmentTimer = 0f;
    /// <summary>
    /// Time posted with the results; it accumulates in MainAssessment whenever showCenterTimer is
    /// above zero, so it includes the 0.1 s blank gap before each word.
    /// </summary>
    private float wholeAssessmentTimer = 0f;
    private float assessmentInterval = 180f;
    private int currentInstructionPage;
    /// <summary>
    /// Index into assessmentData of the word on screen; -1 before the first GenerateNextStimulus
    /// call.
    /// </summary>
    private int currentQuestion;
    /// <summary>
    /// Correct main answers in the current block of ten; GenerateNextStimulus reads it at block
    /// boundaries and resets it.
    /// </summary>
    private int currentSetCorrect;
    private int retryNumber;
    /// <summary>
    /// Counts every correct answer, practice included, and feeds the on-screen score tally.
    /// </summary>
    private int score;
    private int incorrectInRow;

    private SolriVioUtility.InsightState state;

    /// <summary>
    /// False while waiting for the begin button or space key. Update then disables the answer
    /// buttons, hides the word and skips all timers.
    /// </summary>
    private bool started;

    private List<string> instructionList;

    public class BlockData
    {
        public List<Color> colourList;

        public string currentColorIndex;

        public Color currentColour;

        public string displayedCharacters;

        public bool isActive;

        public string searchType;

        /// <summary>
        /// colourIndex is one-based: "3" selects colourList[2]. A block is active unless its index
        /// is "1".
        /// </summary>
        public BlockData(string letter, string number, string position, string colourIndex)
        {
            colourList = SolriVioUtility.GetAttentionBorderColors();
            currentColorIndex = colourIndex;
            isActive = colourIndex != "1";
            var colourIndexAsInt = 1;
            int.TryParse(colourIndex, out colourIndexAsInt);
            currentColour = colourList[colourIndexAsInt - 1];
            displayedCharacters = letter + number;
        }
    }

    /// <summary>
    /// Row shape read from the JSON resource. A trial_type of "P" marks practice rows, and
    /// correct_answer is compared as a string with "1" to "5".
    /// </summary>
    public class BlockInfo
    {
        public string trial_number, trial_type, stimulus_word, correct_answer;
    }

    /// <summary>
    /// Every field is a string so the record serialises as text: is_correct and is_practice are "1"
    /// or "0", and trial_number is the zero-based currentQuestion.
    /// </summary>
    public class CaptureData
    {
        public string trial_number, is_practice, correct_answer, given_answer, is_correct, time_taken;
        public string stimulus, word_length;
    }

    /// <summary>
    /// Posted payload: all captured answers plus wholeAssessmentTimer as a string.
    /// </summary>
    public class OutputData
    {
        public List<CaptureData> captureData;
        public string assessmentTimer;
    }

    /// <summary>
    /// Resources path without a file extension, as Resources.Load expects; it must resolve to a
    /// TextAsset holding a JSON array of BlockInfo rows.
    /// </summary>
    public const string readingAssessmentFilePath = "Insight_Assets/Text/ReadingAssessment_inputdata_v1.5";
    void Start()
    {
        // Seeds Unity's random generator with the current millisecond (0–999); this seed drives
        // the shuffles in SetAssessmentData.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);

        localCanvas.AddComponent<MainCameraSetter>();

        captureData = new List<CaptureData>();
        assessmentData = new List<BlockInfo>();

        score = 0;
        currentQuestion = -1;
        showCenterTimer = 0f;

        instructionList = new List<string>();
        instructionList.Add(MCP.Text("insight_assessment13_instruction01_sidebartext"));

        var text = MCP.Text("insight_assessment13_practice01_sidebartext");
        instructionTextObj.text = text;

        // Three outcomes: with a camera and manager, set up fully and resume at the manager's
        // screen index. With a signed-in user but something missing, defer setup to Update. With
        // no user, start practice directly.
        if (Camera.main != null)
        {
            if (InsightManager.Instance != null)
            {
                cameraLoaded = true;
                InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment13_instruction01_title"), instructionList, true);
                InsightManager.Instance.SetBrainSkills(false, false, true, MCP.Text("insight_assessment13_bookend01_sidebartext"), MCP.Text("insight_assessment13_instruction01_reference"), MCP.Text("insight_assessment13_instruction01_reference_popbody"), MCP.Text("insight_assessment13_instruction01_title"));
                InsightManager.Instance.SetLongTitleUnderline(false, false);

                InsightManager.Instance.practiceCanvas = localCanvas;
                InsightManager.Instance.mainCanvas = localCanvas;

                var textFile = Resources.Load(readingAssessmentFilePath) as TextAsset;
                blockInfo = JsonMapper.ToObject<List<BlockInfo>>(textFile.text);

                SetAssessmentData();

                // Screen index picks where the assessment resumes: 0–3 instructions, 4 practice, 5
                // main assessment, 6 finish. Any other value leaves the state unchanged.
                switch (InsightManager.Instance.currentScreenIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        {
                            SetState(SolriVioUtility.InsightState.Instructions);
                            break;
                        }
                    case 4:
                        {
                            SetState(SolriVioUtility.InsightState.Practice);
                            currentQuestion = -1;
                            beginButtonObj.SetActive(true);

                            SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                            beginButtonObj.AddComponent<PulseUIElement>();
                            break;
                        }
                    case 5:
                        {
                            SetState(SolriVioUtility.InsightState.MainAssessment);
                            currentQuestion = 5;
                            beginButtonObj.SetActive(true);

                            SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                            beginButtonObj.AddComponent<PulseUIElement>();
                            break;
                        }
                    case 6:
                        {
                            SetState(SolriVioUtility.InsightState.Finish);
                            break;
                        }
                }

                // Whatever screen was chosen, trials wait for the begin button or space before
                // running.
                started = false;
            }
            else if (MCP.userInfo != null)
            {
                // Setup is postponed; Update retries it each frame while cameraLoaded stays false.
                cameraLoaded = false;
            }
            else
            {
                // Running without InsightManager or a signed-in user: go straight to practice so
                // the scene works on its own.
                cameraLoaded = true;
                SetState(SolriVioUtility.InsightState.Practice);
                currentQuestion = -1;
                beginButtonObj.SetActive(true);

                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                beginButtonObj.AddComponent<PulseUIElement>();

                var textFile = Resources.Load(readingAssessmentFilePath) as TextAsset;
                blockInfo = JsonMapper.ToObject<List<BlockInfo>>(textFile.text);

                SetAssessmentData();
            }
        }
        else if (MCP.userInfo != null)
        {
            cameraLoaded = false;
        }
        else
        {
            cameraLoaded = true;
            SetState(SolriVioUtility.InsightState.Practice);
            currentQuestion = -1;
            beginButtonObj.SetActive(true);

            SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
            beginButtonObj.AddComponent<PulseUIElement>();

            var textFile = Resources.Load(readingAssessmentFilePath) as TextAsset;
            blockInfo = JsonMapper.ToObject<List<BlockInfo>>(textFile.text);

            SetAssessmentData();
        }
    }

    /// <summary>
    /// Must run after blockInfo is loaded and only once, since it appends to assessmentData.
    /// Practice rows are excluded from the buckets, then each bucket is shuffled and sliced. The
    /// buckets need at least 40 small, 50 medium, 40 large and 20 extra-large rows, or an index
    /// goes out of range.
    /// </summary>
    void SetAssessmentData()
    {
        List<BlockInfo> smallList = new List<BlockInfo>();
        List<BlockInfo> mediumList = new List<BlockInfo>();
        List<BlockInfo> largeList = new List<BlockInfo>();
        List<BlockInfo> extraLargeList = new List<BlockInfo>();

        // split block info into groups of different size
        for (int i = 0; i < blockInfo.Count; i++)
        {
            // only include items if they are not a practice item
            if (blockInfo[i].trial_type == "P") continue;

            // Buckets by word length: 3–4 small, 5–6 medium, 7–8 large; any other length,
            // including under 3, goes to extra-large.
            switch (blockInfo[i].stimulus_word.Length)
            {
                case 3:
                case 4:
                    {
                        smallList.Add(blockInfo[i]);
                        break;
                    }
                case 5:
                case 6:
                    {
                        mediumList.Add(blockInfo[i]);
                        break;
                    }
                case 7:
                case 8:
                    {
                        largeList.Add(blockInfo[i]);
                        break;
                    }
                default:
                    {
                        extraLargeList.Add(blockInfo[i]);
                        break;
                    }
            }
        }

        // shuffle lists
        ShuffleList(smallList);
        ShuffleList(mediumList);
        ShuffleList(largeList);
        ShuffleList(extraLargeList);

        // grab enough trials to go in each block
        int num_smallFirst = 20;
        int num_mediumFist = 30;
        int num_largeFirst = 30;
        int num_extraLargeFirst = 20;

        // These three counts size the second pass below: it takes ten more large, twenty more
        // medium and twenty more small items, in that order.
        int num_extraLargeSecond = 10;
        int num_largeSecond = 20;
        int num_mediumSecond = 20;

        // add practice items

        for (int i = 0; i < practiceNumberToShow; i++)
        {
            // The first five rows of the file are taken as practice whatever their trial_type, so
            // the file must list its practice rows first.
            assessmentData.Add(blockInfo[i]);
        }

        // First pass rises in length. Question indices 5–24 are small, 25–54 medium, 55–84 large
        // and 85–104 extra-large.
        for (int i = 0; i < num_smallFirst; i++)
        {
            assessmentData.Add(smallList[i]);
        }

        for (int i = 0; i < num_mediumFist; i++)
        {
            assessmentData.Add(mediumList[i]);
        }

        for (int i = 0; i < num_largeFirst; i++)
        {
            assessmentData.Add(largeList[i]);
        }

        for (int i = 0; i < num_extraLargeFirst; i++)
        {
            assessmentData.Add(extraLargeList[i]);
        }

        // Second pass falls back down, continuing past the first-pass slices. Indices 105–114 are
        // large, 115–134 medium and 135–154 small, giving 150 main trials.
        for (int i = num_largeFirst; i < num_largeFirst + num_extraLargeSecond; i++)
        {
            assessmentData.Add(largeList[i]);
        }

        for (int i = num_mediumFist; i < num_mediumFist + num_largeSecond; i++)
        {
            assessmentData.Add(mediumList[i]);
        }

        for (int i = num_smallFirst; i < num_smallFirst + num_mediumSecond; i++)
        {
            assessmentData.Add(smallList[i]);
        }
    }

    /// <summary>
    /// Performs 1000 random swaps of two distinct positions in place. A one-item list would push
    /// indexB past the end.
    /// </summary>
    void ShuffleList(List<BlockInfo> _list)
    {
        int iterations = 1000;
        for (int i = 0; i < iterations; i++)
        {
            int indexA = UnityEngine.Random.Range(0, _list.Count);
            int indexB = UnityEngine.Random.Range(0, _list.Count - 1);

            // indexB is drawn from one fewer slot and shifted past indexA, so the two indices
            // always differ. Example: Count 4, indexA 1, drawn indexB 1 becomes 2.
            if (indexB >= indexA) indexB++;

            BlockInfo valA = _list[indexA];
            BlockInfo valB = _list[indexB];

            _list[indexA] = valB;
            _list[indexB] = valA;
        }
    }

    void CleanUpState(SolriVioUtility.InsightState _state)
    {
        switch (_state)
        {
            case SolriVioUtility.InsightState.Instructions:
                {
                    break;
                }
            case SolriVioUtility.InsightState.Practice:
                {
                    break;
                }
            case SolriVioUtility.InsightState.MainAssessment:
                {
                    break;
                }
            case SolriVioUtility.InsightState.Finish:
                {
                    break;
                }
        }
    }

    void InitState(SolriVioUtility.InsightState _state)
    {
        switch (_state)
        {
            case SolriVioUtility.InsightState.Instructions:
                {
                    break;
                }
            case SolriVioUtility.InsightState.Practice:
                {
                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.PlayAudioInstruction("assessment13Practice01");
                    }
                    started = false;
                    break;
                }
            case SolriVioUtility.InsightState.MainAssessment:
                {
                    started = false;
                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment13_instruction01_title"));
                    }
                    break;
                }
            // Finishing locks the UI and posts the results; without a signed-in user this goes
            // straight to PostInsightDataSuccess.
            case SolriVioUtility.InsightState.Finish:
                {
                    centerTextbox.SetActive(false);
                    topMiddleButton.interactable = false;
                    topLeftButton.interactable = false;
                    topRightButton.interactable = false;
                    bottomLeftButton.interactable = false;
                    bottomRightButton.interactable = false;
                    PostInsightData();
                    break;
                }
        }
    }

    /// <summary>
    /// Cleans up the outgoing state before assigning, so InitState always runs for the new state.
    /// </summary>
    void SetState(SolriVioUtility.InsightState _state)
    {
        CleanUpState(state);
        state = _state;
        InitState(state);
    }

    /// <summary>
    /// Advances to the next trial, handles phase ends and block skips, then resets the timers. The
    /// word text is loaded but kept hidden until Update has counted showCenterInterval.
    /// </summary>
    void GenerateNextStimulus()
    {
        currentQuestion++;
        centerShowing = false;

        if (state == SolriVioUtility.InsightState.Practice)
        {
            // Practice ends after five correct answers. Stepping currentQuestion back to 4 lets
            // the first main GenerateNextStimulus land on index 5.
            if (currentQuestion >= practiceNumberToShow)
            {
                currentQuestion--;
                started = false;
                SetState(SolriVioUtility.InsightState.MainAssessment);
                beginButtonObj.gameObject.SetActive(true);
                beginButtonObj.GetComponent<Button>().interactable = true;

                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                beginButtonObj.AddComponent<PulseUIElement>();
                return;
            }
        }
        else
        {
            // Offset from the first main trial; at 150 all main trials are done.
            if (currentQuestion - practiceNumberToShow >= mainNumberToShow)
            {
                SetState(SolriVioUtility.InsightState.Finish);
                return;
            }
            else if ((float)(currentQuestion - practiceNumberToShow) % 10f == 0)
            {
                // At offsets 10 and 30, eight or more correct in the last ten skips the next ten.
                // Example: 8 correct on indices 5–14 moves 15 to 25, skipping the second ten small
                // words.
                if ((float)(currentQuestion - practiceNumberToShow) / 10f == 1f || (float)(currentQuestion - practiceNumberToShow) / 10f == 3f)
                {
                    if (currentSetCorrect >= 8)
                    {
                        currentQuestion += 10;
                    }
                }

                // Each block of ten starts counting again, whether or not a skip happened.
                currentSetCorrect = 0;
            }
        }

        // Resetting the timers restarts the 0.1 s blank gap and the per-word timer.
        // BeginMainAssessment overrides showCenterTimer afterwards for its longer first pause.
        showCenterTimer = 0f;
        currentTimer = 0f;

        centerTextbox.SetActive(false);
        centerTextbox.GetComponent<TMPro.TextMeshProUGUI>().text = assessmentData[currentQuestion].stimulus_word;
    }

    /// <summary>
    /// Per frame: finish any deferred setup, read keys, run the reveal and timeout timers and
    /// refresh the debug text. Nothing past the started check runs before a phase begins.
    /// </summary>
    void Update()
    {
        if (!cameraLoaded)
        {
            if (Camera.main != null)
            {
                if (InsightManager.Instance != null)
                {
                    cameraLoaded = true;
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment13_instruction01_title"), instructionList, true);
                    InsightManager.Instance.SetBrainSkills(false, false, true, MCP.Text("insight_assessment13_bookend01_sidebartext"), MCP.Text("insight_assessment13_instruction01_reference"), MCP.Text("insight_assessment13_instruction01_reference_popbody"), MCP.Text("insight_assessment13_instruction01_title"));
                    InsightManager.Instance.SetLongTitleUnderline(false, false);

                    InsightManager.Instance.practiceCanvas = localCanvas;
                    InsightManager.Instance.mainCanvas = localCanvas;

                    var textFile = Resources.Load(readingAssessmentFilePath) as TextAsset;
                    blockInfo = JsonMapper.ToObject<List<BlockInfo>>(textFile.text);

                    SetAssessmentData();

                    switch (InsightManager.Instance.currentScreenIndex)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            {
                                SetState(SolriVioUtility.InsightState.Instructions);
                                break;
                            }
                        case 4:
                            {
                                SetState(SolriVioUtility.InsightState.Practice);
                                currentQuestion = -1;
                                beginButtonObj.SetActive(true);

                                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                                beginButtonObj.AddComponent<PulseUIElement>();
                                break;
                            }
                        case 5:
                            {
                                SetState(SolriVioUtility.InsightState.MainAssessment);
                                currentQuestion = 5;
                                beginButtonObj.SetActive(true);

                                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                                beginButtonObj.AddComponent<PulseUIElement>();
                                break;
                            }
                        case 6:
                            {
                                SetState(SolriVioUtility.InsightState.Finish);
                                break;
                            }
                    }

                    started = false;
                }
                else if (MCP.userInfo != null)
                {
                    // Still waiting for the camera or manager; try again next frame.
                    cameraLoaded = false;
                }
                else
                {
                    cameraLoaded = true;
                    SetState(SolriVioUtility.InsightState.Practice);
                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.PlayAudioInstruction("assessment13Practice01");
                    }
                    currentQuestion = -1;
                    beginButtonObj.SetActive(true);

                    SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                    beginButtonObj.AddComponent<PulseUIElement>();

                    var textFile = Resources.Load(readingAssessmentFilePath) as TextAsset;
                    blockInfo = JsonMapper.ToObject<List<BlockInfo>>(textFile.text);

                    SetAssessmentData();
                }
            }
            else if (MCP.userInfo != null)
            {
                cameraLoaded = false;
            }
            else
            {
                cameraLoaded = true;
                SetState(SolriVioUtility.InsightState.Practice);
                currentQuestion = -1;
                beginButtonObj.SetActive(true);

                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                beginButtonObj.AddComponent<PulseUIElement>();

                var textFile = Resources.Load(readingAssessmentFilePath) as TextAsset;
                blockInfo = JsonMapper.ToObject<List<BlockInfo>>(textFile.text);

                SetAssessmentData();
            }
        }
        // use numbers to type and space to continue
        if (state != SolriVioUtility.InsightState.Finish)
        {
            if (started)
            {
                // SelectAnswer clears centerShowing through GenerateNextStimulus, so at most one
                // key press is taken per frame.
                if (centerShowing && Input.GetKeyDown(KeyCode.Alpha1))
                {
                    SelectAnswer(1);
                }
                if (centerShowing && Input.GetKeyDown(KeyCode.Alpha2))
                {
                    SelectAnswer(2);
                }
                if (centerShowing && Input.GetKeyDown(KeyCode.Alpha3))
                {
                    SelectAnswer(3);
                }
                if (centerShowing && Input.GetKeyDown(KeyCode.Alpha4))
                {
                    SelectAnswer(4);
                }
                if (centerShowing && Input.GetKeyDown(KeyCode.Alpha5))
                {
                    SelectAnswer(5);
                }
            }
            else if (Input.GetKeyDown(KeyCode.Space))
            {
                // Space only advances while trials are not running, so it cannot interrupt a phase
                // in progress.
                NextState();
            }
        }

        if (!started)
        {
            topMiddleButton.interactable = false;
            topLeftButton.interactable = false;
            topRightButton.interactable = false;
            bottomLeftButton.interactable = false;
            bottomRightButton.interactable = false;

            centerTextbox.SetActive(false);
            return;
        }

        if (state == SolriVioUtility.InsightState.MainAssessment)
        {
            // The 180 s cap is checked every frame, even while a word is waiting to appear.
            assessmentTimer += Time.deltaTime;
            if (assessmentTimer > assessmentInterval)
            {
                // times up
                SetState(SolriVioUtility.InsightState.Finish);
            }
        }

        // When the counter crosses 0.1 s, the word is shown and the answer buttons are enabled in
        // the same frame.
        if (showCenterTimer < showCenterInterval)
        {
            showCenterTimer += Time.deltaTime;

            if (showCenterTimer >= showCenterInterval)
            {
                centerTextbox.SetActive(true);
                centerShowing = true;

                topMiddleButton.interactable = true;
                topLeftButton.interactable = true;
                topRightButton.interactable = true;
                bottomLeftButton.interactable = true;
                bottomRightButton.interactable = true;
            }
        }

        // Timing only runs in MainAssessment after the start pause: showCenterTimer stays negative
        // for the first 2 s of the main phase.
        if (state == SolriVioUtility.InsightState.MainAssessment && showCenterTimer > 0)
        {
            if (centerShowing)
            {
                currentTimer += Time.deltaTime;

                if (currentTimer > questionInterval)
                {
                    // A timeout records -1, which never matches "1" to "5", so it counts as
                    // incorrect.
                    SelectAnswer(-1);
                }
            }

            wholeAssessmentTimer += Time.deltaTime;
        }

        scoreTally.text = "Score: " + score;
        // Shows a one-based trial number out of the fixed total of 155 (5 practice plus 150 main).
        trialNumber.text = "Trial: " + (currentQuestion + 1) + "/" + 155;
        currentTrialTimerText.text = "Current: " + currentTimer.ToString("f2");
        wholeTrialTimerText.text = "Whole: " + wholeAssessmentTimer.ToString("f2");
    }

    /// <summary>
    /// Scores the answer for the current word, records it and advances. Wrong practice answers are
    /// not recorded; the same word is shown again with corrective feedback.
    /// </summary>
    public void SelectAnswer(int answer)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // correct / wrong
        if (state == SolriVioUtility.InsightState.Practice)
        {
            // During practice captureData only holds correct answers, so its count is the index of
            // the current practice word.
            if (assessmentData[captureData.Count].correct_answer != answer.ToString())
            {
                // Stepping back one makes the feedback read currentQuestion + 1, the current word.
                // GenerateNextStimulus then increments back onto it. Example: wrong on index 2 → 1
                // → feedback on 2 → shown again as 2.
                currentQuestion--;
                requestText.text = GetPracticeFeedback(false);
                GenerateNextStimulus();
                topMiddleButton.interactable = false;
                topLeftButton.interactable = false;
                topRightButton.interactable = false;
                bottomLeftButton.interactable = false;
                bottomRightButton.interactable = false;
                return;
            }
            requestText.text = GetPracticeFeedback(true);
        }

		// time_taken is the per-word timer in seconds; is_practice is "1" for indices 0–4.
		CaptureData newData = new CaptureData()
        {
            correct_answer = assessmentData[currentQuestion].correct_answer,
            given_answer = answer.ToString(),
            is_correct = (assessmentData[currentQuestion].correct_answer == answer.ToString()) ? "1" : "0",
            is_practice = (currentQuestion < practiceNumberToShow) ? "1" : "0",
            time_taken = currentTimer.ToString(),
            trial_number = currentQuestion.ToString(),
            stimulus = assessmentData[currentQuestion].stimulus_word,
            word_length = assessmentData[currentQuestion].stimulus_word.Length.ToString(),
        };

        captureData.Add(newData);
        // Only main-phase correct answers feed the block-of-ten skip rule; score counts practice
        // too.
        if (newData.is_correct == "1")
        {
            score++;
            incorrectInRow = 0;

            if (state == SolriVioUtility.InsightState.MainAssessment)
            {
                currentSetCorrect++;
            }
        }
        else
        {
            incorrectInRow++;
        }

        // The buttons stay disabled until Update reveals the next word. If this call moved to
        // Finish, they stay off.
        GenerateNextStimulus();
        topMiddleButton.interactable = false;
        topLeftButton.interactable = false;
        topRightButton.interactable = false;
        bottomLeftButton.interactable = false;
        bottomRightButton.interactable = false;
    }

    /// <summary>
    /// Builds the practice message. The wrong-answer text uses item currentQuestion + 1, since
    /// SelectAnswer has already stepped currentQuestion back by one.
    /// </summary>
    string GetPracticeFeedback(bool isCorrect)
    {
        string fb = string.Empty;
        if (isCorrect)
        {
            fb = "Yay, that's correct!";
        }
        else
        {
            string current = string.Empty;
            // A correct_answer outside "1" to "5" leaves the label empty in the message.
            int i = currentQuestion + 1;
            switch (assessmentData[i].correct_answer)
            {
                case "1":
                    {
                        current = MCP.Text("insight_assessment13_input_text01");
                        break;
                    }
                case "2":
                    {
                        current = MCP.Text("insight_assessment13_input_text02");
                        break;
                    }
                case "3":
                    {
                        current = MCP.Text("insight_assessment13_input_text03");
                        break;
                    }
                case "4":
                    {
                        current = MCP.Text("insight_assessment13_input_text04");
                        break;
                    }
                case "5":
                    {
                        current = MCP.Text("insight_assessment13_input_text05");
                        break;
                    }
            }

            fb = "Sorry, try again! - The word associated with '";
            fb += assessmentData[i].stimulus_word;
            fb += "' is '";
            fb += current;
            fb += "', click the ";
            fb += current;
            fb += " button";
        }
        return fb;
    }

    /// <summary>
    /// currentQuestion starts at -1 here, so the first stimulus is index 0.
    /// </summary>
    void BeginPractice()
    {
        requestText.gameObject.SetActive(true);
        requestText.text = string.Empty;
        started = true;
        GenerateNextStimulus();
    }

    void BeginMainAssessment()
    {
        requestText.gameObject.SetActive(false);
        requestText.text = string.Empty;
        started = true;
        GenerateNextStimulus();
        // Set after GenerateNextStimulus, which resets it to 0. Starting at -2 delays the first
        // main word by 2.1 s and keeps the timers still during that pause.
        showCenterTimer = -2f;

        if (InsightManager.Instance != null)
        {
            InsightManager.Instance.NextScreen(false);
        }
    }

    /// <summary>
    /// Advances through the phases, normally from the space key. Instructions flip pages; Practice
    /// and MainAssessment start their trials when not yet running.
    /// </summary>
    public void NextState()
    {
        // continue screens
        if (state == SolriVioUtility.InsightState.Instructions)
        {
            currentInstructionPage++;
            // instructionList holds one page, so the first call moves on to practice.
            if (currentInstructionPage >= instructionList.Count)
            {
                SetState(SolriVioUtility.InsightState.Practice);
            }
        }
        // practice
        else if (state == SolriVioUtility.InsightState.Practice)
        {
            // not started
            if (!started)
            {
                BeginPractice();
                beginButtonObj.GetComponent<Button>().interactable = false;
                beginButtonObj.gameObject.SetActive(false);
            }
            else
            {
                // Update only calls NextState while started is false, so this early jump to the
                // main phase is reached only through other callers.
                SetState(SolriVioUtility.InsightState.MainAssessment);
            }
        }
        // assessment
        else
        {
            // not started
            if (!started)
            {
                // Covers MainAssessment after practice, or a resume at screen 5. The begin button
                // is hidden once trials run.
                BeginMainAssessment();
                beginButtonObj.GetComponent<Button>().interactable = false;
                beginButtonObj.gameObject.SetActive(false);
            }
        }
    }

    public const bool testGenerateTestData = true;
    List<TestData> testData;
    struct TestData
    {
        public string trialNumber, givenAnswer, answerTime, isCorrect;
    }

    struct NewTestData
    {
        public string trialNumber, givenAnswer, answerTime, isCorrect;
    }

    const bool includeDiscontinuation = false;
    const bool includeAgeVariation = false;
    const float startPauseInterval = 2f;
    const int ageVarStartQuestion = 4;
    const int discontinueThreshold = 5;
    /// <summary>
    /// 5 practice plus 150 main trials gives the 155 items SetAssessmentData builds and the HUD
    /// shows.
    /// </summary>
    public const int practiceNumberToShow = 5;
    const int mainNumberToShow = 150;
    /// <summary>
    /// Builds 155 synthetic rows where trial number, given answer and answer time all equal i + 1,
    /// each marked incorrect, and logs them as JSON.
    /// </summary>
    void GenerateTestData()
    {
        testData = new List<TestData>();

        for (int i = 0; i < 155; i++)
        {
            TestData newData =
                new TestData()
                {
                    trialNumber = (i + 1).ToString(),
                    givenAnswer = (i + 1).ToString(),
                    answerTime = (i + 1).ToString(),
                    isCorrect = "0",
                };

            testData.Add(newData);
        }

        string json = JsonMapper.ToJson(testData);
        Debug.Log("TestData: " + json);
    }

    /// <summary>
    /// Copies the first 155 test rows into NewTestData and logs them. testData must already hold at
    /// least 155 rows.
    /// </summary>
    void GenerateDataWithIsCorrect()
    {
        List<NewTestData> testList = new List<NewTestData>();

        for (int i = 0; i < 155; i++)
        {
            NewTestData newData =
                new NewTestData()
                {
                    trialNumber = testData[i].trialNumber,
                    givenAnswer = testData[i].givenAnswer,
                    answerTime = testData[i].answerTime,
                    isCorrect = "0",
                };

            testList.Add(newData);
        }

        string json = JsonMapper.ToJson(testList);
        Debug.Log("TestData: " + json);
    }

    void LoadTestData()
    {
        if (testData == null)
            GenerateTestData();
    }

    int GetWrongAnswer(int correctAnswer)
    {
        int newInt = UnityEngine.Random.Range(0, 3);
        if (newInt <= correctAnswer)
            newInt++;

        return newInt;
    }

    /// <summary>
    /// Posts a full result set without playing. For each assessmentData item it adds a CaptureData
    /// built from the matching test row, so testData needs at least as many rows. correct_answer
    /// stays unset, so is_correct is "0" for every row.
    /// </summary>
    public void GenerateFakeData()
    {
        started = true;
        List<int> incorrectTrials = new List<int>();

        LoadTestData();
        for (int i = 0; i < assessmentData.Count; i++)
        {
            CaptureData newData = new CaptureData();
            newData.time_taken = testData[i].answerTime;
            newData.given_answer = testData[i].givenAnswer;
            newData.is_correct = (newData.given_answer == newData.correct_answer) ? "1" : "0";

            if (newData.is_correct != testData[i].isCorrect)
            {
                incorrectTrials.Add(i + 1);
            }

            captureData.Add(newData);

            // Only main trials add to the posted time. With answer times i + 1 for i 5–154, this
            // adds 6 + … + 155 = 12075.
            if (i >= practiceNumberToShow)
            {
                float timer = 0f;
                float.TryParse(newData.time_taken, out timer);
                wholeAssessmentTimer += timer;
            }
        }

        // Adds 0.1 s per main trial, matching showCenterInterval, which Update counts into the
        // whole timer. For 150 trials this adds 15, making 12090.
        wholeAssessmentTimer += (assessmentData.Count - practiceNumberToShow) * 0.1f;

        OutputData newOutput = new OutputData();
        newOutput.captureData = captureData;
        newOutput.assessmentTimer = wholeAssessmentTimer.ToString();
        string json = JsonMapper.ToJson(newOutput);

        // Same posting path as PostInsightData, and it shares the postedJson guard.
        if (MCP.userInfo != null)
        {
            if (!postedJson)
            {
                if (MCP.isDebug)
                {
                    Debug.Log("PostJson: " + json);
                }
                InsightManager.Instance.loadingPanelObj.SetActive(true);
                StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 10, json));
                postedJson = true;
            }
        }
        else
        {
            PostInsightDataSuccess();
        }
    }

    /// <summary>
    /// Restarts posting from retry count 0 through the failure handler, with the loading panel
    /// shown.
    /// </summary>
    public void RetryPostInsightData(int assessmentNumber, string json, System.Action success)
    {
        InsightManager.Instance.loadingPanelObj.SetActive(true);
        PostInsightDataFailed(0, assessmentNumber, json, success);
    }

    // callbacks
    public void PostInsightDataSuccess()
    {
        if (InsightManager.Instance != null)
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            // Moves the manager to its next screen, passing true only when the current screen
            // index is 4. Then it resets the result dials and unloads this scene.
            InsightManager.Instance.NextScreen(InsightManager.Instance.currentScreenIndex == 4);
            InsightManager.Instance.SetResultDialsDefault();
            SceneManager.UnloadSceneAsync("ReadingAssessment");
        }
    }

    public void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, System.Action success)
    {
        retryNumber = _retryNumber;
        // Up to retry count 3 another post is started with the same data. Past that, failure
        // handling goes to the manager with the json and success callback, so it can be retried
        // later.
        if (retryNumber > 3)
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
    /// Set once a post has started so PostInsightData and GenerateFakeData send results only once;
    /// nothing here clears it.
    /// </summary>
    private bool postedJson;
    /// <summary>
    /// Serialises all captured answers and the whole-assessment time, then posts them as assessment
    /// 10 when a user is signed in.
    /// </summary>
    public void PostInsightData()
    {
        OutputData newOutput = new OutputData();
        newOutput.captureData = captureData;
        newOutput.assessmentTimer = wholeAssessmentTimer.ToString();
        string json = JsonMapper.ToJson(newOutput);

        if (MCP.userInfo != null)
        {
            if (!postedJson)
            {
                if (MCP.isDebug)
                {
                    Debug.Log("PostJson: " + json);
                }
                InsightManager.Instance.loadingPanelObj.SetActive(true);
                StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 10, json));
                postedJson = true;
            }
        }
        else
        {
            // With no signed-in user, nothing is sent and the scene proceeds as if the post
            // succeeded.
            PostInsightDataSuccess();
        }
    }

    /// <summary>
    /// Skips play by posting synthetic answers through GenerateFakeData.
    /// </summary>
    public void SkipAllAssessment()
    {
        GenerateFakeData();
    }
}
