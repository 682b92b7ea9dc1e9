/*
 * Drives the results overview screen. Init clears the stored insight keys, sets the heading and
 * key panel, and picks the tutorial or overview state. It may also ask the server to delete the
 * current insight state, in which case isInit is only set from that call's success callback.
 * Update waits for isInit and MCP.overviewResults, fetches extra raw results (skipped in
 * simplified mode), and the success callback rebuilds every bar through OverviewDisplayArea. In
 * tutorial state Update then starts PlayTutorial once, which narrates, points at a bar and loads
 * the subcategory screen. Each server call retries through its failure callback, and an error
 * popup takes over once the retry number exceeds 3.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;

public class Overview_Targets : MonoBehaviour
{
    public OverviewDisplayArea overviewDisplayArea;
    public TextMeshProUGUI dashboardTitle;
    public GameObject insightDateObj;
    /// <summary>
    /// Bars created by GenerateData, kept so ClearDials can destroy them before a rebuild.
    /// </summary>
    private List<GameObject> allDials = new List<GameObject>();
    public GameObject[] keyPanelsContent;
    public GameObject localCanvas;
    private GameObject clickPrefab;
    public ScaleAndHighlight homeHighlighter;
    public Transform insightPDFButton;
    public Transform insightPDFReportPopup;

    public GameObject loadingPopup;

    /// <summary>
    /// Set only after GenerateData has run; Update stops requesting results once it is true.
    /// </summary>
    private bool hasDataBeenGenerated = false;
    private bool isInit = false;

    public List<AudioClip> tutorialClips;
    public List<AudioClip> simplifiedInsightTutorialClips;
    public GameObject clickBlocker;
    public GameObject tutorialPointer;
    private bool clickFired = false;
    /// <summary>
    /// Guards Update so that only one results request is in flight while data is still missing.
    /// </summary>
    private bool gettingAdditionalResults = false;
    /// <summary>
    /// Set when the narration is stopped early; PlayTutorial then skips the pointer animation and
    /// goes straight to the next screen.
    /// </summary>
    private bool skipTutorial = false;

    private enum InternalState {
        Overview,
        Tutorial
    }

    private InternalState state;
    private AudioClip neededTutorialAudioClip;
    private string insightPDFReportLink;

    private IEnumerator Init()
    {
        // Remove the current InsightNumber and Json from PlayerPrefs
        if (PlayerPrefs.HasKey(PPrefValues.getPPInsightAssessmentNum())) {
            PlayerPrefs.DeleteKey(PPrefValues.getPPInsightAssessmentNum());
        }

        if (PlayerPrefs.HasKey(PPrefValues.getPPInsightJson())) {
            PlayerPrefs.DeleteKey(PPrefValues.getPPInsightJson());
        }
        PlayerPrefs.Save();

        // The heading is two localised strings, with the first one wrapped in bold tags.
        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_results");
        //  Activate the keyPanelsContent;
        keyPanelsContent[0].SetActive(!MCP.userInfo.simplifiedInsightRequired);
        // Exactly one of the two key panels is shown, chosen by the simplified-insight flag.
        keyPanelsContent[1].SetActive(MCP.userInfo.simplifiedInsightRequired);

        if (MCP.insightResultTutorialRunning) {
            ChangeState(InternalState.Tutorial);
        } else {
            ChangeState(InternalState.Overview);
        }

        // Init runs as a coroutine and yields a frame between stages, so isInit stays false until
        // the end, or until a callback sets it.
        yield return null;

        ResourceRequest rr1;
        rr1 = Resources.LoadAsync("Prefabs/GUI Elements/ClickObj");
        clickPrefab = (GameObject)rr1.asset;

        if (!SolriVioUtility.isInit) {
            StartCoroutine(SolriVioUtility.Init());
        }

        // Highlights the home control when the tutorial step is "4", but not while the tutorial
        // itself is running.
        if (MCP.userInfo.memberProfile.tutorialStep == "4" && state == InternalState.Overview) {
            homeHighlighter.enabled = true;
        }

        yield return null;

        hasDataBeenGenerated = false;

        yield return null;

        // Delete the current Insight Status if is required / This Code should only run if you're coming from the Insight
        if (MCP.comingFromInsight) {
            // Only when there is no current course or it is a normal product: the flag is cleared
            // so this runs once, and Init ends early without setting isInit, leaving that to
            // DeleteCurrentInsightStateSuccess.
            if (MCP.userInfo.currentCourseInfo == null || MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.NORMAL) {
                MCP.comingFromInsight = false;
                StartCoroutine(MCP.DeleteCurrentInsightState(DeleteCurrentInsightStateSuccess, DeleteCurrentInsightStateFailed, 0));
                yield break;
            }
        }

        isInit = true;
    }

    void DeleteCurrentInsightStateSuccess() {
        // Update the member profile after the Insight
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null && int.Parse(MCP.userInfo.memberProfile.tutorialStep) > 0) {
            // Set the tutorialStep to 3 on the 1st (and only) time they complete Insight 1
            if (MCP.userInfo.memberProfile.currentInsightNumberVanity <= 1) {
                // With tutorialStep "2" and a vanity number of 1, the step becomes "3", which
                // later disables the subcategory buttons and hides the PDF button.
                MCP.userInfo.memberProfile.tutorialStep = "3";
            }

            // isInit is set before the profile update finishes, so results generation does not
            // wait for it, and the update runs with no success callback.
            isInit = true;
            StartCoroutine(MCP.UpdateMemberProfile(null, UpdateMemberProfileFailed, 0, 0));
        } else {
            isInit = true;
        }
    }

    void RetryDeleteCurrentInsightState(System.Action success) {
        DeleteCurrentInsightStateFailed(0, success);
    }

    /// <summary>
    /// The original success callback is passed along on every retry, so a later success still
    /// reaches DeleteCurrentInsightStateSuccess and sets isInit.
    /// </summary>
    void DeleteCurrentInsightStateFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup(RetryDeleteCurrentInsightState, success, localCanvas);
            return;
        }
        StartCoroutine(MCP.DeleteCurrentInsightState(success, DeleteCurrentInsightStateFailed, _retryNumber));
    }
        
    // Use this for initialization
    void Start()
    {

        // The link suffix depends on the app type; a value of "NOT_SET_YET" keeps the PDF button
        // hidden later on.
        insightPDFReportLink = MCP.GetAppLinkByID("insightPDFReportURL" + SolriVioUtility.GetAppTypeLinkPostfix());
        StartCoroutine(Init());
    }

    void InitState(InternalState _state) {
        switch (_state) {
            case InternalState.Overview:
                clickBlocker.SetActive(false);
                break;
            case InternalState.Tutorial:
                clickBlocker.SetActive(true);
                // Tutorial narration uses the first clip from the simplified list or the normal
                // list, matching the user's mode.
                neededTutorialAudioClip = MCP.userInfo.simplifiedInsightRequired ? simplifiedInsightTutorialClips[0] : tutorialClips[0];
                break;
        }
    }

    void CleanUpState(InternalState _state) {
        if (_state != InternalState.Overview) { // Don't need to clean up anything for tutorial states
        }
    }

    /// <summary>
    /// Runs the cleanup for the old state, stores the new one, then runs the setup for it;
    /// InitState reads the field, so the assignment must come first.
    /// </summary>
    void ChangeState(InternalState _state) {
        CleanUpState(state);
        state = _state;
        InitState(state);
    }

    void GenerateData() {
        loadingPopup.SetActive(false);

        // Check if Date is available and insert the Date
        bool dateIsAvailable = false;
        // A date is shown only when there are bar scores and the last insight date is neither null
        // nor empty.
        if (MCP.overviewResults != null
            && MCP.overviewResults.barScoreValues.Keys.Count > 0 // Check if we have any data for the bar score values
            && MCP.overviewResults.lastInsightDate != null
            && MCP.overviewResults.lastInsightDate != string.Empty) {
            dateIsAvailable = true;
        }

        // Show the date, if it's available..
        if (dateIsAvailable) {
            insightDateObj.SetActive(true);
            // DateTime.Parse throws on text it cannot read, so lastInsightDate has to be in a
            // parseable format.
            string formattedDate = SolriVioUtility.GetDateString(System.DateTime.Parse(MCP.overviewResults.lastInsightDate));
            insightDateObj.GetComponent<TextMeshProUGUI>().text = MCP.Text("insight_latest_date") + " " + formattedDate;
        } else {
            insightDateObj.SetActive(false);
        }
            
        // Check that we have any results ( > 0 )
        if (MCP.overviewResults != null && MCP.overviewResults.barScoreValues.Keys.Count > 0) {
            // We have results! We can display things. Let's generate the title columns
            for (int i = 0; i < MCP.overviewResults.numberOfTitleSections; i++) {
                // 'Title0X'
                overviewDisplayArea.AddResultsTitle(MCP.Text(MCP.overviewResults.localiseInfo["overview_display_title"].Replace("X", 
                    (MCP.overviewResults.numberOfTitleSections <= 9) ? "0" + (i+1).ToString() : (i+1).ToString())), i+1);
            }

            List<MCP.BadgeTargetInformation> badgeTargetInformationList = new List<MCP.BadgeTargetInformation>();
            for (int i=0; i<MCP.overviewResults.order.Count; i++) {
                // Get the current category key
                string currentCategoryStringTagID = MCP.overviewResults.order[i];
                // The category's localise value is parsed as an integer and given a leading zero
                // when at most 9, so "4" becomes "04" and "12" stays "12"; it then fills "X" in
                // the title template.
                string localisedCategory = MCP.overviewResults.localiseInfo["overview_title"].Replace("X", (int.Parse(MCP.overviewResults.localiseInfo[currentCategoryStringTagID]) <= 9) ? "0" + MCP.overviewResults.localiseInfo[currentCategoryStringTagID]
                                                                            : MCP.overviewResults.localiseInfo[currentCategoryStringTagID]);
                string localisedCategoryTitle = MCP.Text(localisedCategory);
                ResultsBar newResultsBarComponent = null;
                // The bar is named from the localised title, so lookups by bar name such as the
                // one in PlayTutorial depend on that translated text.
                newResultsBarComponent = overviewDisplayArea.AddResultsBar(localisedCategoryTitle,
                    MCP.overviewResults.GetTitleIndex(currentCategoryStringTagID), MCP.overviewResults.numberOfTitleSections, 
                    MCP.overviewResults.GetInitialScoreForCategory(currentCategoryStringTagID), MCP.overviewResults.GetLatestScoreForCategory(currentCategoryStringTagID), MCP.overviewResults.GetBestScoreForCategory(currentCategoryStringTagID),
                    MCP.overviewResults.GetLowTargetForCategory(currentCategoryStringTagID), MCP.overviewResults.GetHighTargetForCategory(currentCategoryStringTagID), MCP.overviewResults.GetTargetExceeded(currentCategoryStringTagID)).GetComponent<ResultsBar>();
                
                // Store the information for the 'badge' information (to be stored as a player achievement)
                if (state != InternalState.Tutorial) { // only send targets if this is not the tutorial results
                    // Badge entries store the unlocalised key together with the best score and
                    // both targets.
                    badgeTargetInformationList.Add(new MCP.BadgeTargetInformation(localisedCategory, MCP.overviewResults.GetBestScoreForCategory(currentCategoryStringTagID), MCP.overviewResults.GetLowTargetForCategory(currentCategoryStringTagID),
                        MCP.overviewResults.GetHighTargetForCategory(currentCategoryStringTagID)));
                }

                allDials.Add(newResultsBarComponent.gameObject);


                if (newResultsBarComponent != null) {
                    // Buttons are inert while the tutorial step is 3 or the tutorial is running.
                    // Otherwise each click records this bar's tag and loads the subcategory
                    // screen; the tag variable is declared inside the loop, so each listener keeps
                    // its own category.
                    if (int.Parse(MCP.userInfo.memberProfile.tutorialStep) == 3 || state == InternalState.Tutorial) {
                        newResultsBarComponent.subcategoryAccessButton.GetComponent<HoverPointer>().enabled = false;
                        newResultsBarComponent.subcategoryAccessButton.GetComponent<Button>().enabled = false;
                    } else {
                        newResultsBarComponent.subcategoryAccessButton.GetComponent<HoverPointer>().enabled = true;
                        newResultsBarComponent.subcategoryAccessButton.GetComponent<Button>().onClick.AddListener(() => {
                            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
                            SubcategoryHistory_Target.subCategoryTag = currentCategoryStringTagID;
                            StartCoroutine(SolriVioUtility.LoadMenu("SubCategoryHistory", false, false, true, false, ""));
                        });
                    }

                    StartCoroutine(newResultsBarComponent.AnimateBar());
                }
            }

            // Display the badges
            if (state != InternalState.Tutorial && SolriVioUtility.ShouldHaveRewardsFunctionality() && !MCP.userInfo.simplifiedInsightRequired) {
                // Badges are sent only outside the tutorial, when rewards are available and
                // simplified mode is off, as a JSON list built with LitJson.
                string badgeTargetJSON = JsonMapper.ToJson(badgeTargetInformationList);

                MCP.Log("TARGET BADGE INFORMATION: " + badgeTargetJSON, 1);
                StartCoroutine(MCP.UpdateBadgeCollection(null, null, localCanvas, badgeTargetJSON, 0));
            }
        }
    }

    /// Clear the dials created in GenerateData if this is the tutorial
    void ClearDials() {
        for (int i=0; i<allDials.Count; i++) {
            Destroy(allDials[i]);
        }

        allDials.Clear();

        // Resets the section bookkeeping so the next GenerateData places its bars relative to the
        // titles again.
        overviewDisplayArea.ClearTitleSections();
    }

    void Update()
    {

        if (MCP.overviewResults != null && isInit && !hasDataBeenGenerated && !gettingAdditionalResults) {
            gettingAdditionalResults = true;

            // Simplified mode needs no extra data, so it calls the success handler directly in the
            // same frame.
            if (MCP.userInfo.simplifiedInsightRequired) {
                GetAdditionalResultsDataSuccess();
            } else {
                StartCoroutine(MCP.GetAdditionalRawResultsData(GetAdditionalResultsDataSuccess, GetAdditionalResultsDataFailed, 0));
            }
        }

        // if we are running the tutorial, start the tutorial as soon as the results are generated
        if (hasDataBeenGenerated && state == InternalState.Tutorial) {
            if (!clickFired) {
                // clickFired is set at the top of PlayTutorial, so the tutorial coroutine is
                // started only once.
                StartCoroutine(PlayTutorial());
            }

            // make sure the pointer appears on top of the results bar
            if (tutorialPointer.transform.GetSiblingIndex() != overviewDisplayArea.transform.childCount - 1) {
                // The pointer is moved to the last sibling whenever its index differs from the
                // display area's last child index, so it draws above newly added bars.
                tutorialPointer.transform.SetAsLastSibling();
            }
        }
    }

    void GetAdditionalResultsDataSuccess() {
        // This information is used to create the graphs
        ClearDials();
        GenerateData();

        hasDataBeenGenerated = true;
        gettingAdditionalResults = false;

        // dont show the pdf button in insight 1
        if (MCP.userInfo.memberProfile.tutorialStep != "3" && insightPDFReportLink != "NOT_SET_YET")
        {
            insightPDFButton.gameObject.SetActive(true);
        }
    }

    void RetryGetAdditionalResultsData(System.Action success) {
        GetAdditionalResultsDataFailed(0, success);
    }

    void GetAdditionalResultsDataFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup(RetryGetAdditionalResultsData, success, localCanvas);
            return;
        }
        StartCoroutine(MCP.GetAdditionalRawResultsData(success, GetAdditionalResultsDataFailed, _retryNumber));
    }

    public void StartTutorialButton() {
        // this button will start the tutorial if we just completed insight 1, or if we presssed skip before
        if ((state == InternalState.Overview) && (MCP.userInfo.memberProfile.tutorialStep == "0" || MCP.userInfo.memberProfile.tutorialStep == "4")) {
            // start the insight tutorial
            MCP.insightResultTutorialRunning = true;
            isInit = false;
            hasDataBeenGenerated = false;
            StartCoroutine(this.Init());
        }
    }

    public void SkipTutorialButton() {
        // if we click this and the tutorial is playing, then skip to the next screen (this will appear before every tutorial speech part)
        if (state == InternalState.Tutorial && SoundManager.Instance.IsSoundPlaying(neededTutorialAudioClip)) {
            SoundManager.Instance.StopSound(neededTutorialAudioClip);
            skipTutorial = true;
        }
    }

    IEnumerator HandClick(float _clickDuration = 0.5f) {
        // The pointer shrinks to 0.75 for the click duration, then returns to full scale.
        tutorialPointer.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

        // instantiate a click
        GameObject click = Instantiate(clickPrefab);
        click.transform.SetParent(tutorialPointer.transform);
        // The click effect is placed 20 units above the pointer's origin and starts at zero scale.
        click.transform.localPosition = new Vector3(0, 20, 0);
        click.transform.localEulerAngles = Vector3.zero;
        click.transform.localScale = Vector3.zero;
        yield return new WaitForSeconds(_clickDuration);

        tutorialPointer.transform.localScale = Vector3.one;
    }

    void MoveToNextTutorialScreen() {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
        skipTutorial = false;
        // Always opens the subcategory history for the "con" tag and clears skipTutorial for the
        // next run.
        SubcategoryHistory_Target.subCategoryTag = "con";
        StartCoroutine(SolriVioUtility.LoadMenu("SubCategoryHistory", false, false, true, false, ""));
    }

    IEnumerator PlayTutorial() {
        clickFired = true;

        tutorialPointer.SetActive(true);
        SoundManager.Instance.PlaySound(neededTutorialAudioClip, "speech", 1, 1);

        while (SoundManager.Instance.IsSoundPlaying(neededTutorialAudioClip)) {
            yield return null;
        }

        if (!skipTutorial) {
            // Requires a bar with exactly this name, which is built from the localised category
            // title.
            Transform attentionResultsBar = overviewDisplayArea.transform.Find("ResultsBar~CONCENTRATION");
            // this will move the pointer to the right of the transform
            Vector3 destination = new Vector3(attentionResultsBar.localPosition.x, attentionResultsBar.localPosition.y - 
                tutorialPointer.GetComponent<RectTransform>().rect.height / 4, tutorialPointer.transform.localPosition.z);
            yield return StartCoroutine(AnimateHelper.SmoothStepGameObjectPosition(tutorialPointer.gameObject, tutorialPointer.transform.localPosition,
                destination, 1.0f));

            // quickly show a click animation
            yield return StartCoroutine(HandClick());

            // when we click the first bar, tutorial 2 will play then start the next scene
            yield return new WaitForSeconds(0.5f);
        }

        tutorialPointer.SetActive(false);
        MoveToNextTutorialScreen();
    }

    // This function updates the member profile, with the overall info..
    public void RetryUpdateMemberProfile(int updateDebugDays, System.Action success) {
        UpdateMemberProfileFailed(0, updateDebugDays, success);
    }

    public void UpdateMemberProfileFailed(int _retryNumber, int updateDebugDays, System.Action success) {
        // Same retry pattern as the other failure handlers, with updateDebugDays passed through to
        // every attempt and to the popup's retry.
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup(RetryUpdateMemberProfile, updateDebugDays, success, localCanvas);
            return;
        }
        StartCoroutine(MCP.UpdateMemberProfile(success, UpdateMemberProfileFailed, _retryNumber, updateDebugDays));
    }

    public void ExitApp()
    {
        Debug.Log("Exitting App");
        Application.Quit();
    }

    public void ToggleInsightPDFReportPopup() {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1); // Play Button Click Sound
        // Flips visibility based on activeInHierarchy, so a popup hidden only by an inactive
        // parent would be reported as closed.
        insightPDFReportPopup.gameObject.SetActive(!insightPDFReportPopup.gameObject.activeInHierarchy);
    }

    public void OpenPortalForInsightPDFReport() {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1); // Play Button Click Sound
        // Toggling here closes the popup, since this action is reached from inside it, before the
        // link opens externally.
        ToggleInsightPDFReportPopup();
        Application.OpenURL(insightPDFReportLink);
    }
}
