/*
 * Runs the part of an exercise session that looks up an activity by code and resets per-activity
 * state. It also handles the network calls made after an exercise, moves between screens with
 * sliding-panel coroutines, and stores the music and prompt toggles in PlayerPrefs. Every network
 * call uses the same retry chain: a Failed method takes a retry number and re-issues the MCP
 * coroutine with itself as the failure callback. Once the number exceeds 3, it hides the waiting
 * popup and shows an error popup whose retry calls a Retry method that restarts at 0. After XP is
 * added, AddXPToProfileSuccess either selects the next of today's two activities or, on every
 * second exercise, fetches experience data, cancels a reminder notification and loads another
 * scene. The transitions share the activeLerps counter and offsets of two screen widths, and
 * several wait for activeLerps to reach zero before restoring panel positions and changing state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static ActivityMatrixEditor;
using TMPro;
using UnityEngine.SceneManagement;
using static MCP.HealthConditions;
using static OptionsManagement;
using UnityEngine.Networking;

public partial class OblavanSessions : MonoBehaviour
{
    // activity code search

    public void SearchForExercise(bool ignoreInput)
    {
        // Resets the timer, teaching flags and the repeat and master counters before selecting, so
        // the new activity starts from zero. This happens even when the lookup fails.
        MCP.Log("OblavanSessions::SearchForExercise(" + ignoreInput + ") called", 1);
        StopCurrentAudioInstruction();
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
        StartCoroutine(SwapAvatars(true, 0.5f));
        // Stopping by name only affects a WaitForBeginBeforeStartingAnim coroutine that was
        // started with its name string.
        StopCoroutine(nameof(WaitForBeginBeforeStartingAnim));
        timerScript.InitTimer(-1, -1);
        teachingGoFlagged = false;
        minTeachingTimer = 0;
        currentRepeats = 0;
        currentActivityMaster = 0;
        // With ignoreInput true, the last selected code in exerciseCodeV2 is reused instead of the
        // search field text. The bool returned by SelectExercise is not checked, so an unknown
        // code still reaches ChangeState(Init) and PlayAnimation with whatever activity was
        // current before.
        if (ignoreInput)
        {
            SelectExercise(exerciseCodeV2);
        }
        else
        {
            string searchTerm = searchInputObj.text;
            SelectExercise(searchTerm);
        }
        ChangeState(InternalState.Init);
        PlayAnimation();

        return;
    }
    public bool SelectExercise(string exerciseID)
    {
        // Matching is case-insensitive because both sides are upper-cased, and the first exercise
        // with a matching id wins. exerciseID must be non-null whenever the matrix has any
        // exercise, since it is upper-cased inside the loop.
        MCP.Log("OblavanSessions::SelectExercise() called for " + exerciseID, 1);
        // Set before the lookup, so a failed lookup still leaves the teaching phase flag true.
        isTeachingPhase = true;
        ActivityMatrixV2Activity activity = null;
        foreach (var exercise in activityMatrixV2.exercises)
        {
            if (exercise.id.ToUpper() == exerciseID.ToUpper())
            {
                activity = exercise;
                break;
            }
        }

        // When no exercise matches, the search box shows "Invalid" and the lookup is logged at
        // level 0. It returns false with currentActivityV2 and exerciseCodeV2 left as they were.
        if (activity == null)
        {
            searchInputObj.text = "Invalid";
            MCP.Log("OblavanSessions: activity is null after searching activity matrix for " + exerciseID, 0);
            return false;
        }

        currentActivityV2 = activity;

        // Stores the code as it was passed in, in its original casing, not the id string from the
        // matrix.
        exerciseCodeV2 = exerciseID;

        // Difficulty is only applied for a non-empty code. An empty code can only have matched an
        // exercise whose id is also empty.
        if (exerciseID != null && exerciseID.Length > 0)
        {
            SetCurrentActivityDifficulty();
        }
        SplitInstructions(); //Get steps for activity
        CleanUpActivityText(); //Clear text box of any previous text and set instructions parent
        CreateActivityText(groupInstructions); //Create text for activity from steps
        SetAnimationController(false); //Set the animator controller to use the animations asocciated with activity points to
        AvatarController.Instance.ShowHideForBalance(false);
        
        StartTimer();
        EmptyTimer();

        GoToNormalCameraPosition();
        AvatarController.Instance.StartCoroutine(AvatarController.Instance.SetAvatarOrientationProcess(SetAvatarOrientation.AvatarOrientation.CAMERA));

        UpdateActivityIDText();

        Debug.LogWarning("Calling Load Audio function");

        LoadAudio();

        // The start time is taken after the text, animation, camera and audio setup, in both local
        // time and UTC.
        startDateTime = System.DateTime.Now;
        startDateTimeUTC = System.DateTime.UtcNow;
        StopPrompts();
        return true;
    }




    #region Update Member Profile with Retry
    /// <summary>
    /// Entry point for the error popup's retry button. It shows the waiting popup again and
    /// restarts the chain at retry 0 with the same days value and success callback.
    /// </summary>
    public void RetryUpdateMemberProfile(int updateDebugDays, System.Action callbackSuccess)
    {
        CreateWaitingPopup(false);
        UpdateMemberProfileFailed(0, updateDebugDays, callbackSuccess);
    }

    public void UpdateMemberProfileFailed(int _retryNumber, int updateDebugDays, System.Action success)
    {
        // Retry numbers 0 to 3 re-issue the request. At 4 or above, the chain stops, the waiting
        // popup is hidden and an error popup is shown that routes back to
        // RetryUpdateMemberProfile.
        if (_retryNumber > 3)
        {
            waitingPopup.gameObject.SetActive(false);
            MCP.CreateErrorPopup(RetryUpdateMemberProfile, updateDebugDays, success, sidebarCanvas);
            return;
        }
        StartCoroutine(MCP.UpdateMemberProfile(success, UpdateMemberProfileFailed, _retryNumber, updateDebugDays));
    }
    #endregion

    #region Add AwardedForExercise with Retry
    /// <summary>
    /// Runs once the award amount has been fetched. It adds
    /// MCP.experienceRewardData.experienceAwardedForExercise to the profile as XP, starting at
    /// retry 0, and on success the flow continues in AddXPToProfileSuccess.
    /// </summary>
    public void GetExperienceAwardedForExerciseSuccess()
    {
        waitingPopup.gameObject.SetActive(false);
        CreateWaitingPopup(false);
        StartCoroutine(MCP.AddXPToProfile(AddXPToProfileSuccess, AddXPToProfileFailed, MCP.experienceRewardData.experienceAwardedForExercise, 0));
    }

    public void RetryGetExperienceAwardedForExercise(System.Action success)
    {
        CreateWaitingPopup(false);
        GetExperienceAwardedForExerciseFailed(0, success);
    }

    /// <summary>
    /// Same bounded retry pattern. Above 3 retries, an error popup leads back to
    /// RetryGetExperienceAwardedForExercise.
    /// </summary>
    public void GetExperienceAwardedForExerciseFailed(int _retryNumber, System.Action success)
    {
        if (_retryNumber > 3)
        {
            waitingPopup.gameObject.SetActive(false);
            MCP.CreateErrorPopup(RetryGetExperienceAwardedForExercise, success, sidebarCanvas);
            return;
        }
        StartCoroutine(MCP.GetExperienceAwardedForExercise(success, GetExperienceAwardedForExerciseFailed, _retryNumber));
    }

    /// <summary>
    /// Branches on todaysExerciseCount. An even count of 2 or more (2, 4, 6 and so on) takes the
    /// end-of-session path. A count of 0, 1, 3 or 5 moves on to the next activity; for example, a
    /// count of 3 selects the next exercise, while 4 fetches experience data.
    /// </summary>
    private void AddXPToProfileSuccess()
    {
        waitingPopup.gameObject.SetActive(false);
        int exerciseCount = MCP.userInfo.memberProfile.todaysExerciseCount;
        if (exerciseCount >= 2 && exerciseCount % 2 == 0)
        {
            // Without rewards functionality, the experience-data request is skipped and the code
            // goes straight to the reminder and scene-change step.
            if(SolriVioUtility.ShouldHaveRewardsFunctionality())
            {
                CreateWaitingPopup(false);
                StartCoroutine(MCP.GetExperienceData(GetExperienceDataSuccess, GetExperienceDataAfterSessionFailed, MCP.experienceRewardData.experienceAwardedForExercise, 0));
            }
            else
            {
                GetExperienceDataSuccess();
            }

        }
        else
        {
            currentRepeats = 0;
            currentActivityMaster = 0;
            maxAchievedActivityMaster = 0;

            // activityIndex alternates between 0 and 1: 0 becomes 1, and 1 becomes 2, which wraps
            // back to 0.
            activityIndex++;
            if (activityIndex > 1)
            {
                activityIndex = 0;
            }

            SetAnimationController(false);

            setInstructions = true;
            SplitInstructions();
            waitingPopup.gameObject.SetActive(false);


            // A non-zero lock_status sends the user home. It flags HomeScreen, hides the avatar
            // model, turns off the environments and loads HomeScreen, returning before any next
            // exercise is selected.
            if (MCP.ratingHurtStrikesInfo.lock_status != 0)
            {
                HomeScreen.lockedOutFromSessionsHurt = true;
                if(AvatarController.Instance.currentAvatar != null)
                {
                    if(AvatarController.Instance.GetCurrentAvatarIndex() != 0)
                    {
                        // For any avatar other than index 0, this deactivates the parent of the
                        // Animator found on the first child of the first child. The same step is
                        // repeated before every scene load in this class.
                        AvatarController.Instance.gameObject.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                    }
                }

                PersonalisationManager.TurnOffAllEnvironments(environments);
                StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false));
                return;
            }

            // Only todaysActivityIDs.Count is checked, so todaysActivityAltIDs must also have an
            // entry at this index when equipmentMode is 0 or below.
            if (activityIndex < todaysActivityIDs.Count)
            {
                if (MCP.userInfo.memberProfile.equipmentMode > 0)
                SelectExercise(todaysActivityIDs[activityIndex]);
                else
                {
                    SelectExercise(todaysActivityAltIDs[activityIndex]);
                }
            }
            // If the rating canvas is still visible, RatingsToEndTransition runs and may switch to
            // the Overview state, depending on the parity of the exercise count.
            if (ratingCanvasObj.activeInHierarchy)
            {
                StartCoroutine(RatingsToEndTransition());
            }
        }

        
    }

    private void RetryAddXPToProfile(float xpToAdd, System.Action success)
    {
        CreateWaitingPopup(false);
        AddXPToProfileFailed(0, xpToAdd, success);
    }

    /// <summary>
    /// Same retry pattern, carrying xpToAdd through every attempt and into the error popup's retry.
    /// </summary>
    private void AddXPToProfileFailed(int _retryNumber, float xpToAdd, System.Action success)
    {
        if (_retryNumber > 3)
        {
            waitingPopup.gameObject.SetActive(false);
            MCP.CreateErrorPopup(RetryAddXPToProfile, xpToAdd, success, sidebarCanvas);
            return;
        }
        StartCoroutine(MCP.AddXPToProfile(success, AddXPToProfileFailed, xpToAdd, _retryNumber));
    }
    #endregion

    #region Get Experience Data with Retry
    /// <summary>
    /// A count of 2 cancels the "sessions1" reminder. A count of 4 cancels "sessions2" unless the
    /// user is on maintenance. Any other count, such as 6 or 4 on maintenance, goes straight to the
    /// scene change. Both cancel calls also use the scene change as their success callback.
    /// </summary>
    private void GetExperienceDataSuccess()
    {
        waitingPopup.gameObject.SetActive(false);
        int exerciseCount = MCP.userInfo.memberProfile.todaysExerciseCount;
        if (exerciseCount == 2)
        {
            CreateWaitingPopup(false);
            StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(ChangeSceneCancelReminderNotificationWithSessionModeSuccess, CancelReminderNotificationsWithSessionModeFailed, "sessions1"));
        }
        else if (exerciseCount == 4 && !SolriVioUtility.IsUserOnMaintenance())
        {
            CreateWaitingPopup(false);
            StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(ChangeSceneCancelReminderNotificationWithSessionModeSuccess, CancelReminderNotificationsWithSessionModeFailed, "sessions2"));
        }
        else
        {
            ChangeSceneCancelReminderNotificationWithSessionModeSuccess();
        }
    }

    /// <summary>
    /// Applies the same lock check as AddXPToProfileSuccess and returns home if the session is
    /// locked. Otherwise it marks WeeklyCommitmentScreen.fromSessions and loads the weekly
    /// commitment scene. Both paths hide the avatar and environments first.
    /// </summary>
    private void ChangeSceneCancelReminderNotificationWithSessionModeSuccess(string sessionsMode = "")
    {
        waitingPopup.gameObject.SetActive(false);

        if (MCP.ratingHurtStrikesInfo.lock_status != 0)
        {
            HomeScreen.lockedOutFromSessionsHurt = true;

            if (AvatarController.Instance.currentAvatar != null)
            {
                if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
                {
                    AvatarController.Instance.gameObject.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                }
            }

            PersonalisationManager.TurnOffAllEnvironments(environments);
            StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false));
            return;
        }

        WeeklyCommitmentScreen.fromSessions = true;
        if (AvatarController.Instance.currentAvatar != null)
        {
            if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
            {
                AvatarController.Instance.gameObject.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
            }
        }

        PersonalisationManager.TurnOffAllEnvironments(environments);
        StartCoroutine(SolriVioUtility.LoadMenu("WeeklyCommitment_Screen", false));
    }

    public void RetryGetExperienceDataAfterSession(float experienceRewarded, System.Action success)
    {
        CreateWaitingPopup(false);
        GetExperienceDataAfterSessionFailed(0, experienceRewarded, success);
    }

    /// <summary>
    /// Same retry pattern. The error popup leads back to RetryGetExperienceDataAfterSession with
    /// the same reward amount.
    /// </summary>
    public void GetExperienceDataAfterSessionFailed(int _retryNumber, float experienceRewarded, System.Action success)
    {
        if (_retryNumber > 3)
        {
            waitingPopup.gameObject.SetActive(false);
            MCP.CreateErrorPopup(RetryGetExperienceDataAfterSession, experienceRewarded, success, sidebarCanvas);
            return;
        }
        StartCoroutine(MCP.GetExperienceData(success, GetExperienceDataAfterSessionFailed, experienceRewarded, _retryNumber));
    }
    #endregion

    /// <summary>
    /// Passes the current firstMT to EndMTTutorial. The overload below clears firstMT first when
    /// forceSkip is true, so EndMTTutorial then receives false.
    /// </summary>
    public void StopMentalTaskTutorial()
    {
        EndMTTutorial(firstMT);
    }
    public void StopMentalTaskTutorial(bool forceSkip)
    {
        if (forceSkip)
        {
            firstMT = false;
        }
        StopMentalTaskTutorial();
    }

    /// <summary>
    /// Sets timeScale to 0 while the leave confirmation is shown. This also pauses any coroutine
    /// waiting on WaitForSeconds, which uses scaled time. LeaveSessions sets it back to 1.
    /// </summary>
    public void Back()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
        leavingSessionsCanvas.SetActive(true);
        pauseCanvas.SetActive(false);
        Time.timeScale = 0;
        return;
    }

    /// <summary>
    /// Hides the avatar model and environments before loading HomeScreen. It does not change
    /// Time.timeScale.
    /// </summary>
    public void ReturnToHome()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
        if(AvatarController.Instance.currentAvatar != null)
        {
            if(AvatarController.Instance.GetCurrentAvatarIndex() != 0)
            {
                AvatarController.Instance.gameObject.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
            }
        }

        PersonalisationManager.TurnOffAllEnvironments(environments);
        StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false));
    }

    public void LeaveSessions()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
        MCP.Log("LeaveSessions called", 1);
        // Time is resumed before ChangeState(Exit), so the exit runs at normal speed after a pause
        // from Back.
        Time.timeScale = 1;
        leavingThroughPopup = true;
        leavingSessionsCanvas.SetActive(false);
        pauseCanvas.SetActive(false);
        pauseActivated = false;
        ChangeState(InternalState.Exit);
        return;
    }


    /// <summary>
    /// Flips the music flag and updates the button sprite. It fades the session music over 1 second
    /// from 0 up to SESSIONS_MUSIC_VOLUME, or from that volume down to 0, and stores the setting as
    /// 1 or 0.
    /// </summary>
    public void ToggleMusic()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);

        musicInSessions = !musicInSessions;
        musicButtonImage.sprite = (musicInSessions == true) ? unmuteMusicSprite : muteMusicSprite;

        if (musicInSessions)
        {
            SoundManager.Instance.FadeSessionMusic(0f, SoundManager.SESSIONS_MUSIC_VOLUME, 1f);
        }
        else
        {
            SoundManager.Instance.FadeSessionMusic(SoundManager.SESSIONS_MUSIC_VOLUME, 0f, 1f);
        }

        SoundManager.Instance.SetActivityMusicEnabled(musicInSessions);

        PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_IN_SESSIONS), (musicInSessions ? 1 : 0));
        PlayerPrefs.Save();

    }


    public void TogglePrompts()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1, 1);
        // Prompts are only stopped when the flag is still true, which means they are being
        // switched off.
        if (useExerciseSessionPrompts)
        {
            StopPrompts();
        }
        useExerciseSessionPrompts = !useExerciseSessionPrompts;
        promptsAudioButtonImage.sprite = (useExerciseSessionPrompts == true) ? unmutePromptsAudioSprite : mutePromptsAudioSprite;
        PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PROMPTS_IN_SESSIONS), (useExerciseSessionPrompts ? 1 : 0));
        PlayerPrefs.Save();


    }
    /// <summary>
    /// On first run, the key is missing, so prompts are stored as 1 (on). Any stored value other
    /// than 1 is read as off.
    /// </summary>
    public void CheckPromptsSetting()
    {
        if (!PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PROMPTS_IN_SESSIONS)))
        {
            PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PROMPTS_IN_SESSIONS), 1);
            PlayerPrefs.Save();
        }
        useExerciseSessionPrompts = PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PROMPTS_IN_SESSIONS)) == 1 ? true : false;
    }

    /// <summary>
    /// Holds activeLerps above zero while it runs, so exit transitions that wait on the counter
    /// cannot start their reset before this one finishes.
    /// </summary>
    IEnumerator StartupToOverviewTransition()
    {
        activeLerps++;
        overviewBG.SetActive(true);
        overviewMiddlePanel.SetActive(true);
        overviewTextPanel.SetActive(true);
        RectTransform overviewRectTransform = overviewBG.GetComponent<RectTransform>();
        RectTransform textRectTransform = overviewTextPanel.GetComponent<RectTransform>();
        RectTransform middleRectTransform = overviewMiddlePanel.GetComponent<RectTransform>();
        // The background and text panels start two screen widths to the right and the middle panel
        // two widths to the left. For example, at a width of 1080 the offset is 2160 local units.
        overviewRectTransform.localPosition = new Vector3((overviewMainPos.x + (Screen.width * 2)), overviewMainPos.y, overviewMainPos.z);
        textRectTransform.localPosition = new Vector3((overviewTextPos.x + (Screen.width * 2)), overviewTextPos.y, overviewTextPos.z);
        middleRectTransform.localPosition = new Vector3((overviewMiddlePos.x - (Screen.width * 2)), overviewMiddlePos.y, overviewMiddlePos.z);
        yield return new WaitForSeconds(0.2f);

        // The slides are staggered: the background starts after 0.2 seconds, the middle panel 1
        // second later and the text 0.2 seconds after that.
        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(overviewBG, overviewRectTransform.localPosition, overviewMainPos));
        yield return new WaitForSeconds(1.0f);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(overviewMiddlePanel, middleRectTransform.localPosition, overviewMiddlePos));
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(overviewTextPanel, textRectTransform.localPosition, overviewTextPos));
        overviewCanvas.transform.Find("ActivityIDText").gameObject.SetActive(true);

        activeLerps--;
    }

    IEnumerator OverviewToMentalTaskScreen()
    {
        yield return new WaitForEndOfFrame();

        // Transform.Find returns null for a missing child, so a renamed panel would throw here on
        // .gameObject.
        GameObject textPanel = overviewCanvas.transform.Find("TextPanel").gameObject;
        GameObject middlePanel = overviewCanvas.transform.Find("MiddlePanel").gameObject;
        RectTransform textRectTransform = textPanel.GetComponent<RectTransform>();
        RectTransform middleRectTransform = middlePanel.GetComponent<RectTransform>();
        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(middlePanel, middleRectTransform.localPosition, new Vector3(overviewMiddlePos.x - (Screen.width * 2), overviewMiddlePos.y, overviewMiddlePos.z)));
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(textPanel, textRectTransform.localPosition, new Vector3(overviewTextPos.x + (Screen.width * 2), overviewTextPos.y, overviewTextPos.z)));
        yield return new WaitForSeconds(0.5f);

        // Waits until every counted slide has ended before snapping both panels back to their
        // resting positions and choosing the next state.
        while (activeLerps > 0)
        {
            yield return null;
        }
        textRectTransform.localPosition = overviewTextPos;
        middleRectTransform.localPosition = overviewMiddlePos;

        // The tutorial state is used while firstMT is true; otherwise the regular mental task
        // state is entered.
        if (firstMT)
        {
            ChangeState(InternalState.MentalTaskTutorial);
        }
        else
        {
            ChangeState(InternalState.MentalTask);
        }
    }

    IEnumerator MentalTaskToActivityTransition()
    {
        // This local overviewBG hides the field of the same name, so only the mental task canvas's
        // own background is reset below.
        GameObject overviewBG = mentalTaskCanvas.transform.Find("OverviewBG").gameObject;
        GameObject textPanel = mentalTaskCanvas.transform.Find("TextPanel").gameObject;
        GameObject middlePanel = mentalTaskCanvas.transform.Find("MiddlePanel").gameObject;
        RectTransform overviewRectTransform = overviewBG.GetComponent<RectTransform>();
        RectTransform textRectTransform = textPanel.GetComponent<RectTransform>();
        RectTransform middleRectTransform = middlePanel.GetComponent<RectTransform>();
        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(middlePanel, middleRectTransform.localPosition, new Vector3(overviewMiddlePos.x - (Screen.width * 2), overviewMiddlePos.y, overviewMiddlePos.z)));
        // Swaps the avatars over 0.75 seconds in parallel with the panels sliding out.
        StartCoroutine(SwapAvatars(false, 0.75f));
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(textPanel, textRectTransform.localPosition, new Vector3(overviewTextPos.x + (Screen.width * 2), overviewTextPos.y, overviewTextPos.z)));
        yield return new WaitForSeconds(0.5f);

        while (activeLerps > 0)
        {
            yield return null;
        }
        SetInstructionsParent();

        overviewRectTransform.localPosition = overviewMainPos;
        textRectTransform.localPosition = overviewTextPos;
        middleRectTransform.localPosition = overviewMiddlePos;
        ChangeState(InternalState.Activity);
        // After the state change, speech is stopped and timerFinished is set.
        SoundManager.Instance.StopSpeech();
        timerFinished = true;
    }

    IEnumerator OverviewToActivityTransition()
    {
        // GameObject.Find searches the whole scene and only returns active objects, so the panels
        // found depend on which canvases are active at that moment.
        GameObject overviewBG = GameObject.Find("OverviewBG");
        GameObject textPanel = GameObject.Find("TextPanel");
        GameObject middlePanel = GameObject.Find("MiddlePanel");
        RectTransform overviewRectTransform = overviewBG.GetComponent<RectTransform>();
        RectTransform textRectTransform = textPanel.GetComponent<RectTransform>();
        RectTransform middleRectTransform = middlePanel.GetComponent<RectTransform>();
        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(middlePanel, middleRectTransform.localPosition, new Vector3(overviewMiddlePos.x - (Screen.width * 2), overviewMiddlePos.y, overviewMiddlePos.z)));
        StartCoroutine(SwapAvatars(false, 0.75f));
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(textPanel, textRectTransform.localPosition, new Vector3(overviewTextPos.x + (Screen.width * 2), overviewTextPos.y, overviewTextPos.z)));
        yield return new WaitForSeconds(0.5f);

        while (activeLerps > 0)
        {
            yield return null;
        }
        SetInstructionsParent();

        overviewRectTransform.localPosition = overviewMainPos;
        textRectTransform.localPosition = overviewTextPos;
        middleRectTransform.localPosition = overviewMiddlePos;
        ChangeState(InternalState.Activity);

        timerFinished = true;
    }
    /// <summary>
    /// Hides the scroll and timer panels for one frame while all three panels are moved off-screen.
    /// It then slides them back in, staggered by 0.2 seconds, and starts the animation 0.9 seconds
    /// after the frame wait.
    /// </summary>
    IEnumerator ActivityStartTransition()
    {
        GameObject scrollPanel = GameObject.Find("TextPanel").transform.Find("MainInstruction").Find("Scroll View").gameObject;
        GameObject timerPanel = GameObject.Find("TextPanel").transform.Find("MainInstruction").Find("TimerControl").gameObject;
        GameObject mainPanel = GameObject.Find("MainDisplayElements");

        scrollPanel.SetActive(false);
        timerPanel.SetActive(false);
        yield return new WaitForEndOfFrame();

        RectTransform scrollRectTransform = scrollPanel.GetComponent<RectTransform>();
        RectTransform timerRectTransform = timerPanel.GetComponent<RectTransform>();
        RectTransform mainRectTransform = mainPanel.GetComponent<RectTransform>();
        // Offsets are relative to current positions. For example, a main panel at x=0 with a width
        // of 1080 jumps to -2160 and then slides back to 0.
        mainRectTransform.localPosition = new Vector3(mainRectTransform.localPosition.x - (Screen.width * 2), mainRectTransform.localPosition.y, mainRectTransform.localPosition.z);
        timerRectTransform.localPosition = new Vector3(timerRectTransform.localPosition.x + (Screen.width * 2), timerRectTransform.localPosition.y, timerRectTransform.localPosition.z);
        scrollRectTransform.localPosition = new Vector3(scrollRectTransform.localPosition.x + (Screen.width * 2), scrollRectTransform.localPosition.y, scrollRectTransform.localPosition.z);
        scrollPanel.SetActive(true);
        timerPanel.SetActive(true);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(mainPanel, mainRectTransform.localPosition, mainRectTransform.localPosition + new Vector3(Screen.width * 2, 0, 0)));
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(scrollPanel, scrollRectTransform.localPosition, scrollRectTransform.localPosition - new Vector3(Screen.width * 2, 0, 0)));
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(SmoothStepOblavanSessionsObjectPosition(timerPanel, timerRectTransform.localPosition, timerRectTransform.localPosition - new Vector3(Screen.width * 2, 0, 0)));
        yield return new WaitForSeconds(0.5f);

        PlayAnimation();
    }
    /// <summary>
    /// Hides the current animator's parent and slides the main panel left and the scroll and timer
    /// panels right. After 1 second, each panel is shifted two screen widths back the other way,
    /// which restores the start positions once the slides have ended.
    /// </summary>
    IEnumerator ActivityToRatingsTransition()
    {
        {
            currentAnimator.transform.parent.gameObject.SetActive(false);
            isActivityToRatingsTransitionActive = true;
            GameObject textPanel = GameObject.Find("TextPanel");
            // If TextPanel or MainInstruction is missing, the slides and the change to the Rate
            // state are skipped, but the flags below are still cleared.
            if (textPanel != null)
            {
                Transform mainInstruction = textPanel.transform.Find("MainInstruction");
                if (mainInstruction != null)
                {
                    GameObject scrollPanel = mainInstruction.Find("Scroll View").gameObject;
                    GameObject timerPanel = mainInstruction.Find("TimerControl").gameObject;
                    GameObject mainPanel = GameObject.Find("MainDisplayElements");
                    RectTransform scrollRectTransform = scrollPanel.GetComponent<RectTransform>();
                    RectTransform timerRectTransform = timerPanel.GetComponent<RectTransform>();
                    RectTransform mainRectTransform = mainPanel.GetComponent<RectTransform>();
                    StartCoroutine(SmoothStepOblavanSessionsObjectPosition(mainPanel, mainRectTransform.localPosition, new Vector3(mainRectTransform.localPosition.x - (Screen.width * 2), mainRectTransform.localPosition.y, mainRectTransform.localPosition.z)));
                    yield return new WaitForSeconds(0.2f);

                    StartCoroutine(SmoothStepOblavanSessionsObjectPosition(scrollPanel, scrollRectTransform.localPosition, new Vector3(scrollRectTransform.localPosition.x + (Screen.width * 2), scrollRectTransform.localPosition.y, scrollRectTransform.localPosition.z)));
                    yield return new WaitForSeconds(0.2f);

                    StartCoroutine(SmoothStepOblavanSessionsObjectPosition(timerPanel, timerRectTransform.localPosition, new Vector3(timerRectTransform.localPosition.x + (Screen.width * 2), timerRectTransform.localPosition.y, timerRectTransform.localPosition.z)));
                    yield return new WaitForSeconds(1);

                    scrollRectTransform.localPosition = scrollRectTransform.localPosition - new Vector3(Screen.width * 2, 0, 0);
                    timerRectTransform.localPosition = timerRectTransform.localPosition - new Vector3(Screen.width * 2, 0, 0);
                    mainRectTransform.localPosition = mainRectTransform.localPosition + new Vector3(Screen.width * 2, 0, 0);

                    ChangeState(InternalState.Rate);
                    // Sets activeLerps to 0 rather than decrementing it, clearing any count left
                    // behind by slides.
                    activeLerps = 0;
                }

            }

            isActivityToRatingsTransitionActive = false;
            // On every path, a pending next-instruction coroutine is stopped and
            // nextInstructionCalled is reset.
            if (nextInstructionCoroutine != null) { StopCoroutine(nextInstructionCoroutine); }
            nextInstructionCalled = false;
        }
    }

    IEnumerator RatingsStartTransition()
    {
        yield return null;
        // Waits one frame, then disables the rating Next button.
        ratingCanvasObj.transform.Find("RatingNextButton").gameObject.GetComponent<Button>().interactable = false;
    }

    IEnumerator RatingsToEndTransition()
    {
        yield return null;
        bool hasProfile = MCP.userInfo != null && MCP.userInfo.memberProfile != null;
        // (1 + count % 2) % 2 is 0 for an odd count and 1 for an even count. For example, 3 gives
        // (1 + 1) % 2 = 0 and switches to Overview, while 4 gives (1 + 0) % 2 = 1 and stays. A
        // missing profile gives 0.
        int experienceCountLeft = hasProfile ? (1 + MCP.userInfo.memberProfile.todaysExerciseCount % 2) % 2 : 0;
        if (experienceCountLeft == 0)
        {
            ChangeState(InternalState.Overview);
        }

        activeLerps = 0;
    }



}
