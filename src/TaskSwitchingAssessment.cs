/*
 * Runs a timed picture-categorisation test in Unity. Each trial shows one picture in a top or
 * bottom slot, and the player answers with one of four buttons: Animal, Fruit, Large or Small.
 * Start loads the ordered trial list from a JSON resource. A 12-trial practice round, which only
 * advances on a correct answer, is followed by a 60-trial main round with a five-second limit per
 * trial. Update runs the flow each frame: it adds to the response time, builds the next question
 * when SelectAnswer or the timer raises flagToChangeQuestion, and moves between states. Every
 * recorded trial becomes a CaptureData entry, which NextState serialises with LitJson and posts
 * through InsightManager before the scene unloads.
 */
using LitJson;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class TaskSwitchingAssessment : MonoBehaviour, IInsightAssessment
{
	/// <summary>
	/// Outcome of the latest answer. RetrieveTutorialModeText reads it to choose the practice
	/// feedback line, and CheckSelectedAnswer only writes it during practice.
	/// </summary>
	private enum LastAnswerState
	{
		NoAnswer,
		CorrectAnswer,
		CorrectValue,
		IncorrectAnswer,
		TimerExpired
	}
	public GameObject localCanvas;
	public GameObject topImageObj;
	public GameObject bottomImageObj;
	public Button animalButtonObj;
	public Button fruitButtonObj;
	public Button smallButtonObj;
	public Button largeButtonObj;
	public TextMeshProUGUI instructionTextObj;
	public TextMeshProUGUI requestText;
	public TextMeshProUGUI scoreTally;
	public TextMeshProUGUI trialNumber;
	public GameObject beginButtonObj;
	public Sprite invisiSprite;
	private Dictionary<string, Sprite> sprites;
	/// <summary>
	/// Question currently on screen. GenerateQuestion replaces it, and GenerateCaptureData and the
	/// practice feedback text read from it.
	/// </summary>
	private TaskSwitchingAssessment.BlockData blockAnswer;
	public List<BlockInfo> blockInfo;
	public List<CaptureData> captureData;
	/// <summary>
	/// Only affects the practice feedback text. The main round's timer expiry writes TimerExpired
	/// here, but nothing in the main round reads it.
	/// </summary>
	private LastAnswerState lastAnswerState;
	/// <summary>
	/// Makes the end-of-round NextState call in Update happen only once, since Update would
	/// otherwise call it on every later frame.
	/// </summary>
	private bool nextStateCalled;
	/// <summary>
	/// Makes sure the capture JSON is posted at most once, even though NextState or
	/// GenerateFakeData can be reached more than once.
	/// </summary>
	private bool postedJson;
	/// <summary>
	/// Copied from BlockData.isActive in GenerateQuestion. On timer expiry it decides whether the
	/// unanswered trial counts as a correct no-go (+1) or a miss (−1).
	/// </summary>
	private bool selectionAllowed;
	/// <summary>
	/// Signals Update to build the question for blockInfo[numberShown] on its next pass. Answer
	/// handling only moves the index, so the sprite swap is left to Update.
	/// </summary>
	private bool flagToChangeQuestion;
	/// <summary>
	/// False while waiting for the begin button. In that case Update only keeps the answer buttons
	/// disabled and stops timing.
	/// </summary>
	private bool started;
	/// <summary>
	/// Together with nextStateCalled, this delays the final NextState by one frame after the main
	/// round ends.
	/// </summary>
	private bool noGoStarted;
	/// <summary>
	/// False while Update still has to wait for Camera.main and InsightManager before doing the
	/// setup that Start could not do.
	/// </summary>
	private bool cameraLoaded;
	private float timeRemaining;
	/// <summary>
	/// Seconds spent on each trial, indexed by overall trial number. Entries 0–11 are practice and
	/// 12–71 are main. The array size 72 equals the two constants added together.
	/// </summary>
	private float[] timeTakenToAnswer;
	/// <summary>
	/// Overall trial index across both rounds. It is not reset between rounds, so the main round
	/// runs from 12 to 71, and it also indexes blockInfo.
	/// </summary>
	private int numberShown;
	/// <summary>
	/// Goes up on a correct answer or correct no-go. It goes down only in the main round, on a
	/// wrong answer or a missed timer.
	/// </summary>
	private int score;
	private List<string> instructionList;
	private Rect screenSize;
	private SolriVioUtility.InsightState internalState;
	public const bool testGenerateTestData = true;
	private List<TestData> testData;
	public const string taskSwitchingFilePath = "Insight_Assets/Text/TaskSwitchingAssessment V1.3";
	public const int practiceNumberToShow = 12;
	/// <summary>
	/// Main-round trials come after the practice ones. RoundIsOver subtracts practiceNumberToShow
	/// from numberShown before comparing against this value.
	/// </summary>
	private const int mainNumberToShow = 60;
	/// <summary>
	/// Sets up the counters, finds the screen to start from, then loads the trial list and its
	/// sprites. With no camera or InsightManager it falls back to practice, and Update finishes the
	/// manager setup later.
	/// </summary>
	private void Start()
	{
		// A fixed seed makes every UnityEngine.Random call repeat the same sequence each run.
		UnityEngine.Random.InitState(12345);
		localCanvas.AddComponent<MainCameraSetter>();
		this.score = 0;
		this.numberShown = 0;
		this.timeRemaining = 0f;
		this.lastAnswerState = LastAnswerState.NoAnswer;
		this.flagToChangeQuestion = false;
		this.timeTakenToAnswer = new float[72];
		this.screenSize = new Rect(0f, 0f, 1024f, 576f);
		this.captureData = new List<CaptureData>();
		this.instructionList = new List<string>
		{
			MCP.Text("insight_assessment08_instruction01_sidebartext"),
			MCP.Text("insight_assessment08_instruction02_sidebartext")
		};
		string text = MCP.Text("insight_assessment08_practice01_sidebartext");
		this.instructionTextObj.text = text;
		// When the scene is hosted by InsightManager, the manager's screen index chooses the
		// starting state. Indices 0–3 are instructions, 4 is practice, 5 is the main round and 6
		// is finish.
		if (Camera.main != null)
		{
			if (InsightManager.Instance != null)
			{
				this.cameraLoaded = true;
				InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment08_instruction01_title"), this.instructionList, true, null);
				InsightManager.Instance.SetBrainSkills(false, false, true, MCP.Text("insight_assessment08_bookend01_sidebartext"), MCP.Text("insight_assessment08_instruction01_reference"), MCP.Text("insight_assessment08_instruction01_reference_popbody"), MCP.Text("insight_assessment08_instruction01_title"));
				InsightManager.Instance.SetLongTitleUnderline(false, false);
				InsightManager.Instance.practiceCanvas = this.localCanvas;
				InsightManager.Instance.mainCanvas = this.localCanvas;
				switch (InsightManager.Instance.currentScreenIndex)
				{
				case 0:
					this.SetState(SolriVioUtility.InsightState.Instructions);
					break;
				case 1:
					this.SetState(SolriVioUtility.InsightState.Instructions);
					break;
				case 2:
					this.SetState(SolriVioUtility.InsightState.Instructions);
					break;
				case 3:
					this.SetState(SolriVioUtility.InsightState.Instructions);
					break;
				case 4:
					this.SetState(SolriVioUtility.InsightState.Practice);
					// SetState(Practice) hides the begin button, so it has to be shown again after
					// that call.
					this.numberShown = 0;
					this.beginButtonObj.SetActive(true);
					break;
				case 5:
					this.SetState(SolriVioUtility.InsightState.MainAssessment);
					// Starting directly at the main round skips the practice indices. This puts
					// the trial counter at 12, where RoundIsOver's main-round count begins at
					// zero.
					this.numberShown = TaskSwitchingAssessment.practiceNumberToShow;
					this.beginButtonObj.SetActive(true);
					this.beginButtonObj.AddComponent<PulseUIElement>();
					break;
				case 6:
					this.SetState(SolriVioUtility.InsightState.Finish);
					break;
				}
				this.started = false;
			}
			else
			{
				// A logged-in user with no manager yet means the setup must wait. Clearing
				// cameraLoaded makes Update keep polling until the manager appears.
				if (MCP.userInfo != null)
				{
					this.cameraLoaded = false;
				}
				else
				{
					this.cameraLoaded = true;
				}
				this.SetState(SolriVioUtility.InsightState.Practice);
				this.numberShown = 0;
				this.beginButtonObj.SetActive(true);
				this.beginButtonObj.AddComponent<PulseUIElement>();
			}
		}
		else
		{
			if (MCP.userInfo != null)
			{
				this.cameraLoaded = false;
			}
			else
			{
				this.cameraLoaded = true;
			}
			this.SetState(SolriVioUtility.InsightState.Practice);
			this.numberShown = 0;
			this.beginButtonObj.SetActive(true);
		}
		// Each trial row holds a stimulus name, "1"/"0" flags for animal and large, a position of
		// "1" or "2", and an image reference. The main-round trial at numberShown N reads row N,
		// so the list needs at least 72 rows.
		TextAsset file = Resources.Load(taskSwitchingFilePath) as TextAsset;
		blockInfo = JsonMapper.ToObject<List<BlockInfo>>(file.text);
		sprites = new Dictionary<string, Sprite>();
		// Sprites are cached once per distinct lower-cased image reference, so later questions
		// look them up instead of loading again.
		for (int i = 0; i < blockInfo.Count; i++)
		{
			if (!sprites.ContainsKey(blockInfo[i].imageRef.ToLower()))
			{
				Sprite value = Resources.Load<Sprite>("Insight_Assets/TaskSwitching/InsightImages/" + blockInfo[i].imageRef.ToLower());
				sprites.Add(blockInfo[i].imageRef.ToLower(), value);
			}
		}
		// The answer buttons stay disabled until BeginPractice or NextState turns them on.
		animalButtonObj.interactable = false;
		fruitButtonObj.interactable = false;
		largeButtonObj.interactable = false;
		smallButtonObj.interactable = false;
	}
	/// <summary>
	/// A round is over at 12 trials in practice, or at 72 overall trials (60 after practice) in the
	/// main round. Every other state reports false.
	/// </summary>
	private bool RoundIsOver()
	{
		if (this.internalState != SolriVioUtility.InsightState.Practice)
		{
			if (this.internalState == SolriVioUtility.InsightState.MainAssessment)
			{

				if (this.numberShown - TaskSwitchingAssessment.practiceNumberToShow >= TaskSwitchingAssessment.mainNumberToShow)
				{
					return true;
				}
			}
		}
		else
		{

			if (this.numberShown >= TaskSwitchingAssessment.practiceNumberToShow)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Must run before numberShown is incremented, because the response time and the 1-based trial
	/// number are read at the current index. For example, index 12 is written as trial "13".
	/// </summary>
	private void GenerateCaptureData(bool _isCorrect, string _givenAnswer)
	{
		CaptureData captureData = new CaptureData
		{
			givenAnswer = _givenAnswer,
			correctAnswer = this.blockAnswer.answer.ToString(),
			isCorrect = ((!_isCorrect) ? "0" : "1"),
			isPractice = ((this.internalState != SolriVioUtility.InsightState.Practice) ? "0" : "1"),
			responceTime = this.timeTakenToAnswer[this.numberShown].ToString(),
			stimulus = this.blockAnswer.displayedCharacters,
			stimulusPosition = this.blockAnswer.blockPos.ToString(),
			stimulusType = ((this.blockAnswer.blockPos >= 1) ? "SIZE" : "OBJECT"),
			trialNumber = (this.numberShown + 1).ToString()
		};
		this.captureData.Add(captureData);
	}

	/// <summary>
	/// Only practice and main-round states change anything beyond internalState. Both stop the
	/// trial flow until the begin button is pressed, and practice also hides that button.
	/// </summary>
	private void SetState(SolriVioUtility.InsightState state)
	{
		Debug.Log("Setting state " + state.ToString());
		this.internalState = state;
		SolriVioUtility.InsightState insightState = this.internalState;
		if (insightState != SolriVioUtility.InsightState.Practice)
		{
			if (insightState != SolriVioUtility.InsightState.MainAssessment)
			{
				return;
			}
			this.started = false;
			this.localCanvas.SetActive(true);
		}
		else
		{
			this.started = false;
			this.localCanvas.SetActive(true);
			this.beginButtonObj.SetActive(false);
		}
	}
	/// <summary>
	/// Matching ignores case. An unknown string falls back to Animal rather than failing.
	/// </summary>
	private BlockData.AnswerType GetAnswerFromString(string _answer)
	{

		if (_answer.ToUpper() == "ANIMAL")
		{
			return BlockData.AnswerType.Animal;
		}
		if (_answer.ToUpper() == "FRUIT")
		{
			return BlockData.AnswerType.Fruit;
		}
		if (_answer.ToUpper() == "LARGE")
		{
			return BlockData.AnswerType.Large;
		}
		if (_answer.ToUpper() == "SMALL")
		{
			return BlockData.AnswerType.Small;
		}
		return BlockData.AnswerType.Animal;
	}
	/// <summary>
	/// Picks a random position of "1" or "2", since the integer Range excludes its upper bound. It
	/// then picks one of the four answer types with matching animal and size flags, and a random
	/// image from blockInfo.
	/// </summary>
	private TaskSwitchingAssessment.BlockData RandomValueGenerator()
	{
		BlockData.AnswerType answer = BlockData.AnswerType.Animal;
		bool isAnimal = false;
		bool isLarge = false;
		// Random.Range(1, 3) returns 1 or 2, the same values BlockInfo.position uses.
		string position = UnityEngine.Random.Range(1, 3).ToString();
		int num = UnityEngine.Random.Range(1, 5);
		switch (num)
		{
		case 1:
			answer = BlockData.AnswerType.Animal;
			isAnimal = true;
			isLarge = (UnityEngine.Random.Range(0, 2) == 0);
			break;
		case 2:
			answer = BlockData.AnswerType.Fruit;
			isAnimal = false;
			isLarge = (UnityEngine.Random.Range(0, 2) == 0);
			break;
		case 3:
			answer = BlockData.AnswerType.Large;
			isAnimal = (UnityEngine.Random.Range(0, 2) == 0);
			isLarge = true;
			break;
		case 4:
			answer = BlockData.AnswerType.Small;
			isAnimal = (UnityEngine.Random.Range(0, 2) == 0);
			isLarge = false;
			break;
		}
		num = UnityEngine.Random.Range(0, this.blockInfo.Count);
		return new TaskSwitchingAssessment.BlockData(answer, isAnimal, isLarge, this.blockInfo[num].imageRef, position);
	}
	/// <summary>
	/// Builds blockAnswer and shows the picture. Position 1 draws it in the top image and position
	/// 2 in the bottom image, with an invisible sprite in the other slot. It then resets the
	/// five-second timer.
	/// </summary>
	private void GenerateQuestion(bool _isRandom, BlockInfo _blockInfo)
	{
		this.blockAnswer = null;
		// A null _blockInfo also takes the random path. The sprite lookup below still reads
		// _blockInfo.imageRef.
		if (_isRandom || _blockInfo == null)
		{
			this.blockAnswer = this.RandomValueGenerator();
		}
		else
		{
			BlockData.AnswerType answerFromString = this.GetAnswerFromString(_blockInfo.stimulus);
			this.blockAnswer = new BlockData(answerFromString, _blockInfo.isAnimal == "1", _blockInfo.isLarge == "1", _blockInfo.imageRef, _blockInfo.position);
		}
		// Large pictures are drawn at 0.9 scale and small ones at 0.4. The empty slot always uses
		// the large scale.
		Vector3 largeScale = new Vector3(0.9f, 0.9f, 1f);
		Vector3 smallScale = new Vector3(0.4f, 0.4f, 1f);
		this.topImageObj.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
		this.bottomImageObj.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
		Vector3 localScale = (!this.blockAnswer.isLarge) ? smallScale : largeScale;
		Sprite sprite = this.sprites[_blockInfo.imageRef.ToLower()];
		// A blockPos other than 0 or 1 leaves both images as they were.
		if (this.blockAnswer.blockPos == 0)
		{
			this.topImageObj.GetComponent<RectTransform>().localScale = localScale;
			this.topImageObj.GetComponent<Image>().sprite = sprite;
			this.topImageObj.transform.name = _blockInfo.imageRef;
			this.bottomImageObj.GetComponent<RectTransform>().localScale = largeScale;
			this.bottomImageObj.GetComponent<Image>().sprite = this.invisiSprite;
			this.bottomImageObj.transform.name = "Display";
		}
		else if (this.blockAnswer.blockPos == 1)
		{
			this.topImageObj.GetComponent<RectTransform>().localScale = largeScale;
			this.topImageObj.GetComponent<Image>().sprite = this.invisiSprite;
			this.topImageObj.transform.name = "Display";
			this.bottomImageObj.GetComponent<RectTransform>().localScale = localScale;
			this.bottomImageObj.GetComponent<Image>().sprite = sprite;
			this.bottomImageObj.transform.name = _blockInfo.imageRef;
		}
		this.selectionAllowed = this.blockAnswer.isActive;
		// Each trial allows five seconds, but Update only counts it down in the main round.
		this.timeRemaining = 5f;
		this.RoundIsOver();
	}
	/// <summary>
	/// Runs the whole trial loop. It first waits for the camera and manager, then idles until the
	/// round starts. Once started, it times the current trial, refreshes the labels, handles state
	/// changes, builds any flagged question, and runs the main-round timer.
	/// </summary>
	private void Update()
	{
		// Repeats Start's manager setup once both the camera and InsightManager exist, then marks
		// the camera as loaded so this runs only once.
		if (!this.cameraLoaded)
		{
			if (Camera.main != null)
			{
				if (InsightManager.Instance != null)
				{
					this.cameraLoaded = true;
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_assessment08_instruction01_title"), this.instructionList, true, null);
					InsightManager.Instance.SetBrainSkills(false, false, true, MCP.Text("insight_assessment08_bookend01_sidebartext"), MCP.Text("insight_assessment08_instruction01_reference"), MCP.Text("insight_assessment08_instruction01_reference_popbody"), MCP.Text("insight_assessment08_instruction01_title"));
					InsightManager.Instance.SetLongTitleUnderline(false, false);
					InsightManager.Instance.practiceCanvas = this.localCanvas;
					InsightManager.Instance.mainCanvas = this.localCanvas;
					int currentScreenIndex = InsightManager.Instance.currentScreenIndex;
					switch (currentScreenIndex)
					{
					case 0:
						this.SetState(SolriVioUtility.InsightState.Instructions);
						break;
					case 1:
						this.SetState(SolriVioUtility.InsightState.Instructions);
						break;
					case 2:
						this.SetState(SolriVioUtility.InsightState.Instructions);
						break;
					case 3:
						this.SetState(SolriVioUtility.InsightState.Instructions);
						break;
					case 4:
						this.SetState(SolriVioUtility.InsightState.Practice);
						this.numberShown = 0;
						this.beginButtonObj.SetActive(true);
						this.beginButtonObj.AddComponent<PulseUIElement>();
						break;
					case 5:
						this.SetState(SolriVioUtility.InsightState.MainAssessment);
						this.numberShown = TaskSwitchingAssessment.practiceNumberToShow;
						this.beginButtonObj.SetActive(true);
						break;
					case 6:
						this.SetState(SolriVioUtility.InsightState.Finish);
						break;
					}
					this.started = false;
				}
			}
		}
		else if (!this.started)
		{
			// Before the round starts, answer buttons are kept disabled on every frame. In debug
			// builds, Space stands in for the begin button.
			this.animalButtonObj.interactable = false;
			this.fruitButtonObj.interactable = false;
			this.largeButtonObj.interactable = false;
			this.smallButtonObj.interactable = false;
			if (MCP.isDebug && Input.GetKeyDown(KeyCode.Space))
			{
				this.NextState();
			}
		}
		else
		{
			// Time only builds up for the current trial index, and the bounds check keeps the
			// index inside the 72-entry array.
			if (!this.RoundIsOver() && this.numberShown < this.timeTakenToAnswer.Length)
			{
				this.timeTakenToAnswer[this.numberShown] += Time.deltaTime;
			}
			this.scoreTally.text = "Score: " + this.score;
			this.trialNumber.text = "Trial: " + (this.numberShown + 1) + "/" + "72";
			switch (this.internalState)
			{
			case SolriVioUtility.InsightState.Instructions:
				this.localCanvas.SetActive(false);
				break;
			// Once 12 practice trials are correct, this hides the pictures, disables the answers
			// and shows the begin button. SetState clears started, so timing pauses until the
			// player begins the main round.
			case SolriVioUtility.InsightState.Practice:
				this.localCanvas.SetActive(true);
				this.requestText.gameObject.SetActive(true);
				this.requestText.text = this.RetrieveTutorialModeText();
				// The last correct practice answer already set flagToChangeQuestion. The first
				// main trial (row 12) is therefore built later in this same frame, behind the
				// hidden images that BeginPractice re-enables.
				if (this.RoundIsOver())
				{
					this.beginButtonObj.SetActive(true);
					this.beginButtonObj.AddComponent<PulseUIElement>();
					this.animalButtonObj.interactable = false;
					this.fruitButtonObj.interactable = false;
					this.largeButtonObj.interactable = false;
					this.smallButtonObj.interactable = false;
					this.topImageObj.GetComponent<Image>().enabled = false;
					this.bottomImageObj.GetComponent<Image>().enabled = false;
					this.SetState(SolriVioUtility.InsightState.MainAssessment);
				}
				break;
			// After the 72nd trial, the first frame only sets noGoStarted. NextState runs on the
			// following frame, guarded by nextStateCalled so the results are sent once.
			case SolriVioUtility.InsightState.MainAssessment:
				if (InsightManager.Instance != null)
				{
					InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_assessment08_instruction01_title"));
				}
				if (this.RoundIsOver())
				{
					this.animalButtonObj.interactable = false;
					this.fruitButtonObj.interactable = false;
					this.largeButtonObj.interactable = false;
					this.smallButtonObj.interactable = false;
					if (!this.noGoStarted)
					{
						this.noGoStarted = true;
					}
					else if (!this.nextStateCalled)
					{
						this.nextStateCalled = true;
						this.NextState();
					}
				}
				this.localCanvas.SetActive(true);
				this.requestText.gameObject.SetActive(false);
				break;
			case SolriVioUtility.InsightState.Finish:
				break;
			}
			// The question is built after the state switch, so a round change in this same frame
			// still shows the row at the new numberShown.
			if (this.flagToChangeQuestion)
			{
				this.GenerateQuestion(false, this.blockInfo[this.numberShown]);
				this.flagToChangeQuestion = false;
			}
			// The timer runs only in the main round. Practice trials wait as long as needed.
			if (!this.RoundIsOver())
			{
				if (this.internalState == SolriVioUtility.InsightState.MainAssessment)
				{
					// When time runs out, the trial is recorded with the given answer "NG" and the
					// counter advances, just as an answer would.
					if (this.timeRemaining > 0f)
					{
						this.timeRemaining -= Time.deltaTime;
					}
					else
					{
						SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
						this.lastAnswerState = LastAnswerState.TimerExpired;
						this.flagToChangeQuestion = true;
						if (!this.selectionAllowed)
						{
							this.score++;
							this.GenerateCaptureData(true, "NG");
						}
						else
						{
							this.score--;
							this.GenerateCaptureData(false, "NG");
						}
						// Past the end of blockInfo, no further question is built. The main-round
						// branch above ends the assessment once RoundIsOver is true.
						this.numberShown++;
						if (this.numberShown >= this.blockInfo.Count)
						{
							this.flagToChangeQuestion = false;
						}
					}
				}
				// In debug builds, keys 1–4 send the same answers as the four buttons.
				if (MCP.isDebug)
				{
					if (Input.GetKeyDown(KeyCode.Alpha1))
					{
						this.SelectAnswer("Animal");
					}
					if (Input.GetKeyDown(KeyCode.Alpha2))
					{
						this.SelectAnswer("Fruit");
					}
					if (Input.GetKeyDown(KeyCode.Alpha3))
					{
						this.SelectAnswer("Large");
					}
					if (Input.GetKeyDown(KeyCode.Alpha4))
					{
						this.SelectAnswer("Small");
					}
				}
			}
		}
	}
	/// <summary>
	/// The correct answer comes from the trial row's stimulus, not from blockAnswer. In practice
	/// this also records whether the answer was right, for the feedback text.
	/// </summary>
	private bool CheckSelectedAnswer(BlockData.AnswerType _answer)
	{
		if (this.GetAnswerFromString(this.blockInfo[this.numberShown].stimulus) == _answer)
		{
			if (this.internalState == SolriVioUtility.InsightState.Practice)
			{
				this.lastAnswerState = LastAnswerState.CorrectAnswer;
			}
			return true;
		}
		if (this.internalState == SolriVioUtility.InsightState.Practice)
		{
			this.lastAnswerState = LastAnswerState.IncorrectAnswer;
		}
		return false;
	}

	/// <summary>
	/// Produces the localised name of the correct answer from the picture. Position 2 (blockPos 1)
	/// gives large or small, and otherwise animal or fruit.
	/// </summary>
	private string GetCorrectAnswer(BlockData data)
	{
		if (data.blockPos == 1)
		{
			if (data.isLarge)
			{
				return MCP.Text("insight_assessment08_answer03");
			}
			return MCP.Text("insight_assessment08_answer04");
		}
		else
		{
			if (data.isAnimal)
			{
				return MCP.Text("insight_assessment08_answer01");
			}
			return MCP.Text("insight_assessment08_answer02");
		}
	}

	/// <summary>
	/// Button handler for all four answers. A correct answer scores +1 and is recorded in both
	/// rounds. A wrong answer scores −1 and is recorded only in the main round. Practice advances
	/// only on a correct answer, while the main round always advances.
	/// </summary>
	public void SelectAnswer(string _answer)
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
		// Answers that arrive after the last trial row are ignored, though the click sound still
		// plays.
		if (this.numberShown >= this.blockInfo.Count)
		{
			return;
		}
		bool isCorrect = this.CheckSelectedAnswer(this.GetAnswerFromString(_answer));
		if (isCorrect)
		{
			this.score++;
			this.GenerateCaptureData(true, _answer);
		}
		else if (this.internalState == SolriVioUtility.InsightState.MainAssessment)
		{
			this.score--;
			this.GenerateCaptureData(false, _answer);
		}
		// A wrong practice answer keeps the same trial on screen. Its time keeps building, so the
		// recorded response time covers every attempt.
		if (this.internalState == SolriVioUtility.InsightState.Practice)
		{
			if (isCorrect)
			{
				this.numberShown++;
				this.flagToChangeQuestion = true;
			}
		}
		else
		{
			this.numberShown++;
			this.flagToChangeQuestion = true;
		}
		// Reaching the end of the list moves to the next state at once, rather than waiting for
		// Update's round-over check.
		if (this.numberShown >= this.blockInfo.Count)
		{
			this.flagToChangeQuestion = false;
			this.NextState();
		}
	}

	/// <summary>
	/// Builds the practice sidebar feedback from lastAnswerState. It is empty before any answer. A
	/// correct answer that just completed the twelfth practice trial uses a different message from
	/// other correct answers.
	/// </summary>
	private string RetrieveTutorialModeText()
	{
		switch (this.lastAnswerState)
		{
		case LastAnswerState.NoAnswer:
			return string.Empty;
		case LastAnswerState.CorrectAnswer:
			if (this.numberShown == TaskSwitchingAssessment.practiceNumberToShow)
			{
				return MCP.Text("insight_assessment01_practice01_correct_sidebaraction");
			}
			return MCP.Text("insight_assessment08_practice01_correct_sidebaraction02");
		case LastAnswerState.CorrectValue:
			return GetIncorrectText(GetCorrectAnswer(blockAnswer));
		case LastAnswerState.IncorrectAnswer:
			return GetIncorrectText(GetCorrectAnswer(blockAnswer));
		case LastAnswerState.TimerExpired:
			return this.GetIncorrectText(this.GetCorrectAnswer(this.blockAnswer));
		}
		return "Unknown Result. Please bug me :)";
	}

	/// <summary>
	/// Matches the localised answer text against fixed upper-case words. Any text that matches none
	/// of the cases returns an empty string.
	/// </summary>
	private string GetIncorrectText(string answer)
	{
		string result = string.Empty;
		switch (answer)
		{
		case "FRUIT":
			result = MCP.Text("insight_assessment08_practice01_incorrect_sidebaraction03");
			break;
		case "ANIMAL":
			result = MCP.Text("insight_assessment08_practice01_incorrect_sidebaraction04");
			break;
		case "BIG":
			result = MCP.Text("insight_assessment08_practice01_incorrect_sidebaraction05");
			break;
		case "SMALL":
			result = MCP.Text("insight_assessment08_practice01_incorrect_sidebaraction06");
			break;
		}
		return result;
	}

	/// <summary>
	/// Starts trials for the current state and turns on the answer buttons. In practice it asks
	/// Update for the first question. In the main round it shows the images again; the question was
	/// already built when practice ended.
	/// </summary>
	public void BeginPractice()
	{
		this.started = true;
		string text = MCP.Text("insight_assessment08_practice01_sidebartext");
		this.instructionTextObj.text = text;
		this.animalButtonObj.interactable = true;
		this.fruitButtonObj.interactable = true;
		this.largeButtonObj.interactable = true;
		this.smallButtonObj.interactable = true;
		this.beginButtonObj.SetActive(false);
		if (this.internalState == SolriVioUtility.InsightState.Practice)
		{
			this.flagToChangeQuestion = true;
		}
		else if (this.internalState == SolriVioUtility.InsightState.MainAssessment)
		{
			this.topImageObj.GetComponent<Image>().enabled = true;
			this.bottomImageObj.GetComponent<Image>().enabled = true;
		}
	}

	/// <summary>
	/// Returns one of the three remaining answer words at random. A value not in the list removes
	/// nothing, so all four stay possible.
	/// </summary>
	private string GenerateWrongAnswer(string _correctAnswer)
	{
		List<string> list = new List<string>
		{
			"ANIMAL",
			"FRUIT",
			"LARGE",
			"SMALL"
		};
		list.Remove(_correctAnswer);
		int index = UnityEngine.Random.Range(0, list.Count);
		return list[index];
	}

	/// <summary>
	/// Builds placeholder entries where trial number, given answer and time all equal the 1-based
	/// index, one per trial row, and logs them as JSON.
	/// </summary>
	private void GenerateTestData()
	{
		this.testData = new List<TestData>();
		for (int i = 0; i < this.blockInfo.Count; i++)
		{
			TestData item = new TestData
			{
				trialNumber = (i + 1).ToString(),
				givenAnswer = (i + 1).ToString(),
				answerTime = (i + 1).ToString()
			};
			this.testData.Add(item);
		}
		string str = JsonMapper.ToJson(this.testData);
		UnityEngine.Debug.Log("TestData: " + str);
	}
	/// <summary>
	/// Whatever the placeholder step produced, testData ends up holding the contents of this JSON
	/// resource.
	/// </summary>
	private void LoadTestData()
	{
		if (this.testData == null)
		{
			this.GenerateTestData();
		}
		string text = Resources.Load<TextAsset>("Test/Insight/TaskSwitching/01_full_random").text;
		this.testData = JsonMapper.ToObject<List<TestData>>(text);
	}
	/// <summary>
	/// Fills 72 capture records from the first 72 trial rows and the test answers without any
	/// player input, then posts them the same way NextState does. Both blockInfo and testData need
	/// at least 72 entries.
	/// </summary>
	public void GenerateFakeData()
	{
		this.started = true;
		this.LoadTestData();
		int i = 0;
		while (i < 72)
		{
			this.blockAnswer = new TaskSwitchingAssessment.BlockData(this.GetAnswerFromString(blockInfo[i].stimulus), blockInfo[i].isAnimal == "1", blockInfo[i].isLarge == "1", blockInfo[i].imageRef, blockInfo[i].position);
			bool isCorrect = false;
			CaptureData captureData = new CaptureData
			{
				correctAnswer = this.blockAnswer.answer.ToString(),
				responceTime = this.testData[i].answerTime,
				givenAnswer = this.testData[i].givenAnswer
			};
			// The given answer counts as correct only when it exactly matches the AnswerType name,
			// for example "Animal" (case-sensitive).
			if (captureData.givenAnswer == captureData.correctAnswer)
			{
				isCorrect = true;
			}
			captureData.isCorrect = ((!isCorrect) ? "0" : "1");
			// The first 12 generated records are marked as practice, matching
			// practiceNumberToShow.
			captureData.isPractice = ((i >= TaskSwitchingAssessment.practiceNumberToShow) ? "0" : "1");
			captureData.stimulus = this.blockAnswer.displayedCharacters;
			captureData.stimulusPosition = this.blockAnswer.blockPos.ToString();
			captureData.stimulusType = ((this.blockAnswer.blockPos >= 1) ? "SIZE" : "OBJECT");
			captureData.trialNumber = (i + 1).ToString();
			this.captureData.Add(captureData);
			i++;
		}
		string json = JsonMapper.ToJson(this.captureData);
		// With no logged-in user nothing is posted, and the success handler runs at once.
		if (MCP.userInfo != null)
		{
			if (!this.postedJson)
			{
				if (MCP.isDebug)
				{
					UnityEngine.Debug.Log("Json: " + json);
				}
				InsightManager.Instance.loadingPanelObj.SetActive(true);
				StartCoroutine(InsightManager.Instance.PostInsightData(new Action(this.PostInsightDataSuccess), new Action<int, int, string, Action>(this.PostInsightDataFailed), 8, json, 0));
				this.postedJson = true;
			}
		}
		else
		{
			this.PostInsightDataSuccess();
		}
	}

	/// <summary>
	/// Moves the assessment on. When trials aren't running it acts as the begin button. Otherwise
	/// it steps Instructions to Practice to MainAssessment, and at the end of the main round it
	/// serialises and posts the capture data.
	/// </summary>
	public void NextState()
	{
		// Both branches below return, so a not-yet-started Practice or MainAssessment never
		// reaches the state switch.
		if (!this.started)
		{
			SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
			this.localCanvas.SetActive(true);
			if (this.internalState == SolriVioUtility.InsightState.Practice)
			{
				this.BeginPractice();
				return;
			}
			// Starting the main round advances the manager's screen before BeginPractice enables
			// the images.
			if (this.internalState == SolriVioUtility.InsightState.MainAssessment)
			{
				this.started = true;
				this.beginButtonObj.SetActive(false);
				this.instructionTextObj.text = string.Empty;
				this.animalButtonObj.interactable = true;
				this.fruitButtonObj.interactable = true;
				this.largeButtonObj.interactable = true;
				this.smallButtonObj.interactable = true;
				if (Camera.main != null && InsightManager.Instance != null)
				{
					InsightManager.Instance.NextScreen(false);
				}
				this.BeginPractice();
				this.beginButtonObj.SetActive(false);
				return;
			}
		}
		// In the started path, answer buttons are turned on here. The posting branch below turns
		// them off again while the upload is in progress.
		this.animalButtonObj.interactable = true;
		this.fruitButtonObj.interactable = true;
		this.largeButtonObj.interactable = true;
		this.smallButtonObj.interactable = true;
		// Only MainAssessment falls through to posting. Instructions and Practice just advance the
		// state, and any other state does nothing more.
		switch (this.internalState)
		{
		case SolriVioUtility.InsightState.Instructions:
			this.internalState = SolriVioUtility.InsightState.Practice;
			return;
		case SolriVioUtility.InsightState.Practice:
			this.localCanvas.SetActive(true);
			this.instructionTextObj.text = string.Empty;
			this.internalState = SolriVioUtility.InsightState.MainAssessment;
			InsightManager.Instance.NextScreen(false);
			this.beginButtonObj.SetActive(false);
			return;
		case SolriVioUtility.InsightState.MainAssessment:
			break;
		default:
			return;
		}
		this.localCanvas.SetActive(true);
		string json = JsonMapper.ToJson(this.captureData);
		if (MCP.userInfo != null)
		{
			// The postedJson guard prevents a repeat call from starting a second upload.
			// Assessment number 8 and retry count 0 are passed to the manager.
			if (!this.postedJson)
			{
				if (MCP.isDebug)
				{
					UnityEngine.Debug.Log("Json: " + json);
				}
				this.animalButtonObj.interactable = false;
				this.fruitButtonObj.interactable = false;
				this.largeButtonObj.interactable = false;
				this.smallButtonObj.interactable = false;
				InsightManager.Instance.loadingPanelObj.SetActive(true);
				StartCoroutine(InsightManager.Instance.PostInsightData(new Action(this.PostInsightDataSuccess), new Action<int, int, string, Action>(this.PostInsightDataFailed), 8, json, 0));
				this.postedJson = true;
			}
		}
		else
		{
			// With no logged-in user the upload is skipped and the flow goes straight to the
			// success handler.
			this.PostInsightDataSuccess();
		}
	}
	public void ApplyExternalTestData()
	{
		Debug.LogError("TaskSwitchingAssessment is not set up for testing");
	}

	/// <summary>
	/// Scores only main-round records (isPractice "0"). It counts correct answers and averages
	/// their response times. Switching time is the mean time of correct trials whose type differs
	/// from the previous main trial, minus the mean time of correct repeated-type trials, floored
	/// at 0.
	/// </summary>
	private void GetResultData(out int correctAnswers, out int maxCorrectAnswers, out float averageTime, out float switchingTime)
	{
		correctAnswers = 0;
		maxCorrectAnswers = 0;
		averageTime = 0f;
		switchingTime = 0f;
		float repeatTimeTotal = 0f;
		int switchCount = 0;
		int repeatCount = 0;
		string previousStimulusType = string.Empty;

		for (int i = 0; i < this.captureData.Count; i++)
		{

			// Practice records are skipped entirely and do not act as the previous trial for the
			// first main record.
			if (!(this.captureData[i].isPractice != "0"))
			{

				maxCorrectAnswers++;
				if (this.captureData[i].isCorrect == "1")
				{

					correctAnswers++;
					float responseTime = 0f;
					float.TryParse(this.captureData[i].responceTime, out responseTime);
					averageTime += responseTime;
					// previousStimulusType holds the previous main-round trial's type, so the first main trial
					// always counts as a switch. It is updated even for incorrect trials, so a
					// wrong answer still sets the baseline for the next comparison.
					if (this.captureData[i].stimulusType == previousStimulusType)
					{

						repeatCount++;
						repeatTimeTotal += responseTime;
					}
					else
					{

						switchCount++;
						switchingTime += responseTime;
					}
				}
				previousStimulusType = this.captureData[i].stimulusType;
			}
		}
		// With no correct main trials this computes 0/0, which is NaN in float arithmetic.
		averageTime /= (float)correctAnswers;
		// Example: correct switch times of 1.2 and 1.0 average 1.1, and repeat times of 0.8 and
		// 0.6 average 0.7, giving 0.4. With zero repeats or zero switches, the division produces
		// an infinite or NaN value.
		switchingTime = switchingTime / (float)switchCount - repeatTimeTotal / (float)repeatCount;
		if (switchingTime < 0f)
		{
			switchingTime = 0f;
		}
	}

	/// <summary>
	/// Upload callback. When hosted by InsightManager, it hides the loading panel, advances the
	/// screen (passing true only from screen index 4), resets the result dials and unloads this
	/// scene. With no camera or manager it does nothing.
	/// </summary>
	private void PostInsightDataSuccess()
	{
		if (Camera.main != null && InsightManager.Instance != null)
		{
			InsightManager.Instance.loadingPanelObj.SetActive(false);
			InsightManager.Instance.NextScreen(InsightManager.Instance.currentScreenIndex == 4);
			InsightManager.Instance.SetResultDialsDefault();
			SceneManager.UnloadSceneAsync("TaskSwitchingAssessment");
		}
	}

	/// <summary>
	/// Restarts the upload from retry number 0 with the loading panel shown.
	/// </summary>
	public void RetryPostInsightData(int assessmentNumber, string json, Action success)
	{
		InsightManager.Instance.loadingPanelObj.SetActive(true);
		this.PostInsightDataFailed(0, assessmentNumber, json, success);
	}

	/// <summary>
	/// Passed as the failure callback for each upload. It starts another upload with the retry
	/// number it received, and once that number is above 3 it hands the failure to InsightManager.
	/// </summary>
	private void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, Action success)
	{

		if (_retryNumber > 3)
		{
			InsightManager.Instance.loadingPanelObj.SetActive(false);
			InsightManager.Instance.PostInsightDataFailed(assessmentNumber, json, success);
		}
		else
		{
			StartCoroutine(InsightManager.Instance.PostInsightData(success, new Action<int, int, string, Action>(this.PostInsightDataFailed), assessmentNumber, json, _retryNumber));
		}
	}

	/// <summary>
	/// Skipping fills and posts the generated answers in place of play.
	/// </summary>
	public void SkipAllAssessment()
	{
		this.GenerateFakeData();
	}

	/// <summary>
	/// Holds a question built from a trial row or at random. Position "1" becomes blockPos 0 (top
	/// image, OBJECT type) and "2" becomes blockPos 1 (bottom image, SIZE type).
	/// </summary>
	public class BlockData
	{

		public BlockData(AnswerType _answer, bool _isAnimal, bool _isLarge, string imageRef, string position)
		{
			this.answer = _answer;
			this.isAnimal = _isAnimal;
			this.isLarge = _isLarge;
			int blockPosValue = 1;
			// int.TryParse writes 0 on failure, so the initial 1 is not kept. A non-numeric
			// position gives blockPos −1, and GenerateQuestion then updates neither image.
			int.TryParse(position, out blockPosValue);
			this.blockPos = blockPosValue - 1;
			// Positions of 2 or more get "Even" and all others "Vowel".
			this.searchType = ((blockPosValue >= 2) ? "Even" : "Vowel");
		}

		public BlockData.AnswerType answer;

		public bool isAnimal;

		public bool isLarge;

		public int blockPos;

		public string searchType;

		public string displayedCharacters;

		/// <summary>
		/// Defaults to true. GenerateQuestion copies it into selectionAllowed, and that setting
		/// scores a timed-out trial as −1.
		/// </summary>
		public bool isActive = true;

		public enum AnswerType
		{
			Animal,
			Fruit,
			Large,
			Small
		}
	}

	/// <summary>
	/// One row from the JSON trial file. The fields stay strings: the flags are "1" for true,
	/// position is "1" or "2", and stimulus is parsed by GetAnswerFromString.
	/// </summary>
	public class BlockInfo
	{
		public string stimulus;
		public string isAnimal;
		public string isLarge;
		public string position;
		public string imageRef;
	}

	/// <summary>
	/// One recorded trial. LitJson writes the public fields as JSON keys under these exact names.
	/// isPractice and isCorrect hold "1" or "0".
	/// </summary>
	public class CaptureData
	{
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

	/// <summary>
	/// Read from the test resource JSON. answerTime and givenAnswer are copied directly into the
	/// fake capture records.
	/// </summary>
	private struct TestData
	{
		public string trialNumber;
		public string givenAnswer;
		public string answerTime;
	}
}
