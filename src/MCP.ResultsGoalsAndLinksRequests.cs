/*
 * Sends a set of form POSTs to the server as Unity coroutines, and either stores what comes back
 * in static fields or passes it to the caller. The requests cover subcategory and raw results,
 * self-assessment questions, past scores and comparisons, goal categories and goals, a
 * reading-assessment flag, a server message and app links. Every request starts from the shared
 * sections returned by GetOblavanMultipartFormSection, adds its own fields, suspends until the
 * reply arrives and logs the outcome and elapsed time through LogAfterNetworkCortexRequest. Most
 * methods sort the reply the same way: a transport error first, then a non-empty body, then an
 * empty or missing body. Failures pass the caller's failure callback the retry count plus one,
 * along with the original arguments and success callback, so the caller can decide whether to
 * start the coroutine again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using static SolriVioGlobals;
using static SolriVioUtility;

public partial class MCP : MonoBehaviour
{
    #region SUBCATEGORY-RESULTS
    /// <summary>
    /// more or less the same as the other method in the class, but for individual Tags (Categories)
    /// </summary>
    public static IEnumerator GetSubcategoryResults(Action<int> callbackSuccess,
        Action<int, SubcategoryResultsValues, Action<int>> callbackFailed, 
        int page, int numberDisplayedAtOnce, List<string> includeTags, int _retryNumber = 0, string uniID = "")
    {
        // The clock starts before the form is built, so responseTime covers form assembly as well
        // as the round trip. It is only handed to the logger and never shapes the result.
        DateTime startTime = DateTime.Now;
        // Clearing the old value first means that a "no results" reply, a parse failure or a
        // transport failure all leave subcategoryResults null rather than holding the previous
        // page. A caller reading it after the success callback can therefore tell that nothing
        // came back.
        if (subcategoryResults != null)
        {
            subcategoryResults = null;
        }

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        
        // The limits are the first and last zero-based item indices of the requested page, with
        // the end one short of the next page's start. For example, page 2 with 10 per page gives
        // [20, 29], and page 0 gives [0, 9].
        formData.Add(new MultipartFormDataSection("limits",
            JsonMapper.ToJson(new List<int>() {page * numberDisplayedAtOnce, ((page + 1) * numberDisplayedAtOnce) - 1})));
        
        // The tag list is sent as a JSON array string, serialized by LitJson.
        formData.Add(new MultipartFormDataSection("tags",
            JsonMapper.ToJson(includeTags)));
        
        // The using block disposes the request when the coroutine leaves it, whichever branch was
        // taken.
        using (UnityWebRequest request = UnityWebRequest.Post(getSubCategoryResultsURL, formData))
        {
            // The coroutine suspends here until the request completes or fails, so nothing below
            // runs before a reply or an error exists.
            yield return request.SendWebRequest();

            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            // The error check comes first, so any reported error counts as a failure even if some
            // body text was also downloaded.
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                // The retry counter is incremented before it is passed on, so a first attempt made
                // with the default 0 reports 1. SubcategoryResultsValues bundles page, page size
                // and tags so the caller can restart with identical arguments.
                callbackFailed?.Invoke(++_retryNumber,  new SubcategoryResultsValues(page, numberDisplayedAtOnce, includeTags), callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                string rawText = request.downloadHandler.text;
                // These three exact strings are treated as an empty result rather than an error.
                // They are logged as success, the field stays null from the earlier reset, and the
                // success callback still fires.
                if (rawText == "RESULTS_ERROR_NO_USER" 
                    || rawText == "RESULTS_ERROR_NO_GENERAL_JSON"
                    || rawText == "RESULTS_ERROR_NO_GENERAL_JSON_ENTRIES")
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                    
                    DebugInfoOverlay.AddNetworkText("GetSubcategoryResults(): No Results - " + rawText);
                    Log("GetSubcategoryResults(): No Results - " + rawText);

                    // The same page number is reported for both an empty result and a parsed one.
                    // The caller has to check subcategoryResults for null to tell the two apart.
                    callbackSuccess?.Invoke(page);
                }
                else
                {
                    try
                    {
                        // If parsing throws, the assignment never happens and the field stays null
                        // from the reset above.
                        subcategoryResults = JsonMapper.ToObject<SubcategoryResults>(rawText);
                        
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                        
                        // The success callback runs inside the try, so an exception thrown by the
                        // caller's own handler is also caught. It is then logged as EXCEPTION, and
                        // the failure callback fires after the success callback already has.
                        callbackSuccess?.Invoke(page);
                    }
                    catch (Exception e)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);
                        
                        callbackFailed?.Invoke(++_retryNumber,  new SubcategoryResultsValues(page, numberDisplayedAtOnce, includeTags), callbackSuccess);
                    }
                }
                
            }
            else
            {
                // This branch is reached when there is no error but the download handler is
                // missing or the body is empty, and it is treated as a retryable failure.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber, new SubcategoryResultsValues(page, numberDisplayedAtOnce, includeTags), callbackSuccess);
            }

            // uniID defaults to an empty string, so only callers that pass an ID get the finished
            // notice. The notice comes after whichever callback fired above.
            if (uniID != String.Empty)
            {
                SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
            }
        }
    }
    #endregion
    
    #region ADDITIONAL_RAW_RESULTS
    /// <summary>
    /// Fetches the additional raw results data using only the shared form sections. Unlike the
    /// subcategory request, it takes no paging, tags or coroutine ID, and its callbacks carry no
    /// data; the result is left in additionalRawResultsData.
    /// </summary>
    public static IEnumerator GetAdditionalRawResultsData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber)
    {
        DateTime startTime = DateTime.Now;
        // The field is reset for the same reason as subcategoryResults: an empty or failed reply
        // leaves it null instead of stale.
        if (additionalRawResultsData != null)
        {
            additionalRawResultsData = null;
        }

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        
        using (UnityWebRequest request = UnityWebRequest.Post(getAdditionalRawResultsDataURL, formData))
        {
            yield return request.SendWebRequest();

            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                string rawText = request.downloadHandler.text;
                // Only this one exact string is treated as "no results". Any other non-empty body
                // goes on to JSON parsing.
                if (rawText == "RESULTS_ERROR_NO_USER")
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                    
                    DebugInfoOverlay.AddNetworkText("GetAdditionalRawResultsData(): No Results - " + rawText);
                    Log("GetAdditionalRawResultsData(): No Results - " + rawText);

                    callbackSuccess?.Invoke();
                    // yield break skips the parsing below. Leaving the iterator still disposes the
                    // request through the using block.
                    yield break;
                }

                try
                {
                    additionalRawResultsData = JsonMapper.ToObject<AdditionalRawResultsData>(rawText);
                    
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                    
                    // As above, an exception from the caller's success handler would be caught and
                    // reported as a parse failure as well.
                    callbackSuccess?.Invoke();
                }
                catch (Exception e)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);
                    
                    callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
        }
    }
    #endregion
    
    #region SELF-ASSESSMENT

    /// <summary>
    /// Grabs the questions from the Server, just a Set of Questions required to grab Answers.
    /// </summary>
    public static IEnumerator RetrieveSelfAssessmentQuestionData(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber)
    {
        // The questions end up in serverQuestionData rather than being passed to the callback.
        DateTime startTime = DateTime.Now;
        
        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

        // When appType is not an integer string, TryParse writes 0 to its out variable, replacing
        // the initial 1, so the value sent is 0. The field carries the parsed number's text, not
        // appType itself.
        int appTypeParsed = 1;
        Int32.TryParse(appType, out appTypeParsed);
        formData.Add(new MultipartFormDataSection("appType", appTypeParsed.ToString()));
        
        using (UnityWebRequest request = UnityWebRequest.Post(collectSAQuestionsURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // The parsed list replaces serverQuestionData. The success callback runs
                        // before the success log, and if the handler throws, the catch below logs
                        // an exception and also calls the failure callback.
                        serverQuestionData = JsonMapper.ToObject<List<SelfAssessment.QuestionData>>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();
                        
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                    }
                    catch (Exception e)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);
                        
                        callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                    
                    callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                }
            }
        }
    }
    
    /// <summary>
    /// Loads earlier self-assessment scores into previousSelfAssessmentResults as string keys
    /// mapped to integer values. The retry count defaults to 0 for first calls.
    /// </summary>
    public static IEnumerator GetPreviousSelfAssessmentResults(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = DateTime.Now;
        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(getPreviousSelfAssessmentResultsURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // A body that LitJson cannot map to string-to-integer pairs throws here
                        // and takes the exception path.
                        previousSelfAssessmentResults = JsonMapper.ToObject<Dictionary<string, int>>(request.downloadHandler.text);
                        
                        callbackSuccess?.Invoke();
                        
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                    }
                    catch (Exception e)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);
                        
                        callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);

                    callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                }
            }
        }
    }    
    #endregion
    
    #region COMPARISON

    /// <summary>
    /// Fetches comparison data for the given tags. The result is stored in the static field and
    /// also passed straight to the success callback. On failure, the tag list is passed back so a
    /// retry can reuse it.
    /// </summary>
    public static IEnumerator GetSelfAssessmentComparisonData(Action<SelfAssessmentComparisonResults> callbackSuccess, Action<int, List<string>, Action<SelfAssessmentComparisonResults>> callbackFailed, List<string> includeTags, int _retryNumber = 0)
    {
        DateTime startTime = DateTime.Now;

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        // The tags are sent as a JSON array string under the same "tags" key that the subcategory
        // request uses.
        formData.Add(new MultipartFormDataSection("tags", JsonMapper.ToJson(includeTags)));
        
        using (UnityWebRequest request = UnityWebRequest.Post(getSelfAssessmentComparisonDataURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  includeTags, callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                string rawText = request.downloadHandler.text;
                // This is a substring test, not an exact match. Any body containing
                // "RESULTS_ERROR" or "INVALID" anywhere is treated as no data and is not parsed.
                if ((rawText.Contains("RESULTS_ERROR") || (rawText.Contains("INVALID"))))
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                    
                    DebugInfoOverlay.AddNetworkText("GetSelfAssessmentComparisonData(): No Results - " + rawText);
                    Log("GetSelfAssessmentComparisonData(): No Results - " + rawText);

                    // The success callback receives null for a no-data reply. This method never
                    // clears selfAssessmentComparisonResults, so the static field keeps whatever
                    // an earlier call stored.
                    callbackSuccess?.Invoke(null);
                    yield break;
                }
                try
                {
                    // The parsed object is both kept statically and handed to the caller. An
                    // exception here, or in the caller's handler, goes to the catch.
                    selfAssessmentComparisonResults = JsonMapper.ToObject<SelfAssessmentComparisonResults>(rawText);
                    callbackSuccess?.Invoke(selfAssessmentComparisonResults);
                    
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                }
                catch (Exception e)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);
                    
                    callbackFailed?.Invoke(++_retryNumber,  includeTags, callbackSuccess);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  includeTags, callbackSuccess);
            }
        }
    }

    #endregion
    
    #region GOALS

    /// <summary>
    /// Loads goal categories into GoalsScreen.goalCatList. app_type is sent as the raw appType
    /// string, unlike the question request, which parses it to an integer first.
    /// </summary>
    public static IEnumerator GetGoalCategories(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber)
    {
        DateTime startTime = DateTime.Now;

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        formData.Add(new MultipartFormDataSection("app_type", appType));

        using (UnityWebRequest request = UnityWebRequest.Post(getGoalCategoriesURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);

                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                // A non-empty body counts as success only if it parses as goal categories.
                try
                {
                    // A malformed body is logged as an exception and sent to the failure callback.
                    GoalsScreen.goalCatList = JsonMapper.ToObject<GoalsScreen.GoalCategories>(request.downloadHandler.text);

                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);

                    callbackSuccess?.Invoke();
                }
                catch (Exception e)
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);

                    callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
        }
    }

    /// <summary>
    /// Sends one new goal. goal_number is converted to text, while goal_area and description go
    /// as-is. The failure callback gets the goal back so a retry resends the same values.
    /// </summary>
    public static IEnumerator AddGoal(Action callbackSuccess, Action<int, Goal, Action> callbackFailed, Goal goal, int _retryNumber)
    {
        DateTime startTime = DateTime.Now;

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        formData.Add(new MultipartFormDataSection("goal_number", goal.goal_number.ToString()));
        formData.Add(new MultipartFormDataSection("goal_area", goal.goal_area));
        formData.Add(new MultipartFormDataSection("description", goal.description));
        
        using (UnityWebRequest request = UnityWebRequest.Post(addGoalURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  goal, callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                // The reply body is not inspected. Any non-empty body counts as success.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                
                callbackSuccess?.Invoke();
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);

                callbackFailed?.Invoke(++_retryNumber,  goal, callbackSuccess);
            }
        }
    }

    /// <summary>
    /// Replaces the static goals list with the server's list, then parses each goal's history from
    /// its embedded history_json string.
    /// </summary>
    public static IEnumerator GetGoals(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = DateTime.Now;

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        
        using (UnityWebRequest request = UnityWebRequest.Post(getGoalsURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // Clear acts on the old list object before it is replaced below. Any other
                        // code still holding a reference to that old list sees it emptied.
                        if (goals == null)
                        {
                            goals = new List<Goal>();
                        }
                        else
                        {
                            goals.Clear();
                        }

                        // This assignment swaps in a new list object from the parser. The list
                        // created or cleared above is not the one that ends up in goals.
                        goals = JsonMapper.ToObject<List<Goal>>(request.downloadHandler.text);

                        foreach (var goal in goals)
                        {
                            // history_json is itself a JSON string nested inside each goal. If any
                            // goal's history fails to parse, the catch fires after goals has
                            // already been replaced, and later goals keep their history unset.
                            goal.history = JsonMapper.ToObject<List<Goal.HistoryEntry>>(goal.history_json);
                        }

                        callbackSuccess?.Invoke();
                        
                        // The success line is logged only when isDebug is set. Failures are logged
                        // as usual.
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime, logMessage: isDebug);
                    }
                    catch (Exception e)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);
                        
                        callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                    
                    callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
                }
            }
        }
    }
    
    /// <summary>
    /// Sends a change to an existing goal, identified by goal_id. The form contents depend on
    /// whether the goal is marked deleted.
    /// </summary>
    public static IEnumerator UpdateGoal(Action callbackSuccess, Action<int, Goal, Action> callbackFailed, Goal goal, int _retryNumber)
    {
        DateTime startTime = DateTime.Now;

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        formData.Add(new MultipartFormDataSection("goal_id", goal.goal_id));
        // A deletion sends only the ID and the flag. History and completion date are left out
        // entirely.
        if (goal.is_deleted)
        {
            formData.Add(new MultipartFormDataSection("is_deleted", "1"));
        }
        else
        {
            // The full history list is resent as one JSON string, and the completion date is
            // formatted by SQLDateTime.
            var historyString = JsonMapper.ToJson(goal.history);
            formData.Add(new MultipartFormDataSection("history", historyString));
            formData.Add(new MultipartFormDataSection("date_complete", goal.date_complete.SQLDateTime()));
        }
        
        using (UnityWebRequest request = UnityWebRequest.Post(updateGoalURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                // The goal object itself is passed back on failure, so a retry sends its current
                // state at the time of retrying.
                callbackFailed?.Invoke(++_retryNumber,  goal, callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                
                callbackSuccess?.Invoke();
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);

                callbackFailed?.Invoke(++_retryNumber,  goal, callbackSuccess);
            }
        }
    }

    /// <summary>
    /// Sends only the shared form sections. Any non-empty reply counts as success, and its content
    /// is ignored.
    /// </summary>
    public static IEnumerator DeleteCurrentInsightState(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber)
    {
        DateTime startTime = DateTime.Now;
        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(deleteCurrentInsightStateURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                
                callbackSuccess?.Invoke();
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
        }
    }

    /// <summary>
    /// Sets the static hasDoneReadingAssessment from the reply. Empty or failed replies leave the
    /// flag as it was.
    /// </summary>
    public static IEnumerator GetHasUserDoneReadingAssessment(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = DateTime.Now;
        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(hasUserDoneReadingAssessmentURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                
                // Only the exact body "1" sets the flag true. Any other non-empty body, such as
                // "0", "true" or "1" followed by a newline, sets it false.
                hasDoneReadingAssessment = (request.downloadHandler.text == "1");

                callbackSuccess?.Invoke();
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber,  callbackSuccess);
            }
        }
    }
    
     /// <summary>
     /// This method has only two outcomes. Any reply without an error counts as success, with no
     /// check for an empty body.
     /// </summary>
     public static IEnumerator GetServerMessage(Action<string> callbackSuccess, Action<int, Action<string>> callbackFailed, int _retryNumber)
    {
        DateTime startTime = DateTime.Now;
        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(getServerMessageURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime);
                
                // The raw body text is passed unchanged to the caller, including an empty string.
                callbackSuccess?.Invoke(request.downloadHandler.text);
            }
        }
    }
    #endregion
    
     /// <summary>
     /// Loads app link data into appLinksData once the build configuration is ready. uniID marks
     /// the coroutine as finished when the coroutine ends.
     /// </summary>
     public static IEnumerator GetAppLinks(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0, string uniID = "")
    {
        // The coroutine waits one frame at a time until setBuildConfig is true. startTime is taken
        // afterwards, so the wait is not counted in responseTime.
        while (!setBuildConfig)
        {
            yield return null;
        }

        DateTime startTime = DateTime.Now;
        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        
        using (UnityWebRequest request = UnityWebRequest.Post(getAppLinksURL, formData))
        {
            yield return request.SendWebRequest();
            
            TimeSpan responseTime = DateTime.Now.Subtract(startTime);
            
            if (!string.IsNullOrEmpty(request.error))
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, responseTime);
                
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        // The parsed data replaces appLinksData before the callback runs. An
                        // exception from parsing or from the caller's handler takes the catch.
                        appLinksData = JsonMapper.ToObject<AppLinksData>(request.downloadHandler.text);
                        
                        callbackSuccess?.Invoke();
                        
                        // logMessage false passes a flag to LogAfterNetworkCortexRequest on
                        // successful fetches. The failure paths below do not pass it.
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, responseTime, logMessage: false);
                    }
                    catch (Exception e)
                    {
                        LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, responseTime, e);

                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, responseTime);
                    
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }
            
            // The ID is declared finished after every outcome, including the default empty uniID.
            // This differs from GetSubcategoryResults, which only does so for a non-empty ID.
            SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
        }
    }
}
