/*
 * Drives the onboarding checklist screen: it loads the member profile, reads the tutorial step
 * from it, and then shows either a lockout panel or an animated list of checklist items marking
 * steps as done, pending or locked. Network calls go through MCP coroutines with success and
 * failure callbacks. Each failure handler retries, passing its retry count back, and after more
 * than three attempts shows an error popup whose retry restarts the count at zero. The loading
 * popup is shown before each request and hidden in its callbacks. GoToNextScene and TryPlayVideo
 * then route the user to the scene for the current step.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnboardingChecklist : MonoBehaviour
{
	public GameObject localCanvas;
	public Button nextButton;

	/// <summary>
	/// Tutorial step parsed from the member profile; item i is shown as complete when i is below
	/// it, and GoToNextScene switches on it.
	/// </summary>
	private int onboardingStep;

	/// <summary>
	/// Set only when a FREE_INSIGHT account that has not paid reaches step 3 or later; cleared by
	/// ShowPaymentReceivedPopup. While true, step 3 in GoToNextScene does nothing.
	/// </summary>
	private bool lockout;

	public GameObject lockoutPanel;
	public GameObject checklistPanel;

	public TextMeshProUGUI checklistTutorialStep3Text;
	public TextMeshProUGUI checklistTutorialStep4Text;

	public GameObject paymentRecievedPopup;
	public GameObject lockoutProceedPanel;
	public GameObject lockoutSignupPanel;

	public GameObject loadingPopup;

	public Button popupDismissButton;

	public Button videoPlayButton;

	public Sprite tickIcon;
	public Sprite lockIcon;

	public GameObject lockedInfoText;

	/// <summary>
	/// Index 0 takes part in the flip animation but gets no status text, because SetupChecklist
	/// starts at index 1.
	/// </summary>
	public Transform[] checklistItems;
	private float animationTimer;
	private int currentAnimatingItem;
	/// <summary>
	/// Number of items to animate, set to checklistItems.Length in GetCurrentInsightStateSuccess.
	/// </summary>
	private int lastItem;

	/// <summary>
	/// Static, so it survives scene loads; set when the in-app player cannot run, and cleared once
	/// the YouTube link has been handled.
	/// </summary>
	public static bool playWelcomeVideoOnYouTubeAfterError = false;

	private void Start()
	{
		// Cleared each time the checklist starts, so only the rewatch path in TryPlayVideo sets it
		// before the player scene loads.
		NewVideoPlayerController.rewatchVideo = false;

		checklistTutorialStep3Text.text = MCP.Text("onboarding_checklist_text03");
		checklistTutorialStep4Text.text = MCP.Text("onboarding_checklist_text04");

		loadingPopup.SetActive(true);
		// Begin runs on success; GetMemberProfileFailed handles the retries.
		StartCoroutine(MCP.GetMemberProfile(Begin, GetMemberProfileFailed));
	}

	public void Begin()
	{
		loadingPopup.SetActive(false);

		Debug.LogWarning("OnboardingChecklist Begin");
		if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
		{
			// An unparsable step falls back to 0, which sends the user to HomeScreen below.
			if (!int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out onboardingStep))
			{
				Debug.LogWarning("Onboarding Checklist: Can't parse onboarding step");
				onboardingStep = 0;
			}
			else
			{
				Debug.LogWarning("Onboarding Checklist: onboarding step parsed ok");
			}
		}

		MCP.Log("ONBOARDING STEP: " + onboardingStep, 1);
		// This does not return, so the insight-state branch below still runs for step 0.
		if (MCP.userInfo != null && onboardingStep == 0)
		{
			StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false, false, true));
		}

		// Only step 2 fetches the current insight state first; other steps go straight to the same
		// success handler.
		if (onboardingStep == 2)
		{
			loadingPopup.SetActive(true);
			StartCoroutine(MCP.GetCurrentInsightState(GetCurrentInsightStateSuccess, GetCurrentInsightStateFailed));
		}
		else
		{
			GetCurrentInsightStateSuccess();
		}
	}

	private IEnumerator AutoRefreshHasPaid()
	{
		if (MCP.userInfo != null)
		{
			// Polls every 10 seconds until hasPaid becomes "1" or the Idle countdown on the MCP
			// object reaches zero.
			while (MCP.userInfo.hasPaid != "1" && GameObject.Find("MCP").GetComponent<Idle>().SecondsTillLogout > 0)
			{
				StartCoroutine(MCP.RefreshHasPaid(RefreshHasPaidSuccess, null));
				yield return new WaitForSeconds(10f);
			}
		}
		else
		{
			yield return null;
		}
	}

	private void RefreshHasPaidSuccess()
	{
		// RefreshHasPaid may succeed while the user is still unpaid, so the popup appears only
		// once the value is "1".
		if (MCP.userInfo.hasPaid == "1")
		{
			ShowPaymentReceivedPopup();
		}
	}

	public void ShowPaymentReceivedPopup()
	{
		SoundManager.Instance.PlaySound(SoundManager.pop);

		MCP.Log("Showing payment received popup", 1);
		StopCoroutine(AutoRefreshHasPaid());
		// Clearing this lets step 3 in GoToNextScene open the results again.
		lockout = false;
		paymentRecievedPopup.SetActive(true);
		lockedInfoText.SetActive(false);
	}

	public void OnPaymentReceivedPopupDismissed()
	{
		paymentRecievedPopup.SetActive(false);
		lockoutSignupPanel.SetActive(false);
		// After payment, the signup panel is replaced by the proceed panel, whose button leads to
		// OnLockoutProceed.
		lockoutProceedPanel.SetActive(true);
	}

	public void OnLockoutProceed()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick);

		Debug.LogWarning("PROCEED FROM LOCKOUT AFTER PAYING");
		StartOrderSwitchOver();
	}

	private void ShowLockout()
	{
		MCP.Log("Show Lockout called", 1);
		// Called only with lockout true, so this shows the lockout panel and hides the checklist.
		lockoutPanel.SetActive(lockout);
		checklistPanel.SetActive(!lockout);
		StartCoroutine(AutoRefreshHasPaid());
	}

	private void ShowChecklist()
	{
		MCP.Log("Show Checklist Called", 1);
		SetupChecklist();
		lockoutPanel.SetActive(false);
		checklistPanel.SetActive(true);
		StartCoroutine(AnimateChecklistItems());
	}

	private void SetupChecklist()
	{
		loadingPopup.SetActive(false);

		Debug.LogWarning("SetupChecklist called");

		// The replay button is hidden on step 1, where the main button itself plays the video.
		videoPlayButton.gameObject.SetActive(onboardingStep != 1);

		for (int i = 1; i < checklistItems.Length; i++)
		{
			TextMeshProUGUI statusText = checklistItems[i].Find("StatusText").GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI description = checklistItems[i].Find("Description").GetComponent<TextMeshProUGUI>();
			Image checkmarkImage = checklistItems[i].Find("Checkmark").GetComponent<Image>();

			checkmarkImage.enabled = true;
			description.fontStyle = FontStyles.Normal;

			// With onboardingStep 3, items 1 and 2 get the complete status and a tick; items 3 and
			// up get the pending status with no checkmark.
			if (i < onboardingStep)
			{
				statusText.text = MCP.Text("onboarding_checklist_status01");
				statusText.color = GetCompleteColour();
				checkmarkImage.sprite = tickIcon;
			}
			else
			{
				statusText.text = MCP.Text("onboarding_checklist_status02");
				statusText.color = GetIncompleteAndLockedColour();
				checkmarkImage.enabled = false;
			}

			// Overrides the status set above: for a FREE_INSIGHT account with hasPaid "0", items
			// from index 3 onward show the lock icon and locked status.
			if (i >= 3 && MCP.accountTypeInfo.GetAccountTypeAndOrigin() == MCP.AccountTypeAndOrigin.FREE_INSIGHT && MCP.userInfo.hasPaid == "0")
			{
				Debug.LogWarning("Locking Step" + i);

				statusText.text = MCP.Text("onboarding_checklist_status03");
				statusText.color = GetIncompleteAndLockedColour();
				checkmarkImage.sprite = lockIcon;
				checkmarkImage.enabled = true;
			}
		}

		// Set by TryPlayVideo when playback is unsupported; SetupChecklist is the callback that
		// then opens the video externally.
		if (playWelcomeVideoOnYouTubeAfterError)
		{
			MCP.Log("OPEN VIDEO VIA YOUTUBE", 1);
			StartCoroutine(OpenYoutubeWelcomeVideoProcess());
		}
	}

	private void StartOrderSwitchOver()
	{
		MCP.missedInsight = false;

		loadingPopup.SetActive(true);
		// Fetches course info to decide between switching to the next course and showing the
		// checklist.
		StartCoroutine(MCP.GetCourseInfo(GetCourseInfoSuccess, GetCourseInfoFailed));
	}

	private void GetCourseInfoSuccess()
	{
		loadingPopup.SetActive(false);

		if (MCP.userInfo.memberProfile != null && MCP.userInfo.currentCourseInfo != null)
		{
			// The switch needs a current course of type FREE_INSIGHT, a non-negative
			// currentInsightNumberVanity and an existing next course; otherwise the checklist is
			// shown.
			bool insightCourseValid = MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.FREE_INSIGHT;

			insightCourseValid &= MCP.userInfo.memberProfile.currentInsightNumberVanity >= 0;

			if (MCP.userInfo.nextCourseInfo != null && insightCourseValid)
			{
				StartNextCourseProcess();
			}
			else
			{
				ShowChecklist();
			}
		}
		else
		{
			ShowChecklist();
		}
	}

	private void RetryGetCourseInfo(System.Action success)
	{
		loadingPopup.SetActive(true);
		GetCourseInfoFailed(0, success);
	}

	private void GetCourseInfoFailed(int _retryNumber, System.Action success)
	{
		// Retry pattern shared by the other failure handlers: up to a count of 3 the request is
		// started again with this handler as its failure callback; past that, an error popup
		// offers RetryGetCourseInfo, which restarts at 0.
		if (_retryNumber > 3)
		{
			loadingPopup.SetActive(false);
			MCP.CreateErrorPopup<System.Action>(RetryGetCourseInfo, success, localCanvas);
		}
		else
		{
			StartCoroutine(MCP.GetCourseInfo(success, GetCourseInfoFailed, _retryNumber));
		}
	}

	private void StartNextCourseSuccess()
	{
		loadingPopup.SetActive(false);

		loadingPopup.SetActive(true);
		// After the next course starts, the profile is reloaded so later checks see its updated
		// state.
		StartCoroutine(MCP.GetMemberProfile(StartNextCourseGetMemberProfileSuccess, GetMemberProfileFailed));
	}

	private void StartNextCourseGetMemberProfileSuccess()
	{
		loadingPopup.SetActive(false);

		loadingPopup.SetActive(true);
		// The chain ends in GetCourseInfoSuccess again, which re-checks the switch conditions
		// against the fresh data.
		StartCoroutine(MCP.GetCourseInfo(GetCourseInfoSuccess, GetCourseInfoFailed));
	}

	private void RetryStartNextCourse(System.Action success)
	{
		loadingPopup.SetActive(true);
		StartNextCourseFailed(0, success);
	}

	private void StartNextCourseFailed(int _retryNumber, System.Action success)
	{
		if (_retryNumber > 3)
		{
			loadingPopup.SetActive(false);
			MCP.CreateErrorPopup<System.Action>(RetryStartNextCourse, success, localCanvas);
		}
		else
		{
			StartCoroutine(MCP.StartNextCourse(success, StartNextCourseFailed, _retryNumber));
		}
	}

	private void StartNextCourseProcess()
	{
		StartCoroutine(MCP.StartNextCourse(StartNextCourseSuccess, StartNextCourseFailed));
	}

	/// <summary>
	/// Completed items use the Secondary colour type, while pending and locked items share the
	/// Primary one.
	/// </summary>
	private Color GetCompleteColour()
	{
		return SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary);
	}

	private Color GetIncompleteAndLockedColour()
	{
		return SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Primary);
	}

	private IEnumerator AnimateChecklistItems()
	{
		currentAnimatingItem = 0;
		// The next button stays hidden until every item has flipped in.
		nextButton.gameObject.SetActive(false);

		for (int i = 0; i < checklistItems.Length; i++)
		{
			// At 90 degrees about X the items stand edge-on, so they stay hidden until they are
			// animated.
			checklistItems[i].rotation = Quaternion.Euler(new Vector3(90, 0, 0));
		}

		yield return new WaitForSeconds(0.5f);
		animationTimer = Time.time;
		while (currentAnimatingItem < lastItem)
		{
			yield return null;
			// Each item takes 0.3333 seconds; once t passes 1, the item is snapped flat and the
			// timer restarts for the next one.
			float t = (Time.time - animationTimer) / 0.3333f;
			if (t > 1f)
			{
				checklistItems[currentAnimatingItem].rotation = Quaternion.Euler(Vector3.zero);
				currentAnimatingItem++;
				animationTimer = Time.time;
			}
			else
			{
				// SmoothStep eases the flip, so at t = 0.5 the angle is 90 - 0.5*90 = 45 degrees.
				float angle = 90f - Mathf.SmoothStep(0, 1f, t) * 90f;
				checklistItems[currentAnimatingItem].rotation = Quaternion.Euler(new Vector3(angle, 0, 0));
			}
		}
		yield return new WaitForSeconds(0.25f);

		currentAnimatingItem = 0;
		nextButton.gameObject.SetActive(true);
	}

	public void OnOnlineReportClicked()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick);

		// The link ID is the base key plus the app-type postfix; a returned "NOT_SET_YET" means no
		// URL is opened.
		string url = MCP.GetAppLinkByID("freeInsightinsightPDFReportURL" + SolriVioUtility.GetAppTypeLinkPostfix());
		if (url != "NOT_SET_YET")
		{
			Application.OpenURL(url);
		}
	}

	public void OnMoreInfoClicked()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick);

		string url = MCP.GetAppLinkByID("freeInsightLockoutMoreInfoURL" + SolriVioUtility.GetAppTypeLinkPostfix());
		if (url != "NOT_SET_YET")
		{
			Application.OpenURL(url);
		}
	}

	public void OnSignUpClicked()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick);

		string url = MCP.GetAppLinkByID("freeInsightLockoutSignupURL" + SolriVioUtility.GetAppTypeLinkPostfix());
		if (url != "NOT_SET_YET")
		{
			Application.OpenURL(url);
		}
	}

	private bool CanPlayVideo()
	{
		bool result = true;
		// Only on Android outside the editor: an OS string naming API 16, 17 or 18 blocks the
		// in-app player.
		if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
		{
			string systemInfo = SystemInfo.operatingSystem;
			if (systemInfo.Contains("API-16") || systemInfo.Contains("API-17") || systemInfo.Contains("API-18"))
			{
				result = false;
			}
		}

		return result;
	}

	public void TryPlayVideo()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick);

		if (onboardingStep == 1)
		{
			if (CanPlayVideo())
			{
				StartCoroutine(SolriVioUtility.LoadMenu("NewVideoPlayer"));
			}
			else
			{
				MCP.Log("VIDEOPLAYER ERROR CAN NOT PLAY ON ANDROID: " + SystemInfo.operatingSystem, 1);
				// Playback is unsupported here, so the step is treated as watched: it moves to 2
				// and the video is opened on YouTube instead.
				playWelcomeVideoOnYouTubeAfterError = true;
				onboardingStep = 2;

				// If the stored step is still "1", it is saved as "2" first and SetupChecklist
				// runs after the update; without a member profile, nothing further runs.
				if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
				{
					if (MCP.userInfo.memberProfile.tutorialStep == "1")
					{
						Debug.LogWarning("SETTING TUTORIAL STEP TO 2 AFTER FINISHING VIDEO AFTER ERROR");

						MCP.userInfo.memberProfile.tutorialStep = "2";

						loadingPopup.SetActive(true);
						StartCoroutine(MCP.UpdateMemberProfile(SetupChecklist, UpdateMemberProfileFailed));
					}
					else
					{
						SetupChecklist();
					}
				}
			}
		}
		else
		{
			if (CanPlayVideo())
			{
				// Outside step 1 the video is a replay, marked with this flag before the player
				// scene loads.
				NewVideoPlayerController.rewatchVideo = true;
				StartCoroutine(SolriVioUtility.LoadMenu("NewVideoPlayer"));
			}
			else
			{
				MCP.Log("VIDEOPLAYER ERROR CAN NOT PLAY ON ANDROID: " + SystemInfo.operatingSystem, 1);
				playWelcomeVideoOnYouTubeAfterError = true;
				// Rebuilds the checklist, which sees the flag and opens the video on YouTube.
				SetupChecklist();
			}
		}
	}

	public void GoToNextScene()
	{
		MCP.Log("GO TO NEXT SCENE, onboardingStep = " + onboardingStep, 1);

		switch (onboardingStep)
		{
			case 1: // tutorial step 1 - watch welcome video
				MCP.Log("Tutorial Step 1 - Watch Welcome Video", 1);

				TryPlayVideo();

				break;
			case 2: // tutorial step 2 - insight assessment
				SoundManager.Instance.PlaySound(SoundManager.buttonClick);

				MCP.Log("Tutorial Step 2 - Insight Assessment", 1);
				StartCoroutine(SolriVioUtility.LoadMenu("InsightIntro_Screen"));
				break;
			case 3: // tutorial step 3 - results tutorial
				SoundManager.Instance.PlaySound(SoundManager.buttonClick);

				MCP.Log("Tutorial Step 3 - Results tutorial", 1);
				// While locked out, step 3 only plays the click sound.
				if (lockout == false)
				{
					MCP.insightResultTutorialRunning = true;
					OpenResults();
				}
				break;
			case 4: // tutorial step 4 - view latest results and start daily exercises
				SoundManager.Instance.PlaySound(SoundManager.buttonClick);

				MCP.Log("Tutorial Step 4 - View Results & Start Daily Exercises", 1);
				MCP.insightResultTutorialRunning = false;
				StartCoroutine(SolriVioUtility.LoadMenu("Overview", false, false, true));
				break;
			default:
				// Any step outside 1 to 4, including 0, returns to HomeScreen.
				StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false, false, true));
				break;
		}
	}

	private void GetCurrentInsightStateSuccess()
	{
		loadingPopup.SetActive(false);

		// Every item is animated, including index 0.
		lastItem = checklistItems.Length;
		Debug.LogWarning("haspaid: " + MCP.userInfo.hasPaid + " account type: " + MCP.accountTypeInfo.account_type + " " + MCP.accountTypeInfo.GetAccountTypeAndOrigin().ToString());
		// if user is free and has not paid show lockout screen
		bool freeUnpaidUser = MCP.accountTypeInfo.GetAccountTypeAndOrigin() == MCP.AccountTypeAndOrigin.FREE_INSIGHT;

		// Only the literal "1" counts as paid.
		bool paidUser = MCP.userInfo.hasPaid == "1";
		if (lockedInfoText)
		{
			lockedInfoText.SetActive(freeUnpaidUser && !paidUser);
		}
		// From step 3 on, a FREE_INSIGHT account that has not paid is locked out; the checklist
		// panel is hidden until payment.
		if (onboardingStep >= 3 && !paidUser && freeUnpaidUser)
		{
			lockout = true;
			ShowLockout();
		}
		else
		{
			ShowChecklist();
		}
	}

	private IEnumerator OpenYoutubeWelcomeVideoProcess()
	{
		yield return new WaitForSeconds(0.25f);

		string youtubeLink = "";
		// Picks the welcome-video link by app type; app types not listed leave the link at its
		// initial value.
		switch (SolriVioUtility.GetAppType(MCP.appType))
		{
			case SolriVioUtility.AppType.OBLAVAN_WOMEN:
			case SolriVioUtility.AppType.OBLAVAN_MEN:
			case SolriVioUtility.AppType.OBLAVAN_YOUTH:
			case SolriVioUtility.AppType.OBLAVAN_ADULT:
				youtubeLink = MCP.GetAppLinkByID("welcome_video_adult");
				break;
			case SolriVioUtility.AppType.OBLAVAN_SPORT_UNIVERSAL:
				youtubeLink = MCP.GetAppLinkByID("welcome_video_sport");
				break;
			case SolriVioUtility.AppType.OBLAVAN_JUNIOR:
				youtubeLink = MCP.GetAppLinkByID("welcome_video_kids");
				break;
		}
		MCP.Log("YOUTUBE LINK WELCOME VIDEO: " + youtubeLink, 1);
		if (youtubeLink != "NOT_SET_YET")
		{
			Application.OpenURL(youtubeLink);
		}

		// Cleared whether or not a URL was opened, so the next SetupChecklist does not open it
		// again.
		playWelcomeVideoOnYouTubeAfterError = false;
	}

	private void RetryGetCurrentInsightState(System.Action success)
	{
		GetCurrentInsightStateFailed(0, success);
	}

	private void GetCurrentInsightStateFailed(int _retryNumber, System.Action success)
	{
		// Unlike the other handlers, this one does not toggle the loading popup.
		if (_retryNumber > 3)
		{
			MCP.CreateErrorPopup<System.Action>(RetryGetCurrentInsightState, success, localCanvas);
		}
		else
		{
			StartCoroutine(MCP.GetCurrentInsightState(success, GetCurrentInsightStateFailed, _retryNumber));
		}
	}

	private void RetryGetMemberProfile(System.Action success)
	{
		loadingPopup.SetActive(true);
		GetMemberProfileFailed(0, success);
	}

	private void GetMemberProfileFailed(int _retryNumber, System.Action success)
	{
		if (_retryNumber > 3)
		{
			loadingPopup.SetActive(false);
			MCP.CreateErrorPopup<System.Action>(RetryGetMemberProfile, success, localCanvas);
		}
		else
		{
			StartCoroutine(MCP.GetMemberProfile(success, GetMemberProfileFailed, _retryNumber));
		}
	}

	public void OpenResults()
	{
		StartCoroutine(SolriVioUtility.LoadMenu("Overview", false, false, true));
	}

	public void RetryUpdateMemberProfile(int updateDebugDays, System.Action success)
	{
		UpdateMemberProfileFailed(0, updateDebugDays, success);
	}

	public void UpdateMemberProfileFailed(int _retryNumber, int updateDebugDays, System.Action success)
	{
		if (_retryNumber > 3)
		{
			// updateDebugDays is passed through every retry and through the popup unchanged.
			MCP.CreateErrorPopup<int, System.Action>(RetryUpdateMemberProfile, updateDebugDays, success, localCanvas);
		}
		else
		{
			StartCoroutine(MCP.UpdateMemberProfile(success, UpdateMemberProfileFailed, _retryNumber, updateDebugDays));
		}
	}
}
