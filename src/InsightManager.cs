/*
 * Drives a multi-assessment insight session. Each assessment scene from a build-specific list is
 * loaded additively, and the user steps through numbered screens for it: welcome, device choice,
 * skills, instructions, practice, main run and completion. Start builds a string-keyed dictionary
 * of spoken instructions, then either plays the intro or resumes a saved position. NextScreen and
 * ContinueNextScreen advance the shared currentScreenIndex and currentInsightIndex, and Update
 * shows the matching assessment canvas every frame. After the last assessment a chain of server
 * calls runs, each success starting the next and each failure retrying until its count passes 3,
 * ending in the results menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.SceneManagement;
using LitJson;
using System.Collections;

/// <summary>
/// One live instance is expected. Start stores itself in the static Instance, OnSceneLoaded calls
/// back through that field, and OnEnable/OnDisable tie the sceneLoaded subscription to this
/// component's enabled state.
/// </summary>
public class InsightManager : MonoBehaviour{
    /// <summary>
    /// The instruction most recently chosen by PlayAudioInstruction. ReplayAudio,
    /// PauseAudioInstructions and ResumeAudioInstructions act on it, and do nothing while it still
    /// equals InvalidClipInfo, which holds until the first instruction is picked.
    /// </summary>
    public InsightManager.SAudioPlaybackInfo currentAudioInstruction = InsightManager.SAudioPlaybackInfo.InvalidClipInfo;

    /// <summary>
    /// Pairs a clip with the seconds TriggerCurrentAudioInfo waits before playing it; every entry
    /// Start builds uses 0.5 seconds.
    /// </summary>
    public struct SAudioPlaybackInfo
    {
        public AudioClip _AudioClip;
        public float _DelayBeforePlaying;
        public SAudioPlaybackInfo(AudioClip audioClip, float delayBeforePlaying){
            _AudioClip = audioClip;
            _DelayBeforePlaying = delayBeforePlaying;
        }
        /// <summary>
        /// The clip is compared through UnityEngine.Object's overloaded ==, so a destroyed clip
        /// compares equal to null; the delay is then compared exactly. ReplayAudio and the
        /// pause/resume methods use this operator to detect InvalidClipInfo.
        /// </summary>
        public static bool operator ==(SAudioPlaybackInfo sCompareThis, SAudioPlaybackInfo sToThis)
        {
            return (sCompareThis._AudioClip == sToThis._AudioClip ) && (sCompareThis._DelayBeforePlaying == sToThis._DelayBeforePlaying);
        }
        public static bool operator !=(SAudioPlaybackInfo sCompareThis, SAudioPlaybackInfo sToThis)
        {
            return !(sCompareThis == sToThis);
        }
        /// <summary>
        /// Equals and GetHashCode use ValueType's default field-based behaviour rather than the
        /// Unity null rules the operators apply.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString(){
            return string.Format("[SAudioPlaybackInfo]");
        }

        /// <summary>
        /// Sentinel for "no instruction": a null clip with a delay of -1, a pairing no dictionary
        /// entry uses because every entry carries 0.5.
        /// </summary>
        public static SAudioPlaybackInfo InvalidClipInfo = new SAudioPlaybackInfo(null, -1);
    }

	//singleton pattern, create instance
	public static InsightManager Instance;

	/// <summary>
	/// Upload numbers that PostInsightData takes for the junior memory assessments.
	/// </summary>
	public enum InsightAssessments
	{
		/// <summary>
		/// These values match the 121 and 122 cases in PostInsightData's URL switch, so passing
		/// them cast to int as the assessment number selects the junior memory upload endpoints.
		/// </summary>
		MemorySelf = 121,
		MemorySelfDelayed = 122
	}

    /// <summary>
    /// Device and input codes stored as text. NextScreen sets them from the index of a selected
    /// toggle, or to the fixed codes 4 and 3 in a simplified session, and copies them into the
    /// member profile.
    /// </summary>
    private string device = "0";
    private string input = "0";

	//screen management
	public int currentScreenIndex;
	/// <summary>
	/// Position in insightSceneNames. ContinueNextScreen increments it when the screens wrap, and
	/// the server's sanity number overwrites it on scene load and on resume. It also indexes
	/// insightNumberObjects in LoadScreen's case 6, so it must be a valid badge index there.
	/// </summary>
	public int currentInsightIndex;
    /// <summary>
    /// Name of the scene last loaded additively by
    /// LoadNextSceneGetInsightAssessmentSanityNumberSuccess; in this class it is only logged.
    /// </summary>
    private string currentSceneName;

    //background
    public Light directionalLight;
    public GameObject backgroundObj;
    public Image backgroundObjectSprite;
    /// <summary>
    /// Indexes both background sprite arrays in Update, so each array needs an entry at the current
    /// build index.
    /// </summary>
    private int altBackgroundIndex = SolriVioUtility.GetCurrentBuildIndex();

    //references to panels
    public List<GameObject> insightScreens;
    public TextMeshProUGUI insightIntroBodyText;
    public TextMeshProUGUI dashboardTitle;
    public GameObject assessmentTitleObject;
    public TextMeshProUGUI brainSkillsMeasuredTextObj;
    public TextMeshProUGUI topPanelBrainSkillsTitleObj;
    public GameObject referenceObj;
    public GameObject referenceIconObj;
    public TextMeshProUGUI mainAssessmentTitleTextObject;
    public TextMeshProUGUI mainAssessmentLongTitleTextObject;
    public TextMeshProUGUI instructionNumberObject;
    public TextMeshProUGUI instructionTextObject;
    /// <summary>
    /// Shown for the length of each server call in this class. Success handlers hide it, and most
    /// failure handlers hide it before opening their error popup.
    /// </summary>
    public GameObject loadingPanelObj;
    public TextMeshProUGUI deviceTextObject;
    /// <summary>
    /// Markers that Start moves under the previously chosen device and input toggles, so the user
    /// sees the last session's choice.
    /// </summary>
    public GameObject prevDeviceUsedObject;
    public GameObject prevInputUsedObject;
    public GameObject deviceNextButton;
    /// <summary>
    /// ToggleDevice and ToggleInput keep each group single-choice. NextScreen stores the index of a
    /// toggle that is on as the code, with the last one found winning.
    /// </summary>
    public List<Toggle> deviceToggleObjects;
    public List<Toggle> inputToggleObjects;
    /// <summary>
    /// Index 2 is hidden by SetupSelfAssessmentIntro and shown again by ResetIntroTextPosition, so
    /// the list needs at least three entries.
    /// </summary>
    public List<GameObject> replayAudioButtons;
    public GameObject previousInstructionButton;
    public GameObject selectDeviceTooltip;
    public GameObject referencePopupObj;
    public TextMeshProUGUI referencePopupTextObj;
    /// <summary>
    /// Parent canvas passed to every error popup created by the retry handlers.
    /// </summary>
    public GameObject localCanvas;

    //assessment management
    private int currentInstructionIndex;
    /// <summary>
    /// Filled once in Start from BuildSpecific_GetInsightSceneNames. Its Count is the session
    /// length that the screen logic compares against to decide when results are posted.
    /// </summary>
    private List<string> insightSceneNames;
    /// <summary>
    /// Pages of the current assessment's instructions, set by LoadInstructionsIntoTextObjects and
    /// stepped through by NextInstruction and PreviousInstruction.
    /// </summary>
    private List<string> instructionText;

    //String constants
    const string TITLE_MAIN = "insight_welcome01_maintitle_a";

    /// <summary>
    /// Keys for audioInstructions. Start adds entries under these names and PlayAudioInstruction
    /// looks them up; a key with no entry plays the silent clip instead.
    /// </summary>
    const string DICT_KEY_INTRO = "introAudio";
    const string DICT_KEY_DEVICE_1 = "deviceAudio1";
    const string DICT_KEY_DEVICE_2 = "deviceAudio2";
    const string DICT_KEY_ATTENTION_1 = "attentionInstruction1";
    const string DICT_KEY_ATTENTION_2 = "attentionInstruction2";
    const string DICT_KEY_ATTENTION_3 = "attentionInstruction3";
    const string DICT_KEY_CORSIBLOCKS_1 = "corsiblocksInstruction1";
    const string DICT_KEY_SELFASSESSMENT_1 = "selfAssessmentInstruction1";
    const string DICT_KEY_BALANCE_1 = "balanceInstruction1";
    const string DICT_KEY_BALANCE_2 = "balanceInstruction2";
    const string DICT_KEY_BALANCE_3 = "balanceInstruction3";
    const string DICT_KEY_BALANCE_4 = "balanceInstruction4";
    const string DICT_KEY_BALANCE_5 = "balanceInstruction5";
    const string DICT_KEY_BALANCE_6 = "balanceInstruction6";
    const string DICT_KEY_BALANCE_7 = "balanceInstruction7";
    const string DICT_KEY_STM_1 = "shortTermMemoryInstruction1";
    const string DICT_KEY_LTM_1 = "longTermMemoryInstruction1";
    const string DICT_KEY_DIGITSPAN_PRACTICE_1 = "digitspanPractice1";
    const string DICT_KEY_DIGITSPAN_1 = "digitspanInstruction1";

    const string DICT_KEY_CORSIBLOCKS_PRACTICE_1 = "corsiblocksPractice1";
    const string DICT_KEY_CORSIBLOCKS_PRACTICE_3 = "corsiblocksPractice3";

    const string DICT_KEY_ATTENTION_PRACTICE_1 = "attentionPractice1";
    const string DICT_KEY_ATTENTION_PRACTICE_2 = "attentionPractice2";

    /// <summary>
    /// The go/no-go keys get entries only in the junior branch. The task-switching bookend is added
    /// by both branches, and the task-switching instructions only by the junior one.
    /// </summary>
    const string DICT_KEY_GONOGO_BOOKEND_1 = "gonogoBookend01";
    const string DICT_KEY_GONOGO_INSTRUCTION_1 = "gonogoInstruction01";
    const string DICT_KEY_GONOGO_INSTRUCTION_2 = "gonogoInstruction02";
    const string DICT_KEY_GONOGO_PRACTICE_1 = "gonogoPractice1";

    const string DICT_KEY_TASKSWITCH_BOOKEND = "taskSwitchingBookend";
    const string DICT_KEY_TASKSWITCH_INSTRUCTION_1 = "taskSwitchingInstruction1";
    const string DICT_KEY_TASKSWITCH_INSTRUCTION_2 = "taskSwitchingInstruction2";

    /// <summary>
    /// Re-entry guard for ToggleDevice and ToggleInput. Setting a Toggle's isOn raises its
    /// onValueChanged event; any nested call made from that event sees the flag and returns without
    /// changes.
    /// </summary>
    private bool isToggling = false;

    // Screens
    [NonSerialized]
    public GameObject demoCanvas;
    /// <summary>
    /// The canvases belong to the additively loaded assessment scene, so they are not serialized.
    /// Update looks each one up by name every frame while it is null, and LoadScreen's case 6
    /// clears all three so the next scene's canvases are found.
    /// </summary>
    [NonSerialized]
    public GameObject practiceCanvas;
    [NonSerialized]
    public GameObject mainCanvas;

    /// <summary>
    /// Background sprites for screens 2 and above, chosen in Update. The third set is used on the
    /// last assessment once the screen index passes 3; the second set is used otherwise.
    /// </summary>
    public Sprite[] secondBackgroundSprites;
    public Sprite[] thirdBackgroundSprites;

	//references to sub objects
	public GameObject[] insightNumberObjects;
	/// <summary>
	/// Receives the sprite of the current entry in insightNumberObjects when LoadScreen reaches
	/// case 6. Those badges are switched on for every index up to currentInsightIndex.
	/// </summary>
	public GameObject insightCompleteNumberObj;
	public TextMeshProUGUI numberOfAssessmentsCompleteText;

	public GameObject mainAssessmentOverlay;

    //audio
    private AudioClip silentClip;
    /// <summary>
    /// Set while a saved session is being resumed. It lets NextScreen skip the device-selection
    /// check and makes LoadInstructionsIntoTextObjects keep the loading panel up;
    /// ContinueNextScreen clears it after every step. It is static, so it outlives this component.
    /// </summary>
    public static bool resumeApplied = false;

    /// <summary>
    /// Key to clip and delay, filled only in Start with Add, which throws on a repeated key. No key
    /// may therefore appear in both the app-specific block and the local block.
    /// </summary>
    private Dictionary<string, SAudioPlaybackInfo> audioInstructions;

    /// <summary>
    /// Set when results posting starts and not cleared in this class. ContinueNextScreen,
    /// LoadNextScene and the sanity-number callback can each reach the posting step; the flag
    /// limits PostInsightResults to one call.
    /// </summary>
    private bool postingResults = false;
    /// <summary>
    /// Handle of the pending delayed playback. It is kept so a new or replayed instruction can
    /// cancel the old one before its delay ends, and the old clip does not also start.
    /// </summary>
    private Coroutine triggerCurrentAudioInfoCoroutine = null;

    /// <summary>
    /// Working copy of the profile's general-information list and this session's entry. Both are
    /// carried from RunUpdateCurrentInsightRoutine to GetCommitmentFromServerSuccess across the
    /// commitment request.
    /// </summary>
    private List<MCP.GeneralInformation> currentGeneralData;
    private MCP.GeneralInformation genInfo;

    /// <summary>
    /// Sound settings in effect before Start forced sound on at full effects volume; OnDestroy
    /// restores them.
    /// </summary>
    private bool cachedSoundEnabled;
    private float cachedSfxlevel;

    /// <summary>
    /// True when the profile's vanity insight number is 0. It selects the first-time greeting and
    /// device clip, and hides the previous-choice markers.
    /// </summary>
    private bool isFirstInsight = false;

    /// <summary>
    /// Turned on by Start when there is no user info.
    /// </summary>
    public GameObject debugListener;

    public TextMeshProUGUI screenTitleTMP;

    /// <summary>
    /// Waits two seconds of scaled time and then starts an asynchronous unload. Because it is
    /// static, it runs on whichever MonoBehaviour starts it.
    /// </summary>
    public static IEnumerator UnloadSceneWithDelay(string sceneName) {
        yield return new WaitForSeconds(2f);
        SceneManager.UnloadSceneAsync (sceneName);
    }

    /// <summary>
    /// Order matters here. Instance is set first, then sound is forced on and the clip dictionary
    /// is filled, and only after that does the intro play or the resume begin, since both read the
    /// dictionary.
    /// </summary>
    void Start(){
		
		Instance = this;

        SoundManager.Instance.FadeMusicToNone(2.5f);

        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_insight");

        // The current sound state is cached before sound is forced on at full effects volume, so
        // spoken instructions are audible; OnDestroy puts the cached values back.
        UpdateSoundCaches(SoundManager.Instance.GetSoundEnabled(), SoundManager.Instance.GetSoundVolume());
        SoundManager.Instance.SetSoundEnabled(true);
        SoundManager.Instance.SetSFXVolume(1.0f);

        audioInstructions = new Dictionary<string, SAudioPlaybackInfo>();
   
        //load text 
        if (!SolriVioUtility.isInit){StartCoroutine(SolriVioUtility.Init());}
        // Simplified sessions get a different welcome text and, further down, a reduced clip set.
        if (MCP.userInfo.simplifiedInsightRequired) { insightIntroBodyText.text = MCP.Text("insight_welcomesimplified01_actionspacetext");} else { insightIntroBodyText.text = MCP.Text("insight_welcome01_actionspacetext"); }

        // Bookend clips differ per app type. Simplified sessions skip this block, so their
        // bookends fall back to the silent clip, and an unlisted app type adds nothing.
        if (!MCP.userInfo.simplifiedInsightRequired)
        {
            //App specific audio instructions
            switch (SolriVioUtility.GetAppType(MCP.appType))
            {
                case SolriVioUtility.AppType.OBLAVAN_WOMEN:
                    // If no resource exists at a path, the cast gives a null clip, and
                    // PlayAudioInstruction treats that key as if it were missing.
                    audioInstructions.Add("assessment01Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_bookend01_sidebartext_WOMEN") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment02Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment03Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_bookend01_sidebartext_WOMEN") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment04Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment04_bookend01_sidebartext_WOMEN") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05aBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05a_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05bBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05b_bookend01_sidebartext_WOMEN") as AudioClip, 0.5f));
                    audioInstructions.Add("selfassessmentBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_selfassessment01_bookend_sidebartext_WOMEN") as AudioClip, 0.5f));
                    break;
                case SolriVioUtility.AppType.OBLAVAN_MEN:
                case SolriVioUtility.AppType.OBLAVAN_ADULT:
                    audioInstructions.Add("assessment01Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment02Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment03Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment04Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment04_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05aBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05a_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05bBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05b_bookend01_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    audioInstructions.Add("selfassessmentBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_selfassessment01_bookend_sidebartext_BUSINESS") as AudioClip, 0.5f));
                    break;
                case SolriVioUtility.AppType.OBLAVAN_SPORT_UNIVERSAL:
                    audioInstructions.Add("assessment01Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_bookend01_sidebartext_SPORT") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment02Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_bookend01_sidebartext_SPORT") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment03Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_bookend01_sidebartext_SPORT") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment04Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment04_bookend01_sidebartext_SPORT") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05aBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05a_bookend01_sidebartext_SPORT") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05bBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05b_bookend01_sidebartext_SPORT") as AudioClip, 0.5f));
                    audioInstructions.Add("selfassessmentBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_selfassessment01_bookend_sidebartext_SPORT") as AudioClip, 0.5f));
                    break;
                case SolriVioUtility.AppType.OBLAVAN_YOUTH:
                    audioInstructions.Add("assessment01Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_bookend01_sidebartext_TEENS_BOTH") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment02Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_bookend01_sidebartext_TEENBOTH") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment03Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_bookend01_sidebartext_TEENS_BOTH") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment04Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment04_bookend01_sidebartext_TEENS_BOTH") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05aBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05a_bookend01_sidebartext_TEENBOTH") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05bBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05b_bookend01_sidebartext_TEENS_BOTH") as AudioClip, 0.5f));
                    audioInstructions.Add("selfassessmentBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_selfassessment01_bookend_sidebartext_TEENS_OBLAVAN") as AudioClip, 0.5f));
                    // Only the youth and junior branches add the reading-assessment clips,
                    // matching the scene lists that can contain ReadingAssessment.
                    audioInstructions.Add("assessment13Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment13_bookend01_sidebartext_TEEN") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment13Instruction01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment13_instruction01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment13Practice01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment13_practice01_sidebartext") as AudioClip, 0.5f));
                    break;
                case SolriVioUtility.AppType.OBLAVAN_JUNIOR:
                    // Junior maps the shared bookend keys to its own clips, so OnSceneLoaded can
                    // request the same keys whatever the app type. It also adds
                    // assessment09Bookend01, which only the go/no-go scene requests.
                    audioInstructions.Add("assessment01Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment09_bookend01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment02Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment10_bookend01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment03Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_bookend01_sidebartext_ZP30J") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment04Bookend01", new SAudioPlaybackInfo (Resources.Load ("Audio/Insight/insight_assessment11_bookend01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05aBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment12a_bookend01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment05bBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment12b_bookend01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("selfassessmentBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_selfassessment01_bookend_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment13Bookend01", new SAudioPlaybackInfo (Resources.Load ("Audio/Insight/insight_assessment13_bookend01_sidebartext_ZP30J") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment13Instruction01", new SAudioPlaybackInfo (Resources.Load ("Audio/Insight/insight_assessment13_instruction01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment13Practice01", new SAudioPlaybackInfo (Resources.Load ("Audio/Insight/insight_assessment13_practice01_sidebartext") as AudioClip, 0.5f));
                    audioInstructions.Add("assessment09Bookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment09_bookend01_sidebartext") as AudioClip, 0.5f));
                    break;
                default:
                    break;
            }
        }

        // Local instructions
        if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
        {
            // Non-junior builds get the full clip set for normal sessions, or only the intro for
            // simplified ones.
            if (!MCP.userInfo.simplifiedInsightRequired)
            {
                audioInstructions.Add(DICT_KEY_INTRO, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_welcome01_actionspacetext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_DEVICE_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_welcome02_actionspacetext01") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_DEVICE_2, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_welcome03_actionspacetext01") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_ATTENTION_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_ATTENTION_2, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_instruction02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_ATTENTION_3, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_mainassessment_question02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_CORSIBLOCKS_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_BALANCE_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_BALANCE_2, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_instruction02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_BALANCE_3, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext01") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_BALANCE_4, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext02") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_BALANCE_5, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext03") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_BALANCE_6, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext04") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_BALANCE_7, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext05") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_STM_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05a_instruction01_sidebartext01") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_LTM_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment05b_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_DIGITSPAN_PRACTICE_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment04_practice01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_DIGITSPAN_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment04_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_CORSIBLOCKS_PRACTICE_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_practice01_sidebaraction01") as AudioClip, 0.5f));
                audioInstructions.Add("corsiblocksPractice2", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_practice01_sidebaraction02") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_CORSIBLOCKS_PRACTICE_3, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment02_practice01_sidebartext") as AudioClip, 0.5f));
                // Both attention practice keys share one clip. LoadScreen plays the second key on
                // entering screen 4 when currentInsightIndex is 1, the second scene in the list.
                audioInstructions.Add(DICT_KEY_ATTENTION_PRACTICE_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_practice01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_ATTENTION_PRACTICE_2, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_practice01_sidebartext") as AudioClip, 0.5f));
                // For non-junior builds, the task-switching bookend reuses the youth clip added as
                // assessment01Bookend01.
                audioInstructions.Add(DICT_KEY_TASKSWITCH_BOOKEND, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_bookend01_sidebartext_TEENS_BOTH") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_SELFASSESSMENT_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_selfassessment01_question01_sidebartext") as AudioClip, 0.5f));
            }else
            {
                audioInstructions.Add(DICT_KEY_INTRO, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/instruction1_simplified_TEENADULTSPORT_v2") as AudioClip, 0.5f));
            }
        }else
        {
            // Junior builds put their own clips under the same keys; the literals used here equal
            // the constants.
            if (!MCP.userInfo.simplifiedInsightRequired)
            {
                audioInstructions.Add(DICT_KEY_INTRO, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_welcome01_actionspacetext_ZP30J") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_DEVICE_1, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_welcome02_actionspacetext01_ZP30J") as AudioClip, 0.5f));
                audioInstructions.Add(DICT_KEY_DEVICE_2, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_welcome03_actionspacetext01_ZP30J") as AudioClip, 0.5f));
                audioInstructions.Add("attentionInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment08_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("attentionInstruction2", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment08_instruction02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("attentionInstruction3", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment01_mainassessment_question02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("corsiblocksInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment10_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("corsiblocksPractice3", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment10_practice01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("gonogoBookend01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment09_bookend01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("gonogoInstruction01", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment09_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("gonogoInstruction02", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment09_instruction02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("gonogoPractice1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment09_practice01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("balanceInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("balanceInstruction2", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_instruction02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("balanceInstruction3", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext01") as AudioClip, 0.5f));
                audioInstructions.Add("balanceInstruction4", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext02") as AudioClip, 0.5f));
                audioInstructions.Add("balanceInstruction5", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext03") as AudioClip, 0.5f));
                audioInstructions.Add("balanceInstruction6", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext04") as AudioClip, 0.5f));
                audioInstructions.Add("balanceInstruction7", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment03_mainassessment_sidebartext05") as AudioClip, 0.5f));
                audioInstructions.Add("shortTermMemoryInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment12a_instruction01_sidebartext01") as AudioClip, 0.5f));
                audioInstructions.Add("longTermMemoryInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment12b_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("digitspanInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment11_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("digitspanPractice1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment11_practice01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("attentionPractice1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment08_practice01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("attentionPractice2", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment08_practice01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("taskSwitchingBookend", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment08_bookend01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("taskSwitchingInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment08_instruction01_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("taskSwitchingInstruction2", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_assessment08_instruction02_sidebartext") as AudioClip, 0.5f));
                audioInstructions.Add("selfAssessmentInstruction1", new SAudioPlaybackInfo(Resources.Load("Audio/Insight/insight_selfassessment01_question01_sidebartext") as AudioClip, 0.5f));
            }else{
                audioInstructions.Add(DICT_KEY_INTRO, new SAudioPlaybackInfo(Resources.Load("Audio/Insight/instruction1_simplified_JUNIOR_v2") as AudioClip, 0.5f));
            }
        }

        // PlayAudioInstruction substitutes this clip whenever a key is missing or its clip failed
        // to load, so the playback path still has a clip to play.
        silentClip =  Resources.Load("Audio/Activities/Silence5s") as AudioClip;

        if (MCP.userInfo == null){
            debugListener.SetActive(true);
		}
        if (!MCP.textResourcesLoaded) {StartCoroutine(SolriVioUtility.Init());}
        // The list is taken once here, and later bounds checks use its Count.
        insightSceneNames = BuildSpecific_GetInsightSceneNames();

        //Determine greeting
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null){
            // A vanity number of 0 selects the first-time path below.
            isFirstInsight = MCP.userInfo.memberProfile.currentInsightNumberVanity == 0;
        }

        // All progress badges start hidden. The resume and scene-load paths switch on those up to
        // the current index.
        for (int i = 0; i < insightNumberObjects.Length; ++i){ insightNumberObjects[i].SetActive(false);}

        string textString = string.Empty;

        if (isFirstInsight){
            textString += MCP.Text("insight_welcome02_actionspacetext01");

			prevDeviceUsedObject.SetActive(false);
			prevInputUsedObject.SetActive(false);

        }else{
            textString += MCP.Text("insight_welcome03_actionspacetext01");
            // The value -1 survives only when the user or profile is missing, and it hides the
            // markers. int.TryParse writes 0 on failure, so an unreadable stored code lands on
            // toggle 0.
            int prevDeviceValue = -1;
            int prevInputValue = -1;

            if(MCP.userInfo != null && MCP.userInfo.memberProfile != null) {
                int returnedPrevDevice = 0;
                int returnedPrevInput = 0;
                int.TryParse(MCP.userInfo.memberProfile.previousDevice, out returnedPrevDevice);
                int.TryParse(MCP.userInfo.memberProfile.previousInput, out returnedPrevInput);
                prevDeviceValue = returnedPrevDevice;
                prevInputValue = returnedPrevInput;
            }

            Vector3 prevDeviceMarkerPos = prevDeviceUsedObject.transform.localPosition;

            // Codes 0 to 2 move the marker under that toggle's Background child, first in drawing
            // order, at (11, 11); this needs at least three toggles. Any other code, such as 4
            // stored by a simplified session, leaves the marker where it was.
            switch (prevDeviceValue) {
                case -1:
                    prevDeviceUsedObject.SetActive(false);
                    break;
                case 0:
                case 1:
                case 2:
                    prevDeviceUsedObject.transform.SetParent(deviceToggleObjects[prevDeviceValue].transform.Find("Background"));
                    prevDeviceUsedObject.transform.SetAsFirstSibling();
                    prevDeviceMarkerPos = new Vector3(11.0f, 11.0f, 0.0f);
                    break;
                default:
                    break;
            }
            // Written back in every case; for codes outside 0 to 2 this is the original, unchanged
            // position.
            prevDeviceUsedObject.transform.localPosition = prevDeviceMarkerPos;
            Vector3 prevInputMarkerPos = prevInputUsedObject.transform.localPosition;

            // The input marker follows the same rule. A simplified session stores input 3, which
            // falls to the default branch.
            switch (prevInputValue) {
                case -1:
                    prevInputUsedObject.SetActive(false);
                    break;
                case 0:
                case 1:
                case 2:
                    prevInputUsedObject.transform.SetParent(inputToggleObjects[prevInputValue].transform.Find("Background"));
                    prevInputUsedObject.transform.SetAsFirstSibling();
                    prevInputMarkerPos = new Vector3(11.0f, 11.0f, 0.0f);
                    break;
                default:
                    break;
            }
            prevInputUsedObject.transform.localPosition = prevInputMarkerPos;

        }

        SetTitleText(MCP.Text(TITLE_MAIN));
        deviceTextObject.text = textString;

        //insight instructions
        instructionNumberObject.text = MCP.Text("insight_assessment01_instruction01_sidebartitle") + ((currentInstructionIndex + 1).ToString()) + ":";

        //jump to current scene if resuming a game
        if (MCP.insightState != null && MCP.insightState.currentScreen != null && MCP.insightState.currentAssessment != null){
            // A saved screen and assessment mean the session was left part-way. The server is
            // asked which assessment to resume before anything plays.
            ResumeCurrentInsight();
        }else{
            //load intro
            PlayAudioInstruction(DICT_KEY_INTRO);
        }

    }

    /// <summary>
    /// Reads the enabled flag and volume directly from SoundManager and stores them for OnDestroy.
    /// </summary>
    public void UpdateSoundCaches(bool _enabled, float _volume){
        cachedSoundEnabled = SoundManager.Instance.GetSoundEnabled();
        cachedSfxlevel = SoundManager.Instance.GetSoundVolume();
    }
	     
    /// <summary>
    /// Sends the vanity insight number with a retry count of 0. The success callback rebuilds the
    /// screen and assessment from the saved state.
    /// </summary>
    private void ResumeCurrentInsight(){
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.GetInsightAssessmentSanityNumber(ResumeCurrentInsightGetInsightAssessmentSanityNumberSuccess, GetInsightAssessmentSanityNumberFailed, MCP.userInfo.memberProfile.currentInsightNumberVanity, 0));
    }

    public void ResumeCurrentInsightGetInsightAssessmentSanityNumberSuccess(){

        loadingPanelObj.SetActive(false);
        
        // TryParse leaves 0 when the saved text is not a number, so unreadable state resumes at
        // the start.
        int screenIndex = 0;
        int.TryParse(MCP.insightState.currentScreen, out screenIndex);
        int assessmentIndex = 0;
        int.TryParse(MCP.insightState.currentAssessment, out assessmentIndex);

        // One is taken off because NextScreen below adds one back. Example: a saved screen of 5
        // becomes 4 here, then 2 by the instruction rule, and NextScreen shows screen 3.
        currentScreenIndex = screenIndex - 1;
        currentScreenIndex = currentScreenIndex >= 0 ? currentScreenIndex : 0;
        currentInsightIndex = assessmentIndex;
        currentInsightIndex = currentInsightIndex >= 0 ? currentInsightIndex : 0;
        //Resume main assessment screen rather than practice if something is wrong with the correct scene
        if (assessmentIndex != MCP.insightSanityAssessmentNumberData.insightSanityAssessmentIndexNeeded || MCP.insightSanityAssessmentNumberData.insightSanityAssessmentIndexNeeded == 0) {
            currentScreenIndex = 1;
        }
        //Resume instructions screens from the beginning
        if (currentScreenIndex > 2 && currentScreenIndex < 5) {
            currentScreenIndex = 2;
        }

        // From here on, the server's index replaces the saved assessment.
        currentInsightIndex = MCP.insightSanityAssessmentNumberData.insightSanityAssessmentIndexNeeded;

        // The lists put SelfAssessment last. When that final assessment is the one being resumed,
        // resume restarts at screen 1 as well.
        if (BuildSpecific_GetInsightSceneNames().Contains("SelfAssessment") && currentInsightIndex == insightSceneNames.Count - 1) {
            currentScreenIndex = 1;
        }

        // Each badge's parent is reset to no rotation. A slot is shown only if the list has an
        // assessment at that position, and its badge only up to the current index. Example: 7
        // scenes at index 2 show slots 0–6 with badges 0–2 on.
        for (int i = 0; i < insightNumberObjects.Length; ++i)
        {
            insightNumberObjects[i].transform.parent.localRotation = Quaternion.identity;
            insightNumberObjects[i].transform.parent.gameObject.SetActive(i <= BuildSpecific_GetInsightSceneNames().Count - 1);
            insightNumberObjects[i].SetActive(i <= currentInsightIndex);
        }

        // Resuming past the main run of the last assessment skips the screens and goes straight to
        // the results chain.
        if (currentInsightIndex == insightSceneNames.Count - 1 && currentScreenIndex >= 5)  {
            ResumeCurrentInsightLoadMenu();
            return;
        }

        // Set just before NextScreen so the device-selection check and the instruction loader
        // treat this step as a resume.
        resumeApplied = true;

        NextScreen();

        // On screen 5 or above, the completion dial is refreshed from currentInsightIndex.
        if (currentScreenIndex <= 1 || currentScreenIndex >= 5){
            if (currentScreenIndex >= 5){
                SetResultDialsDefault();
            }
        }

    }

    /// <summary>
    /// Marks the menu as entered from an insight and fetches the overview results.
    /// GoToResultsSuccess then continues the same chain the normal finish uses from account info
    /// onward.
    /// </summary>
    private void ResumeCurrentInsightLoadMenu() {
        MCP.comingFromInsight = true;
        loadingPanelObj.gameObject.SetActive(true);
        StartCoroutine(MCP.GetOverviewResults(GoToResultsSuccess, GoToResultsFailed, 0, ""));
    }

	public void SetTitleText(string _titleText){

        screenTitleTMP.text = _titleText;
	}

	/// <summary>
	/// Runs every frame because the assessment canvases live in an additively loaded scene that can
	/// appear after a screen change. Each canvas is found by name, shown only on its own screen,
	/// and pointed at the main camera.
	/// </summary>
	void Update(){

        // Both demoCanvas and practiceCanvas are looked up by the name PracticeCanvas, so they
        // normally hold the same object: screen 3 shows it as the demo and screen 4 as the
        // practice.
        if (demoCanvas == null){
            demoCanvas = GameObject.Find("PracticeCanvas");
        }
        if (demoCanvas != null && currentScreenIndex == 3){
            demoCanvas.SetActive(true);
            demoCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        if (practiceCanvas == null){practiceCanvas =  GameObject.Find("PracticeCanvas");}
        if (mainCanvas == null){mainCanvas = GameObject.Find("MainCanvas");}

        // When both references carry the same name, a single canvas serves both runs and is shown
        // only on screens 4 and 5.
        if (mainCanvas != null && practiceCanvas != null && mainCanvas.name == practiceCanvas.name){
            if (currentScreenIndex == 4 || currentScreenIndex == 5){
                mainCanvas.SetActive(true);
                mainCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
            }else{
                mainCanvas.SetActive(false);
            }
        }else{
            if (practiceCanvas != null){
                if (currentScreenIndex == 4){
                    practiceCanvas.SetActive(true);
                    practiceCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
                }else{
                    // Hide the practice canvas away from screen 4, except in two cases: when it
                    // shares the main canvas's name, or when it is also the demo canvas on screen
                    // 3. In the second case it would otherwise be switched off right after the
                    // demo check showed it.
                    if ((mainCanvas == null || mainCanvas.name != practiceCanvas.name) && !(currentScreenIndex == 3 && practiceCanvas == demoCanvas)){
                        practiceCanvas.SetActive(false);
                    }
                }
            }
            if (mainCanvas != null){
                if (currentScreenIndex == 5){
                    mainCanvas.SetActive(true);
                    mainCanvas.GetComponent<Canvas>().worldCamera = Camera.main;
                }else{
                    if (practiceCanvas == null || mainCanvas.name != practiceCanvas.name){
                        mainCanvas.SetActive(false);
                    }
                }
            }
        }

        // On screen 2, once the index has reached the list length and posting has not started, the
        // loading panel is hidden.
        if (currentScreenIndex == 2 && currentInsightIndex <= insightSceneNames.Count){
            if (currentInsightIndex == insightSceneNames.Count && !postingResults){
                loadingPanelObj.SetActive(false);
            }
        }

        if (currentScreenIndex >= 2 && backgroundObjectSprite != null)
        {
            if (currentInsightIndex == insightSceneNames.Count - 1 && currentScreenIndex > 3)
            {
                if (backgroundObjectSprite != null)
                {
                    backgroundObjectSprite.sprite = thirdBackgroundSprites[altBackgroundIndex];
                }
            }else
            {
                if (backgroundObjectSprite != null)
                {
                    backgroundObjectSprite.sprite = secondBackgroundSprites[altBackgroundIndex];
                }
            }
        }

        // An object named RoomHolder in any loaded scene hides the background and turns off the
        // directional light.
        bool showBackground = true;
        if (GameObject.Find("RoomHolder") != null){
            showBackground = false;
        }
        EnableBackground(showBackground);
        directionalLight.enabled = showBackground;

        List<string> assessmentsWithBGHidden = new List<string> {
            "insight_selfassessment01_mainassessment_title"
        };

        if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR) {
            assessmentsWithBGHidden.Add("insight_assessment12a_instruction01_title");
            assessmentsWithBGHidden.Add("insight_assessment12b_instruction01_title");
        }else {
            assessmentsWithBGHidden.Add("insight_assessment05a_instruction01_title");
            assessmentsWithBGHidden.Add("insight_assessment05b_instruction01_title");
        }

        //UI size constraints
        float screenAspectRatio = ((float)Screen.width / (float)Screen.height);

        // On screens wider than 1.95:1 the demo's first child is scaled to 90%. Example: 2340×1080
        // gives about 2.17 and is scaled, while 1920×1080 gives about 1.78 and stays at full size.
        if (demoCanvas != null) { 
            if (demoCanvas.GetComponentInChildren<IDemoInsightAssessment>() != null) {
                demoCanvas.transform.GetChild(0).localScale = (screenAspectRatio > 1.95f) ? new Vector3(0.9f, 0.9f, 1.0f) : Vector3.one;
            }
        }

    }

	public void EnableBackground(bool enable){
		if (backgroundObj != null){
			backgroundObj.SetActive (enable);
		}
	}

	/// <summary>
	/// Fills the screen title, assessment title and first instruction page at once. It then waits
	/// while resumeApplied is set before hiding the loading panel, so a resumed session keeps the
	/// panel up until ContinueNextScreen clears the flag.
	/// </summary>
	private IEnumerator LoadInstructionsIntoTextObjects(string _assessmentTitle, List<string> _instructionText, string[] _screenTitle = null, bool _waitBeforeChanging = true) {

		string screenTitleBuild = string.Empty;
		// A one- or two-part title is joined. With none, the default title ends in the 1-based
		// assessment number; for example, index 2 shows 3.
		if (_screenTitle != null && _screenTitle.Length != 0) {
			screenTitleBuild = _screenTitle[0];
			if (_screenTitle.Length > 1) {
				screenTitleBuild += _screenTitle[1];
			}
		} else {
			screenTitleBuild = MCP.Text("insight_assessment01_instruction01_maintitle_a") + MCP.Text("insight_assessment01_instruction01_maintitle_b") + ((currentInsightIndex + 1).ToString());
		}

		SetTitleText(screenTitleBuild);

		assessmentTitleObject.SetActive (true);
		assessmentTitleObject.GetComponent<TextMeshProUGUI>().text = _assessmentTitle;

		// The list is kept by reference and its first entry is shown at once, so it must hold at
		// least one page.
		instructionText = _instructionText;

		instructionTextObject.gameObject.SetActive(true);
		instructionTextObject.text = instructionText[0];

		instructionNumberObject.gameObject.SetActive(true);
		instructionNumberObject.text = MCP.Text("insight_assessment01_instruction01_sidebartitle") + ((currentInstructionIndex + 1).ToString()) + ":";

		while (resumeApplied) {
			yield return null;
		}

		loadingPanelObj.SetActive (false);
	}

	/// <summary>
	/// Entry point for assessment scenes. The coroutine runs on this component, so it stops if this
	/// object is disabled or destroyed.
	/// </summary>
	public void SetInstructionText(string _assessmentTitle, List<string> _instructionText, bool _waitBeforeChanging = true, string[] _screenTitle = null) {
		StartCoroutine(LoadInstructionsIntoTextObjects(_assessmentTitle, _instructionText, _screenTitle, _waitBeforeChanging));
	}

	/// <summary>
	/// The reference icon, button and text are enabled only when reference text is given. The popup
	/// text is set either way and is shown by ToggleReferencePopup.
	/// </summary>
	public void SetBrainSkills(bool _coordinationChecked, bool _memoryChecked, bool _attentionChecked, string _brainSkillText, string _referenceText, string _referencePopupText, string _topPanelBrainSkillsTitle){

		brainSkillsMeasuredTextObj.text = _brainSkillText;
		referencePopupTextObj.text = _referencePopupText;
		topPanelBrainSkillsTitleObj.text = _topPanelBrainSkillsTitle;

		if (string.IsNullOrEmpty(_referenceText)){
			referenceIconObj.SetActive(false);
			referenceObj.GetComponent<Button>().enabled = false;
			referenceObj.GetComponent<TextMeshProUGUI>().enabled = false;
		}else{
			referenceIconObj.SetActive(true);
			referenceObj.GetComponent<Button>().enabled = true;
			referenceObj.GetComponent<TextMeshProUGUI>().enabled = true;
		}

	}

	/// <summary>
	/// Both methods set the instruction label to size 20; they differ only in hiding or showing the
	/// third replay button.
	/// </summary>
	public void SetupSelfAssessmentIntro(){
		instructionNumberObject.fontSize = 20;
		replayAudioButtons [2].SetActive (false);
	}

	public void ResetIntroTextPosition(){
		instructionNumberObject.fontSize = 20;
		replayAudioButtons [2].SetActive (true);
	}

	public void ShowMainAssessmentOverlay(bool show){
		if(mainAssessmentOverlay != null){
			mainAssessmentOverlay.SetActive (show);
		}
	}

	/// <summary>
	/// hideBoth takes priority over useLong; otherwise exactly one of the short and long title
	/// objects is active.
	/// </summary>
	public void SetLongTitleUnderline(bool useLong, bool hideBoth = false){

		if (hideBoth) {
			mainAssessmentLongTitleTextObject.gameObject.SetActive (false);
			mainAssessmentTitleTextObject.gameObject.SetActive (false);
		} else {
			mainAssessmentLongTitleTextObject.gameObject.SetActive (useLong);
			mainAssessmentTitleTextObject.gameObject.SetActive (!useLong);
		}
	}

	/// <summary>
	/// Writes the same text to both title objects, so whichever one SetLongTitleUnderline shows is
	/// current.
	/// </summary>
	public void OverrideMainAssessmentText(string _newString){
		mainAssessmentTitleTextObject.text = _newString;
		mainAssessmentLongTitleTextObject.text = _newString;
	}

	/// <summary>
	/// The completed count is capped at the list length. With 7 scenes, index 6 gives 7/7, and an
	/// index past the end still shows 7/7.
	/// </summary>
	public void SetResultDialsDefault(){
		int total = Math.Min(currentInsightIndex + 1, BuildSpecific_GetInsightSceneNames().Count);
		numberOfAssessmentsCompleteText.text = total.ToString() + "/" + BuildSpecific_GetInsightSceneNames().Count.ToString() + " " + MCP.Text("insight_assessment_bookend01_status");
	}

	#region Audio instructions logic

    /// <summary>
    /// Restarts the current instruction from the beginning, including its delay. Nothing happens
    /// before an instruction has been chosen.
    /// </summary>
    public void ReplayAudio() {
        if (currentAudioInstruction != SAudioPlaybackInfo.InvalidClipInfo){
            if (triggerCurrentAudioInfoCoroutine != null){
                StopCoroutine(triggerCurrentAudioInfoCoroutine);
            }
            StopAudioInstructions();
            triggerCurrentAudioInfoCoroutine = StartCoroutine(TriggerCurrentAudioInfo());
        }
	}

	/// <summary>
	/// Cancels any pending delayed start, then stops every clip in the dictionary, not just the
	/// current one, so any instruction still sounding is cut off.
	/// </summary>
	public void StopAudioInstructions() {
        Debug.LogWarning("Stopping audio instructions");
        if (triggerCurrentAudioInfoCoroutine != null){
            StopCoroutine(triggerCurrentAudioInfoCoroutine);
        }
        if (audioInstructions != null) {
            foreach (KeyValuePair<string, SAudioPlaybackInfo> pair in audioInstructions) {
                SoundManager.Instance.StopSound(pair.Value._AudioClip);
            }
        }
	}

	/// <summary>
	/// Pausing is a stop: the clip is halted only if it is playing, and ResumeAudioInstructions
	/// restarts it from the beginning.
	/// </summary>
	public void PauseAudioInstructions() {
        if (currentAudioInstruction != SAudioPlaybackInfo.InvalidClipInfo){
            if (SoundManager.Instance.IsSoundPlaying(currentAudioInstruction._AudioClip)){
                SoundManager.Instance.StopSound(currentAudioInstruction._AudioClip);
            }
        }
	}

	/// <summary>
	/// Replays the current instruction with no delay, but only on screens 0 to 4; from the results
	/// screen on it stays silent.
	/// </summary>
	public void ResumeAudioInstructions() {
        if (currentScreenIndex <= 4){
            if (currentAudioInstruction != SAudioPlaybackInfo.InvalidClipInfo){
                SoundManager.Instance.PlaySound(currentAudioInstruction._AudioClip, "speech", 1f, 1f);
            }
        }
	}

	/// <summary>
	/// Every call first silences all instructions. A missing key, or a key whose clip failed to
	/// load, becomes the silent clip with the usual 0.5 s delay. Any earlier pending start is
	/// cancelled before the new one begins.
	/// </summary>
	public void PlayAudioInstruction(string key) {

        Debug.LogWarning("Playing audio instruction: "+key);
        StopAudioInstructions();

        if (audioInstructions != null) {
			if (audioInstructions.ContainsKey (key) && audioInstructions[key]._AudioClip != null) {

                Debug.Log("Playing instruction " + audioInstructions[key]._AudioClip.name);
                currentAudioInstruction = audioInstructions[key];
			} else {
                Debug.Log("no instruction key in dictionary");
                currentAudioInstruction = new SAudioPlaybackInfo(silentClip, 0.5f);
			}

            if (triggerCurrentAudioInfoCoroutine != null){
                StopCoroutine(triggerCurrentAudioInfoCoroutine);
            }

            triggerCurrentAudioInfoCoroutine = StartCoroutine(TriggerCurrentAudioInfo());
		}
	}

    /// <summary>
    /// A delay of 0 or less, such as InvalidClipInfo's -1, plays at once; otherwise the clip waits
    /// that long in scaled time first.
    /// </summary>
    public IEnumerator TriggerCurrentAudioInfo()
    {
        if (currentAudioInstruction._DelayBeforePlaying > 0f)
        {
            yield return new WaitForSeconds(currentAudioInstruction._DelayBeforePlaying);
        }
        SoundManager.Instance.PlaySound(currentAudioInstruction._AudioClip, "speech", 1f, 1f);
    }
	#endregion
	
    /// <summary>
    /// The subscription follows enable and disable, so a disabled or destroyed manager is not
    /// called when assessment scenes load.
    /// </summary>
    public void OnEnable() {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public void OnDisable() {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Plays each assessment scene's bookend clip as the scene loads. The junior memory scenes
    /// share the adult keys, and the self-assessment bookend is skipped in simplified sessions;
    /// scene names not listed play nothing.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        string sceneName = scene.name;

        if (sceneName.Equals("ShortTermMemoryAssessment") || sceneName.Equals("ShortTermMemoryAssessmentJunior")) {
            InsightManager.Instance.PlayAudioInstruction("assessment05aBookend01");
		} else if (sceneName.Equals("LongTermMemoryAssessment") || sceneName.Equals("LongTermMemoryAssessmentJunior")) {
            InsightManager.Instance.PlayAudioInstruction("assessment05bBookend01");
		} else if (sceneName.Equals("BalanceAssessment")) {
            InsightManager.Instance.PlayAudioInstruction("assessment03Bookend01");
		} else if (sceneName.Equals("AttentionAssessmentBaseGame")) {
            InsightManager.Instance.PlayAudioInstruction("assessment01Bookend01");
		} else if (sceneName.Equals("DigitSpan")) {
            InsightManager.Instance.PlayAudioInstruction("assessment04Bookend01");
		} else if (sceneName.Equals("CorsiBlocks")) {
            InsightManager.Instance.PlayAudioInstruction("assessment02Bookend01");
		} else if (sceneName.Equals("AttentionAssessmentBaseGame")) {
            InsightManager.Instance.PlayAudioInstruction("assessment01Bookend01");
		} else if (sceneName.Equals("SelfAssessment")) {
            if (!MCP.userInfo.simplifiedInsightRequired){
                InsightManager.Instance.PlayAudioInstruction("selfassessmentBookend01");
            }
		}else if (sceneName.Equals("ReadingAssessment")){
            InsightManager.Instance.PlayAudioInstruction("assessment13Bookend01");
		}else if (sceneName.Equals("GoNoGoAssessment")){
            InsightManager.Instance.PlayAudioInstruction("assessment09Bookend01");
		}else if (sceneName.Equals("TaskSwitchingAssessment")){
            InsightManager.Instance.PlayAudioInstruction(DICT_KEY_TASKSWITCH_BOOKEND);
		}

	}

	#region Logic

	/// <summary>
	/// Shows only the screen at currentScreenIndex, then plays that screen's click and instruction
	/// audio. In a simplified session the device, skills and completion pages stay hidden even when
	/// the index points at them.
	/// </summary>
	public void LoadScreen(){

		for (int i = 0; i < insightScreens.Count; ++i) {
            if (i == currentScreenIndex){
                // The expression reduces to: active unless the session is simplified and the
                // screen is named DevicePage, BrainSkillsPage or InsightCompletePage.
                insightScreens[i].SetActive(!MCP.userInfo.simplifiedInsightRequired || (MCP.userInfo.simplifiedInsightRequired && insightScreens[i].transform.name != "DevicePage" && MCP.userInfo.simplifiedInsightRequired && insightScreens[i].transform.name != "BrainSkillsPage" && insightScreens[i].transform.name != "InsightCompletePage"));
            }else{
                insightScreens[i].SetActive(false);
            }
			
		}

		switch (currentScreenIndex) {

		//welcome to oblavan
		case 0:
            SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
            PlayAudioInstruction(DICT_KEY_INTRO);
            break;

		//connect device
		case 1:
			SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
			// First-time users hear the first device clip and returning users the second, matching
			// the text Start chose.
			if (isFirstInsight) {
                PlayAudioInstruction(DICT_KEY_DEVICE_1);
            }else{
                PlayAudioInstruction(DICT_KEY_DEVICE_2);
            }
			break;

		case 2:
            Debug.LogWarning("LoadScreen:BrainSkills");
			SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
            Debug.LogWarning("CurrentSceneName: "+currentSceneName);
			// The demo is hidden on the skills page; Update shows it again only on screen 3.
			if (demoCanvas != null) {
                demoCanvas.SetActive(false);
            }
			break;

		//load practice
		case 3:
			SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
			if (demoCanvas != null) {demoCanvas.SetActive(true);}

			//do instructions
            currentInstructionIndex = 0;

            // Only the memory and digit-span scenes get a first instruction clip here, found by
            // scanning every loaded scene. The return leaves the method at once, which here has
            // the same effect as break.
            for (int i = 0; i < SceneManager.sceneCount; ++i){
                string sceneName = SceneManager.GetSceneAt(i).name;
                if (sceneName.Equals("ShortTermMemoryAssessment") || sceneName.Equals("ShortTermMemoryAssessmentJunior"))
                {
                    PlayAudioInstruction(DICT_KEY_STM_1);
                    return;
                }
                else if (sceneName.Equals("LongTermMemoryAssessment") || sceneName.Equals("LongTermMemoryAssessmentJunior"))
                {
                    PlayAudioInstruction(DICT_KEY_LTM_1);
                    return;
                }
                else if (sceneName.Equals("DigitSpan"))
                {
                    PlayAudioInstruction(DICT_KEY_DIGITSPAN_1);
                    return;
                }
            }

			break;

		//load assessment
		case 4:
			SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);

            // Index 1 is the second scene in the list.
            if (currentInsightIndex == 1)
            {
                PlayAudioInstruction(DICT_KEY_ATTENTION_PRACTICE_2);
            }

			if (demoCanvas != null) {
                demoCanvas.SetActive(false);
            }

			// The assessment component may be on the canvas itself or on its first child. Its
			// NextState is called after the practice canvas is turned on; if neither object has
			// the component, nothing starts.
			if (practiceCanvas != null) { practiceCanvas.SetActive(true); GameObject IAO = practiceCanvas; if (IAO.GetComponent<IInsightAssessment>() == null) { IAO = practiceCanvas.transform.GetChild(0).gameObject; } if (IAO.GetComponent<IInsightAssessment>() != null) { IAO.GetComponent<IInsightAssessment>().NextState(); } }
			
			//do instructions
            currentInstructionIndex = 0;

            break;

		//load results
		case 5:
			// On the results screen, speech is cut, the practice canvas is hidden and the main
			// canvas is shown.
			SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
			SoundManager.Instance.StopSpeech ();
			if (practiceCanvas != null) { practiceCanvas.SetActive(false);}
			if (mainCanvas != null) {mainCanvas.SetActive(true);}
			break;
		//load overview
		case 6:
			SoundManager.Instance.StopSpeech ();
			
			// The canvas references are cleared so Update finds the next assessment scene's
			// canvases instead of the old ones.
			if (mainCanvas != null) {mainCanvas.SetActive(false);}

			practiceCanvas = null;
			mainCanvas = null;
			demoCanvas = null;

			// Copies the current badge's sprite to the completion page; currentInsightIndex must
			// be a valid badge index here.
			Sprite img = insightNumberObjects[currentInsightIndex].GetComponent<Image> ().sprite;

			insightCompleteNumberObj.GetComponent<Image> ().sprite = img;

			//update zinguser info
			if (MCP.userInfo != null){
				// Saves the screen and assessment numbers so the session can resume at this point;
				// only a failure callback is passed.
				StartCoroutine(MCP.UpdateCurrentInsightState(null, UpdateCurrentInsightStateFailed, currentScreenIndex.ToString(), currentInsightIndex.ToString(), 0));
			}

            // Simplified sessions hide the completion page, so they advance on their own.
            if (MCP.userInfo.simplifiedInsightRequired){
                NextScreen();
            }

			break;

		case 7:break;

		default:
			break;
		}
	}

	/// <summary>
	/// Hides the instruction side panel and shows the loading panel. While scenes remain, the
	/// server's sanity number decides which scene loads; once the index reaches the list length,
	/// results are posted once.
	/// </summary>
	private void LoadNextScene(){
		assessmentTitleObject.SetActive (false);
		instructionTextObject.gameObject.SetActive (false);
		instructionNumberObject.gameObject.SetActive (false);
		previousInstructionButton.SetActive (false);
		loadingPanelObj.SetActive (true);

		if (currentScreenIndex <= 5){

			if (currentInsightIndex < insightSceneNames.Count) {
				loadingPanelObj.SetActive (true);
                // currentInsightIndex is not sent with this request; the success callback replaces
                // it with the server's needed index.
                StartCoroutine(MCP.GetInsightAssessmentSanityNumber(LoadNextSceneGetInsightAssessmentSanityNumberSuccess, GetInsightAssessmentSanityNumberFailed, MCP.userInfo.memberProfile.currentInsightNumberVanity, 0));
            }else{
				if (!postingResults){
					postingResults = true;
					PostInsightResults ();
					SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
				}
			}
		}
	}

    /// <summary>
    /// Success path of LoadNextScene. It takes the server's assessment index, saves screen 2 with
    /// it, updates the badges, and loads that scene additively on top of this one. An index at or
    /// past the end of the list posts results instead.
    /// </summary>
    public void LoadNextSceneGetInsightAssessmentSanityNumberSuccess(){

        loadingPanelObj.SetActive(false);

        currentInsightIndex = MCP.insightSanityAssessmentNumberData.insightSanityAssessmentIndexNeeded;

        // Saving screen 2 means a later resume subtracts one to get 1. That sends NextScreen
        // through the device-save branch and reloads this assessment.
        StartCoroutine(MCP.UpdateCurrentInsightState(null, UpdateCurrentInsightStateFailed, "2", currentInsightIndex.ToString(), 0));

        if (currentInsightIndex >= 0 && currentInsightIndex < insightSceneNames.Count){

            for (int i = 0; i < insightNumberObjects.Length; ++i){
                insightNumberObjects[i].transform.parent.localRotation = Quaternion.identity;
                insightNumberObjects[i].transform.parent.gameObject.SetActive(i <= BuildSpecific_GetInsightSceneNames().Count - 1);

                if (i <= currentInsightIndex){
                    insightNumberObjects[i].SetActive(true);
                }else{
                    insightNumberObjects[i].SetActive(false);
                }

            }
        }

        if (currentInsightIndex >= insightSceneNames.Count){
            if (!postingResults){
                postingResults = true;
                PostInsightResults();
            }
            return;
        }

        currentSceneName = insightSceneNames[currentInsightIndex];
        Debug.LogWarning("SETTING CURRENT SCENE NAME: " + currentSceneName);
        SceneManager.LoadScene(currentSceneName, LoadSceneMode.Additive);

        // Resources.UnloadUnusedAssets runs asynchronously and frees assets that nothing
        // references any more.
        Resources.UnloadUnusedAssets();

    }

    /// <summary>
    /// Entry point for the error popup's retry button: it shows the loading panel and starts again
    /// with a count of 0.
    /// </summary>
    public void RetryGetInsightAssessmentSanityNumber(int insightNumberToCheck, Action success){
        loadingPanelObj.SetActive(true);
        GetInsightAssessmentSanityNumberFailed(0, insightNumberToCheck, success);
    }

    /// <summary>
    /// Retry handler for the sanity-number request. A count of 3 or less starts another request
    /// carrying that count and the same success callback. Above 3, the loading panel is hidden and
    /// a popup offers a manual retry that starts over at 0.
    /// </summary>
    public void GetInsightAssessmentSanityNumberFailed(int _retryNumber, int insightNumberToCheck, Action success){
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<int, Action>(RetryGetInsightAssessmentSanityNumber, insightNumberToCheck, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetInsightAssessmentSanityNumber(success, GetInsightAssessmentSanityNumberFailed, insightNumberToCheck, _retryNumber));
        }
    }

	/// <summary>
	/// On the device page (index 1) it reads the toggles and, unless resuming, insists on both a
	/// device and an input. It saves them to the member profile and continues in
	/// NextScreenUpdateMemberProfileSuccess after the server replies. On any other screen it moves
	/// on at once, and incrementTwice skips one screen.
	/// </summary>
	public void NextScreen(bool incrementTwice = false){
		if (currentScreenIndex == 1){

            if (MCP.userInfo.simplifiedInsightRequired) {
                device = "4";
                input = "3";
            } else {
                device = "0";
                input = "0";

                // Counts selected toggles across both groups; with each group single-choice, 2
                // means one device and one input. Example: device toggle 1 and input toggle 0 on
                // give device "1", input "0" and a count of 2.
                int toggleCount = 0;

                for (int i = 0; i < deviceToggleObjects.Count; ++i)
                {
                    if (deviceToggleObjects[i].isOn)
                    {
                        ++toggleCount;
                        device = i.ToString();
                    }
                }

                for (int i = 0; i < inputToggleObjects.Count; ++i)
                {
                    if (inputToggleObjects[i].isOn)
                    {
                        ++toggleCount;
                        input = i.ToString();
                    }
                }

                // A resumed session skips this check. Otherwise the pop sound and the fading
                // tooltip are shown, and nothing advances.
                if (!resumeApplied && toggleCount < 2)
                {
                    SoundManager.Instance.PlaySound(SoundManager.pop, "sfx", 1f, 1f);
                    selectDeviceTooltip.SetActive(true);
                    selectDeviceTooltip.GetComponent<FadeOut>().Reset();
                    return;
                }
            }

				loadingPanelObj.SetActive (true);
				// The next button is hidden while the profile update is pending, so a second press
				// cannot start another update.
				deviceNextButton.SetActive (false);
				selectDeviceTooltip.SetActive (false);

				if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
				{
					MCP.userInfo.memberProfile.previousDevice = device;
				}
				if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
				{
					MCP.userInfo.memberProfile.previousInput = input;
				}

				StartCoroutine (MCP.UpdateMemberProfile (NextScreenUpdateMemberProfileSuccess, UpdateMemberProfileFailed, 0, 0));

		}else{

            ContinueNextScreen(incrementTwice);

		}

	}

	/// <summary>
	/// Advances currentScreenIndex, by two when incrementTwice is set, and skips screen 3 for a
	/// final SelfAssessment. After the last screen it wraps to screen 2 of the next assessment. It
	/// then loads the next scene or shows the screen, and clears resumeApplied.
	/// </summary>
	private void ContinueNextScreen(bool incrementTwice = false){
		// Leaving the skills page clears its texts and disables the reference link.
		if (currentScreenIndex == 2){
			SetBrainSkills (false, false, true, "", "", "", "");
		}

		currentScreenIndex++;

		if (incrementTwice){
			currentScreenIndex++;
		}

        // When the final scene is SelfAssessment, screen 3 is skipped and screen 4 follows screen
        // 2.
        if (BuildSpecific_GetInsightSceneNames().Contains("SelfAssessment") && currentInsightIndex == insightSceneNames.Count - 1 && currentScreenIndex == 3) {
            currentScreenIndex++;
        }

        if (insightScreens == null)
        {
            Debug.LogWarning("No Insight screens set");
        }
        else if (currentScreenIndex > insightScreens.Count - 1){
            // Past the last screen, the index wraps. With 7 screens, moving from 6 to 7 wraps to 2
            // and advances the assessment index by one. An index beyond the list length posts
            // results; one equal to it reaches LoadNextScene, which posts instead of loading.
            currentScreenIndex = 2;
            currentInsightIndex++;
            SetResultDialsDefault();
            if (currentInsightIndex > insightSceneNames.Count){
                if (!postingResults){
                    postingResults = true;
                    PostInsightResults();
                }
                return;
            }
            // Starts the next scene's sanity check; the flow then continues below and also shows
            // screen 2.
            LoadNextScene();

        }

        // At or past the last scene, LoadNextScene posts results, once thanks to postingResults;
        // otherwise the current screen is shown.
        if (currentInsightIndex >= insightSceneNames.Count){
            LoadNextScene();
        }else{
            LoadScreen();
        }

        // Cleared after every step, which also releases any LoadInstructionsIntoTextObjects
        // coroutine waiting on it.
        resumeApplied = false;
        Debug.LogWarning("CURRENTSCREEN INDEX: " + currentScreenIndex.ToString());

        // Simplified sessions hide the device page, so landing on 1 advances straight away;
        // NextScreen's simplified branch stores the fixed codes.
        if (MCP.userInfo.simplifiedInsightRequired && currentScreenIndex == 1) {
            NextScreen();
        }

    }

	/// <summary>
	/// Steps back one screen within the current assessment and shows it again; the loaded scenes
	/// and the assessment index are left as they are.
	/// </summary>
	public void PreviousScreen(){
		currentScreenIndex--;
		LoadScreen ();
	}

	/// <summary>
	/// Advances one instruction page. Past the last page, or with no list, it moves to the next
	/// screen. In every case the demo's first child, which must carry an IDemoInsightAssessment, is
	/// told to step forward so the demo follows the text.
	/// </summary>
	public void NextInstruction(){
		currentInstructionIndex++;
        if (instructionText == null)
        {
            Debug.LogWarning("Instruction text not set");
            NextScreen();
        }
        else if (currentInstructionIndex >= instructionText.Count){
			previousInstructionButton.SetActive (false);
			NextScreen ();
		} else {
            Debug.Log("Playing click 2");
			SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
			instructionNumberObject.text = MCP.Text("insight_assessment01_instruction01_sidebartitle") + ((currentInstructionIndex + 1).ToString()) + ":";
			instructionTextObject.text = instructionText [currentInstructionIndex];

			previousInstructionButton.SetActive (true);
		}

		if (demoCanvas != null) {
            demoCanvas.transform.GetChild(0).GetComponent<IDemoInsightAssessment>().NextScreen();
        }
    }

	/// <summary>
	/// Expects currentInstructionIndex above 0; the back button is hidden on page 0. The click
	/// sound and the demo step happen only when a demo canvas exists.
	/// </summary>
	public void PreviousInstruction(){
		currentInstructionIndex--;
		instructionNumberObject.text = MCP.Text("insight_assessment01_instruction01_sidebartitle") + ((currentInstructionIndex + 1).ToString()) + ":";
		instructionTextObject.text = instructionText [currentInstructionIndex];
		if(currentInstructionIndex == 0)
		{
			previousInstructionButton.SetActive (false);
		}

		if (demoCanvas != null) {
            Debug.Log("Playing click 1");
			SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
			demoCanvas.transform.GetChild(0).GetComponent<IDemoInsightAssessment>().PrevScreen ();
		}
	}

	/// <summary>
	/// Makes the chosen device toggle the only one that is on, with a click sound; an ID outside
	/// the list turns them all off.
	/// </summary>
	public void ToggleDevice(int toggleID){

		//check if another toggle already toggling
		if (!isToggling) {
			isToggling = true;
			for (int i = 0; i < deviceToggleObjects.Count; ++i) {
				if (i == toggleID) {
					SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
					deviceToggleObjects[i].isOn = true;
				}else{
					deviceToggleObjects[i].isOn = false;
				}

			}
			isToggling = false;
		}

	}

	/// <summary>
	/// Same single-choice rule for the input toggles.
	/// </summary>
	public void ToggleInput(int toggleID){

		//check if another toggle already toggling
		if (!isToggling) {
			isToggling = true;
			for (int i = 0; i < inputToggleObjects.Count; ++i) {
				if (i == toggleID) {
					SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
					inputToggleObjects[i].isOn = true;
				}else{
					inputToggleObjects[i].isOn = false;
				}
			}
			isToggling = false;
		}
	}

	/// <summary>
	/// Flips the popup according to its hierarchy state, so a popup that is hidden only by an
	/// inactive parent is switched on.
	/// </summary>
	public void ToggleReferencePopup(){
		SoundManager.Instance.PlaySound (SoundManager.buttonClick, "sfx", 1f, 1f);
		referencePopupObj.SetActive (!referencePopupObj.activeInHierarchy);
	}

    /// <summary>
    /// Popup retry for saving the insight state; it starts over with a count of 0.
    /// </summary>
    private void RetryUpdateCurrentInsightState(string screenNumber, string assessmentNumber, Action success){
        UpdateCurrentInsightStateFailed(0, screenNumber, assessmentNumber, success);
    }

    /// <summary>
    /// A count of 3 or less resends the state; above 3 the popup opens, and this handler leaves the
    /// loading panel as it is.
    /// </summary>
    public void UpdateCurrentInsightStateFailed(int _retryNumber, string screenNumber, string assessmentNumber, Action success){
        if (_retryNumber > 3){
            MCP.CreateErrorPopup<string, string, Action>(RetryUpdateCurrentInsightState, screenNumber, assessmentNumber, success, localCanvas);
        }else{
            StartCoroutine(MCP.UpdateCurrentInsightState(success, UpdateCurrentInsightStateFailed, screenNumber, assessmentNumber, _retryNumber));
        }
    }

    /// <summary>
    /// Reached once FinishInsight has deleted the saved state. It fetches overview results and
    /// continues in FinishGetOverviewResultsSuccess.
    /// </summary>
    private void DeleteCurrentInsightStateSuccess(){

		loadingPanelObj.SetActive (false);

		MCP.comingFromInsight = true;

		loadingPanelObj.SetActive (true);

		StartCoroutine (MCP.GetOverviewResults (FinishGetOverviewResultsSuccess, FinishOverviewResultsFailed, 0, ""));
	}

    private void RetryDeleteCurrentInsightState(Action success){
        loadingPanelObj.SetActive(true);
        DeleteCurrentInsightStateFailed(0, success);
    }

    /// <summary>
    /// Same retry rule as the other handlers: up to 3 it resends, and above 3 it hides the panel
    /// and offers a popup retry from 0.
    /// </summary>
    public void DeleteCurrentInsightStateFailed(int _retryNumber, Action success){
        if (_retryNumber > 3){
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryDeleteCurrentInsightState, success, localCanvas);
        }else{
            StartCoroutine(MCP.DeleteCurrentInsightState(success, DeleteCurrentInsightStateFailed, _retryNumber));
        }
    }

    /// <summary>
    /// Called after the device choice is saved. It is reached from the device page, where the index
    /// is 1, so either branch loads the next scene; ContinueNextScreen then moves to screen 2.
    /// </summary>
    private void NextScreenUpdateMemberProfileSuccess(){

        loadingPanelObj.SetActive(false);

        if (!resumeApplied)
        {
            LoadNextScene();
        }else if (currentScreenIndex > 0){
            LoadNextScene();
        }

        ContinueNextScreen();
    }

    private void RetryGetMemberProfile(Action success){
        loadingPanelObj.SetActive(true);
        GetMemberProfileFailed(0, success);
    }

    void GetMemberProfileFailed(int _retryNumber, Action success){
        if (_retryNumber > 3){
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetMemberProfile, success, localCanvas);
        }else{
            StartCoroutine(MCP.GetMemberProfile(success, GetMemberProfileFailed, _retryNumber));
        }
    }

    private void RetryUpdateMemberProfile(int updateDebugDays, Action success)
    {
        loadingPanelObj.SetActive(true);
        UpdateMemberProfileFailed(0, updateDebugDays, success);
    }

    /// <summary>
    /// updateDebugDays is passed unchanged to every retried profile update and to the popup's
    /// retry.
    /// </summary>
    public void UpdateMemberProfileFailed(int _retryNumber, int updateDebugDays, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<int, Action>(RetryUpdateMemberProfile, updateDebugDays, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.UpdateMemberProfile(success, UpdateMemberProfileFailed, _retryNumber, updateDebugDays));
        }
    }

    /// <summary>
    /// Stamps lastInsightDate with local time and passes both numbers, each one higher than the
    /// profile's, to RunUpdateCurrentInsightRoutine, which uses the vanity one. Without user info
    /// or a profile, nothing is posted.
    /// </summary>
    private void PostInsightResults(){
        MCP.Log("PostInsightResults() called", 1);
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null) {

			int currentInsightNumberNETWORK = MCP.userInfo.memberProfile.currentInsightNumber + 1;
			int currentInsightNumberNONNETWORK = MCP.userInfo.memberProfile.currentInsightNumberVanity + 1;
			MCP.userInfo.memberProfile.lastInsightDate = DateTime.Now.ToString ();

            RunUpdateCurrentInsightRoutine(currentInsightNumberNETWORK, currentInsightNumberNONNETWORK);

            MCP.Log("PostInsightResults() Insight number updated", 1);
		}
	}

	/// <summary>
	/// Popup retry for an assessment upload. It uses the practice canvas before screen 5 and the
	/// main canvas from 5 on, checking the canvas and then its first child for the component that
	/// repeats the upload.
	/// </summary>
	public void RetryPostInsightData(int assessmentNumber, string json, Action success){
		GameObject page = practiceCanvas;
        if (currentScreenIndex >= 5) {
            page = mainCanvas;
        }
        if (page != null && page.GetComponent<IInsightAssessment>() == null) { page = page.transform.GetChild(0).gameObject; }
        if (page != null && page.GetComponent<IInsightAssessment>() != null){
            page.GetComponent<IInsightAssessment>().RetryPostInsightData(assessmentNumber, json, success);
        }
		
	}

	/// <summary>
	/// Goes straight to the popup, with no automatic retries.
	/// </summary>
	public void PostInsightDataFailed(int assessmentNumber, string json, Action success){
		MCP.CreateErrorPopup<int, string, Action>(RetryPostInsightData, assessmentNumber, json, success, localCanvas);
	}

	/// <summary>
	/// Deletes the saved in-progress state on the server, then continues in
	/// DeleteCurrentInsightStateSuccess.
	/// </summary>
	public void FinishInsight(){
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.DeleteCurrentInsightState(DeleteCurrentInsightStateSuccess, DeleteCurrentInsightStateFailed, 0));
    }

    private void FinishGetOverviewResultsSuccess()
    {
        loadingPanelObj.SetActive(false);

        int tutorialStepInt = 0;
        int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out tutorialStepInt);
        // During the tutorial (step above 0), the profile is set to insight 1 and step 3 before
        // the save. The save's success continues in GoToResultsSuccess.
        if (tutorialStepInt > 0)
        {
            MCP.userInfo.memberProfile.currentInsightNumber = 1;
            MCP.userInfo.memberProfile.tutorialStep = "3";
        }

        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.UpdateMemberProfile(GoToResultsSuccess, UpdateMemberProfileFailed, 0, 0));
    }

    private void RetryFinishOverviewResults(Action success)
    {
        loadingPanelObj.SetActive(true);
        FinishOverviewResultsFailed(0, success);
    }

    private void FinishOverviewResultsFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryFinishOverviewResults, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetOverviewResults(success, FinishOverviewResultsFailed, _retryNumber, ""));
        }
    }

    /// <summary>
    /// The loading panel is hidden and shown again around each request, a pattern repeated through
    /// this chain.
    /// </summary>
    private void GoToResultsSuccess()
    {
        loadingPanelObj.SetActive(false);
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.GetAccountTypeInfo(GetAccountTypeInfoSuccess, GetAccountTypeInfoFailed, 0));
    }

    /// <summary>
    /// Unlike the other popup retries, this one does not show the loading panel before retrying.
    /// </summary>
    private void RetryGoToResults(Action success)
    {
        GoToResultsFailed(0, success);
    }

    private void GoToResultsFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.gameObject.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGoToResults, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetOverviewResults(success, GoToResultsFailed, _retryNumber, ""));
        }
    }

    /// <summary>
    /// Sets daysToInsight to 100000 and clears missedInsight, then fetches course info.
    /// </summary>
    private void GetAccountTypeInfoSuccess()
    {
        loadingPanelObj.SetActive(false);
        MCP.daysToInsight = 100000;
        MCP.missedInsight = false;
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.GetCourseInfo(GetCourseInfoSuccess, GetCourseInfoFailed, 0));
    }

    private void RetryGetAccountTypeInfo(Action success)
    {
        loadingPanelObj.SetActive(true);
        GetAccountTypeInfoFailed(0, success);
    }

    private void GetAccountTypeInfoFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetAccountTypeInfo, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetAccountTypeInfo(success, GetAccountTypeInfoFailed, _retryNumber));
        }
    }

    /// <summary>
    /// Also the re-entry point after a new course starts, so the days-on-course check runs again
    /// with fresh data.
    /// </summary>
    public void GetCourseInfoSuccess()
    {
        loadingPanelObj.SetActive(false);
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.GetDaysOnCourse(GetDaysOnCourseSuccess, GetDaysOnCourseFailed, 0));
    }

    private void RetryGetCourseInfo(Action success)
    {
        loadingPanelObj.SetActive(true);
        GetCourseInfoFailed(0, success);
    }

    private void GetCourseInfoFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetCourseInfo, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetCourseInfo(success, GetCourseInfoFailed, _retryNumber));
        }
    }

    /// <summary>
    /// Decides whether to roll over to the next course. With a finished current course and a next
    /// course that is not on hold, reminders are cancelled first when the next course is a
    /// maintenance type, and then the next course starts. Every other case goes to the order-state
    /// check.
    /// </summary>
    private void GetDaysOnCourseSuccess()
    {
        loadingPanelObj.SetActive(false);
        if (MCP.userInfo.memberProfile != null)
        {
            int currentCourseDuration = 180;
            if (MCP.userInfo.currentCourseInfo != null)
            {
                // 180 is only a default. int.TryParse writes 0 when the duration is not a number,
                // and then any positive day count exceeds it.
                int.TryParse(MCP.userInfo.currentCourseInfo.duration, out currentCourseDuration);
                // The current course counts as finished when its type is normal, a 30- or 90-day
                // extension, or fixed maintenance, and daysOnCourse exceeds the duration; for
                // example, duration 120 and day 121.
                bool valid120DayCourse = MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.NORMAL && MCP.daysOnCourse > currentCourseDuration;
                bool valid30DayCourse = MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.THIRTY_DAY_EXTENSION && MCP.daysOnCourse > currentCourseDuration;
                bool valid90DayCourse = MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.NINETY_DAY_EXTENSION && MCP.daysOnCourse > currentCourseDuration;
                bool valid365DayCourse = MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.MAINTENANCE_FIXED && MCP.daysOnCourse > currentCourseDuration;

                bool validCourse = valid120DayCourse || valid30DayCourse || valid90DayCourse || valid365DayCourse;

                MCP.CourseInfo nextCourseInfo = MCP.userInfo.nextCourseInfo;
                bool doOnHoldMessage = nextCourseInfo != null && validCourse;
                if (doOnHoldMessage == true)
                {
                    if (!nextCourseInfo.onHold)
                    {
                        if (nextCourseInfo.GetProductType() == MCP.ProductType.MAINTENANCE || nextCourseInfo.GetProductType() == MCP.ProductType.MAINTENANCE_FIXED)
                        {
                            loadingPanelObj.SetActive(true);
                            StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(GetDaysOnCourseCancelReminderNotificationSuccess, CancelReminderNotificationsWithSessionsModeFailed, "sessions2", 0));
                        }
                        else
                        {
                            GetDaysOnCourseCancelReminderNotificationSuccess(string.Empty);
                        }
                    }
                    else
                    {
                        TurnOffCompulsoryInsightCheck();
                    }
                }else
                {
                    TurnOffCompulsoryInsightCheck();
                }
            }
            else
            {
                TurnOffCompulsoryInsightCheck();
            }
        }
    }

    /// <summary>
    /// Continues to StartNextCourse whatever sessions mode is returned.
    /// </summary>
    void GetDaysOnCourseCancelReminderNotificationSuccess(string sessionsMode)
    {
        loadingPanelObj.SetActive(false);
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.StartNextCourse(StartNextCourseSuccess, StartNextCourseFailed, 0));
    }

    private void StartNextCourseSuccess()
    {
        loadingPanelObj.SetActive(false);
        loadingPanelObj.SetActive(true);
        // After the start, the profile and course info are reloaded, and GetCourseInfoSuccess runs
        // the days-on-course check again against the new course.
        StartCoroutine(MCP.GetMemberProfile(StartNextCourseGetMemberProfileSuccess, GetMemberProfileFailed, 0));
    }

    private void StartNextCourseGetMemberProfileSuccess()
    {
        loadingPanelObj.SetActive(false);
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.GetCourseInfo(GetCourseInfoSuccess, GetCourseInfoFailed, 0));
    }

    private void RetryStartNextCourse(Action success)
    {
        loadingPanelObj.SetActive(true);
        StartNextCourseFailed(0, success);
    }

    private void StartNextCourseFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryStartNextCourse, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.StartNextCourse(success, StartNextCourseFailed, _retryNumber));
        }
    }

    /// <summary>
    /// Same retry rule, except that the success callback takes the sessions mode string.
    /// </summary>
    public void CancelReminderNotificationsWithSessionsModeFailed(int _retryNumber, string sessionsMode, Action<string> callbackSuccess)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<string, Action<string>>(RetryCancelReminderNotificationsWithSessionsMode, sessionsMode, callbackSuccess, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(callbackSuccess, CancelReminderNotificationsWithSessionsModeFailed, sessionsMode, _retryNumber));
        }
    }

    /// <summary>
    /// Unlike the other popup retries, this one sends the request directly with a count of 0
    /// instead of going through the failure handler.
    /// </summary>
    public void RetryCancelReminderNotificationsWithSessionsMode(string retrySessionsMode, Action<string> callbackSuccess)
    {
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(callbackSuccess, CancelReminderNotificationsWithSessionsModeFailed, retrySessionsMode, 0));
    }

    private void RetryGetDaysOnCourse(Action success)
    {
        loadingPanelObj.SetActive(true);
        GetDaysOnCourseFailed(0, success);
    }

    private void GetDaysOnCourseFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetDaysOnCourse, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetDaysOnCourse(success, GetDaysOnCourseFailed, _retryNumber));
        }
    }

	/// <summary>
	/// Retry handler for the insight-number update. It reuses the values bundle, so the JSON and
	/// both numbers are resent unchanged.
	/// </summary>
	public void UpdateCurrentInsightNumberFailed(int _retryNumber, MCP.UpdateCurrentInsightValues values, Action success){
        if (_retryNumber > 3){
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<MCP.UpdateCurrentInsightValues, Action>(RetryUpdateCurrentInsightNumber, values, success, localCanvas);
        }else{
            StartCoroutine(MCP.UpdateCurrentInsightNumber(success, UpdateCurrentInsightNumberFailed, values.generalJSON, values.currentInsightNumber, values.currentInsightNumberVanity, _retryNumber));
        }
	}

    public void RetryUpdateCurrentInsightNumber(MCP.UpdateCurrentInsightValues values, Action success)
    {
        loadingPanelObj.SetActive(true);
        UpdateCurrentInsightNumberFailed(0, values, success);
    }

    public void RetryFinishInsight(MCP.UpdateCurrentInsightValues values, Action success)
    {
        loadingPanelObj.SetActive(true);
        FinishInsightFailed(0, values, success);
    }

    /// <summary>
    /// Runs after the new insight numbers and general information have been stored. It stamps the
    /// finish time locally and then deletes the saved state.
    /// </summary>
    public void FinishInsightSuccess()
    {
        loadingPanelObj.SetActive(false);
		MCP.userInfo.memberProfile.lastInsightDate = DateTime.Now.ToString ();
        FinishInsight();
    }

    /// <summary>
    /// Same as UpdateCurrentInsightNumberFailed, except that retries keep this method as the
    /// failure callback and the popup retry goes through RetryFinishInsight.
    /// </summary>
    public void FinishInsightFailed(int _retryNumber, MCP.UpdateCurrentInsightValues values, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<MCP.UpdateCurrentInsightValues, Action>(RetryFinishInsight, values, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.UpdateCurrentInsightNumber(success, FinishInsightFailed, values.generalJSON, values.currentInsightNumber, values.currentInsightNumberVanity, _retryNumber));
        }
    }

    /// <summary>
    /// Builds genInfo for this session from the profile's general-information JSON, then asks the
    /// server for the commitment value; the merge into the list happens in
    /// GetCommitmentFromServerSuccess.
    /// </summary>
    private void RunUpdateCurrentInsightRoutine(int insightNumber, int insightNumberVanity)
    {

        currentGeneralData = null;

        // A profile value that is empty, or is the JSON text of an empty string (two quote marks),
        // is treated as having no entries.
        string noGenInfo = "\"\"";

        if (!string.IsNullOrEmpty(MCP.userInfo.memberProfile.generalInfomation) && MCP.userInfo.memberProfile.generalInfomation != noGenInfo){
            currentGeneralData = JsonMapper.ToObject<List<MCP.GeneralInformation>>(MCP.userInfo.memberProfile.generalInfomation);
        }

        genInfo = new MCP.GeneralInformation();

        // Example: a profile vanity number of 2 arrives here as 3. The entry is number 3, ending
        // now and starting insightBoundary days earlier, unless a stored entry 3 supplies its own
        // dates.
        genInfo.insightNumber = insightNumberVanity;
        genInfo.insightEndDate = DateTime.Now;
        genInfo.insightStartDate = DateTime.Now.AddDays(-MCP.Constants.insightBoundary);

        if (currentGeneralData != null)
        {
            // If several stored entries share the number, the dates of the last one win.
            for (int i = 0; i < currentGeneralData.Count; ++i)
            {
                if (currentGeneralData[i].insightNumber == genInfo.insightNumber)
                {
                    genInfo.insightStartDate = currentGeneralData[i].insightStartDate;
                    genInfo.insightEndDate = currentGeneralData[i].insightEndDate;
                }
            }
        }

        loadingPanelObj.SetActive(true);

        StartCoroutine(MCP.GetCommitmentFromServer(GetCommitmentFromServerSuccess, GetCommitmentFromServerFailed, MCP.CommitmentValue.THIRTY, 0));

    }

    /// <summary>
    /// Reads the user's order start state from the server; GetUserOrderStartStateSuccess decides
    /// whether to change it.
    /// </summary>
    private void TurnOffCompulsoryInsightCheck() {
        loadingPanelObj.SetActive(false);
        loadingPanelObj.SetActive(true);
        StartCoroutine(MCP.GetUserOrderStartState(GetUserOrderStartStateSuccess, GetUserOrderStartStateFailed, 0));
    }

    #region CheckCompulsoryInsight

    /// <summary>
    /// When the state is COMPULSORY_INSIGHT_NEEDED, it becomes ORDER_WAITING_FOR_START. It becomes
    /// ORDER_RUNNING_NO_ACTION_NEEDED instead when the course is an extension and
    /// daysOnCourseVanity is 360 or less (day 200 qualifies). Any other state skips the update.
    /// </summary>
    private void GetUserOrderStartStateSuccess()
    {
        loadingPanelObj.SetActive(false);
        if (MCP.userOrderStartState == MCP.OrderStartState.COMPULSORY_INSIGHT_NEEDED)
        {
            MCP.userOrderStartState = MCP.OrderStartState.ORDER_WAITING_FOR_START;
            if (MCP.daysOnCourseVanity <= 360 && MCP.userInfo.currentCourseInfo != null && MCP.userInfo.currentCourseInfo.extension == true)
            {
                MCP.userOrderStartState = MCP.OrderStartState.ORDER_RUNNING_NO_ACTION_NEEDED;
            }
            loadingPanelObj.SetActive(true);
            StartCoroutine(MCP.UpdateUserOrderStartState(UpdateUserOrderStartStateSuccess, UpdateUserOrderStartStateFailed, MCP.userOrderStartState, 0));
        }
        else
        {
            UpdateUserOrderStartStateSuccess();
        }
    }

    void RetryGetUserOrderStartState(Action success)
    {
        loadingPanelObj.SetActive(true);
        GetUserOrderStartStateFailed(0, success);
    }

    void GetUserOrderStartStateFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetUserOrderStartState, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetUserOrderStartState(success, GetUserOrderStartStateFailed, _retryNumber));
        }
    }

    /// <summary>
    /// End of the finish chain. When an avatar other than index 0 is set, the avatar controller's
    /// first child, which is the parent of the Animator's object, is hidden before the results or
    /// onboarding menu loads.
    /// </summary>
    private void UpdateUserOrderStartStateSuccess()
    {
        loadingPanelObj.SetActive(false);
        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
        }
        StartCoroutine(SolriVioUtility.LoadMenu(BuildSpecific_GetResultsSceneName(), false, false, true, false, ""));
    }

    void RetryUpdateUserOrderStartState(MCP.OrderStartState newOrderStartState, Action success)
    {
        loadingPanelObj.SetActive(true);
        UpdateUserOrderStartStateFailed(0, newOrderStartState, success);
    }

    void UpdateUserOrderStartStateFailed(int _retryNumber, MCP.OrderStartState newOrderStartState, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<MCP.OrderStartState, Action>(RetryUpdateUserOrderStartState, newOrderStartState, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.UpdateUserOrderStartState(success, UpdateUserOrderStartStateFailed, newOrderStartState, _retryNumber));
        }
    }

    #endregion

    /// <summary>
    /// Merges this session's entry into the general-information list. An existing entry with the
    /// same number gets its device, input and commitment overwritten and keeps its dates; otherwise
    /// genInfo is appended. The list is then serialized with LitJson and sent with both insight
    /// numbers one higher than the profile's.
    /// </summary>
    private void GetCommitmentFromServerSuccess()
    {

        loadingPanelObj.SetActive(false);

        int updatedCommitment = MCP.commitmentDone;

		this.genInfo.input = MCP.userInfo.memberProfile.previousInput;
		this.genInfo.device = MCP.userInfo.memberProfile.previousDevice;
		this.genInfo.commitment = updatedCommitment;

		if (currentGeneralData != null)
		{
			bool added = false;
			for (int i = 0; i < currentGeneralData.Count; ++i)
			{
				if (currentGeneralData[i].insightNumber == this.genInfo.insightNumber)
				{
					currentGeneralData[i].input = this.genInfo.input;
					currentGeneralData[i].device = this.genInfo.device;
					currentGeneralData[i].commitment = this.genInfo.commitment;
					added = true;
					break;
				}

			}

			if (!added)
			{
				currentGeneralData.Add(this.genInfo);
			}


		}
		else
		{
			currentGeneralData = new List<MCP.GeneralInformation>();
			currentGeneralData.Add(this.genInfo);
		}

		// Ascending sort by insight number; for example, entries 3, 1, 2 become 1, 2, 3.
		currentGeneralData.Sort((a, b) => a.insightNumber.CompareTo(b.insightNumber));

		string newJson = JsonMapper.ToJson(currentGeneralData);
		int currentInsightNum = MCP.userInfo.memberProfile.currentInsightNumber + 1;
		int currentInsightNumVanity = MCP.userInfo.memberProfile.currentInsightNumberVanity + 1;

		loadingPanelObj.SetActive(true);

		StartCoroutine(MCP.UpdateCurrentInsightNumber(FinishInsightSuccess, FinishInsightFailed, newJson, currentInsightNum, currentInsightNumVanity, 0));

	}

    private void RetryGetCommitmentFromServer(MCP.CommitmentValue commitmentValue, Action success)
    {
        loadingPanelObj.SetActive(true);
        GetCommitmentFromServerFailed(0, commitmentValue, success);
    }

    private void GetCommitmentFromServerFailed(int _retryNumber, MCP.CommitmentValue commitmentValue, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanelObj.SetActive(false);
            MCP.CreateErrorPopup<MCP.CommitmentValue, Action>(RetryGetCommitmentFromServer, commitmentValue, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.GetCommitmentFromServer(success, GetCommitmentFromServerFailed, commitmentValue, _retryNumber));
        }
    }

    /// <summary>
    /// Leaves the insight after an error. A user on tutorial step 2 with no course info, or not on
    /// maintenance, goes to the onboarding checklist; everyone else, including a missing user, goes
    /// to the home screen.
    /// </summary>
    public void QuitInsightFromError() {
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null){
            int tutorialStepInt = 0;
            int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out tutorialStepInt);
            if (MCP.userInfo.currentCourseInfo == null || !SolriVioUtility.IsUserOnMaintenance())
            {
                if (tutorialStepInt == 2)
                {
                    StartCoroutine(SolriVioUtility.LoadMenu("OnboardingChecklist", false, false, true, false, ""));
                    return;
                }
            }
            StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false, false, true, false, ""));
        }else{
            StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false, false, true, false, ""));
        }
    }

    #region JuniorQuit and Post/Start Results

    private void CheckForPPInsight(){
        if (PlayerPrefs.HasKey(PPrefValues.getPPInsightAssessmentNum())){
            ppAssessmentNum = PlayerPrefs.GetString(PPrefValues.getPPInsightAssessmentNum());
            PlayerPrefs.DeleteKey(PPrefValues.getPPInsightAssessmentNum());
            if (PlayerPrefs.HasKey(PPrefValues.getPPInsightJson())) {
                ppJson = PlayerPrefs.GetString(PPrefValues.getPPInsightJson());
                PlayerPrefs.DeleteKey(PPrefValues.getPPInsightJson());
                PlayerPrefs.Save();
                if (ppJson != null && ppAssessmentNum != null) {
                    int ppInt = 0;
                    int.TryParse(ppAssessmentNum, out ppInt);
                    PostPrevInsightDataSuccess();
                }
            }
        }
    }

    private string ppAssessmentNum;
    private string ppJson;

    private void PostPrevInsightDataSuccess(){
        if (MCP.insightState == null || MCP.insightState.currentScreen == null) {
            MCP.insightState = new MCP.InsightState() {
                currentScreen = 0.ToString(),
                currentAssessment = 0.ToString()
            };
        }
        int currentAssessment = 0;
        int.TryParse(MCP.insightState.currentAssessment, out currentAssessment);
        if (currentAssessment == BuildSpecific_GetInsightSceneNames().Count - 1) {
            MCP.insightState.currentScreen = 0.ToString();
            MCP.insightState.currentAssessment = 0.ToString();
        }else{
            int currentScreen = 0;
            int.TryParse(MCP.insightState.currentScreen, out currentScreen);
            MCP.insightState.currentScreen = (currentScreen + 2).ToString();
        }
    }

    public void RetryPostPrevInsightData(int assessmentNumber, string json, Action success) {

        PostPrevInsightDataFailed(0, assessmentNumber, json, success);

    }

    /// <summary>
    /// Retry handler for replaying a stored upload; it passes itself to PostInsightData as the
    /// failure callback. Requests carry counts 0, 1, 2 and 3; the fourth failure arrives with 4 and
    /// opens the popup.
    /// </summary>
    public void PostPrevInsightDataFailed(int _retryNumber, int assessmentNumber, string json, Action success) {
        if (_retryNumber > 3) {

            MCP.CreateErrorPopup<int, string, Action>(RetryPostPrevInsightData, assessmentNumber, json, success, localCanvas);

        } else {

            StartCoroutine(PostInsightData(success, PostPrevInsightDataFailed, assessmentNumber, json, _retryNumber));

        }
    }

    #endregion

    /// <summary>
    /// Restores the music and the sound settings cached in Start and stops the current instruction
    /// clip. The null check covers the case where SoundManager is already gone.
    /// </summary>
    private void OnDestroy(){
        if (SoundManager.Instance != null){
            SoundManager.Instance.FadeMusicToFull(2.5f);
            SoundManager.Instance.StopSound(currentAudioInstruction._AudioClip);
            SoundManager.Instance.SetSoundEnabled(cachedSoundEnabled);
            SoundManager.Instance.SetSFXVolume(cachedSfxlevel);
        }
    }

	void MakeFakeData(){
		if (practiceCanvas != null) {
			if (demoCanvas != null) {
				demoCanvas.SetActive (false);
			}
			practiceCanvas.SetActive(true);

			GameObject IAO = practiceCanvas;

			if (IAO.GetComponent<IInsightAssessment>() == null) { IAO = practiceCanvas.transform.GetChild(0).gameObject; }
			if (IAO.GetComponent<IInsightAssessment>() != null) {
				IAO.GetComponent<IInsightAssessment>().GenerateFakeData();
			}
		}

	}

    public void SkipAssessment() {
    }

/// <summary>
/// Returns a new list on every call. Simplified sessions get only SelfAssessment; otherwise the app
/// type sets the order, and unlisted types get an empty list. Youth and junior insert
/// ReadingAssessment before SelfAssessment on a first insight or when hasDoneReadingAssessment is
/// set. A youth user on a later insight without the flag gets 7 scenes; with it, 8.
/// </summary>
public static List<string> BuildSpecific_GetInsightSceneNames(){
        List<string> names = new List<string>();
        
        if (MCP.userInfo.simplifiedInsightRequired)
        {
            names.Add("SelfAssessment");
        }else
        {
            switch (SolriVioUtility.GetAppType(MCP.appType))
            {
                case SolriVioUtility.AppType.OBLAVAN_WOMEN:
                case SolriVioUtility.AppType.OBLAVAN_MEN:
                case SolriVioUtility.AppType.OBLAVAN_SPORT_UNIVERSAL:
                case SolriVioUtility.AppType.OBLAVAN_ADULT:
                    names.Add("ShortTermMemoryAssessment");
                    names.Add("AttentionAssessmentBaseGame");
                    names.Add("DigitSpan");
                    names.Add("CorsiBlocks");
                    names.Add("BalanceAssessment");
                    names.Add("LongTermMemoryAssessment");
                    names.Add("SelfAssessment");
                    break;
                case SolriVioUtility.AppType.OBLAVAN_YOUTH:
                    names.Add("ShortTermMemoryAssessment");
                    names.Add("AttentionAssessmentBaseGame");
                    names.Add("DigitSpan");
                    names.Add("CorsiBlocks");
                    names.Add("BalanceAssessment");
                    names.Add("LongTermMemoryAssessment");
                    if (MCP.userInfo == null || MCP.userInfo.memberProfile.currentInsightNumberVanity == 0 || MCP.hasDoneReadingAssessment)
                    {
                        names.Add("ReadingAssessment");
                    }
                    names.Add("SelfAssessment");
                    break;
                case SolriVioUtility.AppType.OBLAVAN_JUNIOR:
                    names.Add ("ShortTermMemoryAssessmentJunior");
                    names.Add ("TaskSwitchingAssessment");
                    names.Add ("GoNoGoAssessment");
                    names.Add ("DigitSpan");
                    names.Add ("CorsiBlocks");
                    names.Add ("BalanceAssessment");
                    names.Add ("LongTermMemoryAssessmentJunior");
                    if (MCP.userInfo == null || MCP.userInfo.memberProfile.currentInsightNumberVanity == 0 || MCP.hasDoneReadingAssessment) {
                        names.Add ("ReadingAssessment");
                    }
                    names.Add("SelfAssessment");
                    break;
                default:
                    break;
            }
        }

        return names;
    }

    /// <summary>
    /// A tutorial step above 0 sends the user to the onboarding checklist, and anything else to
    /// Overview. TryParse makes text that is not a number count as 0.
    /// </summary>
    private string BuildSpecific_GetResultsSceneName()
    {
        int tutorialStepInt = 0;
        int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out tutorialStepInt);
        if (tutorialStepInt > 0)
        {
            return "OnboardingChecklist";
        }else
        {
            return "Overview";
        }
    }

    #region PostInsightData

    /// <summary>
    /// Uploads one assessment's JSON as multipart form data to the endpoint chosen by assessment
    /// number. Success needs a non-empty response body. An error or an empty body calls
    /// callbackFailed with the retry count raised by one, and on an error the number and JSON are
    /// also kept in PlayerPrefs.
    /// </summary>
    public IEnumerator PostInsightData(Action callbackSuccess, Action<int, int, string, Action> callbackFailed, int _assessmentNumber, string _json, int _retryNumber = 0)
    {

        System.DateTime startTime = System.DateTime.Now;
        string serverURL = string.Empty;
        CorsiBlocks.OutgoingData cbdOut = new CorsiBlocks.OutgoingData();
        // A number not listed below leaves serverURL empty.
        switch (_assessmentNumber)
        {
            case 1:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostAttentionData.php";
                break;
            case 2:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostCorsiData.php";
                // Corsi blocks (2) and digit span (7) both read the JSON as
                // CorsiBlocks.OutgoingData and send its fields instead of the raw JSON.
                cbdOut = JsonMapper.ToObject<CorsiBlocks.OutgoingData>(_json);
                break;
            case 3:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostSelfAssessmentData.php";
                break;
            case 4:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostBalanceData.php";
                break;
            case 51:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostShortMemoryAssessmentData.php";
                break;
            case 52:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostLongMemoryAssessmentData.php";
                break;
            case 6:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostTimingAssessmentData.php";
                break;
            case 7:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostDigitSpanData.php";
                cbdOut = JsonMapper.ToObject<CorsiBlocks.OutgoingData>(_json);
                break;
            case 8:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostTaskSwitchingData.php";
                break;
            case 9:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostGoNoGoData.php";
                break;
            case 10:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostReadingData.php";
                break;
            case 121:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostShortMemoryAssessmentJuniorData.php";
                break;
            case 122:
                serverURL = MCP.serverURL + "Insight/Results_Collectors/Assessment_Post/PostLongMemoryAssessmentJuniorData.php";
                break;
        }

        List<IMultipartFormSection> formData = MCP.GetOblavanMultipartFormSection();
        // Every upload carries the profile's vanity insight number.
        formData.Add(new MultipartFormDataSection("insightNumber", MCP.userInfo.memberProfile.currentInsightNumberVanity.ToString()));
        if (_assessmentNumber == 2 || _assessmentNumber == 7)
        {
            // When the parsed object is null, the raw JSON is sent as the json field.
            if (cbdOut != null)
            {
                formData.Add(new MultipartFormDataSection("highestForward", cbdOut.highestForward));
                formData.Add(new MultipartFormDataSection("highestReverse", cbdOut.highestReverse));
                formData.Add(new MultipartFormDataSection("json", cbdOut.blockInfoJson));
            }
            else
            {
                formData.Add(new MultipartFormDataSection("json", _json));
            }
        }
        else
        {
            formData.Add(new MultipartFormDataSection("json", _json));
        }

        // The using block disposes of the request after its response has been handled.
        using (UnityWebRequest request = UnityWebRequest.Post(serverURL, formData))
        {
            yield return request.SendWebRequest();

            System.TimeSpan totalDuration = System.DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error)){
                MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, totalDuration, null, true, true);

                // Only the first failed upload is kept. Each key is written only if absent, so
                // later failures add nothing while an entry is stored.
                if (!PlayerPrefs.HasKey(PPrefValues.getPPInsightAssessmentNum())) {
                    PlayerPrefs.SetString(PPrefValues.getPPInsightAssessmentNum(), _assessmentNumber.ToString());
                }
                if (!PlayerPrefs.HasKey(PPrefValues.getPPInsightJson())) {
                    PlayerPrefs.SetString(PPrefValues.getPPInsightJson(), _json);
                }
                PlayerPrefs.Save();

                if (callbackFailed != null)
                {
                    // The count is raised before the call, so a first failure reports 1.
                    callbackFailed(++_retryNumber, _assessmentNumber, _json, callbackSuccess);
                }

            }else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)){
                MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, totalDuration, null, true, true);

                if (callbackSuccess != null)
                {
                    callbackSuccess();
                }
            }else
            {
                // A reply with no error but no body counts as a failure with the same raised
                // count, but nothing is written to PlayerPrefs.
                MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, totalDuration, null, true, true);

                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, _assessmentNumber, _json, callbackSuccess);
                }
            }
        }

    }
    #endregion

    #endregion

}
