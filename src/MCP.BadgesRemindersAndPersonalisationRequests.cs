/*
 * Every coroutine here except the first method posts the Oblavan multipart form, plus any
 * request-specific fields, to its own endpoint URL and then waits for the response. It sorts the
 * outcome into four cases, each logged through LogAfterNetworkCortexRequest: transport error,
 * empty body, JSON parse failure, or success. Fetch methods store parsed JSON in shared static
 * fields such as experienceData, badgeCollection, remindersData and appPersonalisationData, and
 * only then signal success. UpdateRemindersData reads remindersData back out, so it relies on that
 * field already being filled. GetAppLinkByID is separate: it builds a link from appLinksData by
 * substituting placeholder keywords.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using OneSignalSDK;

public partial class MCP : MonoBehaviour
{
    /// <summary>
    /// Returns the link of the first appLinksData entry whose linkID matches id, with its
    /// placeholder keywords replaced; if no entry matches, it returns the literal string "ERROR"
    /// rather than null or empty, so callers must compare against that string.
    /// </summary>
    public static string GetAppLinkByID(string id)
    {
        // hasLink is what separates "found" from "not found", because a matched link may itself be
        // an empty string after replacement.
        bool hasLink = false;
        string link = string.Empty;
        // The loop scans in list order and stops at the first match, so if linkIDs are duplicated,
        // later entries are never reachable.
        foreach (AppLink appLink in appLinksData.appLinks)
        {
            if (appLink.linkID.Equals(id))
            {
                hasLink = true;
                link = appLink.link;
                // User-specific keywords are replaced only when both userInfo and memberProfile
                // exist; otherwise those keywords stay in the returned link unreplaced, while the
                // server and portal keywords below are still replaced.
                if (userInfo != null && userInfo.memberProfile != null)
                {
                    link = link.Replace(appLinksData.userGUIDReplaceKeyword, userInfo.guid);
                    // The keyword gets currentInsightNumberVanity minus one, floored at zero
                    // through a float Clamp. For example, 5 becomes "4", and 0 becomes -1, which
                    // is clamped to "0". The plus-one keyword on the next line receives the raw
                    // value.
                    link = link.Replace(appLinksData.insightNumberVanityReplaceKeyword, Mathf.Clamp(userInfo.memberProfile.currentInsightNumberVanity - 1, 0, float.MaxValue).ToString());
                    link = link.Replace(appLinksData.insightNumberVanityPlusOneReplaceKeyword, userInfo.memberProfile.currentInsightNumberVanity.ToString());
                    link = link.Replace(appLinksData.oblavanLoginAccessTokenKeyword, userInfo.oblavanLoginAccessToken);
                    link = link.Replace(appLinksData.oblavanLoginAuthTokenKeyword, userInfo.oblavanLoginAuthToken);
                }
                // Server and portal URLs are substituted after the user tokens and regardless of
                // login state, so a user value that happens to contain one of these keywords would
                // also be replaced here.
                link = link.Replace(appLinksData.serverURLReplaceKeyword, siteURL);
                link = link.Replace(appLinksData.portalURLReplaceKeyword, portalSiteURL);
                break;
            }
        }

        if (hasLink)
        {
            Log($"GetAppLinkByID() - {id}", 1);
            return link;
        }

        return "ERROR";
    }

    #region GetWeeklyCommitmentData

    /// <summary>
    /// Every request in this file follows the same pattern. It posts the shared Oblavan form plus any
    /// extra fields and waits for the response. On a transport error or an empty body, it calls
    /// callbackFailed with the retry number already incremented, along with the original arguments,
    /// so the caller can restart the same request. Whether and how often to retry is left to that
    /// callback.
    /// </summary>
    public static IEnumerator GetWeeklyCommitmentData(Action<string> callbackSuccess, Action<int, bool, Action<string>> callbackFailed, int _retryNumber, bool trimExtraDates)
    {
        // The start time is taken before the form is built, so the logged duration covers form
        // assembly plus the network round trip, measured in wall-clock time.
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // The flag goes over the wire as the strings "1" or "0". The unchanged bool is handed back
        // to callbackFailed so that a retry sends the same value.
        form.Add(new MultipartFormDataSection("trimExtraDates", trimExtraDates ? "1" : "0"));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getWeeklyCommitmentDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // duration is computed once and shared by whichever log branch runs below.
            TimeSpan duration = DateTime.Now.Subtract(startTime);

            // A non-empty request.error means transport or HTTP failure; the response body is not
            // inspected at all in that case.
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, trimExtraDates, callbackSuccess);
            }
            else
            {
                // A response with no download handler or an empty body is treated as a failure
                // (NO_RESPONSE), even when the request itself reported no error.
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    // This method does no parsing: the raw response text goes straight to
                    // callbackSuccess, and interpreting it is the caller's job.
                    callbackSuccess?.Invoke(request.downloadHandler.text);
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, trimExtraDates, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region GetExperienceAwardedForExercise

    /// <summary>
    /// Posts the user's current streak and stores the parsed reply in the static
    /// experienceRewardData before invoking callbackSuccess. userInfo and its memberProfile must be
    /// set when the coroutine starts, because the streak is read before any yield.
    /// </summary>
    public static IEnumerator GetExperienceAwardedForExercise(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // The streak is read once, when the form is built; a retry started from callbackFailed
        // reads it again, so the retry sends whatever the streak is at that point.
        form.Add(new MultipartFormDataSection("streak", userInfo.memberProfile.currentOblavanStreak.ToString()));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getExperienceAwardedURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // If JsonMapper throws, experienceRewardData keeps its previous value.
                        // Because callbackSuccess runs inside the same try, an exception thrown
                        // from it is also logged as EXCEPTION and routed to callbackFailed after
                        // the field has already been replaced.
                        experienceRewardData = JsonMapper.ToObject<ExperienceRewardData>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();

                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    }
                    catch(Exception exception)
                    {
                        // A parse failure counts as a retryable failure, just like a transport
                        // error, and the retry counter is incremented in the same way.
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, duration, exception);
                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region GetExperienceData

    /// <summary>
    /// Posts an experience amount and stores the reply in the static experienceData.
    /// experienceRewarded is passed back to callbackFailed unchanged, so a retry doubles the
    /// original value again rather than doubling an already doubled one.
    /// </summary>
    public static IEnumerator GetExperienceData(Action callbackSuccess, Action<int, float, Action> callbackFailed, float experienceRewarded, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // The value is sent doubled and formatted with float.ToString. For example, 15 is sent as
        // "30", and 2.5 is sent as "5".
        form.Add(new MultipartFormDataSection("experienceAwarded", (experienceRewarded * 2).ToString()));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getExperienceDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                // The prefix increment means the first failure of a call made with _retryNumber 0
                // reports 1 to callbackFailed.
                callbackFailed?.Invoke(++_retryNumber, experienceRewarded, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        experienceData = JsonMapper.ToObject<ExperienceData>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();

                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    }
                    catch (Exception exception)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, duration, exception);
                        callbackFailed?.Invoke(++_retryNumber, experienceRewarded, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, experienceRewarded, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region GetBadgeProcessingData

    /// <summary>
    /// Fetches a list of badge processing entries and replaces the static badgeProcessingData with
    /// it; the form carries only the shared Oblavan fields.
    /// </summary>
    public static IEnumerator GetBadgeProcessingData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getBadgesProcessingDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // The body must be a JSON array. A single object or any other shape
                        // throws, which takes the EXCEPTION path and leaves the old list in place.
                        badgeProcessingData = JsonMapper.ToObject<List<BadgeProcessingData>>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();

                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    }
                    catch (Exception exception)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, duration, exception);
                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region GetBadgeCollection

    /// <summary>
    /// Fetches the user's badge list into the static badgeCollection; other code reads that field
    /// after callbackSuccess fires.
    /// </summary>
    public static IEnumerator GetBadgeCollection(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getBadgesCollectionURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // The whole list is replaced, not merged, so any entries held locally but
                        // missing from the response are dropped.
                        badgeCollection = JsonMapper.ToObject<List<Badge>>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();

                        // Unlike the other success logs in this group, this call passes extra
                        // arguments, including the isDebug flag, to LogAfterNetworkCortexRequest.
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration, null, true, isDebug);
                    }
                    catch (Exception exception)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, duration, exception);
                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region UpdateBadgeCollection

    /// <summary>
    /// Asks the server to update the badge collection, optionally with a JSON description of the
    /// target. canvas is not used by the request; it is only carried through to callbackFailed so
    /// that a retry receives it again.
    /// </summary>
    public static IEnumerator UpdateBadgeCollection(Action callbackSuccess, Action<int, GameObject, string, Action> callbackFailed, GameObject canvas, string targetInformationJSON = "", int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // An empty or null targetInformationJSON leaves the field out of the form entirely rather
        // than sending an empty value.
        if (!string.IsNullOrEmpty(targetInformationJSON))
            form.Add(new MultipartFormDataSection("targetInformationJSON", targetInformationJSON));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(updateBadgesCollectionURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, canvas, targetInformationJSON, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);

                    // The body is read as an integer count. If parsing fails, TryParse leaves
                    // result at 0. So "3" gives 3, while "ok" or "2.5" gives 0.
                    int result = 0;
                    int.TryParse(request.downloadHandler.text, out result);
                    // Only a positive result triggers RedoBadges, and only when the main camera
                    // carries a Profile_Screen component; on other screens the update goes through
                    // without a refresh.
                    if (result > 0 && Camera.main.GetComponent<Profile_Screen>() != null)
                    {
                        Camera.main.GetComponent<Profile_Screen>().RedoBadges();
                    }
                    // callbackSuccess runs for any non-empty body, including a zero or unparsable
                    // result, so success here means "the server answered", not "badges changed".
                    callbackSuccess?.Invoke();
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, canvas, targetInformationJSON, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region UpdateBadgesViewed

    /// <summary>
    /// Tells the server that badges have been viewed. The response body is not read beyond checking
    /// that it is non-empty, and no local field is changed.
    /// </summary>
    public static IEnumerator UpdateBadgesViewed(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(updateBadgesViewedURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                // A non-empty body of any content counts as success.
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    callbackSuccess?.Invoke();
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region GetRemindersData

    /// <summary>
    /// Loads the reminder list into the static remindersData. _retryNumber has no default here, so
    /// every caller must pass the starting count explicitly.
    /// </summary>
    public static IEnumerator GetRemindersData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getRemindersDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // This is the list that UpdateRemindersData later serialises and sends
                        // back, so the two methods must be used in that order, with edits made to
                        // this field in between.
                        remindersData = JsonMapper.ToObject<List<Reminder>>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();

                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    }
                    catch (Exception exception)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, duration, exception);
                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region UpdateRemindersData

    /// <summary>
    /// Sends the current contents of the static remindersData back to the server; nothing is passed
    /// in. A retry started from callbackFailed re-serialises the field, so it sends whatever the
    /// list holds at that moment.
    /// </summary>
    public static IEnumerator UpdateRemindersData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // Serialisation happens before the request is sent, so edits made to remindersData while
        // the request is in flight are not included in this attempt.
        form.Add(new MultipartFormDataSection("newRemindersDataJSON", JsonMapper.ToJson(remindersData)));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(updateRemindersDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    callbackSuccess?.Invoke();
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region CancelReminderNotificationWithSessionMode

    /// <summary>
    /// Asks the server to cancel reminder notifications for one session mode. On success,
    /// callbackSuccess receives the sessionMode that was passed in, not the response text, which
    /// lets one handler serve several modes.
    /// </summary>
    public static IEnumerator CancelReminderNotificationWithSessionMode(Action<string> callbackSuccess, Action<int, string, Action<string>> callbackFailed, string sessionMode, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("sessionMode", sessionMode));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(cancelReminderNotificationsURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, sessionMode, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    // The response body is discarded; only its presence was checked above.
                    callbackSuccess?.Invoke(sessionMode);
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, sessionMode, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region RescheduleReminderWithSessionMode

    /// <summary>
    /// Asks the server to reschedule the reminder for a session mode, posted under the field name
    /// "sessionsMode". _retryNumber has no default, and sessionMode is returned to callbackFailed
    /// for the retry.
    /// </summary>
    public static IEnumerator RescheduleReminderWithSessionMode(Action callbackSuccess, Action<int, string, Action> callbackFailed, string sessionMode, int _retryNumber)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("sessionsMode", sessionMode));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(rescheduleReminderURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, sessionMode, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    callbackSuccess?.Invoke();
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, sessionMode, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region GetAppPersonalisationData

    /// <summary>
    /// Fetches the environment and avatar personalisation into the static appPersonalisationData,
    /// which replaces the previous object only when parsing succeeds.
    /// </summary>
    public static IEnumerator GetAppPersonalisationData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getAppPersonalisationDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // The reply is deserialised as a single object; a list or any other shape
                        // throws and is handled as a retryable failure.
                        appPersonalisationData = JsonMapper.ToObject<AppPersonalisationData>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();

                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    }
                    catch (Exception exception)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, duration, exception);
                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region UpdateAppPersonalisationData

    /// <summary>
    /// Sends the environment type and the avatar personalisation, serialised as JSON, taken from
    /// data. The static appPersonalisationData is not touched, so keeping the local copy in sync is
    /// up to the caller.
    /// </summary>
    public static IEnumerator UpdateAppPersonalisationData(Action callbackSuccess, Action<int, AppPersonalisationData, Action> callbackFailed, AppPersonalisationData data, int _retryNumber)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // Only these two members of data are posted. The same data reference is handed back on
        // failure, so changes made to that object before a retry will be sent on the retry.
        form.Add(new MultipartFormDataSection("environmentType", data.environmentType));
        form.Add(new MultipartFormDataSection("avatarPersonalisationJSON", JsonMapper.ToJson(data.avatarPersonalisation)));
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(updateAppPersonalisationDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, data, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    callbackSuccess?.Invoke();
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, data, callbackSuccess);
                }
            }
        }
    }

    #endregion

    #region GetAppDashboardNotificationsData

    /// <summary>
    /// Fetches the dashboard notification entries and replaces the static
    /// appDashboardNotificationData list, following the same parse-then-callback flow as the other
    /// fetch methods.
    /// </summary>
    public static IEnumerator GetAppDashboardNotificationsData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(getAppDashboardNotificationsDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            TimeSpan duration = DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, duration);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // The body must be a JSON array. If parsing fails, the previous list stays
                        // in place and callbackFailed is called with the incremented retry number.
                        appDashboardNotificationData = JsonMapper.ToObject<List<AppDashboardNotificationData>>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();

                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, duration);
                    }
                    catch (Exception exception)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, duration, exception);
                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, duration);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    #endregion
}
