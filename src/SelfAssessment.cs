/*
 * Runs a paged questionnaire that shows up to three questions per page, each answered by picking
 * one child Toggle, and posts the collected answers as JSON through InsightManager. Start, or the
 * first Update in which a main camera and InsightManager both exist, registers the local canvas
 * with the manager, hides it, fills the first page and sets the header; NextState then shows the
 * canvas. SelectCheckbox sets the toggles and enables the next button once every visible question
 * has an answer. NextPage harvests the selected toggles into scores and either loads the next page
 * or submits, retrying through PostInsightDataFailed, and on success unloads the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using LitJson;

public class SelfAssessment : MonoBehaviour, IInsightAssessment
{
	public List<GameObject> questionObj;
	public List<GameObject> dividerObj;
	public Button nextButtonObj;
	public GameObject localCanvas;
	public GameObject debugListener;
	public GameObject questionArea;

	private bool isCheckboxProcessing = false;
	private bool cameraLoaded = false;
	/// <summary>
	/// One flag per question slot on the current page, set by SelectCheckbox and cleared by
	/// NextPage; it decides when the next button becomes interactable.
	/// </summary>
	private bool[] hasBeenSelected = new bool[3];
	/// <summary>
	/// Index of the question slot whose toggles are cached in currentQuestionCheckboxes, or -1
	/// before the first selection.
	/// </summary>
	private int prevSelectedCheckbox = -1;

	private List<GameObject> currentQuestionCheckboxes;
	private List<AssessmentData> scores;
	/// <summary>
	/// Zero-based page index; the first question on a page is currentPageIndex * 3.
	/// </summary>
	private int currentPageIndex = 0;
	/// <summary>
	/// Zero-based index of the last page, so a page index greater than this means all pages have
	/// been answered.
	/// </summary>
	private int totalPages;

	private List<string> instructionList;
	private List<QuestionData> questionList;

	private string titleText;

	public const bool testGenerateTestData = true;
	private List<TestData> testData;

	void Start()
	{
		// With no user info, the debug listener object is enabled.
		if (MCP.userInfo == null)
		{
			debugListener.SetActive(true);
		}

		// Create/Initialize local variables
		currentQuestionCheckboxes = new List<GameObject>();
		scores = new List<AssessmentData>();
		titleText = MCP.Text("insight_selfassessment01_mainassessment_title");

		// Add script to orient local canvas to camera
		if (localCanvas != null && localCanvas.GetComponent<Canvas>() != null)
		{
			localCanvas.AddComponent<MainCameraSetter>();
		}

		// Setup that needs a main camera and InsightManager runs here; if either is missing,
		// Update repeats the same setup once both exist, guarded by cameraLoaded.
		if (Camera.main != null && InsightManager.Instance != null)
		{
			// Set title text
			InsightManager.Instance.OverrideMainAssessmentText(titleText);
		}

		// Sidebar instruction list
		instructionList = new List<string>() {
			MCP.Text("insight_selfassessment01_bookend_sidebartext")
		};

		string instructionText = string.Empty;

		for (int i = 0; i < instructionList.Count; i++)
		{
			instructionText += instructionList[i];
			instructionText += "\n\n";
		}

		// Joins the entries with blank lines between them, then trims the trailing newlines left
		// after the last entry.
		instructionText = instructionText.TrimEnd('\n');
        questionList = MCP.serverQuestionData;

		if (Camera.main != null && InsightManager.Instance != null)
		{
			cameraLoaded = true;
			InsightManager.Instance.SetBrainSkills(true, true, true, MCP.Text("insight_selfassessment01_bookend_sidebartext"), string.Empty, string.Empty, MCP.Text("insight_selfassessment01_mainassessment_title"));
			InsightManager.Instance.SetupSelfAssessmentIntro();
			InsightManager.Instance.practiceCanvas = localCanvas;
			InsightManager.Instance.mainCanvas = localCanvas;
			// The canvas is registered with the manager and hidden here; NextState makes it
			// visible again.
			localCanvas.SetActive(false);
			// UpdateQuestions reads MCP.userInfo.memberProfile, so this block needs userInfo to be
			// set.
			UpdateQuestions();

			string testNamingText = MCP.Text("insight_selfassessment01_mainassessment_title");
			InsightManager.Instance.OverrideMainAssessmentText(testNamingText);

			// Example: with 7 questions, ceil(7 / 3) = 3 pages, so totalPages = 2 and the header
			// on the first page ends in "1/3".
			totalPages = Mathf.CeilToInt((float)questionList.Count / (float)3) - 1;

			string[] headerData = new string[2];
			headerData[0] = MCP.Text("insight_selfassessment02_maintitle_a");
			headerData[1] = MCP.Text("insight_selfassessment02_maintitle_b") + (currentPageIndex + 1).ToString() + "/" + (totalPages + 1).ToString();

			// Screens 4 and 5 get the page counter header with the flag false; screens 0 to 3 and
			// 6 get no header with the flag true; any other index makes no call.
			switch (InsightManager.Instance.currentScreenIndex)
			{
				case 0:
				case 1:
				case 2:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, true, null);
					break;
				case 3:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, true, null);
					break;
				case 4:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, headerData);
					break;
				case 5:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, headerData);
					break;
				case 6:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, true, null);
					break;
			}
		}

		if (InsightManager.Instance != null)
		{
			InsightManager.Instance.SetLongTitleUnderline(true, false);
		}
		nextButtonObj.interactable = false;

		// Simplified insight skips the intro screen and moves straight on to the questions.
		if (MCP.userInfo != null && MCP.userInfo.simplifiedInsightRequired)
		{
			NextState();
		}
	}

	void Update()
	{
		// Wait for Main Camera to be available to initialize script
		if (!cameraLoaded && Camera.main && InsightManager.Instance != null)
		{
			cameraLoaded = true;

			// Add script to orient local canvas to camera
			if (localCanvas != null && localCanvas.GetComponent<Canvas>() != null)
			{
				localCanvas.AddComponent<MainCameraSetter>();
			}

			// Set title text
			InsightManager.Instance.OverrideMainAssessmentText(titleText);

			InsightManager.Instance.SetBrainSkills(true, true, true, MCP.Text("insight_selfassessment01_bookend_sidebartext"), string.Empty, string.Empty, MCP.Text("insight_selfassessment01_mainassessment_title"));
			InsightManager.Instance.SetupSelfAssessmentIntro();
			InsightManager.Instance.SetLongTitleUnderline(true, false);
			InsightManager.Instance.practiceCanvas = localCanvas;
			InsightManager.Instance.mainCanvas = localCanvas;
			localCanvas.SetActive(false);
			UpdateQuestions();

			string testNamingText = MCP.Text("insight_selfassessment01_mainassessment_title");
			InsightManager.Instance.OverrideMainAssessmentText(testNamingText);

			// Computed here as well because Start skips this calculation when the camera or
			// manager was missing.
			totalPages = Mathf.CeilToInt((float)questionList.Count / (float)3) - 1;

			string[] headerData = new string[2];
			headerData[0] = MCP.Text("insight_selfassessment02_maintitle_a");
			headerData[1] = MCP.Text("insight_selfassessment02_maintitle_b") + (currentPageIndex + 1).ToString() + "/" + (totalPages + 1).ToString();

			switch (InsightManager.Instance.currentScreenIndex)
			{
				case 0:
				case 1:
				case 2:
				case 3:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, true, null);
					break;
				case 4:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, headerData);
					break;
				case 5:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, headerData);
					break;
				case 6:
					InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, true, null);
					break;
			}
		}

		// In debug builds, keyboard rows answer the three questions: keys 1 to 6, Q to Y and A to
		// H map to codes 10-15, 20-25 and 30-35.
		if (MCP.isDebug)
		{
			if (Input.GetKeyDown(KeyCode.Alpha1))
			{
				SelectCheckbox("10");
			}

			if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				SelectCheckbox("11");
			}

			if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				SelectCheckbox("12");
			}

			if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				SelectCheckbox("13");
			}

			if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				SelectCheckbox("14");
			}

			if (Input.GetKeyDown(KeyCode.Alpha6))
			{
				SelectCheckbox("15");
			}

			if (Input.GetKeyDown(KeyCode.Q))
			{
				SelectCheckbox("20");
			}

			if (Input.GetKeyDown(KeyCode.W))
			{
				SelectCheckbox("21");
			}

			if (Input.GetKeyDown(KeyCode.E))
			{
				SelectCheckbox("22");
			}

			if (Input.GetKeyDown(KeyCode.R))
			{
				SelectCheckbox("23");
			}

			if (Input.GetKeyDown(KeyCode.T))
			{
				SelectCheckbox("24");
			}

			if (Input.GetKeyDown(KeyCode.Y))
			{
				SelectCheckbox("25");
			}

			if (Input.GetKeyDown(KeyCode.A))
			{
				SelectCheckbox("30");
			}

			if (Input.GetKeyDown(KeyCode.S))
			{
				SelectCheckbox("31");
			}

			if (Input.GetKeyDown(KeyCode.D))
			{
				SelectCheckbox("32");
			}

			if (Input.GetKeyDown(KeyCode.F))
			{
				SelectCheckbox("33");
			}

			if (Input.GetKeyDown(KeyCode.G))
			{
				SelectCheckbox("34");
			}

			if (Input.GetKeyDown(KeyCode.H))
			{
				SelectCheckbox("35");
			}
		}
	}

	/// <summary>
	/// ACCEPTS: Integer (or string containing an integer) from 10 - 15, 20 - 25, 30 - 35.
	/// "10" - "15" corresponds to question no. 1 answers 1 - 6
	/// "20" - "25" corresponds to question no. 2 answers 1 - 6
	/// "30" - "35" corresponds to question no. 3 answers 1 - 6
	/// </summary>
	/// <param name="_questionNumAndScore">Integer (or string containing an integer)</param>
	public void SelectCheckbox(string _questionNumAndScore)
	{
		// Ignores calls while another selection is being handled or while NextPage is harvesting
		// and resetting toggles.
		if (!isCheckboxProcessing)
		{
			isCheckboxProcessing = true;

			// Play Checkbox SFX
			SoundManager.Instance.PlaySound(SoundManager.buttonClick);

			int questionNumAndScore = 0;
			int.TryParse(_questionNumAndScore, out questionNumAndScore);

			// The tens digit is the 1-based question slot and the units digit is used directly as
			// the zero-based toggle index. Example: "23" gives questionNum 1 and score 3, so the
			// fourth toggle of the second question is turned on.
			int questionNum = (questionNumAndScore / 10) - 1;
			int score = questionNumAndScore % 10;

			// The toggle list is rebuilt only when a different question slot is chosen; repeated
			// answers to the same question reuse the cached children.
			if (questionNum != prevSelectedCheckbox)
			{
				currentQuestionCheckboxes.Clear();

				GameObject currentQuestion = questionObj[questionNum];
				for (int i = 0; i < currentQuestion.transform.childCount; i++)
				{
					currentQuestionCheckboxes.Add(currentQuestion.transform.GetChild(i).gameObject);
				}
			}


			for (int i = 0; i < currentQuestionCheckboxes.Count; i++)
			{
				if (i < currentQuestionCheckboxes.Count && currentQuestionCheckboxes[i] != null)
				{
					// Enforces a single choice per question: only the child at the score index
					// stays on.
					if (i == score)
					{
						currentQuestionCheckboxes[i].GetComponent<Toggle>().isOn = true;
					}
					else
					{
						currentQuestionCheckboxes[i].GetComponent<Toggle>().isOn = false;
					}
				}
			}

			prevSelectedCheckbox = questionNum;
			hasBeenSelected[questionNum] = true;


			bool continueNext = true;

			int activeQuestions = 0;
			for (int i = 0; i < questionObj.Count; i++)
			{
				if (questionObj[i].activeInHierarchy)
				{
					activeQuestions++;
				}
			}

			// UpdateQuestions hides trailing slots only, so the visible questions are always the
			// first activeQuestions slots. Example: a last page with one question needs only
			// hasBeenSelected[0].
			for (int b = 0; b < activeQuestions; b++)
			{
				if (hasBeenSelected[b] == false)
				{
					continueNext = false;
				}
			}

			nextButtonObj.GetComponent<Button>().interactable = continueNext;
			isCheckboxProcessing = false;
		}
	}

	private void UpdateQuestions()
	{
		// Index in questionList of the question shown in the first slot of the current page.
		int questionNumber = (currentPageIndex * 3);
		// Earlier answers are marked only when the member has a previous insight and previous
		// results are loaded.
		bool showPreviousResults = MCP.userInfo.memberProfile.currentInsightNumberVanity > 0 && MCP.previousSelfAssessmentResults != null;

		// Enable/Disable obsolete questions
		for (int i = 0; i < questionObj.Count; i++)
		{
			// Slots past the end of the question list are hidden together with their dividers,
			// which happens on a last page that is not full.
			if (questionNumber + i >= questionList.Count)
			{
				questionObj[i].SetActive(false);
				dividerObj[i].SetActive(false);
			}
			else
			{
				questionObj[i].GetComponent<TextMeshProUGUI>().text = questionList[questionNumber + i].question;
				dividerObj[i].SetActive(true);

				// Mark the previously given answer
				for (int j = 0; j < questionObj[i].transform.childCount; j++)
				{
					// The Watermark under each toggle is shown only for the toggle index stored as
					// the previous answer for that question's SAuid.
					questionObj[i].transform.GetChild(j).Find("Watermark").gameObject.SetActive(showPreviousResults && j == MCP.previousSelfAssessmentResults[MCP.serverQuestionData[questionNumber + i].SAuid]);
				}
			}
		}
	}

	#region Button Functions

	public void NextPage()
	{
		// Incremented before anything else, so the header and the end check below both use the new
		// page.
		currentPageIndex++;

		// Play UI Button SFX
		SoundManager.Instance.PlaySound(SoundManager.buttonClick);

		if (Camera.main != null && InsightManager.Instance != null)
		{
			// While pages remain, the header shows the new page number; after the last page it is
			// cleared.
			if (currentPageIndex <= totalPages)
			{
				string[] headerData = new string[2];
				headerData[0] = MCP.Text("insight_selfassessment02_maintitle_a");
				headerData[1] = MCP.Text("insight_selfassessment02_maintitle_b") + (currentPageIndex + 1).ToString() + "/" + (totalPages + 1).ToString();
				InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, headerData);
			}
			else
			{
				InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, null);
			}
		}

		for (int i = 0; i < hasBeenSelected.Length; i++)
		{
			hasBeenSelected[i] = false;
		}

		nextButtonObj.GetComponent<Button>().interactable = false;

		// Blocks SelectCheckbox while toggles are read and switched off, so resetting them cannot
		// be taken as a new answer.
		isCheckboxProcessing = true;
		for (int i = 0; i < questionObj.Count; i++)
		{
			GameObject checkboxes = questionObj[i];

			if (checkboxes.activeInHierarchy)
			{
				for (int j = 0; j < checkboxes.transform.childCount; j++)
				{
					if (checkboxes.transform.GetChild(j).GetComponent<Toggle>().isOn)
					{
						AssessmentData tempData = new AssessmentData();
						// The question number and metadata come from scores.Count, so answers must
						// be collected one per question in page and slot order to line up with
						// questionList. The stored score is the zero-based toggle index j.
						tempData.questionNumber = (scores.Count + 1).ToString();
						tempData.score = j.ToString();
						tempData.questionType = questionList[scores.Count].questionType;
						tempData.SAuid = questionList[scores.Count].SAuid;

						scores.Add(tempData);
					}

					checkboxes.transform.GetChild(j).GetComponent<Toggle>().isOn = false;
				}
			}
		}
		isCheckboxProcessing = false;

		// After the last page, every toggle is locked and the question area hidden before the
		// answers are submitted.
		if (currentPageIndex > totalPages)
		{
			for (int i = 0; i < questionObj.Count; i++)
			{
				GameObject checkboxes = questionObj[i];

				for (int j = 0; j < checkboxes.transform.childCount; j++)
				{
					checkboxes.transform.GetChild(j).GetComponent<Toggle>().interactable = false;
				}
			}

			questionArea.SetActive(false);

			if (MCP.userInfo != null)
			{
				MCP.Log("End of Self Assessment Questions Reached Normally - Self Assessment");

				string json = JsonMapper.ToJson(scores);

				InsightManager.Instance.loadingPanelObj.SetActive(true);
				// Submits as assessment number 3 with retry count 0, with success and failure
				// routed back to this class.
				StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 3, json, 0));
			}
			else
			{
				// Testing
				PostInsightDataSuccess();
			}
		}
		else
		{
			UpdateQuestions();

			string testNamingText = MCP.Text("insight_selfassessment01_mainassessment_title");
			if (Camera.main != null && InsightManager.Instance != null)
			{
				InsightManager.Instance.OverrideMainAssessmentText(testNamingText);
			}
		}
	}

	#endregion Button Functions

	public void NextState()
	{
		// Reads MCP.userInfo without a null check, so it must be set before this runs.
		if (!MCP.userInfo.simplifiedInsightRequired)
		{
			InsightManager.Instance.PlayAudioInstruction("selfAssessmentInstruction1");
		}

		// Recomputed here because Start may have skipped the calculation when no camera was
		// available.
		totalPages = Mathf.CeilToInt((float)questionList.Count / (float)3) - 1;

		// Update question header wwith current page
		string[] headerData = new string[2];
		headerData[0] = MCP.Text("insight_selfassessment02_maintitle_a");
		headerData[1] = MCP.Text("insight_selfassessment02_maintitle_b") + (currentPageIndex + 1).ToString() + "/" + (totalPages + 1).ToString();

		if (Camera.main != null && InsightManager.Instance != null)
		{
			InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, headerData);

			// Advances the manager's screen; the instruction text is then set again below, whether
			// or not a camera was present.
			InsightManager.Instance.NextScreen(false);
		}

		if (InsightManager.Instance != null)
			InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, headerData);

		// Shows the canvas that Start or Update hid.
		localCanvas.SetActive(true);
	}

	#region Data Functions

	private void GenerateTestData()
	{
		// Builds one entry per question with the answer equal to its 1-based position and logs the
		// list as JSON.
		testData = new List<TestData>();

		for (int i = 0; i < questionList.Count; i++)
		{
			TestData testRun = new TestData()
			{
				trialNumber = (i + 1).ToString(),
				givenAnswer = (i + 1).ToString(),
				answerTime = (i + 1).ToString()
			};

			testData.Add(testRun);
		}

		string json = JsonMapper.ToJson(testData);
		Debug.Log("TestData: " + json);
	}

	private void LoadTestData()
	{
		if (testData == null)
		{
			GenerateTestData();
		}

		// Replaces testData with the list parsed from this text resource under Resources.
		string path = "Test/Insight/SelfAssessment/01_full_random";
		string json = Resources.Load<TextAsset>(path).text;
		testData = JsonMapper.ToObject<List<TestData>>(json);
	}

	public void GenerateFakeData()
	{
		MCP.Log("Generate Fake Data - Self Assessment");

		LoadTestData();

		// Rebuilds scores for every question, taking each answer from the test data at the same
		// index, so the resource needs at least as many entries as questionList.
		scores.Clear();
		for (int i = 0; i < questionList.Count; i++)
		{
			AssessmentData tempData = new AssessmentData
			{
				questionNumber = (i + 1).ToString(),
				questionType = questionList[i].questionType,
				SAuid = questionList[i].SAuid
			};

			tempData.score = testData[i].givenAnswer;

			scores.Add(tempData);
		}

		string json = JsonMapper.ToJson(scores);

		if (MCP.userInfo != null)
		{
			InsightManager.Instance.loadingPanelObj.SetActive(true);
			StartCoroutine(InsightManager.Instance.PostInsightData(PostInsightDataSuccess, PostInsightDataFailed, 3, json, 0));
		}
		else
		{
			// Testing
			PostInsightDataSuccess();
		}
	}

	/// <summary>
	/// Starts a new round of attempts at retry number 0 and shows the loading panel while it runs.
	/// </summary>
	public void RetryPostInsightData(int assessmentNumber, string json, System.Action success)
	{
		InsightManager.Instance.loadingPanelObj.SetActive(true);
		PostInsightDataFailed(0, assessmentNumber, json, success);
	}
	#endregion Data Functions

	public class QuestionData
	{
		public string question;
		public string questionType;
		public string SAuid;
	}

	public class AssessmentData
	{
		public string questionNumber;
		public string score;
		public string questionType;
		public string SAuid;
	}

	/// <summary>
	/// Test answers loaded from JSON; only givenAnswer is used when building fake scores.
	/// </summary>
	private struct TestData
	{
		public string trialNumber;
		public string givenAnswer;
		public string answerTime;
	}

	public void PostInsightDataSuccess()
	{
		// Does nothing unless a main camera and InsightManager exist, which includes the direct
		// calls made when there is no user info.
		if (Camera.main != null && InsightManager.Instance != null)
		{
			InsightManager.Instance.loadingPanelObj.SetActive(false);
			MCP.Log("PostInsightDataSuccess - Self Assessment");

			InsightManager.Instance.SetLongTitleUnderline(false, false);
			InsightManager.Instance.ResetIntroTextPosition();
			InsightManager.Instance.SetInstructionText(MCP.Text("insight_selfassessment02_maintitle_a") + MCP.Text("insight_selfassessment02_maintitle_b"), instructionList, false, null);
			InsightManager.Instance.NextScreen(false);
			InsightManager.Instance.SetResultDialsDefault();

			// Ends the questionnaire by unloading its own scene once the manager has moved to the
			// next screen.
			SceneManager.UnloadSceneAsync("SelfAssessment");
			InsightManager.Instance.OverrideMainAssessmentText(MCP.Text("insight_selfassessment01_mainassessment_title"));
		}
	}

	public void PostInsightDataFailed(int _retryNumber, int assessmentNumber, string json, System.Action success)
	{
		// Once the retry number is above 3, the failure is handed to InsightManager with the
		// payload and callback; otherwise the post starts again with the same arguments and this
		// method as its failure handler.
		if (_retryNumber > 3)
		{
			// Retries failed
			InsightManager.Instance.loadingPanelObj.SetActive(false);
			InsightManager.Instance.PostInsightDataFailed(assessmentNumber, json, success);
		}
		else
		{
			// Retry
			StartCoroutine(InsightManager.Instance.PostInsightData(success, PostInsightDataFailed, assessmentNumber, json, _retryNumber));
		}
	}

	public void SkipAllAssessment()
	{
		MCP.Log("SkipAllAssessment - Self Assessment");

		// Skipping fills every answer from test data and submits it as a finished assessment.
		GenerateFakeData();
	}
}
