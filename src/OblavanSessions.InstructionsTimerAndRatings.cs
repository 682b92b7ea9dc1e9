/*
 * Runs one exercise session on screen, from the waiting popup through the instruction steps to the
 * rating screen. At start it finishes setup, plays onboarding audio and fills the progress dial
 * and the activity, equipment and sets labels. Coroutines then alternate a teaching phase and an
 * active phase for each group instruction, driving the avatar's Animator through exit, ready and
 * go parameters, starting the timer and cross-fading the avatar. They share currentActivityMaster,
 * currentRepeats, isTeachingPhase, nextInstructionCalled and pauseActivated, and most waits loop
 * until pauseActivated is false. On the last repeat of the last step control moves to the rating
 * toggles, which decide whether ratings are saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class OblavanSessions : MonoBehaviour
{


    #region INTERFACE CALLS

    /// <summary>
    /// Failure callback for the boosts check: it passes itself back to MCP.AreOblavanBoostsActive
    /// as the failure handler, so each failed attempt re-enters here with the retry number MCP
    /// supplies, until that number is too high and an error popup offering
    /// RetryAreOblavanBoostsActive replaces further automatic attempts.
    /// </summary>
    public void AreOblavanBoostsActiveFailed(int _retryNumber, string activity1ID, string activity2ID, Action<string> success)
    {
        // Retry numbers up to 3 start another attempt; from 4 upward the waiting popup is hidden
        // and the error popup shown instead.
        if (_retryNumber > 3)
        {
            waitingPopup.gameObject.SetActive(false);
            MCP.CreateErrorPopup(RetryAreOblavanBoostsActive, activity1ID, activity2ID, success, sidebarCanvas);
        }
        else
            StartCoroutine(MCP.AreOblavanBoostsActive(success, AreOblavanBoostsActiveFailed, activity1ID, activity2ID, _retryNumber));
    }
    #endregion INTERFACE CALLS

    

    #region INIT | START FUNCTIONS

    /// <summary>
    /// Coroutine that completes setup: it marks the screen initialised, hides the waiting popup,
    /// shows the equipment popup only when equipmentMode is 0, and plays the onboarding speech once
    /// unless exerciseTester is 1.
    /// </summary>
    IEnumerator FinishInit()
    {
        // Defers the rest by one frame, so it runs after the frame that started the coroutine.
        yield return null;

        isInit = true;

        waitingPopup.gameObject.SetActive(false);

        if(equipmentPopup != null)
        {
            equipmentPopup.SetActive(MCP.userInfo.memberProfile.equipmentMode == 0);
        }

        if (!playedFirstLaunchAudio && onboardingSessionsAudio != null && MCP.exerciseTester != 1)
        {
            SoundManager.Instance.PlaySound(onboardingSessionsAudio, "speech",1f,1f);
            // The start button stays locked while onboarding speech plays; nothing in this method
            // unlocks it again.
            overviewStartButton.interactable = false;
            isPlayingOnboardingAudio = true;
            
            // Setting the flag here means later FinishInit runs will not replay the speech.
            playedFirstLaunchAudio = true;
        }
    }

    /// <summary>
    /// Marks the onboarding audio as already played unless a profile exists and MCP.noRecentRating
    /// is set. It must run before FinishInit to affect whether the audio plays.
    /// </summary>
    public void CheckIfOnboardingAudioNeedsToPlay()
    {
        playedFirstLaunchAudio = true;
        
        if(MCP.userInfo != null && MCP.userInfo.memberProfile != null &&  MCP.noRecentRating)
        {
            playedFirstLaunchAudio = false;
        }
    }

    /// <summary>
    /// Stops the onboarding clip only if SoundManager reports it as playing.
    /// </summary>
    public void SkipOnboardingSessionsAudio()
    {
        if(SoundManager.Instance.IsSoundPlaying(onboardingSessionsAudio))
        {
            SoundManager.Instance.StopSound(onboardingSessionsAudio);
        }
    }

    /// <summary>
    /// Fills the overview dial from today's exercise count plus one, at 50 points per exercise on
    /// maintenance (when course info exists) and 25 otherwise, capped at 100. Examples: count 1 off
    /// maintenance gives 50, count 3 gives 100, count 5 gives 150 capped to 100; on maintenance
    /// count 0 gives 50. Missing user info or profile leaves it at 0.
    /// </summary>
    private void SetOverviewAttributes()
    {
        MCP.Log("OblavanSessions::SetOverviewAttributes() called", 1);
        float dialPercent = 0f;

        if (MCP.userInfo != null)
        {
            if (MCP.userInfo.memberProfile != null)
            {
                if (MCP.userInfo.currentCourseInfo != null && SolriVioUtility.IsUserOnMaintenance())
                {
                    dialPercent = ((MCP.userInfo.memberProfile.todaysExerciseCount + 1) * 50);
                }
                else
                {
                    dialPercent = ((MCP.userInfo.memberProfile.todaysExerciseCount + 1) * 25);
                }

                if (dialPercent > 100)
                {
                    dialPercent = 100;
                }
            }
        }
        ratingProgressDial.value = dialPercent;
        ratingProgressDial.maxvalue = 100;
        ratingProgressDial.symbol = "%";
        ratingProgressDial.showAsPercentage = true;
        // The dial value is always a multiple of 25, so the cast to int matches one of the cases.
        // Cases 50 and 100 pick a second text variant for maintenance users, chosen by
        // IsUserOnMaintenance alone without the course-info check used above.
        switch ((int)dialPercent)
        {
            case 0:
                ratingsDialText.text = MCP.Text("sessions_dynamic_rating0_sidebartext");
                break;
            case 25:
                ratingsDialText.text = MCP.Text("sessions_dynamic_rating25_sidebartext");
                break;
            case 50:
                if (SolriVioUtility.IsUserOnMaintenance())
                {
                    ratingsDialText.text = MCP.Text("sessions_dynamic_rating50_sidebartext02");
                }
                else
                {
                    ratingsDialText.text = MCP.Text("sessions_dynamic_rating50_sidebartext");
                }
                break;
            case 75:
                ratingsDialText.text = MCP.Text("sessions_dynamic_rating75_sidebartext");
                break;
            case 100:
                if (SolriVioUtility.IsUserOnMaintenance())
                {
                    ratingsDialText.text = MCP.Text("sessions_dynamic_rating100_sidebartext02");
                }
                else
                {
                    ratingsDialText.text = MCP.Text("sessions_dynamic_rating100_sidebartext");
                }
                break;
            default:
                ratingsDialText.text = MCP.Text("sessions_dynamic_rating0_sidebartext");
                break;
        }
    }

    public void UpdateActivityNumberText()
    {
        // Alternates between 1 and 2 from today's count: count 0 gives 1, count 3 gives 2. Without
        // user info or profile it shows 0.
        int number = MCP.userInfo == null || MCP.userInfo.memberProfile == null ? 0 : MCP.userInfo.memberProfile.todaysExerciseCount % 2 + 1;
       
        // The total is fixed at 2 and wrapped in TextMeshPro bold tags, giving for example "…<b>1
        // / 2</b>".
        string baseText = MCP.Text("sessions_dynamic_maintitle01") + "<b>" + number + " / " + 2 + "</b>";

        if (activityNumberTextObj != null)
        {
            activityNumberTextObj.text = baseText;
        }
    }

    #endregion INIT | START FUNCTIONS



    #region UPDATE | HELPER FUNCTIONS

    /// <summary>
    /// Builds a newline-separated equipment list in a fixed order from the limb and prop flags.
    /// Bean bags use a singular or plural text depending on whether the count is 1. A null info
    /// object, or one with nothing set, yields the "none" text.
    /// </summary>
    string GetObjectsString(ActivityMatrixEditor.ActivityMatrixV2LimbsPropsInfo limbsPropsInfo)
    {
        string result = string.Empty;

        if (limbsPropsInfo != null)
        {
            if (limbsPropsInfo.chair)
            {
                result += "\n" + MCP.Text("sessions_equipment01");
            }

            if (limbsPropsInfo.holdingPen)
            {
                result += "\n" + MCP.Text("sessions_equipment02");
            }

            if (limbsPropsInfo.cup)
            {
                result += "\n" + MCP.Text("sessions_equipment03");
            }

            if (limbsPropsInfo.table)
            {
                result += "\n" + MCP.Text("sessions_equipment04");
            }

            if (limbsPropsInfo.beanBags > 0)
            {
                result += "\n" + (limbsPropsInfo.beanBags == 1 ? MCP.Text("sessions_equipment05a") : MCP.Text("sessions_equipment05b"));
            }

            if (limbsPropsInfo.wobbleboard)
            {
                result += "\n" + MCP.Text("sessions_equipment06");
            }

            if (limbsPropsInfo.gymBall)
            {
                result += "\n" + MCP.Text("sessions_equipment07");
            }

            // The poster entry is read from currentActivityV2 rather than from the argument, so
            // currentActivityV2 must be set when this runs.
            if (currentActivityV2.posterData.Length > 0)
            {
                result += "\n" + MCP.Text("sessions_equipment08");
            }

            // Every entry is prefixed with a newline, so trimming the start removes only the first
            // entry's newline.
            result = result.TrimStart('\n');

            if (string.IsNullOrEmpty(result))
            {
                return MCP.Text("sessions_equipment_none");
            }

            return result;
        }
        return MCP.Text("sessions_equipment_none");
    }
    

    Color GetMTIconColor()
    {
        // make it white for now
        return SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.White,1f);
    }

    public void ResetRatingsTooltip()
    {
        ratingsTooltip.SetActive(false);
    }

    /// <summary>
    /// Shows the rating tooltip beside the chosen toggle, offset 150 units left and 67 units down
    /// from the toggle's local position. It restarts any BobUIElement on the tooltip before showing
    /// it, then fills both text children from keys numbered from 1 with two digits, so ratingID 0
    /// uses "…01".
    /// </summary>
    public void SetRatingsTooltipID(int ratingID)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        float x = ratingToggles[ratingID].localPosition.x - 150;

        float y = ratingToggles[ratingID].localPosition.y - 67;

        

        // The toggle's local position is applied directly to the tooltip, so the tooltip lines up
        // only when both share the same parent space.
        ratingsTooltip.GetComponent<RectTransform>().localPosition = new Vector3(x,y,0);

        if(ratingsTooltip.GetComponent<BobUIElement>() != null)
        {
            ratingsTooltip.GetComponent<BobUIElement>().StartSet();
        }

        ratingsTooltip.SetActive(true);
        GameObject ratingsTooltipText = ratingsTooltip.transform.GetChild(1).gameObject;
        GameObject ratingsActionSpaceText = ratingsTooltip.transform.GetChild(0).gameObject;

        // Child 1 receives the actionspace text and child 0 receives the tooltip text, so the
        // children must stay in that order.
        ratingsTooltipText.GetComponent<TextMeshProUGUI>().text = MCP.Text("sessions_dynamic_rating_actionspace" + (ratingID + 1).ToString("00"));
        ratingsActionSpaceText.GetComponent<TextMeshProUGUI>().text = MCP.Text("sessions_dynamic_rating_tooltip" + (ratingID + 1).ToString("00"));
    }


   

    

    /// <summary>
    /// Shows overall progress as a percentage. Instructions whose first string is empty are not
    /// counted; done = currentActivityMaster + counted × currentRepeats; total = counted ×
    /// totalReps, minus 1 when the step before last has a rest. Example: 4 counted, 3 reps,
    /// currentRepeats 1, master 2, rest on the last step: (2 + 4) / (12 − 1) × 100 = 54.5, shown as
    /// "55".
    /// </summary>
    public void UpdateRepeatsText()
    {
        int numberOfInstructions = groupInstructions.Count;

        for(int i=0; i < groupInstructions.Count; i++)
        {
            if(string.IsNullOrEmpty(groupInstructions[i].GetString(0)))
            {
                numberOfInstructions -= 1;
            }
        }

        float stepOffset = (float)numberOfInstructions * currentRepeats;

        if (currentTotalRepititions != null)
        {

            // A value that does not parse leaves result at 0.
            float.TryParse(currentTotalRepititions, out float result);

            float denom = (float)numberOfInstructions * result - (HasRestOnLastStep() ? 1 : 0);

            float percentage = ((currentActivityMaster + stepOffset) / denom) * 100f;

            repeatsTextObj.text = percentage.ToString("F0") + MCP.Text("sessions_exercisestatus01_bottom_left");
        }
    }

    /// <summary>
    /// Returns "1" when no activity data is loaded, otherwise the activity's set count.
    /// </summary>
    string GetSetsString(ActivityMatrixEditor.ActivityMatrixV2Activity activity)
    {
        if(MCP.activityData == null)
        {
            return "1";
        }

        return activity.numberOfSets.ToString();
    }


    /// <summary>
    /// Refreshes the activity labels only once an activity is selected and either the schedule has
    /// arrived (exerciseTester 0) or tester mode 1 is on. Every ID label gets the same id, and each
    /// targeted brain skill is followed by a newline.
    /// </summary>
    public void UpdateActivityIDText()
    {
        if(currentActivityV2 != null)
        {
            if ((MCP.exerciseTester == 0 && MCP.gotActivitySchedule) || MCP.exerciseTester == 1) //current
            {
                string targeted = string.Empty;

                foreach (string brainSkill in currentActivityV2.brainSkillsTargeted)
                {
                    targeted += brainSkill + "\n";
                }

                string id = currentActivityV2.id;

                for (int i = 0; i < activityIDTextObjs.Count; i++)
                {
                    activityIDTextObjs[i].text = id;
                }

                typeOfExerciseObj.text = targeted;
                equipmentObj.text = GetObjectsString(currentActivityV2.limbsPropsInfo);
                setsObj.text = GetSetsString(currentActivityV2); // from session matrix
            }
        }
    }

    void EmptyTimer()
    {
        timerScript.SetFillAmount(0);
    }

    void ShowTimer(bool show)
    {
        timerObj.SetActive(show);
    }


    /// <summary>
    /// Prepares the timer from the current instruction's flags, with hasTime taking precedence over
    /// hasRest. Timed steps pass the seconds and, if present, the rep-seconds. Rest steps skip the
    /// ready text and switch on the teaching phase. Any other step is initialised with -1 and never
    /// started.
    /// </summary>
    public void StartTimer()
    {

        if (groupInstructions[currentActivityMaster].hasTime)
        {
            ShowTimer(true);

            timerScript.skipReady = false;

            if (groupInstructions[currentActivityMaster].hasRepsec)
            {
                // A failed parse passes 0 to the timer.
                int.TryParse(currentTimeInSeconds, out int outInSeconds);
                int.TryParse(currentRepSec, out int outRepSec);

                timerScript.InitTimer(outInSeconds, outRepSec);
                timerScript.StartTimer();
            }
            else
            {
                int.TryParse(currentTimeInSeconds, out int outInSeconds);
                timerScript.InitTimer(outInSeconds); //doing this with no repsec activates the last second through zinglibs + sets total time using the hold counter...
                timerScript.StartTimer();
            }
        }
        else if (groupInstructions[currentActivityMaster].hasRest)
        {
            ShowTimer(true);

            // Unlike the timed branch, int.Parse here needs currentTimeInSeconds to hold a valid
            // integer, or it throws.
            int outInSeconds = int.Parse(currentTimeInSeconds);

            timerScript.skipReady = true;
            timerScript.InitTimer(outInSeconds);
            timerScript.StartTimer();

            // NextInstruction flips isTeachingPhase after calling StartTimer, so a rest step
            // started there ends up outside the teaching phase.
            isTeachingPhase = true;
        }
        else
        {
            ShowTimer(true);

            timerScript.skipReady = false;
            timerScript.InitTimer(-1);
        }

    }

    
    #endregion UPDATE | HELPER FUNCTIONS



    #region ANIMATION FUNCTIONS

    /// <summary>
    /// Fires an animator trigger once the animator is initialised and the session is unpaused.
    /// Unless the trigger equals the activity id, it also starts ResetAnimFinished. With callTwice
    /// it waits for the first trigger to be consumed, then 0.5 s, then for no transition and no
    /// pause, and fires the trigger a second time.
    /// </summary>
    IEnumerator WaitForBeginBeforeStartingAnim(string trigger, bool callTwice = false)
    {
        if (currentAnimator != null)
        {
            if (currentAnimator.isInitialized)
            {
                while (pauseActivated)
                {
                    yield return null;
                }

                currentAnimator.SetTrigger(trigger);

                if (trigger != currentActivityV2.id)
                {
                    StartCoroutine(ResetAnimFinished(trigger));
                }

                while (pauseActivated)
                {
                    while (pauseActivated)
                    {
                        yield return null;
                    }
                }

                if (callTwice)
                {
                    // A trigger parameter reads true until the animator consumes it.
                    while (currentAnimator.GetBool(trigger))
                    {
                        yield return null;
                    }

                    //Referring to previous animation

                    yield return new WaitForSeconds(0.5f);

                    // Layer 0 reports a transition normalizedTime of 0 while no transition is
                    // running, so this waits for any blend to end.
                    while (currentAnimator.GetAnimatorTransitionInfo(0).normalizedTime != 0)
                    {
                        yield return null;
                    }

                    while (pauseActivated)
                    {
                        yield return null;
                    }

                    currentAnimator.SetTrigger(trigger);
                    StartCoroutine(ResetAnimFinished(trigger));

                    minTeachingTimer = 0;
                }
            }
        }
    }

    /// <summary>
    /// Clears the pause flag and both idle bools. It restores speed 1 if the animator was slowed to
    /// 0.25 or below, and loads the debug exercise when no activity is selected yet.
    /// </summary>
    public void PlayAnimation()
    {
        pauseActivated = false;

        if (currentAnimator.isInitialized)
        {
            currentAnimator.SetBool("Idle", false);
            currentAnimator.SetBool("Idle2", false);
        }

        if(currentAnimator.speed <= 0.25f)
        {
            currentAnimator.speed = 1f;
        }


        if (currentActivityV2 == null)
        {
            SelectExercise(debugExerciseID);
        }
    }

    #endregion ANIMATION FUNCTIONS


    #region BUTTON FUNTIONS

    public void ResetInstruction()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        DecrementRepitions();
    }
    /// <summary>
    /// Button handler for advancing. It ignores presses while the timer is running with currentTime
    /// still at maxTime, and while a NextInstruction run is in progress. During the teaching phase
    /// it skips to the timer instead; otherwise it replaces any earlier NextInstruction coroutine
    /// with a new one.
    /// </summary>
    public void GoToNextInstruction()
    {
        if (timerScript.IsRunning() && timerScript.currentTime == timerScript.maxTime)
        {
            return;
        }

        if (nextInstructionCalled)
        {
            return;
        }

        if (isTeachingPhase)
        {
            SkipToTimer();

            return;
        }

        if (nextInstructionCoroutine != null)
        {
            StopCoroutine(nextInstructionCoroutine);
        }

        // Clearing the flag before starting is required: NextInstruction does its work only while
        // the flag is false, and sets it itself.
        nextInstructionCalled = false;

        nextInstructionCoroutine = StartCoroutine(NextInstruction());
    }

    /// <summary>
    /// Setting currentTime to 0 makes the timer treat the current group step as finished.
    /// </summary>
    public void SkipTimerForGroup()
    {
        timerScript.currentTime = 0;
    }

    /// <summary>
    /// Only valid during the Activity state; in other states the request is ignored.
    /// </summary>
    public void SkipExercise() 
    {
        if (internalState == InternalState.Activity)
        {
            MCP.Log("SkipExercise() ActivityToRatingsTransition",1);
            StartCoroutine(ActivityToRatingsTransition());
        }
    }

    /// <summary>
    /// Fades the previous instruction text out and the current one in, at 10 alpha per second
    /// (about 0.1 s each), sampled every 0.01 s or every frame. An object with both a
    /// TextMeshProUGUI and a Text steps twice per tick and fades twice as fast. outObj must carry
    /// one of those components, or its alpha never changes and the loop does not end.
    /// </summary>
    IEnumerator HighlightAndResizeForCurrentInstruction(GameObject inObj, GameObject outObj, float delay = 0f)
    {
        if (delay != 0)
        {
            yield return new WaitForSeconds(delay);
        }


        float outAlphaTimer = 1f;

        if (outObj != null)
        {
            while (outAlphaTimer > 0)
            {
                TextMeshProUGUI outTMP = outObj.GetComponent<TextMeshProUGUI>();
                if (outTMP != null)
                {
                    Color color = outTMP.color;
                    outAlphaTimer -= Time.deltaTime * 10f;
                    outTMP.color = new Color(color.r, color.g, color.b, outAlphaTimer);
                }

                Text outText = outObj.GetComponent<Text>();
                if (outText != null)
                {
                    Color color = outText.color;
                    outAlphaTimer -= Time.deltaTime * 10f;
                    outText.color = new Color(color.r, color.g, color.b, outAlphaTimer);
                }

                yield return new WaitForSeconds(0.01f);
            }
            outObj.SetActive(false);
        }

        float inAlphaTimer = 0f;

        if (inObj != null)
        {
            inObj.SetActive(true);
            while (inAlphaTimer < 1)
            {
                if (inObj != null)
                {
                    TextMeshProUGUI inTMP = inObj.GetComponent<TextMeshProUGUI>();
                    if (inTMP != null)
                    {
                        Color color = inTMP.color;
                        inAlphaTimer += Time.deltaTime * 10f;
                        inTMP.color = new Color(color.r, color.g, color.b, inAlphaTimer);
                    }

                    Text inText = inObj.GetComponent<Text>();
                    if (inText != null)
                    {
                        Color color = inText.color;
                        inAlphaTimer += Time.deltaTime * 10f;
                        inText.color = new Color(color.r, color.g, color.b, inAlphaTimer);
                    }
                }

                yield return new WaitForSeconds(0.01f);
            }
            //The issue the need to set this up is we do a small transition animation when you go from a y=41 to y=111 and thats why the size
            //of the content window changes so we need to set the size of the mask window to wrap around this transition properly....
            //and you need to be careful doing it this way, make sure the yoffset ratio is set according to the frame heights in that mask...

            RectTransform activityScrollWindow = this.activityScrollContentObj.GetComponent<RectTransform>();
            // The content is reset to zero height and moved to x 15, then pinned to the top with a
            // height of the new text's height plus 2% of the screen height. Example: 100 + 1080 ×
            // 0.02 = 121.6.
            activityScrollWindow.sizeDelta = new Vector2(1, 0);

            activityScrollContentObj.transform.localPosition = new Vector3(15, 0, 0);

            activityScrollWindow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, inObj.GetComponent<RectTransform>().rect.height + screenSize.height * 0.02f);
        }
    }

    

    /// <summary>
    /// Advances one step and alternates the phases. The teaching phase plays the exit and ready
    /// animations, swaps the avatar and starts the timer. The active phase moves to the next
    /// instruction, or on the final step opens the ratings. Afterwards it loads the group's poster,
    /// flips isTeachingPhase and waits for animations to settle. Nothing runs once the rating
    /// canvas is active.
    /// </summary>
    public IEnumerator NextInstruction()
    {
        
        int.TryParse(currentTotalRepititions, out int totalreps);

        //CHECK FOR SKIPPING TO RATING SCREEN - FIRST IN THE COROUTINE
        if (!ratingCanvasObj.activeInHierarchy)
        {
            // Final repeat test: with totalreps 3 this matches when currentRepeats is 2.
            if (currentRepeats + 1 == totalreps)
            {
                if (currentActivityMaster >= g_groupIndex - 1 || RestOnLastStep())
                {
                    if (!isTeachingPhase)
                    {
                        if (!nextInstructionCalled)
                        {
                            // Setting the flag here also makes the block below skip, so on the
                            // final step only the ratings transition runs. This path does not
                            // clear the flag again within this run.
                            nextInstructionCalled = true;

                            if (activityCanvas.activeInHierarchy)
                            {
                                if (!isActivityToRatingsTransitionActive)
                                {
                                    MCP.Log("NextInstruction() 1 ActivityToRatingsTransition",1);
                                    StartCoroutine(ActivityToRatingsTransition());
                                }
                            }
                        }
                    }
                }
            }

            // The flag stays set until the end of this block, so GoToNextInstruction ignores
            // presses meanwhile.
            if (!nextInstructionCalled)
            {
                nextInstructionCalled = true;

                yield return null;

                timerScript.SetFillAmount(0f); //avoid firing last second beep

                //back to resetting states after the loop
                timerFinished = false;
                readyFreezeHit = false;

                teachingGoFlagged = false;
                goCalled = false;

                minTeachingTimer = 0; //avoid button spam before real content is loaded, waits for timer to complete

                while (pauseActivated)
                {
                    yield return null;
                }

                if (isTeachingPhase)
                {

                    // In the teaching phase the master index is stepped back before
                    // MarkUpListNext, and the tag check then looks at the instruction before the
                    // current index.
                    DecrementActivityMaster();

                    while (pauseActivated)
                    {
                        yield return null;
                    }

                    MarkUpListNext();

                    if (HasTimeOrRepTags(currentActivityMaster))
                    {
                        while (pauseActivated)
                        {
                            yield return null;
                        }

                        // Make sure no loop animations still running...
                        while (currentAnimator.GetAnimatorTransitionInfo(0).normalizedTime != 0)
                        {
                            yield return null;
                        }

                        minTeachingTimer = 0; //avoid button spam before real content is loaded
                        
                        // After the exit trigger, any speed multiplier is reset and pending ready
                        // and go triggers are cleared, so none of them fires late.
                        currentAnimator.SetTrigger(exitParam);

                        if(currentAnimator.gameObject.GetComponent<SpeedMultiplierController>() != null)
                        {
                            currentAnimator.gameObject.GetComponent<SpeedMultiplierController>().Reset();
                        }
                        
                        currentAnimator.ResetTrigger(readyParam);
                        currentAnimator.ResetTrigger(goParam);
                        
                        while (pauseActivated)
                        {
                            yield return null;
                        }

                        teachingGoFlagged = true;

                        yield return new WaitForSeconds(0.5f);

                        

                        // Waits until the exit trigger is consumed, the animation has flagged
                        // completion through animFinishedParam, and no transition is running.
                        while (currentAnimator.GetBool(exitParam) || !currentAnimator.GetBool(animFinishedParam) || currentAnimator.GetAnimatorTransitionInfo(0).normalizedTime != 0)
                        {
                            yield return null;
                        }

                        // Completion is signalled through the shared animFinishedParam, so it is
                        // cleared before ready fires, and then awaited again.
                        yield return StartCoroutine(ResetAnimFinished(exitParam));
                        yield return new WaitForSeconds(0.1f);
                        
                        currentAnimator.SetTrigger(readyParam);

                        while (!currentAnimator.GetBool(animFinishedParam))
                        {
                            yield return null;
                        }

                        // SwapAvatars is not awaited. With its default 0.5 s fade each way it
                        // needs about 1 s, which the 1.5 s wait below covers.
                        StartCoroutine(SwapAvatars(isTeachingPhase));

                        yield return new WaitForSeconds(1.5f);

                        minTeachingTimer = 0; //avoid button spam before real content is loaded
                        teachingGoFlagged = false;
                        currentAnimator.SetTrigger(readyParam);
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.1f);
                    
                    
                        while (!currentAnimator.GetBool(animFinishedParam))
                        {
                            yield return null;
                        }

                        StartCoroutine(SwapAvatars(isTeachingPhase));
                    }

                    while (pauseActivated)
                    {
                        yield return null;
                    }

                    StartTimer();
                }
                else
                {
                    // This branch runs while instructions remain and the next step is not the
                    // closing rest. Otherwise the ratings transition starts and the timer is
                    // hidden.
                    if (currentActivityMaster < g_groupIndex && !RestOnLastStep())
                    {
                        SoundManager.Instance.StopSpeech();

                        if (groupInstructions[currentActivityMaster].hasRest)
                        {
                            while (pauseActivated)
                            {
                                // The timer is paused again on every frame that pauseActivated
                                // holds.
                                timerScript.PauseTimer();

                                yield return null;
                            }

                            minTeachingTimer = 0; //avoid button spam before real content is loaded

                            currentAnimator.SetTrigger(exitParam);
                        }

                        while (pauseActivated)
                        {
                            yield return null;
                        }

                        if (HasTimeOrRepTags(currentActivityMaster))
                        {
                            if (!groupInstructions[currentActivityMaster].hasRest)
                            {
                                while (pauseActivated)
                                {
                                    yield return null;
                                }

                                // Not awaited: the exit trigger fires, then fires a second time
                                // once the first has played out; go is cleared at once.
                                StartCoroutine(WaitForBeginBeforeStartingAnim(exitParam, true));
                                currentAnimator.SetBool(goParam, false);

                                minTeachingTimer = 0; //avoid button spam before real content is loaded

                                yield return new WaitForSeconds(0.1f);
                            }
                            else
                            {
                                currentAnimator.SetTrigger(readyParam);
                            }
                        }

                        while (pauseActivated)
                        {
                            yield return null;
                        }

                        MarkUpListNext(); // after the timer is executed so when it resumes from a pause its actually resuming the instruction not incrementing to the next..

                        // animFinished is cleared and then awaited. The wait also ends if the
                        // state leaves Activity, so skipping to ratings cannot leave it stuck.
                        currentAnimator.SetBool(animFinishedParam, false);

                        if (internalState == InternalState.Activity)
                        {
                            while (!currentAnimator.GetBool(animFinishedParam))
                            {
                                if (internalState != InternalState.Activity)
                                {
                                    break;
                                }

                                yield return null;
                            }
                        }

                        if (!groupInstructions[currentActivityMaster].hasRest)
                        {
                            timerFinished = true;
                        }
                    }
                    else
                    {
                        if (activityCanvas.activeInHierarchy)
                        {
                            if (!isActivityToRatingsTransitionActive)
                            {
                                MCP.Log("NextInstruction() 2 ActivityToRatingsTransition",1);
                                StartCoroutine(ActivityToRatingsTransition());
                            }
                        }

                        ShowTimer(false);
                    }

                    while (pauseActivated)
                    {
                        yield return null;
                    }

                    // Rest steps start their timer only after the current animation reports
                    // completion. When StartTimer takes its rest branch it sets isTeachingPhase
                    // true, so the flip below leaves it false.
                    if (groupInstructions[currentActivityMaster].hasRest)
                    {
                        yield return new WaitForSeconds(0.1f);

                        while (!currentAnimator.GetBool(animFinishedParam))
                        {
                            yield return null;
                        }

                        StartTimer();
                    }

                    timerScript.HideReadyText();

                    while (pauseActivated)
                    {
                        yield return null;
                    }

                    StartCoroutine(SwapAvatars(isTeachingPhase));
                }


                GetPosterDataForGroup();

                // Each completed run swaps the phase. Entering teaching shows the skip text;
                // entering the active phase resets processComponentsTimer.
                isTeachingPhase = !isTeachingPhase;

                if (isTeachingPhase)
                {
                    timerScript.SetReadyTextToSkip();
                }
                else
                {
                    processComponentsTimer = 0;
                }


                // Waits for any transition and any skip to finish, then holds 1 s before releasing
                // the in-progress flag.
                while (currentAnimator.GetAnimatorTransitionInfo(0).normalizedTime != 0 || isSkipping)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(1f);

                if (isSkipping)
                {
                    currentAnimator.SetBool(animFinishedParam, false);
                }

                currentAnimator.SetBool(readyParam, false);

                nextInstructionCalled = false;
            }

            // This tail also runs when the main block was skipped because a run was already in
            // progress.
            minTeachingTimer = 0;

            if (isTeachingPhase)
            {
                teachingIntervalBeepTimer = -2f; //to stop cueing from occurring too soon in teach phase
            }
            else
            {
                teachingIntervalBeepTimer = 0;
            }

            currentAnimator.SetBool(intervalBeepParam, false);
        }
    }


    /// <summary>
    /// Waits until the given trigger is consumed, any transition ends and the session is unpaused,
    /// then clears animFinishedParam, so the next completion signal can be detected.
    /// </summary>
    IEnumerator ResetAnimFinished(string waitForTriggerReset)
    {
        if (currentAnimator != null)
        {
            if (currentAnimator.isInitialized)
            {
                while (currentAnimator.GetBool(waitForTriggerReset) || pauseActivated)
                {
                    yield return null;
                }


                while (currentAnimator.GetAnimatorTransitionInfo(0).normalizedTime != 0 || pauseActivated)
                {
                    yield return null;
                }

                currentAnimator.SetBool(animFinishedParam, false);
            }
        }
    }

    /// <summary>
    /// Checks the instruction just before groupIndex for rest, reps, time, repsec or total-reps
    /// tags. Example: 3 checks groupInstructions[2]; 0 is treated as 1, so 0 and 1 both check entry
    /// 0.
    /// </summary>
    bool HasTimeOrRepTags(int groupIndex)
    {


        if (groupIndex == 0) //we dont want to call this when initing...
            groupIndex = 1;
        if ((groupInstructions[groupIndex - 1].hasRest || groupInstructions[groupIndex - 1].hasReps || groupInstructions[groupIndex - 1].hasTime
                || groupInstructions[groupIndex - 1].hasRepsec || groupInstructions[groupIndex - 1].hasTotalReps))
        {
            return true;
        }
        return false;
    }

    

    /// <summary>
    /// True when the next instruction is the entry at Count − 2, this is the final repeat and that
    /// entry has a rest. Example: Count 6, master 3, totalreps 2, currentRepeats 1. Index master+1
    /// is in range whenever the first test passes.
    /// </summary>
    public bool RestOnLastStep()
    {
        int.TryParse(currentTotalRepititions, out int totalreps);

        if ((currentActivityMaster + 1) == (groupInstructions.Count - 2) && ((currentRepeats + 1) == totalreps)
            && groupInstructions[currentActivityMaster+1].hasRest)
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Checks only the entry at Count − 2, whatever the current position, so the list needs at
    /// least two entries.
    /// </summary>
    bool HasRestOnLastStep()
    {
        return groupInstructions[(groupInstructions.Count - 2)].hasRest;
    }


    /// <summary>
    /// Always loads controller set 'E'; the activity's first letter appears only in the log line,
    /// and reading it needs a non-empty exerciseCodeV2. The Animator is then taken from the
    /// avatar's first grandchild, so the hierarchy must keep it there.
    /// </summary>
    void SetAnimationController(bool defaultAnimationController = false)
    {
        char letter = exerciseCodeV2.ToUpper()[0];

        MCP.Log(
            "Setting Animation Controller - "
            + (defaultAnimationController ? "Default Set" : "Set For Current Activity " + letter)
            + " "
            + SolriVioUtility.SQLDateTime(System.DateTime.Now),
            1
        );

        AvatarController.Instance.ChangeAnimationController('E', defaultAnimationController);

        currentAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
    }

    /// <summary>
    /// Fades the fader overlay in over fadeDuration, switches the highlighted instruction and plays
    /// its audio, then fades the overlay out. Each frame of the fade-out it snaps the avatar to
    /// local x and z of 0, keeping y, with identity rotation. With the default 0.5 s, timer changes
    /// by 2 × deltaTime per frame in each direction.
    /// </summary>
    IEnumerator SwapAvatars(bool teachingMode, float fadeDuration = 0.5f)
    {
        //init transform position
        Vector3 targetLoc = Vector3.zero;

        float timer = 0;

        //fadeout
        do
        {
            timer += Time.deltaTime * (1 / fadeDuration);

            Color faderObjColor = faderObj.color;
            faderObjColor.a = Mathf.Lerp(0, 1, timer);
            faderObj.color = faderObjColor;

            yield return null;
        }
        while (timer < 1f);


        // A highlight swap needs a previous instruction, so master must be at least 1 and inside
        // the text list.
        if (activityTextObjs != null && activityTextObjs.Count > 0 && currentActivityMaster - 1 >= 0 && currentActivityMaster < activityTextObjs.Count)
        {
            StartCoroutine(HighlightAndResizeForCurrentInstruction(activityTextObjs[currentActivityMaster], activityTextObjs[currentActivityMaster - 1])); //hilite current instruction
        }

        //instruction audio in sync...
        if (!teachingMode || groupInstructions[currentActivityMaster].hasRest)
        {
            if (instructionAudio.Count > 0)
            {
                // The clip index wraps by modulo: with 3 clips, master 4 plays clip 1.
                if (instructionAudio[currentActivityMaster % instructionAudio.Count] != null)
                {
                    // A false result from Play shows the audio warning popup only in debug builds.
                    if (!instructionAudio[currentActivityMaster % instructionAudio.Count].Play())
                    {
                        if (MCP.isDebug)
                        {
                            UnityEngine.Debug.LogWarning("Activating audio warning popup");

                            audioWarningPopup.SetActive(true);
                            SoundManager.Instance.PlaySound(SoundManager.pop, "sfx", 1f, 1f);
                        }
                    }
                }
            }
        }

        //fadein
        do
        {
            timer -= Time.deltaTime * (1 / fadeDuration);

            Color faderObjColor = faderObj.color;
            faderObjColor.a = Mathf.Lerp(0, 1, timer);
            faderObj.color = faderObjColor;

            targetLoc = Vector3.zero;

            targetLoc.y = currentAnimator.transform.localPosition.y;

            currentAnimator.transform.localPosition = targetLoc;
            currentAnimator.transform.localRotation = Quaternion.identity;

            yield return null;
        }
        while (timer > 0);
    }

    #endregion BUTTON FUNTIONS

    #region RATING UI & LOGIC FUNCTIONS

    private void OpenUnableToPerformExerciseInfoPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        unableToPerformExercisePopupObj.SetActive(true);
    }

    public void CloseUnableToPerformExerciseInfoPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        unableToPerformExercisePopupObj.SetActive(false);
    }

    /// <summary>
    /// Clears every toggle to its Empty look.
    /// </summary>
    void ResetRatingToggles()
    {
        foreach (Transform ratingToggle in ratingToggles)
        {
            ratingToggle.Find("Empty").gameObject.SetActive(true);
            ratingToggle.Find("Ticked").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A toggle counts as chosen when Empty is inactive and Ticked is active in the hierarchy. A
    /// toggle under a hidden parent therefore counts as unchosen.
    /// </summary>
    bool NoRatingTogglesActivated()
    {
        for (int i = 0; i < ratingToggles.Length; i++)
        {
            Transform currentRatingToggle = ratingToggles[i];

            if (!(currentRatingToggle.Find("Empty").gameObject.activeInHierarchy) && currentRatingToggle.Find("Ticked").gameObject.activeInHierarchy)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the index of the last ticked toggle, or -1 when none is ticked.
    /// </summary>
    int GetRatingValueFromRatingToggles()
    {
        int returnValue = -1;

        int ratingValueCount = 0;
        foreach (Transform currentRatingToggle in ratingToggles)
        {
            if (!currentRatingToggle.Find("Empty").gameObject.activeInHierarchy && currentRatingToggle.Find("Ticked").gameObject.activeInHierarchy)
            {
                returnValue = ratingValueCount;
            }
            ratingValueCount++;
        }

        return returnValue;
    }

    /// <summary>
    /// Makes the pressed toggle the only ticked one; pressing an already ticked toggle changes
    /// nothing. On the first selection it plays a pop and enables the next button, adding
    /// PulseUIElement only while the button was not interactable, so the pulse is added once.
    /// </summary>
    public void ToggleRatingButton(int index)
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        Transform ratingToggle = ratingToggles[index];
        if (!(ratingToggle.Find("Ticked").gameObject.activeInHierarchy))
        {
            if(NoRatingTogglesActivated())
            {
                SoundManager.Instance.PlaySound(SoundManager.pop, "sfx", 1f, 1f);

                //animates a button in the idle state so needs to call an end func before contact.
                if(!ratingNextButton.interactable)
                {
                    ratingNextButton.interactable = true;
                    ratingNextButton.gameObject.AddComponent<PulseUIElement>();
                }
            }

            ResetRatingToggles();
            ratingToggle.Find("Empty").gameObject.SetActive(false);
            ratingToggle.Find("Ticked").gameObject.SetActive(true);
        }

        MCP.Log("Rating Screen - Selected Rating: " + MCP.Text("sessions_dynamic_rating_actionspace" + (index + 1).ToString("00")),1);
    }

    /// <summary>
    /// Opens the rating screen and resets the step counters to zero. It restarts the dial, clears
    /// the toggles, removes the poster, and returns the camera to its normal position.
    /// </summary>
    public void InitRate()
    {
        MCP.Log("InitRate called - reached rating screen ready for submission",1);

        ratingCanvasObj.SetActive(true);
        ratingProgressDial.ResetDial();
        ratingProgressDial.StartAnimation();
        currentRepeats = 0;
        currentActivityMaster = 0;
        maxAchievedActivityMaster = 0;
        hasInstructionChanged = true;

        // activeInHierarchy is still false when a parent is inactive, so the transition starts
        // only if the canvas is actually visible.
        if (ratingCanvasObj.activeInHierarchy)
        {
            StartCoroutine(RatingsStartTransition());
        }

        ResetRatingToggles();

        posterDisplayManager.TurnOffPosterDisplay();
        posterDataEntryForGroupV2 = null;
        posterDisplayManager.Set3DPosterVisibility(roomHolder.transform, posterDataEntryForGroupV2);

        GoToNormalCameraPosition();
    }

    

    /// <summary>
    /// Tester mode 1 restarts the session without rating. Otherwise a selection above index 4 opens
    /// the unable-to-perform popup instead of saving. Indexes 0 to 4, and -1 when nothing is
    /// ticked, go to SaveRatings.
    /// </summary>
    public void StartRatingProcess()
    {
        MCP.Log("StartRatingProcess called",1);
        if (MCP.exerciseTester == 1)
        {
            RestartSession();
            return;
        }

        if(GetRatingValueFromRatingToggles() > 4)
        {
            //Don't Save It, Open Unable To Perform Exercise Info Popup
            OpenUnableToPerformExerciseInfoPopup();
        }
        else
        {
            SaveRatings();
        }
    }
    #endregion RATING UI & LOGIC FUNCTIONS
}
