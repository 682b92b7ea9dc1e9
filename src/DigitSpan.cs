/*
 * Runs a digit span memory test: number clips are played one at a time, then the player taps
 * numbered blocks to repeat the digits in the same or reverse order. Trials come from a JSON text
 * resource and become BlockInfo records. The first two are practice, and the rest are indexed by
 * sequence length in levels, so the main run can climb from length 2 upward. Start, or Update once
 * the main scene's camera and InsightManager appear, loads the trials and picks a state from the
 * manager's screen index. NextButton drives each step through ProcessAnswer and SelectNextTrial,
 * while Update times the playback and enables input. NextState serializes the answered trials with
 * the highest forward and reverse lengths and either posts them or calls the success handler,
 * which unloads the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using LitJson;

public class DigitSpan : MonoBehaviour, IInsightAssessment
{
    /// <summary>
    /// One trial record. JsonMapper serializes the whole list in NextState and GenerateFakeData, so
    /// these public field names become the keys of the posted results.
    /// </summary>
    public class BlockInfo
    {
        public int taskNumber;
        public string trialType;
        public int sequenceLength;
        public string taskType;
        public int attemptNumber;
        public List<int> stimulus;
        public List<int> correctAnswer;
        public List<int> answerGiven;
        /// <summary>
        /// Kept as the string "0" or "1" rather than a bool; ProcessAnswer and GenerateFakeData
        /// write only those two values.
        /// </summary>
        public string isCorrect;
        public float timeTaken;
        
        /// <summary>
        /// Fills the record from one file entry. correctAnswer is built by copying stimulus element
        /// by element, so reversing it leaves stimulus untouched. stimulus keeps the passed list
        /// itself. trialType starts as "M" and the loaders overwrite it with "P" for practice
        /// entries.
        /// </summary>
        public void Init(int _attemptNumber, List<int> _stimulus, string _taskType)
        {
            answerGiven = new List<int>();
            correctAnswer = new List<int>();

            attemptNumber = _attemptNumber;
            isCorrect = "0";
            sequenceLength = _stimulus.Count;
            stimulus = _stimulus;
            taskType = _taskType;
            trialType = "M";
            timeTaken = 0;

            for (int i = 0; i < _stimulus.Count; i++)
            {
                correctAnswer.Add(_stimulus[i]);
            }

            // The reverse check ignores case. Example: stimulus [3,7,1] with type "r" gives
            // correctAnswer [1,7,3], while stimulus stays [3,7,1].
            if (taskType.ToUpper() == "R")
            {
                correctAnswer.Reverse();
            }
        }
    }

    /// <summary>
    /// Shape JsonMapper fills for each element of the assessment file, matching these field names
    /// to the JSON keys. The list and string start as an empty list and an empty string.
    /// </summary>
    private class IncomingBlockInfo
    {
        public int attemptNumber;
        public List<int> stimulus = new List<int>();
        public string taskType = string.Empty;
    }

    /// <summary>
    /// A pending un-highlight for a clicked block. Update adds frame time to timer and, once it
    /// exceeds interval, restores the block's colour, re-enables it and removes the entry.
    /// </summary>
    private class ResetObjectTimer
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
    /// Result payload. blockInfoJson holds the trial list already turned into a JSON string, so the
    /// final JSON carries it as a nested string value; both highest lengths are sent as strings
    /// too.
    /// </summary>
    public class OutgoingData
    {
        public string blockInfoJson;
        public string highestForward;
        public string highestReverse;

        public OutgoingData()
        {
        }

        public OutgoingData(string _blockInfoJson, string _highestForward, string _highestReverse)
        {
            blockInfoJson = _blockInfoJson;
            highestForward = _highestForward;
            highestReverse = _highestReverse;
        }
    }

    /// <summary>
    /// All trials in file order. Positions in this list are the indices stored in levels and used
    /// as currentTrialIndex, so it must be filled exactly once from empty. NextState removes
    /// entries that received no answer before posting.
    /// </summary>
    public List<BlockInfo> blockInfo;
    
    /// <summary>
    /// -1 before the first trial, so NextButton skips scoring on its first press. Positions 0 and 1
    /// are the practice trials.
    /// </summary>
    private int currentTrialIndex = -1;
    /// <summary>
    /// Zero-based index of the number clip being played (digit minus one), or -1 when no playback
    /// is running. Update advances the playback timer only while this is not -1.
    /// </summary>
    private int currentHighlightIndex = -1;
    /// <summary>
    /// Current sequence length in the main run, used directly as an index into levels. Start resets
    /// it to startLevelLinear, and GoToNextLevel raises it until it passes maxLevel.
    /// </summary>
    private int currentLevel = startLevelLinear;

    /// <summary>
    /// True for junior builds. SelectEarlierBlockIndex and SelectNextTrial then never pick forward
    /// trials.
    /// </summary>
    private bool onlyUseReverse = false;
    
    /// <summary>
    /// True from the start of a trial's playback until HighlightTimerComplete passes the last
    /// digit. Blocks and submit stay disabled while it is set.
    /// </summary>
    private bool highlightsShowing = false;

    /// <summary>
    /// Per-level outcomes written by ProcessAnswer. Either reverse flag makes SelectNextTrial move
    /// up a level. GoToNextLevel and the switch from practice to main clear all three.
    /// </summary>
    private bool firstForwardSuccess = false;
    private bool firstReverseSuccess = false;
    private bool secondReverseSuccess = false;

    private bool wasCorrect = false;
    /// <summary>
    /// Set when a second attempt fails. forwardFailed stops further highestForward updates.
    /// reverseFailed makes the next SelectNextTrial end the assessment. Both reset on each new
    /// level.
    /// </summary>
    private bool forwardFailed = false;
    private bool reverseFailed = false;

    /// <summary>
    /// Keeps NextState and GenerateFakeData from starting more than one post.
    /// </summary>
    private bool postedJson = false;

    /// <summary>
    /// Set to true to mark test started.
    /// </summary>
    private bool started = false;

    /// <summary>
    /// Digits tapped for the current trial (1-based block numbers), capped at
    /// maxCurrentAnswerBuffer. ProcessAnswer copies it into the trial record and clears it.
    /// </summary>
    private List<int> currentAnswer;
    /// <summary>
    /// Position in the current stimulus of the digit being played. Callers set it to -1 before
    /// HighlightTimerComplete, so that method's increment starts at 0.
    /// </summary>
    private int currentStimulusIndex = 0;

    /// <summary>
    /// Longest sequence lengths answered correctly in the main run; these are the two scores sent
    /// in OutgoingData.
    /// </summary>
    private int highestForward = 0;
    private int highestReverse = 0;

    /// <summary>
    /// One-shot guards: the digit clip plays once per digit and the order prompt clip once per
    /// trial, instead of on every frame.
    /// </summary>
    private bool highlightAudioFired = false;
    private bool orderAudioFired = false;

    /// <summary>
    /// Seconds counted once playback has ended and the gap after it has passed. ProcessAnswer
    /// stores the value as the trial's timeTaken and zeroes it.
    /// </summary>
    private float currentTimeTaken = 0;
    /// <summary>
    /// Moves Instructions to Practice to MainAssessment. Finish is entered only when Start or
    /// Update sees screen index 6.
    /// </summary>
    private SolriVioUtility.InsightState internalState = SolriVioUtility.InsightState.Instructions;

    /// <summary>
    /// blockObjs[n - 1] is the block for digit n, so SelectAnswer and the debug keys (up to
    /// maxLevel) need at least that many entries.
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
    /// maxLevel spoken-number clips; element k holds the clip for the number k + 1.
    /// </summary>
    private AudioClip[] numberAudioClip;

    private List<ResetObjectTimer> resetObjectTimer;
    /// <summary>
    /// Indexed by currentBuildIndex in HighlightObject, so each list needs an entry at that index.
    /// </summary>
    public List<ColourBank.ColourType> highlightedColor;
    public List<ColourBank.ColourType> unhighlightedColor;
    public Sprite sameOrderSprite;
    public Sprite reverseOrderSprite;

    /// <summary>
    /// False until the main scene's Camera.main and InsightManager are both found. Until then
    /// Update retries the scene setup each frame and does nothing else.
    /// </summary>
    private bool cameraLoaded = false;
    private List<string> instructionList = null;

    #region DebugLabels
    public TextMeshProUGUI trialNumberText;
    public TextMeshProUGUI taskTypeText;
    public TextMeshProUGUI attemptNumberText;
    public TextMeshProUGUI stimulusText;
    public TextMeshProUGUI correctAnswerText;
    public TextMeshProUGUI currentAnswerText;
    public TextMeshProUGUI correctText;
    public TextMeshProUGUI failedText;
    public TextMeshProUGUI timeTakenText;
    #endregion

    /// <summary>
    /// For one sequence length, the blockInfo positions of the first and second forward and reverse
    /// trials in file order, or -1 when there are none. The Selected flags record which of them
    /// have been chosen.
    /// </summary>
    private class Levels
    {
        public int forwardsIndex = -1;
        public int reverseIndex = -1;

        public int secondForwardsIndex = -1;
        public int secondReverseIndex = -1;

        public bool forwardSelected;
        public bool reverseSelected;

        public bool secondForwardSelected;
        public bool secondReverseSelected;
    }
    /// <summary>
    /// Indexed by stimulus count, so every trial's length must be below 46. Start fills every slot
    /// before any loader touches it.
    /// </summary>
    private Levels[] levels = new Levels[46];

    #region Settings
    /// <summary>
    /// Each digit's cycle: HighlightTimerComplete sets the timer to -1, the clip plays when it
    /// passes 0, and the next digit starts after 0.75. That is about 1.75 s per digit, so a 4-digit
    /// trial plays for about 7 s.
    /// </summary>
    private float showHighlightInterval = 0.75f;
    private float waitForHighlightInterval = 1f;
    public const bool playExtraAudio = true;
    public const int numberOfPracticeQuestions = 2;
    /// <summary>
    /// Taps beyond this count are still shown on the blocks but are not recorded.
    /// </summary>
    public const int maxCurrentAnswerBuffer = 15;

    public const int maxLevel = 12;
    public const int startLevelLinear = 2;
    public const int startLevelNonLinear = 4;

    private float showHighlightTimer = 0;
    /// <summary>
    /// Seconds a tapped block stays highlighted before Update restores it.
    /// </summary>
    public const float cubeHighlightWhenClickedInterval = 0.5f;

    public const string digitSpanFilePath = "Insight_Assets/Text/DigitSpanAssessment";
    public const string digitSpanFilePathJunior = "Insight_Assets/Text/DigitSpanAssessment_jr_v1.0";
    #endregion

    /// <summary>
    /// Read once when the component is created and used to pick the colour pair in HighlightObject.
    /// </summary>
    private int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    private void Start()
    {
        // Junior builds run reverse trials only.
        onlyUseReverse = SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR;

        for(int i = 0; i < blockObjs.Count; i++)
        {
            blockObjs[i].GetComponent<RectTransform>().sizeDelta = new Vector2(50.0f, 50.0f);
        }

        // The canvas gets a MainCameraSetter component; this happens before any of the scene
        // checks below.
        localCanvas.AddComponent<MainCameraSetter>();

        blockInfo = new List<BlockInfo>();
        currentAnswer = new List<int>();
        resetObjectTimer = new List<ResetObjectTimer>();

        // The junior practice text is the default; the non-junior branch below replaces it.
        string practiceQuastionText = MCP.Text("insight_assessment11_practice01_sidebartext");

        for (int i = 0; i < levels.Length; i++)
        {
            levels[i] = new Levels();
        }

        // SET UP TEXT AND AUDIO
        StartCoroutine(SolriVioUtility.Init());

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            instructionList = new List<string>()
            {
                // POP-CARD: INSTRUCTIONS O(Once)
                MCP.Text("insight_assessment11_instruction01_sidebartext")
            };
        }
        else
        {
            instructionList = new List<string>()
            {
                // INSTRUCTIONS-OVERLAY: INSTRUCTIONS (Once)
                MCP.Text("insight_assessment04_instruction01_sidebartext")
            };

            practiceQuastionText = MCP.Text("insight_assessment04_practice01_sidebartext");
        }

        instructionTextObj.text = practiceQuastionText;

        // Reading .asset right after LoadAsync stalls until the load finishes, so each clip field
        // is set before Start continues.
        highlightClip = Resources.LoadAsync("Audio/Insight/BlockAppear").asset as AudioClip;

        sameClip = Resources.LoadAsync("Audio/Insight/insight_assessment02_practice01_sidebaraction01").asset as AudioClip;

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            // Junior builds load their own backward-order clip, though Update never plays order
            // clips for junior builds.
            reverseClip = Resources.LoadAsync(juniorBackwardsClipPath).asset as AudioClip;
        }
        else
        {
            reverseClip = Resources.LoadAsync("Audio/Insight/insight_assessment02_practice01_sidebaraction02").asset as AudioClip;
        }

        numberAudioClip = new AudioClip[maxLevel];

        // Loads the clips for numbers 1 to maxLevel. The two-digit format builds suffixes such as
        // "07" for i = 7, which is stored at index 6.
        for (int i = 1; i <= maxLevel; i++)
        {
            string assetPath = "Audio/Numbers/insight_numbers_";
            numberAudioClip[i - 1] = Resources.LoadAsync(assetPath + i.ToString("00")).asset as AudioClip;
        }

        // IF MAIN SCENE IS LOADED
        if (Camera.main != null && InsightManager.Instance != null)
        {
            // When the main scene is already present, the sidebar text, canvases and trials are
            // set up here; otherwise Update does the same work once the scene appears.
            if(InsightManager.Instance != null)
            {
                cameraLoaded = true;

                if(SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment11_instruction01_title"), instructionList);

                    InsightManager.Instance.SetBrainSkills(
                        false,
                        true,
                        false,
                        MCP.Text("insight_assessment11_bookend01_sidebartext"),
                        MCP.Text("insight_assessment11_instruction01_reference"),
                        MCP.Text("insight_assessment11_instruction01_reference_popbody"),
                        MCP.Text("insight_assessment11_instruction01_title")
                        );
                }
                else
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment04_instruction01_title"), instructionList);

                    InsightManager.Instance.SetBrainSkills(
                        false,
                        true,
                        false,
                        MCP.Text("insight_assessment04_bookend01_sidebartext"),
                        MCP.Text("insight_assessment04_instruction01_reference"),
                        MCP.Text("insight_assessment04_instruction01_reference_popbody"),
                        MCP.Text("insight_assessment04_instruction01_title")
                        );    
                }
                
                InsightManager.Instance.SetLongTitleUnderline(false, false);
                // Practice and main screens both use this component's canvas.
                InsightManager.Instance.practiceCanvas = localCanvas;
                InsightManager.Instance.mainCanvas = localCanvas;

                // GET AND CONVERT BLOCK INFO
                TextAsset assessmentFile = null;

                if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    assessmentFile = Resources.Load(digitSpanFilePathJunior) as TextAsset;
                }
                else
                {
                    assessmentFile = Resources.Load(digitSpanFilePath) as TextAsset;
                }

                if (assessmentFile != null)
                {
                    // Every entry after the practice ones is indexed by its length. An exact "R"
                    // goes to the reverse slots and any other type to the forward slots. The first
                    // occurrence fills the primary index and later ones the second, so a third
                    // trial of the same length and direction overwrites the second index.
                    List<IncomingBlockInfo> incomingBlockInfo = JsonMapper.ToObject<List<IncomingBlockInfo>>(assessmentFile.text);

                    for (int i = 0; i < incomingBlockInfo.Count; i++)
                    {
                        BlockInfo block = new BlockInfo();
                        block.Init(incomingBlockInfo[i].attemptNumber, incomingBlockInfo[i].stimulus, incomingBlockInfo[i].taskType);
                        block.taskNumber = i + 1;

                        // The first numberOfPracticeQuestions entries are marked "P" and kept out
                        // of levels, so main-run selection never returns to them.
                        if (i < numberOfPracticeQuestions)
                        {
                            block.trialType = "P";
                        }
                        else
                        {
                            if (incomingBlockInfo[i].taskType == "R")
                            {
                                if(levels[incomingBlockInfo[i].stimulus.Count].reverseIndex == -1)
                                {
                                    levels[incomingBlockInfo[i].stimulus.Count].reverseIndex = i;
                                }
                                else
                                {
                                    levels[incomingBlockInfo[i].stimulus.Count].secondReverseIndex = i;
                                }
                            }
                            else
                            {
                                if (levels[incomingBlockInfo[i].stimulus.Count].forwardsIndex == -1)
                                {
                                    levels[incomingBlockInfo[i].stimulus.Count].forwardsIndex = i;
                                }
                                else
                                {
                                    levels[incomingBlockInfo[i].stimulus.Count].secondForwardsIndex = i;
                                }
                            }
                        }

                        blockInfo.Add(block);
                    }
                }

                // Maps the manager's screen to a state. Screens 0 to 3 hide the canvas until the
                // practice screen.
                switch (InsightManager.Instance.currentScreenIndex)
                {
                    // INSTRUCTIONS
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        internalState = SolriVioUtility.InsightState.Instructions;
                        localCanvas.SetActive(false);
                        break;

                    // PRACTICE
                    case 4:
                        internalState = SolriVioUtility.InsightState.Practice;
                        break;

                    // MAIN ASSESSMENT
                    case 5:
                        internalState = SolriVioUtility.InsightState.MainAssessment;
                        // Entering directly on the main screen starts at the current level's
                        // reverse trial and queues its playback. Update holds the playback until
                        // NextButton sets started.
                        currentTrialIndex = levels[currentLevel].reverseIndex;
                        highlightsShowing = true;
                        currentStimulusIndex = -1;
                        currentHighlightIndex = 0;
                        HighlightTimerComplete();
                        break;

                    // FINISH
                    case 6:
                        internalState = SolriVioUtility.InsightState.Finish;
                        localCanvas.SetActive(false);
                        break;
                }
            }
            else
            {
                cameraLoaded = false;
            }
        }
        // ELSE USE PREVIEW SCENE
        else if (MCP.userInfo != null)
        {
            // A signed-in user without the main scene yet: setup waits for Update.
            cameraLoaded = false;
        }
        else
        {
            // No main scene and no user: a standalone preview that loads the trials and goes
            // straight to practice.
            cameraLoaded = true;

            // GET AND CONVERT BLOCK INFO
            TextAsset assessmentFile = null;

            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                assessmentFile = Resources.Load(digitSpanFilePathJunior) as TextAsset;
            }
            else
            {
                assessmentFile = Resources.Load(digitSpanFilePath) as TextAsset;
            }

            if (assessmentFile != null)
            {
                List<IncomingBlockInfo> incomingBlockInfo = JsonMapper.ToObject<List<IncomingBlockInfo>>(assessmentFile.text);

                for (int i = 0; i < incomingBlockInfo.Count; i++)
                {
                    BlockInfo block = new BlockInfo();
                    block.Init(incomingBlockInfo[i].attemptNumber, incomingBlockInfo[i].stimulus, incomingBlockInfo[i].taskType);
                    block.taskNumber = i + 1;

                    if (i < numberOfPracticeQuestions)
                    {
                        block.trialType = "P";
                    }
                    else
                    {
                        if (incomingBlockInfo[i].taskType == "R")
                        {
                            if (levels[incomingBlockInfo[i].stimulus.Count].reverseIndex == -1)
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].reverseIndex = i;
                            }
                            else
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].secondReverseIndex = i;
                            }
                        }
                        else
                        {
                            if (levels[incomingBlockInfo[i].stimulus.Count].forwardsIndex == -1)
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].forwardsIndex = i;
                            }
                            else
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].secondForwardsIndex = i;
                            }
                        }
                    }

                    blockInfo.Add(block);
                }
            }

            internalState = SolriVioUtility.InsightState.Practice;
        }

        // Starts every run at the linear start level, whichever branch ran above.
        currentLevel = startLevelLinear;

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            nextButtonText.text = MCP.Text("insight_assessment01_practice_botright");
        }
        else
        {
            nextButtonText.text = MCP.Text("insight_assessment01_practice_botright");
        }

        // Submit stays off until playback has ended and at least one digit is tapped.
        submitButton.interactable = false;

        for (int i = 0; i < blockObjs.Count; i++)
        {
            HighlightObject(blockObjs[i], false);

            // Block buttons show white normally, the secondary colour when highlighted, pressed or
            // selected, and 15% opacity when disabled.
            ColorBlock cb = new ColorBlock
            {
                colorMultiplier = 1,
                fadeDuration = 0.1f,
                normalColor = Color.white,
                highlightedColor = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary),
                pressedColor = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary),
                selectedColor = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary),
                disabledColor = new Color(1.0f, 1.0f, 1.0f, 0.15f)
            };

            blockObjs[i].GetComponent<Button>().colors = cb;
        }
    }

    /// <summary>
    /// Colours the block image and its child object named "Text" with the highlighted or
    /// unhighlighted colour for this build, at full opacity. Update then changes the text alpha
    /// again to match interactability.
    /// </summary>
    private void HighlightObject(GameObject _imageObj, bool _isHighlighted)
    {
        Color imageColor = _isHighlighted == true ?
            SolriVioUtility.SetColorFromColorType(highlightedColor[currentBuildIndex], 1.0f) :
            SolriVioUtility.SetColorFromColorType(unhighlightedColor[currentBuildIndex], 1.0f);

        _imageObj.GetComponent<Image>().color = imageColor;
        _imageObj.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = imageColor;
    }

    /// <summary>
    /// i is zero-based (digit minus one). The call is skipped when the array is missing, i is past
    /// its end or the clip failed to load.
    /// </summary>
    private void PlayAudioClip(int i)
    {
        if (numberAudioClip != null
            && i < numberAudioClip.Length
            && numberAudioClip[i] != null)
        {
            SoundManager.Instance.PlaySound(numberAudioClip[i], "speech");
        }
    }

    /// <summary>
    /// Advances playback one digit. While digits remain, it points currentHighlightIndex at the
    /// next digit's clip, so digit 5 selects clip index 4. After the last digit, it ends playback
    /// and hides the practice feedback. In both cases it sets the timer to -1 s, so a one-second
    /// gap comes before the next digit or before answering begins.
    /// </summary>
    private void HighlightTimerComplete()
    {
        currentStimulusIndex++;

        if (currentStimulusIndex < blockInfo[currentTrialIndex].sequenceLength)
        {
            currentHighlightIndex = blockInfo[currentTrialIndex].stimulus[currentStimulusIndex] - 1;
        }
        else
        {
            highlightsShowing = false;
            currentHighlightIndex = -1;
            practiceFeedbackText.gameObject.SetActive(false);
        }

        showHighlightTimer = -waitForHighlightInterval;
    }

    /// <summary>
    /// Runs every frame and sets the block buttons and submitButton (nextButton is untouched).
    /// Blocks are off during playback and during the gap after it while the timer is not yet
    /// positive, and on otherwise. Submit also needs at least one tapped digit.
    /// </summary>
    private void ProcessNextButtonInteractability()
    {
        bool disableButton = false;

        if (highlightsShowing == true)
        {
            disableButton = true;

            for (int i = 0; i < blockObjs.Count; i++)
            {
                blockObjs[i].GetComponent<Button>().interactable = false;
            }
        }
        else if (showHighlightTimer <= 0)
        {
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

        if (currentAnswer.Count == 0)
        {
            disableButton = true;
        }

        submitButton.interactable = !disableButton;
    }

    private void Update()
    {
        #region LOAD MAIN SCENE
        // Late copy of Start's main-scene setup, for when the camera or manager arrives after
        // Start. It returns every frame until that happens, so nothing below runs before the
        // trials are loaded.
        if (!cameraLoaded)
        {
            if (Camera.main != null && InsightManager.Instance != null)
            {
                cameraLoaded = true;

                if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment11_instruction01_title"), instructionList);

                    InsightManager.Instance.SetBrainSkills(
                        false,
                        true,
                        false,
                        MCP.Text("insight_assessment11_bookend01_sidebartext"),
                        MCP.Text("insight_assessment11_instruction01_reference"),
                        MCP.Text("insight_assessment11_instruction01_reference_popbody"),
                        MCP.Text("insight_assessment11_instruction01_title")
                        );
                }
                else
                {
                    InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment04_instruction01_title"), instructionList);

                    InsightManager.Instance.SetBrainSkills(
                        false,
                        true,
                        false,
                        MCP.Text("insight_assessment04_bookend01_sidebartext"),
                        MCP.Text("insight_assessment04_instruction01_reference"),
                        MCP.Text("insight_assessment04_instruction01_reference_popbody"),
                        MCP.Text("insight_assessment04_instruction01_title")
                        );
                }

                InsightManager.Instance.SetLongTitleUnderline(false, false);
                InsightManager.Instance.practiceCanvas = localCanvas;
                InsightManager.Instance.mainCanvas = localCanvas;

                // GET AND CONVERT BLOCK INFO
                string assessmentFilePath = SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR ?
                    digitSpanFilePathJunior :
                    digitSpanFilePath;

                List<IncomingBlockInfo> incomingBlockInfo = JsonMapper.ToObject<List<IncomingBlockInfo>>((Resources.Load(assessmentFilePath) as TextAsset).text);

                for (int i = 0; i < incomingBlockInfo.Count; i++)
                {
                    BlockInfo block = new BlockInfo();
                    block.Init(incomingBlockInfo[i].attemptNumber, incomingBlockInfo[i].stimulus, incomingBlockInfo[i].taskType);
                    block.taskNumber = i + 1;

                    if (i < numberOfPracticeQuestions)
                    {
                        block.trialType = "P";
                    }
                    else
                    {
                        if (incomingBlockInfo[i].taskType == "R")
                        {
                            if (levels[incomingBlockInfo[i].stimulus.Count].reverseIndex == -1)
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].reverseIndex = i;
                            }
                            else
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].secondReverseIndex = i;
                            }
                        }
                        else
                        {
                            if (levels[incomingBlockInfo[i].stimulus.Count].forwardsIndex == -1)
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].forwardsIndex = i;
                            }
                            else
                            {
                                levels[incomingBlockInfo[i].stimulus.Count].secondForwardsIndex = i;
                            }
                        }
                    }

                    blockInfo.Add(block);
                }

                switch (InsightManager.Instance.currentScreenIndex)
                {
                    // INSTRUCTIONS
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        internalState = SolriVioUtility.InsightState.Instructions;
                        localCanvas.SetActive(false);
                        break;

                    // PRACTICE
                    case 4:
                        internalState = SolriVioUtility.InsightState.Practice;
                        break;

                    // MAIN ASSESSMENT
                    case 5:
                        internalState = SolriVioUtility.InsightState.MainAssessment;
                        currentTrialIndex = levels[currentLevel].reverseIndex;
                        highlightsShowing = true;
                        currentStimulusIndex = -1;
                        currentHighlightIndex = 0;
                        HighlightTimerComplete();
                        break;

                    // FINISH
                    case 6:
                        internalState = SolriVioUtility.InsightState.Finish;
                        localCanvas.SetActive(false);
                        break;
                }

                // Screen 2 also gets its spoken instruction here; Start does not play it.
                if (InsightManager.Instance.currentScreenIndex == 2)
                {
                    InsightManager.Instance.PlayAudioInstruction("assessment04Bookend01");
                }
            }

            return;
        } 
        #endregion
        
        // The number on each block is drawn at full opacity when its button is interactable and at
        // half opacity otherwise.
        for (int i = 0; i < blockObjs.Count; i++)
        {
            Color color = blockObjs[i].transform.Find("Text").GetComponent<TextMeshProUGUI>().color;

            if (blockObjs[i].GetComponent<Button>().interactable)
            {
                color.a = 1.0f;
            }
            else
            {
                color.a = 0.5f;
            }

            blockObjs[i].transform.Find("Text").GetComponent<TextMeshProUGUI>().color = color;
        }

        // Before the main run is started, the order prompt stays hidden and the frame ends early,
        // so no playback or input handling happens until NextButton (button or Space) sets
        // started.
        if (started == false)
        {
            if (internalState == SolriVioUtility.InsightState.MainAssessment)
            {
                if (InsightManager.Instance != null)
                {
                    if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                    {
                        nextButtonText.text = MCP.Text("insight_assessment01_practice_botright");
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment11_instruction01_title"));
                    }
                    else
                    {
                        nextButtonText.text = MCP.Text("insight_assessment01_practice_botright");
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment04_instruction01_title"));
                    }
                }

                orderTextObj.SetActive(false);
                orderImageObj.SetActive(false);
                orderBackgroundObj.SetActive(false);

                if (Input.GetKeyDown(KeyCode.Space))
                {
                    NextButton();
                }

                return;
            }
        }

        // With no trial chosen yet, the next button shows its start label.
        if ((internalState == SolriVioUtility.InsightState.Practice
            || internalState == SolriVioUtility.InsightState.MainAssessment) && currentTrialIndex == -1)
        {
            nextButtonText.text = MCP.Text("insight_assessment01_practice_botright");
        }

        switch (internalState)
        {
            case SolriVioUtility.InsightState.Practice:
            case SolriVioUtility.InsightState.MainAssessment:

                localCanvas.SetActive(true);

                // Debug keys tap blocks: 1 to 9 map directly, 0 to 10, minus to 11 and equals to
                // maxLevel. Space presses next.
                if (MCP.isDebug == true)
                {
                    if (Input.GetKeyDown(KeyCode.Alpha1)) SelectAnswer(1);
                    if (Input.GetKeyDown(KeyCode.Alpha2)) SelectAnswer(2);
                    if (Input.GetKeyDown(KeyCode.Alpha3)) SelectAnswer(3);
                    if (Input.GetKeyDown(KeyCode.Alpha4)) SelectAnswer(4);
                    if (Input.GetKeyDown(KeyCode.Alpha5)) SelectAnswer(5);
                    if (Input.GetKeyDown(KeyCode.Alpha6)) SelectAnswer(6);
                    if (Input.GetKeyDown(KeyCode.Alpha7)) SelectAnswer(7);
                    if (Input.GetKeyDown(KeyCode.Alpha8)) SelectAnswer(8);
                    if (Input.GetKeyDown(KeyCode.Alpha9)) SelectAnswer(9);
                    if (Input.GetKeyDown(KeyCode.Alpha0)) SelectAnswer(10);
                    if (Input.GetKeyDown(KeyCode.Minus)) SelectAnswer(11);
                    if (Input.GetKeyDown(KeyCode.Equals)) SelectAnswer(maxLevel);

                    if (Input.GetKeyDown(KeyCode.Space))
                    {
                        NextButton();
                    }
                }

                #region PlayHighlight
                // Digit playback. The timer runs up from -1; the clip plays once when it passes 0;
                // after 0.75 s HighlightTimerComplete moves on and the audio guard re-arms.
                if (currentHighlightIndex != -1)
                {
                    showHighlightTimer += Time.deltaTime;

                    if (showHighlightTimer > 0)
                    {
                        if (highlightAudioFired == false)
                        {
                            highlightAudioFired = true;
                            PlayAudioClip(currentHighlightIndex);
                        }

                        if (showHighlightTimer > showHighlightInterval)
                        {
                            if (currentTrialIndex >= 0)
                            {
                                HighlightTimerComplete();
                            }

                            highlightAudioFired = false;
                        }
                    }
                }
                #endregion

                ProcessNextButtonInteractability();

                #region Highlight
                // During playback the order prompt is hidden and its audio re-armed for the
                // answering phase. Pending un-highlight timers are dropped.
                if (highlightsShowing == true)
                {
                    orderTextObj.SetActive(false);
                    orderImageObj.SetActive(false);
                    orderBackgroundObj.SetActive(false);
                    orderAudioFired = false;
                    resetObjectTimer.Clear();
                }
                else
                {
                    // After playback, the gap timer is advanced here, because the playback block
                    // above stops once currentHighlightIndex is -1. When it turns positive, the
                    // order prompt and its clip appear and answer time starts counting.
                    if (currentTrialIndex >= 0)
                    {
                        if (showHighlightTimer > 0)
                        {
                            if (orderAudioFired == false)
                            {
                                if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                                {
                                    // Only non-junior builds hear the order clip: "S" (any case)
                                    // plays sameClip and any other type plays reverseClip.
                                    if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
                                    {
                                        SoundManager.Instance.PlaySound(sameClip, "speech");
                                    }
                                    else
                                    {
                                        SoundManager.Instance.PlaySound(reverseClip, "speech");
                                    }
                                }

                                orderAudioFired = true;
                            }

                            if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                            {
                                orderTextObj.SetActive(true);
                                orderImageObj.SetActive(true);
                                orderBackgroundObj.SetActive(true);
                            }

                            currentTimeTaken += Time.deltaTime;
                        }
                        else
                        {
                            showHighlightTimer += Time.deltaTime;
                        }
                    }

                    // Expired entries are removed while looping, so i steps back to avoid skipping
                    // the next entry.
                    for (int i = 0; i < resetObjectTimer.Count; i++)
                    {
                        resetObjectTimer[i].timer += Time.deltaTime;

                        if (resetObjectTimer[i].timer > resetObjectTimer[i].interval)
                        {
                            HighlightObject(resetObjectTimer[i].gameObject, false);
                            resetObjectTimer[i].gameObject.GetComponent<Button>().interactable = true;
                            resetObjectTimer.RemoveAt(i);
                            i--;
                        }
                    }
                } 
                #endregion

                break;

            // When finished, every block is unhighlighted and disabled each frame.
            case SolriVioUtility.InsightState.Finish:
                for (int i = 0; i < blockObjs.Count; i++)
                {
                    HighlightObject(blockObjs[i], false);
                    blockObjs[i].GetComponent<Button>().interactable = false;
                }
                break;
        }

        if (MCP.isDebug == true && currentTrialIndex >= 0 && currentTrialIndex < blockInfo.Count)
        {
            UpdateDebugLabels();
        }
    }

    /// <summary>
    /// Scores the current trial. The answer fails when its length differs from correctAnswer or
    /// when any shared position differs. Example: correct [1,7,3] with tapped [1,7] fails on
    /// length, and [1,7,4] fails at the third digit. It records time and answer, shows practice
    /// feedback, updates the level flags and clears currentAnswer.
    /// </summary>
    private bool ProcessAnswer()
    {
        bool success = true;

        if (currentAnswer.Count != blockInfo[currentTrialIndex].correctAnswer.Count)
        {
            success = false;
        }

        blockInfo[currentTrialIndex].timeTaken = currentTimeTaken;
        currentTimeTaken = 0;
        blockInfo[currentTrialIndex].answerGiven.Clear();

        // Every tapped digit is stored, even past the correct length; the bound check only avoids
        // reading beyond correctAnswer, and the length check above has already failed such
        // answers.
        for (int i = 0; i < currentAnswer.Count; i++)
        {
            blockInfo[currentTrialIndex].answerGiven.Add(currentAnswer[i]);

            if (i < blockInfo[currentTrialIndex].correctAnswer.Count && currentAnswer[i] != blockInfo[currentTrialIndex].correctAnswer[i])
            {
                success = false;
            }
        }

        if (internalState == SolriVioUtility.InsightState.Practice)
        {
            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                if (success)
                {
                    // POP-CARD: CORRECT Practice 1 & 2 (Both)
                    practiceFeedbackText.text = MCP.Text("insight_assessment11_practice01_correct_sidebaraction01");
                }
                else
                {
                    // POP-CARD: INCORRECT Practice 1 & 2 (Both)
                    practiceFeedbackText.text = MCP.Text("insight_assessment11_practice01_incorrect_sidebaraction");
                }
            }
            else
            {
                if (success)
                {
                    // POP-CARD: CORRECT Practice 1 & 2 (Both)
                    practiceFeedbackText.text = MCP.Text("insight_assessment04_practice01_correct_sidebaraction01");
                }
                else
                {
                    // POP-CARD: INCORRECT Practice 1 & 2 (Both)
                    practiceFeedbackText.text = MCP.Text("insight_assessment04_practice01_incorrect_sidebaraction");
                }
            }

            practiceFeedbackText.gameObject.SetActive(true);
        }

        if (success)
        {
            blockInfo[currentTrialIndex].isCorrect = "1";

            // Here only "S" (any case) is scored as forward; every other type counts as reverse.
            if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
            {
                // highestForward is updated only in the main run and only while no second forward
                // attempt has failed at this level. It becomes the latest correct length, not the
                // maximum seen.
                if (internalState == SolriVioUtility.InsightState.MainAssessment && forwardFailed == false)
                {
                    highestForward = blockInfo[currentTrialIndex].sequenceLength;
                }

                if (blockInfo[currentTrialIndex].attemptNumber == 1)
                {
                    firstForwardSuccess = true;
                }
            }
            else
            {
                if (internalState == SolriVioUtility.InsightState.MainAssessment && reverseFailed == false)
                {
                    highestReverse = blockInfo[currentTrialIndex].sequenceLength;
                }

                // An attemptNumber other than 1 is treated as the second attempt.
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

            // A failed first attempt only clears its success flag. A failed second attempt marks
            // the direction as failed, and for reverse that ends the run at the next
            // SelectNextTrial.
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
            else
            {
                if (blockInfo[currentTrialIndex].taskType.ToUpper() == "S")
                {
                    forwardFailed = true;
                }
                else
                {
                    reverseFailed = true;
                    secondReverseSuccess = false;
                }
            }
        }

        wasCorrect = success;

        currentAnswer.Clear();

        return success;
    }

    /// <summary>
    /// Chooses the opening trial of currentLevel, or the second pair when firstTrialOfLevel is
    /// false, by taking whichever of forward and reverse comes first in the file, unless
    /// onlyUseReverse forces reverse. Example: forwardsIndex 5 and reverseIndex 6 select 5 and set
    /// forwardSelected.
    /// </summary>
    private void SelectEarlierBlockIndex(bool firstTrialOfLevel)
    {
        if (firstTrialOfLevel)
        {
            if (levels[currentLevel].forwardsIndex < levels[currentLevel].reverseIndex &&
                onlyUseReverse == false)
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
        else
        {
            if (levels[currentLevel].secondForwardsIndex < levels[currentLevel].secondReverseIndex && 
                onlyUseReverse == false)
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
    /// Raises the level and clears the per-level flags. Past maxLevel it ends the main run through
    /// NextState and returns true, so callers stop; otherwise it picks the new level's first trial
    /// and returns false.
    /// </summary>
    private bool GoToNextLevel()
    {
        currentLevel++;

        forwardFailed = false;
        reverseFailed = false;
        firstForwardSuccess = false;
        firstReverseSuccess = false;
        secondReverseSuccess = false;

        if (currentLevel <= maxLevel)
        {
            SelectEarlierBlockIndex(true);
        }
        else
        {
            NextState();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks the next trial and returns true only when the run has ended through NextState. In
    /// practice it steps through positions 0 and 1 and then switches to main. In main it either
    /// moves up a level after a reverse success or takes the next unused trial of the current
    /// level.
    /// </summary>
    private bool SelectNextTrial()
    {
        if (reverseFailed)
        {
            NextState();
            return true;
        }

        if (currentTrialIndex < numberOfPracticeQuestions)
        {
            currentTrialIndex++;

            // After the last practice trial, the state switches to main, the flags are cleared,
            // the manager advances a screen, and a pulsing next button is shown so the player
            // starts the main run with the same press that sets started.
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

                for (int i = 0; i < blockObjs.Count; i++)
                {
                    blockObjs[i].GetComponent<Button>().interactable = false;
                }

                nextButton.interactable = true;
                nextButton.gameObject.SetActive(true);
                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                nextButton.gameObject.AddComponent<PulseUIElement>();

                submitButton.interactable = false;

                if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment11_practice01_correct_sidebaraction02");
                }
                else
                {
                    practiceFeedbackText.text = MCP.Text("insight_assessment04_practice01_correct_sidebaraction02");
                }

                practiceFeedbackText.gameObject.SetActive(true);

                SelectEarlierBlockIndex(true);
            }
        }
        else
        {
            if (firstReverseSuccess || secondReverseSuccess)
            {
                if (GoToNextLevel())
                {
                    return true;
                }
            }
            else
            {
                // Collects this level's trials that come after the current one in the file and
                // takes the earliest. Example: forward 5, reverse 6, forward 7, reverse 8; after a
                // wrong 6 the candidates are 7 and 8, so 7 is chosen. After 7 only 8 is left. If 8
                // is also wrong, reverseFailed ends the run at the next call.
                List<int> indexesToSelectFrom = new List<int>();

                if (!onlyUseReverse)
                {
                    if (levels[currentLevel].forwardsIndex > currentTrialIndex)
                    {
                        indexesToSelectFrom.Add(levels[currentLevel].forwardsIndex);
                    }

                    if (levels[currentLevel].secondForwardsIndex > currentTrialIndex)
                    {
                        indexesToSelectFrom.Add(levels[currentLevel].secondForwardsIndex);
                    }
                }


                if (levels[currentLevel].reverseIndex > currentTrialIndex)
                {
                    indexesToSelectFrom.Add(levels[currentLevel].reverseIndex);
                }

                if (levels[currentLevel].secondReverseIndex > currentTrialIndex)
                {
                    indexesToSelectFrom.Add(levels[currentLevel].secondReverseIndex);
                }
                
                indexesToSelectFrom.Sort();

                int selectedIndex = indexesToSelectFrom[0];

                currentTrialIndex = selectedIndex;

                if (selectedIndex == levels[currentLevel].reverseIndex)
                {
                    levels[currentLevel].reverseSelected = true;
                }
                else if (selectedIndex == levels[currentLevel].forwardsIndex)
                {
                    levels[currentLevel].forwardSelected = true;
                }
                else if (selectedIndex == levels[currentLevel].secondReverseIndex)
                {
                    levels[currentLevel].secondReverseSelected = true;
                }
                else if (selectedIndex == levels[currentLevel].secondForwardsIndex)
                {
                    levels[currentLevel].secondForwardSelected = true;
                }
            }
        }

        // Running past the last trial in the file also ends the main run.
        if (currentTrialIndex < blockInfo.Count)
        {
            // On a second attempt, the first attempt's success flags are cleared, so moving up
            // depends on the outcome of this later attempt.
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
            NextState();
            return true;
        }

        // Sets the order prompt text and icon for the new trial. "S" (any case) shows the
        // same-order text and sprite, and any other type shows the reverse ones. Junior builds use
        // a different reverse text key.
        if (currentTrialIndex >= 0 && currentTrialIndex < blockInfo.Count)
        {
            if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
            {
                orderTextObj.GetComponent<TextMeshProUGUI>().text =
                    blockInfo[currentTrialIndex].taskType.ToUpper() == "S" ?
                    MCP.Text("insight_assessment02_practice01_sidebaraction01") :
                    MCP.Text("insight_assessment10_practice01_sidebaraction02");
            }
            else
            {
                orderTextObj.GetComponent<TextMeshProUGUI>().text =
                    blockInfo[currentTrialIndex].taskType.ToUpper() == "S" ?
                    MCP.Text("insight_assessment02_practice01_sidebaraction01") :
                    MCP.Text("insight_assessment02_practice01_sidebaraction02");
            }

            orderImageObj.GetComponent<Image>().sprite =
                blockInfo[currentTrialIndex].taskType.ToUpper() == "S" ?
                sameOrderSprite :
                reverseOrderSprite;
        }

        return false;
    }

    private void ResetImageObjects()
    {
        for (int i = 0; i < blockObjs.Count; i++)
        {
            HighlightObject(blockObjs[i], false);
            blockObjs[i].GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// value is the 1-based digit on the tapped block. The tap is recorded if the buffer has room,
    /// and the block is highlighted and disabled. An un-highlight timer of
    /// cubeHighlightWhenClickedInterval is queued for Update.
    /// </summary>
    public void SelectAnswer(int _answer)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        if (currentAnswer.Count < maxCurrentAnswerBuffer)
        {
            currentAnswer.Add(_answer);
        }

        HighlightObject(blockObjs[_answer - 1], true);

        blockObjs[_answer - 1].GetComponent<Button>().interactable = false;

        ResetObjectTimer t = new ResetObjectTimer(blockObjs[_answer - 1], cubeHighlightWhenClickedInterval);

        resetObjectTimer.Add(t);
    }

    /// <summary>
    /// Handles each press of next or submit: it hides the next button and feedback, scores the
    /// current trial if one exists, selects the next trial and starts its playback.
    /// </summary>
    public void NextButton()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        InsightManager.Instance.StopAudioInstructions();

        nextButton.interactable = false;
        nextButton.gameObject.SetActive(false);
        practiceFeedbackText.gameObject.SetActive(false);

        // The first press in the main run only sets started, so Update begins the playback already
        // queued; nothing is scored.
        if (started == false)
        {
            if (internalState == SolriVioUtility.InsightState.MainAssessment)
            {
                started = true;
                return;
            }
        }

        for (int i = 0; i < blockObjs.Count; i++)
        {
            HighlightObject(blockObjs[i], false);
        }

        // ProcessAnswer runs only when a trial is active. A wrong practice answer steps the index
        // back so SelectNextTrial's increment returns to the same trial; for example, index 1
        // becomes 0 and then 1 again.
        if (currentTrialIndex >= 0 && ProcessAnswer() == false && currentTrialIndex < numberOfPracticeQuestions)
        {
            currentTrialIndex--;
            // turn the feedback back on
            practiceFeedbackText.gameObject.SetActive(true);
        }

        // A false result means a trial was chosen. currentStimulusIndex is set to -1 so
        // HighlightTimerComplete starts playback at the first digit.
        if (SelectNextTrial() == false)
        {
            highlightsShowing = true;
            currentStimulusIndex = -1;

            if (currentTrialIndex >= 0)
            {
                HighlightTimerComplete();
            }
        }
    }

    /// <summary>
    /// Moves to the next state. Instructions go to practice with their audio, and practice goes to
    /// main with all blocks disabled. At the end of the main run it builds and sends the results
    /// but leaves internalState unchanged.
    /// </summary>
    public void NextState()
    {
        switch (internalState)
        {
            default:
                return;

            case SolriVioUtility.InsightState.Instructions:
                InsightManager.Instance.PlayAudioInstruction("digitspanPractice1");
                internalState = SolriVioUtility.InsightState.Practice;
                break;

            case SolriVioUtility.InsightState.Practice:
                internalState = SolriVioUtility.InsightState.MainAssessment;
                InsightManager.Instance.StopAudioInstructions();

                for (int i = 0; i < blockObjs.Count; i++)
                {
                    blockObjs[i].GetComponent<Button>().interactable = false;
                }
                break;

            case SolriVioUtility.InsightState.MainAssessment:

                // Trials that were never answered are dropped, so only presented trials are
                // posted. Removing while looping steps i back to check the shifted entry.
                for (int i = 0; i < blockInfo.Count; i++)
                {
                    if (blockInfo[i].answerGiven.Count == 0)
                    {
                        blockInfo.RemoveAt(i);
                        i--;
                    }
                }

                string json = JsonMapper.ToJson(new OutgoingData(
                    JsonMapper.ToJson(blockInfo),
                    highestForward.ToString(),
                    highestReverse.ToString()
                    ));

                if (MCP.isDebug == true)
                {
                    Debug.Log("Complete: " + json);
                }

                // With a user signed in, the results are posted once with assessment number 7 and
                // retry count 0. Without one, the success path runs at once.
                if (MCP.userInfo != null)
                {
                    if (postedJson == false)
                    {
                        InsightManager.Instance.loadingPanelObj.SetActive(true);
                        StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 7, json, 0));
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
    /// Builds results from the test data resource instead of play, then posts them the same way as
    /// NextState. Unlike the live run, it scores every trial in the file and works out the highest
    /// lengths with its own discontinue rule.
    /// </summary>
    public void GenerateFakeData()
    {
        LoadTestData();

        highestForward = 0;
        highestReverse = 0;

        bool forwardStop = false;
        bool reverseStop = false;

        int forwardStopCounter = 0;
        int reverseStopCounter = 0;

        // Per direction, two failures in a row at the same length stop further scoring. Example:
        // failing length 4, then failing length 4 again sets the counter to 1 and then 2, which
        // stops that direction; highestForward keeps the last correct length seen before.
        int discontinueLimit = 2;

        int lastForwardLength = 0;
        int lastReverseLength = 0;

        for (int i = 0; i < blockInfo.Count; i++)
        {
            float time = 0;

            // An answerTime that fails to parse leaves time at 0.
            float.TryParse(testData[i].answerTime, out time);

            blockInfo[i].timeTaken = time;
            // The trial takes the test data's own list rather than a copy.
            blockInfo[i].answerGiven = testData[i].givenAnswer;

            if (blockInfo[i].answerGiven.Count == blockInfo[i].correctAnswer.Count)
            {
                bool allCorrect = true;

                for (int j = 0; j < blockInfo[i].correctAnswer.Count; j++)
                {
                    if (blockInfo[i].answerGiven[j] != blockInfo[i].correctAnswer[j])
                    {
                        allCorrect = false;
                    }
                }

                if (allCorrect)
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

            // Exact "S" and "R" are matched here; trials of any other type are scored but don't
            // affect the highest lengths.
            if (blockInfo[i].taskType == "S")
            {
                if (forwardStop == false)
                {
                    if (blockInfo[i].isCorrect == "1")
                    {
                        highestForward = blockInfo[i].sequenceLength;
                    }
                    else if (blockInfo[i].sequenceLength == lastForwardLength)
                    {
                        forwardStopCounter++;

                        if (forwardStopCounter >= discontinueLimit)
                        {
                            forwardStop = true;
                        }
                    }
                    else
                    {
                        forwardStopCounter = 1;
                    }

                    lastForwardLength = blockInfo[i].sequenceLength;
                }
            }
            else if (blockInfo[i].taskType == "R")
            {
                if (reverseStop == false)
                {
                    if (blockInfo[i].isCorrect == "1")
                    {
                        highestReverse = blockInfo[i].sequenceLength;
                    }
                    else if (blockInfo[i].sequenceLength == lastReverseLength)
                    {
                        reverseStopCounter++;

                        if (reverseStopCounter >= discontinueLimit)
                        {
                            reverseStop = true;
                        }
                    }
                    else
                    {
                        reverseStopCounter = 1;
                    }

                    lastReverseLength = blockInfo[i].sequenceLength;
                }
            }
        }

        string json = JsonMapper.ToJson(new OutgoingData(
            JsonMapper.ToJson(blockInfo),
            highestForward.ToString(),
            highestReverse.ToString()
            ));

        if (MCP.isDebug == true)
        {
            Debug.Log("Complete: " + json);
        }

        if (MCP.userInfo != null)
        {
            if (postedJson == false)
            {
                InsightManager.Instance.loadingPanelObj.SetActive(true);
                StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 7, json, 0));
                postedJson = true;
            }
        }
        else
        {
            PostInsightDataSuccess();
        }
    }

    /// <summary>
    /// When the main scene is present, it hides the loading panel, advances the manager's screen
    /// (passing true only from screen 4), resets the result dials and unloads the "DigitSpan"
    /// scene. Without it, nothing happens.
    /// </summary>
    public void PostInsightDataSuccess()
    {
        if (Camera.main != null && InsightManager.Instance != null)
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            InsightManager.Instance.NextScreen(InsightManager.Instance.currentScreenIndex == 4);
            InsightManager.Instance.SetResultDialsDefault();

            SceneManager.UnloadSceneAsync("DigitSpan");
        }
    }

    /// <summary>
    /// Restarts posting with the retry count at 0 and the loading panel shown.
    /// </summary>
    public void RetryPostInsightData(int assessmentNumber, string json, System.Action success)
    {
        InsightManager.Instance.loadingPanelObj.SetActive(true);
        PostInsightDataFailed(0, assessmentNumber, json, success);
    }

    /// <summary>
    /// Once _retryNumber exceeds 3, the failure is handed to InsightManager with the same payload
    /// and callback. Otherwise the post is started again with _retryNumber passed through
    /// unchanged; this method never raises it.
    /// </summary>
    public void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, System.Action success)
    {
        if (_retryNumber > 3)
        {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            InsightManager.Instance.PostInsightDataFailed(assessmentNumber, json, success);
            return;
        }

        StartCoroutine(InsightManager.Instance.PostInsightData(success, PostInsightDataFailed, assessmentNumber, json, _retryNumber));
    }

    /// <summary>
    /// Skipping the assessment submits the results generated from test data.
    /// </summary>
    public void SkipAllAssessment()
    {
        GenerateFakeData();
    }

    /// <summary>
    /// Shows the current trial, answers, correctness, time and any failed direction on the debug
    /// labels; Update calls it only in debug mode.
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

            if (forwardFailed == true)
            {
                failedText.text = "Forward Failed!";
            }
            else if (reverseFailed == true)
            {
                failedText.text = "Reverse Failed!";
            }
            else
            {
                failedText.text = string.Empty;
            }
        }
    }

    #region Test
    /// <summary>
    /// Produce Test Data
    /// </summary>
    public const bool testGenerateTestData = true;
    /// <summary>
    /// Answers indexed like blockInfo. GenerateFakeData reads entry i for trial i, so it must have
    /// at least as many entries as blockInfo.
    /// </summary>
    private List<TestData> testData;
    private const string juniorBackwardsClipPath = "Audio/Insight/ZP30J/insight_assessment10_practice01_sidebaraction02_ZP30J";

    /// <summary>
    /// JsonMapper maps these field names to the keys of the test data file.
    /// </summary>
    private struct TestData
    {
        public string trialNumber;

        public List<int> givenAnswer;

        public string answerTime;
    }

    /// <summary>
    /// Makes one entry per trial, with trial number and answer time both set to i + 1 and a single
    /// given digit i + 1, then logs it as JSON.
    /// </summary>
    private void GenerateTestData()
    {
        testData = new List<TestData>();

        for (int i = 0; i < blockInfo.Count; i++)
        {
            TestData data = new TestData
            {
                trialNumber = (i + 1).ToString(),
                answerTime = (i + 1).ToString(),
                givenAnswer = new List<int>()
            };

            data.givenAnswer.Add(i + 1);

            testData.Add(data);
        }

        string json = JsonMapper.ToJson(testData);

        Debug.Log("TestData: " + json);
    }

    /// <summary>
    /// On the first call the generated list is only logged, because it is replaced at once by the
    /// list read from the test resource.
    /// </summary>
    private void LoadTestData()
    {
        if (testData == null)
        {
            GenerateTestData();
        }

        string json = Resources.Load<TextAsset>("Test/Insight/Digit/01_full_random").text;

        testData = JsonMapper.ToObject<List<TestData>>(json);
    }
    #endregion
}
