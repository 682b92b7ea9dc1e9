#define COROUTINE
#define LOG



#if UNITY_EDITOR
using UnityEditor;
#endif

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using TMPro;
using System;
using static ActivityMatrixEditor;
using PiReceipt;




public partial class OblavanSessions : MonoBehaviour
{
    //---------------------------------------------------------
    //             Private/Protected Member Variables
    //---------------------------------------------------------
    #region Private/Protected Member Variables
    
    static AudioInstructionSequences audioInstructionSequences;
    
    private float processComponentsTimer = 0f;
    private const int MAX_ADDITIONAL_COMPONENTS_TO_TRACK = 5;
    private int properStreak = 0;
    private int environmentIndex1;
    private int environmentIndex2;

    // Public
    [SerializeField] public Transform environments;
    [SerializeField] public TextMeshProUGUI dashboardTitle;
    [SerializeField] public GameObject pauseCanvas;
    [SerializeField] public GameObject pauseButton;
    [SerializeField] public GameObject pauseQuitButtonObj;
    [SerializeField] public Button overviewStartButton;
    [SerializeField] public Camera mainCam;
    [SerializeField] public CameraPosition normalCameraPosition;
    [SerializeField] public CameraPosition posterCameraPosition;
    [SerializeField] public OblavanSessions_PosterDisplay posterDisplayManager;
    [SerializeField] public Transform posterToggleButton;
    [SerializeField] public Image debugTimerFlag;
    [SerializeField] public Image debugAudioFlag;
    [SerializeField] public Image debugAnimFlag;
    [SerializeField] public TextMeshProUGUI debugGroupFlag;
    [SerializeField] public Toggle debugForceBoostCheckbox;
    [SerializeField] public Button skipOnboardingSessionsAudioButton;
    [SerializeField] public Button debugMenuButton;
    [SerializeField] public GameObject debugMenu;
    [SerializeField] public TextMeshProUGUI debugHairStyleText;
    [SerializeField] public TextMeshProUGUI debugTopStyleText;
    [SerializeField] public TextMeshProUGUI debugBottomsStyleText;
    [SerializeField] public TextMeshProUGUI debugCurrentComponentsText;
    [SerializeField] public GameObject equipmentPopup;
    [SerializeField] public GameObject ratingSubmittedAfterMidnightPopup;
    [SerializeField] public Button equipmentOffButton;
    [SerializeField] public GameObject audioWarningPopup;
    [SerializeField] public GameObject roomHolder;
    private List<AudioInstructionSequence> instructionAudio;
    private bool isHomeScreenLoading = false;
    private bool leavingThroughPopup = false;
    private bool audioFinished = false;
    private bool timerFinished = false;
    private bool animFinished = false;
    private bool readyFreezeHit = false;
    private bool nextInstructionCalled = false;
    private bool teachingGoFlagged = false;
    private bool goCalled = false;
    private bool useMTOnFirst = false;
    private bool useMTOnSecond;
    public ActivityMatrixEditor.ActivityMatrixV2Activity currentActivityV2 = null;
    private string exerciseCodeV2 = null;
    private int activityIndex;
    private int g_groupIndex;
    private ActivityMatrixEditor.ActivityMatrixV2PosterDataEntry posterDataEntryForGroupV2;
    private int currentRepeats = 0;
    public int currentActivityMaster;
    public int maxAchievedActivityMaster;
    public bool hasInstructionChanged = false;
    private bool coroutineStarted = false;
    private string currentTimeInSeconds;
    private string currentRepSec;
    private string currentTotalRepititions;
    private string[] mentalTaskStrings;
    
    [SerializeField] public SimpleDial ratingProgressDial;
    [SerializeField] public Image mtParent;
    
    [SerializeField] public TextMeshProUGUI mtDesc;
    [SerializeField] public TextMeshProUGUI typeOfExerciseObj;
    [SerializeField] public TextMeshProUGUI equipmentObj;
    [SerializeField] public TextMeshProUGUI setsObj;
    [SerializeField] public TextMeshProUGUI mentalTasksTextObj;
    [SerializeField] public GameObject mentalTasksActivityIconObj;
    [SerializeField] public GameObject mentalTasksRatingIconObj;
    
