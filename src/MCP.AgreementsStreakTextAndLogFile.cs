/*
 * Sends the user's account and progress data to the server as multipart form posts inside Unity
 * coroutines: agreement versions, the streak, and the insight number and state. Most of these
 * posts report back through a success callback, or through a failure callback that gets an
 * incremented retry count plus the values needed to resend. The same partial class also loads
 * tab-separated localisation text into the shared textResources dictionary, first from a bundled
 * resource and optionally replaced by the server copy, and serves strings by lowercase id. It also
 * classifies logins for the streak, and writes, trims, reads and uploads a per-user log file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;
using UnityEngine.Networking;
using System.IO;
using DoozyUI;
using TMPro;

public partial class MCP : MonoBehaviour
{
	/// <summary>
	/// Posts the given filename as the "version" field to eulaURL. The method never retries by
	/// itself. On failure it hands callbackFailed the incremented retry number, the filename and
	/// callbackSuccess, so the caller can start the coroutine again. For example, _retryNumber 0
	/// reaches the callback as 1.
	/// </summary>
	public static IEnumerator EULAagreed(System.Action callbackSuccess,System.Action<int,string,System.Action> callbackFailed, string filename, int _retryNumber)
	{
		DateTime startTime = System.DateTime.Now;
		// isTransmitting is raised for the duration of the send and lowered as soon as the
		// response arrives, whatever the outcome.
		isTransmitting = true;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		formData.Add(new MultipartFormDataSection("version", filename));

		using (UnityWebRequest request = UnityWebRequest.Post(eulaURL, formData))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
			isTransmitting = false;

			// There are three outcomes. A transport or HTTP error is a failure. Any non-empty body
			// is a success, and its content is not inspected. A missing or empty body is logged as
			// NO_RESPONSE and also reported as a failure.
			if (!string.IsNullOrEmpty(request.error))
			{
				LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,filename,callbackSuccess);
			} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				callbackSuccess?.Invoke();
			} else
			{
				LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber, filename, callbackSuccess);
			}
		}
	}

	/// <summary>
	/// Same flow as EULAagreed, but posted to disclaimerURL.
	/// </summary>
	public static IEnumerator DisclaimerAgreed(System.Action callbackSuccess, System.Action<int,string,System.Action> callbackFailed, string filename, int _retryNumber)
	{
		DateTime startTime = System.DateTime.Now;
		isTransmitting = true;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		formData.Add(new MultipartFormDataSection("version", filename));
		
		using (UnityWebRequest request = UnityWebRequest.Post(disclaimerURL, formData))
		{
			yield return request.SendWebRequest();
			
			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
			isTransmitting = false;

			if (!string.IsNullOrEmpty(request.error))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,filename,callbackSuccess);
			} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				callbackSuccess?.Invoke();
			} else
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,filename,callbackSuccess);
			}
		}
	}

	/// <summary>
	/// Fetches the agreement data and parses the body into the static appEULADisclaimerData. Unlike
	/// the agreement posts, it leaves isTransmitting alone.
	/// </summary>
	public static IEnumerator GetEULADisclaimerData(System.Action callbackSuccess, System.Action<int,System.Action> callbackFailed, int _retryNumber)
	{
		DateTime startTime = System.DateTime.Now;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		
		using (UnityWebRequest request = UnityWebRequest.Post(getEULADisclaimerDataURL, formData))
		{
			yield return request.SendWebRequest();
			
			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,callbackSuccess);
			} else
			{
				if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
				{
					try{
						// callbackSuccess runs inside the try. An exception thrown by the callback
						// itself therefore lands in the same catch, is logged as EXCEPTION and is
						// also reported to callbackFailed.
						appEULADisclaimerData = JsonMapper.ToObject<AppEULADisclaimerData>(request.downloadHandler.text);
						callbackSuccess?.Invoke();
						MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
					} catch(Exception e)
					{
						MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, e);
						callbackFailed?.Invoke(++_retryNumber,callbackSuccess);
					}
				} else
				{
					MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
					callbackFailed?.Invoke(++_retryNumber,callbackSuccess);
				}
			}
		}
	}
	
	/// <summary>
	/// Needs userInfo.memberProfile to be set, because the form is built from it before the first
	/// yield.
	/// </summary>
	public static IEnumerator UpdateMemberStreak(System.Action callbackSuccess, System.Action<int,System.Action> callbackFailed, int _retryNumber = 0)
	{
		DateTime startTime = System.DateTime.Now;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		// The streak is read once, when the form is built. A change made while the request is in
		// flight is not sent.
		formData.Add(new MultipartFormDataSection("streak", userInfo.memberProfile.currentOblavanStreak.ToString()));
	

		using (UnityWebRequest request = UnityWebRequest.Post(updateMemberStreakURL, formData))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,callbackSuccess);
			} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				callbackSuccess?.Invoke();
			} else
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,callbackSuccess);
			}
		}
	}

	/// <summary>
	/// On failure, the three sent values are bundled into UpdateCurrentInsightValues so the caller
	/// can resend them unchanged.
	/// </summary>
	public static IEnumerator UpdateCurrentInsightNumber(System.Action callbackSuccess, System.Action<int, UpdateCurrentInsightValues,System.Action> callbackFailed, string generalJSON, int number, int numberVanity, int _retryNumber)
	{
		DateTime startTime = System.DateTime.Now;
		isTransmitting = true;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		formData.Add(new MultipartFormDataSection("insightNumber", number.ToString()));
		formData.Add(new MultipartFormDataSection("insightNumberVanity", numberVanity.ToString()));
		// A null generalJSON is sent as the literal text "null". That same string goes into the
		// retry bundle, so any resend also sends "null".
		if(generalJSON == null)
		{
			generalJSON = "null";
		}
		formData.Add(new MultipartFormDataSection("generalJSON", generalJSON));

		using (UnityWebRequest request = UnityWebRequest.Post(updateInsightNumberURL, formData))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
			isTransmitting = false;

			if (!string.IsNullOrEmpty(request.error))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,new UpdateCurrentInsightValues(number,numberVanity,generalJSON),callbackSuccess);
			} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				callbackSuccess?.Invoke();
			} else
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber,new UpdateCurrentInsightValues(number,numberVanity,generalJSON),callbackSuccess);
			}
		}
	}

	/// <summary>
	/// Classifies today's login against the last login date: 0 = skipped during onboarding, 1 =
	/// next day with the streak kept, 2 = same day, 3 = streak lost. It clears currentOblavanStreak
	/// and todaysExerciseCount as a side effect, so callers must sync the streak afterwards.
	/// </summary>
	public static int CheckConsecutiveDay()
	{
		// The value stays 0 when the onboarding step makes the check skip.
		int consecutiveDay = 0;
		string streakMessage = "Next Day Not Tripped";

		List<string> log = new List<string>();

		// Only the last login is cut to midnight, while currentDate keeps its time of day. Days
		// therefore counts whole 24-hour spans from the start of the last login day. For a last
		// login at 22:00 on day D, 09:00 on D+1 is 33 hours, so Days is 1. Then 01:00 on D+2 is 49
		// hours, so Days is 2 and the streak is lost.
		DateTime lastLoginDate = MCP.userInfo.lastLogin.Date;
		DateTime currentDate = MCP.DateNow();
		DateTime endDate = lastLoginDate.AddDays(1);
		DateTime goneOverDate = lastLoginDate.AddDays(2);
		log.Add("CheckConsecutiveDay(): lastLoginDate: "+lastLoginDate.ToString());
		log.Add("CheckConsecutiveDay(): currentDate: "+currentDate.ToString());
		log.Add("CheckConsecutiveDay(): endDate: "+endDate.ToString());
		log.Add("CheckConsecutiveDay(): goneOverDate: "+goneOverDate.ToString());

		int tutorialStep = 0;
		// When parsing fails, TryParse leaves tutorialStep at 0, so the streak check runs as if
		// onboarding were finished.
		if(!int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out tutorialStep)){
			log.Add("User has invalid MCP.userInfo.memberProfile.tutorialStep value: '"+MCP.userInfo.memberProfile.tutorialStep+"'");
		}

		// Only steps 0 and 4 run the check. Any other step returns 0 and leaves the profile
		// untouched.
		if(tutorialStep == 0 || tutorialStep == 4){
			TimeSpan timeSinceLastLogin = currentDate.Subtract(lastLoginDate);
			log.Add("TimeSpan timeSinceLastLogin: "+timeSinceLastLogin.ToString());
			if(timeSinceLastLogin.Days == 1){
				log.Add("Think its next day. The last exercise count was: "+MCP.userInfo.memberProfile.todaysExerciseCount.ToString());
				// The streak is kept only when more than one exercise was counted on the previous
				// day. A count of exactly 1 loses it.
				if(MCP.userInfo.memberProfile.todaysExerciseCount > 1){
					streakMessage = "Oblavan Streak";
					consecutiveDay = 1;
				} else{
					MCP.userInfo.memberProfile.currentOblavanStreak = 0;
					streakMessage = "Lost Oblavan Streak";
					consecutiveDay = 3;
				}
				// The exercise count is reset in both next-day branches, so the new day starts
				// from zero. A same-day login keeps it.
				MCP.userInfo.memberProfile.todaysExerciseCount = 0;
			}else if(timeSinceLastLogin.Days == 0){
				streakMessage = "Same Day Login";
				consecutiveDay = 2;
			}else{
				MCP.userInfo.memberProfile.todaysExerciseCount = 0;
				MCP.userInfo.memberProfile.currentOblavanStreak = 0;
				streakMessage = "Lost Oblavan Streak";
				consecutiveDay = 3;
			}
		}else{
			log.Add("CheckConsecutiveDay(): Skipping check during onboarding step "+MCP.userInfo.memberProfile.tutorialStep);
		}

		log.Add("CheckConsecutiveDay(): "+streakMessage+"("+consecutiveDay+")");
		// All entries gathered above are written in a single Log call.
		Log(log);
		return consecutiveDay;
	}

	/// <summary>
	/// Waits one frame at a time until setBuildConfig is set. It then parses the bundled resource
	/// at path. When loadServer is set, it fetches the server copy, which fully replaces the local
	/// strings if it arrives. isDone always runs, but callbackSuccess runs only while textLoaded is
	/// true. At the end, uniID is declared finished.
	/// </summary>
	public static IEnumerator LoadTextResources(System.Action callbackSuccess, System.Action isDone, string path, bool loadServer=false, string uniID = "")
	{
		while(!setBuildConfig){
			yield return null;
		}

		// Both collections are emptied so the local load starts fresh. This also means the
		// already-loaded check in LoadTextFromLocal cannot trigger here.
		textResources.Clear();
		textResourcePathsLoaded.Clear();
		string taString = string.Empty;
		// The return value is ignored. If the resource is missing, taString stays empty and the
		// parse below adds no strings.
		LoadTextFromLocal(ref taString,path);

		LoadTextAsset(taString, path,true);
		taString = string.Empty;
		// The path list is emptied again after the local parse, so it does not keep the local
		// path.
		textResourcePathsLoaded.Clear();

		if(loadServer)
		{	
			string generatedID = SolriVioUtility.GenerateUniqueID();

			// The server callback runs only for a non-empty body. It clears the local strings
			// before parsing the server text, so a failed fetch leaves the local strings in place.
			yield return SolriVioUtility.RunGlobalCoroutine("LoadTextFromServer",generatedID,MCP.LoadTextFromServer((string taServer)=>{
				taString = taServer;
				textResources.Clear();
				textResourcePathsLoaded.Clear();
				MCP.LoadTextAsset(taServer, path);
			},generatedID),false);
		}

		// textLoaded is last written by the server fetch when loadServer is set. A failed fetch
		// therefore skips callbackSuccess even though local strings are loaded.
		if(textLoaded)
		{
			callbackSuccess?.Invoke();
		}
		isDone?.Invoke();
		SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);

		yield return null;
	}

	/// <summary>
	/// Posts appType to the localisation endpoint. It passes the body to callbackSuccess only when
	/// the body is non-empty, and records the outcome in textLoaded.
	/// </summary>
	static IEnumerator LoadTextFromServer(System.Action<string> callbackSuccess, string uniID = "")
	{
		DateTime startTime = System.DateTime.Now;
		isTransmitting = true;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

		int enumAppType = 1;
		// TryParse overwrites the initial 1 with 0 when parsing fails, so that case sends "-1".
		// Otherwise the value becomes zero-based, so "3" is sent as "2".
		int.TryParse(appType,out enumAppType);
		string convertedAppType = (enumAppType-1).ToString();

		formData.Add(new MultipartFormDataSection("appType", convertedAppType));

		string loadLocalisationTextURL = serverURL+"TextFiles/LoadLocalisationText.php";
		using (UnityWebRequest request = UnityWebRequest.Post(loadLocalisationTextURL, formData))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
			isTransmitting = false;
			
			if (!string.IsNullOrEmpty(request.error))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				textLoaded = false;
			} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken, null, true, false);
				textLoaded = true;		
				// Called directly, so callers must pass a non-null callback.
				callbackSuccess(request.downloadHandler.text);
			} else
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				textLoaded = false;
			}

			// The id is declared finished on every outcome, once the response has been handled.
			SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
		}
	}

	/// <summary>
	/// Leaves taString unchanged and returns false when the path is already in
	/// textResourcePathsLoaded or the resource is missing. It does not add the path itself, because
	/// LoadTextAsset does that.
	/// </summary>
	private static bool LoadTextFromLocal(ref string taString, string path)
    {
		Debug.Log ("Loading Text File: "+path);
		if (textResourcePathsLoaded.Contains (path)){
            Log ("Text resource file: " + path + " has already been already loaded!", SolriVioUtility.LogType.INFO);
            return false;
        }

		TextAsset ta = Resources.Load<TextAsset> (path);

		if (ta == null) {
			Debug.LogError ("Text file is null!");
			return false;
		}

		taString = ta.text;

		textLoaded = true;
		return true;
	}

	/// <summary>
	/// Parses lines of the form id, tab, text into textResources. It adds to the existing entries
	/// without clearing them, and returns false only for null input.
	/// </summary>
	public static bool LoadTextAsset(string ta, string path, bool local = false)
	{
		List<string> log = new List<string>();


		if (ta == null) {
			Debug.Log ("Can't load file");
			return false;
		}

		int linecount = 0;

		
		StringReader reader = null;
		reader = new StringReader(ta);

		if (reader == null) {
			Log ("Text Resource FilePath: " + path + " cannot be loaded!", SolriVioUtility.LogType.INFO);
			return false;
		}

		string line = null;
		while ((line = reader.ReadLine ()) != null) {
			if (line.Length > 0) {
				line = line.TrimStart (' ');
				// A literal backslash followed by n in the file becomes a real line break. For
				// example, "A\nB" turns into two lines of display text.
				line = line.Replace ("\\n", System.Environment.NewLine);
				// Lines starting with '#' are comments and are skipped.
				if (line.Length > 0 && line [0] != '\n' && line [0] != '#') {
					// RemoveEmptyEntries collapses runs of tabs, so "id\t\ttext" still splits into
					// two parts.
					string[] temp = line.Split (new char[]{'\t'}, System.StringSplitOptions.RemoveEmptyEntries);

					// A line with no tab gives one part and is dropped silently. With more parts,
					// the extras are rejoined with single tabs, so "id\tx\ty" stores "x\ty".
					if(temp.Length != 2) {
						if(temp.Length > 2) {
							Debug.LogError ("STRING INCLUDES TABS: "+temp[0]);
							for(int i = 2; i < temp.Length; ++i) {
								temp[1]+="\t"+temp[i];
							}
						} else {
							continue;
						}						
					}


					// Ids are lowercased here, and Text lowercases its argument, so lookups ignore
					// case.
					string id = temp [0].ToLower();
					// For a duplicate id, the later line wins and the overwrite is logged. The
					// colour tag substitution below runs only for ids added for the first time.
					if (textResources.ContainsKey (id)) {
						log.Add ("Text resource file: " + path + " already contains text for id: " + id + " ( '" + temp [1] + "' )");
						textResources [id] = temp [1];
						linecount++;
					} else {
						// Outside mobile platforms, the <color=primary> and <color=secondary>
						// placeholders become hex colours from ColourBank. On mobile they are kept
						// as written.
						if(!Application.isMobilePlatform)
						{
							temp[1] = temp[1].Replace("<color=primary>","<color="+SolriVioUtility.GetHexColorValue(SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Primary))+">");
							temp[1] = temp[1].Replace("<color=secondary>","<color="+SolriVioUtility.GetHexColorValue(SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary))+">");
						}
						textResources.Add (id, temp [1]);
						linecount++;
					}
				}
			}
		}

		// The path is recorded only when at least one string was stored, so an empty file can be
		// loaded again from the local resource.
		if (linecount > 0) {
			textResourcePathsLoaded.Add (path);
		}
		Log("Loaded "+linecount.ToString()+" strings from file '"+path+"' "+(local?"VIA LOCAL TEXT FILE":"VIA SERVER TEXT FILE"),SolriVioUtility.LogType.INFO);

		string logInfo = string.Empty;
		foreach (string s in log) {
			logInfo += s + "\n";
		}

		if (!string.IsNullOrEmpty(logInfo)) {
			Debug.LogWarning (logInfo);
		}

		// Only the last path segment is shown in the overlay. For example, "Text/English" shows
		// "English".
		string[] splitPath = path.Split(new char[]{'/'},StringSplitOptions.RemoveEmptyEntries);
		if(local)
		{
			DebugInfoOverlay.AddNetworkText("LOCAL TEXT FILE LOAD: "+splitPath[splitPath.Length-1]);
			Log("LOCAL TEXT FILE LOAD: "+splitPath[splitPath.Length-1],SolriVioUtility.LogType.INFO);
		}
		else
		{
			DebugInfoOverlay.AddNetworkText("SERVER TEXT FILE LOAD: "+splitPath[splitPath.Length-1]);
			Log("SERVER TEXT FILE LOAD: "+splitPath[splitPath.Length-1],SolriVioUtility.LogType.INFO);
		}

		// This flag is set even when the file produced zero strings.
		textResourcesLoaded = true;

		return true;
	}
	
	/// <summary>
	/// Numeric ids go through the string lookup, so Text(5) reads key "5".
	/// </summary>
	public static string Text(int id){ 
		return Text(id.ToString());
	}
	
	/// <summary>
	/// Missing text comes back as a marker starting with '#' instead of null. For example,
	/// Text("Title") without an entry returns "#title".
	/// </summary>
	public static string Text(string id){
		if(id == null){
			return "#Null id";
		}
		
		id = id.ToLower ();
		
		if (textResources == null)
        {
			return "#"+id+" - NoLangFile";
		}
		
		// Only an empty dictionary logs a warning. A missing key in a filled dictionary returns
		// the marker silently.
		if (textResources.Count == 0){
			Debug.LogWarning("TextMissingRef: "+id);
			return "#"+id;
		}

		if (textResources.ContainsKey (id)){
			return textResources [id];
		} else {
			return "#"+id;
		}
	}

	/// <summary>
	/// Local clock time. CheckConsecutiveDay reads the current time through this method.
	/// </summary>
	public static DateTime DateNow(){
		return DateTime.Now;
	}

	/// <summary>
	/// Appends a timestamped line to Log.txt, in a per-user folder when userInfo is set and at the
	/// root of persistentDataPath otherwise. The file is cleared before writing once it grows past
	/// 1024 KB.
	/// </summary>
	public static void WriteToLogFile(string entry)
	{
		// logpath is a shared static field, rebuilt on every call and also rewritten by
		// ClearLogFile and ReadLogFile.
		logpath = Application.persistentDataPath;
		if(userInfo!=null){
			logpath = logpath+"/"+userInfo.username;
			if(!Directory.Exists(logpath)){
				Directory.CreateDirectory(logpath);
			}
		}
		logpath=logpath+"/Log.txt";

		FileInfo fileInfo = new FileInfo(logpath);
		// FileInfo.Length throws FileNotFoundException for a file that does not exist yet. The
		// catch logs it, and the append writer below then creates the file.
		if(fileInfo!=null){
			try{
				long fileSizeInKiloBytes = fileInfo.Length/1024;
				long exceedSizeInKiloBytes = 1024;
				if(fileSizeInKiloBytes > exceedSizeInKiloBytes){
					// Integer division in KB: 1,049,600 bytes is 1025 KB and clears the file,
					// while exactly 1,048,576 bytes is 1024 KB and does not.
					ClearLogFile();
				}
			}catch(Exception ex){
				Debug.Log(ex.ToString());
			}
		}

		// Append mode, with each entry prefixed by an SQL-style timestamp.
		using (StreamWriter sw = new StreamWriter(logpath,true)){
			sw.Write(SolriVioUtility.SQLDateTime(DateTime.Now)+": "+entry+Environment.NewLine);
			sw.Close();
		}
	}

	/// <summary>
	/// Rebuilds the same path as WriteToLogFile and overwrites the file with a single line noting
	/// the clear.
	/// </summary>
	public static void ClearLogFile(){
		logpath = Application.persistentDataPath;
		if(userInfo!=null){
			logpath = logpath+"/"+userInfo.username;
		}
		logpath=logpath+"/Log.txt";

		using (StreamWriter sw = new StreamWriter(logpath,false)){
			sw.Write(SolriVioUtility.SQLDateTime(DateTime.Now)+": Logfile cleared as size exceeded\n");
			sw.Close();
		}
	}

	/// <summary>
	/// With nonUserLog set, the log file is read from the root of persistentDataPath. A file that
	/// does not exist gives an empty list.
	/// </summary>
	public static List<string> ReadLogFile(bool nonUserLog = false)
	{
		List<string> logFileEntriesList = new List<string>();

		logpath = Application.persistentDataPath;
		// A null userInfo also falls back to the root file.
		if(userInfo!=null && !nonUserLog){
			logpath = logpath+"/"+userInfo.username;
		}
		logpath=logpath+"/Log.txt";

		if(!File.Exists(logpath)){
			return logFileEntriesList;
		}
		StreamReader sr = new StreamReader(logpath);
		
		while(!sr.EndOfStream) {
			logFileEntriesList.Add(sr.ReadLine ());
		}
		sr.Close();
		return logFileEntriesList;
	}

	/// <summary>
	/// Uploads the user log and the root log as JSON arrays of lines. The outcome is only logged,
	/// because no callback is reported.
	/// </summary>
	public static IEnumerator EmailLogFile()
	{
		DateTime startTime = System.DateTime.Now;

		List<string> localUserLogFileEntries = ReadLogFile();
		List<string> nonUserLogFileEntries = ReadLogFile(true);

		// Nothing is sent when the user log is empty. With no userInfo, both reads hit the root
		// file, so the same entries fill both fields.
		if(localUserLogFileEntries.Count != 0){

			string localUserJsonLogFileEntries = JsonMapper.ToJson(localUserLogFileEntries);
			string nonUserJsonLogFileEntries = JsonMapper.ToJson(nonUserLogFileEntries);
			List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
			formData.Add(new MultipartFormDataSection("appName", Constants.GetProductName()));
			formData.Add(new MultipartFormDataSection("logJson", localUserJsonLogFileEntries));
			formData.Add(new MultipartFormDataSection("nonUserLogJson", nonUserJsonLogFileEntries));

			using (UnityWebRequest request = UnityWebRequest.Post(sendLogEmailURL, formData))
			{
				yield return request.SendWebRequest();
				
				TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
				
				if (!string.IsNullOrEmpty(request.error))
				{
					MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
				{
					MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				} else
				{
					MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				}
			}
		}
	}

	

	/// <summary>
	/// Posts the screen and assessment numbers together with the profile's
	/// currentInsightNumberVanity. On failure, both strings go back to callbackFailed for a resend.
	/// </summary>
	public static IEnumerator UpdateCurrentInsightState(System.Action callbackSuccess, System.Action<int,string,string,System.Action> callbackFailed, string screenNumber, string assessmentNumber, int _retryNumber)
	{
		DateTime startTime = System.DateTime.Now;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		formData.Add(new MultipartFormDataSection("screenNumber", screenNumber));
		formData.Add(new MultipartFormDataSection("assessmentNumber", assessmentNumber));
		formData.Add(new MultipartFormDataSection("insightNumber", userInfo.memberProfile.currentInsightNumberVanity.ToString()));

		using (UnityWebRequest request = UnityWebRequest.Post(updateCurrentInsightStateURL, formData))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

			if (!string.IsNullOrEmpty(request.error))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber, screenNumber, assessmentNumber,callbackSuccess);
			} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				callbackSuccess?.Invoke();
			} else
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber, screenNumber, assessmentNumber,callbackSuccess);
			}
		}		
	}

    /// <summary>
    /// Fetches the state for the profile's currentInsightNumberVanity and parses it into the static
    /// insightState. callbackSuccess runs inside the try, as in GetEULADisclaimerData.
    /// </summary>
    public static IEnumerator GetCurrentInsightState(System.Action callbackSuccess, System.Action<int, System.Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = System.DateTime.Now;

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
        formData.Add(new MultipartFormDataSection("insightNumber", userInfo.memberProfile.currentInsightNumberVanity.ToString()));

        using (UnityWebRequest request = UnityWebRequest.Post(getCurrentInsightStateURL, formData))
        {
            yield return request.SendWebRequest();

            TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);

            if (!string.IsNullOrEmpty(request.error))
            {
                MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else
            {
                if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                {
                    try
                    {
                        insightState = JsonMapper.ToObject<InsightState>(request.downloadHandler.text);
                        callbackSuccess?.Invoke();
                        MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
                    }
                    catch (Exception e)
                    {
                        MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, e);
                        callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                    }
                }
                else
                {
                    MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
            }

        }
    }

	/// <summary>
	/// Both result fields are cleared before the request, so they stay null while it is in flight
	/// and after any failure. additionalRawResultsData is cleared only when overviewResults was
	/// set.
	/// </summary>
	public static IEnumerator GetOverviewResults(System.Action callbackSuccess, System.Action<int,System.Action> callbackFailed,int _retryNumber, string uniID = "")
	{
		if(overviewResults != null)
		{
			overviewResults = null;
			additionalRawResultsData = null;
		}

		DateTime startTime = System.DateTime.Now;

		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

		using (UnityWebRequest request = UnityWebRequest.Post(getOverviewResultsURL, formData))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = System.DateTime.Now.Subtract(startTime);
			
			if (!string.IsNullOrEmpty(request.error))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
			} else if(request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				string downloadedData = request.downloadHandler.text;

				// These three bodies mean there are no results. They are logged as SUCCESS and
				// callbackSuccess runs with overviewResults still null, so success callers must
				// handle null.
				if(downloadedData != "RESULTS_ERROR_NO_USER" && downloadedData != "RESULTS_ERROR_NO_GENERAL_JSON" && downloadedData != "RESULTS_ERROR_NO_GENERAL_JSON_ENTRIES")
				{
					try{
						overviewResults = JsonMapper.ToObject<OverviewResults>(downloadedData);

						MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
						callbackSuccess?.Invoke();
					} catch(Exception e)
					{
						MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken,e);
						callbackFailed?.Invoke(++_retryNumber,callbackSuccess);
					}
				} else
				{
					MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
					DebugInfoOverlay.AddNetworkText("GetOverviewResults(): No Results - "+downloadedData);
					Log("GetOverviewResults(): No Results - "+downloadedData, SolriVioUtility.LogType.INFO);
					callbackSuccess?.Invoke();
				}
			} else
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
			}

			// With the default empty uniID, no global coroutine is declared finished.
			if(uniID != string.Empty)
			{
				SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
			}
		}
	}
}
