/*
 * Drives the rewards screen by chaining MCP coroutines: it fetches badge processing data, then
 * updates and fetches the user's badge collection, then calls UpdateBadgesViewed, and finally
 * fetches experience data. Each success callback starts the next step. Badge textures and
 * level-tier sprites are loaded from Resources into dictionaries keyed by badge ID and by level,
 * and the badge grid and level counter read them later. Each failure handler restarts its request
 * until the retry count handed back exceeds 3, then shows an error popup whose retry starts again
 * at 0. Update resizes the panels and the badge grid every frame and, while the badge popup is
 * open, makes its text links clickable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Profile_Screen : MonoBehaviour {

    /// <summary>
    /// Column count of the badge grid. Update uses it both to split the content width into square
    /// cells and to work out how many rows the content height must hold.
    /// </summary>
    private const int NUMBER_BADGES_ACROSS = 5;

    private Texture2D buttonTex;

    private Texture2D mysteryBadgeTextureJunior;
    private Texture2D mysteryBadgeTextureYouth;

    /// <summary>
    /// Set only once the badge grid is built and UpdateBadgesViewed has succeeded. Update resizes
    /// the scroll content only while this is true, and RedoBadges refuses to rebuild while a load
    /// is still running.
    /// </summary>
    private bool doneBadges = false;

    /// <summary>
    /// Hotspot of the hand cursor, as a pixel offset from the top-left of the cursor texture.
    /// </summary>
    private Vector2 selectPointerPos = new Vector2(8, 0);

    public GameObject localCanvas;

    public TMPro.TextMeshProUGUI dashboardTitle;

    public GameObject rewardsPanel;

    public GameObject levelPanel;

    public GameObject levelTierPanel;

    public GameObject levelInfoPanel;

    public GameObject levelCounterArea;

    public GameObject levelCounter;

    public TMPro.TextMeshProUGUI levelText;

    public GameObject xpRequiredTextArea;

    public GameObject xpPerExerciseTextArea;

    public TMPro.TextMeshProUGUI xpRequiredText;

    public TMPro.TextMeshProUGUI streakBonusText;

    public GameObject achievementsBadgePanel;

    public GridLayoutGroup scrollContent;

    public Scrollbar badgeDisplayScrollbar;

    public GameObject badgePrefab;

    public GameObject badgePopup;

    public GameObject infoButton;

    public ScaleAndHighlight homeHighlighter;

    /// <summary>
    /// Badge ID to the texture its grid cell shows; rebuilt on every GetBadgeProcessingDataSuccess,
    /// with a mystery texture wherever the Resources load returns null.
    /// </summary>
    public Dictionary<int, Texture2D> badgeTextures = null;

    /// <summary>
    /// Level number (0 to 40) to the sprite shown on the level counter; UpdateLevelCounters indexes
    /// it by the current level.
    /// </summary>
    public Dictionary<int, Sprite> levelTierSprites = null;
    /// <summary>
    /// ID of the last processing entry whose badgeType is "mystery"; that entry is left out of the
    /// grid, and GetMysteryBadgeTexture looks up its texture.
    /// </summary>
    public int mysteryBadgeID;

    // ERROR PROMPT
    public GameObject levelTierWaitingPopup;
    /// <summary>
    /// The badge panel and the level panel each have a waiting popup that is swapped for an error
    /// box when their data comes back null.
    /// </summary>
    public GameObject achievementsBadgePanelWaitingPopup;
    public GameObject levelTierErrorBox;
    public GameObject achievementBadgesPanelErrorBox;

    // Use this for initialization
    void Start () {
        // The hand cursor shown while hovering a link in the badge popup.
        buttonTex = Resources.Load<Texture2D>("Cursor/zingcursor_hand");

        mysteryBadgeTextureJunior = Resources.Load<Texture2D>("GUI/Badges/Junior/badge" + 19);
        mysteryBadgeTextureYouth = Resources.Load<Texture2D>("GUI/Badges/Youth/badge" + 19);

        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_rewards");

        // Stays hidden until GetBadgeCollectionSuccess has built the grid.
        infoButton.gameObject.SetActive(false);

        BadgePanelProcess();

        // Tutorial step "4" turns on the highlight of the home button.
        if (MCP.userInfo.memberProfile.tutorialStep == "4")
        {
            homeHighlighter.enabled = true;
        }
    }

    private void BadgePanelProcess()
    {
        // START WAITING POPUPS
        achievementsBadgePanelWaitingPopup.SetActive(true);
        // Both popups go up together because the level panel is only filled after the whole badge
        // chain has run.
        levelTierWaitingPopup.SetActive(true);

        // Cleared first so that the success callback can tell a fresh result from stale data by
        // testing for null.
        MCP.badgeProcessingData = null; // RESET BADGE PROCESSING DATA
        StartCoroutine(MCP.GetBadgeProcessingData(GetBadgeProcessingDataSuccess, GetBadgeProcessingDataFailed));
    }

    private void GetBadgeProcessingDataSuccess()
    {
        badgeTextures = new Dictionary<int, Texture2D>();
        if (MCP.badgeProcessingData != null)
        {
            foreach (MCP.BadgeProcessingData b in MCP.badgeProcessingData)
            {
                // ID BADGES 64-71 ARE LEVEL TIERS
                // FOR LEVEL TIERS
                if (b.id >= 64 && b.id <= 71)
                {
                    if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                    {
                        Sprite s = Resources.Load<Sprite>("GUI/LevelTiers/Junior/xp-monsters-level-" + ((((b.id - 64) + 1) * 5) < 10 ? "0" : "") + (((b.id - 64) + 1) * 5));
                        if (s != null)
                        {
                            // Dictionary.Add throws if the processing data repeats a badge ID.
                            badgeTextures.Add(b.id, s.texture);
                        }
                        else
                        {
                            badgeTextures.Add(b.id, mysteryBadgeTextureJunior);
                        }
                    }
                    else if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_ADULT || SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_YOUTH)
                    {
                        // The adult build uses its own level-tier folder but shares the Youth
                        // folder for ordinary badges and the Youth mystery texture.
                        string folderName = SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_ADULT ? "Adult" : "Youth"; 
                        Sprite s = Resources.Load<Sprite>("GUI/LevelTiers/" + folderName + "/xp-levels-" + ((((b.id - 64) + 1) * 5) < 10 ? "0" : "") + (((b.id - 64) + 1) * 5));
                        if (s != null)
                        {
                            badgeTextures.Add(b.id, s.texture);
                        }
                        else
                        {
                            badgeTextures.Add(b.id, mysteryBadgeTextureYouth);
                        }
                    }
                }
                else // OTHER BADGES
                {
                    if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                    {
                        Texture2D t = Resources.Load<Texture2D>("GUI/Badges/Junior/badge" + b.id);
                        if (t != null)
                        {
                            badgeTextures.Add(b.id, t);
                        }
                        else
                        {
                            badgeTextures.Add(b.id, mysteryBadgeTextureJunior);
                        }
                    }
                    else if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_ADULT || SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_YOUTH)
                    {
                        Texture2D t = Resources.Load<Texture2D>("GUI/Badges/Youth/badge" + b.id);
                        if (t != null)
                        {
                            badgeTextures.Add(b.id, t);
                        }
                        else
                        {
                            badgeTextures.Add(b.id, mysteryBadgeTextureYouth);
                        }
                    }
                }

                // If several entries are mysteries, the last one wins.
                if (b.badgeType == "mystery")
                {
                    mysteryBadgeID = b.id;
                }
            }

            levelTierSprites = new Dictionary<int, Sprite>();
            // Fills levels 0 to 40 inclusive, numbered with the same zero padding as the tier
            // badges. An app type outside the three handled here leaves both dictionaries empty.
            for (int i = 0; i < 41; i++)
            {
                if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                {
                    levelTierSprites.Add(i, Resources.Load<Sprite>("GUI/LevelTiers/Junior/" + "xp-monsters-level-" + (i <= 9 ? "0" : "") + i));
                }
                else if (SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_ADULT || SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_YOUTH)
                {
                    string folderName = SolriVioUtility.GetAppType(MCP.appType) == SolriVioUtility.AppType.OBLAVAN_ADULT ? "Adult" : "Youth";
                    levelTierSprites.Add(i, Resources.Load<Sprite>("GUI/LevelTiers/" + folderName + "/xp-levels-" + (i <= 9 ? "0" : "") + i));
                }
            }

            // The next step in the chain runs only when the texture maps are ready, since the grid
            // and the counter read them.
            StartCoroutine(MCP.UpdateBadgeCollection(UpdateBadgeCollectionSuccess, UpdateBadgeCollectionFailed, localCanvas, ""));
        }
        else
        {
            // UPDATE THE WAITING POPUP INTO AN ERROR PROMPT
            achievementsBadgePanelWaitingPopup.SetActive(false);
            // The level waiting popup stays up because the chain that would fill the level panel
            // is not started on this path.
            achievementBadgesPanelErrorBox.SetActive(true);
        }
    }

    private void RetryGetBadgeProcessingData(System.Action success)
    {
        // Entry point for the error popup's retry button: it restarts the request with a retry
        // count of 0.
        GetBadgeProcessingDataFailed(0, success);
    }

    private void GetBadgeProcessingDataFailed(int _retryNumber, System.Action success)
    {
        // Until the count goes above 3, the request is simply started again with the same count
        // and callback.
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup<System.Action>(RetryGetBadgeProcessingData, success, localCanvas);
            return;
        }

        StartCoroutine(MCP.GetBadgeProcessingData(success, GetBadgeProcessingDataFailed, _retryNumber));
    }

    private void UpdateBadgeCollectionSuccess()
    {
        // Cleared for the same null test as the processing data.
        MCP.badgeCollection = null; // RESET BADGE COLLECTION DATA
        StartCoroutine(MCP.GetBadgeCollection(GetBadgeCollectionSuccess, GetBadgeCollectionFailed));
    }

    private void RetryUpdateBadgeCollection(GameObject canvas, string targetInformationJSON, System.Action success)
    {
        UpdateBadgeCollectionFailed(0, canvas, targetInformationJSON, success);
    }

    private void UpdateBadgeCollectionFailed(int _retryNumber, GameObject canvas, string targetInformationJSON, System.Action success)
    {
        if (_retryNumber > 3)
        {
            // Keeps the canvas and JSON arguments so that a retry repeats the same update.
            MCP.CreateErrorPopup<GameObject, string, System.Action>(RetryUpdateBadgeCollection, canvas, targetInformationJSON, success, localCanvas);
            return;
        }
        StartCoroutine(MCP.UpdateBadgeCollection(success, UpdateBadgeCollectionFailed, canvas, targetInformationJSON, _retryNumber));
    }

    private void LevelTierProcess()
    {
        MCP.experienceData = null;
        MCP.experienceRewardData = null;
        // Experience data is fetched with 0 passed as the experience rewarded, then the
        // per-exercise experience is fetched, then the counter is drawn.
        StartCoroutine(MCP.GetExperienceData(GetExperienceDataSuccess, GetExperienceDataFailed, 0));
    }

    private void GetExperienceDataSuccess()
    {
        StartCoroutine(MCP.GetExperienceAwardedForExercise(GetExperienceAwardedForExerciseSuccess, GetExperienceAwardedForExerciseFailed));
    }

    private void GetExperienceAwardedForExerciseSuccess()
    {
        StartCoroutine(UpdateLevelCounters());
    }

    private IEnumerator UpdateLevelCounters()
    {
        // All three data sets are needed: badge data for the sprites, experience data for the
        // level and remaining XP, and reward data for the streak bonus.
        if (MCP.experienceData != null && MCP.experienceRewardData != null && MCP.badgeProcessingData != null)
        {
            // DESTROY LEVEL TIER POPUP
            levelTierWaitingPopup.SetActive(false);

            // DISPLAY LEVEL TIER
            levelCounter.GetComponent<Image>().sprite = levelTierSprites[MCP.experienceData.currentLevel];

            levelText.text = MCP.Text("badges_xplevel_text01") + " " + MCP.experienceData.currentLevel;
            // The top level is noOfLevels - 1, where there is nothing left to reach, so the total
            // experience is shown instead. Otherwise the remaining XP is shown: a boundary of 500
            // with progress 320 shows 180.
            if (MCP.experienceData.currentLevel == (MCP.experienceData.noOfLevels - 1))
            {
                xpRequiredText.text = MCP.Text("badges_xplevel_text07").ToUpper() + " " + MCP.experienceData.totalExperience;
            }
            else
            {
                xpRequiredText.text = MCP.Text("badges_xplevel_text02").ToUpper() + " " + (MCP.experienceData.currentLevelBoundary - MCP.experienceData.currentExperienceProgress);
            }
            // A bonus of 2 reads "x2"; a bonus of 1 or less shows the localized text instead of a
            // multiplier.
            streakBonusText.text = MCP.Text("badges_xplevel_text04") + ": " +
                (MCP.experienceRewardData.oblavanStreakBonus > 1 ? "x" + MCP.experienceRewardData.oblavanStreakBonus : MCP.Text("badges_xplevel_text08"));

            // ANIMATE POPUP
            yield return StartCoroutine(AnimateLevelTier(levelCounter, 0.0f, 1.4f, 2.0f));

            SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");

            yield return StartCoroutine(AnimateLevelTier(levelCounter, 1.4f, 1.0f, 1.0f));
            
        }
        else
        {
            // UPDATE THE WAITING POPUP INTO AN ERROR PROMPT
            levelTierWaitingPopup.SetActive(false);
            // Neither counter nor texts are set on this path, and the retry button leads back to
            // RetryFromButton.
            levelTierErrorBox.SetActive(true);
        }
    }

    #region 3 BUTTONS
    public void RetryLevelProcess()
    {
        RetryFromButton();
    }

    public void RetryBadgeProcess()
    {
        RetryFromButton();
    }
    #endregion

    /// <summary>
    /// Starts the whole chain over from badge processing data, because the level panel depends on
    /// it. The index loop reaches every child because Destroy only takes effect later in the frame.
    /// </summary>
    public void RetryFromButton()
    {
        levelTierErrorBox.SetActive(false);
        achievementBadgesPanelErrorBox.SetActive(false);

        doneBadges = false;
        for (int i = 0; i < scrollContent.transform.childCount; i++)
        {
            Destroy(scrollContent.transform.GetChild(i).gameObject);
        }

        BadgePanelProcess();
    }

    // ADJUST BADGE PANEL TO CELL SIZE
    private void Update()
    {
        if (doneBadges && MCP.badgeProcessingData != null)
        {
            // Content height is the vertical padding plus one cell and spacing per row. For
            // example, 12 badges over 5 columns gives ceil(2.4) = 3 rows.
            scrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollContent.GetComponent<RectTransform>().sizeDelta.x, 
                scrollContent.padding.top + scrollContent.padding.bottom + ((scrollContent.cellSize.y + scrollContent.spacing.y) * Mathf.CeilToInt(scrollContent.transform.childCount / (float)NUMBER_BADGES_ACROSS)));
            
            if (badgePopup.activeInHierarchy)
            {
                // A zero-length 2D raycast at the mouse's world position picks the collider under
                // the pointer. The link test below also requires that collider's name to match the
                // description text's name.
                RaycastHit2D hit = Physics2D.Raycast(new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y), Vector2.zero);
                if (hit)
                {
                    TMPro.TMP_Text linkText = badgePopup.transform.Find("Background").Find("BadgeDescription").GetComponent<TMPro.TextMeshProUGUI>();
                    if (TMPro.TMP_TextUtilities.FindIntersectingLink(linkText, Input.mousePosition, Camera.main) != -1)
                    {
                        if (hit.transform.name == linkText.transform.name)
                        {
                            Cursor.SetCursor(buttonTex, selectPointerPos, CursorMode.Auto);
                            if (Input.GetMouseButtonDown(0))
                            {
                                // CHECK IF THE MOUSE IS COLLIDING WITH A TEXT LINK
                                int linkIndex = TMPro.TMP_TextUtilities.FindIntersectingLink(linkText, Input.mousePosition, Camera.main);
                                if (linkIndex != -1)
                                {
                                    string linkGUID = linkText.textInfo.linkInfo[linkIndex].GetLinkID();
                                    Debug.Log(linkIndex.ToString() + "  " + linkGUID);
                                    ProcessLink(linkGUID);
                                }
                            }
                        }
                    }
                    // Over the description text but off every link, the default cursor comes back;
                    // over any other collider, the cursor is left as it is.
                    if (TMPro.TMP_TextUtilities.FindIntersectingLink(linkText, Input.mousePosition, Camera.main) == -1)
                    {
                        if (hit.transform.name == linkText.transform.name)
                        {
                            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                        }
                    }
                }
                else
                {
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                }
            }
        }

        // Splits the rewards panel width, less its spacing, 25/75 between the level and badge
        // panels. For example, width 1010 and spacing 10 give 250 and 750.
        levelPanel.GetComponent<LayoutElement>().minWidth = (rewardsPanel.GetComponent<RectTransform>().rect.width - rewardsPanel.GetComponent<HorizontalLayoutGroup>().spacing) * 0.25f;
        achievementsBadgePanel.GetComponent<LayoutElement>().minWidth = (rewardsPanel.GetComponent<RectTransform>().rect.width - rewardsPanel.GetComponent<HorizontalLayoutGroup>().spacing) * 0.75f;

        levelPanel.GetComponent<LayoutElement>().minHeight = rewardsPanel.GetComponent<RectTransform>().rect.height;
        achievementsBadgePanel.GetComponent<LayoutElement>().minHeight = rewardsPanel.GetComponent<RectTransform>().rect.height;

        levelTierPanel.GetComponent<LayoutElement>().minWidth = levelPanel.GetComponent<RectTransform>().sizeDelta.x;
        levelTierPanel.GetComponent<LayoutElement>().minHeight = 70;

        levelInfoPanel.GetComponent<LayoutElement>().minWidth = levelPanel.GetComponent<RectTransform>().sizeDelta.x;
        levelInfoPanel.GetComponent<LayoutElement>().minHeight = 85;

        levelCounterArea.GetComponent<LayoutElement>().minWidth = levelPanel.GetComponent<RectTransform>().sizeDelta.x;
        // The counter area takes whatever level panel height is left after the fixed 70 and 85 of
        // the tier and info panels.
        levelCounterArea.GetComponent<LayoutElement>().minHeight = levelPanel.GetComponent<RectTransform>().sizeDelta.y - levelTierPanel.GetComponent<LayoutElement>().minHeight - levelInfoPanel.GetComponent<LayoutElement>().minHeight;

        // Kept square at 90% of the level panel's shorter side so the tier sprite is not
        // stretched.
        levelCounter.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Min(levelPanel.GetComponent<RectTransform>().sizeDelta.x, levelPanel.GetComponent<RectTransform>().sizeDelta.y) * 0.9f, Mathf.Min(levelPanel.GetComponent<RectTransform>().sizeDelta.x, levelPanel.GetComponent<RectTransform>().sizeDelta.y) * 0.9f);

        xpRequiredTextArea.GetComponent<LayoutElement>().minWidth = levelInfoPanel.GetComponent<RectTransform>().sizeDelta.x;
        xpRequiredTextArea.GetComponent<LayoutElement>().minHeight = levelInfoPanel.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
        xpPerExerciseTextArea.GetComponent<LayoutElement>().minWidth = levelInfoPanel.GetComponent<RectTransform>().sizeDelta.x;
        xpPerExerciseTextArea.GetComponent<LayoutElement>().minHeight = levelInfoPanel.GetComponent<RectTransform>().sizeDelta.y * 0.5f;

        // Square cells fill the content width across 5 columns. For example, width 540, spacing 10
        // and padding 10 + 10 give (540 - 40 - 20) / 5 = 96.
        scrollContent.cellSize = new Vector2(((scrollContent.GetComponent<RectTransform>().rect.width - ((scrollContent.spacing.x * (NUMBER_BADGES_ACROSS - 1)) + scrollContent.padding.left + scrollContent.padding.right)) / NUMBER_BADGES_ACROSS),
                                                ((scrollContent.GetComponent<RectTransform>().rect.width - ((scrollContent.spacing.x * (NUMBER_BADGES_ACROSS - 1)) + scrollContent.padding.left + scrollContent.padding.right)) / NUMBER_BADGES_ACROSS));
    }

    public void RetryGetExperienceAwardedForExercise(System.Action success)
    {
        GetExperienceAwardedForExerciseFailed(0, success);
    }

    public void GetExperienceAwardedForExerciseFailed(int _retryNumber, System.Action success)
    {
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup<System.Action>(RetryGetExperienceAwardedForExercise, success, localCanvas);
            return;
        }
        StartCoroutine(MCP.GetExperienceAwardedForExercise(success, GetExperienceAwardedForExerciseFailed, _retryNumber));
    }

    public void RetryGetExperienceData(float experienceRewarded, System.Action success)
    {
        GetExperienceDataFailed(0, experienceRewarded, success);
    }

    public void GetExperienceDataFailed(int _retryNumber, float experienceRewarded, System.Action success)
    {
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup<float, System.Action>(RetryGetExperienceData, experienceRewarded, success, localCanvas);
            return;
        }
        StartCoroutine(MCP.GetExperienceData(success, GetExperienceDataFailed, experienceRewarded, _retryNumber));
    }

    /// <summary>
    /// The grid is filled in SortedBadgeOrder, each cell told whether the badge is owned and
    /// viewed. The viewed flags are read before UpdateBadgesViewed runs.
    /// </summary>
    private void GetBadgeCollectionSuccess()
    {
        if (MCP.badgeCollection != null)
        {
            // DESTROY WAITING POPUP
            achievementsBadgePanelWaitingPopup.SetActive(false);

            infoButton.gameObject.SetActive(true);

            foreach (MCP.BadgeProcessingData b in SortedBadgeOrder())
            {
                // The cell is instantiated from the Resources prefab path, not from the
                // badgePrefab field. Its scale is reset after SetParent so the cell comes out at
                // scale 1 under the grid.
                Transform newBadge = (Instantiate(Resources.Load<Transform>("Prefabs/GUI Elements/Badge")));
                newBadge.name = "Badge" + b.id;
                newBadge.SetParent(scrollContent.transform);
                newBadge.localScale = Vector3.one;
                Badge newBadgeComponent = newBadge.GetComponent<Badge>();
                newBadgeComponent.SetProfileScreenRef(this);
                newBadgeComponent.SetBadgeImageTypeAndID(b.id, b.badgeType, badgeTextures[b.id], HasBadge(b.id), ViewedBadge(b.id));
            }

            StartCoroutine(MCP.UpdateBadgesViewed(UpdateBadgesViewedSuccess, UpdateBadgesViewedFailed));
        }
        else
        {
            // UPDATE THE WAITING POPUP INTO AN ERROR PROMPT
            achievementsBadgePanelWaitingPopup.SetActive(false);
            achievementBadgesPanelErrorBox.SetActive(true);
        }

        // Runs whether or not the collection loaded; UpdateLevelCounters then shows its own error
        // if the data is missing.
        LevelTierProcess();
    }

    private void UpdateBadgesViewedSuccess()
    {
        // SCROLLBAR - PLEASE WORK
        badgeDisplayScrollbar.value = 1.0f;

        // Enables the per-frame content resize in Update.
        doneBadges = true;

        // JUST TO REFRESH THE PANEL UGH
        achievementsBadgePanel.SetActive(false);
        // Toggling the panel off and on makes its layout rebuild with the new content size.
        achievementsBadgePanel.SetActive(true);
    }

    private void RetryUpdateBadgesViewed(System.Action success)
    {
        UpdateBadgesViewedFailed(0, success);
    }

    private void UpdateBadgesViewedFailed(int _retryNumber, System.Action success)
    {
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup<System.Action>(RetryUpdateBadgesViewed, success, localCanvas);
            return;
        }

        StartCoroutine(MCP.UpdateBadgesViewed(success, UpdateBadgesViewedFailed, _retryNumber));
    }

    public void RetryGetBadgeCollection(System.Action success)
    {
        GetBadgeCollectionFailed(0, success);
    }

    public void GetBadgeCollectionFailed(int _retryNumber, System.Action success)
    {
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup<System.Action>(RetryGetBadgeCollection, success, localCanvas);
            return;
        }

        StartCoroutine(MCP.GetBadgeCollection(success, GetBadgeCollectionFailed, _retryNumber));
    }

    private IEnumerator AnimateLevelTier(GameObject obj, float moveFrom, float moveTo, float speed = 1.0f)
    {
        float timer = 0.0f;
        float start = moveFrom;

        // If the object is already within 0.05 of the target, the loop is skipped and the scale
        // just snaps.
        bool isNear = Mathf.Abs(obj.transform.localScale.x - moveTo) < 0.05f;

        while(!isNear)
        {
            // The scale curve starts from moveFrom, not from the current scale, so the first frame
            // may jump. The timer passes 1 after roughly 1/speed seconds.
            timer += Time.smoothDeltaTime * speed;

            obj.transform.localScale = new Vector3(Mathf.SmoothStep(start, moveTo, timer),
                                                  Mathf.SmoothStep(start, moveTo, timer),
                                                  1.0f);

            if (timer > 1.0f) isNear = true;
            yield return null;
        }

        // Snaps to the exact target, because SmoothStep is left just short of or at the end.
        obj.transform.localScale = new Vector3(moveTo, moveTo, 1.0f);
    }

    public bool HasBadge(int id)
    {
        bool hasBadge = false;
        // Linear search of MCP.badgeCollection, which must not be null; callers only reach it
        // after the collection is checked.
        foreach (MCP.Badge b in MCP.badgeCollection)
        {
            if (b.id == id)
            {
                hasBadge = true;
                break;
            }
        }
        return hasBadge;
    }

    public bool ViewedBadge(int id)
    {
        bool viewed = false;
        foreach (MCP.Badge b in MCP.badgeCollection)
        {
            // Only a stored value of 1 counts as viewed.
            if (b.id == id && b.viewed == 1)
            {
                viewed = true;
                break;
            }
        }
        return viewed;
    }

    // RETURNS A SORTED BADGE PROCESS ORDER
    private List<MCP.BadgeProcessingData> SortedBadgeOrder()
    {
        List<MCP.BadgeProcessingData> sortedList = new List<MCP.BadgeProcessingData>();

        // OBTAIN BADGE COLLECTION ORDERED BY DATE AND ID, THEN PROCESS DATA
        List<MCP.Badge> orderedBadgeCollection = new List<MCP.Badge>(MCP.badgeCollection);
        // This comparison sorts newest first. Both sides are cut to their date, so two badges from
        // the same day compare as equal.
        orderedBadgeCollection.Sort((x,y) => {
            DateTime yDate = DateTime.Parse(y.dateAdded);
            yDate = yDate.Date;
            return yDate.CompareTo(DateTime.Parse(x.dateAdded).Date);
        });

        // STORE THEM BY DATE
        Dictionary<DateTime, List<MCP.Badge>> badgeByDate = new Dictionary<DateTime, List<MCP.Badge>>();
        foreach (MCP.Badge b in orderedBadgeCollection)
        {
            if (!badgeByDate.ContainsKey(DateTime.Parse(b.dateAdded).Date))
                badgeByDate.Add(DateTime.Parse(b.dateAdded).Date, new List<MCP.Badge>());
            badgeByDate[DateTime.Parse(b.dateAdded).Date].Add(b);
        }

        foreach (KeyValuePair<DateTime, List<MCP.Badge>> t in badgeByDate)
        {
            // SORT EACH LIST BY ID
            t.Value.Sort((x, y) => {
                // Equal to x.id.CompareTo(y.id), so IDs sort ascending: ids 12, 3 and 7 become 3,
                // 7, 12.
                return -y.id.CompareTo(x.id);
                });
            // NOW ADD TO LIST
            foreach (MCP.Badge b in t.Value)
            {
                // Owned badges with no processing entry are dropped, as they have no texture or
                // type to show.
                if (FindBadgeProcessByID(MCP.badgeProcessingData, b.id) != null)
                {
                    sortedList.Add(FindBadgeProcessByID(MCP.badgeProcessingData, b.id));
                }
            }
        }

        // ADD THE REST USING BADGE PROCESSING DATA
        foreach (MCP.BadgeProcessingData b in MCP.badgeProcessingData)
        {
            // Anything not yet listed is a badge the user lacks, shown after the owned ones.
            if (FindBadgeProcessByID(sortedList, b.id) == null)
            {
                sortedList.Add(b);
            }
        }

        // If no entry matches mysteryBadgeID, the index stays 0 and the first entry is removed; an
        // empty list makes RemoveAt throw.
        int mysteryBadgeIndex = 0;
        foreach (MCP.BadgeProcessingData b in sortedList)
        {
            if (b.id == mysteryBadgeID)
            {
                mysteryBadgeIndex = sortedList.IndexOf(b);
            }
        }
        sortedList.RemoveAt(mysteryBadgeIndex);

        return sortedList;
    }

    public MCP.BadgeProcessingData FindBadgeProcessByID(List<MCP.BadgeProcessingData> search, int id)
    {
        // Returns the first entry with the ID, or null if none matches.
        MCP.BadgeProcessingData foundBadge = null;
        foreach (MCP.BadgeProcessingData b in search)
        {
            if (id == b.id)
            {
                foundBadge = b;
                break;
            }
        }

        return foundBadge;
    }

    public void DismissBadgePopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        badgePopup.SetActive(false);
    }

    public void RedoBadges()
    {
        // Ignored while a load is in progress. The counter scale is zeroed so the tier animation
        // plays again from nothing.
        if (doneBadges)
        {
            doneBadges = false;
            for (int i = 0; i < scrollContent.transform.childCount; i++)
            {
                Destroy(scrollContent.transform.GetChild(i).gameObject);
            }
            levelCounter.transform.localScale = Vector3.zero;
            RetryBadgeProcess();
        }
    }

    // TO REDO JUST THE PROCESS (NOT THE GET)
    private void RedoBadgesProcess()
    {
        // Fetches the collection again without reloading processing data or textures.
        StartCoroutine(MCP.GetBadgeCollection(GetBadgeCollectionSuccess, GetBadgeCollectionFailed));
    }

    public Texture2D GetMysteryBadgeTexture()
    {
        // Throws if mysteryBadgeID has no texture entry.
        return badgeTextures[mysteryBadgeID];
    }

    /// <summary>
    /// Lets code outside this class run the animation as a coroutine owned by this screen.
    /// </summary>
    public void AnimateBadgeProcess(GameObject badge)
    {
        // means we generated a new badge - animate it
        StartCoroutine(AnimateBadge(badge));
    }

    private IEnumerator AnimateBadge(GameObject badge)
    {
        // Waits 0.75 s, then grows the badge from 0 to 1.1 and settles it to 1.
        yield return new WaitForSeconds(0.75f);
        yield return StartCoroutine(AnimateHelper.SmoothStepGameObjectScale(badge, 0f, 1.1f, 2.5f));
        yield return StartCoroutine(AnimateHelper.SmoothStepGameObjectScale(badge, 1.1f, 1f, 2.5f));
    }

    private void ProcessLink(string id)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        // The GUID from the link tag is mapped to a name. Two names open places inside the app,
        // and any other name is opened as a URL.
        string linkName = TMPLinksManager.GetLinkWithGUID(id);
        if (linkName == "GAMES_APP")
        {
            OpenAppUtility.OpenGamesApp();
        }
        else if (linkName == "GOALS_PAGE")
        {
            StartCoroutine(SolriVioUtility.LoadMenu("GoalsScreen"));
        }
        else
        {
            Application.OpenURL(linkName);
        }
    }

    public void ZPInfoButton()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        ZPInfoPopup.DisplayXPInfoPopup(localCanvas.transform);
    }
}