    [SerializeField] public Image faderObj;
    
    [SerializeField] public GameObject overviewBG;
    [SerializeField] public GameObject overviewMiddlePanel;
    [SerializeField] public GameObject overviewTextPanel;
    [SerializeField] public Transform waitingPopup;
    
    int day;

	public AudioClip readyClip;
	public AudioClip goClip;
	private AudioClip instructionUndefined;	
	
	
	//Animator params
	int activeLerps = 0;
	const int totalActivityNumber = 2;
	
	const string exitParam                      = "Exit";
	const string readyParam                     = "Ready";
	const string goParam                        = "Go";
	const string animFinishedParam              = "AnimFinished";
	const string intervalBeepParam              = "IntervalBeep";
	const string beanBagRootStandingCorrect     = "BeanBagRootStandingCorrect";
	const string allRepsCompleteParam           = "AllRepsComplete";
	
	//MT
	private InteractiveTimer timerScript;
	#endregion
	
	
	//Demo Video
    private AudioClip onboardingSessionsAudio;
    private bool isPlayingOnboardingAudio = false;
    
    //Coroutine
    private Coroutine nextInstructionCoroutine;
    private bool isSkipping = false;
    private bool fromPause = false;
    private bool audioFired = false;
    private bool clickFired = false;
    
    //Tutorial
    private int currentTutorialStep = 0;
    private int currentTutClipIndex = 0;
    [SerializeField] public List<AudioClip> mentalTaskTutorialClips;
    [SerializeField] public GameObject tutHandObj;
    [SerializeField] public GameObject tutMentalTaskParent;
    [SerializeField] public GameObject tutRatingsParent;
    [SerializeField] public GameObject tutVideoButton;
    [SerializeField] public GameObject tutMTIcon;
    [SerializeField] public Toggle tutEasyRatingToggle;
    [SerializeField] public GameObject tutEasyRatingTooltip;
    [SerializeField] public GameObject tutClickBlocker;
    [SerializeField] public GameObject tutBackButton;
    private float handMoveTimer = 0f;
    private GameObject clickPrefab;
    private bool startClicked = false;
    private bool startFinished = false;
    
    //State Machine
    private InternalState internalState = InternalState.Init;
    
    [SerializeField] public Animator currentAnimator;
    private MCP.ActivityRating activityRating = MCP.ActivityRating.None;
    private List<GroupInstructions> groupInstructions = new List<GroupInstructions>();
    private TextAsset activityMatrixV2JSON;
    public static ActivityMatrixV2 activityMatrixV2;
    [SerializeField] public GameObject overviewCanvas;
    [SerializeField] public GameObject mentalTaskCanvas;
    [SerializeField] public GameObject activityCanvas;
    [SerializeField] public GameObject leavingSessionsCanvas;
    [SerializeField] public GameObject sidebarCanvas;

    [SerializeField] public TextMeshProUGUI activityNumberTextObj;
    [SerializeField] public TextMeshProUGUI repeatsTextObj;
    [SerializeField] public List<TextMeshProUGUI> activityIDTextObjs;

    [SerializeField] public GameObject overviewScrollContentObj;
    [SerializeField] public GameObject mentalTaskScrollContentObj;
    [SerializeField] public GameObject activityScrollContentObj;

    [SerializeField] public Image startTimerButton;
    [SerializeField] public GameObject instructionNumberText;
    [SerializeField] public Image musicButtonImage;
    [SerializeField] public Image promptsAudioButtonImage;
    [SerializeField] public GameObject timerObj;
    private GameObject fullInstructionsParent = null;
    private GameObject singleInstructionsParent = null;
    private List<GameObject> activityTextObjs;
    private GameObject timerPrefab;

