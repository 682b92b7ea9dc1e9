using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ActivityMatrixEditor;
using LitJson;

using System;
using System.Linq;
using System.Collections.Generic;

using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

public partial class OblavanSessions : MonoBehaviour
{
	#region Methods

	/// <summary>
	/// Internal function used to create a TMPro gameobject
	/// </summary>
	/// <param name="parent">The GameObject we want to make the text a child of</param>
	/// <param name="rect">The position and size of the text</param>
	/// <param name="title">The string of the text</param>
	/// <param name="anchor">The alignment of the text</param>
	/// <param name="guiStyle">An older GUIStyle that was used to style the text, for ease now only used to control font size</param>
	public GameObject MakeLabel (GameObject parent, Rect rect, string title, TextAnchor anchor, GUIStyle guiStyle = null)
	{
		// The UI Text branch below is reached only if this flag is false.
		bool usingTMP = true;

		GameObject t = new GameObject { name = "Text" };
		UnityEngine.UI.Text uiText = null;
		TextMeshProUGUI tmpUGUI = null;
		if (usingTMP)
		{
			tmpUGUI = t.AddComponent<TextMeshProUGUI>();
		}
		else
		{
			uiText = t.AddComponent<UnityEngine.UI.Text>();
		}

		t.AddComponent<UpdateTextEveryFrame>();

		StringLocalizer sl = t.AddComponent<StringLocalizer>();
		// Added disabled so the given title is not replaced by a localised string.
		sl.enabled = false;

		t.transform.SetParent(parent.transform);
		RectTransform tTransform = t.GetComponent<RectTransform>();
		tTransform.anchorMin = new Vector2(0, 1);
		tTransform.anchorMax = new Vector2(0, 1);
		tTransform.pivot = Vector2.zero;
		// The anchor is top-left and the pivot bottom-left, so the rect's y, measured downward
		// from the top, is flipped into a bottom-up offset. Example: parent height 576 with rect y
		// 100 and height 40 gives a local y of 436.
		t.transform.localPosition = new Vector2(rect.x, parent.GetComponent<RectTransform>().rect.height - (rect.y + rect.height));
		t.transform.localScale = Vector3.one;
		tTransform.sizeDelta = new Vector2(rect.width, rect.height);

		if (usingTMP && tmpUGUI != null)
		{
			tmpUGUI.font = SolriVioUtility.defaultFontMediumTMP;
			tmpUGUI.text = title;
			tmpUGUI.extraPadding = true;

			if(guiStyle != null)
            {
				// With a style, TMP text takes the fixed dark grey and not the style's colour.
				// Only the style's font size is used.
				tmpUGUI.color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyDark);
				tmpUGUI.fontSize = guiStyle.fontSize;
			}
            else
            {
				tmpUGUI.fontSize = 12;
			}
		}
		else if (uiText != null)
		{
			uiText.font = SolriVioUtility.defaultFont;
			uiText.text = title;

			if (guiStyle != null)
			{
				uiText.color = guiStyle.normal.textColor;
				uiText.fontSize = guiStyle.fontSize;
			}
			else
			{
				uiText.fontSize = 12;
			}
		}

