/*
 * Finishes an exercise session and drives it frame by frame. SaveRatings fills the shared
 * activityRating from the rating toggles, the day's schedule and session timestamps, then starts a
 * chain of MCP coroutines: ratings above 4 first update and then fetch the hurt-strike info; every
 * rating is then submitted, the last exercise day is recorded, the member profile is updated, and
 * experience is fetched or AddXPToProfileSuccess runs directly. Each request's failure handler
 * gets a retry number and gives up above 3, hiding the waiting popup and showing an error popup
 * whose retry callback starts again from 0. Update moves the internal state machine forward by
 * combining timer, audio and animator "finished" flags, and handles rounds, pausing, time scale
 * and prompts. LateUpdate shifts the beanbag meshes against the avatar's hips after animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Pool;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.Audio;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine.Rendering.PostProcessing;
using static MCP;

public partial class OblavanSessions : MonoBehaviour
{
    /// <summary>
    /// Called from the ratings screen; reads the toggles, fills every field of activityRating it
    /// can, shows a waiting popup and starts the first network request of the submission chain.
    /// </summary>
    public void SaveRatings()
    {
        // Update the UI
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        // Disabling the Next button stops a second press from starting another submission chain
        // while this one is still running.
        CloseUnableToPerformExerciseInfoPopup();
        ratingNextButton.interactable = false;

        // Update ActivityRating object with current rating
        activityRating.rating = GetRatingValueFromRatingToggles();
        // codeID is only overwritten when a V2 activity is loaded; otherwise activityRating keeps
        // whatever codeID it already held.
        if (currentActivityV2 != null)
        {
            activityRating.codeID = exerciseCodeV2;
        }
        // Session defaults to 1. It is raised to 2 below only when a member profile is present.
        activityRating.sessionNumber = 1;

        // If they already did one exercise today, set the session # for ratings to match that number
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
        {
            // A count of 0 or 1 keeps session 1; a count of 2 or more gives session 2.
            if (MCP.userInfo.memberProfile.todaysExerciseCount >= 2)
            {
                activityRating.sessionNumber = 2;
            }

            // activityIndex is capped at 1 because it is used below as a character index into the
            // day's schedule string; for example, an index of 3 becomes 1.
            if (activityIndex > 1)
            {
                activityIndex = 1;
            }

            // Picks the exercise letter for this activity from the day's schedule string, e.g. a
            // schedule entry "DS" with activityIndex 1 gives 'S'. A schedule string shorter than
            // activityIndex + 1 throws here.
            char currentExerciseForLevel = MCP.activitySchedule[day].ToCharArray()[activityIndex];
            int level = 0;
            // 'D' and 'S' choose their own level and level GUID; 'F' and any other character fall
            // back to the F level and GUID.
            switch (currentExerciseForLevel)
            {
                case 'D':
                    level = MCP.activityData.DLevel;
                    activityRating.exerciseLevelGUID = MCP.activityData.exerciseDLevelGUID;
                    break;
                case 'S':
                    level = MCP.activityData.SLevel;
                    activityRating.exerciseLevelGUID = MCP.activityData.exerciseSLevelGUID;
                    break;
                case 'F':
                default:
                    level = MCP.activityData.FLevel;
                    activityRating.exerciseLevelGUID = MCP.activityData.exerciseFLevelGUID;
                    break;
            }

            // Difficulty is always sent as 0; only the level comes from activityData.
            activityRating.difficulty = 0;
            activityRating.level = level;

            // timeStamp comes from sessionStartDateTime, while startDateTime below is formatted
            // from the separate startDateTime field.
            activityRating.timeStamp = sessionStartDateTime;

            // Save start time in format fit for LegacyGT
            activityRating.startDateTime = SolriVioUtility.SQLDateTime(startDateTime);

            // Add UTC timestamp for debug
            activityRating.startDateTime += " (" + SolriVioUtility.SQLDateTime(startDateTimeUTC) + ")";

            // Submission time is captured twice, from MCP.DateNow() and from UTC, so both can be
            // written into the same string like the start time.
            DateTime submissionDateTime = MCP.DateNow();
            DateTime submissionDateTimeUTC = DateTime.UtcNow;

            // Save submission time in format fit for LegacyGT
            activityRating.submissionDateTime = SolriVioUtility.SQLDateTime(submissionDateTime);

            // Add UTC timestamp for debug
            activityRating.submissionDateTime += " (" + SolriVioUtility.SQLDateTime(submissionDateTimeUTC) + ")";

            // The comment field carries a fixed build string followed by the device model in
            // parentheses.
            activityRating.comment = "1.49.002" + " (" + SystemInfo.deviceModel + ")";

            // The nested ternary reads as: first activity (index 0) uses useMTOnFirst, any other
            // index uses useMTOnSecond; true becomes 1 and false becomes 0.
            activityRating.oblavanBoostOn = activityIndex == 0 ? useMTOnFirst ? 1 : 0 : useMTOnSecond ? 1 : 0;
        }

        // Create Waiting Popup so the user knows what's going on
        CreateWaitingPopup(true);

        // The threshold is strict: a rating of 4.5 goes through the hurt-strike update and fetch
        // before submission, while 4.0 or lower is submitted straight away.
        if (activityRating.rating > 4.0f)
        {
            // Starts at retry number 0. On success UpdateRatingHurtStrikesInfoSuccess continues
            // the chain; on failure the failed handler reissues the request with the same code and
            // session.
            StartCoroutine(MCP.UpdateRatingHurtStrikesInfo(UpdateRatingHurtStrikesInfoSuccess, UpdateRatingHurtStrikesInfoFailed, activityRating.codeID, activityRating.sessionNumber, 0));
        }
        else
        {
            StartCoroutine(MCP.SubmitActivityRating(UpdateLastExerciseDaySubmitActivityRatingSuccess, SubmitActivityRatingFailed, activityRating, 0));
        }
    }

    /// <summary>
    /// Handler for the popup's proceed button: hides the avatar, switches off every environment and
    /// loads the HomeScreen menu.
    /// </summary>
    public void SubmittedAfterMidnightPopupProceed()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        // Avatar index 0 is left untouched; for any other avatar, the parent object of the first
        // grandchild's Animator is deactivated.
        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
        {
            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
        }

        PersonalisationManager.TurnOffAllEnvironments(environments);

        StartCoroutine((SolriVioUtility.LoadMenu("HomeScreen", false, false, true)));
    }

    /// <summary>
    /// Retry callback given to the error popup. It shows a waiting popup and goes through the
    /// failed handler with retry number 0, so the full retry budget is available again.
    /// </summary>
    public void RetrySubmitActivityRating(MCP.ActivityRating rating, Action success)
    {
        CreateWaitingPopup(true);
        SubmitActivityRatingFailed(0, rating, success);
    }

    /// <summary>
    /// Shared failure path for rating submission. It either reissues the request, passing on the
    /// retry number and the same success callback, or stops and shows an error popup.
    /// </summary>
    void SubmitActivityRatingFailed(int _retryNumber, MCP.ActivityRating rating, Action success)
    {
        // Numbers 0 to 3 retry; anything above 3 stops and offers a manual retry through the
        // popup.
        if (_retryNumber > 3)
        {
            // Disable net lib waiting popup
            waitingPopup.gameObject.SetActive(false);

            // Net lib should create a popup we can use here, pass in success
            MCP.CreateErrorPopup(RetrySubmitActivityRating, rating, success, sidebarCanvas);
        }
        else
        {
            // The success callback is passed through unchanged, so a retry continues the same
            // chain as the first attempt.
            StartCoroutine(MCP.SubmitActivityRating(success, SubmitActivityRatingFailed, rating, _retryNumber));
        }
    }

    /// <summary>
    /// After the hurt-strike update succeeds, the current waiting popup is hidden and a new one is
    /// created before the follow-up fetch.
    /// </summary>
    void UpdateRatingHurtStrikesInfoSuccess()
    {
        waitingPopup.gameObject.SetActive(false);
        CreateWaitingPopup(true);
        // Fetches the hurt-strike info that was just updated. Its success handler then does the
        // real rating submission.
        StartCoroutine(MCP.GetRatingHurtStrikesInfo(GetRatingHurtStrikesInfoSuccess, GetRatingHurtStrikesInfoFailed, 0));
    }

    /// <summary>
    /// Error-popup retry for the hurt-strike update; it restarts the retry count at 0 with the same
    /// exercise code, session and success callback.
    /// </summary>
    void RetryUpdateRatingHurtStrikesInfo(string exerciseCode, int sessionNumber, Action success)
    {
        CreateWaitingPopup(true);
        UpdateRatingHurtStrikesInfoFailed(0, exerciseCode, sessionNumber, success);
    }

    /// <summary>
    /// Same retry pattern as SubmitActivityRatingFailed: retry numbers up to 3 reissue the update,
    /// and higher numbers show the error popup.
    /// </summary>
    void UpdateRatingHurtStrikesInfoFailed(int _retryNumber, string exerciseCode, int sessionNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            // Disable net lib waiting popup
            waitingPopup.gameObject.SetActive(false);

            // Net lib should create a popup we can use here, pass in success
            MCP.CreateErrorPopup(RetryUpdateRatingHurtStrikesInfo, exerciseCode, sessionNumber, success, sidebarCanvas);
        }
        else
        {
            // Reissues the update with the retry number it was given. The exercise code and
            // session come from the arguments, not from activityRating.
            StartCoroutine(MCP.UpdateRatingHurtStrikesInfo(success, UpdateRatingHurtStrikesInfoFailed, exerciseCode, sessionNumber, _retryNumber));
        }
    }

    /// <summary>
    /// Last step of the above-4 path. It submits the shared activityRating, which joins the same
    /// success handler as the direct path.
    /// </summary>
    void GetRatingHurtStrikesInfoSuccess()
    {
        waitingPopup.gameObject.SetActive(false);
        CreateWaitingPopup(true);
        // Actually submit activity rating to database
        StartCoroutine(MCP.SubmitActivityRating(UpdateLastExerciseDaySubmitActivityRatingSuccess, SubmitActivityRatingFailed, activityRating, 0));
    }

    /// <summary>
    /// Error-popup retry for the hurt-strike fetch, starting again from retry number 0.
    /// </summary>
    void RetryGetRatingHurtStrikesInfo(Action success)
    {
        CreateWaitingPopup(true);
        GetRatingHurtStrikesInfoFailed(0, success);
    }

    /// <summary>
    /// Retry numbers up to 3 reissue the fetch; a higher number hides the waiting popup and shows
    /// the error popup.
    /// </summary>
    void GetRatingHurtStrikesInfoFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3)
        {
            // Disable net lib waiting popup
            waitingPopup.gameObject.SetActive(false);

            // Net lib should create a popup we can use here, pass in success
            MCP.CreateErrorPopup(RetryGetRatingHurtStrikesInfo, success, sidebarCanvas);
        }
        else
        {
            // The fetch takes no exercise arguments, so only the success callback and retry number
            // are carried forward.
            StartCoroutine(MCP.GetRatingHurtStrikesInfo(success, GetRatingHurtStrikesInfoFailed, _retryNumber));
        }
    }

    /// <summary>
    /// Runs once the rating is stored. It updates local state to reflect the finished session,
    /// swaps the environment and records the last exercise day.
    /// </summary>
    void UpdateLastExerciseDaySubmitActivityRatingSuccess()
    {
        waitingPopup.gameObject.SetActive(false);
        // Passes false here, while the rating requests passed true. The same argument is used for
        // every request after this point.
        CreateWaitingPopup(false);

        // Update client stored recent solrivio session date
        MCP.recentOblavanSessionDate = MCP.DateNow();

        // Also update client store data for showing a greyed out solrivio area on the calendar
        // We know they did a solrivio because we just submitted their rating
        MCP.userInfo.memberProfile.todaysExerciseCount++;

        // Set up the environment now, based on the new session count
        PersonalisationManager.ActivateNeededEnvironment(environments, MCP.appPersonalisationData, MCP.userInfo.memberProfile.todaysExerciseCount % 2 == 0 ? environmentIndex2 : environmentIndex1);

        // Records today, from MCP.DateNow(), as the last exercise day. Failures go through
        // UpdateLastExerciseDayFailed, which keeps this date for retries.
        StartCoroutine(MCP.UpdateLastExerciseDay(UpdateLastExerciseDaySuccess, UpdateLastExerciseDayFailed, MCP.DateNow(), 0));
    }
    /// <summary>
    /// Public because it also serves as the success callback handed through the last-exercise-day
    /// retry path.
    /// </summary>
    public void UpdateLastExerciseDaySuccess()
    {
        waitingPopup.gameObject.SetActive(false);
        CreateWaitingPopup(false);

        // The profile update is given no retry number, so its failures are handled by
        // UpdateMemberProfileFailed and not by the numbered retry pattern used above.
        StartCoroutine(MCP.UpdateMemberProfile(UpdateLastExerciseDayUpdateMemberProfileSuccess, UpdateMemberProfileFailed));
    }

    /// <summary>
    /// Final branch of the chain: with rewards enabled, the experience earned is requested; without
    /// them, the XP success step runs at once.
    /// </summary>
    void UpdateLastExerciseDayUpdateMemberProfileSuccess()
    {
        waitingPopup.gameObject.SetActive(false);

        // Should the app have rewards?
        if (SolriVioUtility.ShouldHaveRewardsFunctionality())
        {
            // A new waiting popup covers the experience request, because the previous one was
            // hidden at the start of this method.
            CreateWaitingPopup(false);
            StartCoroutine(MCP.GetExperienceAwardedForExercise(GetExperienceAwardedForExerciseSuccess, GetExperienceAwardedForExerciseFailed));
        }
        else // Immediately load HomeScreen
        {
            // Skipping the request and calling the success handler directly keeps a single path
            // onward from here.
            AddXPToProfileSuccess();
        }
    }

    /// <summary>
    /// Error-popup retry for the last-exercise-day update; it keeps the original date, so a retry
    /// after midnight still sends the session's day.
    /// </summary>
    public void RetryUpdateLastExerciseDay(DateTime date, Action success)
    {
        CreateWaitingPopup(false);
        UpdateLastExerciseDayFailed(0, date, success);
    }

    /// <summary>
    /// Retry numbers up to 3 reissue the update with the same date and success callback; higher
    /// numbers show the error popup.
    /// </summary>
    void UpdateLastExerciseDayFailed(int _retryNumber, DateTime date, Action success)
    {
        if (_retryNumber > 3)
        {
            // Disable net lib waiting popup
            waitingPopup.gameObject.SetActive(false);

            // Net lib should create a popup we can use here, pass in success
            MCP.CreateErrorPopup(RetryUpdateLastExerciseDay, date, success, sidebarCanvas);
        }
        else
        {
            // The date argument, not a fresh DateNow(), is passed on each retry.
            StartCoroutine(MCP.UpdateLastExerciseDay(success, UpdateLastExerciseDayFailed, date, _retryNumber));
        }
    }

    /// <summary>
    /// Only changes state. Update then sees the Exit state, sets isHomeScreenLoading once, and
    /// loads HomeScreen only when leavingThroughPopup is set.
    /// </summary>
    public void Exit()
    {
        ChangeState(InternalState.Exit);
    }

    /// <summary>
    /// Started from Update once every finished flag is true. It waits half a second, scaled by
    /// Time.timeScale because WaitForSeconds uses scaled time, then replaces any running
    /// NextInstruction coroutine with a new one.
    /// </summary>
    IEnumerator AllFinished()
    {
        yield return new WaitForSeconds(0.5f);
        // Clearing coroutineStarted lets Update start AllFinished again for the next instruction;
        // until now the flag blocks repeated starts.
        coroutineStarted = false;
        if (nextInstructionCoroutine != null)
        {
            // Stops the previous NextInstruction coroutine so two of them never advance the
            // instruction at the same time.
            StopCoroutine(nextInstructionCoroutine);
        }
        nextInstructionCalled = false;
        nextInstructionCoroutine = StartCoroutine(NextInstruction());
    }

    /// <summary>
    /// LateUpdate runs after the Animator has written this frame's pose, so the beanbag offsets
    /// applied here sit on top of the animated positions.
    /// </summary>
    void LateUpdate()
    {
        if (currentAnimator != null && currentAnimator.isActiveAndEnabled)
        {
            // Rig specific bean bag root height correction
            var originalDefaultRig = GameObject.Find("AvatarController").transform.GetChild(0).Find("Female01_Rig").Find("Female01:Meshes_GRP");

            // Correction is applied only while the animator's standing-correction bool is set.
            if (currentAnimator.GetBool(beanBagRootStandingCorrect))
            {
                Transform beanbag1Mesh = null;
                Transform beanbag2Mesh = null;
                Transform hips = null;

                // Avatars at index 8 or above use the CC_Base rig layout and correct along z;
                // lower indices use the Bind_Hips layout and correct along y.
                if (AvatarController.Instance.GetCurrentAvatarIndex() >= 8)
                {
                    originalDefaultRig = GameObject.Find("AvatarController").transform.GetChild(0).Find("Female01_Rig");
                    beanbag1Mesh = originalDefaultRig.Find("Beanbag1").Find("Female01_Mesh_Beanbag1");
                    beanbag2Mesh = originalDefaultRig.Find("Beanbag2").Find("Female01_Mesh_Beanbag2");
                    hips = GameObject.Find("AvatarController").transform.GetChild(0).Find("Female01_Rig").Find("CC_Base_BoneRoot").Find("CC_Base_Hip");
                    // Worked z example: beanbag z 1.0, hips z 0.1, corrector 0.3 gives 1.0 - (0.3
                    // - 0.1) = 0.8. x and y simply gain the hips offset. A missing mesh is
                    // skipped, but hips is not checked.
                    if (beanbag1Mesh != null)
                        beanbag1Mesh.localPosition = new Vector3(beanbag1Mesh.localPosition.x + hips.localPosition.x,
                            beanbag1Mesh.localPosition.y + hips.localPosition.y,
                            beanbag1Mesh.localPosition.z - (BeanBagRootHeightCorrectorSetter.rootHeightCorrectorValueNewAvatar - hips.localPosition.z));

                    // Second beanbag gets the same formula as the first.
                    if (beanbag2Mesh != null)
                        beanbag2Mesh.localPosition = new Vector3(beanbag2Mesh.localPosition.x + hips.localPosition.x,
                            beanbag2Mesh.localPosition.y + hips.localPosition.y,
                            beanbag2Mesh.localPosition.z - (BeanBagRootHeightCorrectorSetter.rootHeightCorrectorValueNewAvatar - hips.localPosition.z));
                }
                else
                {
                    // Here the meshes are looked up under the Meshes_GRP node found above, not
                    // under the rig root.
                    beanbag1Mesh = originalDefaultRig.Find("Female01:Mesh_Beanbag1");
                    beanbag2Mesh = originalDefaultRig.Find("Female01:Mesh_Beanbag2");
                    hips = GameObject.Find("AvatarController").transform.GetChild(0).Find("Female01_Rig").Find("Female01:Bind_Hips");
                    // Worked y example: beanbag y 0.5, hips y 0.2, corrector 0.4 gives 0.5 - (0.4
                    // - 0.2) = 0.3. x and z gain the hips offset.
                    if (beanbag1Mesh != null)
                        beanbag1Mesh.localPosition = new Vector3(beanbag1Mesh.localPosition.x + hips.localPosition.x,
                            beanbag1Mesh.localPosition.y - (BeanBagRootHeightCorrectorSetter.rootHeightCorrectorValue
                            - hips.localPosition.y),
                            beanbag1Mesh.localPosition.z + hips.localPosition.z);

                    // Same y correction for the second beanbag.
                    if (beanbag2Mesh != null)
                        beanbag2Mesh.localPosition = new Vector3(beanbag2Mesh.localPosition.x + hips.transform.localPosition.x,
                            beanbag2Mesh.localPosition.y - (BeanBagRootHeightCorrectorSetter.rootHeightCorrectorValue
                            - hips.localPosition.y),
                            beanbag2Mesh.localPosition.z + hips.localPosition.z);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame driver. The skybox, poster button, stop button, halfway prompts and debug buttons
    /// update every frame; everything else waits for startFinished.
    /// </summary>
    void Update()
    {
        // The skybox is processed even before startFinished.
        PersonalisationManager.ProcessSkyboxOnCamera(mainCam, environments);

        if (startFinished)
        {
            // Tester mode 1 skips this. A clip that is neither playing nor paused is treated as
            // finished, which enables and pulses the start button once.
            if (isPlayingOnboardingAudio && MCP.exerciseTester != 1)
            {
                if (!SoundManager.Instance.IsSoundPlaying(onboardingSessionsAudio) && !SoundManager.Instance.IsSoundPaused(onboardingSessionsAudio))
                {
                    SoundManager.Instance.StopSound(onboardingSessionsAudio);
                    isPlayingOnboardingAudio = false;
                    overviewStartButton.interactable = true;
                    overviewStartButton.gameObject.AddComponent<PulseUIElement>();
                }
            }

            // Update audio
            if (instructionAudio != null && instructionAudio.Count > 0 && currentActivityMaster < groupInstructions.Count)
            {
                // The index wraps with modulo, e.g. 5 audio entries and currentActivityMaster 7
                // gives entry 2. A null entry logs a warning and re-shows the popup on every frame
                // it stays null.
                if (instructionAudio[currentActivityMaster % instructionAudio.Count] == null)
                {
                    Debug.LogWarning("instructionAudio[" + currentActivityMaster + "] is NULL!");

                    if (audioWarningPopup != null)
                    {
                        Debug.LogWarning("Showing audio warning popup");
                        audioWarningPopup.SetActive(true);
                        SoundManager.Instance.PlaySound(SoundManager.pop, "sfx");
                    }
                }
                else
                {
                    // The audio entry needs this per-frame Update call to advance.
                    instructionAudio[currentActivityMaster % instructionAudio.Count].Update();
                }
            }

            // parking mt1 data update here
            if (internalState == InternalState.Overview)
            {
                // In Overview, the mental-task description and icons follow the flag for the
                // current activity: first activity uses useMTOnFirst, later ones useMTOnSecond.
                if (activityIndex == 0)
                {
                    if (useMTOnFirst)
                    {
                        mtDesc.text = MCP.Text("sessions_dynamic_overview_instruction08_text01");
                        mtParent.color = GetMTIconColor();
                        mentalTasksActivityIconObj.SetActive(true);
                        mentalTasksRatingIconObj.SetActive(false);
                    }
                    else
                    {
                        // Without mental tasks, both icons are hidden; only the text differs from
                        // the enabled case.
                        mtDesc.text = MCP.Text("sessions_dynamic_overview_instruction08_text02");
                        mtParent.color = GetMTIconColor();
                        mentalTasksActivityIconObj.SetActive(false);
                        mentalTasksRatingIconObj.SetActive(false);
                    }
                }
                else
                {
                    // Second activity: the same two layouts, chosen by useMTOnSecond.
                    if (useMTOnSecond)
                    {
                        mtDesc.text = MCP.Text("sessions_dynamic_overview_instruction08_text01");
                        mtParent.color = GetMTIconColor();
                        mentalTasksActivityIconObj.SetActive(true);
                        mentalTasksRatingIconObj.SetActive(false);
                    }
                    else
                    {
                        mtDesc.text = MCP.Text("sessions_dynamic_overview_instruction08_text02");
                        mtParent.color = GetMTIconColor();
                        mentalTasksActivityIconObj.SetActive(false);
                        mentalTasksRatingIconObj.SetActive(false);
                    }
                }
            }

            // Code below is for tooltip on ratings page
            if (internalState == InternalState.Rate)
            {
                // Any left click or touch while the tooltip is visible dismisses it.
                if (ratingsTooltip.activeInHierarchy)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        ResetRatingsTooltip();
                    }
                }
            }

            // Only in the Activity state, and only once the animator is initialised.
            if (internalState == InternalState.Activity)
            {
                if (currentAnimator != null && currentAnimator.isInitialized)
                {
                    // Components are updated before the beep logic so the animator parameters are
                    // current this frame.
                    ProcessActivityV2Components();

                    // Groups with reps-and-seconds beep. During teaching the beeps come from a
                    // local timer; after teaching, each beep the timer script reports is forwarded
                    // to the animator.
                    if (groupInstructions[currentActivityMaster].hasRepsec)
                    {
                        if (isTeachingPhase)
                        {
                            // General beeping variables
                            teachingIntervalBeepTimer += Time.deltaTime;

                            // Just in case, make sure that the interval time isn't more than 5 seconds
                            float beepInterval = currentActivityV2.beepIntervals[currentActivityMaster];
                            // Caps the interval, e.g. a configured 7 s becomes 5 s, so a beep
                            // fires once the accumulated time passes 5 s and the timer restarts
                            // from 0.
                            if (beepInterval > 5)
                            {
                                beepInterval = 5;
                            }

                            // If timer hits time, trigger the beep and reset timer
                            if (teachingIntervalBeepTimer > beepInterval)
                            {
                                teachingIntervalBeepTimer = 0;
                                currentAnimator.SetTrigger(intervalBeepParam);
                            }

                        }
                        else
                        {
                            // Play intervalBeep Sound
                            if (timerScript.playedIntervalBeep)
                            {
                                // The flag is cleared here, so each beep from the timer script
                                // triggers the animator only once.
                                timerScript.playedIntervalBeep = false;
                                currentAnimator.SetTrigger(intervalBeepParam);
                                currentAnimator.SetTrigger(animFinishedParam);
                            }
                        }
                    }
                }
            }

            // The timer button cannot be pressed during the teaching phase.
            timerObj.GetComponent<Button>().interactable = !isTeachingPhase;

            if (internalState == InternalState.Activity)
            {
                UpdateRepeatsText();

                // Teaching only: once the animation has finished, is not exiting and no transition
                // is running, teaching time adds up. Go fires a single time after
                // teachingGoInterval, and timerFinished becomes true after minTeachingInterval.
                if (isTeachingPhase && currentAnimator != null && currentAnimator.isInitialized)
                {
                    if (!currentAnimator.GetBool(exitParam) && currentAnimator.GetBool(animFinishedParam))
                    {
                        if (currentAnimator.GetAnimatorTransitionInfo(0).normalizedTime == 0.0f)
                        {
                            // 0 means no condition is currently transitioning.
                            this.minTeachingTimer += Time.deltaTime;
                            // teachingGoFlagged stops Go from firing every frame after the
                            // interval passes.
                            if (!teachingGoFlagged && this.minTeachingTimer > this.teachingGoInterval)
                            {
                                teachingGoFlagged = true;
                                currentAnimator.SetTrigger(goParam);
                                currentAnimator.ResetTrigger(exitParam);
                                currentAnimator.SetBool(intervalBeepParam, false);
                                // ResetAnimFinished is started with goParam after Go is triggered.
                                StartCoroutine(ResetAnimFinished(goParam));
                            }

                            timerFinished = (this.minTeachingTimer > this.minTeachingInterval);
                        }
                    }
                    // During teaching the ready text becomes a skip prompt.
                    timerScript.SetReadyTextToSkip();
                }
                else
                {
                    // Start -> when Timer Fires -> 
                    if (timerScript.TimerResponse())
                    {
                        // Outside teaching, timerFinished is only set true here, never cleared; it
                        // is reset to false only by the skip branch below.
                        this.timerFinished = true;
                    }
                    // The start button shows the play sprite whenever it is outside teaching.
                    startTimerButton.sprite = playSprite;
                }

                //Paused
                if (timerScript.CheckIfButtonHasBeenPaused() && !pauseActivated)
                {
                    // pauseActivated makes the pause run once per pause from the timer button.
                    PauseSessions();
                    pauseActivated = true;
                }

                // Audio counts as finished by default, so a clip that is missing or not yet loaded
                // never holds the instruction back.
                audioFinished = true;

                if (instructionAudio != null && instructionAudio.Count > 0)
                {
                    // Same wrapped index as the audio update above.
                    int index = currentActivityMaster % instructionAudio.Count;

                    // This condition may not trigger immediately, but the
                    // instruction audio loads asynchoronously. Once it starts
                    // loading, we start checking that audio for completion.
                    if (instructionAudio[index].clips != null && instructionAudio[index].loaded)
                    {
                        // Once loaded, audio is finished exactly when it is no longer playing.
                        audioFinished = !instructionAudio[currentActivityMaster % instructionAudio.Count].isPlaying;
                    }
                }

                // if animator is not null (therefore not a reps only instruction)
                if (currentAnimator != null && currentAnimator.gameObject.activeInHierarchy)
                {
                    // An animator that is not initialised counts as finished.
                    if (currentAnimator.isInitialized)
                    {
                        animFinished = currentAnimator.GetBool(animFinishedParam);
                    }
                    else
                    {
                        // No wait on animation in this case.
                        animFinished = true;
                    }
                }
                else
                {
                    // A missing or inactive animator means a reps-only instruction, so animation
                    // never blocks.
                    animFinished = true;
                }

                // If we are skipping and in teaching stage then we know that we are near the end of teaching. Speed up the end of this.
                if (isSkipping && isTeachingPhase)
                {
                    // Doubling time scale speeds up the end of teaching while skipping; the later
                    // scale-restore step only acts when timeScale is 0, so it leaves this 2 in
                    // place.
                    if (currentAnimator.GetBool(exitParam))
                    {
                        Time.timeScale = 2;
                    }
                }

                // If there aren't any rests periods then set time scale back to normal when skipping to end
                if (!groupInstructions[currentActivityMaster].hasRest && !isTeachingPhase && isSkipping)
                {
                    // A group without rest ends the skip: time scale goes back to debug or normal
                    // speed, and timerFinished is cleared.
                    if (MCP.isDebug)
                    {
                        Time.timeScale = debugTimeScale;
                    }
                    else
                    {
                        Time.timeScale = 1;
                    }

                    isSkipping = false;
                    timerFinished = false;
                }

                // Debug-only indicators: green means the flag is finished. Tester mode 1 hides the
                // three flags.
                if (MCP.isDebug)
                {
                    // Update debug flags
                    if (MCP.exerciseTester == 1)
                    {
                        debugTimerFlag.gameObject.SetActive(false);
                        debugAudioFlag.gameObject.SetActive(false);
                        debugAnimFlag.gameObject.SetActive(false);
                    }
                    else
                    {
                        debugTimerFlag.color = timerFinished == true ? Color.green : Color.red;
                        debugAudioFlag.color = audioFinished == true ? Color.green : Color.red;
                        debugAnimFlag.color = animFinished == true ? Color.green : Color.red;
                    }
                    // Example: currentActivityMaster 0 with 5 groups gives "GROUP 1/4", followed
                    // by REST, TEACHING or DOING outside tester mode 1.
                    string debugGroupFlagText = "GROUP " + (currentActivityMaster + 1) + "/" + (groupInstructions.Count - 1);
                    if (MCP.exerciseTester != 1)
                    {
                        if (groupInstructions[currentActivityMaster].hasRest)
                        {
                            debugGroupFlagText += ", REST";
                        }
                        else if (isTeachingPhase)
                        {
                            debugGroupFlagText += ", TEACHING";
                        }
                        else
                        {
                            debugGroupFlagText += ", DOING";
                        }
                    }
                    debugGroupFlag.text = debugGroupFlagText;
                }

                // All three finished flags must be true, and no advance may already be pending or
                // in a ratings transition. coroutineStarted then blocks this until AllFinished
                // clears it.
                if (timerFinished && audioFinished && animFinished && !coroutineStarted && !nextInstructionCalled && !isActivityToRatingsTransitionActive)
                {
                    // Have the different variables changed status to finished?
                    coroutineStarted = true;

                    // Checked again before starting, which leaves AllFinished as the only
                    // coroutine that starts NextInstruction from this branch.
                    if (!nextInstructionCalled)
                        StartCoroutine(AllFinished());
                }
            }

            // Refreshes the activity ID text whenever a V2 activity is loaded, in any state.
            if (currentActivityV2 != null)
            {
                UpdateActivityIDText();
            }

            // Once MCP stops transmitting, the first frame with isInit set requests a one-time
            // build of the instruction text.
            if (!MCP.isTransmitting && isInit)
            {
                setInstructions = true;
                isInit = false;
            }

            // Null groups are rebuilt by splitting the instructions.
            if (groupInstructions == null)
            {
                SplitInstructions();
            }

            // Set instruction numbers
            if (instructionNumberText != null)
            {
                // Both TextMeshPro and legacy Text components are updated if present; the number
                // shown is one-based.
                if (instructionNumberText.GetComponent<TextMeshProUGUI>() != null)
                {
                    instructionNumberText.GetComponent<TextMeshProUGUI>().text = (currentActivityMaster + 1).ToString();
                }

                if (instructionNumberText.GetComponent<Text>() != null)
                {
                    instructionNumberText.GetComponent<Text>().text = (currentActivityMaster + 1).ToString();
                }
            }

            // The flag is cleared first, so the text is rebuilt only once per request.
            if (setInstructions == true)
            {
                setInstructions = false;
                CleanUpActivityText();
                CreateActivityText(groupInstructions);
            }

            // && binds tighter than ||: Overview is entered either when tester mode is 0 and the
            // schedule has arrived, or at any time in tester mode 1, always after transmission
            // ends.
            if (internalState == InternalState.Init && !MCP.isTransmitting)
            {
                if (MCP.exerciseTester == 0 && MCP.gotActivitySchedule || MCP.exerciseTester == 1)
                {
                    ChangeState(InternalState.Overview);
                }
            }

            // Activity over, load next scene
            // Active scene call to load next scene, after activity over stuff has finished (eg. Trophy, save data.)
            if (internalState == InternalState.Exit && !isHomeScreenLoading)
            {
                // Set before any loading so the Exit branch runs only once.
                isHomeScreenLoading = true;

                // Only a popup exit loads HomeScreen here.
                if (leavingThroughPopup)
                {
                    // Turn off exercise environment if one is active
                    if (currentAnimator != null)
                        currentAnimator.transform.parent.gameObject.SetActive(false);

                    // Same avatar hiding as the after-midnight proceed handler.
                    if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
                    {
                        AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                    }

                    PersonalisationManager.TurnOffAllEnvironments(environments);

                    // Loads HomeScreen with true as the second argument, unlike the after-midnight
                    // handler, which passes false.
                    StartCoroutine((SolriVioUtility.LoadMenu("HomeScreen", true, false, true)));
                }
            }

            // Calculate remaining reps and rounds if neccessary
            if (groupInstructions[currentActivityMaster].hasTotalReps)
            {
                // int.TryParse writes 0 to its out value on failure, so an unparsable total gives
                // maxRounds 0 rather than the initial 1; "3" gives 3.
                int maxRounds = 1;
                int.TryParse(currentTotalRepititions, out maxRounds);

                // With maxRounds 3: currentRepeats 0 or 1 restarts a round; currentRepeats 2 gives
                // 3 < 3, which is false, so the rounds finish.
                if (currentRepeats + 1 < maxRounds)
                {
                    // The round count goes up before the groups are reset and the index returns to
                    // 0.
                    IncrementRepitions();

                    // Reset grouped timer's times
                    for (int i = 0; i < groupInstructions.Count; i++)
                    {
                        // Null group entries are skipped.
                        if (groupInstructions[i] != null)
                            groupInstructions[i].ResetAmountOfRepeats();
                    }

                    // Restart round
                    currentActivityMaster = 0;
                    // maxAchievedActivityMaster is reset along with the current index so the new
                    // round starts from the first group.
                    maxAchievedActivityMaster = 0;

                    // Difficulty is set again for the restarted round.
                    SetCurrentActivityDifficulty();

                    // Highlights the first text object, with the last one passed alongside it,
                    // over 0.5 s.
                    if (activityTextObjs != null && activityTextObjs.Count > 0)
                        StartCoroutine(HighlightAndResizeForCurrentInstruction(activityTextObjs[currentActivityMaster], activityTextObjs[activityTextObjs.Count - 1], 0.5f));
                }
                else
                {
                    // Clamps the repeat count to the total, so a repeat count past the total still
                    // ends the rounds.
                    currentRepeats = maxRounds;

                    // Reset grouped timer's times
                    for (int i = 0; i < groupInstructions.Count; i++)
                    {
                        if (groupInstructions[i] != null)
                            groupInstructions[i].ResetAmountOfRepeats();
                    }

                    // Before g_groupIndex, NextInstruction is always restarted, stopping any
                    // running one; at or past it, NextInstruction is started only if it has not
                    // been called yet.
                    if (currentActivityMaster < g_groupIndex)
                    {
                        if (nextInstructionCoroutine != null)
                        {
                            StopCoroutine(nextInstructionCoroutine);
                        }

                        nextInstructionCalled = false;
                        nextInstructionCoroutine = StartCoroutine(NextInstruction());
                    }
                    else
                    {
                        if (!nextInstructionCalled)
                            nextInstructionCoroutine = StartCoroutine(NextInstruction());
                    }
                }
            }

            // Activity numbers show only in Overview and Activity.
            if (internalState == InternalState.Overview || internalState == InternalState.Activity)
            {
                UpdateActivityNumberText();
            }

            // Buttons are switched off when an instruction has changed ()
            // Turn them back on here
            if (hasInstructionChanged)
            {
                // Buttons at index 2 and 3 of playbackButtons are stop and pause.
                Button stop = playbackButtons[2];
                Button pause = playbackButtons[3];

                // Re-enables both buttons once after an instruction change, then clears the flag.
                stop.interactable = true;
                pause.interactable = true;
                hasInstructionChanged = false;
            }

            // Ready freeze for doing-phase groups without rest: the timer is held paused until the
            // animator finishes its ready pose, then released.
            if (!isTeachingPhase && !groupInstructions[currentActivityMaster].hasRest)
            {
                // Applies while the timer plays its ready animation or is paused.
                if (timerScript.interactiveTimerState == InteractiveTimer.InteractiveTimerState.ReadyAnimation || timerScript.IsPaused())
                {
                    // Don't pause if we're supposed to pause at beginning
                    if (!timerScript.IsInBegin() && currentAnimator.isInitialized)
                    {
                        // Finished animation, ready bool not set, and no transition running mark
                        // the freeze point and let the timer run.
                        if (!readyFreezeHit)
                        {
                            if (currentAnimator.GetBool(animFinishedParam) && !currentAnimator.GetBool(readyParam))
                            {
                                // 0 means no condition is currently transitioning.
                                if (currentAnimator.GetAnimatorTransitionInfo(0).normalizedTime == 0.0f)
                                {
                                    readyFreezeHit = true;
                                    timerScript.UnpauseTimer();
                                }
                            }
                        }

                        // Until the freeze point is reached, the timer is kept paused every frame.
                        if (!readyFreezeHit)
                        {
                            if (!timerScript.IsPaused())
                            {
                                timerScript.PauseTimer();
                            }
                        }
                    }
                }

                // When the timer runs again, the flag is cleared and Go is triggered at most once
                // per goCalled.
                if (readyFreezeHit)
                {
                    // Pause the timer until the animation has actually trigger the time pause
                    if (timerScript.IsRunning())
                    {
                        readyFreezeHit = false;
                        timerScript.UnpauseTimer();

                        if (!goCalled)
                        {
                            goCalled = true;

                            currentAnimator.SetTrigger(goParam);
                            currentAnimator.ResetTrigger(exitParam);
                            currentAnimator.SetBool(intervalBeepParam, false);
                            StartCoroutine(ResetAnimFinished(goParam));

                            // Puts AnimationFloatLerp into its resetting state together with Go.
                            AnimationFloatLerp.m_LerpState = AnimationFloatLerp.e_AnimLerpState.Resetting;
                        }
                    }
                }
            }

            // Freeze/unfreeze time if needed
            if (pauseCanvas.activeInHierarchy || leavingSessionsCanvas.activeInHierarchy)
            {
                // Pause or leave screens freeze game time.
                Time.timeScale = 0.0f;
            }
            else
            {
                // Restores time only from exactly 0, so other scales set earlier, like the skip
                // speed of 2, are left alone.
                if (Time.timeScale == 0.0f)
                {
                    if (MCP.isDebug)
                    {
                        Time.timeScale = debugTimeScale;
                    }
                    else
                    {
                        Time.timeScale = 1;
                    }
                }
            }

            // Both instruction parents are forced back to x = 15 on every frame.
            if (fullInstructionsParent != null)
            {
                fullInstructionsParent.GetComponent<RectTransform>().localPosition = new Vector3(15.0f, 0f, 0f);
            }

            if (singleInstructionsParent != null)
            {
                singleInstructionsParent.GetComponent<RectTransform>().localPosition = new Vector3(15.0f, 0f, 0f);
            }

            // The mental-task panel is kept on screen during mental tasks; in the tutorial this
            // happens only at step 0, and the tutorial updates every frame.
            if (internalState == InternalState.MentalTask)
            {
                tutMentalTaskParent.GetComponent<RectTransform>().localPosition = tutMentalTaskOnscreenPos;
            }
            else if (internalState == InternalState.MentalTaskTutorial)
            {
                if (currentTutorialStep == 0)
                {
                    tutMentalTaskParent.GetComponent<RectTransform>().localPosition = tutMentalTaskOnscreenPos;
                }

                UpdateMentalTaskTutorial();
            }
        }

        // The poster toggle follows whether poster data exists for the current group.
        posterToggleButton.gameObject.SetActive(posterDataEntryForGroupV2 != null);

        // The stop button shows only while the activity timer is running.
        playbackButtons[2].gameObject.SetActive(internalState == InternalState.Activity && timerScript.interactiveTimerState == InteractiveTimer.InteractiveTimerState.Running);

        //Play sound when 5 seconds left and halfway time achieved
        if (useExerciseSessionPrompts && internalState == InternalState.Activity &&
            timerScript.IsRunning() && groupInstructions != null && groupInstructions.Count > 0 &&
            !groupInstructions[currentActivityMaster].hasRest && !groupInstructions[currentActivityMaster].hasRepsec)
        {
            // Each prompt plays once per flag: halfway only for timers of 20 s or more,
            // five-seconds-to-go only for 40 s or more, and never for rest or reps-and-seconds
            // groups.
            if (!this.playedHalfway && timerScript.ReachedHalfway() && timerScript.maxTime >= 20.0f)
            {
                SoundManager.Instance.PlaySound(GetRandomHalfwayPrompt(), "speech");
                this.playedHalfway = true;
            }

            if (!this.playedFiveSecondsToGo && timerScript.Reached5SecondsToGo() && timerScript.maxTime >= 40.0f)
            {
                SoundManager.Instance.PlaySound(GetRandomFiveSecondsToGoPrompt(), "speech");
                this.playedFiveSecondsToGo = true;
            }
        }


        // Debug buttons show only in debug builds that are not exercise viewer builds.
        skipOnboardingSessionsAudioButton.gameObject.SetActive((MCP.isDebug && !BuildID.IsExerciseViewerBuild()) ? true : false);
        debugMenuButton.gameObject.SetActive((MCP.isDebug && !BuildID.IsExerciseViewerBuild()) ? true : false);
    }

    /// <summary>
    /// Clears the entry component ID and, for i from 1 to MAX_ADDITIONAL_COMPONENTS_TO_TRACK, each
    /// O and A component ID and enable flag; e.g. a limit of 2 clears O1, O2, A1 and A2.
    /// </summary>
    void ResetAllActivityV2ComponentsAndAnimatorParameters()
    {
        currentAnimator.SetInteger("EComponentID", 0);
        for (int i = 1; i <= MAX_ADDITIONAL_COMPONENTS_TO_TRACK; i++)
        {
            currentAnimator.SetInteger("O" + i + "ComponentID", 0);
            currentAnimator.SetBool("O" + i + "Enable", false);

            currentAnimator.SetInteger("A" + i + "ComponentID", 0);
            currentAnimator.SetBool("A" + i + "Enable", false);
        }
    }

    /// <summary>
    /// Pushes the current group's component string to the animator, limited to about twice a
    /// second.
    /// </summary>
    void ProcessActivityV2Components()
    {
        // While paused, the animator parameters are left exactly as they were.
        if (!pauseActivated)
        {
            // With no V2 activity, no components, a negative index or a total-reps group, all
            // component parameters are reset.
            if (currentActivityV2 != null && currentActivityV2.components.Length > 0 && currentActivityMaster >= 0 && !groupInstructions[currentActivityMaster].hasTotalReps)
            {
                // Only process new components every half a second or so to save resources
                if (processComponentsTimer > 0.5f * Time.timeScale)
                {
                    // The exercise type comes from the code's first letter, upper-cased; at most
                    // one of the three bools is true.
                    currentAnimator.SetBool("DExercise", exerciseCodeV2.ToUpper()[0] == 'D');
                    currentAnimator.SetBool("FExercise", exerciseCodeV2.ToUpper()[0] == 'F');
                    currentAnimator.SetBool("SExercise", exerciseCodeV2.ToUpper()[0] == 'S');
                    // Only the non-empty component at currentActivityMaster is processed; other
                    // indices are skipped.
                    for (int i = 0; i < currentActivityV2.components.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(currentActivityV2.components[i]))
                        {
                            if (i == currentActivityMaster)
                            {
                                ProcessComponents(currentActivityV2.components[i]);
                            }
                        }
                    }

                    // Component text is refreshed in the same throttled step.
                    ChangeCurrentComponentsText();
                    // The timer restarts from 0 after each processed step.
                    processComponentsTimer = 0;
                }
                else
                {
                    // Between processed steps only the timer moves forward.
                    processComponentsTimer += Time.smoothDeltaTime;
                }
            }
            else
            {
                ResetAllActivityV2ComponentsAndAnimatorParameters();
            }
        }
    }
}
