/*
 * Drives a results screen for one subcategory, picked by the static tag. It instantiates a history
 * prefab under this object, requests one page of results, and fills a row of bars, date labels, a
 * header and a description from the returned data. GetSubcategoryResultsSuccess runs after the
 * first request and again after every page change; it rebuilds the insight list from the shared
 * results and then calls GenerateBarGraphValues to bind bars and tooltips. Failed requests go
 * through a retry chain that ends in an error popup with a retry button. In Tutorial state, Update
 * runs a timed, audio-led tutorial over sample bars that can advance the stored tutorial step and
 * load another menu.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Scene references are assigned in the inspector, while bars, page buttons, the description and
/// the insight-number holders are found by child name inside the instantiated prefab, so renaming
/// those children breaks the lookups.
/// </summary>
public class SubcategoryHistory_Target : MonoBehaviour
{
    //--------------------------------------------------
    // Variables
    //--------------------------------------------------
    #region Variables

    public GameObject  localCanvas;
    /// <summary>
    /// Instance of the history prefab created by GetSubcategoryObject; every lookup for bars,
    /// buttons, description and date labels goes through it.
    /// </summary>
    private GameObject parentSubcategoryHistory;

    public TextMeshProUGUI     dashboardTitle;
    public ScaleAndHighlight   homeHighlighter;
    /// <summary>
    /// Copied into every SimpleBar's showText when bars are bound.
    /// </summary>
    public bool                showBarValues;

    /// <summary>
    /// Both are found inside the history prefab on each successful load; after the first load their
    /// visibility is set by the pagination listeners.
    /// </summary>
    private GameObject nextPageButton;
    private GameObject prevPageButton;

    private GameObject             barHolder;
    /// <summary>
    /// Children of the bar holder in sibling order; bar i shows insightData[i] and date label i.
    /// </summary>
    private List<GameObject>       bars;
    /// <summary>
    /// Replaced by a fresh list on every successful load, so it only holds the current page or the
    /// three tutorial samples.
    /// </summary>
    private List<InsightData>      insightData;
    /// <summary>
    /// Falls back to a scene object named SimpleTooltip if not assigned; any left click hides it in
    /// Update.
    /// </summary>
    public GameObject              tooltipGameobject;
    /// <summary>
    /// Date labels under InsightNo/DynamicNo; GenerateBarGraphValues indexes it by bar index, so it
    /// needs at least as many children as the bar holder.
    /// </summary>
    private List<TextMeshProUGUI>  insightNumberCollection;
    public TextMeshProUGUI         headerObj;

    private GameObject insightNumbersHolder;
    public GameObject  insightDateObj;
    /// <summary>
    /// Active while the tutorial runs, inactive otherwise.
    /// </summary>
    public GameObject  clickBlocker;

    public GameObject tutorialParent;
    public GameObject tutorialPointer;
    public GameObject loadingPopup;

    public GameObject saInfoPopup;

    // internal class vars
    private GameObject subcategoryHistoryPrefab;
    private GameObject clickPrefab;
    /// <summary>
    /// Static, so the value is shared by all instances; Init reads it for the first request, so it
    /// must hold the tag before Start runs.
    /// </summary>
    public static string subCategoryTag; // only one category used here

    /// <summary>
    /// Page size, used both as the number of results requested per page and as the stride that
    /// turns a page and slot into a result index.
    /// </summary>
    public const int DISPLAY_ON_EACH_PAGE = 7;
    /// <summary>
    /// Zero-based page shown; changed only by the pagination listeners and passed to
    /// ChangePageProcess.
    /// </summary>
    private int page;
    /// <summary>
    /// Defaults to Overview, the first enum member, until a load or the tutorial button changes it.
    /// </summary>
    private InternalState state;

    /// <summary>
    /// currentTutorialStep selects the case in UpdateTutorial; currentTutorialAudioStep indexes the
    /// active clip list, set to 0 when step 0 starts and advanced by one when each later step
    /// starts.
    /// </summary>
    private int currentTutorialStep;
    private int currentTutorialAudioStep;
    public List<AudioClip> tutorialClips;
    public List<AudioClip> simplifiedInsightTutorialClips;
    /// <summary>
    /// audioFired marks that the current step's start branch has run; clearing it makes the next
    /// frame start the next step. clickFired limits the simulated bar click to once per component
    /// lifetime.
    /// </summary>
    private bool audioFired;
    private bool clickFired;

    /// <summary>
    /// initialPage limits the first next-button setup to the first successful load; the two
    /// ProcessDone flags keep the FAQ and self-assessment listeners from being added again on later
    /// loads.
    /// </summary>
    private bool initialPage = true;
    private bool setVideoLinkProcessDone;
    private bool selfAssessmentInfoProcessDone;
    /// <summary>
    /// doneEndOfTutorialProcess guards the end-of-tutorial work; replayDebugTutorial is set by
    /// StartTutorialButton and stops the end step from loading the Overview menu.
    /// </summary>
    private bool doneEndOfTutorialProcess;
    private bool replayDebugTutorial;

    
    /// <summary>
    /// Tutorial timing in seconds: currentTimer counts up from each step's start, the pointer waits
    /// currentDelay and then moves for currentInterval.
    /// </summary>
    private float currentDelay;
    private float currentTimer;
    private float currentInterval;

    /// <summary>
    /// Hotspot for the hand cursor shown while hovering a description link.
    /// </summary>
    private Vector2 selectPointerPos = new Vector2(8f, 0f);
    /// <summary>
    /// Pointer waypoints in local space: start, left side, FAQ button and the first bar.
    /// </summary>
    private Vector3 handStartPos = new Vector3(0f, 0f, 0f);
    private Vector3 handLeftSidePos = new Vector3(-260f, -40f, 0f);
    private Vector3 handFAQButtonPos = new Vector3(-360f, -200f, 0f);
    private Vector3 handBarPos = new Vector3(110f, -40f, 0f);

    public GameObject videoConfirmationPopup;

    /// <summary>
    /// Resolved once from the localised video key; the value NOT_SET_YET hides the FAQ button and
    /// blocks OpenFAQVideoLink.
    /// </summary>
    private string videoLink;

    private Texture2D buttonTex;

    /// <summary>
    /// Overview is normal browsing; Tutorial shows sample bars and makes Update call UpdateTutorial
    /// every frame.
    /// </summary>
    private enum InternalState
    {
        Overview,
        Tutorial
    }
    #endregion
//--------------------------------------------------
// Initialisation and Loading methods
//--------------------------------------------------
#region Initialisation and Loading Methods
    //--------------------------------------------------
    private void Start()
    {
        // initialise objects
        bars = new List<GameObject>();

        // Hand cursor texture that Update applies while the pointer is over a description link.
        ResourceRequest loadCursor = Resources.LoadAsync("Cursor/zingcursor_hand");	
        buttonTex = loadCursor.asset as Texture2D;

        // The first localised part is bolded, followed by a space and the second part.
        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_results");

        // bars has to exist before Init, since the success callback clears and refills it.
        Init();
    }

    //--------------------------------------------------
    private void Init()
    {
        /*Load prefabs */
        subcategoryHistoryPrefab = Resources.Load<GameObject>("Prefabs/Results/SubcategoryHistoryTarget");

        // The prefab must be loaded first: GetSubcategoryObject instantiates it and sets
        // parentSubcategoryHistory, which the success callback reads.
        GetSubcategoryObject();

        //Turn on home highlight
        if (MCP.userInfo.memberProfile.tutorialStep == "4")
        {
            // The home highlight turns on only for users whose stored tutorial step is "4" and
            // only outside the tutorial.
            if (state == InternalState.Overview)
            {
                homeHighlighter.enabled = true;
            }
        }

        // First request: page 0, seven results, only this subcategory's tag. On success the
        // processed page number comes back into GetSubcategoryResultsSuccess; on failure the retry
        // chain takes over.
        StartCoroutine(MCP.GetSubcategoryResults(GetSubcategoryResultsSuccess, GetSubcategoryResultsFailed, 0, DISPLAY_ON_EACH_PAGE, new List<string> { subCategoryTag }));
    }
    //--------------------------------------------------
    //Initialise GameObjects, subscribe to buttons, set gamedata
    private void GetSubcategoryResultsSuccess(int pageProcessed)
    {
        // The bottom text is hidden only for the Target layout.
        if (transform.Find("BottomPanel/Text") != null && (ResultsSettings.GetResultsLayoutConfig() == ResultLayout.Target))
            transform.Find("BottomPanel/Text").gameObject.SetActive(false);

        // Each lookup below is by child name; if a child is missing, Find returns null and reading
        // gameObject from it throws.
        barHolder = parentSubcategoryHistory.transform.Find("SimpleBar Holder").gameObject;
        barHolder.GetComponent<RectTransform>().localPosition = Vector3.zero;
        // Cleared and refilled on every load, so bar order follows the holder's current child
        // order.
        bars.Clear();
        for (int i = 0; i < barHolder.transform.childCount; i++)
            bars.Add(barHolder.transform.GetChild(i).gameObject);

        insightNumbersHolder = parentSubcategoryHistory.transform.Find("InsightNo").gameObject;
        nextPageButton       = parentSubcategoryHistory.transform.Find("NextPageButton").gameObject;
        prevPageButton       = parentSubcategoryHistory.transform.Find("PrevPageButton").gameObject;

        // The shared tutorial flag decides the mode on every load, and the click blocker follows
        // it.
        if (MCP.insightResultTutorialRunning)
        {
            ChangeState(InternalState.Tutorial);
            clickBlocker.SetActive(true);
        }
        else
        {
            ChangeState(InternalState.Overview);
            clickBlocker.SetActive(false);
        }

        // New lists each time, so entries from a previous page never mix with the current one.
        insightNumberCollection = new List<TextMeshProUGUI>();
        insightData             = new List<InsightData>();

        if (tooltipGameobject == null)
            tooltipGameobject = GameObject.Find("SimpleTooltip");


        // Click effect prefab that HandClick instantiates during the tutorial.
        clickPrefab = Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset as GameObject;

        bool useLastAvailableInsightDate = false;

        // The latest-date line is shown only when results exist, with at least one score key, a
        // non-empty last insight date and at least one insight index.
        if (MCP.subcategoryResults != null && MCP.subcategoryResults.scores.Keys.Count > 0 && MCP.subcategoryResults.lastInsightDate != null & MCP.subcategoryResults.lastInsightDate != string.Empty && MCP.subcategoryResults.indicesForNos.Count > 0)
            useLastAvailableInsightDate = true;

        if (useLastAvailableInsightDate)
        {
            insightDateObj.SetActive(true);
            // lastInsightDate goes through DateTime.Parse, so a string it can't parse throws here.
            insightDateObj.GetComponent<TextMeshProUGUI>().text = (MCP.Text("insight_latest_date") + " " + SolriVioUtility.GetDateString(DateTime.Parse(MCP.subcategoryResults.lastInsightDate)));
        }
        else
            insightDateObj.SetActive(false);

        // Apply Content
        string subCategoryName = MCP.Text(MCP.subcategoryResults.localiseInfo["skill_title"].Replace("X", int.Parse(MCP.subcategoryResults.localiseInfo[subCategoryTag]) > 9 ? MCP.subcategoryResults.localiseInfo[subCategoryTag] : "0" + MCP.subcategoryResults.localiseInfo[subCategoryTag]));
        // As with the title, X in the template is replaced with the tag's number padded to two
        // digits: "7" gives "07", "12" stays "12"; int.Parse throws if the value isn't numeric.
        string descriptionText = MCP.Text(MCP.subcategoryResults.localiseInfo["skill_desc"].Replace("X", int.Parse(MCP.subcategoryResults.localiseInfo[subCategoryTag]) > 9 ? MCP.subcategoryResults.localiseInfo[subCategoryTag] : "0" + MCP.subcategoryResults.localiseInfo[subCategoryTag]));

        headerObj.text = subCategoryName;

        // The description is written only for the Target layout and only when the prefab has a
        // Description child; the tag decides what extra text is merged in.
        if (ResultsSettings.GetResultsLayoutConfig() == ResultLayout.Target && parentSubcategoryHistory.transform.Find("Description") != null)
        {
            bool rspInfoMissing = false;
            bool lerInfoMissing = false;

            // For rsp, the response-time category text is appended. The key checked is
            // best_response_time in the raw value data, while the appended text comes from the
            // text data.
            if (subCategoryTag == "rsp")
            {
                rspInfoMissing = false;

                if (MCP.additionalRawResultsData != null && MCP.additionalRawResultsData.additionalRawValueData != null)
                {
                    if (MCP.additionalRawResultsData.additionalRawValueData.ContainsKey("best_response_time"))
                    {
                        if (MCP.additionalRawResultsData.additionalTextData["response_time_category_text"] != "NOT_SET_YET")
                            descriptionText += MCP.additionalRawResultsData.additionalTextData["response_time_category_text"];
                        else
                            rspInfoMissing = true;
                    }
                    else
                    {
                        rspInfoMissing = true;
                    }
                }
                else
                    rspInfoMissing = true;
            }
            else if (subCategoryTag == "ler")
            {
                lerInfoMissing = false;

                // For ler, the <learning_style> placeholder is filled. When the value is absent or
                // still NOT_SET_YET, the placeholder is removed so the raw tag never shows.
                if (MCP.additionalRawResultsData != null && MCP.additionalRawResultsData.additionalTextData != null)
                {
                    if (MCP.additionalRawResultsData.additionalTextData.ContainsKey("learning_style"))
                    {
                        if (MCP.additionalRawResultsData.additionalTextData["learning_style"] != "NOT_SET_YET")
                            descriptionText = descriptionText.Replace("<learning_style>", MCP.additionalRawResultsData.additionalTextData["learning_style"].ToString());
                        else
                            lerInfoMissing = true;
                    }
                    else
                    {
                        lerInfoMissing = true;
                    }
                }
                else
                    lerInfoMissing = true;

                if (lerInfoMissing)
                {
                    descriptionText = descriptionText.Replace("<learning_style>", "");
                }
            }

            // Links in the text are styled with this blue before display; Update later finds them
            // by link index.
            string colorInHex = "#0000ff";
            descriptionText = TMPLinksManager.SearchAndProcessLinks(descriptionText, colorInHex);
            // Turns escaped backslash-n and backslash-r sequences from the localised text into
            // real line breaks.
            descriptionText = descriptionText.Replace("\\n", "\n");
            descriptionText = descriptionText.Replace("\\r", "\r");
            parentSubcategoryHistory.transform.Find("Description").GetComponent<TextMeshProUGUI>().text = descriptionText;
        }

        // link setup 
        if (!setVideoLinkProcessDone)
        {
            // The video key uses the same two-digit substitution plus the app-type postfix. The
            // block runs once per component, so the FAQ click listener is only added on the first
            // load.
            string videoLinkID = MCP.subcategoryResults.localiseInfo["videoLink"].Replace("X", int.Parse(MCP.subcategoryResults.localiseInfo[subCategoryTag]) > 9 ? MCP.subcategoryResults.localiseInfo[subCategoryTag] : "0" + MCP.subcategoryResults.localiseInfo[subCategoryTag]) + SolriVioUtility.GetAppTypeLinkPostfix();
            videoLink = MCP.GetAppLinkByID(videoLinkID);
            
            MCP.Log("RESULT CATEGORY VIDEO LINK: " + videoLinkID + ", " + MCP.GetAppLinkByID(videoLinkID), 1);

            // The FAQ button is hidden when no link is configured or when the simplified insight
            // view is required.
            if (videoLink == "NOT_SET_YET" || MCP.userInfo.simplifiedInsightRequired == true)
            {
                parentSubcategoryHistory.transform.Find("FAQButton").gameObject.SetActive(false);
            }
            else
            {
                parentSubcategoryHistory.transform.Find("FAQButton").gameObject.SetActive(true);
                parentSubcategoryHistory.transform.Find("FAQButton").GetComponent<Button>().onClick.AddListener(ToggleVideoConfirmationPopup);
            }
            
            setVideoLinkProcessDone = true;
        }

        // Runs once and only in debug mode; otherwise the SA info button keeps the active state
        // the prefab gives it.
        if (!selfAssessmentInfoProcessDone && MCP.isDebug == true)
        {
            parentSubcategoryHistory.transform.Find("SAInfoButton").gameObject.SetActive(true);
            parentSubcategoryHistory.transform.Find("SAInfoButton").gameObject.GetComponent<Button>().onClick.AddListener(OpenSelfAssessmentInfo);

            selfAssessmentInfoProcessDone = true;
        }

        // initial setup of insight numbers (dates)
        for (int i = 0; i < insightNumbersHolder.transform.Find("DynamicNo").childCount; i++)
        {
            // Labels are collected in sibling order; index i here matches bar i in
            // GenerateBarGraphValues.
            insightNumberCollection.Add(insightNumbersHolder.transform.Find("DynamicNo").GetChild(i).GetComponent<TextMeshProUGUI>());
        }

        if (state == InternalState.Tutorial)
        {
            // The tutorial shows the FAQ button for its FAQ step, which simplified users skip.
            if (!MCP.userInfo.simplifiedInsightRequired)
                parentSubcategoryHistory.transform.Find("FAQButton").gameObject.SetActive(true);

            // Three sample insights, oldest first: i = 0 is dated insightBoundary × 3 days ago and
            // i = 2 insightBoundary days ago, with scores 52, 61 and 70 out of 100 and insight
            // numbers 1 to 3.
            for (int i = 0; i < 3; i++)
            {
                InsightData result_0 = new InsightData()
                {
                    commitmentDays = MCP.Constants.insightBoundary,
                    device = "0",
                    input = "0",
                    insightStartDate = DateTime.Now.Subtract(new TimeSpan((MCP.Constants.insightBoundary * (3 - i)), 0, 0, 0)).ToString("yyyy-MM-dd"),
                    insightEndDate   = DateTime.Now.Subtract(new TimeSpan((MCP.Constants.insightBoundary * (3 - i)), 0, 0, 0)).ToString("yyyy-MM-dd"),
                    isDynamicTotal = true,
                    isHigherBetter = 1,
                    percentile = 0.0f,
                    secondaryText = string.Empty,
                    time = 0.0f,
                    insightNumber = (i + 1).ToString(),
                    dataType = 0,
                    total = 100.0f,
                };

                if (i == 0)
                    result_0.score = 52.0f;
                else if (i == 1)
                    result_0.score = 61.0f;
                else
                    result_0.score = 70.0f;

                // Every sample uses index 0 of the stored device and input lists.
                AddInsightHistoryData(int.Parse(result_0.insightNumber), DateTime.Parse(result_0.insightEndDate), result_0.commitmentDays, PersistentResultsDataStorage.GetInstance().devices[int.Parse(result_0.device)], PersistentResultsDataStorage.GetInstance().inputs[int.Parse(result_0.input)], result_0.score, result_0.total, result_0.isHigherBetter, result_0.isDynamicTotal);
            }
        }
        else
        {
            // One slot per bar position. Only indices the results list as present get an entry, so
            // a gap on a page moves later entries down one bar.
            for (int i = 0; i < DISPLAY_ON_EACH_PAGE; i++)
            {
                InsightData insight = null;

                // Global result index: for page 2, slot 3 gives 3 + 2 × 7 = 17.
                int indice = i + (pageProcessed * DISPLAY_ON_EACH_PAGE);
                if (MCP.subcategoryResults.indicesForNos.Contains(indice))
                {
                    // The start date is set 30 days before the insight date, the score is this
                    // subcategory's score at that index, and the total is fixed at 100 and marked
                    // dynamic.
                    InsightData insightDataResult = new InsightData()
                    {
                        commitmentDays = MCP.subcategoryResults.GetCommitmentForInsightNumber(indice),
                        device = MCP.subcategoryResults.GetDeviceForInsightNumber(indice),
                        input  = MCP.subcategoryResults.GetInputMethodForInsightNumber(indice),
                        insightStartDate = DateTime.Parse(MCP.subcategoryResults.GetInsightDateForInsightNumber(indice)).AddDays(-30.0).ToString("yyyy-MM-dd"),
                        insightEndDate   = MCP.subcategoryResults.GetInsightDateForInsightNumber(indice),
                        isDynamicTotal   = true,
                        isHigherBetter   = 1,
                        percentile       = 0.0f,
                        secondaryText    = string.Empty,
                        time  = 0.0f,
                        insightNumber = MCP.subcategoryResults.GetInsightNumber(indice),
                        dataType   = 0,
                        total      = 100.0f,
                        score      = MCP.subcategoryResults.GetCategoryScoreForInsightNumber(subCategoryTag, indice),
                    };

                    insight = insightDataResult;

                    int device = 0; int input = 0;
                    // Codes that don't parse fall back to 0, and values are clamped to 0..2 before
                    // indexing the stored lists: "5" becomes 2 and "x" becomes 0.
                    if (!int.TryParse(insight.device, out device))
                        device = 0;
                    if (!int.TryParse(insight.input, out input))
                        input = 0;
                    device = Mathf.Clamp(device, 0, 2);
                    input = Mathf.Clamp(input, 0, 2);

                    // insightNumber and the date string are parsed again here, so a non-numeric
                    // number or a bad date throws.
                    AddInsightHistoryData(int.Parse(insight.insightNumber), DateTime.Parse(insight.insightEndDate), insight.commitmentDays, PersistentResultsDataStorage.GetInstance().devices[device], PersistentResultsDataStorage.GetInstance().inputs[input], insight.score, insight.total, insight.isHigherBetter, insight.isDynamicTotal);
                }
            }
        }

        if (initialPage == true)
        {
            // On the first load, next is shown only when there is more than one page; after that
            // the listeners manage it.
            if (MCP.subcategoryResults.maxPagesForUser == 1)
            {
                nextPageButton.SetActive(false);
            }
            else
            {
                nextPageButton.SetActive(true);
            }
            initialPage = false;
        }

        // The loading popup is hidden here both for the first load and for page changes that
        // showed it.
        loadingPopup.SetActive(false);

        // setup bar values and internal data
        GenerateBarGraphValues();

        // Bind pagination
        var nextButton = nextPageButton.GetComponent<Button>();
        // Listeners are bound only when there is more than one page. RemoveAllListeners runs
        // first, so repeated loads leave one listener per button.
        if (MCP.subcategoryResults.maxPagesForUser > 1)
        {
                nextButton.onClick.RemoveAllListeners();
                nextButton.onClick.AddListener(delegate
                {
                    SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

                    // This listener moves forward and stops at the last page, maxPagesForUser - 1.
                    if (page < Math.Max(MCP.subcategoryResults.maxPagesForUser - 1, 0))
                        page++;

                    prevPageButton.SetActive(false);
                    nextPageButton.SetActive(false);
                    // Example with three pages: from page 0 a click goes to page 1 and shows both
                    // buttons; from page 1 it goes to page 2, hiding next and keeping previous.
                    if (page > 0 && page < Math.Max(MCP.subcategoryResults.maxPagesForUser - 1, 0) && MCP.subcategoryResults.maxPagesForUser > 1)
                        nextPageButton.SetActive(true);
                    if (page > 0 && page <= Math.Max(MCP.subcategoryResults.maxPagesForUser - 1, 0) && MCP.subcategoryResults.maxPagesForUser > 1)
                        prevPageButton.SetActive(true);

                    // Fetches the new page; the success callback rebuilds the bars and rebinds
                    // these listeners.
                    StartCoroutine(ChangePageProcess(page));
                });

            // This moves back one page, never below 0.
            var prevButton = prevPageButton.GetComponent<Button>();
                prevButton.onClick.RemoveAllListeners();
                prevButton.onClick.AddListener(delegate
                {
                    SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
                    if (page > 0)
                        page--;

                    prevPageButton.SetActive(false);
                    nextPageButton.SetActive(false);
                    // Back offers forward on any page before the last, and back on any page after the first.
                    if (page < MCP.subcategoryResults.maxPagesForUser - 1 && MCP.subcategoryResults.maxPagesForUser > 1)
                        nextPageButton.SetActive(true);
                    // Example with three pages: back from page 1 lands on page 0 and shows only
                    // next; back from page 2 lands on page 1 and shows both.
                    if (page > 0 && page <= MCP.subcategoryResults.maxPagesForUser - 1 && MCP.subcategoryResults.maxPagesForUser > 1)
                        prevPageButton.SetActive(true);

                    StartCoroutine(ChangePageProcess(page));
                });
        }
    }
    //--------------------------------------------------
    private void RetryGetSubcategoryResults(MCP.SubcategoryResultsValues values, Action<int> success)
    {
        // Entry point for the error popup's retry button, which restarts the chain at retry number
        // 0.
        GetSubcategoryResultsFailed(0, values ,success);
    }
    //--------------------------------------------------
    // Retry on failure of GetSubcategoryResults
    private void GetSubcategoryResultsFailed(int _retryNumber, MCP.SubcategoryResultsValues values, Action<int> success)
    {
        // Failed on third attempt
        if (_retryNumber > 3)
        {
            // Past the retry limit, an error popup is created whose retry button calls
            // RetryGetSubcategoryResults with the same values and callback.
            MCP.CreateErrorPopup<MCP.SubcategoryResultsValues, Action<int>>(RetryGetSubcategoryResults, values, success, localCanvas);
            return;
        }

        // Reissues the request with the same page, page size and tags, passing this method again
        // as the failure callback along with the current retry number.
        StartCoroutine(MCP.GetSubcategoryResults(success, GetSubcategoryResultsFailed, values.page, values.numberDisplayedAtOnce, values.includeTags, _retryNumber));
    }
    //--------------------------------------------------
    private void ChangeState(InternalState _state)
    {
        // Only sets the field; callers show or hide the click blocker themselves.
        state = _state;			
    }
    //--------------------------------------------------
    private void Update()
    {
        // Any left click hides an open tooltip.
        if (Input.GetMouseButtonDown(0))
            if (tooltipGameobject != null)
                tooltipGameobject.SetActive(false);
        //Check link clicked
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y), Vector2.zero, 0f);
        // The ray has zero length at the pointer's world point, so it hits whatever 2D collider
        // lies under the mouse.
        if (hit)
        {
            TextMeshProUGUI subcategoryDescriptionTextObject = parentSubcategoryHistory.transform.Find("Description").GetComponent<TextMeshProUGUI>();
            // Over a link in the description and on an object that shares its parent: show the
            // hand cursor and follow the link on click. Off a link but on an object named like the
            // description: restore the default cursor.
            if (TMP_TextUtilities.FindIntersectingLink(subcategoryDescriptionTextObject, Input.mousePosition, Camera.main) != -1 && hit.transform.parent == subcategoryDescriptionTextObject.transform.parent)
            {
                Cursor.SetCursor(buttonTex, selectPointerPos, CursorMode.Auto);
                if (Input.GetMouseButtonDown(0))
                {
                    int linkIndex = TMP_TextUtilities.FindIntersectingLink(subcategoryDescriptionTextObject, Input.mousePosition, Camera.main);
                    if (linkIndex != -1)
                    {
                        // The link ID comes from TextMeshPro's link info at that index, and
                        // ProcessLink resolves it.
                        string hyperlink = subcategoryDescriptionTextObject.textInfo.linkInfo[linkIndex].GetLinkID();
                        Debug.Log(linkIndex.ToString() + "  "  + hyperlink);
                        ProcessLink(hyperlink);
                    }
                }
            }
                
            else if (TMP_TextUtilities.FindIntersectingLink(subcategoryDescriptionTextObject, Input.mousePosition, Camera.main) == -1 && hit.transform.name == subcategoryDescriptionTextObject.transform.name)
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        //Play tutorial
        if (state == InternalState.Tutorial)
            UpdateTutorial();
    }
    //--------------------------------------------------
    public void StartTutorialButton()
    {
        // Replay works only from Overview and only for stored tutorial step "0" or "4". The
        // counters reset so that UpdateTutorial starts at step 0 on the next frame.
        if (state == InternalState.Overview)
        {
            if(MCP.userInfo.memberProfile.tutorialStep == "0" || MCP.userInfo.memberProfile.tutorialStep == "4" )
            {
                currentTutorialStep = 0;
                currentTutorialAudioStep = 0;
                state = InternalState.Tutorial;
                // The replay flag makes the end step skip loading the Overview menu.
                replayDebugTutorial = true;
            }
        }   
    }
    //--------------------------------------------------
    //Skip tutorial
    public void SkipTutorialButton()
    {
        if (state == InternalState.Tutorial)
        {
            List<AudioClip> audioCollection;

            // Uses the same clip list choice as UpdateTutorial, so the clip stopped is the one
            // currently indexed.
            if (MCP.userInfo.simplifiedInsightRequired == true)
                audioCollection = simplifiedInsightTutorialClips;
            else
                audioCollection = tutorialClips;

            SoundManager.Instance.StopSound(audioCollection[currentTutorialAudioStep]);
            audioFired = true;
            // Jumps to the end step with audioFired already set, so case 3 takes its finish
            // branch. The timer is set equal to the interval, so it passes the check once the next
            // frame adds time and no speech clip is playing.
            currentTutorialStep = 3;
            currentTimer = currentInterval;
        }
    }

    //--------------------------------------------------
    private IEnumerator HandClick(float _clickDuration = 0.5f)
    {
        // The pointer shrinks to three quarters for the click duration and then returns to full
        // size. The click effect is spawned under it, 20 units above its origin, at zero scale.
        tutorialPointer.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
        GameObject tempClick = Instantiate(clickPrefab);
        tempClick.transform.SetParent(tutorialPointer.transform);
        tempClick.transform.localPosition = new Vector3(0f, 20f, 0f);
        tempClick.transform.localEulerAngles = Vector3.zero;
        tempClick.transform.localScale = Vector3.zero;

        yield return new WaitForSeconds(_clickDuration);

        tutorialPointer.transform.localScale = new Vector3(1f, 1f, 1f);
    }
    #endregion