    [SerializeField] public List<Button> playbackButtons;
    [SerializeField] public GameObject startExerciseButton;
    [SerializeField] public GameObject ratingsTooltip;
    [SerializeField] public GameObject ratingCanvasObj;
    [SerializeField] public GameObject unableToPerformExercisePopupObj;
    [SerializeField] public Button ratingNextButton;
    [SerializeField] public Transform[] ratingToggles;
    [SerializeField] public InputField searchInputObj;
    [SerializeField] public InputField timeInputObj;
    [SerializeField] public Button timeButtonObj;
    [SerializeField] public InputField streakInputObj;
    [SerializeField] public Button streakButtonObj;
    [SerializeField] public Sprite playSprite;
    [SerializeField] public Sprite pauseSprite;
    [SerializeField] public Sprite muteMusicSprite;
    [SerializeField] public Sprite unmuteMusicSprite;
    [SerializeField] public Sprite mutePromptsAudioSprite;
    [SerializeField] public Sprite unmutePromptsAudioSprite;
    [SerializeField] public TextMeshProUGUI ratingsDialText;
    private Rect screenSize;
    private DateTime sessionStartDateTime;
    private DateTime startDateTime;
    private DateTime startDateTimeUTC;
    public List<List<string>> splitInstructionsV2;
    bool isInit = false;
    
    //Tag: Expander
    public GameObject expander;
    private bool setInstructions = false;
    
    //---------------------------------------------------------
    //            Public Member Variables
    //---------------------------------------------------------
    #region Public Member Variables
    
    public const string activityMatrixV2FilePath = "ActivityMatrix/activitymatrixV2_v6.99.sam";

    public static LowImpactExerciseCodeMappingGroupAudioLookupData lowImpactExerciseCodeMappingGroupAudioLookupData;
    private Coroutine tutStartCoroutine;
    private bool isActivityToRatingsTransitionActive = false;
    public List<RectTransform> tutHandTargets;
    
    #endregion

    //Prompts
    private AudioClip[] prompts;
    private AudioClip currentHalfwayPrompt;
    private AudioClip currentFiveSecondsToGoPrompt;
    private AudioClip previousHalfwayPrompt;
    private AudioClip previousFiveSecondsToGoPrompt;
    private bool playedHalfway;
    private bool playedFiveSecondsToGo;

    //Camera
    private Vector3 cameraStartPos;
    private Vector3 cameraEndPos;
    private Quaternion cameraStartRot;
    private Quaternion cameraEndRot;
    private Coroutine cameraLerpCoroutine;
    private float cameraLerpTimer;


    private void CleanUpState(InternalState state)
    {
        switch(state)
        {
            case InternalState.Overview:
                overviewCanvas.SetActive(false);
                break;
            case InternalState.MentalTask:
                mentalTaskCanvas.SetActive(false);
                break;
            case InternalState.MentalTaskTutorial:
                tutHandObj.SetActive(false);
                tutRatingsParent.SetActive(false);
                break;
            case InternalState.Activity:
                if(nextInstructionCoroutine != null)
                {
	                StopCoroutine(nextInstructionCoroutine);
                }
                if(GameObject.Find("Poster") != null)
                {
                    GameObject.Find("Poster").transform.position = new Vector3(GameObject.Find("Poster").transform.position.x, 34, GameObject.Find("Poster").transform.position.z);
                }
				currentAnimator.transform.parent.gameObject.SetActive(false);
				nextInstructionCalled = false;
                break;
            case InternalState.Rate:
				ResetRatingToggles();
				ratingCanvasObj.SetActive(false);
                break;
            default:
                break;
        }
        return;
    }
    
