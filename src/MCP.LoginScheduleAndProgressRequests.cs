/*
 * Static coroutines on the partial MCP class, each posting one multipart form to a server endpoint
 * and turning the reply into shared static state or a pass/fail signal. Each request starts from
 * the form returned by GetOblavanMultipartFormSection, adds its own fields, waits on
 * UnityWebRequest and sorts the outcome into transport error, non-empty body, or missing/empty
 * body. On success the parsed reply is stored in a static field such as activitySchedule,
 * userInfo, cortexVersion, commitmentDone, todaysProgress or daysToInsight before callbackSuccess
 * runs, so the callback can read it. Transport, parse and empty-reply failures pre-increment the
 * retry counter and pass it to the failure callback along with the original arguments and
 * callbackSuccess, which leaves the choice of resending to the caller. CheckLogin also remaps
 * appType and re-runs SolriVioUtility.Init, so code that reads appType sees the new value after
 * login.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using LitJson;

public partial class MCP : MonoBehaviour {

	//======================================================
	//					UPDATE USER STATUS
	//======================================================
	public static IEnumerator GetActivitySchedule(Action callbackSuccess, Action<int, int, Action> callbackFailed, int id, int _retryNumber = 0)
	{
		// Cleared on entry so that while this request is in flight, and after any failure, callers
		// polling gotActivitySchedule never see a value left over from an earlier successful
		// fetch.
		gotActivitySchedule = false;
		DateTime startTime = DateTime.Now;
		// startTime is taken before the form is built, so the timeDiff passed to the logger covers
		// form building plus the full network round trip.
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		formData.Add( new MultipartFormDataSection("ActivityScheduleID", id.ToString()) );
		
		// The using block disposes the request when the coroutine leaves it, including through the
		// yield break in the catch below, because leaving an iterator's using block runs its
		// Dispose.
		using (UnityWebRequest request = UnityWebRequest.Post(getActivityScheduleURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error)) {
				// Retry
				
				if (activitySchedule != null) activitySchedule.Clear();
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				// The counter is pre-incremented, so with the default _retryNumber of 0 the first
				// failure reports 1; the schedule id and callbackSuccess go back with it so the
				// caller can start this coroutine again with the same inputs.
				if (callbackFailed != null) callbackFailed( ++_retryNumber, id, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) {
				
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff, null, true, isDebug);
				
				if (activitySchedule != null) activitySchedule.Clear();
				// A JSON parse failure is logged and retried through callbackFailed, and
				// gotActivitySchedule stays false.
				try { activitySchedule = JsonMapper.ToObject<List<string>>(request.downloadHandler.text); }
				catch (Exception e) {
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeDiff, e);
					if (callbackFailed != null) callbackFailed( ++_retryNumber, id, callbackSuccess ); // Retry
					yield break;
				}
				
				// Set only after a successful parse and before callbackSuccess, so the success
				// callback can already rely on the flag and on the new activitySchedule list.
				gotActivitySchedule = true;

				if (callbackSuccess != null) callbackSuccess(); // Proceed
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				
				if (activitySchedule != null)
					activitySchedule.Clear();
				if (callbackFailed != null) callbackFailed( ++_retryNumber, id, callbackSuccess );
			}
		} // dispose
	}



	//======================================================
	//				GET RATING HURT STRIKES INFO
	//======================================================
	public static IEnumerator GetRatingHurtStrikesInfo(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		
		using (UnityWebRequest request = UnityWebRequest.Post(getRatingHurtStrikesInfoURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);			
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text) ) {

				// callbackSuccess runs inside the try, so an exception thrown by the callback
				// itself is also caught, logged as EXCEPTION and routed to callbackFailed.
				try {
					ratingHurtStrikesInfo = JsonMapper.ToObject<RatingHurtStrikesInfo>(request.downloadHandler.text);
					if (callbackSuccess != null) callbackSuccess(); // Proceed

					// Logged after the callback, so the SUCCESS entry is written only when both
					// the parse and callbackSuccess finished without throwing.
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
				} 
				catch(System.Exception e) { 
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeDiff, e);	
					if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess ); // Retry
				}

			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess ); // Retry
			}
		} // dispose
	}
	
	/// <summary>
	/// Sends the exercise code and session number; callbackFailed gets both back with the
	/// incremented counter so a retry can resend the same pair.
	/// </summary>
	public static IEnumerator UpdateRatingHurtStrikesInfo( Action callbackSuccess, Action<int, string, int, Action> callbackFailed,  string exerciseCode, int sessionNumber, int _retryNumber)
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

		formData.Add(new MultipartFormDataSection("ratingExerciseCode", exerciseCode));
		formData.Add(new MultipartFormDataSection("ratingSessionNumber", sessionNumber.ToString()));
		
		using (UnityWebRequest request = UnityWebRequest.Post(updateRatingHurtStrikesInfoURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);			
			
			// A reply body of exactly NOT_ALL_PARAMETERS_PASSED is handled like a transport error:
			// it is logged as FAILED and goes to the retry path rather than the success branch.
			if ( !string.IsNullOrEmpty(request.error) || (request.downloadHandler.text != null && request.downloadHandler.text == "NOT_ALL_PARAMETERS_PASSED") ) {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, exerciseCode, sessionNumber, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) {
				
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
				
				if (callbackSuccess != null) callbackSuccess(); // Proceed
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, exerciseCode, sessionNumber, callbackSuccess );
			}
		} // dispose
	}

	/// <summary>
	/// Same request and three-way outcome handling as UpdateRatingHurtStrikesInfo, but the form
	/// carries only the common fields, and success is any non-empty body other than
	/// NOT_ALL_PARAMETERS_PASSED.
	/// </summary>
	public static IEnumerator AddNewRatingHurtStrikesRowAfterRestart(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber)
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		
		using (UnityWebRequest request = UnityWebRequest.Post(addNewRatingHurtStrikesRowAfterRestartURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);			
			
			if ( !string.IsNullOrEmpty(request.error) || (request.downloadHandler.text != null && request.downloadHandler.text == "NOT_ALL_PARAMETERS_PASSED") ) {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) {
				
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
				
				if (callbackSuccess != null) callbackSuccess(); // Proceed
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
			}
		} // dispose
	}


	//======================================================
	//									LOGIN & CHECK VERSION
	//======================================================
	public static IEnumerator CheckLogin( Action callbackSuccess, Action<string> callbackFailed, Action<int, Action> loginErrorCallbackFailed, string name, string password, int _retryNumber )
	{
		DateTime startTime = DateTime.Now;
		
		// The name and password are serialized to JSON through LoginToken and the whole JSON
		// string is passed through Crypto_MELNETRA.ENCRYPT before it goes into the form as
		// loginToken.
		string jsonString = Crypto_MELNETRA.ENCRYPT(JsonMapper.ToJson(new LoginToken(name, password)));

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		formData.Add( new MultipartFormDataSection("loginToken", jsonString) );
		// The client's local time at send is added in the SQL datetime format produced by
		// SolriVioUtility.SQLDateTime.
		formData.Add( new MultipartFormDataSection("loginTime", SolriVioUtility.SQLDateTime(DateTime.Now)) );

		using (UnityWebRequest request = UnityWebRequest.Post(checkLoginURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				// Transport and decoding problems go to loginErrorCallbackFailed with a retry
				// count, while rejected credentials go to callbackFailed with a message string and
				// no count, so callers can tell a network fault from a refused login.
				if (loginErrorCallbackFailed != null) loginErrorCallbackFailed( ++_retryNumber, callbackSuccess );
				yield break;
			}
			
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) {
				
				string responseText = "";
				// The body is expected to be encrypted the same way as the request; if DECRYPT
				// throws, the attempt is treated as retryable rather than as a refused login.
				try {	responseText = Crypto_MELNETRA.DECRYPT(request.downloadHandler.text); }
				catch (Exception e) {
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeDiff, e);
					if (loginErrorCallbackFailed != null) loginErrorCallbackFailed( ++_retryNumber, callbackSuccess ); // Retry
					yield break;
				}
				
				// Decrypted text may carry padding such as trailing NUL characters or line breaks,
				// so these five characters are trimmed from both ends before the text is compared
				// with failed or parsed as JSON.
				char[] trimChars = {' ','\t','\r','\n','\0'};
				string trimmedResponseText = responseText.Trim(trimChars);
				
				// A plain-text failed reply, as opposed to JSON, means the server refused the
				// credentials, so callbackFailed gets UoP and no retry is made.
				if (trimmedResponseText.Equals("failed")) {
					// LOG FAILED
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
					loginSuccess = false;
					if (callbackFailed != null) callbackFailed( "UoP" );
				}
				else {
					try {
						userInfo = JsonMapper.ToObject<UserInfo>(trimmedResponseText); // Successfully parsed user info
					}
					catch (Exception e) { 
						Log("CheckLogin(): Failed to extract JSON data to UserInfo object!\n" + e.ToString() ); 
						// userInfo is replaced instead of being left with its old value, so code
						// reading userInfo.loginSuccess after this point sees jsonParseFailed
						// rather than the result of an earlier login.
						userInfo = new UserInfo { loginSuccess = "jsonParseFailed" }; // Set default loginSuccess value and proceed
						loginSuccess = false;
						if (loginErrorCallbackFailed != null) loginErrorCallbackFailed( ++_retryNumber, callbackSuccess ); // Retry
						yield break;
					}
					//
					if ( userInfo == null ) 	{ 
						// Log Failed
						LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
						loginSuccess = false;
						if (loginErrorCallbackFailed != null) loginErrorCallbackFailed( ++_retryNumber, callbackSuccess ); // Retry
						yield break;
					}
					
					// The remapping runs only when the reply names an app type; otherwise appType
					// keeps whatever value it already had.
					if (userInfo.userAppType != null) {
						appType = userInfo.userAppType;
						// The server's codes are translated to local ones: 1 and 2 swap, 6 becomes
						// 4, 7 becomes 5 and 0 becomes 3. For example, a reply with userAppType 1
						// leaves appType at 2, while 3 or any other code is copied unchanged.
						if (appType == "1")
							appType = "2";
						else if (appType == "2")
							appType = "1";
						else if (appType == "6")
							appType = "4";
						else if (appType == "7")
							appType = "5";
						else if (appType == "0")
							appType = "3";
						
						// appTypeVanity is set to 3 on every login reply that carries userAppType,
						// whatever that code was.
						appTypeVanity = "3";
						// Init() is guarded by isInit, so the flag is cleared first. Without this,
						// the new appType would not be picked up by SolriVioUtility.
						SolriVioUtility.isInit = false; //to allow re-init
						SolriVioUtility.Init();
					}
					
					// failed, disabled and unverified are refused logins reported through
					// callbackFailed with an empty message; only true counts as success, and any
					// other value calls no callback, though loginCompleted is still set below.
					if ( userInfo.loginSuccess.CompareTo("failed") == 0 
					       || userInfo.loginSuccess.CompareTo("disabled") == 0
					       || userInfo.loginSuccess.CompareTo("unverified") == 0 ) 
					{ 
						// LOG FAILED
						LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
						
						loginSuccess = false;
						if (callbackFailed != null) callbackFailed( "" );
					}
					else if ( userInfo.loginSuccess.CompareTo("true") == 0 ){
						// Log Success
						LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff, null, true, isDebug);
						
						loginSuccess = true;
						// loginSuccess is set to true before callbackSuccess runs, so the success
						// callback can already read it along with userInfo and the updated
						// appType.
						if (callbackSuccess != null) callbackSuccess(); // Proceed
					}
				} // if string text
				
			} else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (loginErrorCallbackFailed != null) loginErrorCallbackFailed( ++_retryNumber, callbackSuccess ); // Retry
				yield break;
			}
			
			// Reached only by the paths that did not yield break: a plain failed reply or a parsed
			// userInfo. Every retryable failure returns earlier and leaves loginCompleted as it
			// was.
			loginCompleted = true;
			
		} // dispose
	}
	
	public static IEnumerator CheckVersion( Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber, string uniID = "")
	{		
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		
		// The server receives app type 98 for mobile builds and 1 for all others, independent of
		// the appType field set by CheckLogin.
		int appTypeToSend = 1;
		if (BuildID.IsMobileBuild())
		{
			//Add App Type (mobile)
			appTypeToSend = 98;
		}
		formData.Add( new MultipartFormDataSection("appType", appTypeToSend.ToString()) );
		
		
		using (UnityWebRequest request = UnityWebRequest.Post(checkVersionURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);
			
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess ); // Retry
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text) ) {
				// Log Success
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
				
				// The raw reply body is kept as the version string with no parsing or trimming.
				cortexVersion = request.downloadHandler.text;
				if (callbackSuccess != null) callbackSuccess(); // Proceed
				
			} else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess ); // Retry
			}
			
			// Runs after whichever callback was invoked, on every outcome, so a waiter keyed on
			// uniID is released only once this request has been fully handled, successfully or
			// not.
			SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
		} // dispose
	}
	
	//======================================================
	//									UPDATE LAST EXERCISE DATE
	//======================================================
	public static IEnumerator UpdateLastExerciseDay(Action callbackSuccess, Action<int, DateTime, Action> callbackFailed, DateTime date, int _retryNumber)
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		// The date is sent in SQL datetime form; the same DateTime is returned to callbackFailed
		// so a retry resends the identical value.
		formData.Add( new MultipartFormDataSection("lastExerciseDay", SolriVioUtility.SQLDateTime(date)) );
		
		
		using (UnityWebRequest request = UnityWebRequest.Post(updateLastExerciseDayURL, formData)) {
			//
			yield return request.SendWebRequest();
			//
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);
			
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, date, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text) ) {
				// Log Success
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
				
				if (callbackSuccess != null) callbackSuccess(); // Proceed
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);				
				if (callbackFailed != null) callbackFailed( ++_retryNumber, date, callbackSuccess );
			}
			
		} // dispose
	}


	//======================================================
	//				UPDATE ACTIVITY, INSIGHT AND OBLAVAN PROGRESS
	//======================================================
	public static IEnumerator UpdateMemberProfile( Action callbackSuccess, Action<int, int, Action> callbackFailed, int _retryNumber = 0, int updateDebugDays = 0 )
	{
		DateTime startTime = DateTime.Now;
		// isTransmitting stays true for the whole round trip and is cleared only after the success
		// or failure callback has returned.
		isTransmitting = true;
		
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		
		// All profile fields are read from userInfo.memberProfile at call time, so userInfo and
		// its memberProfile must already be filled, normally by a successful CheckLogin.
		formData.Add( new MultipartFormDataSection("currentOblavanDay", userInfo.memberProfile.currentOblavanDay.ToString() ) );
		
		formData.Add( new MultipartFormDataSection("currentInsightNumber", userInfo.memberProfile.currentInsightNumber.ToString() ) );
		formData.Add( new MultipartFormDataSection("currentInsightNumberVanity", userInfo.memberProfile.currentInsightNumberVanity.ToString() ) );
		
		// The updateDebugDays argument is sent under the name isDebugBuild and is also passed back
		// on failure so a retry sends the same value.
		formData.Add( new MultipartFormDataSection("isDebugBuild", updateDebugDays.ToString() ) );
		
		formData.Add( new MultipartFormDataSection("todaysExerciseCount", userInfo.memberProfile.todaysExerciseCount.ToString() ) );		
		formData.Add( new MultipartFormDataSection("currentOblavanStreak", userInfo.memberProfile.currentOblavanStreak.ToString() ) );
		
		formData.Add( new MultipartFormDataSection("tutorialStep", userInfo.memberProfile.tutorialStep) );
		
		formData.Add( new MultipartFormDataSection("previousDevice", userInfo.memberProfile.previousDevice) );
		formData.Add( new MultipartFormDataSection("previousInput", userInfo.memberProfile.previousInput) );
		
		// lastInsightDate is sent only when the profile has one; its stored string is parsed and
		// re-formatted through SQLDateTime before being added.
		if (userInfo.memberProfile.lastInsightDate != null) {
			DateTime tempDateTime = DateNow();
			DateTime.TryParse(userInfo.memberProfile.lastInsightDate, out tempDateTime);
			
			string lastInsightDateSQL = SolriVioUtility.SQLDateTime(tempDateTime);
			
			formData.Add( new MultipartFormDataSection("lastInsightDate", lastInsightDateSQL) );
		}
		
		
		using (UnityWebRequest request = UnityWebRequest.Post(updateMemberProfileURL, formData)) {
			yield return request.SendWebRequest();

			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);

			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);

				if (callbackFailed != null) callbackFailed( ++_retryNumber, updateDebugDays, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text)) {
				// Log Success
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
				
				if (callbackSuccess != null) callbackSuccess(); // Proceed
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, updateDebugDays, callbackSuccess );
			}
			// Cleared on every outcome, but only after the callbacks, so a callback that starts
			// another profile update sees isTransmitting still true.
			isTransmitting = false;
		} // dispose
	}
	
	//======================================================
	//				UPDATE EQUIPMENT MODE
	//======================================================
	public static IEnumerator UpdateEquipmentMode( Action callbackSuccess, Action<int, int, Action> callbackFailed, int value, int _retryNumber = 0 ) {
		DateTime startTime = DateTime.Now;
		
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		
		formData.Add( new MultipartFormDataSection("value", value.ToString() ) );
		
		
		using (UnityWebRequest request = UnityWebRequest.Post(updateEquipmentModeURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);			
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, value, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text) ) {
				// Log Success
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
				
				// The local equipmentMode changes only after the server replies with a non-empty
				// body; on any failure the local value stays as it was and the requested value
				// goes back through callbackFailed.
				userInfo.memberProfile.equipmentMode = value;
				if (callbackSuccess != null) callbackSuccess(); // Proceed
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, value, callbackSuccess );
			}
		} // dispose
	}

	//======================================================
	//						GET COMMITMENT FROM SERVER
	//======================================================
	public static IEnumerator GetCommitmentFromServer( Action callbackSuccess, Action<int, CommitmentValue, Action> callbackFailed, CommitmentValue window, int _retryNumber = 0 ) 
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		// The enum is sent as its underlying integer under the field name days, and the same enum
		// value is passed back on failure so a retry asks for the same window.
		formData.Add( new MultipartFormDataSection("days", ((int)window).ToString()) );
		
		using (UnityWebRequest request = UnityWebRequest.Post(getCommitmentFromServerURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, window, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text) ) {
				
				int tempInt = 0;
				
				// The whole body must parse as an int. Int32.TryParse accepts surrounding
				// whitespace, so a reply of 12 followed by a newline stores 12, while a reply such
				// as 12 days fails and goes to the retry path.
				if (Int32.TryParse(request.downloadHandler.text, out tempInt)) { 
					// Log Success
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
					
					commitmentDone = tempInt;
					if (callbackSuccess != null) callbackSuccess(); // Proceed
				}
				else {
					// A non-numeric reply is written through Log instead of
					// LogAfterNetworkCortexRequest, so it shows up as a plain log line with the
					// window and the elapsed milliseconds.
					Log("GetCommitmentFromServer("+window.ToString()+") ERROR: The returned value could not be parsed to type 'int' (" + timeDiff.TotalMilliseconds.ToString() + " ms)" );
					if (callbackFailed != null) callbackFailed( ++_retryNumber, window, callbackSuccess );
				}
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, window, callbackSuccess );
			}
		} // Dispose
	}
	
	//======================================================
	//							GET TODAYS PROGRESS FROM SERVER
	//======================================================
	public static IEnumerator GetTodaysProgressFromServer( Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0 ) 
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		// The limit sent is 4 exercises per day, or 2 when SolriVioUtility reports the user is on
		// maintenance; the server gets this value with every progress request.
		int maxExercisesPerDay = 4;
		if (SolriVioUtility.IsUserOnMaintenance()) maxExercisesPerDay = 2;
		formData.Add( new MultipartFormDataSection("noOfExcercisesPerDay", maxExercisesPerDay.ToString()) );
		
		using (UnityWebRequest request = UnityWebRequest.Post(getProgressFromServerURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text) ) {
				
				int tempInt = 0;
				
				// todaysProgress changes only when the body parses as an int; on a parse failure
				// it keeps its previous value and the caller is sent to the retry path.
				if (Int32.TryParse(request.downloadHandler.text, out tempInt)) { 
					// Log Success
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
					
					todaysProgress = tempInt;
					if (callbackSuccess != null) callbackSuccess(); // Proceed
				}
				else {
					Log("GetTodaysProgressFromServer() ERROR: The returned value could not be parsed to type 'int' (" + timeDiff.TotalMilliseconds.ToString() + " ms)" );
					if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
				}
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
			}
		} // dispose
	}
	
	//======================================================
	//							GET DAYS TO INSIGHT FROM SERVER
	//======================================================
	public static IEnumerator GetDaysToInsightFromServer( Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0 ) {
		// Uses only the common form fields and the same integer-reply handling as
		// GetTodaysProgressFromServer, storing the result in daysToInsight.
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		
		using (UnityWebRequest request = UnityWebRequest.Post(getDaysToInsightFromServerURL, formData)) {
			yield return request.SendWebRequest();
			
			TimeSpan timeDiff = DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error)) {
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeDiff);
				
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text) ) {
				
				int tempInt = 0;
				
				if (Int32.TryParse(request.downloadHandler.text, out tempInt)) { 
					// Log Success
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeDiff);
					
					// Stored before callbackSuccess so the callback reads the new count; on any
					// failure daysToInsight keeps its previous value.
					daysToInsight = tempInt;
					if (callbackSuccess != null) callbackSuccess(); // Proceed
				}
				else {
					Log("GetDaysToInsightFromServer() ERROR: The returned value could not be parsed to type 'int' (" + timeDiff.TotalMilliseconds.ToString() + " ms)" );
					if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
				}
			}
			else {
				// Retry
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeDiff);
				if (callbackFailed != null) callbackFailed( ++_retryNumber, callbackSuccess );
			}
		} // dispose
	}
	
	
}