//----------------------------------------------------------------------------
// Building and binding methods
//----------------------------------------------------------------------------
#region Building and binding methods
    //----------------------------------------------------------------------------
    // Create a new subcategory history "container gameobject", place it appropriately and initialise it
    public void GetSubcategoryObject()
    {
        MCP.Log("Loading subcatetory history prefab", 1);
        // Builds the container from subcategoryHistoryPrefab, so Init has to load that prefab
        // first.
        GameObject subCat = Instantiate(subcategoryHistoryPrefab);

        subCat.name = "SubcategoryHistory";
        subCat.transform.SetParent(transform);
        // Made the first child, so in UI draw order it sits behind this object's other children.
        subCat.transform.SetAsFirstSibling();
        subCat.GetComponent<RectTransform>().localScale    = Vector3.one;
        subCat.GetComponent<RectTransform>().localPosition = Vector3.zero;

        parentSubcategoryHistory = subCat;
    }

    //----------------------------------------------------------------------------
    private void AddInsightHistoryData(int insightNumber, DateTime timeToSet, int percentageCommitmentToSet, string deviceToSet, string inputToSet, float correctAnswersToSet, float totalAnswersToSet, int isHigherBetterLocal, bool isDynamicTotalLocal)
    {
        // Created lazily in case this runs before the success callback has made the list.
        if (insightData == null)
            insightData = new List<InsightData>();

        InsightData tempInsightData = new InsightData();
        // The date is stored as the string from GetDateString, which tooltips and date labels
        // display directly.
        tempInsightData.SetInsightData(insightNumber, SolriVioUtility.GetDateString(timeToSet), percentageCommitmentToSet, deviceToSet, inputToSet, correctAnswersToSet, totalAnswersToSet, isHigherBetterLocal, isDynamicTotalLocal);

        insightData.Add(tempInsightData);
    }

    //----------------------------------------------------------------------------
    //Add information on boxes and make box 1st part clickable
    private void SetTooltipInfo(int barIndex, int insightIndex)
    {
        // Called by the tutorial's simulated click and by bar slots whose entry is null; the bar
        // listeners in GenerateBarGraphValues build the same tooltip themselves.
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        if (tooltipGameobject != null)
        {
            tooltipGameobject.SetActive(true);
            RectTransform clickedBarRect = bars[barIndex].GetComponent<RectTransform>();
            RectTransform tooltipRect = tooltipGameobject.GetComponent<RectTransform>();
            // Places the tooltip on top of the bar: bar centre y plus half its height plus half
            // the tooltip's height. For example, y 100, height 200 and tooltip height 80 give 100
            // + 100 + 40 = 240.
            float offset = ((clickedBarRect.localPosition.y + (clickedBarRect.sizeDelta.y / 2)) + (tooltipRect.sizeDelta.y / 2));
            tooltipGameobject.GetComponent<RectTransform>().localPosition = new Vector3(clickedBarRect.localPosition.x, offset, clickedBarRect.localPosition.z);
            tooltipGameobject.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = insightData[insightIndex].insightEndDate;

            // Text beyond the title is filled only for an entry that exists and is not null.
            if (insightData != null && insightIndex < insightData.Count)
            {
                if (insightData[insightIndex] != null)
                {
                    GameObject date = tooltipGameobject.transform.Find("Date").gameObject;
                    String dateInformation = MCP.Text("insight_results_history_popovertext01") + " <b>" + insightData[insightIndex].insightEndDate + "</b>";
                    date.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = dateInformation;

                    GameObject commitmentOrTarget = tooltipGameobject.transform.Find("Commitment").gameObject;
                    // Commitment is shown as commitmentDays out of 60, as a truncated percentage:
                    // 45 gives 75% and 50 gives 83%.
                    String commitment = MCP.Text("insight_results_history_popovertext02") + " <b>" + ((int)(insightData[insightIndex].commitmentDays / 60f * 100)).ToString() + "%</b>";

                    // The very first insight overall (slot 0 on page 0) shows the not-applicable
                    // text instead.
                    if ((insightIndex + page * DISPLAY_ON_EACH_PAGE) == 0)
                        commitment = MCP.Text("insight_results_history_popovertext02") + " <b>" + MCP.Text("insight_results_tooltip_na") + "</b>";

                    commitmentOrTarget.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = commitment;

                    string commitmentInformation = string.Empty;
                    GameObject score = tooltipGameobject.transform.Find("Answers").gameObject;

                    // A total of -1 or a dynamic total shows only the rounded score; otherwise the
                    // tooltip shows score/total, with the total forced to 100 during the tutorial.
                    if (Mathf.Approximately(insightData[insightIndex].total, -1f) || insightData[insightIndex].isDynamicTotal)
                    {
                        commitmentInformation = (MCP.Text("insight_results_history_popovertext04") + " <b>" + (Mathf.Round(insightData[insightIndex].score)).ToString() + "</b>");
                    }
                    else
                    {
                        string _score = (Mathf.Round(insightData[insightIndex].score)).ToString("f0");
                        string _total = (Mathf.Round(insightData[insightIndex].total)).ToString();
                        if (state == InternalState.Tutorial)
                            _total = "100";

                        commitmentInformation = (MCP.Text("insight_results_history_popovertext04") + " <b>" + _score + "/" + _total + "</b>");
                    }

                    score.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = commitmentInformation;
                }
            }
            // When a BobUIElement is present, StartSet is called each time the tooltip is placed.
            if (tooltipGameobject.GetComponent<BobUIElement>() != null)
                tooltipGameobject.GetComponent<BobUIElement>().StartSet();
        }
    }

    //--------------------------------------------------
    // Set the values of the bar graph to fit what is requested - Setup internal data
    private void GenerateBarGraphValues()
    {
        // Binds each bar to the entry at the same index, in one of three ways: a real entry gets
        // an animated bar, a tooltip listener and interaction; an index inside the list with a
        // null entry is dimmed and not interactable; an index past the list gets its listeners
        // removed and a faint background.
        for (int i = 0; i < bars.Count; i++)
        {
            int insightIndex =  i ;

            if (insightIndex < insightData.Count && insightData[insightIndex] != null)
            {
                SimpleBar simpleBar = bars[i].GetComponent<SimpleBar>();
                Button    button    = bars[i].GetComponent<Button>();
                simpleBar.animDone = false;
                simpleBar.showText = showBarValues;
                // Colours alternate by index: even bars are red and odd bars green, for both low
                // and high.
                simpleBar.lowColorType[0] = (insightIndex % 2) == 0 ? ColourBank.ColourType.BrandRed : ColourBank.ColourType.BrandGreen;
                simpleBar.highColorType[0] = (insightIndex % 2) == 0 ? ColourBank.ColourType.BrandRed : ColourBank.ColourType.BrandGreen;
                Image barBackground = bars[i].transform.Find("Background").GetComponent<Image>();

                // When lower is better, the bar shows the remainder: total 100 and score 30 give
                // 70.
                if (insightData[insightIndex].isHigherBetter == 1)
                    simpleBar.value = insightData[insightIndex].score;
                else
                    simpleBar.value = insightData[insightIndex].total - insightData[insightIndex].score;

                // A total of -1 gives a max value of 0.
                if (Mathf.Approximately(insightData[insightIndex].total, -1f))
                    simpleBar.maxvalue = 0;
                else
                    simpleBar.maxvalue = insightData[insightIndex].total;

                simpleBar.StartAnimation();

                // HoverPointer is added once per bar and kept across page loads.
                if (bars[i].GetComponent<HoverPointer>() == null)
                    bars[i].AddComponent<HoverPointer>();

                // A copy of i for the closure; insightIndex is declared inside the loop, so each
                // listener captures its own value.
                int barIndex = i;

                // Set bar to open corresponding tooltip on click
                button.onClick.AddListener(delegate
                {
                    SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

                    if (tooltipGameobject != null)
                    {
                        tooltipGameobject.SetActive(true);

                        RectTransform clickedBarRect = bars[barIndex].GetComponent<RectTransform>();
                        RectTransform tooltipRect = tooltipGameobject.GetComponent<RectTransform>();
                        // Same placement as SetTooltipInfo but 10 units lower: bar y 100, height
                        // 200 and tooltip height 80 give 230.
                        float offset = ((clickedBarRect.localPosition.y + (clickedBarRect.sizeDelta.y / 2)) + (tooltipRect.sizeDelta.y / 2)) - 10;

                        tooltipGameobject.GetComponent<RectTransform>().localPosition = new Vector3(clickedBarRect.localPosition.x, offset, clickedBarRect.localPosition.z);
                        // The listener reads the insightData field at click time, so it indexes
                        // whichever list the field holds then.
                        tooltipGameobject.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = insightData[insightIndex].insightEndDate;

                        GameObject date = tooltipGameobject.transform.Find("Date").gameObject;
                        String dateInformation = MCP.Text("insight_results_history_popovertext01") + " <b>" + insightData[insightIndex].insightEndDate + "</b>";
                        date.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = dateInformation;

                        GameObject commitmentOrTarget = tooltipGameobject.transform.Find("Commitment").gameObject;
                        // Here commitmentDays is shown as stored with a percent sign, whereas
                        // SetTooltipInfo scales it against 60.
                        String commitment = MCP.Text("insight_results_history_popovertext02") + " <b>" + insightData[insightIndex].commitmentDays.ToString() + "%</b>";

                        if ((insightIndex + page * DISPLAY_ON_EACH_PAGE) == 0)
                            commitment = MCP.Text("insight_results_history_popovertext02") + " <b>" + MCP.Text("insight_results_tooltip_na") + "</b>";

                        commitmentOrTarget.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = commitment;

                        string commitmentInformation = MCP.Text("insight_results_history_popovertext04");
                        GameObject score = tooltipGameobject.transform.Find("Answers").gameObject;
                        if (Mathf.Approximately(insightData[insightIndex].total, -1f) || insightData[insightIndex].isDynamicTotal)
                        {
                            // Whole scores print without decimals and other scores with two: 61
                            // gives "61" and 61.5 gives "61.50".
                            commitmentInformation = (MCP.Text("insight_results_history_popovertext04") + " <b>" +(insightData[insightIndex].score % 1 == 0? insightData[insightIndex].score.ToString("F0"): insightData[insightIndex].score.ToString("F2")) + "</b>");
                        }
                        else
                        {
                            // The score/total form for fixed totals; the total follows the
                            // whole-or-two-decimals rule, so 100 prints as "100".
                            string _score = (insightData[insightIndex].score % 1 == 0 ? insightData[insightIndex].score.ToString("F0") : insightData[insightIndex].score.ToString("F0"));
                            string _total = (insightData[insightIndex].total % 1 == 0 ? insightData[insightIndex].total.ToString("F0") : insightData[insightIndex].total.ToString("F2"));
                            commitmentInformation = (MCP.Text("insight_results_history_popovertext04") + " <b>" + _score + "/" + _total + "</b>");
                        }

                        score.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = commitmentInformation;

                        if (tooltipGameobject.GetComponent<BobUIElement>() != null)
                            tooltipGameobject.GetComponent<BobUIElement>().StartSet();
                    }
                });
                //Initialise bar background at desired colour and initialise number boxes
                barBackground.color = new Color(0, 0, 0, 0.075f);
                // Labels are indexed by bar, so there must be at least as many labels as bars.
                insightNumberCollection[i].color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyDark);
                button.interactable = true;
            }
            else
            {
                // Slot without a usable entry: the bar animates down to zero.
                SimpleBar simpleBar = bars[i].GetComponent<SimpleBar>();
                Button    button    = bars[i].GetComponent<Button>();
                Image barBackground = bars[i].transform.Find("Background").GetComponent<Image>();
                simpleBar.animDone = false;
                simpleBar.value = 0;
                simpleBar.maxvalue = 0;
                simpleBar.StartAnimation();

                //If there is last data then set up the boxes and translucencies
                if (insightIndex < insightData.Count)
                {
                    // Only reached when the entry at this index is null; exceptions from
                    // SetTooltipInfo are caught and logged with both indices and the list size.
                    int barIndex = i;
                    button.onClick.AddListener(delegate
                    {
                        try
                        {
                            SetTooltipInfo(barIndex, insightIndex);
                        }
                        catch
                        {
                            Debug.LogError("Failed at barIndex:" + barIndex + " insightIndex: " + insightIndex + " insightData.Count: " + insightData.Count);
                        }
                    });

                    Color barLayerColor = Color.black;
                    barLayerColor.a = 0.075f;

                    barBackground.color = barLayerColor;
                    // Not interactable, so the button doesn't invoke the listener just added.
                    button.interactable = false;
                    button.transition = Selectable.Transition.None; // Turn off highlighting of deactivated but available buttons

                    if (bars[i].GetComponent<HoverPointer>() == null)
                        bars[i].AddComponent<HoverPointer>();
                }
                else
                {
                    // Past the end of the list: earlier listeners are cleared, so a shorter page
                    // leaves no stale tooltip on this bar.
                    button.onClick.RemoveAllListeners();
                    button.transition = Selectable.Transition.None; // Turn off highlighting of deactivated but available buttons
                    button.interactable = false;
                    Color backgroundColor = Color.white;
                    backgroundColor.a = 0.05f;
                    barBackground.color = backgroundColor;
                }
                // Labels for bars with an entry then show its end date; all others are blanked.
                insightNumberCollection[i].color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyDark);
            }
            // Assign dates
            if (i < insightNumberCollection.Count && insightIndex < insightData.Count && insightData[insightIndex] != null)
                insightNumberCollection[i].text = insightData[insightIndex].insightEndDate.ToString();
            else
                insightNumberCollection[i].text = string.Empty;
        }
    }
    #endregion