    private void InitState(InternalState state)
    {
        switch(state)
        {
            case InternalState.Overview:
				startClicked = false;
				if(currentAnimator != null && currentAnimator.isInitialized)
				    currentAnimator.SetInteger("ExCode", 0);
				StopCurrentAudioInstruction();
                posterDisplayManager.TurnOffPosterDisplay();
                posterDataEntryForGroupV2 = null;
                posterDisplayManager.Set3DPosterVisibility(roomHolder.transform, posterDataEntryForGroupV2);
                activityCanvas.SetActive(false);
                overviewCanvas.SetActive(true);
                if(overviewCanvas.activeInHierarchy)
                    StartCoroutine(StartupToOverviewTransition());
                if(nextInstructionCoroutine != null)
                {
	                StopCoroutine(nextInstructionCoroutine);
                }
                nextInstructionCalled = false;
				SetOverviewAttributes();
                if(singleInstructionsParent != null)
                singleInstructionsParent.SetActive(false);
                if(fullInstructionsParent != null)
                fullInstructionsParent.SetActive(true);
                SetInstructionsParent();
                processComponentsTimer = 0;
            break;
            case InternalState.MentalTask:
                startClicked = false;
                tutMentalTaskParent.SetActive(true);
                tutMTIcon.SetActive(true);
                mentalTaskCanvas.SetActive(true);
                SelectRandomMentalTask();
                if(singleInstructionsParent != null)
                singleInstructionsParent.SetActive(false);
                if(fullInstructionsParent != null)
                fullInstructionsParent.SetActive(true);
                SetInstructionsParent();
                break;
            case InternalState.MentalTaskTutorial:
                currentTutorialStep = 0;
                currentTutClipIndex = 0;
                tutMentalTaskParent.SetActive(true);
                
                ((RectTransform) tutMentalTaskParent.transform).localPosition = tutMentalTaskOnscreenPos;
                
                tutMTIcon.SetActive(true);
                tutVideoButton.SetActive(false);
                mentalTaskCanvas.SetActive(true);
                SelectRandomMentalTask();
                if(singleInstructionsParent != null)
                singleInstructionsParent.SetActive(false);
                if(fullInstructionsParent != null)
                fullInstructionsParent.SetActive(true);
                SetInstructionsParent();
                break;
            case InternalState.Activity:
            	startExerciseButton.SetActive(false);
                currentAnimator.transform.parent.gameObject.SetActive(true);
                currentAnimator.SetInteger("ExCode", int.Parse(exerciseCodeV2.Substring(1, 3)));
                minTeachingTimer = 0f;
                activityCanvas.SetActive(true);
                if(activityCanvas.activeInHierarchy)
                    StartCoroutine(ActivityStartTransition());
                currentAnimator.SetTrigger(goParam);
                currentAnimator.ResetTrigger(exitParam);
				currentAnimator.SetBool(intervalBeepParam, false);

                singleInstructionsParent.SetActive(true);
                fullInstructionsParent.SetActive(false);
                
                EmptyTimer();
                if(!instructionAudio[currentActivityMaster].Play())
                {
	                if(MCP.isDebug)
	                {
		                Debug.LogWarning("Activating audio warning popup");
		                audioWarningPopup.SetActive(true);
		                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx", 1f, 1f);
	                }
                }
                break;
            case InternalState.Rate:
                StopCurrentAudioInstruction();
                activityCanvas.SetActive(false);
                InitRate();
            break;
        }
        return;
    }

    public void ChangeState(InternalState _state)
    {
        MCP.Log("OblavanSessions::ChangeState("+_state.ToString()+") called",1);
        CleanUpState(internalState);
        internalState = _state;
        InitState(internalState);
    }

    public void SetCurrentActivityDifficulty()
    {
        if(currentActivityMaster >= currentActivityV2.times.Length )
        {
            return;
        }
        
        currentTotalRepititions = currentActivityV2.numberOfSets.ToString();
        currentTimeInSeconds = currentActivityV2.times[currentActivityMaster].ToString();
        if(currentActivityV2.beepIntervals.Length != 0) 
            currentRepSec = currentActivityV2.beepIntervals[currentActivityMaster].ToString();
    }
    
