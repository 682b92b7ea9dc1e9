/*
 * Runs a block-tapping test: blocks flash one at a time in a sequence read from a JSON text
 * resource, and the player taps them back in the same or reverse order, with the junior app type
 * picking only reverse trials. Setup runs in Start, or in Update once a main camera and
 * InsightManager exist, and builds the trial list and files non-practice trials by sequence
 * length. NextButton scores each answer, picks the next trial and restarts the flashes, which
 * Update times frame by frame. Failing a second reverse attempt or passing level 8 ends the test,
 * and NextState serializes the answered trials for posting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps all test state on one component: the trial list, the levels table, the flash timer and the
/// success and failure flags. NextButton advances this state and Update reads it each frame.
/// </summary>
public class CorsiBlocks : MonoBehaviour, IInsightAssessment
{
    /// <summary>
    /// One entry per JSON trial in file order, so an index here is the trial index held in
    /// currentTrialIndex and in the levels table. NextState removes entries that have no answer
    /// just before it serializes the list.
    /// </summary>
    public List<CorsiBlocks.BlockInfo> blockInfo;
    /// <summary>
    /// Block number n, as written in a stimulus or passed to SelectAnswer, is element n - 1. Each
    /// block needs an Image and a Button component.
    /// </summary>
    public List<GameObject> blockObjs;
    public Button nextButton;
    public TextMeshProUGUI nextButtonText;
    public Button submitButton;
    public TextMeshProUGUI instructionTextObj;
    public TextMeshProUGUI practiceFeedbackText;
    public GameObject orderBackgroundObj;
    public GameObject orderImageObj;
    public GameObject orderTextObj;
    public GameObject localCanvas;
    public AudioClip highlightClip;
    public AudioClip sameClip;
    public AudioClip reverseClip;
    /// <summary>
    /// Both sprite lists are indexed by currentBuildIndex, so each must have an entry at that index
    /// for HighlightObject to work.
    /// </summary>
    public List<Sprite> highlightedSprite;
    public List<Sprite> unhighlightedSprite;
    public Sprite sameOrderSprite;
    public Sprite reverseOrderSprite;
    // DEBUG
    public TextMeshProUGUI trialNumberText;

    public TextMeshProUGUI taskTypeText;
    public TextMeshProUGUI attemptNumberText;
    public TextMeshProUGUI stimulusText;
    public TextMeshProUGUI correctAnswerText;
    public TextMeshProUGUI currentAnswerText;
    public TextMeshProUGUI correctText;
    public TextMeshProUGUI failedText;
    public TextMeshProUGUI timeTakenText;

    /// <summary>
    /// Eight clips, loaded only for the junior app type and only in the setup inside Start.
    /// </summary>
    private AudioClip[] monsterSounds;

    // Order Audio (Replaces old audio)
    private bool orderAudioFired = false;

    // Individual State
    private bool highlightsShowing = false;
    /// <summary>
    /// Success flags for the current level. ProcessAnswer sets them. GoToNextLevel, the switch into
    /// the main assessment and SelectNextTrial (when it picks an attempt-2 trial) clear them.
    /// Either reverse flag lets SelectNextTrial move up a level.
    /// </summary>
    private bool firstForwardSuccess = false;
    private bool firstReverseSuccess = false;
    private bool secondReverseSuccess = false;
    /// <summary>
    /// Result of the last ProcessAnswer call, shown only on the debug labels.
    /// </summary>
    private bool wasCorrect = false;

    /// <summary>
    /// Index into blockInfo of the trial being shown. It is -1 before the first Next press, and
    /// SelectNextTrial then raises it to practice trial 0.
    /// </summary>
    private int currentTrialIndex = -1;
    /// <summary>
    /// Zero-based block that is flashing, or -1 when no flash is pending. Update only runs the
    /// flash timer while this is not -1.
    /// </summary>
    private int currentHighlightIndex = -1;
    /// <summary>
    /// Doubles as the sequence length and the index into levels. Start sets it to startLevelLinear
    /// again, and GoToNextLevel raises it by one per passed level.
    /// </summary>
    private int currentLevel = startLevelLinear;
    /// <summary>
    /// Set when an attempt-2 trial of that type is answered wrongly. forwardFailed stops
    /// highestForward from rising; reverseFailed ends the test at the next SelectNextTrial call.
    /// </summary>
    private bool forwardFailed = false;
    private bool reverseFailed = false;

    /// <summary>
    /// True for the junior app type. It keeps trial selection on the reverse slots of each level,
    /// both in SelectEarlierBlockIndex and in the candidate list of SelectNextTrial.
    /// </summary>
    private bool onlyUseReverse = true;

    /// <summary>
    /// Stops NextState and GenerateFakeData from starting a second post of the results.
    /// </summary>
    private bool postedJson = false;

    /// <summary>
    /// Indexed by sequence length, with stimulus.Count used directly as the index. JSON stimuli
    /// must therefore hold at most nine blocks, and levels up to maxLevel must fit.
    /// </summary>
    private CorsiBlocks.Levels[] levels = new CorsiBlocks.Levels[10];

    #region constants
    public const bool playExtraAudio = true;
    /// <summary>
    /// The first two JSON entries become practice trials. SelectNextTrial switches to the main
    /// assessment when the trial index reaches this value.
    /// </summary>
    public const int numberOfPracticeQuestions = 2;
    /// <summary>
    /// SelectAnswer stops recording taps past this count, though the tapped block still lights up.
    /// </summary>
    public const int maxCurrentAnswerBuffer = 15; // Arbitrary
    /// <summary>
    /// GoToNextLevel ends the test once currentLevel passes this value, so the longest sequence
    /// played is 8.
    /// </summary>
    public const int maxLevel = 8;
    public const int startLevelLinear = 2; // Start at first non-practice
    public const int startLevelNonLinear = 4; // Start at non-practice
    /// <summary>
    /// Seconds a tapped block stays lit before its ResetObjectTimer clears it.
    /// </summary>
    public const float cubeHighlightWhenClickedInterval = 0.5f;
    /// <summary>
    /// Resources paths of the trial lists. The junior app type loads the second path and every
    /// other app type loads this one.
    /// </summary>
    public const string corsiBlockFilePath = "Insight_Assets/Text/CorsiBlocksAssessment";
    public const string corsiBlockFilePathJunior = "Insight_Assets/Text/CorsiBlocksAssessment_jr_v1.0";
    public const bool testGenerateTestData = true;
    #endregion

    /// <summary>
    /// Drives both the flashing and the answer phase. HighlightTimerComplete sets it to -1.0 and
    /// Update counts it up. A block lights once it passes 0, and the sequence moves on once it
    /// passes 0.75. After the flashes end, a value at or below 0 still blocks answering.
    /// </summary>
    float showHighlightTimer = 0.0f;
    float showHighlightInterval = 0.75f;
    /// <summary>
    /// With these values each block gets 1.0 s dark, then 0.75 s lit. A 4-block sequence therefore
    /// takes 4 × 1.75 = 7 s, and a further 1.0 s passes before taps are accepted.
    /// </summary>
    float waitForHighlightInterval = 1.0f;
    /// <summary>
    /// Stays false until the first Next press of the main assessment, and that press does nothing
    /// but set it. Until then Update skips the flash and answer logic, so a trial queued earlier
    /// waits with nothing lit.
    /// </summary>
    bool started = false;
    bool highlightAudioFired = false;

    /// <summary>
    /// Position in the current stimulus. Callers set it to -1 before calling
    /// HighlightTimerComplete, so its increment starts at element 0.
    /// </summary>
    int currentStimulusIndex = -1;
    /// <summary>
    /// True once the setup needing Camera.main and InsightManager.Instance has run, or straight
    /// away on the no-user-info path. While it is false, Update retries that setup each frame
    /// instead of running the test.
    /// </summary>
    bool cameraLoaded = false;

    /// <summary>
    /// Selects which sprite pair HighlightObject uses.
    /// </summary>
    int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    /// <summary>
    /// Block numbers tapped so far in the current trial. SelectAnswer appends to it and
    /// ProcessAnswer clears it.
    /// </summary>
    List<int> currentAnswer;

    /// <summary>
    /// Length of the last sequence answered correctly in the main assessment before that type's
    /// second-attempt failure. Levels only rise, so this is the longest one passed. It is sent as a
    /// string with the results.
    /// </summary>
    int highestForward;
    int highestReverse;

    /// <summary>
    /// Seconds of the answer phase, counted by Update only while showHighlightTimer is above 0
    /// after the flashes end. ProcessAnswer stores it on the trial and then resets it to 0.
    /// </summary>
    float currentTimeTaken;

    /// <summary>
    /// Selects the branch of the Update switch and of NextState. Setup sets it from
    /// InsightManager's screen index, or to Practice on the no-user-info path.
    /// </summary>
    SolriVioUtility.InsightState internalState;

    /// <summary>
    /// Pending un-highlights of tapped blocks. The list is cleared on every frame in which a flash
    /// sequence is showing.
    /// </summary>
    List<ResetObjectTimer> resetObjectTimer;

    /// <summary>
    /// Sidebar instruction texts handed to InsightManager.SetInstructionText, built in Start
    /// according to the app type.
    /// </summary>
    List<string> instructionList;

    /// <summary>
    /// Shape of one entry in the JSON trial list read through LitJson. stimulus holds one-based
    /// block numbers, and taskType is S or R.
    /// </summary>
    class IncomingBlockInfo
    {
        public int attemptNumber;
        public List<int> stimulus = new List<int>();
        public string taskType = string.Empty;
    }

    /// <summary>
    /// Per-trial record that serves both as the working data and as the serialized result.
    /// </summary>
    public class BlockInfo
    {
        public int taskNumber; // Num Display
        /// <summary>
        /// M by default; the loaders change it to P for practice entries.
        /// </summary>
        public string trialType;
        public int sequenceLength;
        /// <summary>
        /// S marks same order. Init treats R, compared without case, as reverse.
        /// </summary>
        public string taskType;
        public int attemptNumber;
        public List<int> stimulus;
        public List<int> correctAnswer;
        /// <summary>
        /// Empty until ProcessAnswer or GenerateFakeData fills it. NextState drops every trial
        /// where it is still empty.
        /// </summary>
        public List<int> answerGiven;
        /// <summary>
        /// Kept as the strings 0 or 1, the form it takes in the results JSON.
        /// </summary>
        public string isCorrect;
        public float timeTaken;

        /// <summary>
        /// Builds correctAnswer from the stimulus and reverses it for R tasks. For example,
        /// stimulus [2,7,4] with task R gives correctAnswer [4,7,2], and stimulus stays [2,7,4].
        /// </summary>
        public void Init(int _attemptNumber, List<int> _stimulus, string _taskType)
        {
            answerGiven = new List<int>();
            correctAnswer = new List<int>();

            attemptNumber = _attemptNumber;
            isCorrect = "0";
            sequenceLength = _stimulus.Count;
            // Stores the passed list itself, not a copy.
            stimulus = _stimulus;
            taskType = _taskType;
            trialType = "M";
            timeTaken = 0;

            // Copied one element at a time into a new list, so the Reverse below does not reorder
            // stimulus.
            for (int i = 0; i < _stimulus.Count; i++)
            {
                correctAnswer.Add(_stimulus[i]);
            }

            if (taskType.ToUpper() == "R")
            {
                correctAnswer.Reverse();
            }
        }
    }

    /// <summary>
    /// Counts up while a tapped block stays lit. Update clears the highlight and removes the entry
    /// once timer passes interval.
    /// </summary>
    class ResetObjectTimer
    {
        public GameObject gameObject;
        public float timer;
        public float interval;

        public ResetObjectTimer(GameObject _gameObject, float _interval)
        {
            gameObject = _gameObject;
            timer = 0;
            interval = _interval;
        }
    }

    /// <summary>
    /// Results payload. blockInfoJson holds blockInfo already serialized to a string, so the posted
    /// JSON nests the trial list as a string value beside the two highest lengths.
    /// </summary>
    public class OutgoingData
    {
        public string blockInfoJson;
        public string highestForward;
        public string highestReverse;

        public OutgoingData() { }

        public OutgoingData(string _blockInfoJson, string _highestForward, string _highestReverse)
        {
            blockInfoJson = _blockInfoJson;
            highestForward = _highestForward;
            highestReverse = _highestReverse;
        }
    }

    /// <summary>
    /// Loads texts, audio and the trial list, and picks the starting state from InsightManager's
    /// screen index. When the camera or manager is absent but user info is present, that part of
    /// the setup is left to Update.
    /// </summary>
    private void Start()
    {
        // Junior builds only use reverse trials when trial selection moves between slots.
        onlyUseReverse = SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR;

        localCanvas.AddComponent<MainCameraSetter>();
        blockInfo = new List<BlockInfo>();
        currentAnswer = new List<int>();
        resetObjectTimer = new List<ResetObjectTimer>();

        // Each level starts with all four indexes at -1, meaning no trial of that kind exists at
        // that length.
        for (int i=0;i<levels.Length;i++)
        {
            levels[i] = new CorsiBlocks.Levels();
        }

        StartCoroutine(SolriVioUtility.Init());

        // Junior texts by default; the else branch below replaces them for other app types.
        string practiceText = MCP.Text("insight_assessment10_practice01_sidebartext");

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            instructionList = new List<string>()
            {
                MCP.Text("insight_assessment10_instruction01_sidebartext")
            };
        }
        else
        {
            instructionList = new List<string>()
            {
                MCP.Text("insight_assessment02_instruction01_sidebartext")
            };

            practiceText = MCP.Text("insight_assessment02_practice01_sidebartext");
        }

        instructionTextObj.text = practiceText;

        highlightClip = (AudioClip)Resources.LoadAsync("Audio/Insight/BlockAppear").asset;
        sameClip = (AudioClip)Resources.LoadAsync("Audio/Insight/insight_assessment02_practice01_sidebaraction01").asset;

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            reverseClip = (AudioClip)Resources.LoadAsync("Audio/Insight/ZP30J/insight_assessment10_practice01_sidebaraction02_ZP30J").asset;
        }
        else
        {
            reverseClip = (AudioClip)Resources.LoadAsync("Audio/Insight/insight_assessment02_practice01_sidebaraction02").asset;
        }

        // Live path. InsightManager is configured now; otherwise Update does the same once both
        // objects exist.
        if (Camera.main != null && InsightManager.Instance != null)
        {
            cameraLoaded = true;

            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment10_instruction01_title"), instructionList, true, null);

                InsightManager.Instance.SetBrainSkills(false, true, false,
                                                    MCP.Text("insight_assessment10_bookend01_sidebartext"),
                                                    MCP.Text("insight_assessment10_instruction01_reference"),
                                                    MCP.Text("insight_assessment10_instruction01_reference_popbody"),
                                                    MCP.Text("insight_assessment10_instruction01_title"));
            }
            else
            {
                InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment02_instruction01_title"), instructionList, true, null);

                InsightManager.Instance.SetBrainSkills(false, true, false,
                                                    MCP.Text("insight_assessment02_bookend01_sidebartext"),
                                                    MCP.Text("insight_assessment02_instruction01_reference"),
                                                    MCP.Text("insight_assessment02_instruction01_reference_popbody"),
                                                    MCP.Text("insight_assessment02_instruction01_title"));
            }

            InsightManager.Instance.SetLongTitleUnderline(false, false);

            // Both canvas slots point at this single canvas.
            InsightManager.Instance.practiceCanvas = localCanvas;
            InsightManager.Instance.mainCanvas = localCanvas;

            TextAsset jsonAsset = null;

            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                jsonAsset = Resources.Load(corsiBlockFilePathJunior) as TextAsset;

                // Eight monster clips, loaded for the junior app type only.
                monsterSounds = new AudioClip[8] {
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (0 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (1 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (2 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (3 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (4 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (5 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (6 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (7 + 1)).asset,
                };
            }
            else
            {
                jsonAsset = Resources.Load(corsiBlockFilePath) as TextAsset;
            }

            if (jsonAsset != null)
            {
                // Parses the whole list and makes one BlockInfo per entry, numbering tasks from 1.
                List<IncomingBlockInfo> json = JsonMapper.ToObject<List<IncomingBlockInfo>>(jsonAsset.text);

                for (int i = 0; i < json.Count; i++)
                {
                    CorsiBlocks.BlockInfo infoObj = new CorsiBlocks.BlockInfo();
                    infoObj.Init(json[i].attemptNumber, json[i].stimulus, json[i].taskType);
                    infoObj.taskNumber = i + 1;

                    // Practice trials are not filed in levels, so selection reaches them only by
                    // the index walk in SelectNextTrial.
                    if (i < numberOfPracticeQuestions)
                    {
                        infoObj.trialType = "P";
                    }
                    else
                    {
                        // Any type other than R is filed as forwards. The first trial of each
                        // length and type becomes the attempt-1 index, and each later one
                        // overwrites the second index. With R trials of length 3 at indexes 2, 5
                        // and 9, the level holds reverseIndex 2 and secondReverseIndex 9.
                        if (json[i].taskType == "R")
                        {
                            if (levels[json[i].stimulus.Count].reverseIndex == -1)
                            {
                                levels[json[i].stimulus.Count].reverseIndex = i;
                            }
                            else
                            {
                                levels[json[i].stimulus.Count].secondReverseIndex = i;
                            }
                        }
                        else
                        {
                            if (levels[json[i].stimulus.Count].forwardsIndex == -1)
                            {
                                levels[json[i].stimulus.Count].forwardsIndex = i;
                            }
                            else
                            {
                                levels[json[i].stimulus.Count].secondForwardsIndex = i;
                            }
                        }
                    }

                    blockInfo.Add(infoObj);
                }
            }

            // Maps InsightManager screens: 0 to 3 are instructions, 4 is practice, 5 is the main
            // assessment and 6 is finish.
            switch (InsightManager.Instance.currentScreenIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:

                    internalState = SolriVioUtility.InsightState.Instructions;
                    // Hidden during instructions. Update shows it again on every frame of practice
                    // or the main assessment.
                    localCanvas.SetActive(false);

                    break;

                case 4:

                    internalState = SolriVioUtility.InsightState.Practice;

                    break;

                case 5:

                    internalState = SolriVioUtility.InsightState.MainAssessment;

                    // This gets ignored in Senior assessment
                    currentTrialIndex = levels[currentLevel].reverseIndex;
                    // Queues the first flash of that trial. currentHighlightIndex 0 only makes
                    // HighlightTimerComplete unlight block 1 first. The flashes play once the
                    // first Next press sets started.
                    ResetImageObjects();
                    highlightsShowing = true;
                    currentStimulusIndex = -1;
                    currentHighlightIndex = 0;
                    HighlightTimerComplete();

                    break;

                case 6:

                    internalState = SolriVioUtility.InsightState.Finish;
                    localCanvas.SetActive(false);

                    break;
            }
        }
        // Is debug (not live)
        else if (MCP.userInfo == null)
        {
            // No user info and no manager: the same trial load runs here, and the test starts in
            // practice without any InsightManager setup.
            cameraLoaded = true;
            TextAsset jsonAsset = null;

            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                jsonAsset = Resources.Load(corsiBlockFilePathJunior) as TextAsset;

                monsterSounds = new AudioClip[8] {
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (0 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (1 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (2 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (3 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (4 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (5 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (6 + 1)).asset,
                    (AudioClip)Resources.LoadAsync("Audio/Insight/MonsterSounds/monster_sound" + (7 + 1)).asset,
                };
            }
            else
            {
                jsonAsset = Resources.Load(corsiBlockFilePath) as TextAsset;
            }

            if (jsonAsset != null)
            {
                List<IncomingBlockInfo> json = JsonMapper.ToObject<List<IncomingBlockInfo>>(jsonAsset.text);

                for (int i = 0; i < json.Count; i++)
                {
                    CorsiBlocks.BlockInfo infoObj = new CorsiBlocks.BlockInfo();
                    infoObj.Init(json[i].attemptNumber, json[i].stimulus, json[i].taskType);
                    infoObj.taskNumber = i + 1;

                    if (i < numberOfPracticeQuestions)
                    {
                        infoObj.trialType = "P";
                    }
                    else
                    {
                        if (json[i].taskType == "R")
                        {
                            if (levels[json[i].stimulus.Count].reverseIndex == -1)
                            {
                                levels[json[i].stimulus.Count].reverseIndex = i;
                            }
                            else
                            {
                                levels[json[i].stimulus.Count].secondReverseIndex = i;
                            }
                        }
                        else
                        {
                            if (levels[json[i].stimulus.Count].forwardsIndex == -1)
                            {
                                levels[json[i].stimulus.Count].forwardsIndex = i;
                            }
                            else
                            {
                                levels[json[i].stimulus.Count].secondForwardsIndex = i;
                            }
                        }
                    }

                    blockInfo.Add(infoObj);
                }
            }

            // With no InsightManager screen to read, this path goes straight to practice.
            internalState = SolriVioUtility.InsightState.Practice;
        }

        // The main assessment starts at sequence length 2, the shortest non-practice level.
        currentLevel = startLevelLinear;

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            nextButtonText.text = MCP.Text("insight_assessment10_practice01_botright");
        }
        else
        {
            nextButtonText.text = MCP.Text("insight_assessment01_practice_botright");
        }

        // Nothing can be submitted before any block is tapped. ProcessNextButtonInteractability
        // takes over from the first practice or main-assessment frame.
        submitButton.interactable = false;

        for (int i = 0; i < blockObjs.Count; i++)
        {
            // Every block starts on the unlit sprite.
            HighlightObject(blockObjs[i], false);
        }
    }

    /// <summary>
    /// Swaps the block's Image sprite between the lit and unlit sprite for the current build index.
    /// </summary>
    void HighlightObject(GameObject _imageObj, bool _isHighlighted)
    {
        Sprite spriteToUse = _isHighlighted ? highlightedSprite[currentBuildIndex] : unhighlightedSprite[currentBuildIndex];
        _imageObj.GetComponent<Image>().sprite = spriteToUse;
    }

    /// <summary>
    /// Advances the flash sequence by one step. It unlights the current block, moves to the next
    /// stimulus entry and turns its one-based number into a blockObjs index, or ends the sequence.
    /// For example, stimulus [3,1,5] lights blockObjs[2], then [0], then [4], and the fourth call
    /// ends the sequence.
    /// </summary>
    void HighlightTimerComplete()
    {
        if (currentHighlightIndex != -1)
        {
            HighlightObject(blockObjs[currentHighlightIndex], false);
        }

        currentStimulusIndex++;

        // Requires currentTrialIndex to be a valid index into blockInfo.
        if (currentStimulusIndex < blockInfo[currentTrialIndex].sequenceLength)
        {
            currentHighlightIndex = blockInfo[currentTrialIndex].stimulus[currentStimulusIndex] - 1;
        }
        else
        {
            // End of sequence: clear every block, hide the practice feedback and hand over to the
            // answer phase.
            for (int i = 0; i < blockObjs.Count; i++)
            {
                HighlightObject(blockObjs[i], false);
            }

            highlightsShowing = false;
            currentHighlightIndex = -1;
            practiceFeedbackText.gameObject.SetActive(false);
        }

        // Each call restarts the timer below zero, so Update waits 1.0 s before the next block
        // lights. After the last block, the same wait delays the answer phase.
        showHighlightTimer = -waitForHighlightInterval;
    }

    /// <summary>
    /// Runs every frame of practice and the main assessment to gate the submit button and the
    /// blocks. Submit is off while flashing, during the pause after flashing, and while no block
    /// has been tapped. Blocks are off during that pause and enabled once the timer passes 0.
    /// </summary>
    void ProcessNextButtonInteractability()
    {
        bool disableButton = false;

        if (highlightsShowing)
        {
            disableButton = true;
        }
        else
        {
            // Reset has finished
            if (showHighlightTimer <= 0)
            {
                // Post-flash pause: submitting and tapping both stay off until the timer climbs
                // above 0.
                disableButton = true;

                for (int i = 0; i < blockObjs.Count; i++)
                {
                    blockObjs[i].GetComponent<Button>().interactable = false;
                }
            }
            else
            {
                for (int i = 0; i < blockObjs.Count; i++)
                {
                    blockObjs[i].GetComponent<Button>().interactable = true;
                }
            }
        }

        // An empty answer cannot be submitted, whatever the timer says.
        if (currentAnswer.Count == 0)
        {
            disableButton = true;
        }

        submitButton.interactable = !disableButton;
    }

    /// <summary>
    /// Either finishes the delayed setup, for a live app still waiting for the camera and manager,
    /// or runs one frame of the test. A test frame covers flash timing, answer timing, order
    /// prompts, clicked-block resets and, in debug, keyboard input and labels.
    /// </summary>
    void Update()
    {
        // Live App Only
        if (!cameraLoaded)
        {
            // Same setup as the live path in Start, retried every frame until both objects exist.
            if (Camera.main != null && InsightManager.Instance != null)
            {
                cameraLoaded = true;

                if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment10_instruction01_title"), instructionList, true, null);

                    InsightManager.Instance.SetBrainSkills(false, true, false,
                                                        MCP.Text("insight_assessment10_bookend01_sidebartext"),
                                                        MCP.Text("insight_assessment10_instruction01_reference"),
                                                        MCP.Text("insight_assessment10_instruction01_reference_popbody"),
                                                        MCP.Text("insight_assessment10_instruction01_title"));
                }
                else
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment02_instruction01_title"), instructionList, true, null);

                    InsightManager.Instance.SetBrainSkills(false, true, false,
                                                        MCP.Text("insight_assessment02_bookend01_sidebartext"),
                                                        MCP.Text("insight_assessment02_instruction01_reference"),
                                                        MCP.Text("insight_assessment02_instruction01_reference_popbody"),
                                                        MCP.Text("insight_assessment02_instruction01_title"));
                }

                InsightManager.Instance.SetLongTitleUnderline(false, false);

                InsightManager.Instance.practiceCanvas = localCanvas;
                InsightManager.Instance.mainCanvas = localCanvas;

                // As in Start, the junior app loads its own file.
                TextAsset jsonAsset = Resources.Load(SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR ? corsiBlockFilePathJunior : corsiBlockFilePath) as TextAsset;

                // Builds blockInfo and the levels table exactly as Start does.
                if (jsonAsset != null)
                {
                    List<IncomingBlockInfo> json = JsonMapper.ToObject<List<IncomingBlockInfo>>(jsonAsset.text);

                    for (int i = 0; i < json.Count; i++)
                    {
                        CorsiBlocks.BlockInfo infoObj = new CorsiBlocks.BlockInfo();
                        infoObj.Init(json[i].attemptNumber, json[i].stimulus, json[i].taskType);
                        infoObj.taskNumber = i + 1;

                        if (i < numberOfPracticeQuestions)
                        {
                            infoObj.trialType = "P";
                        }
                        else
                        {
                            if (json[i].taskType == "R")
                            {
                                if (levels[json[i].stimulus.Count].reverseIndex == -1)
                                {
                                    levels[json[i].stimulus.Count].reverseIndex = i;
                                }
                                else
                                {
                                    levels[json[i].stimulus.Count].secondReverseIndex = i;
                                }
                            }
                            else
                            {
                                if (levels[json[i].stimulus.Count].forwardsIndex == -1)
                                {
                                    levels[json[i].stimulus.Count].forwardsIndex = i;
                                }
                                else
                                {
                                    levels[json[i].stimulus.Count].secondForwardsIndex = i;
                                }
                            }
                        }

                        blockInfo.Add(infoObj);
                    }
                }

                // Same screen-to-state mapping as in Start.
                switch (InsightManager.Instance.currentScreenIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        internalState = SolriVioUtility.InsightState.Instructions;
                        localCanvas.SetActive(false);

                        break;

                    case 4:
                        internalState = SolriVioUtility.InsightState.Practice;

                        break;

                    case 5:

                        internalState = SolriVioUtility.InsightState.MainAssessment;

                        // This gets ignored in Senior assessment
                        currentTrialIndex = levels[currentLevel].reverseIndex;
                        ResetImageObjects();
                        highlightsShowing = true;
                        currentStimulusIndex = -1;
                        currentHighlightIndex = 0;
                        HighlightTimerComplete();

                        break;

                    case 6:
                        internalState = SolriVioUtility.InsightState.Finish;
                        localCanvas.SetActive(false);

                        break;
                }
            }
        }
        else
        {
            // Main assessment not yet started: show the start text and hide the order prompt. The
            // first Next press only sets started.
            if (!started && internalState == SolriVioUtility.InsightState.MainAssessment)
            {
                if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    nextButtonText.text = MCP.Text("insight_assessment10_practice01_botright");

                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment10_instruction01_title"));
                    }
                }
                else
                {
                    nextButtonText.text = MCP.Text("insight_assessment01_practice_botright");

                    if (InsightManager.Instance != null)
                    {
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment02_instruction01_title"));
                    }
                }

                // Dont show these initially
                orderTextObj.SetActive(false);
                orderImageObj.SetActive(false); 
                orderBackgroundObj.SetActive(false);

                if (Input.GetKeyDown(KeyCode.Space))
                {
                    NextButton();
                }
            }
            else
            {
                // Update instructions
                if (internalState == SolriVioUtility.InsightState.Practice || internalState == SolriVioUtility.InsightState.MainAssessment)
                {
                    // A trial index of -1 means no trial has been shown yet, so the button shows
                    // the start text.
                    if (currentTrialIndex == -1)
                    {
                        nextButtonText.text = MCP.Text("insight_assessment10_practice01_botright");
                    }
                    else
                    {
                        nextButtonText.text = MCP.Text("insight_assessment01_instruction_botright");
                    }
                }

                switch (internalState)
                {
                    case SolriVioUtility.InsightState.Instructions:

                        break;

                    case SolriVioUtility.InsightState.Practice:
                    case SolriVioUtility.InsightState.MainAssessment:

                        // Re-shows the canvas that instruction screens hid.
                        localCanvas.SetActive(true);

                        // Debug keys 1 to 9 tap blocks 1 to 9, and Space presses Next.
                        if (MCP.isDebug)
                        {
                            // DEBUG cube ordering
                            if (Input.GetKeyDown(KeyCode.Alpha1))
                            {
                                SelectAnswer(1);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha2))
                            {
                                SelectAnswer(2);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha3))
                            {
                                SelectAnswer(3);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha4))
                            {
                                SelectAnswer(4);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha5))
                            {
                                SelectAnswer(5);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha6))
                            {
                                SelectAnswer(6);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha7))
                            {
                                SelectAnswer(7);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha8))
                            {
                                SelectAnswer(8);
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha9))
                            {
                                SelectAnswer(9);
                            }

                            if (Input.GetKeyDown(KeyCode.Space))
                            {
                                NextButton();
                            }
                        }

                        // Flash Cubes
                        if (currentHighlightIndex != -1)
                        {
                            // The timer rises from -1.0. The block lights once the timer passes 0,
                            // and the sequence advances once it passes showHighlightInterval.
                            showHighlightTimer += Time.deltaTime;

                            // Trigger
                            if (showHighlightTimer > 0.0f)
                            {
                                if (!highlightAudioFired)
                                {
                                    highlightAudioFired = true;
                                }

                                HighlightObject(blockObjs[currentHighlightIndex], true);

                                // Expired
                                if (showHighlightTimer > showHighlightInterval)
                                {
                                    // Skips the step when no trial is selected, since
                                    // HighlightTimerComplete reads blockInfo at that index.
                                    if (currentTrialIndex >= 0)
                                    {
                                        HighlightTimerComplete();
                                    }

                                    highlightAudioFired = false;
                                }
                            }
                        }

                        // Runs after the flash step, so gating reflects this frame's timer and
                        // highlight state.
                        ProcessNextButtonInteractability();

                        // While flashing, the order prompts are hidden and pending tap resets are
                        // dropped; ResetImageObjects has already unlit the blocks.
                        if (highlightsShowing)
                        {
                            orderTextObj.SetActive(false);
                            orderImageObj.SetActive(false);
                            orderBackgroundObj.SetActive(false);

                            // Senior App does not play order audio in the Flashing order section
                            if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                            {
                                // Clearing the flag here lets the order clip play once per trial,
                                // after that trial's flashes end.
                                orderAudioFired = false;
                            }

                            resetObjectTimer.Clear();
                        }
                        else
                        {
                            // Order Text (Replace old bottom right button in practice)
                            if (currentTrialIndex >= 0)
                            {
                                // Forward Sound & Text
                                if (showHighlightTimer > 0.0f)
                                {
                                    // Senior
                                    if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                                    {
                                        // Plays once per trial: the same-order clip for S, and the
                                        // reverse clip for any other type.
                                        if (!orderAudioFired)
                                        {
                                            if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
                                            {
                                                SoundManager.Instance.PlaySound(sameClip, "speech", 1, 1);
                                            }
                                            else
                                            {
                                                SoundManager.Instance.PlaySound(reverseClip, "speech", 1, 1);
                                            }

                                            orderAudioFired = true;
                                        }

                                        orderImageObj.SetActive(true);
                                        orderBackgroundObj.SetActive(true);
                                    }

                                    // Both app types show the order text object; SelectNextTrial
                                    // leaves its text empty for the junior app type.
                                    orderTextObj.SetActive(true);

                                    // Update time taken
                                    currentTimeTaken += Time.deltaTime;
                                }
                                else
                                {
                                    // Post-flash pause: the timer counts up from -1.0, so
                                    // answering opens after 1.0 s.
                                    showHighlightTimer += Time.deltaTime;
                                }
                            }

                            // Cube Reset
                            for (int i = 0; i < resetObjectTimer.Count; i++)
                            {
                                // Each tapped block stays lit for its interval, 0.5 s, and is then
                                // unlit and made clickable again.
                                resetObjectTimer[i].timer += Time.deltaTime;

                                // Reset Triggered
                                if (resetObjectTimer[i].timer > resetObjectTimer[i].interval)
                                {
                                    HighlightObject(resetObjectTimer[i].gameObject, false);
                                    resetObjectTimer[i].gameObject.GetComponent<Button>().interactable = true;

                                    resetObjectTimer.RemoveAt(i);
                                    // Steps back after RemoveAt so the element that moved into
                                    // slot i is not skipped.
                                    i--;
                                }
                            }
                        }

                        break;

                    case SolriVioUtility.InsightState.Finish:

                        // Disable cube buttons
                        for (int i = 0; i < blockObjs.Count; i++)
                        {
                            // Finished: every block is unlit and locked on every frame.
                            HighlightObject(blockObjs[i], false);
                            blockObjs[i].GetComponent<Button>().interactable = false;
                        }

                        break;
                }

                if (MCP.isDebug)
                {
                    // Labels refresh only in debug builds.
                    UpdateDebugLabels();
                }
            }
        }
    }

    /// <summary>
    /// Scores currentAnswer against the trial's correctAnswer and stores the answer and time on the
    /// trial. It also sets practice feedback and updates the success, failure and highest-length
    /// state read by SelectNextTrial, then returns whether the answer was right. Length and every
    /// position must match: with [5,1,3], both [5,1] and [5,1,3,2] fail on length.
    /// </summary>
    bool ProcessAnswer()
    {
        bool correctAnswer = true;

        // Compare answer
        if (currentAnswer.Count != blockInfo[currentTrialIndex].correctAnswer.Count)
        {
            correctAnswer = false;
        }

        // Save Answer and Time Take
        blockInfo[currentTrialIndex].timeTaken = currentTimeTaken;
        // Reset so the next trial's answer phase counts from zero.
        currentTimeTaken = 0;

        blockInfo[currentTrialIndex].answerGiven.Clear();

        // Positions past the correct answer's length are stored but not compared, because the
        // length check has already failed such answers.
        for (int i = 0; i < currentAnswer.Count; i++)
        {
            blockInfo[currentTrialIndex].answerGiven.Add(currentAnswer[i]);

            if (i < blockInfo[currentTrialIndex].correctAnswer.Count)
            {
                if (currentAnswer[i] != blockInfo[currentTrialIndex].correctAnswer[i])
                {
                    correctAnswer = false;
                }
            }
        }

        // In practice the feedback text is set for right and wrong answers and shown at once.
        if (internalState == SolriVioUtility.InsightState.Practice)
        {
            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                if (correctAnswer)
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment10_practice01_correct_sidebaraction01");
                }
                else
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment10_practice01_incorrect_sidebaraction");
                }
            }
            else
            {
                if (correctAnswer)
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment02_practice01_correct_sidebaraction01");
                }
                else
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment02_practice01_incorrect_sidebaraction");
                }
            }

            practiceFeedbackText.gameObject.SetActive(true);
        }

        if (correctAnswer)
        {
            blockInfo[currentTrialIndex].isCorrect = "1";

            // S counts as forward; every other type takes the reverse branch.
            if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
            {
                // Highest lengths only rise in the main assessment and only before that type's
                // second-attempt failure.
                if (internalState == SolriVioUtility.InsightState.MainAssessment && !forwardFailed)
                {
                    highestForward = blockInfo[currentTrialIndex].sequenceLength;
                }

                // Mark as success
                if (blockInfo[currentTrialIndex].attemptNumber == 1)
                {
                    firstForwardSuccess = true;
                }
            }
            else
            {
                if (internalState == SolriVioUtility.InsightState.MainAssessment && !reverseFailed)
                {
                    highestReverse = blockInfo[currentTrialIndex].sequenceLength;
                }

                // Mark as success
                if (blockInfo[currentTrialIndex].attemptNumber == 1)
                {
                    firstReverseSuccess = true;
                }
                else
                {
                    secondReverseSuccess = true;
                }
            }
        }
        else
        {
            blockInfo[currentTrialIndex].isCorrect = "0";

            // A wrong first attempt clears that type's first-attempt flag. A wrong answer on any
            // other attempt number marks the type failed.
            if (blockInfo[currentTrialIndex].attemptNumber == 1)
            {
                if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
                {
                    firstForwardSuccess = false;
                }
                else
                {
                    firstReverseSuccess = false;
                }
            }
            else // Attempt 2
            {
                if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
                {
                    forwardFailed = true;
                }
                else
                {
                    // reverseFailed makes the next SelectNextTrial call end the test.
                    reverseFailed = true;
                    secondReverseSuccess = false;
                }
            }
        }

        // DEBUG
        wasCorrect = correctAnswer;

        // Cleared so the next trial starts with no taps.
        currentAnswer.Clear();

        return correctAnswer;
    }

    /// <summary>
    /// Sets currentTrialIndex to the attempt-1 trial (true) or attempt-2 trial (false) of
    /// currentLevel and marks that slot as selected. It takes the forwards trial when forwards are
    /// allowed and its index is lower, otherwise the reverse trial. With onlyUseReverse true, the
    /// reverse index is taken whatever the forwards index is.
    /// </summary>
    void SelectEarlierBlockIndex(bool firstTrialOfLevel)
    {
        // First Wrong Attempt (show same)
        if (firstTrialOfLevel)
        {
            // Select earlier trial, prioritise forwards (and check its available)
            if (levels[currentLevel].forwardsIndex < levels[currentLevel].reverseIndex && !onlyUseReverse)
            {
                currentTrialIndex = levels[currentLevel].forwardsIndex;
                levels[currentLevel].forwardSelected = true;
            }
            else
            {
                currentTrialIndex = levels[currentLevel].reverseIndex;
                levels[currentLevel].reverseSelected = true;
            }
        }
        // Second Wrong Attempt (show reverse)
        else
        {
            // Select earlier trial Second Attempt, prioritise forwards (and check its available)
            if (levels[currentLevel].secondForwardsIndex < levels[currentLevel].secondReverseIndex && !onlyUseReverse)
            {
                currentTrialIndex = levels[currentLevel].secondForwardsIndex;
                levels[currentLevel].secondForwardSelected = true;
            }
            else
            {
                currentTrialIndex = levels[currentLevel].secondReverseIndex;
                levels[currentLevel].secondReverseSelected = true;
            }
        }
    }

    /// <summary>
    /// Raises the level and clears the per-level flags. Past maxLevel it calls NextState and
    /// returns true: passing level 8 makes currentLevel 9 and ends the test. Otherwise it selects
    /// the new level's attempt-1 trial and returns false.
    /// </summary>
    bool GoToNextLevel()
    {
        currentLevel++;

        // Reset
        forwardFailed = false;
        reverseFailed = false;

        firstForwardSuccess = false;
        firstReverseSuccess = false;
        secondReverseSuccess = false;

        // Still more levels
        if (currentLevel <= maxLevel)
        {
            SelectEarlierBlockIndex(true);
        }
        else
        {
            NextState();
            return true; // Return that its finished
        }

        return false;
    }

    // Decides the next trial that needs to be shown
    bool SelectNextTrial()
    {
        // Go to next state ASAP
        if (reverseFailed)
        {
            // A second-attempt reverse failure ends the test before any other trial is chosen.
            NextState();
            return true;
        }

        // Practice missed all, move along except level 2 incorrect
        if (currentTrialIndex < numberOfPracticeQuestions)
        {
            // Practice walks through indexes 0 and 1 in order. NextButton lowers the index after a
            // wrong practice answer, so this increment repeats the same trial; a wrong answer on
            // trial 0 gives -1, then 0 again.
            currentTrialIndex++;

            // Leaving practice: switch state, clear the flags, advance InsightManager's screen,
            // show the pulsing Next button and pick the first trial of the current level.
            if (currentTrialIndex == numberOfPracticeQuestions)
            {
                internalState = SolriVioUtility.InsightState.MainAssessment;

                forwardFailed = false;
                reverseFailed = false;

                firstForwardSuccess = false;
                firstReverseSuccess = false;
                secondReverseSuccess = false;

                if (InsightManager.Instance != null)
                {
                    InsightManager.Instance.NextScreen(false);
                }

                nextButton.interactable = true;
                nextButton.gameObject.SetActive(true);

                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx", 1, 1);
                nextButton.gameObject.AddComponent<PulseUIElement>();

                submitButton.interactable = false;

                if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment10_practice01_correct_sidebaraction02");
                }
                else
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment02_practice01_correct_sidebaraction02");
                }

                practiceFeedbackText.gameObject.SetActive(true);

                // Select first forwards trial for that level
                SelectEarlierBlockIndex(true);
            }
        }
        // Move to next question or level
        else
        {
            // Move to next level
            if (firstReverseSuccess || secondReverseSuccess)
            {
                // A correct reverse answer on either attempt passes the level. GoToNextLevel
                // returning true means the test ended.
                if (GoToNextLevel())
                {
                    return true;
                }
            }
            else
            {
                // Select next question in possible trial area
                List<int> availableTrials = new List<int>();

                // Trial indexes higher than current
                if (!onlyUseReverse)
                {
                    // Only indexes after the current trial count, so a trial already shown at this
                    // level is not offered again.
                    if (levels[currentLevel].forwardsIndex > currentTrialIndex)
                    {
                        availableTrials.Add(levels[currentLevel].forwardsIndex);
                    }

                    if (levels[currentLevel].secondForwardsIndex > currentTrialIndex)
                    {
                        availableTrials.Add(levels[currentLevel].secondForwardsIndex);
                    }
                }

                if (levels[currentLevel].reverseIndex > currentTrialIndex)
                {
                    availableTrials.Add(levels[currentLevel].reverseIndex);
                }

                if (levels[currentLevel].secondReverseIndex > currentTrialIndex)
                {
                    availableTrials.Add(levels[currentLevel].secondReverseIndex);
                }

                // Sort Lowest first
                availableTrials.Sort();

                // Takes the earliest remaining trial of this level. For example, with reverseIndex
                // 10 and secondReverseIndex 11 and a wrong answer on trial 10, only 11 is left and
                // it is picked. At least one candidate must exist.
                int trialToUse = availableTrials[0];

                currentTrialIndex = trialToUse;

                // Marks which of the level's four slots was picked.
                if (trialToUse == levels[currentLevel].reverseIndex)
                {
                    levels[currentLevel].reverseSelected = true;
                }
                else if (trialToUse == levels[currentLevel].forwardsIndex)
                {
                    levels[currentLevel].forwardSelected = true;
                }
                else if (trialToUse == levels[currentLevel].secondReverseIndex)
                {
                    levels[currentLevel].secondReverseSelected = true;
                }
                else if (trialToUse == levels[currentLevel].secondForwardsIndex)
                {
                    levels[currentLevel].secondForwardSelected = true;
                }
            }
        }

        // It will be trialIndex 24 if no second repeat next is needed.
        // OR trial 23 if no second forwards or reverse
        if (currentTrialIndex < blockInfo.Count)
        {
            // Before an attempt-2 trial, the first-attempt flag of its type is cleared, and for
            // reverse the second-attempt flag too. That trial's own result then decides whether
            // the level is passed.
            if (blockInfo[currentTrialIndex].attemptNumber == 2)
            {
                if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
                {
                    if (firstForwardSuccess)
                    {
                        firstForwardSuccess = false;
                    }
                }
                else
                {
                    if (firstReverseSuccess)
                    {
                        firstReverseSuccess = false;
                        secondReverseSuccess = false;
                    }
                }
            }
        }
        else
        {
            // An index past the end of the list finishes the test.
            NextState();
            return true;
        }

        // Sets the order prompt for the chosen trial: empty text for the junior app type, same or
        // reverse text otherwise, and the matching sprite for both.
        if (currentTrialIndex >= 0 && currentTrialIndex < blockInfo.Count)
        {
            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                // Senior Only
                orderTextObj.GetComponent<TextMeshProUGUI>().text = string.Empty;
            }
            else
            {
                orderTextObj.GetComponent<TextMeshProUGUI>().text = blockInfo[currentTrialIndex].taskType.ToUpper() == "S" ? MCP.Text("insight_assessment02_practice01_sidebaraction01") : MCP.Text("insight_assessment02_practice01_sidebaraction02");
            }

            orderImageObj.GetComponent<Image>().sprite = blockInfo[currentTrialIndex].taskType.ToUpper() == "S" ? sameOrderSprite : reverseOrderSprite;
        }

        return false;
    }

    /// <summary>
    /// Unlights and disables every block before a new sequence, so taps cannot register while it
    /// flashes.
    /// </summary>
    void ResetImageObjects()
    {
        for (int i = 0; i < blockObjs.Count; i++)
        {
            HighlightObject(blockObjs[i], false);
            blockObjs[i].GetComponent<Button>().interactable = false;
        }
    }

    #region button functions
    /// <summary>
    /// Records one tap of a one-based block number, lights that block and queues its un-highlight
    /// after cubeHighlightWhenClickedInterval. _answer must lie between 1 and blockObjs.Count.
    /// </summary>
    public void SelectAnswer(int _answer)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);

        // Taps past the buffer size are dropped from the answer, but the click sound and highlight
        // still happen.
        if (currentAnswer.Count < maxCurrentAnswerBuffer)
        {
            currentAnswer.Add(_answer);
        }

        HighlightObject(blockObjs[_answer - 1], true);
        blockObjs[_answer - 1].GetComponent<Button>().interactable = false;

        ResetObjectTimer newTimer = new ResetObjectTimer(blockObjs[_answer - 1], cubeHighlightWhenClickedInterval);
        resetObjectTimer.Add(newTimer);
    }

    /// <summary>
    /// Handles the Next or submit press. It scores the current trial if one is shown, chooses the
    /// next trial and, unless the test has finished, starts that trial's flash sequence. The very
    /// first press, with no trial shown, only selects practice trial 0.
    /// </summary>
    public void NextButton()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
        InsightManager.Instance.StopAudioInstructions();

        nextButton.interactable = false;
        nextButton.gameObject.SetActive(false);

        practiceFeedbackText.gameObject.SetActive(false);

        // The first press of the main assessment only starts playback of the trial queued when
        // practice ended.
        if (!started && internalState == SolriVioUtility.InsightState.MainAssessment)
        {
            started = true;
            return;
        }

        if (currentTrialIndex >= 0)
        {
            if (!ProcessAnswer())
            {
                // ProcessAnswer has already set and shown the practice feedback. It stays on
                // during the next flash sequence until HighlightTimerComplete hides it.
                if (currentTrialIndex < numberOfPracticeQuestions)
                {
                    currentTrialIndex--;
                    practiceFeedbackText.gameObject.SetActive(true);
                }
            }
        }
        
        // False means the test goes on, so the blocks are reset and Update flashes the new trial.
        if (!SelectNextTrial())
        {
            // Display trial
            ResetImageObjects();
            highlightsShowing = true;
            currentStimulusIndex = -1;

            // Guards the flash start for the case of no selected trial.
            if (currentTrialIndex >= 0)
            {
                HighlightTimerComplete();
            }
        }
    }

    /// <summary>
    /// Moves internalState from instructions to practice and from practice to the main assessment.
    /// From the main assessment it finishes the test by sending the results and leaves
    /// internalState as it is.
    /// </summary>
    public void NextState()
    {
        switch (internalState)
        {
            case SolriVioUtility.InsightState.Instructions:

                internalState = SolriVioUtility.InsightState.Practice;
                InsightManager.Instance.PlayAudioInstruction("corsiblocksPractice3");

                break;

            case SolriVioUtility.InsightState.Practice:

                internalState = SolriVioUtility.InsightState.MainAssessment;
                InsightManager.Instance.StopAudioInstructions();

                break;

            case SolriVioUtility.InsightState.MainAssessment:

                // Remove highest levels if no answer given
                for (int i = 0; i < blockInfo.Count; i++)
                {
                    // Trials never reached have no answer and are dropped. Stepping i back keeps
                    // the element that moved into slot i from being skipped.
                    if (blockInfo[i].answerGiven.Count == 0)
                    {
                        blockInfo.RemoveAt(i);
                        i--;
                    }
                }

                // blockInfo is serialized first and that string is put into OutgoingData, so the
                // final JSON looks like blockInfoJson set to the escaped list string, with
                // highestForward 4 and highestReverse 3 as strings.
                string asJson = JsonMapper.ToJson(new OutgoingData(JsonMapper.ToJson(blockInfo), highestForward.ToString(), highestReverse.ToString()));

                // With user info the results are posted once, as assessment 2 starting at retry 0.
                // Without user info the success handler runs directly.
                if (MCP.userInfo != null)
                {
                    // Post Data
                    if (!postedJson)
                    {
                        InsightManager.Instance.loadingPanelObj.SetActive(true);
                        StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 2, asJson, 0));

                        postedJson = true;
                    }
                }
                else
                {
                    PostInsightDataSuccess();
                }

                break;

            case SolriVioUtility.InsightState.Finish:

                break;
        }
    }

    /// <summary>
    /// Builds a placeholder answer list with one entry per trial and logs it as JSON. Trial 3, for
    /// example, gets trialNumber 3, answerTime 3 and answer [3].
    /// </summary>
    void GenerateTestData()
    {
        testData = new List<TestData>();
        for (int i = 0; i < blockInfo.Count; i++)
        {
            TestData td = new TestData();
            td.trialNumber = (i + 1).ToString();
            td.answerTime = (i + 1).ToString();
            td.givenAnswer = new List<int>();
            td.givenAnswer.Add(i + 1);
            testData.Add(td);
        }

        string json = JsonMapper.ToJson(testData);
        Debug.Log("TestData: " + json);
    }

    /// <summary>
    /// Fills testData from the Test/Insight/Corsi/01_full_random text resource. When testData was
    /// null, the generated list is logged first and then replaced by the parsed one.
    /// </summary>
    void LoadTestData()
    {
        if(testData == null)
        {
            // fall back
            GenerateTestData();
        }
        string input = Resources.Load<TextAsset>("Test/Insight/Corsi/01_full_random").text;
        // DEV TEST. FIXED DATA.
        testData = JsonMapper.ToObject<List<TestData>>(input);
    }

    /// <summary>
    /// One scripted trial: the trial number and time as strings, and the taps as block numbers.
    /// </summary>
    private struct TestData
    {
        public string trialNumber;
        public List<int> givenAnswer;
        public string answerTime;
    }
    

    /// <summary>
    /// Scores every trial from testData in list order instead of from play, then sends the results
    /// the same way NextState does. testData must have at least as many entries as blockInfo.
    /// </summary>
    public void GenerateFakeData()
    {
        LoadTestData();

        highestForward = 0;
        highestReverse = 0;

        bool finishedForwards = false;
        bool finishedReverse = false;

        int forwardsFailCount = 0;
        int reverseFailCount = 0;
        int requiredFailCount = 2;
        int lastForwardsSequenceLength = 0;
        int lastReverseSequenceLength = 0;

        for (int i = 0; i < blockInfo.Count; i++)
        {
            float t = 0;
            // TryParse leaves t at 0 when answerTime is not a number.
            Single.TryParse(testData[i].answerTime, out t);
            blockInfo[i].timeTaken = t;

            // Fill input from test data
            blockInfo[i].answerGiven = testData[i].givenAnswer;

            // Same rule as ProcessAnswer: equal length and every position equal.
            if (blockInfo[i].answerGiven.Count == blockInfo[i].correctAnswer.Count)
            {
                bool correctAnswer = true;

                for (int j = 0; j < blockInfo[i].correctAnswer.Count; j++)
                {
                    if (blockInfo[i].answerGiven[j] != blockInfo[i].correctAnswer[j])
                    {
                        correctAnswer = false;
                    }
                }

                if (correctAnswer)
                {
                    blockInfo[i].isCorrect = "1";
                }
                else
                {
                    blockInfo[i].isCorrect = "0";
                }
            }
            else
            {
                blockInfo[i].isCorrect = "0";
            }

            // Keep reporting data until 2 sequence lengths are failed
            if (blockInfo[i].taskType == "S")
            {
                // Per type, the highest length follows every correct answer until that type is
                // finished. A wrong answer sets the count to 1 at a new length or adds 1 at the
                // same length as the previous trial of that type, and a count of 2 finishes the
                // type. After a length-3 trial, two wrong length-4 answers give counts 1 and 2, so
                // reverse stops.
                if (!finishedForwards)
                {
                    // Fail, hold fail count
                    if (blockInfo[i].isCorrect == "1")
                    {
                        highestForward = blockInfo[i].sequenceLength;
                    }
                    else
                    {
                        if(blockInfo[i].sequenceLength == lastForwardsSequenceLength)
                        {
                            forwardsFailCount++;

                            if (forwardsFailCount >= requiredFailCount)
                            {
                                finishedForwards = true;
                            }
                        }
                        else
                        {
                            forwardsFailCount = 1;
                        }
                    }

                    lastForwardsSequenceLength = blockInfo[i].sequenceLength;
                }
            }
            else if (blockInfo[i].taskType == "R")
            {
                // Only the exact strings S and R are counted here, without the case folding used
                // elsewhere.
                if (!finishedReverse)
                {
                    // Fail, hold fail count
                    if (blockInfo[i].isCorrect == "1")
                    {
                        highestReverse = blockInfo[i].sequenceLength;
                    }
                    else
                    {
                        if (blockInfo[i].sequenceLength == lastReverseSequenceLength)
                        {
                            reverseFailCount++;

                            if (reverseFailCount >= requiredFailCount)
                            {
                                finishedReverse = true;
                            }
                        }
                        else
                        {
                            reverseFailCount = 1;
                        }
                    }

                    lastReverseSequenceLength = blockInfo[i].sequenceLength;
                }
            }
        }

        // Same payload and posting rules as the main-assessment branch of NextState.
        string asJson = JsonMapper.ToJson(new OutgoingData(JsonMapper.ToJson(blockInfo), highestForward.ToString(), highestReverse.ToString()));

        if (MCP.isDebug)
        {
            Debug.Log("Complete: " + asJson);
        }

        if (MCP.userInfo != null)
        {
            // Post Data
            if (!postedJson)
            {
                InsightManager.Instance.loadingPanelObj.SetActive(true);
                StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 2, asJson, 0));

                postedJson = true;
            }
        }
        else
        {
            PostInsightDataSuccess();
        }
    }

    /// <summary>
    /// Runs only when a main camera and InsightManager exist. It hides the loading panel, advances
    /// the screen, resets the result dials and unloads the CorsiBlocks scene.
    /// </summary>
    public void PostInsightDataSuccess()
    {
        if (Camera.main != null && InsightManager.Instance != null)
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            // NextScreen gets true only when the current screen index is 4.
            InsightManager.Instance.NextScreen(InsightManager.Instance.currentScreenIndex == 4); // Skip this message if not finished
            InsightManager.Instance.SetResultDialsDefault();

            // unload scene, better to do it after screen transition
            SceneManager.UnloadSceneAsync("CorsiBlocks");
        }
    }

    /// <summary>
    /// Shows the loading panel and restarts posting from retry number 0.
    /// </summary>
    public void RetryPostInsightData(int assessmentNumber, string json, System.Action success)
    {
        InsightManager.Instance.loadingPanelObj.SetActive(true);
        PostInsightDataFailed(0, assessmentNumber, json, success);
    }

    // For repeated failure of post insight data
    public void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, System.Action success)
    {
        // Above 3 retries, the failure goes to InsightManager's own handler. Otherwise posting
        // starts again with this method as the failure callback. The number is passed on
        // unchanged, so reaching 3 depends on the value the post routine hands back.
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

    public void SkipAllAssessment()
    {
        // Skipping fills and scores every trial from the test data and sends the results at once.
        GenerateFakeData();
    }

    #endregion

    /// <summary>
    /// Refreshes the debug labels from the current trial, and does nothing when no valid trial is
    /// selected. A forward failure is shown in preference to a reverse failure.
    /// </summary>
    private void UpdateDebugLabels()
    {
        if (currentTrialIndex >= 0 && currentTrialIndex < blockInfo.Count)
        {
            trialNumberText.text = "Trial Number: " + blockInfo[currentTrialIndex].taskNumber.ToString();
            taskTypeText.text = "Task Type: " + blockInfo[currentTrialIndex].taskType.ToString();
            attemptNumberText.text = "Attempt Number: " + blockInfo[currentTrialIndex].attemptNumber.ToString();
            stimulusText.text = "Stimulus: " + JsonMapper.ToJson(blockInfo[currentTrialIndex].stimulus).ToString();
            correctAnswerText.text = "Correct Answer: " + JsonMapper.ToJson(blockInfo[currentTrialIndex].correctAnswer).ToString();
            currentAnswerText.text = "Current Answer: " + JsonMapper.ToJson(currentAnswer).ToString();
            correctText.text = "Correct: " + wasCorrect.ToString();
            timeTakenText.text = "Current Time Taken: " + currentTimeTaken.ToString();

            if (forwardFailed)
            {
                failedText.text = "Forward Failed!";
            }
            else if (reverseFailed)
            {
                failedText.text = "Reverse Failed!";
            }
            else
            {
                failedText.text = string.Empty; 
            }
        }
    }

    /// <summary>
    /// Trial indexes into blockInfo for one sequence length: attempt-1 and attempt-2 trials for
    /// forwards and reverse, each -1 when absent. The loaders fill the indexes, and a Selected flag
    /// is set when its slot is picked.
    /// </summary>
    class Levels
    {
        public int forwardsIndex = -1;
        public bool forwardSelected;
        public int reverseIndex = -1;
        public bool reverseSelected;

        public int secondForwardsIndex = -1;
        public bool secondForwardSelected;
        public int secondReverseIndex = -1;
        public bool secondReverseSelected;
    }

    /// <summary>
    /// Scripted answers for GenerateFakeData, loaded by LoadTestData.
    /// </summary>
    List<TestData> testData;
}