//--------------------------------------------------
// // Tutorial Functions
//--------------------------------------------------
#region Tutorial Functions
    //--------------------------------------------------
    private void UpdateTutorial()
    {
        // Called from Update every frame in Tutorial state. Each step has a start branch
        // (audioFired false: pick and play its clip, reset the timer) and a running branch that
        // moves the pointer and moves on once the clip has stopped.
        currentTimer += Time.deltaTime;

        List<AudioClip> audioCollection;

        // Simplified users get their own clip list; both lists are indexed by
        // currentTutorialAudioStep.
        if (MCP.userInfo.simplifiedInsightRequired == true)
            audioCollection = simplifiedInsightTutorialClips;
        else
            audioCollection = tutorialClips;

        switch (currentTutorialStep)
        {
            case 0:
                //Device information
                if (audioFired)
                {
                    if (currentTimer > currentDelay)
                    {
                        // The pointer moves during the second after a 4 s delay; at 4.5 s into the
                        // step it is halfway from the start to the left side.
                        float durationPosition = (currentTimer - currentDelay) / currentInterval;
                        if (durationPosition > 1f)
                        {
                            durationPosition = 1f;
                            // The step ends once the clip has stopped and more than interval + 1 s
                            // has passed after the delay, so after 6 s. Simplified users then skip
                            // step 1, the FAQ step.
                            if (!SoundManager.Instance.IsSoundPlaying(audioCollection[currentTutorialAudioStep]) && (currentTimer - currentDelay) > (currentInterval + 1))
                            {
                                audioFired = false;
                                currentTutorialStep = currentTutorialStep + 1;
                                if (MCP.userInfo.simplifiedInsightRequired)
                                    currentTutorialStep = currentTutorialStep + 1;
                            }
                        }
                        Vector3 pointerPos = Vector3.Lerp(handStartPos, handLeftSidePos, durationPosition);
                        tutorialPointer.GetComponent<RectTransform>().localPosition = pointerPos;
                    }
                }
                else
                {
                    audioFired = true;
                    currentTutorialAudioStep = 0;
                    // The clip plays only if the list has that index and the clip isn't null;
                    // otherwise the step still runs, silently.
                    if (audioCollection != null && currentTutorialAudioStep < audioCollection.Count)
                    {
                        if (audioCollection[currentTutorialAudioStep] != null)
                            SoundManager.Instance.PlaySound(audioCollection[currentTutorialAudioStep], "speech");
                    }
                    tutorialParent.SetActive(true);
                    tutorialPointer.SetActive(true);
                    tutorialPointer.GetComponent<RectTransform>().localPosition = handStartPos;
                    currentTimer = 0;
                    // Step 0 waits 4 s before moving the pointer, while later steps move straight
                    // away.
                    currentDelay = 4.0f;
                    currentInterval = 1.0f;
                }
                break;
            case 1:
                //FAQ button information
                if (audioFired)
                {
                    if (currentTimer > currentDelay)
                    {
                        float durationPosition = (currentTimer - currentDelay) / currentInterval;
                        if (durationPosition > 1f)
                        {
                            durationPosition = 1f;
                            if (!SoundManager.Instance.IsSoundPlaying(audioCollection[currentTutorialAudioStep]) && (currentTimer - currentDelay) > (currentInterval + 1))
                            {
                                audioFired = false;
                                currentTutorialStep = currentTutorialStep + 1;
                            }
                        }
                        Vector3 pointerPos = Vector3.Lerp(handLeftSidePos, handFAQButtonPos, durationPosition);
                        tutorialPointer.GetComponent<RectTransform>().localPosition = pointerPos;
                    }
                }
                else
                {
                    audioFired = true;
                    // The clip index advances by one per started step; since simplified users skip
                    // step 1, their step 2 plays clip 1 of their list.
                    currentTutorialAudioStep = currentTutorialAudioStep + 1;
                    if (audioCollection != null && currentTutorialAudioStep < audioCollection.Count)
                    {
                        if (tutorialClips[currentTutorialAudioStep] != null)
                            SoundManager.Instance.PlaySound(audioCollection[currentTutorialAudioStep], "speech");
                    }
                    currentTimer = 0;
                    currentDelay = 0f;
                    currentInterval = 1.0f;
                }
                break;
            case 2:
                //Bar chart information
                if (audioFired)
                {
                    if (currentTimer > currentDelay)
                    {
                        float durationPosition = (currentTimer - currentDelay) / currentInterval;
                        if (durationPosition > 1f)
                        {
                            durationPosition = 1f;
                        }
                        // Step 2 ends after more than one second with the clip stopped. At that
                        // point a simulated click on the first bar shows its tooltip, once per
                        // component.
                        if ((currentTimer - currentDelay) > (currentInterval) && !SoundManager.Instance.IsSoundPlaying(audioCollection[currentTutorialAudioStep]))
                        {
                            audioFired = false;
                            currentTutorialStep = currentTutorialStep + 1;
                            if (!clickFired)
                            {
                                clickFired = true;
                                StartCoroutine(HandClick());
                                tooltipGameobject.SetActive(true);
                                SetTooltipInfo(0, 0);
                            }
                        }
                        // Movement starts where the previous step left the pointer: at the left
                        // side for simplified users, at the FAQ button otherwise.
                        Vector3 pointerPos = Vector3.Lerp((MCP.userInfo.simplifiedInsightRequired ? handLeftSidePos : handFAQButtonPos), handBarPos, durationPosition);
                        tutorialPointer.GetComponent<RectTransform>().localPosition = pointerPos;
                    }
                }
                else
                {
                    audioFired = true;
                    currentTutorialAudioStep = currentTutorialAudioStep + 1;
                    if (audioCollection != null && currentTutorialAudioStep < audioCollection.Count)
                    {
                        if (audioCollection[currentTutorialAudioStep] != null)
                            SoundManager.Instance.PlaySound(audioCollection[currentTutorialAudioStep], "speech");
                    }
                    currentTimer = 0;
                    currentDelay = 0f;
                    currentInterval = 1.0f;
                }
                break;
            case 3:
                //End of tutorial
                if (audioFired && !doneEndOfTutorialProcess)
                {
                    // End step: wait more than one second and for the final clip to stop, then
                    // hide the tutorial visuals and clear the shared tutorial flag.
                    if (currentTimer > currentInterval && !SoundManager.Instance.IsSoundPlaying(audioCollection[currentTutorialAudioStep]))
                    {
                        tutorialParent.SetActive(false);
                        tutorialPointer.SetActive(false);
                        tooltipGameobject.SetActive(false);
                        MCP.insightResultTutorialRunning = false;
                        // Only stored step "3", with no current course info or not on maintenance,
                        // is advanced to "4" and saved. While saving, the loading popup shows;
                        // OpenChecklist follows on success, and UpdateMemberProfileFailed retries
                        // on failure.
                        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null && MCP.userInfo.memberProfile.tutorialStep == "3" && (MCP.userInfo.currentCourseInfo == null || (!(SolriVioUtility.IsUserOnMaintenance()))))
                        {
                            doneEndOfTutorialProcess = true;
                            MCP.userInfo.memberProfile.tutorialStep = "4";
                            loadingPopup.SetActive(true);
                            StartCoroutine(MCP.UpdateMemberProfile(OpenChecklist, UpdateMemberProfileFailed)); // to update data server so that android app knows of its completion
                           
                        }
                        else
                        {
                            doneEndOfTutorialProcess = true;
                            // Otherwise the Overview menu is loaded, unless this run was a replay
                            // started by StartTutorialButton.
                            if (!replayDebugTutorial)
                            {
                                StartCoroutine(SolriVioUtility.LoadMenu("Overview"));
                            }
                        }

                        // State and counters go back to their starting values so a later replay
                        // starts clean; doneEndOfTutorialProcess is cleared again here.
                        state = InternalState.Overview;
                        currentTutorialStep = 0;
                        currentTutorialAudioStep = 0;
                        currentTimer = 0;
                        audioFired = false;
                        doneEndOfTutorialProcess = false;
                        replayDebugTutorial = false;
                    }
                }
                else
                {
                    // Start branch of the end step: advances to the final clip and plays it.
                    audioFired = true;
                    currentTutorialAudioStep = currentTutorialAudioStep + 1;
                    if (audioCollection != null && currentTutorialAudioStep < audioCollection.Count)
                    {
                        if (audioCollection[currentTutorialAudioStep] != null)
                            SoundManager.Instance.PlaySound(audioCollection[currentTutorialAudioStep], "speech");
                    }
                    currentTimer = 0;
                    currentDelay = 0f;
                    currentInterval = 1.0f;
                }
                break;
        }
    }

    //--------------------------------------------------
    public void OpenChecklist()
    {
        // Success callback of the profile update started by the end step.
        loadingPopup.SetActive(false);
        StartCoroutine(GoToChecklist());
    }
    //--------------------------------------------------
    private IEnumerator GoToChecklist()
    {
        // The email request is sent only when the stored step is now "4", with null callbacks; the
        // checklist menu loads after it finishes.
        if (MCP.userInfo.memberProfile.tutorialStep == "4")
            yield return StartCoroutine(MCP.SendFacebookEmail(null, null));

        yield return StartCoroutine(SolriVioUtility.LoadMenu("OnboardingChecklist"));
    }

    //----------------------------------------------------------------------------
    // Update member profile: Retry on Failure
    public void RetryUpdateMemberProfile(int updateDebugDays, Action success)
    {
        // Retry entry from the error popup: shows the loading popup again and restarts the chain
        // at retry 0.
        loadingPopup.SetActive(true);
        UpdateMemberProfileFailed(0, updateDebugDays, success);
    }
    //----------------------------------------------------------------------------
    public void UpdateMemberProfileFailed(int _retryNumber, int updateDebugDays, Action success)
    {
        // Failed on third attempt
        if (_retryNumber > 3)
        {
            // Past the retry limit, the loading popup is hidden before the error popup is created.
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<int, Action>(RetryUpdateMemberProfile, updateDebugDays, success, localCanvas);
            return;
        }

        // Passes the retry number and updateDebugDays through to the next attempt.
        StartCoroutine(MCP.UpdateMemberProfile(success, UpdateMemberProfileFailed, _retryNumber, updateDebugDays));
    }
    #endregion
