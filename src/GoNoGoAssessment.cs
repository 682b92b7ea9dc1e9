/*
 * Runs a dog, cat or no-go reaction task as a Unity component. Start loads the trial list from a
 * JSON text resource, caches one sprite per image and picks a phase from InsightManager's screen
 * index. After the begin button calls NextState or BeginPractice, Update drives each trial: it
 * times the answer, loads the next stimulus when flagToChangeQuestion is set and treats an expired
 * countdown as a withheld NG response. SelectAnswer scores button presses. numberShown is the
 * shared trial index into blockInfo and timeTakenToAnswer, with practice trials first and main
 * trials after them. After the main phase the captured rows are serialized and posted, with
 * retries on failure.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using LitJson;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.EventSystems;
public class GoNoGoAssessment : MonoBehaviour, IInsightAssessment {
   public GameObject localCanvas;
   public GameObject topImageObj;
   public Button dogButtonObj;
   public Button catButtonObj;
   public TextMeshProUGUI instructionTextObj;
   public TextMeshProUGUI requestText;
   public TextMeshProUGUI scoreTally;
   public TextMeshProUGUI trialNumber;
   public GameObject beginButtonObj;
   /// <summary>
   /// Sprites keyed by lowercased imageRef, filled once in Start so each distinct image is loaded
   /// from Resources only once.
   /// </summary>
   private Dictionary<string, Sprite> sprites;
   private Rect screenSize;
   /// <summary>
   /// The stimulus currently shown; GenerateQuestion replaces it, and scoring and practice feedback
   /// read it.
   /// </summary>
   private BlockData blockAnswer;
   /// <summary>
   /// Trial list deserialized from JSON in Start and read in order by numberShown, so indices 0 to
   /// practiceNumberToShow - 1 are practice trials and the rest are main trials.
   /// </summary>
   public List<BlockInfo> blockInfo;
   /// <summary>
   /// One row per recorded response, appended by GenerateCaptureData or GenerateFakeData and
   /// serialized whole when posting.
   /// </summary>
   public List<CaptureData> captureData;
   /// <summary>
   /// Outcome of the latest trial, which selects the practice feedback text in
   /// RetrieveTutorialModeText.
   /// </summary>
   private LastAnswerState lastAnswerState;
   /// <summary>
   /// Ensures the end of the main phase calls NextState from Update only once.
   /// </summary>
   private bool nextStateCalled = false;
   /// <summary>
   /// Keeps a second call from starting another upload of the same results.
   /// </summary>
   private bool postedJson = false;
   /// <summary>
   /// Mirrors blockAnswer.isActive; false means the shown image is a no-go stimulus, for which
   /// CheckSelectedAnswer treats any button press as wrong.
   /// </summary>
   private bool selectionAllowed = false;
   /// <summary>
   /// Set when an answer or timeout finishes a trial; Update consumes it by loading
   /// blockInfo[numberShown] and clearing it.
   /// </summary>
   private bool flagToChangeQuestion;
   /// <summary>
   /// False while waiting for the begin button; Update only times and scores trials when it is
   /// true.
   /// </summary>
   private bool started;
   /// <summary>
   /// Makes the end of the main phase wait one extra Update after RoundIsOver first turns true
   /// before NextState is called.
   /// </summary>
   private bool noGoStarted = false;
   /// <summary>
   /// While false, Update polls each frame until Camera.main and InsightManager.Instance both exist
   /// and then runs the manager setup.
   /// </summary>
   private bool cameraLoaded = false;
   /// <summary>
   /// Seconds left on the current trial's countdown; GenerateQuestion and a wrong practice answer
   /// reset it to 5.
   /// </summary>
   private float timeRemaining;
   /// <summary>
   /// Per-trial response time in seconds, indexed by numberShown.
   /// </summary>
   private float[] timeTakenToAnswer;
   /// <summary>
   /// Index of the current trial into blockInfo, which is also the count of trials finished so far
   /// across both phases.
   /// </summary>
   int numberShown = 0;
   int score = 0;
   List<string> instructionList;
   private SolriVioUtility.InsightState internalState;
   public Sprite invisiSprite;
   public const bool testGenerateTestData = true;
   private List<TestData> testData;
   public const string goNoGoAssessmentFilePath = "Insight_Assets/Text/GoNoGoAssessment V1.5";
   /// <summary>
   /// RoundIsOver compares numberShown against these two counts: practice ends once 12 trials have
   /// been shown, and the main phase ends once 80 more have been shown, when numberShown reaches
   /// 92.
   /// </summary>
   public const int practiceNumberToShow = 12;
   private const int mainNumberToShow = 80;
   /// <summary>
   /// Describes one shown stimulus: the expected answer type, the dog flag and whether a button
   /// press is allowed.
   /// </summary>
   public class BlockData {
      public enum AnswerType {
         Dog,
         Cat,
         NG
      }
      public AnswerType answer;
      public bool isDog;
      public bool isActive;
      public string searchType;
      public string displayedCharacters;
      public BlockData(AnswerType _answer, bool _isDog, string imageRef) {
         answer = _answer;
         isDog = _isDog;
         // isActive is false only when imageRef is exactly "BlackCat"; this comparison is
         // case-sensitive, unlike the lowercased sprite keys.
         isActive = imageRef == "BlackCat" ? false : true;
      }
   }
   /// <summary>
   /// One trial as read from the JSON file; isDog is a string and counts as true only when it
   /// equals "1".
   /// </summary>
   public class BlockInfo {
      public string stimulus; 
      public string isDog;
      public string imageRef;
   }
   /// <summary>
   /// One result row; every field is a string so the list serializes directly, with flags stored as
   /// "1" or "0".
   /// </summary>
   public class CaptureData {
      public string trialNumber;
      public string isPractice;
      public string stimulus;
      public string stimulusType;
      public string stimulusPosition;
      public string correctAnswer;
      public string givenAnswer;
      public string isCorrect;
      public string responceTime;
   }
   private enum LastAnswerState {
      NoAnswer,
      CorrectAnswer,
      CorrectValue,
      IncorrectAnswer,
      TimerExpired
   }
   /// <summary>
   /// Seeds Unity's random generator with a fixed value so Random.Range returns the same sequence
   /// on every run, resets the counters, sets up the manager's text when it is available, then
   /// loads the trial list and sprites.
   /// </summary>
   void Start() {
      UnityEngine.Random.InitState(12345);
      localCanvas.AddComponent<MainCameraSetter>();
      score = 0;
      numberShown = 0;
      timeRemaining = 0;
      lastAnswerState = LastAnswerState.NoAnswer;
      flagToChangeQuestion = false;
      // Sized for every trial of both phases because it is indexed by numberShown, which keeps
      // counting from practice into the main phase.
      timeTakenToAnswer = new float[mainNumberToShow + practiceNumberToShow];
      screenSize = new Rect(0, 0, 1024, 576);
      captureData = new List<CaptureData>();
      instructionList = new List<string>() {
         MCP.Text("insight_assessment09_instruction01_sidebartext"),
         MCP.Text("insight_assessment09_instruction02_sidebartext")
      };
      string sidebarText = MCP.Text("insight_assessment09_practice01_sidebartext");
      instructionTextObj.text = sidebarText;
      // With both a main camera and InsightManager present, the manager's screen index chooses the
      // phase; otherwise the else branch starts practice directly.
      if (Camera.main != null && InsightManager.Instance != null) {
         cameraLoaded = true;
         InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment09_instruction01_title"), instructionList, true);
         InsightManager.Instance.SetBrainSkills(
            false,
            false,
            true,
            MCP.Text("insight_assessment09_bookend01_sidebartext"),
            MCP.Text("insight_assessment09_instruction01_reference"),
            MCP.Text("insight_assessment09_instruction01_reference_popbody"),
            MCP.Text("insight_assessment09_instruction01_title"));
         InsightManager.Instance.SetLongTitleUnderline(false, false);
         InsightManager.Instance.practiceCanvas = localCanvas;
         InsightManager.Instance.mainCanvas = localCanvas;
         // Screens 0 to 3 show instructions, 4 starts practice at trial 0, 5 starts the main phase
         // at practiceNumberToShow so its indices follow the practice ones, and 6 finishes. The
         // begin button is re-activated after SetState because SetState(Practice) hides it.
         switch (InsightManager.Instance.currentScreenIndex) {
            case 0:
            SetState(SolriVioUtility.InsightState.Instructions);
            break;
            case 1:
            SetState(SolriVioUtility.InsightState.Instructions);
            break;
            case 2:
            SetState(SolriVioUtility.InsightState.Instructions);
            break;
            case 3:
            SetState(SolriVioUtility.InsightState.Instructions);
            break;
            case 4:
            SetState(SolriVioUtility.InsightState.Practice);
            numberShown = 0;
            beginButtonObj.SetActive(true);
            beginButtonObj.AddComponent<PulseUIElement>();
            break;
            case 5:
            SetState(SolriVioUtility.InsightState.MainAssessment);
            numberShown = practiceNumberToShow;
            beginButtonObj.SetActive(true);
            beginButtonObj.AddComponent<PulseUIElement>();
            break;
            case 6:
            SetState(SolriVioUtility.InsightState.Finish);
            break;
         }

         started = false;
      } else {
         // With a camera or user info present, cameraLoaded stays false so Update retries the
         // manager setup each frame; with neither, cameraLoaded is true and the task runs without
         // the manager.
         if (Camera.main != null || MCP.userInfo != null) {
            cameraLoaded = false;
         } else {
            cameraLoaded = true;
         }
         SetState(SolriVioUtility.InsightState.Practice);
         numberShown = 0;
         beginButtonObj.SetActive(true);
         beginButtonObj.AddComponent<PulseUIElement>();
      }

      TextAsset file = Resources.Load(goNoGoAssessmentFilePath) as TextAsset;
      // Deserialized in file order, and that order is the trial order.
      blockInfo = JsonMapper.ToObject<List<BlockInfo>>(file.text);
      sprites = new Dictionary<string, Sprite>();
      for (int i = 0; i < blockInfo.Count; i++) {
         // Keys are lowercased and added once, so repeated imageRefs share one loaded sprite; the
         // Resources path also uses the lowercased name.
         if (!sprites.ContainsKey(blockInfo[i].imageRef.ToLower())) {
            Sprite image = Resources.Load<Sprite>("Insight_Assets/GoNoGo/InsightImages/" + blockInfo[i].imageRef.ToLower());
            sprites.Add(blockInfo[i].imageRef.ToLower(), image);
         }
      }
      // The buttons stay disabled until BeginPractice or NextState enables them.
      dogButtonObj.interactable = false;
      catButtonObj.interactable = false;
   }

   /// <summary>
   /// Practice ends once 12 trials are shown. The main phase subtracts the practice count first, so
   /// it returns true when numberShown is 92 (92 - 12 = 80). Any other state returns false.
   /// </summary>
   private bool RoundIsOver() {
      switch (internalState) {
         case SolriVioUtility.InsightState.Practice:
         if (numberShown >= practiceNumberToShow) {
            return true;
         }
         break;
         case SolriVioUtility.InsightState.MainAssessment:
         if (numberShown - practiceNumberToShow >= mainNumberToShow) {
            return true;
         }
         break;
      }
      return false;
   }

   /// <summary>
   /// Must run before numberShown is incremented, because the response time and trial number are
   /// read from the current index; trialNumber is 1-based, so index 0 is recorded as "1".
   /// </summary>
   private void GenerateCaptureData(bool _isCorrect, string _givenAnswer) {
      CaptureData data = new CaptureData {
         givenAnswer = _givenAnswer,
         correctAnswer = blockAnswer.answer.ToString(),
         isCorrect = _isCorrect ? "1" : "0",
         isPractice = (internalState == SolriVioUtility.InsightState.Practice) ? "1" : "0",
         responceTime = timeTakenToAnswer[numberShown].ToString(),
         stimulus = blockAnswer.displayedCharacters,
         stimulusPosition = string.Empty,
         stimulusType = blockAnswer.answer.ToString(),
         trialNumber = (numberShown + 1).ToString()
      };
      captureData.Add(data);
   }

   /// <summary>
   /// Besides logging, only Practice and MainAssessment have side effects here; both set started to
   /// false, so trials stay paused until NextState or BeginPractice runs.
   /// </summary>
   private void SetState(SolriVioUtility.InsightState state) {
      Debug.Log("Setting state " + state.ToString());
      internalState = state;
      switch (internalState) {
         case SolriVioUtility.InsightState.Practice:
         if (InsightManager.Instance != null) {
            InsightManager.Instance.PlayAudioInstruction("gonogoPractice1");
         }
         started = false;      
         localCanvas.SetActive(true);
         beginButtonObj.SetActive(false);
         break;
         case SolriVioUtility.InsightState.MainAssessment:
         if (InsightManager.Instance != null) {
            InsightManager.Instance.StopAudioInstructions();
         }
         started = false;
         localCanvas.SetActive(true);
         break;
      }
   }

   /// <summary>
   /// Upper-cases the text before matching, so "ng" gives NG; any string other than dog, cat or ng
   /// maps to Dog.
   /// </summary>
   private BlockData.AnswerType GetAnswerFromString(string _answer) {
      switch (_answer.ToUpper()) {
         case "DOG":
         return BlockData.AnswerType.Dog;
         case "CAT":
         return BlockData.AnswerType.Cat;
         case "NG":
         return BlockData.AnswerType.NG;

         default:
         return BlockData.AnswerType.Dog;
      }
   }

   /// <summary>
   /// Random.Range with int arguments excludes the upper bound, so the switch sees 1, 2 or 3, each
   /// equally likely; the image index is drawn independently of the answer, so a Cat answer can
   /// come with any image.
   /// </summary>
   BlockData RandomValueGenerator() {
      BlockData.AnswerType answer = BlockData.AnswerType.Dog;
      bool _isDog = true;
      switch (UnityEngine.Random.Range(1, 4)) {
         case 1:
         _isDog = true;
         break;
         case 2:
         answer = BlockData.AnswerType.Cat;
         _isDog = false;
         break;
         case 3:
         answer = BlockData.AnswerType.NG;
         _isDog = false;
         break;
      }
      int imageIndex = UnityEngine.Random.Range(0, blockInfo.Count);
      return new BlockData(answer, _isDog, blockInfo[imageIndex].imageRef);
   }

   /// <summary>
   /// Builds blockAnswer from the given trial, or randomly when asked, shows its sprite at a fixed
   /// 120 by 120 size and restarts the 5-second countdown.
   /// </summary>
   void GenerateQuestion(bool _isRandom, BlockInfo _blockInfo) {
      blockAnswer = null;

      Vector2 size;

      if (_isRandom || _blockInfo == null) {
         blockAnswer = RandomValueGenerator();
      } else {
         BlockData.AnswerType answer = GetAnswerFromString(_blockInfo.stimulus);
         blockAnswer = new BlockData(answer, _blockInfo.isDog == "1", _blockInfo.imageRef);
      }

      size = new Vector2(120, 120);
      Sprite s= invisiSprite;
      sprites.TryGetValue(_blockInfo.imageRef.ToLower(), out s);
      topImageObj.GetComponent<RectTransform>().sizeDelta = size;
      topImageObj.GetComponent<Image>().sprite = s;

      // A no-go image turns selection off, which changes how Update's countdown and
      // CheckSelectedAnswer treat the trial.
      selectionAllowed = blockAnswer.isActive;
      timeRemaining = 5;
      RoundIsOver();
   }

   /// <summary>
   /// Each frame either finishes the deferred manager setup or, once started, runs the trial loop
   /// in order: time accumulation, text refresh, phase checks, loading the next stimulus, then the
   /// countdown.
   /// </summary>
   void Update() {
      if (!cameraLoaded) {
         if (Camera.main != null && InsightManager.Instance != null) {
            cameraLoaded = true;
            InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment09_instruction01_title"), instructionList, true);
            InsightManager.Instance.SetBrainSkills(
               false,
               false,
               true,
               MCP.Text("insight_assessment09_bookend01_sidebartext"),
               MCP.Text("insight_assessment09_instruction01_reference"),
               MCP.Text("insight_assessment09_instruction01_reference_popbody"),
               MCP.Text("insight_assessment09_instruction01_title"));
            InsightManager.Instance.SetLongTitleUnderline(false, false);
            InsightManager.Instance.practiceCanvas = localCanvas;
            InsightManager.Instance.mainCanvas = localCanvas;
            switch (InsightManager.Instance.currentScreenIndex) {
               case 0:
               SetState(SolriVioUtility.InsightState.Instructions);
               break;
               case 1:
               SetState(SolriVioUtility.InsightState.Instructions);
               break;
               case 2:
               SetState(SolriVioUtility.InsightState.Instructions);
               break;
               case 3:
               SetState(SolriVioUtility.InsightState.Instructions);
               break;
               case 4:
               SetState(SolriVioUtility.InsightState.Practice);
               numberShown = 0;
               beginButtonObj.SetActive(true);
               beginButtonObj.AddComponent<PulseUIElement>();
               break;
               case 5:
               SetState(SolriVioUtility.InsightState.MainAssessment);
               numberShown = practiceNumberToShow;
               beginButtonObj.SetActive(true);
               beginButtonObj.AddComponent<PulseUIElement>();
               break;
               case 6:
               SetState(SolriVioUtility.InsightState.Finish);
               break;
            }

            started = false;
         }
      } else {
         if (!started) {
            dogButtonObj.interactable = false;
            catButtonObj.interactable = false;
            if (MCP.isDebug && Input.GetKeyDown(KeyCode.Space)) {
               NextState();
            }
         } else {

            // Adds this frame's time to the current trial; the length check keeps any index of 92
            // or more from being written.
            if (!RoundIsOver() && numberShown < timeTakenToAnswer.Length) {
               timeTakenToAnswer[numberShown] += Time.deltaTime;
            }

            scoreTally.text = "Score: " + score;
            trialNumber.text = "Trial: " + (numberShown + 1) + "/" + 92;

            switch (internalState) {
               case SolriVioUtility.InsightState.Instructions:
               localCanvas.SetActive(false);
               break;
               case SolriVioUtility.InsightState.Practice:
               localCanvas.SetActive(true);
               requestText.gameObject.SetActive(true);
               requestText.text = RetrieveTutorialModeText();
               // When practice ends, the image is hidden and the state switches to MainAssessment
               // in the same frame; the flagToChangeQuestion block below then already loads the
               // first main stimulus, which BeginPractice later shows again.
               if (RoundIsOver()) {
                  beginButtonObj.SetActive(true);
                  beginButtonObj.AddComponent<PulseUIElement>();
                  dogButtonObj.interactable = false;
                  catButtonObj.interactable = false;
                  topImageObj.GetComponent<Image>().enabled = false;
                  SetState(SolriVioUtility.InsightState.MainAssessment);
               }

               break;
               case SolriVioUtility.InsightState.MainAssessment:
               if (InsightManager.Instance != null) {
                  InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment09_instruction01_title"));
               }

               // The first frame in which RoundIsOver is true only sets noGoStarted; the next
               // frame calls NextState once, which uploads the results.
               if (RoundIsOver()) {
                  dogButtonObj.interactable = false;
                  catButtonObj.interactable = false;
                  if (!noGoStarted) {
                     noGoStarted = true;
                  } else {
                     if (!nextStateCalled) {
                        nextStateCalled = true;
                        NextState();
                     }
                  }
               }

               localCanvas.SetActive(true);
               requestText.gameObject.SetActive(false);
               break;
               case SolriVioUtility.InsightState.Finish:
               break;
            }
            // This runs before the countdown check, so a newly loaded trial has timeRemaining
            // reset to 5 before it can be read as expired.
            if (flagToChangeQuestion) {
               GenerateQuestion(false, blockInfo[numberShown]);
               flagToChangeQuestion = false;
            }

            if (!RoundIsOver()) {
               // In practice the countdown only runs on a no-go image; on other images it holds
               // its value and the trial waits for a correct press.
               if (internalState == SolriVioUtility.InsightState.Practice) {
                  if (timeRemaining > 0) {
                     if (!selectionAllowed) {
                        timeRemaining -= Time.deltaTime;
                     }
                  } else {
                     SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
                     lastAnswerState = LastAnswerState.TimerExpired;
                     flagToChangeQuestion = true;
                     if (!selectionAllowed) {
                        score++;
                        GenerateCaptureData(true, BlockData.AnswerType.NG.ToString());
                        lastAnswerState = LastAnswerState.CorrectAnswer;
                     } else {
                        score--;
                        GenerateCaptureData(false, BlockData.AnswerType.NG.ToString());
                     }
                     numberShown++;
                     // Once past the last trial in blockInfo, no further stimulus is loaded.
                     if (numberShown >= (blockInfo.Count)) {
                        UnityEngine.Debug.LogWarning("FINSHED");
                        flagToChangeQuestion = false;
                     }
                  }
               } else if (internalState == SolriVioUtility.InsightState.MainAssessment) {
                  // In the main phase the countdown runs on every image, so an unanswered dog or
                  // cat image times out after 5 seconds and is recorded as wrong.
                  if (timeRemaining > 0) {
                     timeRemaining -= Time.deltaTime;
                  } else {
                     SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
                     lastAnswerState = LastAnswerState.TimerExpired;
                     flagToChangeQuestion = true;
                     if (!selectionAllowed) {
                        score++;
                        GenerateCaptureData(true, BlockData.AnswerType.NG.ToString());
                     } else {
                        score--;
                        GenerateCaptureData(false, BlockData.AnswerType.NG.ToString());
                     }

                     numberShown++;
                     if (numberShown >= (blockInfo.Count)) {
                        UnityEngine.Debug.LogWarning("FINSHED");
                        flagToChangeQuestion = false;
                     }

                  }
               }
            }

            // Debug shortcuts: keys 1 and 2 answer Dog and Cat, and key 3 forces the current
            // countdown to expire.
            if (MCP.isDebug) {
               if (Input.GetKeyDown(KeyCode.Alpha1)) {
                  SelectAnswer("Dog");
               }

               if (Input.GetKeyDown(KeyCode.Alpha2)) {
                  SelectAnswer("Cat");
               }

               if (Input.GetKeyDown(KeyCode.Alpha3)) {
                  timeRemaining = -1;
               }
            }
         }
      }
   }

   /// <summary>
   /// Compares against the stimulus text of blockInfo[numberShown], not blockAnswer. Returns true
   /// only when selection is allowed and the two match, so any press on a no-go image is false; on
   /// every false return lastAnswerState ends as IncorrectAnswer.
   /// </summary>
   private bool CheckSelectedAnswer(BlockData.AnswerType _answer) {
      if (selectionAllowed) {
         if (GetAnswerFromString(blockInfo[numberShown].stimulus) == _answer) {
            if (internalState == SolriVioUtility.InsightState.Practice) {
               lastAnswerState = LastAnswerState.CorrectAnswer;
            }
            return true;
         }
         if (internalState == SolriVioUtility.InsightState.Practice) {
            lastAnswerState = LastAnswerState.IncorrectAnswer;
         }
      }
      lastAnswerState = LastAnswerState.IncorrectAnswer;
      return false;
   }

   /// <summary>
   /// Maps a stimulus to the key GetIncorrectText expects: "NO GO" for inactive images, otherwise
   /// "DOG" or "CAT" from isDog.
   /// </summary>
   private string GetCorrectAnswer(BlockData data) {
      if (!data.isActive) {
         return "NO GO";
      }

      if (data.isDog) {
         return "DOG";
      }

      return "CAT";
   }

   /// <summary>
   /// Button handler. In practice, a Cat press on a Dog trial is neither recorded nor scored: the
   /// countdown resets to 5 and numberShown stays, so the same trial repeats. In the main phase
   /// every press is recorded, scored plus or minus one and advances the trial.
   /// </summary>
   public void SelectAnswer(string _answer) {
      SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
      // Presses after the last trial are ignored apart from the click sound.
      if (numberShown >= blockInfo.Count) {
         return;
      }
      bool isCorrect = CheckSelectedAnswer(GetAnswerFromString(_answer));
      if (isCorrect) {
         score++;
         GenerateCaptureData(true, _answer);
      } else if (internalState == SolriVioUtility.InsightState.MainAssessment) {
         score--;
         GenerateCaptureData(false, _answer);
      }

      if (internalState == SolriVioUtility.InsightState.Practice) {
         if (isCorrect) {
            numberShown++;
            flagToChangeQuestion = true;
         } else {
            timeRemaining = 5;
         }
      } else {
         numberShown++;
         flagToChangeQuestion = true;
      }
      // Reaching the end of blockInfo stops stimulus loading and moves on through NextState.
      if (numberShown >= (blockInfo.Count)) {
         flagToChangeQuestion = false;
         NextState();
      }
   }

   /// <summary>
   /// CorrectAnswer shows a different message when numberShown equals practiceNumberToShow, which
   /// is after the last practice trial. The other outcomes name the answer expected for the current
   /// blockAnswer, which is still the failed trial because a wrong practice press does not advance.
   /// </summary>
   private string RetrieveTutorialModeText() {
      switch (lastAnswerState) {
         case LastAnswerState.NoAnswer:
         return string.Empty;
         case LastAnswerState.CorrectAnswer:
         return (numberShown == practiceNumberToShow) ? MCP.Text("insight_assessment01_practice01_correct_sidebaraction") : MCP.Text("insight_assessment09_practice01_correct_sidebaraction01");
         case LastAnswerState.CorrectValue:
         return GetIncorrectText(GetCorrectAnswer(blockAnswer));
         case LastAnswerState.IncorrectAnswer:
         return GetIncorrectText(GetCorrectAnswer(blockAnswer));
         case LastAnswerState.TimerExpired:
         return GetIncorrectText(GetCorrectAnswer(blockAnswer));
         default:
         return "Unknown Result. Please bug me :)";
      }
   }

   /// <summary>
   /// Strings other than the three keys return an empty message.
   /// </summary>
   string GetIncorrectText(string answer) {
      string newtext = string.Empty;
      switch (answer) {
         case "CAT":
         newtext = MCP.Text("insight_assessment09_practice01_incorrect_sidebaraction02");
         break;

         case "DOG":
         newtext = MCP.Text("insight_assessment09_practice01_incorrect_sidebaraction03");
         break;

         case "NO GO":
         newtext = MCP.Text("insight_assessment09_practice01_incorrect_sidebaraction04");
         break;
      }

      return newtext;
   }

   /// <summary>
   /// Starts trials after the begin button. In practice it raises flagToChangeQuestion so Update
   /// loads the first stimulus; in the main phase the stimulus is already loaded, and only the
   /// hidden image is shown again.
   /// </summary>
   public void BeginPractice() {
      started = true;
      string sidebarText = MCP.Text("insight_assessment09_practice01_sidebartext");
      instructionTextObj.text = sidebarText;
      dogButtonObj.interactable = true;
      catButtonObj.interactable = true;
      beginButtonObj.SetActive(false);
      if (internalState == SolriVioUtility.InsightState.Practice) {
         flagToChangeQuestion = true;
      }else if (internalState == SolriVioUtility.InsightState.MainAssessment) {
         topImageObj.GetComponent<Image>().enabled = true;
      }
   }

   /// <summary>
   /// While not started, it acts as the begin action for Practice or MainAssessment and returns.
   /// Once started, or in any other state, it advances internalState; from MainAssessment it
   /// serializes captureData and uploads it, or goes straight to PostInsightDataSuccess when there
   /// is no user info.
   /// </summary>
   public void NextState() {
      if (!started) {
         SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

         localCanvas.SetActive(true);
         if (internalState == SolriVioUtility.InsightState.Practice) {
            BeginPractice();
            return;
         } else if (internalState == SolriVioUtility.InsightState.MainAssessment) {
            started = true;
            beginButtonObj.SetActive(false);
#pragma warning disable 0618
            instructionTextObj.text = string.Empty;
#pragma warning restore 0618
            dogButtonObj.interactable = true;
            catButtonObj.interactable = true;
            if (Camera.main != null && InsightManager.Instance != null) {
               InsightManager.Instance.NextScreen();
            }
            
            BeginPractice();
            beginButtonObj.SetActive(false);
            return;
         }
      }
      dogButtonObj.interactable = true;
      catButtonObj.interactable = true;
      switch (internalState) {
         case SolriVioUtility.InsightState.Instructions:
         // Assigns internalState directly, so SetState's audio and its reset of started are
         // skipped.
         internalState = SolriVioUtility.InsightState.Practice;
         break;
         case SolriVioUtility.InsightState.Practice:
         localCanvas.SetActive(true);
#pragma warning disable 0618
         instructionTextObj.text = string.Empty;
#pragma warning restore 0618
         internalState = SolriVioUtility.InsightState.MainAssessment;
         InsightManager.Instance.NextScreen();
         beginButtonObj.SetActive(false);
         break;
         case SolriVioUtility.InsightState.MainAssessment:
            localCanvas.SetActive(true);
            string jsonString = JsonMapper.ToJson(captureData);

            // postedJson keeps a repeat call from starting another upload, and the buttons are
            // disabled while the upload runs.
            if (MCP.userInfo != null) {
               if (!postedJson) {
                  dogButtonObj.interactable = false;
                  catButtonObj.interactable = false;
                  InsightManager.Instance.loadingPanelObj.SetActive(true);
                  StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 9, jsonString));
                  postedJson = true;
               }
            } else {
               PostInsightDataSuccess();
            }
         break;
         case SolriVioUtility.InsightState.Finish:
         break;
      }
   }

   /// <summary>
   /// Removes the given name from the three answer names and picks one of the rest at random.
   /// Removal is case-sensitive, so a name not in the list, such as "dog", leaves all three as
   /// candidates.
   /// </summary>
   string GenerateWrongAnswer(string _correctAnswer) {
      List<string> answers = new List<string>() {
         "Cat",
         "Dog",
         "NG"
      };
      answers.Remove(_correctAnswer);
      int randomIndex = UnityEngine.Random.Range(0, answers.Count);
      return answers[randomIndex];
   }

   /// <summary>
   /// Builds placeholder rows whose fields all equal the 1-based index and logs them as JSON.
   /// </summary>
   private void GenerateTestData() {
      testData = new List<TestData>();
      for (int i = 0; i < blockInfo.Count; i++) {
         TestData data = new TestData {
            trialNumber = (i + 1).ToString(),
            givenAnswer = (i + 1).ToString(),
            answerTime = (i + 1).ToString()
         };
         testData.Add(data);
      }
      string jsonString = JsonMapper.ToJson(testData);
      Debug.Log("TestData: " + jsonString);
   }

   /// <summary>
   /// The loaded resource replaces whatever GenerateTestData produced.
   /// </summary>
   private void LoadTestData() {
      if (testData == null) {
         GenerateTestData();
      }
      string jsonString = Resources.Load<TextAsset>("Test/Insight/GoNoGo/01_full_random").text;
      testData = JsonMapper.ToObject<List<TestData>>(jsonString);
   }

   private struct TestData {
      public string trialNumber;
      public string givenAnswer;
      public string answerTime;
   }
   /// <summary>
   /// Fills captureData for every practice and main trial from the loaded test answers without
   /// showing anything, marking the first practiceNumberToShow rows as practice, then posts them
   /// the same way NextState does. blockInfo and the test data must each hold at least that many
   /// entries.
   /// </summary>
   public void GenerateFakeData() {
      started = true;
      LoadTestData();
      for (int i = 0; i < (mainNumberToShow + practiceNumberToShow); i++) {
         blockAnswer = new BlockData(GetAnswerFromString(blockInfo[i].stimulus), blockInfo[i].isDog == "1", blockInfo[i].imageRef);

         bool isCorrect = false;
         CaptureData data = new CaptureData {
            correctAnswer = blockAnswer.answer.ToString(),
            responceTime = testData[i].answerTime
         };
         data.givenAnswer = testData[i].givenAnswer;
         // A row is correct only when the given answer text equals the enum name exactly, so "Cat"
         // matches but "cat" does not.
         if (data.givenAnswer == data.correctAnswer) {
            isCorrect = true;
         }
         data.isCorrect = isCorrect ? "1" : "0";
         data.isPractice = (i < practiceNumberToShow) ? "1" : "0";
         data.stimulus = blockAnswer.displayedCharacters;
         data.stimulusPosition = string.Empty;
         data.stimulusType = blockAnswer.answer.ToString();
         data.trialNumber = (i + 1).ToString();
         captureData.Add(data);
      }

      string jsonString = JsonMapper.ToJson(captureData);

      if (MCP.userInfo != null) {
         if (!postedJson) {
            if (MCP.isDebug) {
               Debug.Log("Json: " + jsonString);
            }
            InsightManager.Instance.loadingPanelObj.SetActive(true);
            StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 9, jsonString));
            postedJson = true;
         }
      } else {
         PostInsightDataSuccess();
      }
   }

   /// <summary>
   /// Only logs an error; no external data is applied.
   /// </summary>
   public void ApplyExternalTestData() {
      Debug.LogError("GoNoGoAssessment is not set up for testing");
   }
   #region HANDLE_JSON
   /// <summary>
   /// Counts only main-phase rows. For example, two correct rows with times "1.5" and "2.5" plus
   /// one wrong row give correctAnswers 2, maxCorrectAnswers 3 and averageTime 2. NG stimuli add to
   /// maxWithheldAnswers, and correct NG rows also add to withheldAnswers.
   /// </summary>
   private void GetResultData(out int correctAnswers, out int maxCorrectAnswers, out float averageTime, out int withheldAnswers, out int maxWithheldAnswers) {

      correctAnswers = 0;
      maxCorrectAnswers = 0;
      averageTime = 0;
      withheldAnswers = 0;
      maxWithheldAnswers = 0;
      for (int i = 0; i < captureData.Count; i++) {
         if (captureData[i].isPractice == "0") {
            maxCorrectAnswers++;
            if (captureData[i].stimulusType == BlockData.AnswerType.NG.ToString()) {
               maxWithheldAnswers++;
            }


            if (captureData[i].isCorrect == "1") {
               correctAnswers++;
               float time;
               // A time that fails to parse adds 0 to the sum.
               float.TryParse(captureData[i].responceTime, out time);
               averageTime += time;
               if (captureData[i].stimulusType == BlockData.AnswerType.NG.ToString()) {
                  withheldAnswers++;
               }

            }
         }
      }
      averageTime = averageTime / correctAnswers;
   }

   /// <summary>
   /// Acts only when the camera and manager exist: it hides the loading panel, advances the
   /// manager's screen with true on screen 4 and false otherwise, resets its result dials and
   /// unloads this scene.
   /// </summary>
   private void PostInsightDataSuccess() {
      if (Camera.main != null && InsightManager.Instance != null) {
         InsightManager.Instance.loadingPanelObj.SetActive(false);
         if (InsightManager.Instance.currentScreenIndex == 4) {
            InsightManager.Instance.NextScreen(true);
         } else {
            InsightManager.Instance.NextScreen(false);
         }

         InsightManager.Instance.SetResultDialsDefault();
         SceneManager.UnloadSceneAsync("GoNoGoAssessment");
      }
   }

   /// <summary>
   /// Shows the loading panel and restarts the retry path at attempt 0.
   /// </summary>
   public void RetryPostInsightData(int assessmentNumber, string json, Action success) {
      InsightManager.Instance.loadingPanelObj.SetActive(true);
      PostInsightDataFailed(0, assessmentNumber, json, success);
   }

   /// <summary>
   /// Re-posts the same data while the retry number is 3 or less; above that, it hides the loading
   /// panel and hands the data to InsightManager.PostInsightDataFailed. This method is passed as
   /// its own failure callback, so each failed post returns here with the number the manager
   /// supplies.
   /// </summary>
   private void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, Action success) {
      if (_retryNumber > 3) {
         InsightManager.Instance.loadingPanelObj.SetActive(false);
         InsightManager.Instance.PostInsightDataFailed(assessmentNumber, json, success);
      } else {
         StartCoroutine(InsightManager.Instance.PostInsightData(success, PostInsightDataFailed, assessmentNumber, json, _retryNumber));
      }

   }
   #endregion

   /// <summary>
   /// Skips the live task by generating and posting test results.
   /// </summary>
   public void SkipAllAssessment() {
      GenerateFakeData();
   }
}