    private void SplitInstructions()
    {
        MCP.Log("OblavanSessions::SplitInstructions() called",1);
        groupInstructions = new List<GroupInstructions>();
        int gIndex = 0;
        currentActivityMaster = 0;
        groupInstructions.Add(new GroupInstructions());
        if(currentActivityV2 != null)
        {
            splitInstructionsV2 = new List<List<string>>();
            foreach(string str in currentActivityV2.exerciseGroupsText)
            {
                var list = new List<string>();
                if(str.Contains("|"))
                {
                    string[] s = str.Split('|');
                    foreach(string s2 in s)
                    {
                        list.Add(s2);
                    }
                }
                else
                {
                    list.Add(str);
                }
                splitInstructionsV2.Add(list);
            }
            for(int i = 0; i < splitInstructionsV2.Count; i++)
            {
                for(int j = 0; j < splitInstructionsV2[i].Count; j++)
                {
                    splitInstructionsV2[i][j] = splitInstructionsV2[i][j].TrimStart(trimChars);
                    if(splitInstructionsV2[i][j].Length > 0)
                    {
                        splitInstructionsV2[i][j] = splitInstructionsV2[i][j].Replace("time(s)","times");
                        splitInstructionsV2[i][j] = splitInstructionsV2[i][j].Replace("1 times","1 time");
                        splitInstructionsV2[i][j] = splitInstructionsV2[i][j].Replace("\n",string.Empty);
                        splitInstructionsV2[i][j] = splitInstructionsV2[i][j].Replace("*",string.Empty);
                    }
                    if(groupInstructions[gIndex] != null)
                    {
                        if(currentActivityV2.groupTypes[gIndex] == ActivityMatrixV2GroupType.REST)
                        {
                            groupInstructions[gIndex].hasRest = true;
                        }
                        if(currentActivityV2.groupTypes[gIndex] == ActivityMatrixV2GroupType.TIME)
                        {
                            groupInstructions[gIndex].hasTime = true;
                        }
                        if(currentActivityV2.groupTypes[gIndex] == ActivityMatrixV2GroupType.TIME_WITH_BEEPS)
                        {
                            groupInstructions[gIndex].hasTime = true;
                            groupInstructions[gIndex].hasRepsec = true;
                        }
                        if(!string.IsNullOrEmpty(splitInstructionsV2[i][j]))
                        {
                            groupInstructions[gIndex].AddString(splitInstructionsV2[i][j]);
                        }
                        if(j == splitInstructionsV2[i].Count - 1)
                        {
                            
                            ++gIndex;
                            groupInstructions.Add(new GroupInstructions());
                        }
                    }
                    else
                    {
                        MCP.Log("groupInstruction is null", 1);
                    }
                }
            }
            groupInstructions[gIndex].AddString("");   
            groupInstructions[gIndex].hasTotalReps = true;
          
        }
        g_groupIndex = gIndex;
    }
    