//--------------------------------------------------
// Replay and Re-bind methods
//--------------------------------------------------
#region Replay and re-bind methods
    //--------------------------------------------------
    // When pagination is active, change the item bound to the graph according to what is supposed to be shown: Does not reset object state
    private IEnumerator ChangePageProcess(int page)
    {
        // Waits one frame before showing the loading popup and fetching; the parameter shadows the
        // page field and carries the same value.
        yield return null;

        loadingPopup.SetActive(true);
        
        // Same request as in Init but for the given page; GetSubcategoryResultsSuccess rebuilds
        // the view.
        StartCoroutine(MCP.GetSubcategoryResults(GetSubcategoryResultsSuccess, GetSubcategoryResultsFailed, page, DISPLAY_ON_EACH_PAGE, new List<string> { subCategoryTag }));
    }
    #endregion

    //--------------------------------------------------
    //Open FAQ video confirmation popup
    public void ToggleVideoConfirmationPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        // Toggles on activeInHierarchy, so a popup hidden by an inactive parent counts as closed
        // and is activated.
        videoConfirmationPopup.SetActive(!videoConfirmationPopup.activeInHierarchy);
    }

    //--------------------------------------------------
    //Open FAQ video
    public void OpenFAQVideoLink()
    {
        // Opens only when a link was configured; the toggle closes the confirmation popup when it
        // is open.
        if (videoLink != "NOT_SET_YET")
        {
            ToggleVideoConfirmationPopup();
            Application.OpenURL(videoLink);
        }
    }

    //--------------------------------------------------
    //Open SA results comparison in debug mode
    public void OpenSelfAssessmentInfo()
    {
        // The loading popup stays up until the success callback, or through the retry chain.
        loadingPopup.SetActive(true);

        StartCoroutine(MCP.GetSelfAssessmentComparisonData(GetSelfAssessmentComparisonDataSuccess, GetSelfAssessmentComparisonDataFailed, new List<string> { subCategoryTag }));
    }

    //--------------------------------------------------
    public void CloseSelfAssessmentInfo()
    {
        saInfoPopup.SetActive(false);

        // Removes only children named SAInfoRow and keeps the Labels row. Destroy takes effect at
        // the end of the frame, so the child count and indices don't shift during the loop.
        for (int i = 0; i < saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").childCount; i++)
            if (saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").GetChild(i).name == "SAInfoRow")
                Destroy(saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").GetChild(i).gameObject);
    }

    //--------------------------------------------------
    //Set self assessment information comparison
    private void GetSelfAssessmentComparisonDataSuccess(MCP.SelfAssessmentComparisonResults selfAssessmentComparisonData)
    {
        // A null result shows the error text and a dash for the latest insight label.
        if (selfAssessmentComparisonData != null)
        {
            int totalSACount;

            if (selfAssessmentComparisonData.firstAndLatestInsightNos.Count > 1)
            {
                // The second entry is the latest insight number, shown one-based: 4 gives "Insight
                // 5".
                saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").Find("Labels").Find("LatestInsight").GetComponent<TextMeshProUGUI>().text = "Insight " + (selfAssessmentComparisonData.firstAndLatestInsightNos[1] + 1).ToString();
            }
            else
            {
                saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").Find("Labels").Find("LatestInsight").GetComponent<TextMeshProUGUI>().text = "-";
            }

            // SAuids and SAscores are parallel per tag: the nth ID pairs with the nth
            // comma-separated score string.
            if (selfAssessmentComparisonData.SAuids[subCategoryTag].Count > 0)
            {
                int infoIndex = 0;
                foreach (string sauid in selfAssessmentComparisonData.SAuids[subCategoryTag])
                {
                    Transform saInfoPrefab = Instantiate(Resources.Load <Transform>("Prefabs/GUI Elements/SAInfoRow"));
                    saInfoPrefab.name = "SAInfoRow";
                    saInfoPrefab.SetParent(saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content"));
                    saInfoPrefab.localScale = new Vector3(1f, 1f, 1f);
                    // The scores string "1,3" gives [1, 3]: the first answer reads key
                    // insight_selfassessment_answer02, the latest answer04, and the status is
                    // Higher. int.Parse throws on a part that isn't numeric.
                    string[] scores = selfAssessmentComparisonData.SAscores[subCategoryTag][infoIndex].Split(',');

                    List<int> parsedScores = new List<int>();
                    foreach (string score in scores)
                        parsedScores.Add(int.Parse(score));

                    saInfoPrefab.Find("SAQuestion").GetComponent<TextMeshProUGUI>().text = GetSelfAssessmentQuestionText(sauid);

                    if (parsedScores.Count > 0)
                    {
                        saInfoPrefab.Find("1stInsight").GetComponent<TextMeshProUGUI>().text = MCP.Text("insight_selfassessment_answer0" + (parsedScores[0] + 1).ToString());
                    }
                    else
                    {
                        saInfoPrefab.Find("1stInsight").GetComponent<TextMeshProUGUI>().text = "-";
                    }

                    if (parsedScores.Count > 1)
                    {
                        saInfoPrefab.Find("LatestInsight").GetComponent<TextMeshProUGUI>().text = MCP.Text("insight_selfassessment_answer0" + (parsedScores[1] + 1).ToString());
                        saInfoPrefab.Find("Status").GetComponent<TextMeshProUGUI>().text = GetSelfAssessmentQuestionComparison(parsedScores);
                    }
                    else
                    {
                        saInfoPrefab.Find("LatestInsight").GetComponent<TextMeshProUGUI>().text = "-";
                        saInfoPrefab.Find("Status").GetComponent<TextMeshProUGUI>().text = "-";
                    }

                    infoIndex++;
                }
            }

            // Height is 70 units per child of Content, counting the Labels row; Labels plus four
            // rows gives 350.
            totalSACount = saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").childCount;

            saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("SAError").gameObject.SetActive(false);

            saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").GetComponent<RectTransform>().sizeDelta = new Vector2(saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").GetComponent<RectTransform>().sizeDelta.x, (totalSACount * 70));
        }
        else
        {
            saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("SAError").gameObject.SetActive(true);
            saInfoPopup.transform.Find("Background").Find("Scroll View").Find("Viewport").Find("Content").Find("Labels").Find("LatestInsight").GetComponent<TextMeshProUGUI>().text = "-";
        }

        loadingPopup.SetActive(false);
        saInfoPopup.SetActive(true);
    }

    //--------------------------------------------------
    private string GetSelfAssessmentQuestionText(string sauid)
    {
        // Searches the server question data for the first matching ID and returns an empty string
        // when none matches.
        string questionText = string.Empty;

        foreach (var data in MCP.serverQuestionData)
        {
            if (data.SAuid == sauid)
            {
                questionText = data.question;
                break;
            }
        }

        return questionText;
    }

    //--------------------------------------------------
    private string GetSelfAssessmentQuestionComparison(List<int> scores)
    {
        // Compares the latest score (index 1) with the first (index 0); the caller only calls this
        // with at least two scores.
        if (scores[1] < scores[0])
            return "Lower";
        else if (scores[1] > scores[0])
            return "Higher";
        else
            return "Equal";
    }
        
    //----------------------------------------------------------------------------
    // Retry getting self assessment information if download failed
    private void RetryGetSelfAssessmentComparisonData(List<string> includeTags, Action<MCP.SelfAssessmentComparisonResults> success)
    {
        // Retry entry for the error popup: restarts at 0 with the same tags and callback.
        GetSelfAssessmentComparisonDataFailed(0, includeTags ,success);
    }
    //----------------------------------------------------------------------------
    // Retry on failure of GetSelfAssessmentComparisonData
    private void GetSelfAssessmentComparisonDataFailed(int _retryNumber, List<string> includeTags, Action<MCP.SelfAssessmentComparisonResults> success)
    {
        // Failed on third attempt
        if (_retryNumber > 3)
        {
            // Past the retry limit, an error popup is created whose retry button calls
            // RetryGetSelfAssessmentComparisonData with the same tags and callback.
            MCP.CreateErrorPopup<List<string>, Action<MCP.SelfAssessmentComparisonResults>>(RetryGetSelfAssessmentComparisonData, includeTags, success, localCanvas);
            return;
        }

        // Reissues the comparison request with the same tags and the current retry number.
        StartCoroutine(MCP.GetSelfAssessmentComparisonData(success, GetSelfAssessmentComparisonDataFailed, includeTags, _retryNumber));
    }

    //--------------------------------------------------
    private void ProcessLink(string id)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // The ID is resolved to its stored target; two target names open the games app or the
        // goals menu, and anything else is opened as a URL.
        string linkurl = TMPLinksManager.GetLinkWithGUID(id);

        if (linkurl == "GAMES_APP")
            OpenAppUtility.OpenGamesApp();
        else if (linkurl == "GOALS_PAGE")                        
            StartCoroutine(SolriVioUtility.LoadMenu("GoalsScreen"));
        else
            Application.OpenURL(linkurl);        
    }

    //----------------------------------------------------------------------------
    private void OnDestroy()
    {
    }
}
