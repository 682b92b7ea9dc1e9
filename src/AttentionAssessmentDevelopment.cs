/*
 * Runs a four-box attention task. Each trial puts a letter-digit pair in one box. The player
 * classifies the letter as vowel or consonant in boxes one and two, or the digit as even or odd in
 * boxes three and four, and gives no answer on border index "1" trials. Trials come from a JSON
 * resource: 30 practice trials that advance only on a correct answer, then 120 scored trials with
 * a pause after the 35th. Start, or Update while waiting for the camera and InsightManager, picks
 * the starting phase. SelectAnswer logs responses in captureData, which NextState posts when the
 * main block ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static SolriVioUtility;
using Random = UnityEngine.Random;

// The c# class the defines the attention assessment data instances and extraction
public class AttentionAssessmentDevelopment : MonoBehaviour, IInsightAssessment
{
    // The class used for assigning captured data and generating the JSON to send
    public class CaptureData
    {
        /// <summary>
        /// One record per answered trial, serialised by LitJson under these field names. Every
        /// value is a string: "1" or "0" for isPractice and isCorrect, a 1-based trialNumber, the
        /// 0-based box index in stimulusPosition, "L", "N" or "NG" in stimulusType, and, in live
        /// play, the seconds the trial was on screen in responceTime.
        /// </summary>
        public string trialNumber;
        public string isPractice;
        public string stimulus;
        public string stimulusType;
        public string stimulusPosition;
        public string borderColor;
        public string correctAnswer;
        public string givenAnswer;
        public string isCorrect;
        public string responceTime;
    }
    /// <summary>
    /// A row of canned answers that LoadTestData reads from a resource file and GenerateFakeData
    /// replays. GenerateTestData fills 150 placeholder rows whose first three fields all hold the
    /// 1-based index.
    /// </summary>
    private struct TestData
    {
        public string trialNumber;
        public string givenAnswer;
        public string answerTime;
        public string isCorrect;
    }
    /// <summary>
    /// Has the same fields as TestData. GenerateDataWithIsCorrect copies each TestData row into one
    /// of these with isCorrect reset to "0" and logs the list as JSON.
    /// </summary>
    private struct NewTestData
    {
        public string trialNumber;
        public string givenAnswer;
        public string answerTime;
        public string isCorrect;
    }

    // The structure of each question
    public class BlockData
    {
        /// <summary>
        /// Fetched from SolriVioUtility for every trial. Indexes 0 and 2 are also used directly,
        /// for the pause border and the starting border.
        /// </summary>
        public List<Color> colourList;
        public bool isVowel;
        public bool isEven;
        public bool isActive;
        public int blockPos;
        public string searchType;
        public string displayedCharacters;
        /// <summary>
        /// Border index kept as its raw string. "1" means a no-go trial, and the string is copied
        /// unchanged into CaptureData.borderColor.
        /// </summary>
        public string currentColorIndex;
        public Color currentColour;

        /// <summary>
        /// Turns one trial's strings into the flags the answer checks use. Example: letter "E",
        /// number "4", position "3" and colour "2" give isVowel and isEven true, blockPos 2,
        /// isActive true, currentColour colourList[1] and displayedCharacters "E4".
        /// </summary>
        public BlockData(string letter, string number, string position, string colourIndex)
        {
            colourList = SolriVioUtility.GetAttentionBorderColors();

            string vowels = "AEIOU";
            string evens = "02468";

            isVowel = vowels.Contains(letter);
            isEven = evens.Contains(number);

            currentColorIndex = colourIndex;
            // Border index "1" marks a no-go trial. isActive becomes false, and GenerateQuestion
            // copies that value into selectionAllowed.
            isActive = colourIndex != "1";
            int position2 = 1;
            // Positions "1" to "4" map to blockPos 0 to 3, the index into GenerateQuestion's box
            // list. A non-numeric string makes TryParse write 0 over the default of 1, giving
            // blockPos -1.
            int.TryParse(position, out position2);
            blockPos = position2 - 1;
            // Only position "1" yields "Vowel"; positions "2" to "4" yield "Even".
            searchType = (position2 < 2) ? "Vowel" : "Even";
            int colourIndex2 = 1;
            int.TryParse(colourIndex, out colourIndex2);
            // Colour indexes are 1-based, so border "3" selects colourList[2].
            currentColour = colourList[colourIndex2 - 1];

            displayedCharacters = letter + number;
        }
    }

    // An inspector class for extracting the JSON data and assigning the modes to the structure
    public class BlockInfo
    {
        /// <summary>
        /// Filled by LitJson from the JSON resource by field name. stimulus is read as two
        /// characters, letter first and digit second. position and border are 1-based numbers kept
        /// as strings.
        /// </summary>
        public string stimulus;
        public string position;
        public string border;
    }

    // State for the buttons to tell if the required codnition has been met
    private enum LastAnswerState
    {
        NoAnswer,
        CorrectAnswer,
        /// <summary>
        /// The stimulus was in the pressed pair of boxes but its letter or digit was in the other
        /// category.
        /// </summary>
        CorrectValue,
        /// <summary>
        /// The stimulus was in the other pair of boxes, or the trial was no-go and a button was
        /// pressed.
        /// </summary>
        IncorrectAnswer,
        /// <summary>
        /// Set for every "NG" response, whether it came from the main-block timer or from debug key
        /// 5.
        /// </summary>
        TimerExpired
    }

    // Lists containing the instructions and block informations
    private LastAnswerState lastAnswerState;
    /// <summary>
    /// The trial on screen. GenerateQuestion replaces it, and every answer check and border-colour
    /// step reads it, so it stays null until the first GenerateQuestion call.
    /// </summary>
    private BlockData blockAnswer;
    private Rect screenSize;
    /// <summary>
    /// Current phase. SetState sets it and NextState advances it, and it selects Update's per-frame
    /// branch.
    /// </summary>
    private InsightState gameMode;
    /// <summary>
    /// Resources path of the trial script, which is loaded as a TextAsset and parsed into
    /// blockInfo.
    /// </summary>
    public const string attentionFilePath = "Insight_Assets/Text/AttentionAssessment V1";
    /// <summary>
    /// Trial script indexed by numberShown. GenerateFakeData reads entries 0 to 149, so the
    /// resource is expected to hold at least 150 entries.
    /// </summary>
    public List<BlockInfo> blockInfo = new List<BlockInfo>();
    public List<CaptureData> captureData = new List<CaptureData>(); // A list that contains all the generated testing data

    // Unusual boolean checks
    public GameObject localCanvas;
    /// <summary>
    /// Set when Update hands the finished main block to NextState. This makes the upload step run
    /// once, even though RoundIsOver stays true on every later frame.
    /// </summary>
    private bool nextStateCalled = false;
    /// <summary>
    /// Limits NextState and GenerateFakeData to a single upload between them.
    /// </summary>
    private bool postedJson = false;
    /// <summary>
    /// False on no-go trials. In that case no button counts as right, and only an "NG" response
    /// scores.
    /// </summary>
    private bool selectionAllowed = false;
    /// <summary>
    /// Asks Update to build the trial at numberShown on its next pass.
    /// </summary>
    private bool flagToChangeQuestion = false;
    /// <summary>
    /// Asks Update's practice branch to refresh requestText from lastAnswerState. It starts true so
    /// that the first practice frame clears the text.
    /// </summary>
    private bool flagToChangeRequestText = false;
    /// <summary>
    /// Makes RoundIsOver pulse the begin button and play its sound only once at the end of
    /// practice. BeginPractice clears it again.
    /// </summary>
    private bool pulsedAfterPractice = false;
    /// <summary>
    /// While false, Update disables the answer buttons and skips everything after that check, so
    /// the trial clock and the five-second timer stand still. BeginPractice, NextState and
    /// GenerateFakeData set it, and the no-go pause clears it.
    /// </summary>
    private bool started = false;
    /// <summary>
    /// Becomes true at the pause after 35 main trials. From then on that pause cannot fire again,
    /// and GenerateQuestion stops blanking the boxes.
    /// </summary>
    private bool noGoStarted = false;
    /// <summary>
    /// False while a logged-in session waits for Camera.main and InsightManager. Once both exist,
    /// Update repeats Start's setup.
    /// </summary>
    private bool cameraLoaded = false;

    // The primary value for controlling the generation of the four corner blocks
    public GameObject boxObjectOne;
    public GameObject boxObjectTwo;
    public GameObject boxObjectThree;
    public GameObject boxObjectFour;

    // The four different option button the correspond to Consonant/Odd etc.
    public Button vowelButtonGameObject;
    public Button consonantButtonGameObject;
    public Button oddButtonGameObject;
    public Button evenButtonGameObject;

    // The text to display the questions and trial number
    public TextMeshProUGUI instructionTextObj;
    public TextMeshProUGUI requestText;
    public TextMeshProUGUI scoreTally;
    public TextMeshProUGUI trialNumber;

    // The begin button to signify the changes in state
    public GameObject beginButtonObj;

    // Data collection variables
    private float timeRemaining = 0;
    /// <summary>
    /// Seconds each trial has been on screen, indexed by numberShown and summed in Update from
    /// Time.deltaTime. Its 150 slots match 30 practice trials plus 120 main trials.
    /// </summary>
    private float[] timeTakenToAnswer;

    /// <summary>
    /// Index, 0 to 3, of the box that holds the stimulus.
    /// </summary>
    private int activeBlock = 0;
    /// <summary>
    /// Index of the current trial in blockInfo: 0 to 29 in practice and 30 to 149 in the main
    /// block. Apart from the resets in Start and Update, only SelectAnswer changes it, and only
    /// upward.
    /// </summary>
    private int numberShown = 0;
    /// <summary>
    /// Shown in scoreTally. A correct answer adds one; a wrong answer subtracts one, but only in
    /// the main block.
    /// </summary>
    private int score = 0;

    private List<string> instructionList;
    public const bool testGenerateTestData = true;
    private List<TestData> testData;

    /// <summary>
    /// 30 practice trials plus 120 main trials give the 150 shown in the trial counter. The no-go
    /// pause comes when numberShown minus 30 equals 35, that is, at numberShown 65.
    /// </summary>
    public const int practiceNumberToShow = 30;
    public const int numberBeforeBorderIsAdded = 35;
    private const int mainNumberToShow = 120;

    private void Start()
    {
        // A fixed seed makes UnityEngine.Random return the same sequence on every run. This fixes
        // the draws in RandomValueGenerator, GetWrongAnswer and GenerateFakeData.
        Random.InitState(12345);

        localCanvas.AddComponent<MainCameraSetter>();

        screenSize = new Rect(0, 0, 1024, 576);

        score = 0;
        numberShown = 0;
        timeRemaining = 0;
        lastAnswerState = LastAnswerState.NoAnswer;
        flagToChangeQuestion = false;
        flagToChangeRequestText = true;

        // Sized for all 150 trials. Both GenerateCaptureData and Update check numberShown against
        // this length before indexing it.
        timeTakenToAnswer = new float[150];
        captureData = new List<CaptureData>();
        SetupButtons();

        instructionList = new List<string>
        {
            MCP.Text("insight_assessment01_instruction01_sidebartext"),
            MCP.Text("insight_assessment01_instruction02_sidebartext")
        };

        string practiceText = MCP.Text("insight_assessment01_practice01_sidebartext");
        instructionTextObj.text = practiceText;

        // With both Camera.main and InsightManager present, the manager's screen index picks the
        // phase. If either is missing and MCP.userInfo is set, setup waits for Update to retry.
        // Otherwise the task starts standalone in practice.
        if (Camera.main != null)
        {
            cameraLoaded = true;

            InsightManager insightManager = InsightManager.Instance;
            if (insightManager != null)
            {
                insightManager.SetInstructionText(MCP.Text("insight_assessment01_instruction01_title"),
                    instructionList);
                insightManager.SetBrainSkills(false, false, true,
                    MCP.Text("insight_assessment01_bookend01_sidebartext"),
                    MCP.Text("insight_assessment01_instruction01_reference"),
                    MCP.Text("insight_assessment01_instruction01_reference_popbody"),
                    MCP.Text("insight_assessment01_instruction01_title"));
                insightManager.SetLongTitleUnderline(false, false);
                insightManager.practiceCanvas = localCanvas;
                insightManager.mainCanvas = localCanvas;
                // Every setup path reloads the trial script before the first GenerateQuestion
                // call, which indexes into it.
                TextAsset loadTextFile = Resources.Load(attentionFilePath) as TextAsset;
                blockInfo = JsonMapper.ToObject<List<BlockInfo>>(loadTextFile.text);
                
                // Screens 0 to 3 show instructions and screen 4 starts practice at trial 0. Screen
                // 5 resumes at the first main trial (numberShown 30) with the begin button
                // pulsing, and screen 6 is the finish. Any other value leaves gameMode at its
                // field value.
                switch (insightManager.currentScreenIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        SetState(InsightState.Instructions);
                        break;
                    case 4:
                        SetState(InsightState.Practice);
                        numberShown = 0;
                        beginButtonObj.SetActive(true);
                        beginButtonObj.AddComponent<PulseUIElement>();
                    SoundManager
                            .Instance.PlaySound(SoundManager.pop, "sfx");
                        break;
                    case 5:
                        SetState(InsightState.MainAssessment);
                        numberShown = practiceNumberToShow;
                        beginButtonObj.SetActive(true);
                        beginButtonObj.AddComponent<PulseUIElement>();
                        SoundManager
                            .Instance.PlaySound(SoundManager.pop, "sfx");
                        break;
                    case 6:
                        SetState(InsightState.Finish);
                        break;
                }

                // Builds the first stimulus now but leaves started false, so nothing is timed or
                // answerable until the begin button calls NextState.
                GenerateQuestion(false, blockInfo[numberShown]);
                started = false;

            }
            else if (MCP.userInfo != null)
            {
                // Logged in but no InsightManager yet, so Update retries the setup every frame
                // until the manager exists.
                cameraLoaded = false;
            }
            else
            {
                cameraLoaded = true;
                SetState(InsightState.Practice);
                numberShown = 0;
                beginButtonObj.SetActive(true);
                beginButtonObj.AddComponent<PulseUIElement>();
                SoundManager
                    .Instance.PlaySound(SoundManager.pop, "sfx");
                TextAsset loadTextFile = Resources.Load(attentionFilePath) as TextAsset;
                blockInfo = JsonMapper.ToObject<List<BlockInfo>>(loadTextFile.text);
                GenerateQuestion(false, blockInfo[numberShown]);
            }
        }
        else if (MCP.userInfo != null)
        {
            // No camera yet in a logged-in session, so Update waits for both Camera.main and
            // InsightManager before setting up.
            cameraLoaded = false;
        }
        else
        {
            // No camera and no user, so practice runs directly; SetState skips its InsightManager
            // call when the manager is null.
            cameraLoaded = true;
            SetState(InsightState.Practice);
            numberShown = 0;
            beginButtonObj.SetActive(true);
            beginButtonObj.AddComponent<PulseUIElement>();
            SoundManager
                .Instance.PlaySound(SoundManager.pop, "sfx");
            TextAsset loadTextFile = Resources.Load(attentionFilePath) as TextAsset;
            blockInfo = JsonMapper.ToObject<List<BlockInfo>>(loadTextFile.text);
            GenerateQuestion(false, blockInfo[numberShown]);
        }

        boxObjectOne.transform.GetChild(0).gameObject.SetActive(false);
        boxObjectTwo.transform.GetChild(0).gameObject.SetActive(false);
        boxObjectThree.transform.GetChild(0).gameObject.SetActive(false);
        boxObjectFour.transform.GetChild(0).gameObject.SetActive(false);
        // The boxes start hidden behind colourList[2], taken from SolriVioUtility so that it is
        // also set in the logged-in wait branches, where blockAnswer is still null.
        boxObjectOne.transform.parent.GetComponent<Image>().color = SolriVioUtility.GetAttentionBorderColors()[2];
        boxObjectTwo.transform.parent.GetComponent<Image>().color = SolriVioUtility.GetAttentionBorderColors()[2];
        boxObjectThree.transform.parent.GetComponent<Image>().color = SolriVioUtility.GetAttentionBorderColors()[2];
        boxObjectFour.transform.parent.GetComponent<Image>().color = SolriVioUtility.GetAttentionBorderColors()[2];
    }
    /// <summary>
    /// Started at the no-go pause. It waits one second, then polls every 0.1 s until SoundManager
    /// reports no sound playing. Only then does it show the begin button that resumes the main
    /// block, so the button appears after the audio instruction.
    /// </summary>
    private IEnumerator EnableButtonAfterNoGoExplaination()
    {
        // Wait for a few seconds to ensure the background audio gets played and then the pause
        yield return new WaitForSeconds(1);

        while (SoundManager.Instance.IsSoundPlaying())
        {
            yield return new WaitForSeconds(0.1f);
        }

        beginButtonObj.SetActive(true);
        beginButtonObj.AddComponent<PulseUIElement>();
    SoundManager
            .Instance.PlaySound(SoundManager.pop, "sfx");
    }
    // Checks the current entries and boolean checks to ensure the current assessment round has ended
    bool RoundIsOver()
    {
        // Besides answering the question, this has side effects. The end of practice pulses the
        // begin button once, and the pause before the no-go phase stops the round and starts the
        // button coroutine. Update calls it up to four times in one frame.
        if (gameMode == InsightState.Practice)
        {
            // Practice ends after 30 correct answers, because numberShown only advances on a
            // correct practice answer.
            if (numberShown >= practiceNumberToShow)
            {
                if (!pulsedAfterPractice)
                {
                    beginButtonObj.AddComponent<PulseUIElement>();
                    SoundManager
                        .Instance.PlaySound(SoundManager.pop, "sfx");
                    pulsedAfterPractice = true;
                }
                return true;
            }
        }
        else if (gameMode == InsightState.MainAssessment)
        {
            // After 35 main trials (numberShown 65) the round pauses. started goes false, the
            // no-go text and audio play, the boxes are hidden and the borders set to
            // colourList[0]. noGoStarted is set here only when InsightManager exists; otherwise
            // Update's main branch sets it.
            if(!noGoStarted && (numberShown - practiceNumberToShow) == numberBeforeBorderIsAdded)
            {
                started = false;

                instructionTextObj.text = MCP.Text("insight_assessment01_mainassessment_question02_sidebartext");
                if (InsightManager.Instance != null)
                {
                    InsightManager.Instance.PlayAudioInstruction("attentionInstruction3");
                    noGoStarted = true;
                }

                StartCoroutine(EnableButtonAfterNoGoExplaination());

                boxObjectOne.transform.GetChild(0).gameObject.SetActive(false);
                boxObjectTwo.transform.GetChild(0).gameObject.SetActive(false);
                boxObjectThree.transform.GetChild(0).gameObject.SetActive(false);
                boxObjectFour.transform.GetChild(0).gameObject.SetActive(false);
                boxObjectOne.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
                boxObjectTwo.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
                boxObjectThree.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
                boxObjectFour.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];

                return true;
            }

            // The main block ends once 120 trials past practice have been answered, that is, when
            // numberShown reaches 150.
            if ((numberShown - practiceNumberToShow) >= mainNumberToShow)
            {
                return true;
            }
        }

        return false;
    }
    // Returns the information regarding the correct answer string to compare with user input
    string GetCorrectAnswerString(bool _isVowel, bool _isEven, bool _noGo)
    {
        // Returns the code stored in captureData: "NG" for no-go, "V" or "C" for a stimulus in box
        // 0 or 1, and "E" or "O" for box 2 or 3. It reads blockAnswer.blockPos, so blockAnswer
        // must be the trial being scored.
        if(_noGo)
        {
            return "NG";
        }

        if (blockAnswer.blockPos < 2)
        {
            if (_isVowel)
            {
                return "V";
            }

            return "C";
        }

        if (_isEven)
        {
            return "E";
        }

        return "O";
    }

    // Generated a wrong anser from the given correct answer
    string GetWrongAnswer(string correctAnswer)
    {
        // Removes the first letter of the correct code from "VCEO" and picks one of the rest; for
        // "E" the pool is "VCO". An "NG" input removes nothing, because 'N' is not in the pool, so
        // all four codes remain.
        string answers = "VCEO";
        answers = answers.Replace(correctAnswer[0].ToString(), string.Empty);
        int answerChoice = Random.Range(0, answers.Length);

        return answers[answerChoice].ToString();
    }

    // Generates the testing data that outlines standard answers
    private void GenerateTestData()
    {
        // Builds 150 placeholder rows whose trial number, answer and time all equal the 1-based
        // index, with isCorrect "0", and logs them as JSON.
        testData = new List<TestData>();

        for (int i = 0; i < 150; i++)
        {
            TestData t = new TestData();
            t.trialNumber = (i + 1).ToString();
            t.givenAnswer = (i + 1).ToString();
            t.answerTime = (i + 1).ToString();
            t.isCorrect = "0";
            testData.Add(t);
        }

        string test = JsonMapper.ToJson(testData);
        Debug.Log($"TestData: {test}");
    }


    // Generates the testing data that outlines mis-matched cases
    private void GenerateDataWithIsCorrect()
    {
        // Reads testData[0] through testData[149], so testData must already hold 150 rows.
        List<NewTestData> dataToSend = new List<NewTestData>();

        for (int i = 0; i < 150; i++)
        {
            NewTestData t = new NewTestData();
            t.trialNumber = testData[i].trialNumber;
            t.givenAnswer = testData[i].givenAnswer;
            t.answerTime = testData[i].answerTime;
            t.isCorrect = "0";
            dataToSend.Add(t);
        }

        string test = JsonMapper.ToJson(dataToSend);
        Debug.Log($"TestData: {test}");
    }

    // Loads test data from a file or generates a new one
    private void LoadTestData()
    {
        // A placeholder list is built when none exists, but the file load below replaces it in
        // every case.
        if (testData == null)
        {
            GenerateTestData();
        }

        // testFileNumber is fixed at 1, so the switch always appends "01_vowel_random".
        int testFileNumber = 1;

        string path = "Test/Insight/Attention/";
        switch (testFileNumber)
        {
            case 1:
                path += "01_vowel_random";
                break;
            case 2:
                path += "02_consonant_random";
                break;
            case 3:
                path += "03_odd_random";
                break;
            case 4:
                path += "04_even_random";
                break;
            default:
                path += "01_vowel_random";
                break;
        }

        // The file must deserialise to at least 150 rows, because GenerateFakeData indexes rows 0
        // to 149.
        string textFile = Resources.Load<TextAsset>(path).text;
        testData = JsonMapper.ToObject<List<TestData>>(textFile);
    }

    // Generates fake data based on the skip state for debuging purposes
    public void GenerateFakeData()
    {
        // Replays the canned answers against the first 150 trials of blockInfo without showing
        // anything. It builds captureData, uploads it, and logs every trial where the file's
        // isCorrect disagrees with the recomputed result.
        started = true;

        List<int> mismatched = new List<int>();
        LoadTestData();

        for (int i = 0; i < 150; i++)
        {
            blockAnswer = new BlockData(blockInfo[i].stimulus[0].ToString(), blockInfo[i].stimulus[1].ToString(), blockInfo[i].position, blockInfo[i].border);
            bool correct = false;

            if (Random.Range(0, 2) % 2 == 0)
            {
                correct = true;
            }

            CaptureData data = new CaptureData();
            data.borderColor = blockAnswer.currentColorIndex;
            // No-go is decided directly from the border index, the same test BlockData uses for
            // isActive.
            data.correctAnswer = GetCorrectAnswerString(blockAnswer.isVowel, blockAnswer.isEven, (blockAnswer.currentColorIndex == "1"));
            data.responceTime = testData[i].answerTime;
            data.givenAnswer = testData[i].givenAnswer;
            // Correctness is recomputed from the file's given answer, so a row answered "NG" on a
            // no-go trial counts as correct.
            correct = data.givenAnswer == data.correctAnswer;

            bool isCorrect = testData[i].isCorrect == "1";

            if (correct != isCorrect)
            {
                // Trial numbers are stored 1-based, matching trialNumber.
                mismatched.Add(i + 1);
            }

            data.isCorrect = (correct) ? "1" : "0";
            // The first 30 rows are marked as practice, matching the live split.
            data.isPractice = (i < practiceNumberToShow) ? "1" : "0";
            data.stimulus = blockAnswer.displayedCharacters;
            data.stimulusPosition = blockAnswer.blockPos.ToString();
            data.stimulusType = (data.correctAnswer == "NG") ? "NG" : ((blockAnswer.blockPos < 2) ? "L" : "N");
            data.trialNumber = (i + 1).ToString();

            captureData.Add(data);
        }

        string json = JsonMapper.ToJson(captureData);

        // Logged-in sessions upload once through InsightManager with retry handlers. Runs without
        // a user call PostInsightDataSuccess directly.
        if (MCP.userInfo != null)
        {
            if (!postedJson)
            {
                 if(MCP.isDebug)
                 {
                    Debug.Log("PostJson: " + json);
                 }

                InsightManager.Instance.loadingPanelObj.SetActive(true);

                // 1 is passed as the assessment number, and PostInsightDataFailed is the callback
                // for a failed upload.
                StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed,
                    1, json));
                postedJson = true;
            }
        }
        else
        {
            PostInsightDataSuccess();
        }

        if (mismatched.Count > 0)
        {
            string data = "Mismatch detected: ";
            for (int i = 0; i < mismatched.Count; i++)
            {
                data += mismatched[i].ToString() + ", ";
            }
            Debug.LogError(data);
        }
    }

    // Assigns the captured data information in the circumstance the user has answered a question
    private void GenerateCaptureData(bool _isCorrect, string _givenAnswer)
    {
        // Must run before SelectAnswer increments numberShown, so that the trial number, time and
        // stimulus all describe the trial just answered. Trials beyond the 150-slot array are
        // skipped, and any exception is logged instead of propagating.
        try
        {
            if (timeTakenToAnswer.Length > numberShown)
            {
                CaptureData data = new CaptureData()
                {
                    borderColor = blockAnswer.currentColorIndex,
                    givenAnswer = _givenAnswer,
                    correctAnswer = GetCorrectAnswerString(blockAnswer.isVowel, blockAnswer.isEven, !selectionAllowed),
                    isCorrect = (_isCorrect) ? "1" : "0",
                    isPractice = (gameMode == InsightState.Practice) ? "1" : "0",
                    responceTime = timeTakenToAnswer[numberShown].ToString(),
                    stimulus = blockAnswer.displayedCharacters,
                    stimulusPosition = blockAnswer.blockPos.ToString(),
                    stimulusType = (GetCorrectAnswerString(blockAnswer.isVowel, blockAnswer.isEven, !selectionAllowed) == "NG") ? "NG" : ((blockAnswer.blockPos < 2) ? "L" : "N"),
                    trialNumber = (numberShown + 1).ToString()
                };

                captureData.Add(data);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Capture Data not recorded - numberShown = " + numberShown + " - timeTakenToAnswer Length = " + timeTakenToAnswer.Length
                + "\nError:\n" + e.Message + "\nStack Trace:\n" + e.StackTrace
                );
        }
    }

    private void Update()
    {
        // Waiting branch. Once both Camera.main and the manager exist, it repeats Start's
        // InsightManager setup. It returns for this frame either way.
        if (!cameraLoaded)
        {
            if (Camera.main != null)
            {
                InsightManager insightManager = InsightManager.Instance;

                if (insightManager != null)
                {
                    cameraLoaded = true;
                    insightManager.SetInstructionText(MCP.Text("insight_assessment01_instruction01_title"),
                        instructionList);
                    insightManager.SetBrainSkills(false, false, true,
                        MCP.Text("insight_assessment01_bookend01_sidebartext"),
                        MCP.Text("insight_assessment01_instruction01_reference"),
                        MCP.Text("insight_assessment01_instruction01_reference_popbody"),
                        MCP.Text("insight_assessment01_instruction01_title"));
                    insightManager.SetLongTitleUnderline(false, false);
                    insightManager.practiceCanvas = localCanvas;
                    insightManager.mainCanvas = localCanvas;
                    TextAsset loadTextFile = Resources.Load(attentionFilePath) as TextAsset;
                    blockInfo = JsonMapper.ToObject<List<BlockInfo>>(loadTextFile.text);

                    switch (insightManager.currentScreenIndex)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            SetState(InsightState.Instructions);
                            break;
                        case 4:
                            SetState(InsightState.Practice);
                            numberShown = 0;
                            beginButtonObj.SetActive(true);
                            beginButtonObj.AddComponent<PulseUIElement>();
                            SoundManager
                            .Instance.PlaySound(SoundManager.pop, "sfx");
                            break;
                        case 5:
                            SetState(InsightState.MainAssessment);
                            numberShown = practiceNumberToShow;
                            beginButtonObj.SetActive(true);
                            beginButtonObj.AddComponent<PulseUIElement>();
                            SoundManager
                            .Instance.PlaySound(SoundManager.pop, "sfx");
                            break;
                        case 6:
                            SetState(InsightState.Finish);
                            break;
                    }

                    GenerateQuestion(false, blockInfo[numberShown]);
                    started = false;
                }
            }

            return;
        }

        // Before the begin button is pressed, and during the no-go pause, the answer buttons stay
        // disabled and nothing below runs. When MCP.isDebug is set, keys 1 to 5 act as the begin
        // button.
        if (!started)
        {
            consonantButtonGameObject.interactable = false;
            vowelButtonGameObject.interactable = false;
            oddButtonGameObject.interactable = false;
            evenButtonGameObject.interactable = false;

            if (MCP.isDebug)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Alpha2) ||
                    Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Alpha5))
                {
                    NextState();
                }
            }

            return;
        }

        // Boxes are hidden while a round is over. Otherwise they are shown, and the current
        // trial's time grows by this frame's duration while numberShown is inside the array.
        if (RoundIsOver())
        {
            boxObjectOne.transform.GetChild(0).gameObject.SetActive(false);
            boxObjectTwo.transform.GetChild(0).gameObject.SetActive(false);
            boxObjectThree.transform.GetChild(0).gameObject.SetActive(false);
            boxObjectFour.transform.GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            boxObjectOne.transform.GetChild(0).gameObject.SetActive(true);
            boxObjectTwo.transform.GetChild(0).gameObject.SetActive(true);
            boxObjectThree.transform.GetChild(0).gameObject.SetActive(true);
            boxObjectFour.transform.GetChild(0).gameObject.SetActive(true);

            if (numberShown < timeTakenToAnswer.Length)
            {
                timeTakenToAnswer[numberShown] += Time.deltaTime;
            }

            // Borders take the current trial's colour on every active frame.
            boxObjectOne.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
            boxObjectTwo.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
            boxObjectThree.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
            boxObjectFour.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
        }

        scoreTally.text = "Score: " + score.ToString();
        // Shows numberShown + 1 out of 150, so practice trials count toward the same total.
        trialNumber.text = "Trial: " + (numberShown + 1).ToString() + "/" + 150.ToString();

        switch (gameMode)
        {
            case InsightState.Instructions:
                localCanvas.SetActive(false);
                break;
            case InsightState.Practice:
                {
                    localCanvas.SetActive(true);
                    requestText.gameObject.SetActive(true);

                    // Feedback refreshes only after an answer has set the flag. By then
                    // SelectAnswer has already advanced numberShown on a correct answer.
                    if (flagToChangeRequestText)
                    {
                        requestText.text = RetrieveTutorialModeText();
                        flagToChangeRequestText = false;
                    }

                    // At the end of practice the begin button stays visible and answers are
                    // blocked. Pressing it reaches NextState while started is still true, which
                    // moves to the main block.
                    if (RoundIsOver())
                    {
                        beginButtonObj.SetActive(true);
                        boxObjectOne.transform.GetChild(0).gameObject.SetActive(false);
                        boxObjectTwo.transform.GetChild(0).gameObject.SetActive(false);
                        boxObjectThree.transform.GetChild(0).gameObject.SetActive(false);
                        boxObjectFour.transform.GetChild(0).gameObject.SetActive(false);
                        consonantButtonGameObject.interactable = false;
                        vowelButtonGameObject.interactable = false;
                        oddButtonGameObject.interactable = false;
                        evenButtonGameObject.interactable = false;

                        if (MCP.isDebug)
                        {
                            if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Alpha2) ||
                                Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Alpha5))
                            {
                                NextState();
                            }
                        }
                    }
                    else
                    {
                        boxObjectOne.transform.GetChild(0).gameObject.SetActive(true);
                        boxObjectTwo.transform.GetChild(0).gameObject.SetActive(true);
                        boxObjectThree.transform.GetChild(0).gameObject.SetActive(true);
                        boxObjectFour.transform.GetChild(0).gameObject.SetActive(true);

                        // The debug keys map 1 to 5 onto V, C, E, O and NG.
                        if (MCP.isDebug)
                        {
                            if (Input.GetKeyDown(KeyCode.Alpha1))
                            {
                                SelectAnswer("V");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha2))
                            {
                                SelectAnswer("C");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha3))
                            {
                                SelectAnswer("E");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha4))
                            {
                                SelectAnswer("O");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha5))
                            {
                                SelectAnswer("NG");
                            }
                        }
                    }
                    break;
                }

            case InsightState.MainAssessment:
                {
                    // Unity objects convert to bool, so this is a null check on the manager.
                    if (InsightManager.Instance)
                    {
                        InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment01_mainassessment_title"));
                    }
                    if (RoundIsOver())
                    {
                        consonantButtonGameObject.interactable = false;
                        vowelButtonGameObject.interactable = false;
                        oddButtonGameObject.interactable = false;
                        evenButtonGameObject.interactable = false;

                        boxObjectOne.transform.GetChild(0).gameObject.SetActive(false);
                        boxObjectTwo.transform.GetChild(0).gameObject.SetActive(false);
                        boxObjectThree.transform.GetChild(0).gameObject.SetActive(false);
                        boxObjectFour.transform.GetChild(0).gameObject.SetActive(false);

                        // The first over-frame without noGoStarted only sets that flag. Once it is
                        // set, the end of the main block calls NextState through the
                        // nextStateCalled guard, though debug keys can still call NextState again.
                        if (!noGoStarted)
                        {
                            noGoStarted = true;
                        }
                        else if (!nextStateCalled)
                        {
                            nextStateCalled = true;
                            NextState();
                        }
                        
                        if (MCP.isDebug)
                        {
                            if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Alpha2) ||
                                Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Alpha5))
                            {
                                NextState();
                            }
                        }
                    }
                    else
                    {
                        if (MCP.isDebug)
                        {
                            if (Input.GetKeyDown(KeyCode.Alpha1))
                            {
                                SelectAnswer("V");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha2))
                            {
                                SelectAnswer("C");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha3))
                            {
                                SelectAnswer("E");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha4))
                            {
                                SelectAnswer("O");
                            }

                            if (Input.GetKeyDown(KeyCode.Alpha5))
                            {
                                SelectAnswer("NG");
                            }
                        }
                    }
                    localCanvas.SetActive(true);

                    requestText.gameObject.SetActive(false);

                    break;
                }

            case InsightState.Finish:
                break;
        }

        if (flagToChangeQuestion) // Set one frame of delay for color to properly get applied to the four blocks
        {
            // Uses numberShown as already advanced by SelectAnswer, so the next trial is built. A
            // box click reaches this point with numberShown unchanged and rebuilds the same trial.
            GenerateQuestion(false, blockInfo[numberShown]);
            flagToChangeQuestion = false;
        }

        // Main-block timer. When the five seconds set by GenerateQuestion run out, an "NG"
        // response is recorded, which is correct only on no-go trials. Practice has no timer, so a
        // practice trial waits until it is answered right.
        if (RoundIsOver())
        {
            boxObjectOne.transform.GetChild(0).gameObject.SetActive(false);
            boxObjectTwo.transform.GetChild(0).gameObject.SetActive(false);
            boxObjectThree.transform.GetChild(0).gameObject.SetActive(false);
            boxObjectFour.transform.GetChild(0).gameObject.SetActive(false);
        }
        else if (gameMode == InsightState.MainAssessment)
        {
            if (timeRemaining > 0)
            {
                timeRemaining -= Time.deltaTime;
            }
            else
            {
                SelectAnswer("NG");
            }
        }

        // Holds the borders at colourList[0] while the pause before the no-go phase is pending.
        if (!noGoStarted && (numberShown - practiceNumberToShow) == numberBeforeBorderIsAdded)
        {
            boxObjectOne.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
            boxObjectTwo.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
            boxObjectThree.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
            boxObjectFour.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
        }
    }

    // Handles answer selection logic and data capturing
    public void SelectAnswer(string _answer)
    {
    SoundManager
            .Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // V and C check boxes one and two; E and O check boxes three and four. CheckSelectedAnswer
        // finds which box of the pair holds the stimulus. Example: with "K7" in box three,
        // pressing "O" finds box three filled and the digit odd, so the answer is correct.
        bool correct = false;
        switch (_answer.ToUpper())
        {
            case "V":
                correct = CheckSelectedAnswer(boxObjectOne, blockAnswer.isVowel, boxObjectTwo, blockAnswer.isVowel);
                break;
            case "C":
                correct = CheckSelectedAnswer(boxObjectOne, !blockAnswer.isVowel, boxObjectTwo, !blockAnswer.isVowel);
                break;
            case "O":
                correct = CheckSelectedAnswer(boxObjectThree, !blockAnswer.isEven, boxObjectFour, !blockAnswer.isEven);
                break;
            case "E":
                correct = CheckSelectedAnswer(boxObjectThree, blockAnswer.isEven, boxObjectFour, blockAnswer.isEven);
                break;
            case "NG":
                lastAnswerState = LastAnswerState.TimerExpired;
                flagToChangeRequestText = true;
                correct = !selectionAllowed;
                break;
        }

        // Practice records only correct answers, while the main block records every answer. A
        // practice miss neither changes the score nor adds a row.
        if (correct)
        {
            score++;
            GenerateCaptureData(true, _answer.ToUpper());
        }
        else if (gameMode == InsightState.MainAssessment)
        {
            score--;
            GenerateCaptureData(false, _answer.ToUpper());
        }

        // In practice a wrong answer keeps the same trial until it is answered right. In the main
        // block every response, timeouts included, moves on.
        if (gameMode == InsightState.Practice)
        {
            if (correct)
            {
                numberShown++;
                flagToChangeQuestion = true; // Rather than local change, set it to wait a frame
            }
        }
        else
        {
            numberShown++;
            flagToChangeQuestion = true; // Rather than local change, set it to wait a frame
        }
    }

    // Sets up the buttons to enable logic and sound when clicked upon
    void SetupButtons()
    {
        // Clicking a box rebuilds the trial at the current numberShown without scoring, which also
        // resets its timer to five seconds.
        boxObjectOne.GetComponent<Button>().onClick.AddListener(() => // Alt method button click - 1 frame delay to check it, rather than immediate change
        {
            flagToChangeQuestion = true;
        });
        boxObjectTwo.GetComponent<Button>().onClick.AddListener(() =>
        {
            flagToChangeQuestion = true;
        });
        boxObjectThree.GetComponent<Button>().onClick.AddListener(() =>
        {
            flagToChangeQuestion = true;
        });
        boxObjectFour.GetComponent<Button>().onClick.AddListener(() =>
        {
            flagToChangeQuestion = true;
        });

        // The four answer buttons route to SelectAnswer. None of them gives "NG", which comes only
        // from the timer or debug key 5.
        vowelButtonGameObject.onClick.AddListener(() =>
        {
            SelectAnswer("V");
        });
        consonantButtonGameObject.onClick.AddListener(() =>
        {
            SelectAnswer("C");
        });
        oddButtonGameObject.onClick.AddListener(() =>
        {
            SelectAnswer("O");
        });
        evenButtonGameObject.onClick.AddListener(() =>
        {
            SelectAnswer("E");
        });
    }

    // Used to randomly or sequence through the information on the questions based on the boolean check
    void GenerateQuestion(bool isRandom = true, BlockInfo activeInfo = null)
    {
        blockAnswer = null;

        // A null info or isRandom set to true draws a random trial. Every call in this class
        // passes false with a blockInfo entry.
        if (isRandom || activeInfo == null)
        {
            blockAnswer = RandomValueGenerator();
        }
        else
        {
            blockAnswer = new BlockData(activeInfo.stimulus[0].ToString(), activeInfo.stimulus[1].ToString(), activeInfo.position, activeInfo.border);
        }

        activeBlock = blockAnswer.blockPos;

        List<GameObject> boxes = new List<GameObject>();
        boxes.Add(boxObjectOne);
        boxes.Add(boxObjectTwo);
        boxes.Add(boxObjectThree);
        boxes.Add(boxObjectFour);

        // All four boxes are blanked and only the stimulus box gets text. CheckSelectedAnswer
        // relies on this non-empty Answer text to tell which box holds the stimulus.
        boxObjectOne.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
        boxObjectTwo.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
        boxObjectThree.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
        boxObjectFour.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;

        boxes[activeBlock].transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = blockAnswer.displayedCharacters;
        selectionAllowed = blockAnswer.isActive;
        // Gives five seconds to respond; Update counts this down only in the main block and only
        // while started is true.
        timeRemaining = 5;

        // While the pause before the no-go phase is pending, the new stimulus text is cleared and
        // the borders are set to colourList[0].
        if (!noGoStarted && (numberShown - practiceNumberToShow) == numberBeforeBorderIsAdded)
        {
            boxObjectOne.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
            boxObjectTwo.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
            boxObjectThree.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;
            boxObjectFour.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text = string.Empty;

            boxObjectOne.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
            boxObjectTwo.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
            boxObjectThree.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
            boxObjectFour.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
        }
    }

    // Randomly generates access to an alphanumeric string
    BlockData RandomValueGenerator()
    {
        // Integer Random.Range excludes its upper bound. This gives letter index 0 to 25, digit 0
        // to 9, position 1 to 4 and colour 1 to 5, so colour 1 (a no-go trial) comes up about one
        // time in five.
        string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        string numbers = "0123456789";

        return new BlockData(letters[Random.Range(0, letters.Length)].ToString(), numbers[Random.Range(0, numbers.Length)].ToString(), Random.Range(1, 5).ToString(), Random.Range(1, 6).ToString());
    }

    // Compares the answer with the given query and the stimulus given
    bool CheckSelectedAnswer(GameObject obj1, bool valueCheck1, GameObject obj2, bool valueCheck2)
    {
        // Sets the feedback flag on every press. It returns true only if the stimulus is in obj1
        // or obj2, the trial is not no-go, and the matching valueCheck holds; obj1 is tested
        // first.
        flagToChangeRequestText = true;
        if (obj1.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text != string.Empty && selectionAllowed)
        {
            if (valueCheck1)
            {
                lastAnswerState = LastAnswerState.CorrectAnswer;
                return true;
            }
            else
            {
                lastAnswerState = LastAnswerState.CorrectValue;
                return false;
            }
        }

        if (obj2.transform.Find("Answer").GetComponent<TextMeshProUGUI>().text != string.Empty && selectionAllowed)
        {
            if (valueCheck2)
            {
                lastAnswerState = LastAnswerState.CorrectAnswer;
                return true;
            }
            else
            {
                lastAnswerState = LastAnswerState.CorrectValue;
                return false;
            }
        }

        // Reached when neither box of the pair holds the stimulus, or when the trial is no-go.
        lastAnswerState = LastAnswerState.IncorrectAnswer;
        return false;
    }

    // The text to retrieve the corret answer based on the block information given
    string GetCorrectAnswer(BlockData data)
    {
        // Uses the same box split as GetCorrectAnswerString, but returns localised text for the
        // feedback message.
        if(data.blockPos <= 1)
        {
            if(data.isVowel)
            {
                return MCP.Text("insight_assessment01_answer01");
            }

            return MCP.Text("insight_assessment01_answer02");
        }
        else
        {
            if(data.isEven)
            {
                return MCP.Text("insight_assessment01_answer03");
            }

            return MCP.Text("insight_assessment01_answer04");
        }
    }

    // Retrieves localised tutorial text based on the lastest question answered
    string RetrieveTutorialModeText()
    {
        switch (lastAnswerState)
        {
            default:
                return "Unknown Result. Please bug me :)";
            case LastAnswerState.NoAnswer:
                return string.Empty;
            case LastAnswerState.CorrectAnswer:
                // SelectAnswer has already advanced numberShown, so 30 here means the last
                // practice trial was just answered right.
                if ((numberShown) == practiceNumberToShow)
                {
                    return MCP.Text("insight_assessment01_practice01_correct_sidebaraction");
                }

                return MCP.Text("insight_assessment01_practice01_correct01_sidebaraction");
            case LastAnswerState.CorrectValue:
                // Every wrong outcome uses one message, with X replaced by the right category.
                // blockAnswer is still the trial just answered, because Update refreshes this text
                // before it builds the next trial.
                return MCP.Text("insight_assessment01_practice01_incorrect_sidebaraction").Replace("X", GetCorrectAnswer(blockAnswer));
            case LastAnswerState.IncorrectAnswer:
                return MCP.Text("insight_assessment01_practice01_incorrect_sidebaraction").Replace("X", GetCorrectAnswer(blockAnswer));
            case LastAnswerState.TimerExpired:
                return MCP.Text("insight_assessment01_practice01_incorrect_sidebaraction").Replace("X", GetCorrectAnswer(blockAnswer));
        }
    }

    // Begins the practice stage based on the UI button call
    public void BeginPractice()
    {
        // Starts or restarts practice. It enables the answer buttons, hides the begin button and
        // re-arms the end-of-practice pulse.
        started = true;
        string practiceText = MCP.Text("insight_assessment01_practice01_sidebartext");
        instructionTextObj.text = practiceText;

        consonantButtonGameObject.interactable = true;
        vowelButtonGameObject.interactable = true;
        oddButtonGameObject.interactable = true;
        evenButtonGameObject.interactable = true;

        beginButtonObj.SetActive(false);
        pulsedAfterPractice = false;
    }

    // Controls the next state seen the next button is clicked
    public void NextState()
    {
        // With started false, the begin button starts or resumes a phase without changing
        // gameMode. With started true, it advances gameMode.
        if (!started)
        {
            SoundManager
            .Instance.PlaySound(SoundManager.buttonClick, "sfx");
            localCanvas.SetActive(true);

            if (!noGoStarted && (numberShown - practiceNumberToShow) == numberBeforeBorderIsAdded)
            {
                boxObjectOne.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
                boxObjectTwo.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
                boxObjectThree.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
                boxObjectFour.transform.parent.GetComponent<Image>().color = blockAnswer.colourList[0];
            }

            if (gameMode == InsightState.Practice)
            {
                BeginPractice();
                return;
            }
            else if (gameMode == InsightState.MainAssessment)
            {
                // Resumes the main block, both at its first start from screen 5 and after the
                // no-go pause, and restores the current trial's border colour.
                started = true;
                beginButtonObj.SetActive(false);

                if (blockAnswer != null)
                {
                    boxObjectOne.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
                    boxObjectTwo.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
                    boxObjectThree.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
                    boxObjectFour.transform.parent.GetComponent<Image>().color = blockAnswer.currentColour;
                }

                consonantButtonGameObject.interactable = true;
                vowelButtonGameObject.interactable = true;
                oddButtonGameObject.interactable = true;
                evenButtonGameObject.interactable = true;

                return;
            }
        }

        // Phase changes: Instructions goes to Practice, Practice goes to the main block starting
        // at blockInfo[30], and the end of the main block uploads captureData.
        consonantButtonGameObject.interactable = true;
        vowelButtonGameObject.interactable = true;
        oddButtonGameObject.interactable = true;
        evenButtonGameObject.interactable = true;

        switch (gameMode)
        {
            default:
                break;
            case InsightState.Instructions:
                {
                    gameMode = InsightState.Practice;
                    break;
                }
            case InsightState.Practice:
                {
                    localCanvas.SetActive(true);
                    gameMode = InsightState.MainAssessment;
                    if (Camera.main != null)
                    {
                        if (InsightManager.Instance)
                        {
                            InsightManager.Instance.NextScreen(false);
                        }
                    }
                    // numberShown is 30 after practice, so this builds the first main trial.
                    // started remains true, so the main block runs at once.
                    GenerateQuestion(false, blockInfo[numberShown]);
                    beginButtonObj.SetActive(false);
                    break;
                }
            case InsightState.MainAssessment:
                {
                    localCanvas.SetActive(true);
                    // Serialised on every call, but postedJson stops repeated calls from uploading
                    // twice in a logged-in session.
                    string json = JsonMapper.ToJson(captureData);

                    if (MCP.userInfo != null)
                    {
                        if (!postedJson)
                        {
                            if(MCP.isDebug)
                            {
                                Debug.Log("Json: " + json);
                            }

                            InsightManager.Instance.loadingPanelObj.SetActive(true);

                            StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed,
                                1, json));
                            postedJson = true;
                        }
                    }
                    else
                    {
                        PostInsightDataSuccess();
                    }
                    break;
                }
            case InsightState.Finish:
                {
                    vowelButtonGameObject.interactable = false;
                    consonantButtonGameObject.interactable = false;
                    evenButtonGameObject.interactable = false;
                    oddButtonGameObject.interactable = false;
                    break;
                }
        }
    }

    // Assigns the state of the attention assessment, such as practice or mai assessment
    public void SetState(InsightState _mode)
    {
        // Sets the phase along with its audio. Practice plays its instruction when InsightManager
        // exists and hides the begin button; the main block stops instruction audio. Other phases
        // only store the value.
        Debug.Log("Setting state " + _mode);
        gameMode = _mode;

        switch (gameMode)
        {
            case InsightState.Practice:
                if (InsightManager.Instance != null)
                {
                    InsightManager.Instance.PlayAudioInstruction("attentionPractice1");
                }
                localCanvas.SetActive(true);
                beginButtonObj.SetActive(false);
                break;
            case InsightState.MainAssessment:
                InsightManager.Instance.StopAudioInstructions();
                localCanvas.SetActive(true);
                break;
        }
    }

    // Calculates the information regarding the results of the user
    private void GetResultsData(out int correctAnswers, out int maxCorrectAnswers, out float responceTime,
        out float switchingTime, out int controllingAnswers, out int maxControllingAnswers)
    {
        // Scores main-block rows only. responceTime is the mean time over all main rows.
        // switchingTime is the mean time of correct rows whose stimulusType differs from the
        // previous main row, minus the mean of correct rows that match it. The first main row
        // counts as a switch, since the previous type starts empty.
        correctAnswers = 0;
        maxCorrectAnswers = 0;
        responceTime = 0;
        controllingAnswers = 0;
        maxControllingAnswers = 0;
        switchingTime = 0;

        int switchCounter = 0;
        float correctedTimeCounter = 0;
        int correctedCounter = 0;
        string currentStimType = string.Empty;

        for (int i = 0; i < captureData.Count; i++)
        {
            if (captureData[i].isPractice == "0")
            {
                maxCorrectAnswers = maxCorrectAnswers + 1;

                if (captureData[i].stimulusType == "NG")
                {
                    maxControllingAnswers = maxControllingAnswers + 1;
                }

                float time = 0;
                float.TryParse(captureData[i].responceTime, out time);

                if (captureData[i].isCorrect == "1")
                {
                    correctAnswers = correctAnswers + 1;

                    if (captureData[i].stimulusType == "NG")
                    {
                        controllingAnswers = controllingAnswers + 1;
                    }

                    // Example: correct rows L 1.0 s, L 0.8 s and N 1.2 s give switches of 1.0 and
                    // 1.2 and one repeat of 0.8. switchingTime is then 2.2/2 - 0.8/1 = 0.3.
                    if (currentStimType == captureData[i].stimulusType)
                    {
                        correctedCounter++;
                        correctedTimeCounter += time;
                    }
                    else
                    {
                        switchCounter++;
                        switchingTime = switchingTime + time;
                    }
                }

                responceTime = responceTime + time;
                // The previous type is updated on every main row, wrong ones included.
                currentStimType = captureData[i].stimulusType;
            }

        }

        // These are float divisions. With no main rows, or with no switches or no repeats, they
        // give NaN or infinity rather than throwing.
        responceTime = responceTime / maxCorrectAnswers;
        switchingTime = (switchingTime / switchCounter) - (correctedTimeCounter / correctedCounter);
    }
    
    /// <summary>
    /// Hides the loading panel and moves InsightManager on, passing true only when its screen index
    /// is 4. It then unloads the AttentionAssessmentBaseGame scene.
    /// </summary>
    public void PostInsightDataSuccess() {
        InsightManager.Instance.loadingPanelObj.SetActive(false);
        InsightManager.Instance.NextScreen(
            InsightManager.Instance.currentScreenIndex == 4);
        SceneManager.UnloadSceneAsync("AttentionAssessmentBaseGame");
    }

    /// <summary>
    /// Restarts the upload from a retry count of 0 with the loading panel shown.
    /// </summary>
    public void RetryPostInsightData(int assessmentNumber, string json, Action success) {
        InsightManager.Instance.loadingPanelObj.SetActive(true);
        PostInsightDataFailed(0, assessmentNumber, json, success);
    }

    public void PostInsightDataFailed(int _retryNumber, int asssessmentNumber, string json, Action success) {
        // Once the count passed in exceeds 3, the manager's own failure handler takes over. Until
        // then, the upload is started again and the same count is passed on to PostInsightData.
        if (_retryNumber > 3) {
            InsightManager.Instance.loadingPanelObj.SetActive(false);
            InsightManager.Instance.PostInsightDataFailed(asssessmentNumber, json, success);
        }
        else {
            StartCoroutine(InsightManager.Instance.PostInsightData(success, PostInsightDataFailed,
                asssessmentNumber, json, _retryNumber));
        }
    }
    
    /// <summary>
    /// Fills and uploads captureData from canned answers instead of live play.
    /// </summary>
    public void SkipAllAssessment() {
      GenerateFakeData();
    }
}