    GameObject CreateScrollTextParent(GameObject scrollContentObj)
    {
        GameObject go = new GameObject();
        go.name = "ScrollParent";
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.pivot = new Vector2(0, 1);
        go.transform.SetParent(scrollContentObj.transform);
        go.transform.localScale = Vector3.one;
        
        rt.anchorMin = new Vector2(0,0);
        rt.anchorMax = new Vector2(1,1);
        RectTransform parentRT = scrollContentObj.GetComponent<RectTransform>();
        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, parentRT.rect.width);
        rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, parentRT.rect.height);
        rt.sizeDelta = new Vector2(parentRT.rect.width, parentRT.rect.height) ;
        
        Vector3 pos = new Vector3(15, 0, 0);
        go.transform.localPosition = pos;
        go.transform.localEulerAngles = Vector3.zero;
        rt.localPosition = new Vector3(15, 0, 0);
        return go;
    }
    
    public void CleanUpActivityText()
    {
	    MCP.Log("OblavanSessions:CleanUpActivityText() called",1);
	    if(fullInstructionsParent != null)
	    {
		    for(int i = fullInstructionsParent.transform.childCount - 1; i >= 0; i--)
		    {
			    DestroyImmediate(fullInstructionsParent.transform.GetChild( i ).gameObject );
		    }
	    }
	    if(singleInstructionsParent != null)
	    {
		    for(int i = singleInstructionsParent.transform.childCount - 1; i >= 0; i--)
		    {
			    DestroyImmediate(singleInstructionsParent.transform.GetChild( i ).gameObject );
		    }
		    activityTextObjs.Clear();
	    }
    }
    
    private IEnumerator ResetScrollPosition(GameObject scrollContentObj)
    {
	    ScrollRect scrollRect = scrollContentObj.transform.parent.parent.GetComponent<ScrollRect>();
	    scrollRect.velocity = Vector2.zero;
        yield return new WaitForEndOfFrame();
	    ((RectTransform)scrollContentObj.transform).localPosition = Vector3.zero;
	    scrollRect.velocity = Vector2.zero;
    }
    
    private void SetInstructionsParent()
    {
        MCP.Log("OblavanSessions::SetInstructionsParent() called",1);
        if(fullInstructionsParent != null)
        {
	        RectTransform rt = fullInstructionsParent.GetComponent<RectTransform>();
	        rt.localPosition = Vector3.zero;

	        switch(internalState)
            {
                case InternalState.Init:
                case InternalState.Overview:
                case InternalState.Rate:
	                fullInstructionsParent.transform.SetParent(overviewScrollContentObj.transform);
	                overviewScrollContentObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1, rt.rect.height);
	                StartCoroutine(ResetScrollPosition(overviewScrollContentObj));
	                break;
                case InternalState.MentalTask:
                case InternalState.MentalTaskTutorial:
	                fullInstructionsParent.transform.SetParent(mentalTaskScrollContentObj.transform);
	                mentalTaskScrollContentObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1, rt.rect.height);
	                StartCoroutine(ResetScrollPosition(mentalTaskScrollContentObj));
	                break;
                case InternalState.Activity:
	                fullInstructionsParent.transform.SetParent(activityScrollContentObj.transform);
	                activityScrollContentObj.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, rt.rect.height);
	                StartCoroutine(ResetScrollPosition(activityScrollContentObj));
                    break;
            }
	        
	        fullInstructionsParent.transform.localEulerAngles = Vector3.zero;
	        fullInstructionsParent.transform.localScale = Vector3.one;
	        fullInstructionsParent.GetComponent<RectTransform>().localPosition = Vector3.zero;
        }
    }
    
    private void CreateActivityText(List<GroupInstructions> groupInstructions)
    {
        MCP.Log("OblavanSessions::CreateActivityText() called",1);
        if(fullInstructionsParent == null)
        {
        	fullInstructionsParent = CreateScrollTextParent(overviewScrollContentObj);
        }
        if(singleInstructionsParent == null)
        {
	        singleInstructionsParent = CreateScrollTextParent(activityScrollContentObj);
	        
        }
        overviewScrollContentObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1, 0);
        overviewScrollContentObj.transform.localPosition = new Vector3(15, 0, 0);
        overviewScrollContentObj.transform.localEulerAngles = Vector3.zero;
        activityScrollContentObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1, 0);
        activityScrollContentObj.transform.localPosition = new Vector3(15, 0, 0);
        activityScrollContentObj.transform.localEulerAngles = Vector3.zero;

        
        RectTransform instructionOverviewRect = fullInstructionsParent.GetComponent<RectTransform>();
        RectTransform instructionTimerRect = singleInstructionsParent.GetComponent<RectTransform>();
        instructionOverviewRect.sizeDelta = Vector2.zero; 
        instructionOverviewRect.localPosition = new Vector3(15, 0, 0);
        instructionTimerRect.sizeDelta = Vector2.zero; 
        instructionTimerRect.localPosition = new Vector3(15, 0, 0);
        
        float xStartPos = screenSize.width * 0.02f;
        float yStartPos = screenSize.height * 0.04f;
        float yStartPosTimer = screenSize.height * 0.02f;
        float largestHeight = 0f;
        for(int i = 0; i<groupInstructions.Count-1; ++i)
        {
            int fontSize = 16;
            GUIStyle style = new GUIStyle{alignment = TextAnchor.UpperLeft, font = SolriVioUtility.defaultFont, wordWrap = true, fontSize = fontSize};

            string displayString = string.Empty;
            
            for(int j = 0; j<groupInstructions[i].GetStringArray().Length;++j)
            {
                string s = groupInstructions[i].GetStringArray()[j];
                if(s != null)
                displayString += s;
                
                if(j+1 < groupInstructions[i].GetStringArray().Length)
                {
                    if(groupInstructions[i].GetStringArray()[j+1] != null)
                    displayString += "\n";
                }
            }
            
            int heightIncrease = 0;
            if(i == 0 && (exerciseCodeV2 == "F119" || exerciseCodeV2 == "F185"))
            {
	            heightIncrease = 50;
            }
            
            float maxWidth = screenSize.width * 0.225f;
            float h = style.CalcHeight(new GUIContent(displayString), maxWidth) + 10 + heightIncrease;
            if(h > largestHeight)
            {
	            largestHeight = h;
            }
            GameObject go = MakeLabel(fullInstructionsParent, new Rect(xStartPos, yStartPos, maxWidth, h), displayString, TextAnchor.UpperLeft, style);
            go.transform.localEulerAngles = Vector3.zero;
            
            BuildTextColorSwapper textColRef = go.AddComponent<BuildTextColorSwapper>();
            BuildFontSwapper fontRef = go.AddComponent<BuildFontSwapper>();
	        fontRef.m_TextMeshProToSwap = go.GetComponent<TextMeshProUGUI>();
            
            textColRef.m_asMapper = new ColorTypeMapper[] {
                    new ColorTypeMapper( EBuildID.UNIVERSAL, ColourBank.ColourType.GreyDark, 1.0f),
                };

            fontRef.m_asMapper = new FontTypeMapper[] {
	            new FontTypeMapper( EBuildID.UNIVERSAL, null, go.GetComponent<TextMeshProUGUI>().font, 1.0f,
		            FontStyles.Normal, 0),
            };
            
            
            GameObject numGO = (GameObject)Instantiate(Resources.Load("Prefabs/InstructionNumber"));
            RectTransform numRT = numGO.GetComponent<RectTransform>();
            numGO.transform.SetParent( fullInstructionsParent.transform );
            numRT.localScale = Vector3.one;
            numRT.localEulerAngles = Vector3.zero;
            RectTransform gORT = go.GetComponent<RectTransform>();
            float yPos = gORT.localPosition.y + gORT.sizeDelta.y - numRT.sizeDelta.y * 0.75f;
            float xPos = gORT.localPosition.x - numRT.sizeDelta.x;
            numRT.localPosition = new Vector3(xPos, yPos);
            Transform numBg = numGO.transform.Find("Text");
            if(numBg.GetComponent<TextMeshProUGUI>() != null)
            {
                numBg.GetComponent<TextMeshProUGUI>().text = (i+1).ToString();
            }
            if(numBg.GetComponent<UnityEngine.UI.Text>() != null)
            {
                numBg.GetComponent<UnityEngine.UI.Text>().text = (i+1).ToString();
            }
            
            GameObject go3 = MakeLabel(singleInstructionsParent, new Rect(xStartPos - (screenSize.width * 0.03f), yStartPosTimer, maxWidth, h), displayString, TextAnchor.UpperLeft, style); 
            go3.transform.localEulerAngles = Vector3.zero;
            go3.AddComponent<BuildTextColorSwapper>().m_asMapper = new ColorTypeMapper[] {
                new ColorTypeMapper( EBuildID.UNIVERSAL, ColourBank.ColourType.GreyDark, 1.0f),
            };
            activityTextObjs.Add(go3);
            yStartPos += h + (screenSize.height * 0.02f);
            go3.SetActive(false);
        }
        SetInstructionsParent();
        overviewScrollContentObj.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, yStartPos);
        overviewScrollContentObj.transform.localScale = Vector3.one;
        overviewScrollContentObj.transform.localPosition = new Vector3(15, 0, 0);
        activityScrollContentObj.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, yStartPos);
        activityScrollContentObj.transform.localScale = Vector3.one;
        activityScrollContentObj.transform.localPosition = new Vector3(15, 0, 0);
        instructionOverviewRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, yStartPos);
        instructionOverviewRect.localScale = Vector3.one;
        instructionOverviewRect.localPosition = new Vector3(15, 0, 0);
        instructionTimerRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, largestHeight);
        instructionTimerRect.localScale = Vector3.one;
        instructionTimerRect.localPosition = new Vector3(15, 0, 0);
        
        StartCoroutine(HighlightAndResizeForCurrentInstruction(activityTextObjs[currentActivityMaster], null, 0f));
    }
}
