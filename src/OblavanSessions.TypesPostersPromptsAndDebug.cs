/*
 * Supports the session screen with a state enum, a fixed-size store for one exercise group's
 * instructions and repeat count, and layout fields for tutorial and overview elements. It also
 * runs UI slide and fade coroutines, camera moves between a normal view and a poster view, random
 * audio prompts, teardown on destroy, retries of reminder cancellation, and debug-menu handlers.
 * The camera moves share the cameraStart/End fields and cameraLerpTimer, and each new move stops
 * the running one before starting from wherever the camera currently is. The prompt pickers share
 * current/previous clip fields, so back-to-back picks avoid repeats. The debug handlers change MCP
 * profile and personalisation data in place, then refresh the avatar and the matching label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;

using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using UnityEngine.Playables;

public partial class OblavanSessions : MonoBehaviour
{
    #region -- Classes ------------------------------------------
    /// <summary>
    /// Phases of a session; Init is first, so it is the value of an unassigned field of this type.
    /// </summary>
    public enum InternalState
    {
        Init,
        Overview,
        Activity,
        Rate,
        Tutorial,
        MentalTask,
        MentalTaskTutorial,
        Exit
    }

    /// <summary>
    /// Both dictionaries start null and stay null until something assigns them, so readers must
    /// allow for an unpopulated instance.
    /// </summary>
    public class LowImpactExerciseCodeMappingGroupAudioLookupData
    {
        public Dictionary<string, string> codeMappings;
        public Dictionary<string, string> addAudioFromLookupToBeginningOfGroup;
    }

    /// <summary>
    /// Keeps up to 32 instruction strings in the order they were added, along with the group's
    /// flags and a pair of repeat counters.
    /// </summary>
    class GroupInstructions
    {
        /// <summary>
        /// Holds both the count of stored strings and the index of the next free slot in
        /// activityInstruction.
        /// </summary>
        int numberOfInstructions;
        /// <summary>
        /// The capacity is fixed at 32, so adding a 33rd string makes AddString throw
        /// IndexOutOfRangeException.
        /// </summary>
        string[] activityInstruction = new string[32];
        public bool hasRest;
        public bool hasTime;
        public bool hasReps;
        public bool hasRepsec;
        public bool hasTotalReps;
        /// <summary>
        /// originalRepeatAmount is the value restored by ResetAmountOfRepeats, while
        /// currentRepeatAmount is the copy that may change between resets.
        /// </summary>
        public int originalRepeatAmount;
        public int currentRepeatAmount;

        public GroupInstructions()
        {
            numberOfInstructions = 0;
            hasRest = false;
            hasTime = false;
            hasReps = false;
            hasRepsec = false;
            hasTotalReps = false;
            originalRepeatAmount = 0;
            currentRepeatAmount = 0;
        }

        /// <summary>
        /// Sets both counters, so a later reset returns to this amount.
        /// </summary>
        public void SetAmountOfRepeats(int amountOfRepeats)
        {
            originalRepeatAmount = amountOfRepeats;
            currentRepeatAmount = amountOfRepeats;
        }

        public void ResetAmountOfRepeats()
        {
            currentRepeatAmount = originalRepeatAmount;
        }

        /// <summary>
        /// Has no capacity check; a null argument is stored and still counted.
        /// </summary>
        public void AddString(string stringToAdd)
        {
            activityInstruction[numberOfInstructions] = stringToAdd;
            numberOfInstructions++;
        }

        /// <summary>
        /// An index of 32 or more throws, and an empty slot returns null, which is the same result
        /// as reading the array directly.
        /// </summary>
        public string GetString(int index)
        {
            if (activityInstruction[index] != null)
            {
                return activityInstruction[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the backing array itself, so it always has length 32 with nulls after the used
        /// slots, and writes through it change this store.
        /// </summary>
        public string[] GetStringArray()
        {
            return activityInstruction;
        }

        /// <summary>
        /// Returns the number of stored strings, not the array's capacity.
        /// </summary>
        public int GetArrayLength()
        {
            return numberOfInstructions;
        }

        /// <summary>
        /// Clears slots from the last used one downward and stops when the count reaches zero. For
        /// example, 3 stored strings clear slots 2, 1 and 0, then the fourth pass breaks.
        /// </summary>
        public void ClearStringArray()
        {
            for (int i = 0; i < activityInstruction.Length; i++)
            {
                if (numberOfInstructions <= 0)
                {
                    break;
                }
                activityInstruction[numberOfInstructions - 1] = null;
                numberOfInstructions--;
            }
            numberOfInstructions = 0;
        }

        /// <summary>
        /// Only overwrites a slot that already holds a string; an empty slot is left unchanged, so
        /// this can never append.
        /// </summary>
        public void ReplaceString(int index, string replaceString)
        {
            if (activityInstruction[index] != null)
            {
                activityInstruction[index] = replaceString;
            }
        }
    }
    #endregion -- Classes ------------------------------------------

    #region --- Member Variables -------------------------------------------------
    bool musicInSessions = true;
    public string debugExerciseID = string.Empty;
    private bool playedFirstLaunchAudio = true;
    bool isTeachingPhase = true;
    bool firstMT = true;

    /// <summary>
    /// Contains only a space character.
    /// </summary>
    char[] trimChars = new char[] { ' ' };

    /// <summary>
    /// Static, so these lists are shared by every instance and outlive any single OblavanSessions
    /// object.
    /// </summary>
    static List<string> todaysActivityIDs = new List<string>();
    static List<string> todaysActivityAltIDs = new List<string>();
    float teachingGoInterval = 2f;
    float minTeachingTimer = 4f;
    float minTeachingInterval = 7f;
    float teachingIntervalBeepTimer = -2f;
    int activitiesPerSession = 2;

    /// <summary>
    /// Static and shared; OnDestroy sets it back to false so the next session does not start
    /// paused.
    /// </summary>
    public static bool pauseActivated = false;


    float debugTimeScale = 1f;
    float handMoveDelay = 2f;
    float handMoveInterval = 1f;
    /// <summary>
    /// These offsets are computed from Screen.width and Screen.height when the component is
    /// created, so later resolution changes are not reflected. For example, a width of 1920 gives
    /// handStartPos.x = -480.
    /// </summary>
    Vector3 handStartPos = new Vector3(Screen.width * -0.25f, Screen.height * 0.01f, 0f);
    Vector3 handIconPos = new Vector3(Screen.width * -0.41f, Screen.height * 0.22f, 0f);
    Vector3 handGeneratePos = new Vector3(Screen.width * -0.34f, Screen.height * -0.14f, 0f);
    Vector3 handBeginPos = new Vector3(Screen.width * 0.43f, Screen.height * -0.43f, 0f);
    Vector3 handTogglePos = new Vector3(Screen.width * -0.26f, Screen.height * -0.01f, 0f);
    Vector3 handTooltipPos = new Vector3(Screen.width * -0.26f, Screen.height * -0.1f, 0f);
    Vector3 tutMentalTaskOnscreenPos = new Vector3(0f, 0f, 0f);
    Vector3 tutMentalTaskEndPos = new Vector3(Screen.width * -2f, 0f, 0f);
    /// <summary>
    /// The begin and end positions are identical, so the rating panel slides in from the left and
    /// leaves to the same offscreen point, about -2389 on a 1920-wide screen.
    /// </summary>
    Vector3 tutRatingBeginPos = new Vector3(Screen.width * -1.2443f, Screen.height * 0.1f, 0f);
    Vector3 tutRatingOnscreenPos = new Vector3(Screen.width * .225f, Screen.height * 0.1f, 0f);
    Vector3 tutRatingEndPos = new Vector3(Screen.width * -1.2443f, Screen.height * 0.1f, 0f);
    bool useExerciseSessionPrompts = true;

    /// <summary>
    /// Unlike the tutorial positions, these are fixed pixel values and do not scale with the
    /// screen.
    /// </summary>
    Vector3 overviewMainPos = new Vector3(680f, -21.3f, 0f);
    Vector3 overviewTextPos = new Vector3(852f, 0f, 0f);
    Vector3 overviewMiddlePos = new Vector3(472f, 0f, 0f);

    /// <summary>
    /// Both are overwritten by each camera move with the current FOV and the target FOV.
    /// </summary>
    float cameraStartFOV = 22f;
    float cameraEndFOV = 22f;

    /// <summary>
    /// Length in seconds of a full camera transition in LerpCameraToPosition.
    /// </summary>
    float cameraLerpDuration = 1.5f;
    #endregion --------------------------------------------------------------------

    #region --- IEnumerators -------------------------------------------------

    /// <summary>
    /// Starts from moveFrom rather than the object's current position. The RectTransform check runs
    /// on the coroutine's first step and throws before activeLerps is raised, so the counter only
    /// goes up for slides that actually run.
    /// </summary>
    private IEnumerator SmoothStepOblavanSessionsObjectPosition(GameObject objToMove, Vector3 moveFrom, Vector3 moveTo)
    {
        if (objToMove.GetComponent<RectTransform>() == null)
        {
            throw new ArgumentException("<color=red>GameObject must have a RectTransform Component</color>");
        }


        activeLerps++;
        float timer = 0f;

        {
            RectTransform rtrans = objToMove.GetComponent<RectTransform>();
            Vector3 startPos = moveFrom;
            // If the object is already within 0.1 of the target on x and y, the loop is skipped
            // and only the final snap runs.
            bool isInPosition = Mathf.Abs(rtrans.localPosition.x - moveTo.x) < 0.1f && Mathf.Abs(rtrans.localPosition.y - moveTo.y) < 0.1f;

            while (!isInPosition)
            {
                // Time advances at double rate, so a full slide takes about 0.5 seconds at time
                // scale 1.
                timer += Time.deltaTime * 2f;

                rtrans.localPosition = new Vector3(Mathf.SmoothStep(startPos.x, moveTo.x, timer),
                                                   Mathf.SmoothStep(startPos.y, moveTo.y, timer),
                                                   rtrans.localPosition.z);

                // The loop ends on the frame after the timer passes 1; the SmoothStep calls have
                // already clamped the position to the target by then.
                isInPosition = timer > 1f;

                yield return null;

            }
            // The snap also takes z from moveTo, whereas the loop kept the object's own z.
            rtrans.localPosition = moveTo;
        }

        activeLerps--;
    }

    /// <summary>
    /// Activates the object, then each step grows it by 100 units per second on both axes while its
    /// alpha falls by 1 per second, which ends after about one second of frame time. Alpha always
    /// restarts from 1 regardless of the Image's current colour. The original size is restored
    /// before the object is hidden.
    /// </summary>
    private IEnumerator ExpandToFadeGameObject(GameObject objToEx)
    {
        objToEx.SetActive(true);
        RectTransform objRectTransform = objToEx.GetComponent<RectTransform>();
        Image objImage = objToEx.GetComponent<Image>();
        Vector2 origSizeDelta = objRectTransform.sizeDelta;
        float alphaLerpValue = 1f;

        while (alphaLerpValue > 0f)
        {
            // Uses a single frame's delta, not a running total. For example, at 60 fps each step
            // adds about 1.67 to each dimension and removes about 0.0167 alpha, so roughly 60
            // steps are needed.
            float timer = Time.deltaTime * 1f;
            objRectTransform.sizeDelta = new Vector2(objRectTransform.sizeDelta.x + (timer * 100f),
                                               objRectTransform.sizeDelta.y + (timer * 100f));
            alphaLerpValue -= timer;
            objImage.color = new Color(objImage.color.r,
                                            objImage.color.g,
                                            objImage.color.b,
                                            alphaLerpValue);
            yield return new WaitForSeconds(0.01f);
        }

        objRectTransform.sizeDelta = origSizeDelta;

        objToEx.SetActive(false);

    }
    #endregion -----------------------------------------------------------------

    #region --- Helpers -------------------------------------------------

    void StopCurrentAudioInstruction()
    {
        // Checks that the list exists and is non-empty, that the index is in range, and that the
        // entry is loaded before indexing into its clips.
        if (instructionAudio != null && instructionAudio.Count > 0 && currentActivityMaster >= 0 && currentActivityMaster < instructionAudio.Count && instructionAudio[currentActivityMaster].loaded)
        {
            AudioClip clip = instructionAudio[currentActivityMaster].clips[instructionAudio[currentActivityMaster].currentClip];
            if (clip != null)
            {
                SoundManager.Instance.StopSound(clip);

            }
            instructionAudio[currentActivityMaster].Stop();
        }
    }

    /// <summary>
    /// The music and speech steps run only while SoundManager still exists, but the avatar
    /// position, sleep timeout and time scale are reset in every case.
    /// </summary>
    public void OnDestroy()
    {
        pauseActivated = false;

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.FadeSessionMusic(SoundManager.SESSIONS_MUSIC_VOLUME, 0f, 2f);
            SoundManager.Instance.SetBackgroundMusicEnabled(SoundManager.Instance.GetBackgroundMusicEnabled(), true);
            SoundManager.Instance.FadeMusicToFull(5f);
            SoundManager.Instance.StopSpeech();
            StopCurrentAudioInstruction();

            // Stops the onboarding audio only when MCP.exerciseTester is not 1.
            if (SoundManager.Instance.IsSoundPlaying(onboardingSessionsAudio) && MCP.exerciseTester != 1)
            {
                SoundManager.Instance.StopSound(onboardingSessionsAudio);
            }
        }

        AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Sessions);
        // Stopping a coroutine by name in Unity only affects coroutines that were started with
        // that string name.
        StopCoroutine("WaitForBeginBeforeStartingAnim");

        if (BuildID.IsMobileBuild())
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Undoes any change made by SetTimeScale, which alters Unity's global time scale and would
        // otherwise carry into the next scene.
        Time.timeScale = 1f;

        if (MCP.isDebug)
        {
            // In debug builds, restores the streak from properStreak, undoing any value set
            // through SetDebugStreak.
            MCP.userInfo.memberProfile.currentOblavanStreak = properStreak;
        }
    }
    #endregion ---------------------------------------------------------------

    #region --- Errors ------------------------------------------------------------

    /// <summary>
    /// Acts as the retry action for the error popup: it shows the waiting popup again and restarts
    /// the attempt count at 0.
    /// </summary>
    public void RetryCancelReminderNotificationsWithSessionsMode(string retrySessionsMode, Action<string> success)
    {
        CreateWaitingPopup(false);
        CancelReminderNotificationsWithSessionModeFailed(0, retrySessionsMode, success);
    }

    /// <summary>
    /// MCP's coroutine receives this method as its failure callback along with the current number,
    /// so each failure comes back here. Once the number goes above 3, the waiting popup is hidden
    /// and the error popup offers a fresh retry.
    /// </summary>
    public void CancelReminderNotificationsWithSessionModeFailed(int _retryNumber, string sessionsMode, Action<string> success)
    {

        if (_retryNumber > 3)
        {
            waitingPopup.gameObject.SetActive(false);
            MCP.CreateErrorPopup(RetryCancelReminderNotificationsWithSessionsMode, sessionsMode, success, sidebarCanvas);
        }
        else
        {
            StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(success, CancelReminderNotificationsWithSessionModeFailed, sessionsMode, _retryNumber));
        }
    }

    #endregion ---------------------------------------------------------------

    #region --- Poster ------------------------------------------------------------

    /// <summary>
    /// Entries are numbered from 1 while currentActivityMaster counts from 0, so master 0 matches
    /// group_no 1. The first match wins; if no entry matches or posterData is empty, the poster
    /// manager is called with null.
    /// </summary>
    public void GetPosterDataForGroup()
    {
        posterDataEntryForGroupV2 = null;

        if (currentActivityV2.posterData.Length > 0)
        {
            foreach (ActivityMatrixEditor.ActivityMatrixV2PosterDataEntry posterData in currentActivityV2.posterData)
            {
                if (posterData.group_no == currentActivityMaster + 1)
                {
                    posterDataEntryForGroupV2 = posterData;
                    break;
                }
            }

            if (MCP.isDebug && posterDataEntryForGroupV2 != null)
                Debug.Log(LitJson.JsonMapper.ToJson(posterDataEntryForGroupV2));
        }

        posterDisplayManager.Set3DPosterVisibility(roomHolder.transform, posterDataEntryForGroupV2);
    }

    /// <summary>
    /// Takes the camera's current state as the new starting point, so starting a move while another
    /// is running continues smoothly with no jump.
    /// </summary>
    public void GoToNormalCameraPosition()
    {
        Debug.Log("Going to normal camera position");
        if (cameraLerpCoroutine != null)
        {
            StopCoroutine(cameraLerpCoroutine);
        }

        cameraStartPos = mainCam.gameObject.transform.position;
        cameraEndPos = normalCameraPosition.transform.position;
        cameraStartRot = mainCam.gameObject.transform.rotation;
        cameraEndRot = normalCameraPosition.transform.rotation;

        cameraStartFOV = mainCam.fieldOfView;
        cameraEndFOV = normalCameraPosition.fov;

        cameraLerpTimer = 0f;
        cameraLerpCoroutine = StartCoroutine(LerpCameraToPosition());

    }

    /// <summary>
    /// Matches GoToNormalCameraPosition except that the target is posterCameraPosition; the init
    /// parameter is not read.
    /// </summary>
    public void GoToPosterCameraPosition(bool init = false)
    {
        Debug.Log("Going to poster camera position");
        if (cameraLerpCoroutine != null)
        {
            StopCoroutine(cameraLerpCoroutine);
        }

        cameraStartPos = mainCam.gameObject.transform.position;
        cameraEndPos = posterCameraPosition.transform.position;
        cameraStartRot = mainCam.gameObject.transform.rotation;
        cameraEndRot = posterCameraPosition.transform.rotation;

        cameraStartFOV = mainCam.fieldOfView;
        cameraEndFOV = posterCameraPosition.fov;

        cameraLerpTimer = 0f;
        cameraLerpCoroutine = StartCoroutine(LerpCameraToPosition());

    }

    /// <summary>
    /// Eases position, rotation and FOV using SmoothStep applied to the elapsed fraction. For
    /// example, with a duration of 1.5 s, t is 0.25 at 0.375 s and eases to 0.15625. The child
    /// camera named AvatarCamera copies every value so both views stay aligned.
    /// </summary>
    private IEnumerator LerpCameraToPosition()
    {
        float t = 0;
        Quaternion newCameraRotation = Quaternion.identity;
        Vector3 newCameraPosition = Vector3.zero;
        float newCameraFOV = 0f;
        while (mainCam != null)
        {
            cameraLerpTimer += Time.deltaTime;
            t = cameraLerpTimer / cameraLerpDuration;

            // After the final snap, the break still leads to the code below the loop, which writes
            // the same end values again.
            if (t > 1)
            {
                mainCam.gameObject.transform.position = cameraEndPos;
                mainCam.gameObject.transform.rotation = cameraEndRot;
                mainCam.fieldOfView = cameraEndFOV;

                mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().gameObject.transform.position = cameraEndPos;
                mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().gameObject.transform.rotation = cameraEndRot;
                mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().fieldOfView = cameraEndFOV;
                break;
            }

            newCameraPosition = Vector3.Lerp(cameraStartPos, cameraEndPos, Mathf.SmoothStep(0f, 1f, t));
            newCameraRotation = Quaternion.Lerp(cameraStartRot, cameraEndRot, Mathf.SmoothStep(0f, 1f, t));
            newCameraFOV = Mathf.Lerp(cameraStartFOV, cameraEndFOV, Mathf.SmoothStep(0f, 1f, t));

            mainCam.gameObject.transform.rotation = newCameraRotation;
            mainCam.gameObject.transform.position = newCameraPosition;
            mainCam.fieldOfView = newCameraFOV;

            mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().gameObject.transform.position = newCameraPosition;
            mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().gameObject.transform.rotation = newCameraRotation;
            mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().fieldOfView = newCameraFOV;

            yield return null;
        }

        mainCam.gameObject.transform.position = cameraEndPos;
        mainCam.gameObject.transform.rotation = cameraEndRot;
        mainCam.fieldOfView = cameraEndFOV;

        mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().gameObject.transform.position = cameraEndPos;
        mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().gameObject.transform.rotation = cameraEndRot;
        mainCam.gameObject.transform.Find("AvatarCamera").GetComponent<Camera>().fieldOfView = cameraEndFOV;

    }

    /// <summary>
    /// Shows the poster display for the current group's entry, which comes from
    /// GetPosterDataForGroup, or hides the display if it is already on.
    /// </summary>
    public void TogglePoster()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        if (posterDisplayManager.IsPosterDisplayOn())
        {
            posterDisplayManager.TurnOffPosterDisplay();
        }
        else
        {
            posterDisplayManager.TurnOnPosterDisplayWithSide(posterDataEntryForGroupV2);
        }
    }
    #endregion ---------------------------------------------------------------

    #region --- Exercise Prompts ------------------------------------------------------------

    /// <summary>
    /// Keeps drawing until the clip differs from both the previous halfway pick and the previous
    /// five-seconds pick. Once both previous picks are set and differ from each other, the loop can
    /// only end if prompts holds at least three distinct clips.
    /// </summary>
    AudioClip GetRandomHalfwayPrompt()
    {
        bool gotPrompt = false;
        while (!gotPrompt)
        {
            currentHalfwayPrompt = prompts[UnityEngine.Random.Range(0, prompts.Length)];
            if (currentHalfwayPrompt != previousHalfwayPrompt && currentHalfwayPrompt != previousFiveSecondsToGoPrompt)
            {
                gotPrompt = true;
                previousHalfwayPrompt = currentHalfwayPrompt;
            }
        }
        MCP.Log("Prompt Selected - Halfway - " + currentHalfwayPrompt.name);
        return currentHalfwayPrompt;
    }

    /// <summary>
    /// Mirrors GetRandomHalfwayPrompt, so the two cues never reuse the other's last clip or their
    /// own.
    /// </summary>
    AudioClip GetRandomFiveSecondsToGoPrompt()
    {
        bool gotPrompt = false;
        while (!gotPrompt)
        {
            currentFiveSecondsToGoPrompt = prompts[UnityEngine.Random.Range(0, prompts.Length)];
            if (currentFiveSecondsToGoPrompt != previousHalfwayPrompt && currentFiveSecondsToGoPrompt != previousFiveSecondsToGoPrompt)
            {
                gotPrompt = true;
                previousFiveSecondsToGoPrompt = currentFiveSecondsToGoPrompt;
            }
        }
        MCP.Log("Prompt Selected - Five Seconds To Go - " + currentFiveSecondsToGoPrompt.name);
        return currentFiveSecondsToGoPrompt;
    }

    /// <summary>
    /// Clears the current clips and the played flags but keeps the previous picks, so the next
    /// selections still avoid them.
    /// </summary>
    void StopPrompts()
    {
        if (currentHalfwayPrompt != null)
        {
            SoundManager.Instance.StopSound(currentHalfwayPrompt);
        }

        if (currentFiveSecondsToGoPrompt != null)
        {
            SoundManager.Instance.StopSound(currentFiveSecondsToGoPrompt);
        }

        currentHalfwayPrompt = null;
        currentFiveSecondsToGoPrompt = null;
        playedHalfway = false;
        playedFiveSecondsToGo = false;
    }
    #endregion ---------------------------------------------------------------

    #region --- Rating Systems ------------------------------------------------------------

    /// <summary>
    /// Raises today's exercise count by one, for example from 3 to 4. With no profile, the value is
    /// a local 2 and is not stored. The profile update is only started, and
    /// UpdateLastExerciseDaySuccess runs straight away without waiting for its result.
    /// </summary>
    public void SkipRatings()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        int newExerciseCount = 1;
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
            newExerciseCount = MCP.userInfo.memberProfile.todaysExerciseCount;
        newExerciseCount++;
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
            MCP.userInfo.memberProfile.todaysExerciseCount = newExerciseCount;

        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
            StartCoroutine(MCP.UpdateMemberProfile(null, UpdateMemberProfileFailed));
        UpdateLastExerciseDaySuccess();
    }
    #endregion ---------------------------------------------------------------

    #region --- Debug ------------------------------------------------------------

    /// <summary>
    /// TryParse sets the value to 0 when it fails, so unreadable text pauses time rather than
    /// reporting an error. For example, "abc" gives 0, "-2" is reset to 1, and "0.5" runs at half
    /// speed. The catch only handles exceptions such as a missing input field.
    /// </summary>
    public void SetTimeScale()
    {
        try
        {
            string timeInputValue = timeInputObj.text;
            debugTimeScale = 0f;
            float.TryParse(timeInputValue, out debugTimeScale);
            if (debugTimeScale < 0f)
            {
                debugTimeScale = 1f;
                Debug.LogError("TIME VALUE NOT VALID - MUST BE 0 OR ABOVE");
            }
        }
        catch
        {
            debugTimeScale = 1f;
            Debug.LogError("TIME VALUE NOT VALID");
        }

        Time.timeScale = debugTimeScale;
    }

    /// <summary>
    /// Unreadable text parses as 0, which is accepted and sets the streak to 0. Only values from 0
    /// to 500 inclusive are applied.
    /// </summary>
    public void SetDebugStreak()
    {
        try
        {
            string streakInputValue = streakInputObj.text;
            int newVal = 0;
            int.TryParse(streakInputValue, out newVal);
            if (newVal < 0 || newVal > 500)
            {
                Debug.LogError("STREAK VALUE NOT VALID - MUST BETWEEN 0 AND 500");
            }
            else
            {
                MCP.userInfo.memberProfile.currentOblavanStreak = newVal;
            }
        }
        catch
        {
            Debug.LogError("STREAK VALUE NOT VALID");
        }
    }

    /// <summary>
    /// Cycles the index for today's parity (even counts use index2, odd counts use index1) through
    /// 0, 1, 2 and back to 0, and bumps the other index if the two collide. For example, an even
    /// count with index1=0 and index2=2 wraps index2 to 0, which then moves index1 to 1.
    /// </summary>
    public void DebugMoveToNextEnvironment()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        if (MCP.userInfo.memberProfile.todaysExerciseCount % 2 == 0)
        {
            if (environmentIndex2 == 2)
            {
                environmentIndex2 = 0;
            }
            else
            {
                environmentIndex2++;
            }

            if (environmentIndex1 == environmentIndex2)
            {
                if (environmentIndex1 == 2)
                {
                    environmentIndex1 = 0;
                }
                else
                {
                    environmentIndex1++;
                }
            }
        }
        else
        {
            if (environmentIndex1 == 2)
            {
                environmentIndex1 = 0;
            }
            else
            {
                environmentIndex1++;
            }

            if (environmentIndex1 == environmentIndex2)
            {
                if (environmentIndex2 == 2)
                {
                    environmentIndex2 = 0;
                }
                else
                {
                    environmentIndex2++;
                }
            }
        }
        PersonalisationManager.ActivateNeededEnvironment(environments, MCP.appPersonalisationData, (MCP.userInfo.memberProfile.todaysExerciseCount % 2 == 0 ? environmentIndex2 : environmentIndex1));
    }

    public void OpenDebugMenu()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        debugMenu.SetActive(true);
    }

    public void CloseDebugMenu()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        debugMenu.SetActive(false);
    }

    /// <summary>
    /// Hair styles cycle from 0 to 5, then back to 0.
    /// </summary>
    public void DebugChangeHairStyle()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        foreach (MCP.AvatarPersonalisationSettingsData personalisationArea in MCP.appPersonalisationData.avatarPersonalisation)
        {
            if (personalisationArea.targetArea == MCP.AvatarPersonalisationTargetArea.HAIR)
            {
                if (personalisationArea.style == 5)
                {
                    personalisationArea.style = 0;
                }
                else
                {
                    personalisationArea.style = personalisationArea.style + 1;
                }
            }
        }
        ChangeDebugHairStyleText();
        PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);
    }

    void ChangeDebugHairStyleText()
    {
        debugHairStyleText.text = "Current: " + PersonalisationManager.GetStyleWithTargetArea(MCP.appPersonalisationData, MCP.AvatarPersonalisationTargetArea.HAIR).ToString();
    }



    /// <summary>
    /// Top styles cycle from 0 to 2.
    /// </summary>
    public void DebugChangeTopStyle()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        foreach (MCP.AvatarPersonalisationSettingsData personalisationArea in MCP.appPersonalisationData.avatarPersonalisation)
        {
            if (personalisationArea.targetArea == MCP.AvatarPersonalisationTargetArea.TOP)
            {
                if (personalisationArea.style == 2)
                {
                    personalisationArea.style = 0;
                }
                else
                {
                    personalisationArea.style = personalisationArea.style + 1;
                }

            }
        }
        ChangeDebugTopStyleText();
        PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);
    }

    void ChangeDebugTopStyleText()
    {
        debugTopStyleText.text = "Current: " + PersonalisationManager.GetStyleWithTargetArea(MCP.appPersonalisationData, MCP.AvatarPersonalisationTargetArea.TOP).ToString();
    }



    /// <summary>
    /// Bottoms styles cycle from 0 to 2.
    /// </summary>
    public void DebugChangeBottomsStyle()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        foreach (MCP.AvatarPersonalisationSettingsData personalisationArea in MCP.appPersonalisationData.avatarPersonalisation)
        {
            if (personalisationArea.targetArea == MCP.AvatarPersonalisationTargetArea.BOTTOMS)
            {
                if (personalisationArea.style == 2)
                {
                    personalisationArea.style = 0;
                }
                else
                {
                    personalisationArea.style = personalisationArea.style + 1;
                }
            }
        }
        ChangeDebugBottomsStyleText();
        PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);
    }

    void ChangeDebugBottomsStyleText()
    {
        debugBottomsStyleText.text = "Current: " + PersonalisationManager.GetStyleWithTargetArea(MCP.appPersonalisationData, MCP.AvatarPersonalisationTargetArea.BOTTOMS).ToString();
    }

    /// <summary>
    /// Builds a line such as "Exercise Component: E_4, Override 1 Component: O_7", listing
    /// overrides before additives. A slot appears only when its Enable flag is set and its
    /// component ID is non-zero.
    /// </summary>
    void ChangeCurrentComponentsText()
    {
        if (currentAnimator != null)
        {
            debugCurrentComponentsText.text = "Exercise Component: E_" + currentAnimator.GetInteger("EComponentID");

            for (int i = 1; i <= MAX_ADDITIONAL_COMPONENTS_TO_TRACK; i++)
            {
                if (currentAnimator.GetBool("O" + i + "Enable") && currentAnimator.GetInteger("O" + i + "ComponentID") != 0)
                {
                    debugCurrentComponentsText.text = debugCurrentComponentsText.text + ", Override " + i + " Component: O_" + currentAnimator.GetInteger("O" + i + "ComponentID");
                }
            }

            for (int i = 1; i <= MAX_ADDITIONAL_COMPONENTS_TO_TRACK; i++)
            {
                if (currentAnimator.GetBool("A" + i + "Enable") && currentAnimator.GetInteger("A" + i + "ComponentID") != 0)
                {
                    debugCurrentComponentsText.text = debugCurrentComponentsText.text + ", Additive " + i + " Component: A_" + currentAnimator.GetInteger("A" + i + "ComponentID");
                }
            }
        }
    }
    #endregion --- Debug ------------------------------------------------------------
}