		return t;
	}

	/// <summary>
	/// Retries the function which gets the activity data this day, which is used to control schedule and streaks
	/// </summary>
	/// <param name="success"></param>
	public void RetryGetActivityData(Action success)
	{
		CreateWaitingPopup();
		GetActivityDataFailed(0, success);
	}

	/// <summary>
	/// The failed call for the activity data - retries, or shows an error popup once the retries are used up.
	/// </summary>
	/// <param name="_retryNumber"></param>
	/// <param name="success"></param>
	public void GetActivityDataFailed(int _retryNumber, Action success)
	{
		// This chain gives up at 3 retries, while the other retry handlers below give up only
		// above 3.
		if (_retryNumber >= 3)
		{
			waitingPopup.gameObject.SetActive(false);
			// The retry button reruns the whole chain from retry 0 with the same success callback.
			MCP.CreateErrorPopup<Action>(RetryGetActivityData, success, sidebarCanvas);
		}
		else
		{
			StartCoroutine(MCP.GetActivityData(success, GetActivityDataFailed, _retryNumber));
		}
	}

    /// <summary>
    /// Script level 'unpause' function. Called on clicking the unpause button. Sets the session back to active, resumes timer countdown, or plays
    /// audio if in teaching instructions phase.
    /// </summary>
    public void ClosePausedPopup()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);

		// The timer is resumed only outside teaching, where it was stopped by PauseSessions.
		if (!isTeachingPhase && !timerScript.IsRunning())
		{
			timerScript.StartTimer();
		}

		if (MCP.exerciseTester != 1)
		{
			if (SoundManager.Instance.IsSoundPaused(onboardingSessionsAudio))
			{
				SoundManager.Instance.ResumeSound(onboardingSessionsAudio);
				overviewStartButton.interactable = false;
				isPlayingOnboardingAudio = true;
			}
		}

		pauseCanvas.SetActive(false);
		pauseActivated = false;

		//just in case the audio player was in the paused state after a timer finished (which stops all sounds)
		if (isTeachingPhase && internalState == InternalState.Activity && !instructionAudio[currentActivityMaster].Play() && MCP.isDebug == true)
		{
			Debug.LogWarning("Activating audio warning popup");
			audioWarningPopup.SetActive(true);
			SoundManager.Instance.PlaySound(SoundManager.pop, "sfx", 1f, 1f);
		}
	}

	/// <summary>
	/// Closes the leaving sessions popup and returns to the pause menu.
	/// </summary>
	public void ContinueSession()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);

		leavingSessionsCanvas.SetActive(false);

		pauseCanvas.SetActive(true);
	}

	/// <summary>
	/// Restarts the session: resets the tutorial state, replays the onboarding audio if needed and searches for the exercise again.
	/// </summary>
	public void RestartSession()
	{
		mentalTaskCanvas.SetActive(false);
		tutClickBlocker.SetActive(false);
		tutBackButton.SetActive(false);
		tutVideoButton.SetActive(true);
		tutMentalTaskParent.SetActive(true);
		tutMentalTaskParent.transform.localPosition = tutMentalTaskOnscreenPos;
		tutRatingsParent.transform.localPosition = tutRatingBeginPos;
		tutRatingsParent.SetActive(false);
		currentTutorialStep = 0;
		audioFired = false;

		pauseCanvas.SetActive(false);
		pauseActivated = false;

		// The onboarding audio replays on restart only for members with no recent rating, outside
		// the tester mode, while still on the overview.
		if (MCP.noRecentRating == true && MCP.exerciseTester != 1 && internalState == InternalState.Overview)
		{
			SoundManager.Instance.StopSpeech();

			// double safety check
			if (!SoundManager.Instance.IsSoundPlaying(onboardingSessionsAudio) && SoundManager.Instance.IsSoundPaused(onboardingSessionsAudio))
			{
				// A paused clip would resume from where it stopped, so it is stopped first to make
				// the replay start from zero.
				SoundManager.Instance.StopSound(onboardingSessionsAudio);//required to restart from zero if paused
			}

			SoundManager.Instance.PlaySound(onboardingSessionsAudio, "speech", 1f, 1.0f);

			overviewStartButton.interactable = false;
			isPlayingOnboardingAudio = true;
			playedFirstLaunchAudio = true;
		}

		StopPrompts();
		SearchForExercise(true);
	}
	#endregion

	#region Main Functions
	private void CreateWaitingPopup(bool sessionWaitingMessageNeeded = false)
    {
		waitingPopup.Find("SessionSubmittingMessage").gameObject.SetActive(sessionWaitingMessageNeeded);
		waitingPopup.gameObject.SetActive(true);
    }

	/// <summary>
	/// Starts the second chapter of the game, the session loop - this function will also start getting the session schedule for the day.
	/// 
	/// This function is a lot (!!!) and is due to the complexity of the matrix and database intergration for the start of sessions.
	/// </summary>
	void Start()
	{ 
		TextAsset textAsset = (Resources.Load("Audio/Activities/AudioInstructionLookupData") as TextAsset);


		if (textAsset != null)
		{
			audioInstructionSequences = JsonMapper.ToObject<AudioInstructionSequences>(textAsset.text);
		}
		else
		{
			Debug.LogError("Audio instruction sequence data cannot be loaded!");
		}

		dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_sessions");

		environmentIndex1 = UnityEngine.Random.Range(0, 3);
		environmentIndex2 = environmentIndex1;
		int environmentAdvance = UnityEngine.Random.Range(1, 3);
		// Advances environmentIndex2 by 1 or 2 steps, wrapping past 2 back to 0, so it always
		// differs from environmentIndex1. Example: index1 = 2 and advance = 2 gives 2 -> 0 -> 1.
		for (int i = 0; i < environmentAdvance; i++)
		{
			if (environmentIndex2 + 1 > 2)
			{
				environmentIndex2 = 0;
			}
			else
			{
				environmentIndex2++;
			}
		}

		int environmentIndexToActivate = 0;
		// An even count of today's exercises shows the second environment and an odd count the
		// first, so back-to-back sessions on one day alternate scenes.
		if (MCP.userInfo.memberProfile.todaysExerciseCount % 2 == 0)
		{
			environmentIndexToActivate = environmentIndex2;
		}
		else
		{
			environmentIndexToActivate = environmentIndex1;
		}

		PersonalisationManager.ActivateNeededEnvironment(environments, MCP.appPersonalisationData, environmentIndexToActivate);


		ChangeDebugHairStyleText();
		ChangeDebugTopStyleText();
		ChangeDebugBottomsStyleText();

		musicInSessions = SoundManager.Instance.GetActivityMusicEnabled();
		musicButtonImage.sprite = (musicInSessions ? unmuteMusicSprite : muteMusicSprite);

		CheckPromptsSetting();
		promptsAudioButtonImage.sprite = (useExerciseSessionPrompts ? unmutePromptsAudioSprite : mutePromptsAudioSprite);

		if (BuildID.IsMobileBuild())
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		CreateWaitingPopup(false);
		AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Sessions);

		overviewBG.SetActive(false);
		overviewMiddlePanel.SetActive(false);
		overviewTextPanel.SetActive(false);

		properStreak = MCP.userInfo.memberProfile.currentOblavanStreak;
		if (MCP.exerciseTester == 1)
		{
			streakInputObj.gameObject.SetActive(false);
			streakButtonObj.gameObject.SetActive(false);
			timeInputObj.gameObject.SetActive(false);
			timeButtonObj.gameObject.SetActive(false);
		}
		else
		{
			streakInputObj.text = properStreak.ToString();
		}

		CheckIfOnboardingAudioNeedsToPlay();

		if (BuildID.IsMobileBuild())
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		//music fading
		SoundManager.Instance.FadeMusicToNone(5f);
		if (musicInSessions == true)
		{
			SoundManager.Instance.FadeSessionMusic(0f, SoundManager.SESSIONS_MUSIC_VOLUME, 2f);
		}
		// End of music fading

		ResourceRequest prefabLoader = Resources.LoadAsync("Prefabs/GUI Elements/ClickObj");
		clickPrefab = prefabLoader.asset as GameObject;

		onboardingSessionsAudio = Resources.Load<AudioClip>("Audio/Onboarding/onboarding_firstlaunch_audio03_UNIVERSAL");

		isTeachingPhase = true;
		instructionAudio = new List<AudioInstructionSequence>();

		if (instructionUndefined == null)
		{
			instructionUndefined = Resources.Load<AudioClip>("Audio/Activities/instruction_undefined");
		}

		for (int i = 0; i < 8; i++)
		{
			mentalTaskTutorialClips.Add(Resources.Load("Audio/OblavanBoosts/OblavanBoosts_" + i.ToString()) as AudioClip);
		}

		TextAsset mentalTaskText = Resources.Load("Text/mentaltasks_list_v2") as TextAsset;
		// Trailing newlines are trimmed before splitting so the list has no empty last entry. Each
		// line is trimmed again to drop the '\r' of CRLF files.
		mentalTaskStrings = mentalTaskText.text.TrimEnd(new char[] { '\n', '\r' }).Split('\n');
		for (int i = 0; i < mentalTaskStrings.Length; i++)
		{
			mentalTaskStrings[i] = mentalTaskStrings[i].TrimEnd(new char[] { '\n', '\r' });
		}
		hasInstructionChanged = true;

		activeLerps = 0;

		List < String > logInstances = new List<string>();

		//STRING LOCALIZATION
		if (MCP.textResourcesLoaded == false)
		{
			logInstances.Add("OblavanSessions::Start() Initializing SolriVioUtility as text resources are null");
			StartCoroutine(SolriVioUtility.Init());
		}

		//DETERMINE ACTIVITY
		if (activityRating == null)
		{
			activityRating = new MCP.ActivityRating();
		}

		activityTextObjs = new List<GameObject>();
		timerPrefab = Resources.Load("Prefabs/GUI Elements/InteractiveTimer") as GameObject;

		if(timerObj == null)
        {
			timerObj = GameObject.Find("InteractiveTimer");
			if (timerObj == null)
			{
				timerObj = GameObject.Instantiate(timerPrefab);
			}
		}

		timerScript = timerObj.GetComponent<InteractiveTimer>();
		timerObj.transform.localScale = Vector3.one;
		// Moves the timer two places back in its parent's draw order. At index 0 or 1 this gives a
		// negative index.
		timerObj.transform.SetSiblingIndex(timerObj.transform.GetSiblingIndex() - 2);

		//Load beep sounds for timer
		if (readyClip == null)
		{
			readyClip = Resources.Load("Audio/LongBeep") as AudioClip;
		}
		if (goClip == null)
		{
			goClip = Resources.Load("Audio/Beep1") as AudioClip;
		}
		if (goClip != null && readyClip != null)
		{
			StartCoroutine(timerScript.OverrideBeepAudio(goClip, readyClip));
		}

		prompts = Resources.LoadAll("Audio/Audio Prompts", typeof(AudioClip)).Cast<AudioClip>().ToArray();

		internalState = InternalState.Init;

		logInstances.Add("OblavanSessions::Start() Mapping activitymatrix object from JSON resource");

		//Load new matrix at activityMatrixV2FilePath
		activityMatrixV2JSON = (Resources.Load(activityMatrixV2FilePath) as TextAsset);

		#region debugLabelString
		if (MCP.isDebug)
		{
			Debug.Log("Loaded Activity Matrix V2: " + activityMatrixV2FilePath);
		}
		#endregion

		activityMatrixV2 = JsonMapper.ToObject<ActivityMatrixV2>(activityMatrixV2JSON.text);

		lowImpactExerciseCodeMappingGroupAudioLookupData = JsonMapper.ToObject<LowImpactExerciseCodeMappingGroupAudioLookupData>(Resources.Load<TextAsset>("Audio/Activities/LowImpactExercises_CodeMapping_GroupAudioLookup").text);

		activityIndex = 0;
		if (MCP.userInfo != null)
		{
			if (MCP.userInfo.memberProfile != null)
			{
				// Picks the first or second of today's activities by parity, so the same count
				// must keep matching the environment choice above and the indices into
				// todaysActivityIDs below.
				activityIndex = MCP.userInfo.memberProfile.todaysExerciseCount % 2;
			}
		}

		logInstances.Add("OblavanSessions::Start() Starting Initialization Coroutine..");
		Init();

		logInstances.Add("OblavanSessions::Start() Adding button event handler delegates");

		//Finish all log instances
		MCP.Log(logInstances, 1);

		// Without user info there is no schedule to fetch, so the schedule is marked as already
		// obtained.
		if (MCP.userInfo != null)
		{
			MCP.gotActivitySchedule = false;
		}
		else
		{
			MCP.gotActivitySchedule = true;
		}

		startFinished = true;
	}

	private void SetTutPositions()
    {
		tutRatingBeginPos = new Vector3(screenSize.width * -1244.3f / 1000f, screenSize.height * 0.2f, 0);
		tutRatingOnscreenPos = new Vector3(screenSize.width * 0.22f, screenSize.height * 0.2f, 0);
		tutRatingEndPos = new Vector3(screenSize.width * -1244.3f / 1000f, screenSize.height * 0.2f, 0);
	}

	/// <summary>
	/// Start the gathering processes if this is not an editor scene.
	/// </summary>
	public void Init()
	{
		// Tutorial positions are computed against this fixed 1024x576 reference size and not the
		// real screen.
		screenSize = new Rect(0, 0, 1024f, 576f);
		SetTutPositions();
		CreateWaitingPopup();
		if (MCP.userInfo != null)
		{
			if (MCP.exerciseTester == 1)
			{
				GetActivityScheduleSuccess();
			}

			else
			{
				CreateWaitingPopup();
				StartCoroutine(MCP.UpdateActivityData(UpdateActivityDataSuccess, UpdateActivityDataFailed));
			}
		}
	}


	public void OnEquipmentPopupDismissed()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);

		if (equipmentPopup != null)
		{
			equipmentPopup.SetActive(false);
		}
	}


	/// <summary>
	/// Reactivates equipment on click of "Yes, I do." button.
	/// </summary>
	public void OnEquipmentPopupAcknowledged()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);

		CreateWaitingPopup();
		StartCoroutine(MCP.UpdateEquipmentMode(TurnEquipmentBackOnSuccess, UpdateEquipmentModeFailed, 1));
	}

	private void TurnEquipmentBackOnSuccess()
	{
		waitingPopup.gameObject.SetActive(false);
		Debug.Log("Equipment button clicked - turned equipment on");
		equipmentPopup.SetActive(false);

		// Reselects the current activity from whichever list matches the new equipment mode.
		SelectExercise(MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[activityIndex] : todaysActivityAltIDs[activityIndex]);
		if (MCP.exerciseTester == 0)
        {
			CreateWaitingPopup();
			// Boost state is fetched for the first two activities of the current equipment mode,
			// so both lists need at least two entries here.
			StartCoroutine(MCP.AreOblavanBoostsActive(AreOblavanBoostsActiveEquipmentToggleSuccess, AreOblavanBoostsActiveFailed, MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[0] : todaysActivityAltIDs[0], MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[1] : todaysActivityAltIDs[1]));
		}
	}

	/// <summary>
	/// Sets equipment to false for this member on click of button.
	/// </summary>
	public void OnNoEquipmentButtonClicked()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);

		CreateWaitingPopup();
		StartCoroutine(MCP.UpdateEquipmentMode(TurnEquipmentBackOffSuccess, UpdateEquipmentModeFailed, 0));
	}

	private void TurnEquipmentBackOffSuccess()
	{
		waitingPopup.gameObject.SetActive(false);
		Debug.Log("No equipment button clicked - turned equipment off");
		// After equipment is turned off, the popup stays open to offer turning it back on, and the
		// off button is hidden.
		equipmentPopup.SetActive(true);
		equipmentOffButton.gameObject.SetActive(false);

		SelectExercise(MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[activityIndex] : todaysActivityAltIDs[activityIndex]);
		if (MCP.exerciseTester == 0)
		{
			CreateWaitingPopup();
			StartCoroutine(MCP.AreOblavanBoostsActive(AreOblavanBoostsActiveEquipmentToggleSuccess, AreOblavanBoostsActiveFailed, MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[0] : todaysActivityAltIDs[0], MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[1] : todaysActivityAltIDs[1]));
		}
	}

	private void RetryUpdateEquipmentMode(int value, Action success)
	{
		CreateWaitingPopup();
		UpdateEquipmentModeFailed(0, value, success);
	}

	private void UpdateEquipmentModeFailed(int _retryNumber, int value, Action success)
	{
		// The retry count carries across each coroutine call. Above 3 it turns into an error popup
		// whose retry button restarts from 0 with the same equipment value.
		if (_retryNumber > 3)
		{
			waitingPopup.gameObject.SetActive(false);
			MCP.CreateErrorPopup<int, Action>(RetryUpdateEquipmentMode, value, success, sidebarCanvas);
		}
		else
		{
			StartCoroutine(MCP.UpdateEquipmentMode(success, UpdateEquipmentModeFailed, value, _retryNumber));
		}
	}


	/// <summary>
	/// Updates today's activity data if update is succesful.
	/// </summary>
	private void UpdateActivityDataSuccess()
	{
		// The startup requests run one after another, each in its success handler: activity data
		// update, streak, profile, activity data, schedule, then boosts. Each handler hides the
		// waiting popup and reshows it for the next request.
		waitingPopup.gameObject.SetActive(false);
		if (MCP.userInfo.memberProfile != null)
		{
			MCP.CheckConsecutiveDay();

			// The session start time is taken after the consecutive-day check and before the
			// streak update.
			sessionStartDateTime = System.DateTime.Now;
			CreateWaitingPopup();
			StartCoroutine(MCP.UpdateMemberStreak(UpdateMemberStreakSuccess, UpdateMemberStreakFailed));
		}
	}

	private void RetryUpdateActivityData(Action success)
	{
		CreateWaitingPopup();
		UpdateActivityDataFailed(0, success);
	}

	/// <summary>
	/// Retries function if it fails, otherwise shows an error popup.
	/// </summary>
	/// <param name="_retryNumber">The retry number.</param>
	/// <param name="success">The method to be called upon success of the first attempt.</param>
	private void UpdateActivityDataFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			waitingPopup.gameObject.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryUpdateActivityData, success, sidebarCanvas);
		}
		else
		{
			StartCoroutine(MCP.UpdateActivityData(success, UpdateActivityDataFailed, _retryNumber));
		}
	}

	/// <summary>
	/// After updating streak, update member profile calls the GetActivityData function.
	/// </summary>
	private void UpdateMemberStreakSuccess()
	{
		waitingPopup.gameObject.SetActive(false);
		CreateWaitingPopup();
		StartCoroutine(MCP.UpdateMemberProfile(SessionsInitUpdateMemberProfileSuccess, UpdateMemberProfileFailed));
	}

	private void RetryUpdateMemberStreak(Action success)
	{
		CreateWaitingPopup();
		UpdateMemberStreakFailed(0, success);
	}

	/// <summary>
	/// Retries the streak update, or shows the error popup once the retries are used up.
	/// </summary>
	/// <param name="_retryNumber">The retry number</param>
	/// <param name="success">The event handler success call.</param>
	private void UpdateMemberStreakFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			waitingPopup.gameObject.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryUpdateMemberStreak, success, sidebarCanvas);
		}
		else
		{
			StartCoroutine(MCP.UpdateMemberStreak(success, UpdateMemberStreakFailed, _retryNumber));
		}
	}

	private void SessionsInitUpdateMemberProfileSuccess()
	{
		waitingPopup.gameObject.SetActive(false);
		CreateWaitingPopup();
		StartCoroutine(MCP.GetActivityData(GetActivityDataSuccess, GetActivityDataFailed));
	}

	private void GetActivityDataSuccess()
	{
		waitingPopup.gameObject.SetActive(false);
		// The schedule request uses the schedule ID from the activity data just fetched, so this
		// must run after GetActivityData has succeeded.
		int scheduleID = MCP.activityData.scheduleID;
		CreateWaitingPopup();
		StartCoroutine(MCP.GetActivitySchedule(GetActivityScheduleSuccess, GetActivityScheduleFailed, scheduleID));
	}

	private void GetActivityScheduleSuccess()
	{
		waitingPopup.gameObject.SetActive(false);
		if (MCP.exerciseTester == 1)
		{
			if (todaysActivityIDs == null)
			{
				todaysActivityIDs = new List<String>();
			}
			else
			{
				todaysActivityIDs.Clear();
			}

			if (todaysActivityAltIDs == null)
			{
				todaysActivityAltIDs = new List<String>();
			}
			else
			{
				todaysActivityAltIDs.Clear();
			}

			todaysActivityIDs.Add("D101");
			todaysActivityIDs.Add("D101");
			todaysActivityAltIDs.Add("D101");
			todaysActivityAltIDs.Add("D101");
		}
		else
		{
			day = 0;
			activitiesPerSession = 2;
			if (MCP.userInfo != null)
			{
				if (MCP.activitySchedule != null && MCP.activitySchedule.Count > 0)
				{
					// Cycles the member's day number through the schedule's length. The modulo of
					// a negative day is negative in C#, hence the clamp to 0 below.
					day = MCP.userInfo.memberProfile.currentOblavanDay % MCP.activitySchedule.Count;
					if (day < 0)
					{
						day = 0;
					}
				}
			}
			if (MCP.activitySchedule != null)
			{
				if (MCP.activitySchedule.Count > 0)
				{
					if (day >= 0)
					{
						activitiesPerSession = MCP.activitySchedule[day].Length;
					}
				}
			}

			if (todaysActivityIDs == null)
			{
				todaysActivityIDs = new List<String>();
			}
			else
			{
				todaysActivityIDs.Clear();
			}

			if (todaysActivityAltIDs == null)
			{
				todaysActivityAltIDs = new List<String>();
			}
			else
			{
				todaysActivityAltIDs.Clear();
			}

			if (MCP.activityData != null && MCP.activitySchedule != null)
			{
				MCP.Log("OblavanSessions::Init() splitting activity strings into separate ids", 1);

				char[] delimiterChars = { ',' };

				string[] nameListD = MCP.activityData.exerciseD_IDs.Split(delimiterChars);
				string[] nameListDAlt = MCP.activityData.exerciseD_AltIDs.Split(delimiterChars);

				string[] nameListF = MCP.activityData.exerciseF_IDs.Split(delimiterChars);
				string[] nameListFAlt = MCP.activityData.exerciseF_AltIDs.Split(delimiterChars);

				string[] nameListS = MCP.activityData.exerciseS_IDs.Split(delimiterChars);
				string[] nameListSAlt = MCP.activityData.exerciseS_AltIDs.Split(delimiterChars);

				//fill out the information for consecutive scheduling
				int numDRatings = MCP.activityData.numDRatingsSubmitted;
				int numFRatings = MCP.activityData.numFRatingsSubmitted;
				int numSRatings = MCP.activityData.numSRatingsSubmitted;
				int numRatingsForUpdate = MCP.activityData.numRatingsForUpdate;
				// Each block of numRatingsForUpdate ratings moves one step along the
				// comma-separated ID list. Example: 7 ratings with 3 per update gives index 2. A
				// zero numRatingsForUpdate throws on integer division.
				int dIndex = numDRatings / numRatingsForUpdate;
				int fIndex = numFRatings / numRatingsForUpdate;
				int sIndex = numSRatings / numRatingsForUpdate;
				//fail safe if something goes wrong
				dIndex = Mathf.Clamp(dIndex, 0, (nameListD.Length - 1));
				fIndex = Mathf.Clamp(fIndex, 0, (nameListF.Length - 1));
				sIndex = Mathf.Clamp(sIndex, 0, (nameListS.Length - 1));

				// Each character of today's schedule string selects the list: 'D', 'S', or
				// anything else, which falls to F. activitiesPerSession is that string's length,
				// so i stays in range.
				for (int i = 0; i < activitiesPerSession; i++)
				{
					if (MCP.activitySchedule[day].ToCharArray()[i] == 'D')
					{
						todaysActivityIDs.Add(nameListD[dIndex]);
						// An alternative ID of "0" means the activity has no no-equipment version,
						// and the main ID is used for both modes.
						todaysActivityAltIDs.Add((nameListDAlt[dIndex] == "0" ? nameListD[dIndex] : nameListDAlt[dIndex]));
					}
					else if (MCP.activitySchedule[day].ToCharArray()[i] == 'S')
					{
						todaysActivityIDs.Add(nameListS[sIndex]);
						todaysActivityAltIDs.Add((nameListSAlt[sIndex] == "0" ? nameListS[sIndex] : nameListSAlt[sIndex]));
					}
					else
					{
						todaysActivityIDs.Add(nameListF[fIndex]);
						todaysActivityAltIDs.Add((nameListFAlt[fIndex] == "0" ? nameListF[fIndex] : nameListFAlt[fIndex]));
					}
				}
			}
			else //Defaulting to some values if no activities schedule has been sent from the server
			{
				if (MCP.isDebug && !String.IsNullOrEmpty(debugExerciseID))
				{
					todaysActivityIDs.Add(debugExerciseID.ToUpper());
				}
				else
				{
					todaysActivityIDs.Add("S106");
				}
				// This fallback fills the alternative list with the same IDs as todaysActivityIDs,
				// so the lookup below works in either equipment mode.
				todaysActivityIDs.Add("D164");
				todaysActivityAltIDs.AddRange(todaysActivityIDs);
			}
		}

		Debug.Log("TODAY ACTIVITY IDS: " + JsonMapper.ToJson(todaysActivityIDs));
		Debug.Log("TODAY ACTIVITY ALT IDS: " + JsonMapper.ToJson(todaysActivityAltIDs));

		SelectExercise(MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[activityIndex] : todaysActivityAltIDs[activityIndex]);
		if (MCP.userInfo != null)
		{
			if (MCP.exerciseTester == 0)
			{
				CreateWaitingPopup();
				// Indices 0 and 1 assume a session of at least two activities. The tester path
				// takes the other branch.
				StartCoroutine(MCP.AreOblavanBoostsActive(AreOblavanBoostsActiveSuccess, AreOblavanBoostsActiveFailed, MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[0] : todaysActivityAltIDs[0], MCP.userInfo.memberProfile.equipmentMode > 0 ? todaysActivityIDs[1] : todaysActivityAltIDs[1]));
			}
			else
			{
				StartCoroutine(FinishInit());
			}
		}
	}

	private void RetryGetActivitySchedule(int id, Action success)
	{
		CreateWaitingPopup();
		GetActivityScheduleFailed(0, id, success);
	}

	/// <summary>
	/// Retries function in the case of failure, otherwise triggers handler.
	/// </summary>
	/// <param name="_retryNumber">The number of times to retry.</param>
	/// <param name="id">The  id to retry with.</param>
	/// <param name="success">The action success delegate to be passed upon success.</param>
	private void GetActivityScheduleFailed(int _retryNumber, int id, Action success)
	{
		if (_retryNumber > 3)
		{
			waitingPopup.gameObject.SetActive(false);
			MCP.CreateErrorPopup<int, Action>(RetryGetActivitySchedule, id, success, sidebarCanvas);
		}
		else
		{
			StartCoroutine(MCP.GetActivitySchedule(GetActivityScheduleSuccess, GetActivityScheduleFailed, id, _retryNumber));
		}
	}

	private void LoadAudio()
	{
		MCP.Log("OblavanSessions::LoadAudio() called", 1);


		if (instructionAudio != null)
		{
			if (instructionAudio.Count > 0)
			{
				for (int i = 0; i < instructionAudio.Count; i++)
				{
					if (instructionAudio[i] != null)
                    {
						instructionAudio[i].Unload();
					}
				}
			}
			instructionAudio.Clear(); 
		}

		// Loads one sequence per group instruction except the last, keyed by exercise code and
		// index, e.g. code_0, code_1. Earlier sequences are unloaded first so clips are not kept
		// across exercises.
		for (int i = 0; i < (groupInstructions.Count - 1); i++)
		{
			instructionAudio.Add(audioInstructionSequences.GetSequence(exerciseCodeV2 + "_" + i.ToString()));
		}
	}

	public void PauseButtonSet()
	{
		fromPause = true;
	}

	private void SkipToTimer()
	{
		StartTimer();
		isTeachingPhase = false;
		currentAnimator.SetTrigger(animFinishedParam);
		StopCurrentAudioInstruction();
		posterDisplayManager.TurnOffPosterDisplay();
	}
	public void PauseSessions()
	{
		if (internalState == InternalState.Activity)
		{
			// No pause once the activity's animation, audio and timer have all finished, or once
			// the next instruction has been called, so the pause menu cannot open over a
			// transition.
			if(animFinished && audioFinished && timerFinished)
            {
				return;
            }

			if(nextInstructionCalled)
            {
				return;
            }
		}

		// Blocks pausing while any lerp is in progress. activeLerps is reset to 0 in Start.
		if (activeLerps > 0)
		{
			return;
		}

		// The first press of pause during teaching skips straight to the timer instead of pausing.
		// fromPause is set by PauseButtonSet when the press should pause instead, and is cleared
		// after each real pause.
		if (isTeachingPhase && !fromPause) //skips teaching phase if user presses pause button the first time
		{
			// isSkipping is never reset here, so the skip runs only once per teaching phase.
			if (!isSkipping)
			{
				isSkipping = true;
				SkipToTimer();
			}
		}
		else
		{
			if (internalState == InternalState.Activity)
			{
				if (!pauseActivated && instructionAudio != null && instructionAudio.Count > 0)
				{
					// Stops only the clip currently playing in the active sequence, and only when
					// not already paused.
					AudioClip currentClip = instructionAudio[currentActivityMaster].clips[instructionAudio[currentActivityMaster].currentClip];
					if (currentClip != null)
					{
						SoundManager.Instance.StopSound(currentClip);
					}
				}
				if (!isTeachingPhase)
				{
					// StartTimer is called on a running timer to pause it, as the matching call in
					// ClosePausedPopup resumes it. Pausing is refused in the final second.
					if (timerScript.IsRunning() == true && timerScript.currentTime > 1)
					{
						SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);
						SoundManager.Instance.StopSpeech();
						timerScript.StartTimer();
						pauseCanvas.SetActive(true);
						pauseActivated = true;
					}
				}
				else
				{
					SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);
					pauseCanvas.SetActive(true);
					pauseActivated = true;
				}
			}
			else
			{
				SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1.0f);
				pauseCanvas.SetActive(true);
				pauseActivated = true;
			}
			if (isPlayingOnboardingAudio)
			{
				if (MCP.exerciseTester != 1)
				{
					if (SoundManager.Instance.IsSoundPlaying(onboardingSessionsAudio) && !SoundManager.Instance.IsSoundPaused(onboardingSessionsAudio))
					{
						SoundManager.Instance.PauseSound(onboardingSessionsAudio);
					}
				}
			}

			// Do not display quit button for exercisetester
			if (MCP.isDebug)
			{
				if (MCP.exerciseTester == 1)
				{
					pauseQuitButtonObj.SetActive(false);
				}
				else
				{
					pauseQuitButtonObj.SetActive(true);
				}
			}

			fromPause = false;
		}
	}

	/// <summary>
	/// Success delegate of the feth of the mental tast prtion of the boosts.
	/// If successful the callback is back to initiate the rest of the sesison UI.
	/// </summary>
	/// <param name="getText"></param>
	public void AreOblavanBoostsActiveSuccess(string getText)
	{
		waitingPopup.gameObject.SetActive(false);
		if (MCP.activityData.seenOblavanBoost == 1 || MCP.exerciseTester == 1)
		{
			firstMT = false;
		}
		else
		{
			firstMT = true;
		}

		// The response is expected as two comma-separated flags, "1" meaning boosts on, for the
		// first and second activity. A shorter reply throws here.
		string[] arrayOfStrings = getText.Split(',');
		useMTOnFirst = (arrayOfStrings[0] == "1");
		useMTOnSecond = (arrayOfStrings[1] == "1");

		StartCoroutine(FinishInit());
	}

	/// <summary>
	/// Same as AreOblavanBoostsActiveSuccess but without FinishInit, because the session is already
	/// initialised when equipment is toggled.
	/// </summary>
	private void AreOblavanBoostsActiveEquipmentToggleSuccess(string getText)
	{
		waitingPopup.gameObject.SetActive(false);
		if (MCP.activityData.seenOblavanBoost == 1 || MCP.exerciseTester == 1)
		{
			firstMT = false;
		}
		else
		{
			firstMT = true;
		}

		string[] arrayOfStrings = getText.Split(',');
		useMTOnFirst = (arrayOfStrings[0] == "1");
		useMTOnSecond = (arrayOfStrings[1] == "1");
	}

	private void RetryAreOblavanBoostsActive(string activity1ID, string activity2ID, Action<string> success)
	{
		CreateWaitingPopup();
		AreOblavanBoostsActiveFailed(0, activity1ID, activity2ID, success);
	}
	#endregion
}
