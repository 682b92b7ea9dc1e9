using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

public partial class MCP : MonoBehaviour
{
    /// <summary>
    /// Success here means no transport error and a non-empty body; the body content itself is
    /// ignored. A reply with no error but an empty body counts as NO_RESPONSE and goes to the
    /// failure callback.
    /// </summary>
    public static IEnumerator SendFacebookEmail(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();

        // The using block disposes the request once the result has been handled. The body text
        // must therefore be read inside this block.
        using (UnityWebRequest request = UnityWebRequest.Post(sendFacebookEmailURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                // timeTaken covers form building plus the whole wait for the reply, measured with
                // the local wall clock.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    // The retry count is pre-incremented, so the first failure reports 1 and each
                    // later attempt reports one more. The original callbackSuccess is handed back
                    // so the failure handler can start this coroutine again with the same
                    // arguments.
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);

                // Call the return function if provided
                if (callbackSuccess != null)
                {
                    callbackSuccess();
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the paid status. On a non-empty reply, the raw response text is stored in
    /// userInfo.hasPaid without any parsing.
    /// </summary>
    public static IEnumerator RefreshHasPaid(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(refreshHasPaidURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);

                // Assign Profile info to userInfo
                userInfo.hasPaid = request.downloadHandler.text;

                // Call the return function if provided
                if (callbackSuccess != null)
                {
                    callbackSuccess();
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// Adds XP to the profile. The amount is returned to the failure callback so a retry posts the
    /// same value.
    /// </summary>
    public static IEnumerator AddXPToProfile(Action callbackSuccess, Action<int, float, Action> callbackFailed, float xpToAdd, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // The float is converted with its default ToString, so 12.5 is sent as "12.5" under the
        // current culture's number format.
        form.Add(new MultipartFormDataSection("xpToAdd", xpToAdd.ToString()));

        using (UnityWebRequest request = UnityWebRequest.Post(addXPURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, xpToAdd, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);

                // Call the return function if provided
                if (callbackSuccess != null)
                {
                    callbackSuccess();
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, xpToAdd, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// Both activity IDs are posted as given, and the raw reply text is passed to callbackSuccess.
    /// Parsing of that reply is left to the caller.
    /// </summary>
    public static IEnumerator AreOblavanBoostsActive(Action<string> callbackSuccess, Action<int, string, string, Action<string>> callbackFailed, string activity1ID, string activity2ID, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("activityID1", activity1ID));
        form.Add(new MultipartFormDataSection("activityID2", activity2ID));

        using (UnityWebRequest request = UnityWebRequest.Post(areOblavanBoostsActiveURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, activity1ID, activity2ID, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);

                // Call the return function if provided
                if (callbackSuccess != null)
                {
                    // The caller receives the body text exactly as returned, with no trimming.
                    callbackSuccess(request.downloadHandler.text);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, activity1ID, activity2ID, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// returnToOverview is not sent to the server. It is only carried through so the success
    /// callback, or a retry, receives the same flag.
    /// </summary>
    public static IEnumerator UpdateSeenOblavanBoost(Action<bool> callbackSuccess, Action<int, int, bool, Action<bool>> callbackFailed, int seenOblavanBoost, bool returnToOverview = false, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // The int is sent in its decimal string form, for example 2 becomes "2".
        form.Add(new MultipartFormDataSection("seenOblavanBoost", seenOblavanBoost.ToString()));

        using (UnityWebRequest request = UnityWebRequest.Post(updateSeenOblavanBoostURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, seenOblavanBoost, returnToOverview, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);

                // Call the return function if provided
                if (callbackSuccess != null)
                {
                    // The success callback gets back the flag passed in, not anything from the
                    // response.
                    callbackSuccess(returnToOverview);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, seenOblavanBoost, returnToOverview, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// Fetches the current day number. Success requires a reply that parses as an Int32; otherwise
    /// the failure callback is used.
    /// </summary>
    public static IEnumerator GetCurrentOblavanDayFromRatings(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(getCurrentOblavanDayURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                // TryParse writes straight into currentOblavanDay. On a failed parse, the out
                // parameter is set to 0, so a non-numeric reply resets the stored day to 0 before
                // the failure callback runs. The value is later sent as "oblavanDay" by
                // SubmitActivityRating.
                if (Int32.TryParse(request.downloadHandler.text, out userInfo.memberProfile.currentOblavanDay))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);

                    // Call the return function if provided
                    if (callbackSuccess != null)
                    {
                        callbackSuccess();
                    }
                }
                else
                {
                    // This path logs through Log instead of LogAfterNetworkCortexRequest, so it
                    // carries the elapsed milliseconds but no request details.
                    Log("GetCurrentOblavanDayFromRatings() ERROR: The returned value could not be parsed to type 'int' (" + timeTaken.TotalMilliseconds.ToString() + " ms)", 1);

                    // Call the fallback callback function if provided
                    if (callbackFailed != null)
                    {
                        callbackFailed(++_retryNumber, callbackSuccess);
                    }
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// Fetches notifications as a JSON array of OblavanMessage. A successful parse replaces
    /// oblavanNotifications entirely.
    /// </summary>
    public static IEnumerator GetNotifications(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // The product name is sent as appName, which makes the notification set depend on the
        // running app.
        form.Add(new MultipartFormDataSection("appName", Constants.GetProductName()));

        using (UnityWebRequest request = UnityWebRequest.Post(getNotificationsURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                // Convert to data object and call the callback
                try
                {
                    # region Create OblavanMessage list

                    // If oblavanNotifications is null, create a new list
                    if (oblavanNotifications == null)
                    {
                        oblavanNotifications = new List<OblavanMessage>();
                    }

                    // Create new OblavanMessage from JSON
                    oblavanNotifications = JsonMapper.ToObject<List<OblavanMessage>>(request.downloadHandler.text);

                    #endregion

                    // Call the return function if provided
                    callbackSuccess?.Invoke();

                    // callbackSuccess runs inside the try block and before the SUCCESS log. If the
                    // callback itself throws, the catch logs EXCEPTION and also calls
                    // callbackFailed, even though the list was already replaced.
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
                }
                catch (Exception exception)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, exception);

                    // Call the fallback callback function if provided
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
        }
    }

    /// <summary>
    /// Fire-and-forget: there are no callbacks and no retry count, so every outcome, including
    /// failure, is only logged.
    /// </summary>
    public static IEnumerator MarkNotificationAsTripped(int id)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // The notification id is sent in its decimal string form.
        form.Add(new MultipartFormDataSection("id", id.ToString()));

        using (UnityWebRequest request = UnityWebRequest.Post(tripNotificationURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                // Display log message
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
            }
        }
    }

    /// <summary>
    /// Triggers the exercise picker on the server. The reply body only has to be non-empty and is
    /// otherwise ignored.
    /// </summary>
    public static IEnumerator UpdateActivityData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();

        // The target URL is logged only in debug builds or sessions where isDebug is set.
        if (isDebug)
        {
            Log("Calling ExercisePicker URL: " + callExercisePickerURL, 1);
        }

        using (UnityWebRequest request = UnityWebRequest.Post(callExercisePickerURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);

                // Call the return function if provided
                if (callbackSuccess != null)
                {
                    callbackSuccess();
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// Fetches missed insight data into missedInsightCheckData. Callers should read that field only
    /// from within callbackSuccess.
    /// </summary>
    public static IEnumerator MissedInsightCheck(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // The previous result is cleared before the request starts. After any failure path,
        // missedInsightCheckData stays null rather than holding data from an earlier call.
        missedInsightCheckData = null;


        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(missedInsightCheckURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                // Convert to data object and call the callback
                try
                {
                    // A reply that is not valid JSON for MissedInsightCheckData throws here and is
                    // handled as EXCEPTION with a retry.
                    missedInsightCheckData = JsonMapper.ToObject<MissedInsightCheckData>(request.downloadHandler.text);

                    // Call the return function if provided
                    callbackSuccess?.Invoke();

                    // The callback runs before the SUCCESS log. An exception thrown by the
                    // caller's own handler is therefore reported as a request EXCEPTION and
                    // triggers the failure path.
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
                }
                catch (Exception exception)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, exception);

                    // Call the fallback callback function if provided
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
        }
    }

    /// <summary>
    /// Stores days since the last insight as text. The reply must parse as an Int32 for it to count
    /// as success.
    /// </summary>
    public static IEnumerator GetDaysSinceLastInsight(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(getDaysSinceLastInsightURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                // The initial 0 is only the out target for TryParse and is never stored.
                int daysSinceLastInsightInt = 0;
                if (Int32.TryParse(request.downloadHandler.text, out daysSinceLastInsightInt))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
                    // The parsed integer is used only to validate the reply. daysSinceLastInsight
                    // keeps the raw response text, and it is written only after the text parses,
                    // so a non-numeric reply leaves the previous value in place.
                    daysSinceLastInsight = request.downloadHandler.text; // Store our result

                    // Call the return function if provided
                    if (callbackSuccess != null)
                    {
                        callbackSuccess();
                    }
                }
                else
                {
                    Log("GetDaysSinceLastInsight() ERROR: The returned value could not be parsed to type 'int' (" + timeTaken.TotalMilliseconds.ToString() + " ms)", 1);

                    // Call the fallback callback function if provided
                    if (callbackFailed != null)
                    {
                        callbackFailed(++_retryNumber, callbackSuccess);
                    }
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// insightNumberToCheck is returned to the failure callback so a retry checks the same insight.
    /// </summary>
    public static IEnumerator GetInsightAssessmentSanityNumber(Action callbackSuccess, Action<int, int, Action> callbackFailed, int insightNumberToCheck, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("insightNumberToCheck", insightNumberToCheck.ToString()));

        // doneReadingAssessment is sent as "1" when currentInsightNumberVanity is 0 or
        // hasDoneReadingAssessment is set, and as "0" otherwise. For example, vanity 0 with the
        // flag false still sends "1".
        form.Add(new MultipartFormDataSection("doneReadingAssessment", ((userInfo.memberProfile.currentInsightNumberVanity == 0 || hasDoneReadingAssessment) ? 1 : 0).ToString()));

        using (UnityWebRequest request = UnityWebRequest.Post(getInsightAssessmentSanityNumberURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error) || (request.downloadHandler.text != null && request.downloadHandler.text == "NOT_ALL_PARAMETERS_PASSED"))
            {
                // The request is also treated as FAILED when the server answers with the literal
                // text "NOT_ALL_PARAMETERS_PASSED". That reply would otherwise be handed to
                // JsonMapper and fail there as an EXCEPTION.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, insightNumberToCheck, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                // Convert to data object and call the callback
                try
                {
                    // The result is written to insightSanityAssessmentNumberData only if
                    // deserialization succeeds. On an exception, the earlier value remains.
                    insightSanityAssessmentNumberData = JsonMapper.ToObject<InsightSanityAssessmentNumberData>(request.downloadHandler.text);

                    // Call the return function if provided
                    callbackSuccess?.Invoke();

                    // The callback runs before the SUCCESS log. Any exception raised inside it
                    // lands in the catch below and is retried like a bad response.
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
                }
                catch (Exception exception)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, exception);

                    // Call the fallback callback function if provided
                    callbackFailed?.Invoke(++_retryNumber, insightNumberToCheck, callbackSuccess);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                callbackFailed?.Invoke(++_retryNumber, insightNumberToCheck, callbackSuccess);
            }
        }
    }

    /// <summary>
    /// Posts one activity rating. All fields are read from rating at form-build time, before the
    /// request is sent.
    /// </summary>
    public static IEnumerator SubmitActivityRating(Action callbackSuccess, Action<int, ActivityRating, Action> callbackFailed, ActivityRating rating, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();
        // timeStamp goes through SQLDateTime, while startDateTime and submissionDateTime are
        // already strings and are sent as they are.
        form.Add(new MultipartFormDataSection("timeStamp", rating.timeStamp.SQLDateTime()));
        form.Add(new MultipartFormDataSection("startDateTime", rating.startDateTime));
        form.Add(new MultipartFormDataSection("submissionDateTime", rating.submissionDateTime));
        form.Add(new MultipartFormDataSection("sessionNumber", rating.sessionNumber.ToString()));
        form.Add(new MultipartFormDataSection("codeID", rating.codeID));
        form.Add(new MultipartFormDataSection("level", rating.level.ToString()));
        form.Add(new MultipartFormDataSection("difficulty", rating.difficulty.ToString()));
        // The rating is formatted with two decimals, so 3.456 is sent as "3.46" and 4 is sent as
        // "4.00".
        form.Add(new MultipartFormDataSection("rating", rating.rating.ToString("f2")));
        // oblavanDay comes from the cached profile, not from the rating. It reflects the last value
        // written by GetCurrentOblavanDayFromRatings, or 0 after a failed parse there.
        form.Add(new MultipartFormDataSection("oblavanDay", userInfo.memberProfile.currentOblavanDay.ToString()));
        form.Add(new MultipartFormDataSection("deviceModel", rating.comment));
        form.Add(new MultipartFormDataSection("exerciseLevelGUID", rating.exerciseLevelGUID));
        form.Add(new MultipartFormDataSection("oblavanBoostOn", rating.oblavanBoostOn.ToString()));

        using (UnityWebRequest request = UnityWebRequest.Post(submitActivityRatingURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    // The same ActivityRating instance goes back to the failure callback, so a
                    // retry resubmits identical values.
                    callbackFailed(++_retryNumber, rating, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
                // noRecentRating is cleared only when the server returned a non-empty body. Errors
                // and empty replies leave it unchanged.
                noRecentRating = false;

                // Call the return function if provided
                if (callbackSuccess != null)
                {
                    callbackSuccess();
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, rating, callbackSuccess);
                }
            }
        }
    }

    /// <summary>
    /// Fetches activity data. A successful parse overwrites activityData, and on an exception the
    /// previous object remains.
    /// </summary>
    public static IEnumerator GetActivityData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        // Log start time
        DateTime startTime = System.DateTime.Now;

        // Add form data
        List<IMultipartFormSection> form = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(getActivityDataURL, form))
        {
            // Request and wait for the desired page.
            yield return request.SendWebRequest();

            // Log finish time and get difference
            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            // Process result
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);

                // Call the fallback callback function if provided
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) // fetch data
            {
                // Convert to data object and call the callback
                try
                {
                    // A reply that cannot be mapped to ActivityData throws here and is retried
                    // through callbackFailed.
                    activityData = JsonMapper.ToObject<ActivityData>(request.downloadHandler.text);

                    // Call the return function if provided
                    callbackSuccess?.Invoke();

                    // The callback runs first here too, so a throwing handler sends this request
                    // down the EXCEPTION and retry path after activityData has already been
                    // assigned.
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken, null, true, isDebug);
                }
                catch (Exception exception)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, exception);

                    // Call the fallback callback function if provided
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
            else
            {
                // A blank body is treated as a failure and is not passed to the parser.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);

                // Call the fallback callback function if provided
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
        }
    }
}
