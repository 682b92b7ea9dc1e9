/*
 * Holds MCP's shared static state and helpers. ServerSettings is read from a text resource when
 * the class is first used, and its values fill the address fields below. The file also has the
 * per-endpoint URL fields, the member and session fields that scenes read, the logging overloads,
 * file helpers, the error popup and the server-request coroutines. Each request builds a form with
 * GetOblavanMultipartFormSection, adds its own fields and gives PostRequest a reply handler that
 * writes a static field, so callers read results from MCP's fields after success runs. On failure
 * the caller's callback gets the retry number plus one and the same arguments; EULA_Screen, for
 * one, retries until the number passes 3, then shows the error popup, whose retry starts again at
 * 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

//server settings, shared state, logging, files and the remaining server requests

public partial class MCP : MonoBehaviour
{
    /// <summary>
    /// The server and portal addresses and the password salt, read from Resources/ServerSettings.
    /// </summary>
    private class ServerSettings {
        /// <summary>
        /// Mapped by name from the resource's JSON; appBuild must be an AppBuild member name.
        /// </summary>
        public string appBuild;
        public string debugServer;
        public string stagingServer;
        public string productionServer;
        public string debugPortal;
        public string stagingPortal;
        public string productionPortal;
        public string secretKey;
    }

    /// <summary>
    /// Declared before the fields that read it, because static initializers in one file run in
    /// textual order. If the resource is missing or does not map, the type initializer throws and
    /// every later use of MCP's statics fails.
    /// </summary>
    private static readonly ServerSettings serverSettings = JsonMapper.ToObject<ServerSettings>(Resources.Load<TextAsset>("ServerSettings").text);

    /// <summary>
    /// Enum.Parse without an ignore-case flag is case-sensitive, so the settings value must match
    /// an AppBuild name exactly.
    /// </summary>
    public static AppBuild appBuild = (AppBuild)Enum.Parse(typeof(AppBuild), serverSettings.appBuild);
    /// <summary>
    /// Log(string, LogLevel) writes VERBOSE entries only while this is true; it starts false.
    /// </summary>
    public static bool isDebug;
    public static bool setBuildConfig;
    public static string debugServer = serverSettings.debugServer;
    public static string stagingServer = serverSettings.stagingServer;
    public static string productionServer = serverSettings.productionServer;
    public static string debugPortal = serverSettings.debugPortal;
    public static string stagingPortal = serverSettings.stagingPortal;
    public static string productionPortal = serverSettings.productionPortal;
    public static string secretKey = serverSettings.secretKey;
    public static string siteURL;
    public static string portalSiteURL;

    /// <summary>
    /// Each request method reads its field when it is called, not when the coroutine runs, so the
    /// address must be set before the call.
    /// </summary>
    public static string serverURL, inviteEmailURL, submitActivityRatingURL, getActivityDataURL, callExercisePickerURL, getActivityScheduleURL,
        getRatingHurtStrikesInfoURL, updateRatingHurtStrikesInfoURL, addNewRatingHurtStrikesRowAfterRestartURL, checkLoginURL, checkVersionURL,
        updateMemberProfileURL, updateEquipmentModeURL, memberProfileURL, getActivityLevelsURL, getCurrentOblavanDayURL, updateMemberStreakURL,
        updateCurrentInsightStateURL, updateInsightNumberURL, updateLastExerciseDayURL, getExtensionLevelThresholdURL, getDaysOnCourseURL,
        getCourseInfoURL, updateNextCourseURL, startNextCourseURL, getUserOrderStartStateURL, updateUserOrderStartStateURL, getAccountTypeInfoURL,
        getExperienceAwardedURL, getExperienceDataURL, isExerciseTesterURL, updateLastLoginURL, eulaURL, disclaimerURL, getEULADisclaimerDataURL,
        sendLogEmailURL, getCurrentInsightStateURL, deleteCurrentInsightStateURL, missedInsightCheckURL, getDaysSinceLastInsightURL,
        getInsightAssessmentSanityNumberURL, collectSAQuestionsURL, getPreviousSelfAssessmentResultsURL, getNotificationsURL, tripNotificationURL,
        getCommitmentFromServerURL, getProgressFromServerURL, getDaysToInsightFromServerURL, hasUserDoneReadingAssessmentURL, getCurrentStreakURL,
        getDaysDoneInTimeFrameURL, areOblavanBoostsActiveURL, updateSeenOblavanBoostURL, getServerMessageURL, getAppLinksURL,
        getWeeklyCommitmentDataURL, getBadgesProcessingDataURL, getBadgesCollectionURL, updateBadgesCollectionURL, updateBadgesViewedURL,
        getRemindersDataURL, updateRemindersDataURL, cancelReminderNotificationsURL, rescheduleReminderURL, refreshHasPaidURL, sendFacebookEmailURL,
        addXPURL, getGoalCategoriesURL, addGoalURL, getGoalsURL, updateGoalURL, getOverviewResultsURL, getSubCategoryResultsURL,
        getAdditionalRawResultsDataURL, getSelfAssessmentComparisonDataURL, getAppPersonalisationDataURL, updateAppPersonalisationDataURL,
        getAppDashboardNotificationsDataURL, updateAppDashboardNotificationURL;

    // Text resources
    public static Dictionary<string, string> textResources = new Dictionary<string, string>();
    public static List<string> textResourcePathsLoaded = new List<string>();
    public static bool textLoaded;
    public static bool textResourcesLoaded;

    // Member and session state shared between scenes
    public static string appType = "3";
    public static string appTypeVanity = "3";
    public static bool loginCompleted;
    public static bool isTransmitting;
    public static int daysOnCourse;
    public static int daysOnCourseVanity;
    public static int daysOnInsightAssessment;
    public static int commitmentDone;
    public static int todaysProgress;
    public static int daysToInsight;
    public static List<string> activitySchedule;
    public static bool gotActivitySchedule;
    public static string daysSinceLastInsight;
    public static bool hasDoneReadingAssessment;
    public static bool noRecentRating;
    public static int exerciseTester;
    public static OrderStartState userOrderStartState;
    public static int maintenanceCommitment;
    public static bool missedInsight;
    public static bool insightResultTutorialRunning;
    public static bool comingFromInsight;
    public static DateTime recentOblavanSessionDate = DateTime.MinValue;

    public static string logpath;
    public static int screenshotNumber;

    public static class HealthConditions { }

    /// <summary>
    /// Distinct from SolriVioUtility.LogType: the overload that takes this one writes a plain
    /// error, while the other prefixes the type name.
    /// </summary>
    public enum LogType {
        ERROR = 1,
    }

    public enum LogLevel {
        NORMAL = 0,
        VERBOSE = 1,
    }

    #region LOGGING AND FILES

    /// <summary>
    /// Every other Log overload except the MCP.LogType one ends in this call.
    /// </summary>
    public static void Log(string entry)
    {
        Debug.Log(entry);
    }

    /// <summary>
    /// The number is the indent level of the entry in the log.
    /// </summary>
    public static void Log(string entry, int level)
    {
        // Two spaces per level, with negative levels treated as zero: level 2 adds four spaces.
        Log(new string(' ', 2 * Math.Max(level, 0)) + entry);
    }

    public static void Log(List<string> entries)
    {
        Log(entries, 0);
    }

    public static void Log(List<string> entries, int level)
    {
        // Each entry is a separate log call at the same level; an empty list logs nothing.
        foreach (string entry in entries)
        {
            Log(entry, level);
        }
    }

    public static void Log(string entry, SolriVioUtility.LogType logType)
    {
        // The enum value's name in brackets, then the entry.
        Log("[" + logType + "] " + entry);
    }

    public static void Log(string entry, LogType logType)
    {
        // Only the entry is logged, as an error; the log type adds no text.
        Debug.LogError(entry);
    }

    /// <summary>
    /// Verbose entries are only written in a debug build.
    /// </summary>
    public static void Log(string entry, LogLevel logLevel)
    {
        // NORMAL always logs; VERBOSE logs only when isDebug is set.
        if (logLevel == LogLevel.NORMAL || isDebug)
            Log(entry);
    }

    /// <summary>
    /// One line per finished request: the status, the address and the time it took. The flags add
    /// the line to the debug overlay's network text and write out the body of the reply.
    /// </summary>
    public static void LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus status, UnityWebRequest request, TimeSpan timeTaken, Exception exception = null, bool addNetworkText = false, bool logMessage = false)
    {
        // For example "[SUCCESS] " followed by the address and " (250 ms)": elapsed milliseconds
        // rounded to no decimals.
        string entry = "[" + status + "] " + request.url + " (" + timeTaken.TotalMilliseconds.ToString("F0") + " ms)";
        // The request's error text and the exception go on the same line; the reply body, when
        // asked for, starts on the next line.
        if (!string.IsNullOrEmpty(request.error))
            entry += " " + request.error;
        if (exception != null)
            entry += " " + exception;
        if (logMessage && request.downloadHandler != null)
            entry += Environment.NewLine + request.downloadHandler.text;
        // Successes are logged one level indented; every other status goes out as a warning.
        if (status == NetworkCortexAfterRequestLogStatus.SUCCESS)
            Log(entry, 1);
        else
            Debug.LogWarning(entry);
        if (addNetworkText)
            DebugInfoOverlay.AddNetworkText(entry);
    }

    public static string ReadFile(string path, string fileName)
    {
        // A missing file throws FileNotFoundException to the caller.
        return File.ReadAllText(Path.Combine(path, fileName));
    }

    public static void CreateFile(string path, string fileName)
    {
        // Creates the folder and any missing parents first. File.Create empties an existing file,
        // and Dispose closes the handle so that a later WriteFile can open it.
        Directory.CreateDirectory(path);
        File.Create(Path.Combine(path, fileName)).Dispose();
    }

    public static void WriteFile(string path, string fileName, string contents)
    {
        // Replaces the whole file; the folder must already exist, so CreateFile comes first for a
        // new folder.
        File.WriteAllText(Path.Combine(path, fileName), contents);
    }

    #endregion

    #region POPUPS AND LINKS

    /// <summary>
    /// Shows the error popup under the parent; its retry button closes it and calls retry with the
    /// arguments given.
    /// </summary>
    public static void CreateErrorPopup<T1>(Action<T1> retry, T1 arg1, GameObject parent)
    {
        // Each generic overload wraps the retry and its arguments in one closure, so the retry
        // uses the argument values given when the popup was made.
        CreateErrorPopup(() => retry(arg1), parent);
    }

    public static void CreateErrorPopup<T1, T2>(Action<T1, T2> retry, T1 arg1, T2 arg2, GameObject parent)
    {
        CreateErrorPopup(() => retry(arg1, arg2), parent);
    }

    public static void CreateErrorPopup<T1, T2, T3>(Action<T1, T2, T3> retry, T1 arg1, T2 arg2, T3 arg3, GameObject parent)
    {
        CreateErrorPopup(() => retry(arg1, arg2, arg3), parent);
    }

    private static void CreateErrorPopup(Action retry, GameObject parent)
    {
        // The prefab is loaded on the first popup and kept in errorPopupPrefab for later ones.
        if (errorPopupPrefab == null)
            errorPopupPrefab = Resources.Load<GameObject>("Prefabs/GUI Elements/ErrorPopup");
        GameObject popup = Instantiate(errorPopupPrefab, parent.transform);
        // Made the last sibling so it draws above the parent's other children.
        popup.transform.SetAsLastSibling();
        // The prefab needs a child named RetryButton with a Button; if it has none, this line
        // throws.
        popup.transform.Find("RetryButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
            // Destroyed before retry runs, so a retry that fails again shows a fresh popup instead
            // of leaving this one on screen.
            Destroy(popup);
            retry();
        });
    }

    public static void OpenPaymentLink()
    {
        // The link id is the base name plus the app-type postfix from SolriVioUtility, looked up
        // through GetAppLinkByID.
        Application.OpenURL(GetAppLinkByID("paymentURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }

    public static void OpenBookACallLink()
    {
        Application.OpenURL(GetAppLinkByID("bookACallURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }

    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 text, as the server hashes passwords.
    /// </summary>
    public static string Md5Sum(string strToEncrypt)
    {
        // MD5 gives 16 bytes, each written as two lower-case hex digits, so the result is always
        // 32 characters.
        byte[] hashBytes = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(strToEncrypt));
        StringBuilder hashString = new StringBuilder();
        foreach (byte b in hashBytes)
        {
            hashString.Append(b.ToString("x2"));
        }
        return hashString.ToString();
    }

    #endregion

    #region SERVER REQUESTS

    /// <summary>
    /// Posts the form and hands a non-empty reply to handleReply, then calls success. A transport
    /// error, an empty reply or an exception while handling the reply calls failed instead.
    /// </summary>
    private static IEnumerator PostRequest(string url, List<IMultipartFormSection> form, Action<string> handleReply, Action success, Action failed)
    {
        // Wall-clock start, so the logged time includes every frame spent waiting for the reply.
        DateTime startTime = DateTime.Now;

        // The using block disposes the request after the callbacks have run, including on the
        // yield break below.
        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            yield return request.SendWebRequest();

            TimeSpan timeTaken = DateTime.Now.Subtract(startTime);

            // A non-empty error wins over any body, and handleReply is not called.
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
                failed();
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                try
                {
                    // handleReply may be null for requests whose reply is not read. An exception
                    // it throws, such as bad JSON or a non-number, turns into failed, and success
                    // is then not called.
                    handleReply?.Invoke(request.downloadHandler.text);
                }
                catch (Exception e)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, e);
                    failed();
                    yield break;
                }
                // Logged as a success only after the handler returned, so a handler exception is
                // logged once, as EXCEPTION.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
                success?.Invoke();
            }
            else
            {
                // An empty body counts as a failure even without an error, so a request with a
                // null handler still needs the server to send something back.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
                failed();
            }
        }
    }

    /// <summary>
    /// The reply is encrypted as the login reply is, and holds the member profile.
    /// </summary>
    public static IEnumerator GetMemberProfile(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // The decrypted text is trimmed of spaces, tabs, line breaks and NUL characters before
        // parsing. Called with 0, the first failure passes 1 to callbackFailed, which the caller
        // passes back into this method for the next try.
        return PostRequest(memberProfileURL, GetOblavanMultipartFormSection(),
            reply => userInfo.memberProfile = JsonMapper.ToObject<MemberProfile>(Crypto_MELNETRA.DECRYPT(reply).Trim(' ', '\t', '\r', '\n', '\0')),
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    /// <summary>
    /// The reply is "1" for an exercise tester and "0" for everyone else.
    /// </summary>
    public static IEnumerator IsExerciseTester(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Int32.Parse throws on any reply that is not a whole number, and PostRequest turns that
        // into failed.
        return PostRequest(isExerciseTesterURL, GetOblavanMultipartFormSection(),
            reply => exerciseTester = Int32.Parse(reply),
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    public static IEnumerator GetAccountTypeInfo(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        return PostRequest(getAccountTypeInfoURL, GetOblavanMultipartFormSection(),
            reply => accountTypeInfo = JsonMapper.ToObject<UserAccountTypeInfo>(reply),
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    /// <summary>
    /// Replaces the member's current and next course; either is null when the member has none.
    /// </summary>
    public static IEnumerator GetCourseInfo(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        return PostRequest(getCourseInfoURL, GetOblavanMultipartFormSection(), reply =>
            {
                // The current and next course, the next product guid and the maintenance start
                // date are all written from this one reply.
                CourseInfoParent courseInfo = JsonMapper.ToObject<CourseInfoParent>(reply);
                userInfo.currentCourseInfo = courseInfo.current;
                userInfo.nextCourseInfo = courseInfo.next;
                userInfo.next_product_guid = courseInfo.next_product_guid;
                userInfo.maintenance_start_date = courseInfo.maintenance_start_date;
            },
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    /// <summary>
    /// The server starts the member's next course from today; callers fetch the profile and course
    /// again afterwards.
    /// </summary>
    public static IEnumerator StartNextCourse(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // No reply handler: only a non-empty reply counts as success.
        return PostRequest(startNextCourseURL, GetOblavanMultipartFormSection(), null,
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    public static IEnumerator UpdateLastLogin(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        return PostRequest(updateLastLoginURL, GetOblavanMultipartFormSection(), null,
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    public static IEnumerator GetUserOrderStartState(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // The reply is the enum's number and is cast as it is, so a number that names no
        // OrderStartState member is stored unchanged.
        return PostRequest(getUserOrderStartStateURL, GetOblavanMultipartFormSection(),
            reply => userOrderStartState = (OrderStartState)Int32.Parse(reply),
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    public static IEnumerator UpdateUserOrderStartState(Action callbackSuccess, Action<int, OrderStartState, Action> callbackFailed, OrderStartState orderStartState, int _retryNumber = 0)
    {
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("orderStartState", ((int)orderStartState).ToString()));
        // userOrderStartState takes the value that was sent, not anything from the reply, and only
        // after a non-empty reply. On failure the state goes back too, so a retry sends the same
        // one.
        return PostRequest(updateUserOrderStartStateURL, form,
            reply => userOrderStartState = orderStartState,
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, orderStartState, callbackSuccess));
    }

    public static IEnumerator GetActivityLevels(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // The reply replaces exerciseLevels as a whole.
        return PostRequest(getActivityLevelsURL, GetOblavanMultipartFormSection(),
            reply => exerciseLevels = JsonMapper.ToObject<ExercisePickerActivities>(reply),
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    public static IEnumerator GetExtensionLevelThreshold(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // The reply is not read; only its presence decides between success and failed.
        return PostRequest(getExtensionLevelThresholdURL, GetOblavanMultipartFormSection(), null,
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    public static IEnumerator GetCurrentStreak(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Writes into the member profile, so userInfo.memberProfile must already be loaded;
        // otherwise the handler throws and failed runs.
        return PostRequest(getCurrentStreakURL, GetOblavanMultipartFormSection(),
            reply => userInfo.memberProfile.currentOblavanStreak = Int32.Parse(reply),
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, callbackSuccess));
    }

    /// <summary>
    /// The number of days in the last windowDays on which the member did numExercisesPerDay
    /// exercises: the commitment shown to maintenance members.
    /// </summary>
    public static IEnumerator GetDaysDoneInTimeframe(Action callbackSuccess, Action<int, int, int, Action> callbackFailed, int windowDays, int numExercisesPerDay, int _retryNumber = 0)
    {
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // Both numbers go as form fields and come back on failure, so a retry asks about the same
        // window: for example, 7 days at 1 exercise a day.
        form.Add(new MultipartFormDataSection("windowDays", windowDays.ToString()));
        form.Add(new MultipartFormDataSection("numExercisesPerDay", numExercisesPerDay.ToString()));
        return PostRequest(getDaysDoneInTimeFrameURL, form,
            reply => maintenanceCommitment = Int32.Parse(reply),
            callbackSuccess, () => callbackFailed?.Invoke(++_retryNumber, windowDays, numExercisesPerDay, callbackSuccess));
    }

    /// <summary>
    /// Marks the dashboard notification as actioned; success is handed the action to run next.
    /// </summary>
    public static IEnumerator UpdateAppDashboardNotification(Action<Action> callbackSuccess, Action<int, string, Action, Action<Action>> callbackFailed, string notificationGUID, Action notificationAction, int _retryNumber = 0)
    {
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("notification_guid", notificationGUID));
        // Success gets notificationAction, so the caller runs the notification's action only after
        // the server has recorded it. On failure the GUID, the action and the success callback are
        // handed back for a retry.
        return PostRequest(updateAppDashboardNotificationURL, form, null,
            () => callbackSuccess?.Invoke(notificationAction), () => callbackFailed?.Invoke(++_retryNumber, notificationGUID, notificationAction, callbackSuccess));
    }

    #endregion
}
