using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Inspector-assigned public fields hold the dashboard's text, dial transforms and popup objects.
/// The values that fill them live in MCP statics, so this component mostly reads those statics
/// after each request's success callback and writes them into the UI.
/// </summary>
public class HomeScreen : MonoBehaviour {

	public Camera mainCamera;
    public AppDashboardNotificationsManager appDashboardNotificationsManager;
    public TextMeshProUGUI dashboardTitle;
    public GameObject waitingPopupAvatar;
    /// <summary>
    /// Index of the active environment under environments, chosen in ShowAvatar from the saved
    /// environment type and cycled 0, 1, 2 by DebugMoveToNextEnvironment.
    /// </summary>
    private int environmentIndex;
    public Transform environmentView;
    public Transform environments;
    public TextMeshProUGUI todaysProgressDescription;
    public Transform commitmentDial;
    public TextMeshProUGUI commitmentValue;
    public TextMeshProUGUI commitmentDialDescription;
    public Transform commitmentDialWaitingPopup;
    public Transform insightDial;
    public TextMeshProUGUI insightDialValue;
    public TextMeshProUGUI insightDialDescription;
    public Transform insightDialWaitingPopup;
    public TextMeshProUGUI speechBubbleText;
    public Button insightDialButton;
    public Transform goalsButton;
	public Transform rewardsButton;
    public Transform coachingButton;
	public Transform supportButton;
	/// <summary>
	/// The dashboard button handlers and the insight dial listener check its isInit flag.
	/// Initialize clears the flag and GetUserOrderStartStateSuccess sets it, so presses before the
	/// order start state loads do nothing.
	/// </summary>
	public TopButtons topButtonsManager;
    public GameObject debugInsightButtonObj;
    public TextMeshProUGUI debugHairStyleText;
    public TextMeshProUGUI debugTopStyleText;
    public TextMeshProUGUI debugBottomsStyleText;
    public GameObject onboardingBlockerObj;
    /// <summary>
    /// Instance returned by ForceInsightPopup.DisplayForcedInsightPopup. It stays null until a
    /// forced insight popup is shown, so each use checks it first. OpenInsight hides it and
    /// CloseForceInsightPopup destroys it.
    /// </summary>
    private GameObject forceInsightPopup;
    public GameObject missedInsightPopup;
    public GameObject orderStartPopup;
    public GameObject playServicesPopup;
    public GameObject noGoalsSetPopup;
	public Canvas mainCanvas;
    /// <summary>
    /// Course length in days compared against MCP.daysOnCourse in UpdateCourseInfo.
    /// GetDaysOnCourseSuccess overwrites it from the current course's duration. Int32.TryParse
    /// writes 0 when parsing fails, so a non-numeric duration makes any positive day count read as
    /// past the course end.
    /// </summary>
    private int orderDuration = 1000000;

    //End Of Day Flag
    private bool getInsightStateCalled = false;
    /// <summary>
    /// Raised in SetInsightDial when the missed-insight popup opens. It is cleared by the insight
    /// state success handler, by the retry handler, and by the final failure.
    /// </summary>
    public bool insightPopupTripped = false;

    //Audio
    private AudioClip onboardingHomeAudio;
    /// <summary>
    /// True while the onboarding home clip plays. Update polls the clip to find when it ends, and
    /// both timed coroutines wait on this flag before making their requests.
    /// </summary>
    private bool isPlayingIntroAudio = false;
    /// <summary>
    /// Static so that other screens can read it. It becomes true when the onboarding clip ends, or
    /// immediately in UpdateTutorialInfo when the profile doesn't call for the clip.
    /// </summary>
    public static bool onboardingAudioFinished = false;

    /// <summary>
    /// Percentage shown on the commitment dial. It is copied from MCP.commitmentDone, or forced to
    /// 100 when the profile's current day is 0.
    /// </summary>
    private int commitmentDone;

    public GameObject debugMenu;

    /// <summary>
    /// Static flag set outside this class. When it is true at the end of the load chain, a
    /// RatingHurtStrikesPopup is instantiated and the flag is cleared, so the popup appears once.
    /// </summary>
    public static bool lockedOutFromSessionsHurt = false;

    /// <summary>
    /// Runs once when the screen loads. It sets the static UI, starts SolriVioUtility.Init and
    /// wires the debug insight button. It then calls Initialize, which begins the server request
    /// chain that fills the rest of the dashboard.
    /// </summary>
    public void Start() {
		
		//Set Up Rewards Button
        rewardsButton.gameObject.SetActive(SolriVioUtility.ShouldHaveRewardsFunctionality());

        //Fade 3d Music
        SoundManager.Instance.FadeMusicToFull(3f);
        
        //Set Dasboard Title
        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_dashboard");

        //Set Video Player Controller to false
        NewVideoPlayerController.rewatchVideo = false;

        //Init Process
        StartCoroutine(SolriVioUtility.Init());

        //Debug insight bypass button
        Button debugButtonComponent = debugInsightButtonObj.GetComponent<Button>();
        // In debug builds the bypass button first refreshes the rating-hurt strike info and then
        // continues as the insight dial would. This skips the days-to-insight gate that
        // SetUpButtons applies to the real dial button.
        if (MCP.isDebug) {
            debugInsightButtonObj.SetActive(true);
            debugButtonComponent.onClick.AddListener(() => {
                StartCoroutine(MCP.GetRatingHurtStrikesInfo(() => {
                    InsightDebugButtonContinueProcess();
                }, GetRatingHurtStrikesInfoFailed));
            });
        } else {
            debugInsightButtonObj.SetActive(false);
        }

        // The onboarding clip is requested through Resources.LoadAsync and stored.
        // UpdateTutorialInfo plays it, and Update and SkipOnboardingHomeAudioButton query
        // SoundManager about the same clip.
        onboardingHomeAudio = (AudioClip)Resources.LoadAsync("Audio/Onboarding/onboarding_firstlaunch_audio02_UNIVERSAL").asset;

        // The Play Services popup opens only on Android builds that are neither Amazon nor the
        // editor, and only when OneSignal's status is neither SUCCESS nor CHECKED. Writing CHECKED
        // before opening keeps it from opening again while that status holds.
        if (BuildID.IsAndroidBuild() && !BuildID.IsAmazonBuild() && !BuildID.IsUnityEditor() && 
            OneSignalManager.Instance != null && OneSignalManager.Instance.playServicesStatus != "SUCCESS" && OneSignalManager.Instance.playServicesStatus != "CHECKED") {
			OneSignalManager.Instance.playServicesStatus = "CHECKED";
            playServicesPopup.SetActive(true);
        }

        // Initialize starts the request chain. Everything else the dashboard shows is driven from
        // success callbacks after this point.
        Initialize();
    }

    /// <summary>
    /// Waits frame by frame until an avatar is loaded with a non-zero index and no LeavingCanvas
    /// object is active; GameObject.Find only returns active objects. It then activates the
    /// environment, refreshes the debug labels, applies the colours and places the avatar in the
    /// Sessions position. DebugChangeGenderProcess reruns it after swapping avatars.
    /// </summary>
    private IEnumerator ShowAvatar() {
        while (AvatarController.Instance.currentAvatar == null || AvatarController.Instance.GetCurrentAvatarIndex() == 0 || GameObject.Find("LeavingCanvas") != null) {
            yield return null;
        }

        // The index comes from the saved environment type. It is kept in environmentIndex so that
        // DebugMoveToNextEnvironment continues cycling from it.
        environmentIndex = PersonalisationManager.GetNeededEnvironmentIndexForHomeAndPersonalisationScreen(MCP.appPersonalisationData.environmentType);
		PersonalisationManager.ActivateNeededEnvironment(environments, MCP.appPersonalisationData, environmentIndex);

        //Init Dbug Text on Start
        ChangeDebugHairStyleText();
        ChangeDebugTopStyleText();
        ChangeDebugBottomsStyleText();

        //Set Avatar Settings
        PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);
        AvatarController.Instance.SetDefaultAnimationController(false);
        AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Sessions);
        // Re-enables the object above the avatar's Animator, which every navigation handler
        // switches off before leaving the screen.
        AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Makes the same decision as InsightDialDaysDataButtonContinueProcess, but without a fresh
    /// order start state request. It also starts the insight state request when
    /// getInsightStateCalled is still false.
    /// </summary>
    private void InsightDebugButtonContinueProcess() {
        // When a compulsory insight is pending, the forced popup replaces navigation. Otherwise
        // OpenInsight runs its own rating-hurt, order-over and payment checks.
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null && MCP.userOrderStartState == MCP.OrderStartState.COMPULSORY_INSIGHT_NEEDED) {
            forceInsightPopup = ForceInsightPopup.DisplayForcedInsightPopup(mainCanvas.transform);
        } else {
            OpenInsight();
        }

        if (!getInsightStateCalled) {
            StartCoroutine(MCP.GetCurrentInsightState(GetCurrentInsightStateSuccess, GetCurrentInsightStateFailed));
        }
    }

    /// <summary>
    /// Does nothing when MCP.userInfo is null, so no part of the chain runs in that case. Clearing
    /// isInit disables the dashboard buttons until GetUserOrderStartStateSuccess sets the flag
    /// again.
    /// </summary>
    private void Initialize(string uniID = "") {
        if (MCP.userInfo != null) {
            topButtonsManager.isInit = false;
            StartCoroutine(MCP.GetAppDashboardNotificationsData(GetAppDashboardNotificationDataSuccess, GetAppDashboardNotificationDataFailed));
        }
    }

	/// <summary>
	/// First link after the notifications fetch, which draws the notification pips. Maintenance
	/// users then fetch the days done over a 7-day window with 2 exercises per day before
	/// continuing. Other users go straight on to the member profile request.
	/// </summary>
	private void GetAppDashboardNotificationDataSuccess() {
        appDashboardNotificationsManager.InitialiseDashboardNotificationPips();
        if (SolriVioUtility.IsUserOnMaintenance()) {
            StartCoroutine(MCP.GetDaysDoneInTimeframe(() => {
                GetDaysDoneInTimeFrameSuccess();
            }, GetDaysDoneInTimeFrameFailed, 7, 2));
        } else {
            GetDaysDoneInTimeFrameSuccess();
        }
	}

	private void GetDaysDoneInTimeFrameSuccess() {
		StartCoroutine(MCP.GetMemberProfile(GetMemberProfileSuccess, GetMemberProfileFailed));
	}

	/// <summary>
	/// Retry entry used by the error popup. It restarts the retry count at zero with the same
	/// window, exercise count and success callback.
	/// </summary>
	private void RetryGetDaysDoneInTimeFrame(int windowDays, int numExercisesPerDay, System.Action success) {
		GetDaysDoneInTimeFrameFailed(0, windowDays, numExercisesPerDay, success);
	}

	/// <summary>
	/// Retry pattern shared by the Failed methods in this class. While the count is 3 or less, the
	/// same request is re-issued with that count passed to MCP. A count above 3 instead opens an
	/// error popup whose retry callback starts again from zero with the same arguments.
	/// </summary>
	private void GetDaysDoneInTimeFrameFailed(int _retryNumber, int windowDays, int numExercisesPerDay, System.Action success) {
		if (_retryNumber > 3) {
			MCP.CreateErrorPopup<int, int, System.Action>(new System.Action<int, int, System.Action>(RetryGetDaysDoneInTimeFrame), windowDays, numExercisesPerDay, success, mainCanvas.gameObject);
		} else {
			StartCoroutine(MCP.GetDaysDoneInTimeframe(success, GetDaysDoneInTimeFrameFailed, windowDays, numExercisesPerDay, _retryNumber));
		}
	}

	/// <summary>
	/// Continues the chain into BottomPanelProcess, which requests the days on course.
	/// </summary>
	private void GetMemberProfileSuccess() {
		BottomPanelProcess();
	}

	private void RetryGetMemberProfile(System.Action success) {
		GetMemberProfileFailed(0, success);
	}

	private void GetMemberProfileFailed(int _retryNumber, System.Action success) {
		if (_retryNumber > 3) {
			MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetMemberProfile), success, mainCanvas.gameObject);
		} else {
			StartCoroutine(MCP.GetMemberProfile(success, GetMemberProfileFailed, _retryNumber));
		}
	}

	/// <summary>
	/// Rating-hurt strike info has loaded during the chain, and activity levels are requested next.
	/// The debug and insight dial paths fetch the same info but continue elsewhere.
	/// </summary>
	private void GetRatingHurtStrikesInfoSuccess() {
        StartCoroutine(MCP.GetActivityLevels(GetActivityLevelsSuccess, GetActivityLevelsFailed));
	}

	private void RetryGetRatingHurtStrikesInfo(System.Action success) {
		GetRatingHurtStrikesInfoFailed(0, success);
	}

	/// <summary>
	/// Also serves as the failure callback for the debug bypass button and for the insight dial
	/// button's strike info requests.
	/// </summary>
	private void GetRatingHurtStrikesInfoFailed(int _retryNumber, System.Action success) {
		if (_retryNumber > 3) {
			MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetRatingHurtStrikesInfo), success, mainCanvas.gameObject);
		} else {
			StartCoroutine(MCP.GetRatingHurtStrikesInfo(success, GetRatingHurtStrikesInfoFailed, _retryNumber));
		}
	}

    /// <summary>
    /// Activity levels have loaded, and the extension level threshold is requested next.
    /// </summary>
    private void GetActivityLevelsSuccess() {
        StartCoroutine(MCP.GetExtensionLevelThreshold(GetExtensionLevelThresholdSuccess, GetExtensionLevelThresholdFailed));
    }

    /// <summary>
    /// With the threshold loaded, today's progress is fetched. Its success runs
    /// SetTodaysProgressInfo, which moves the chain on to the avatar and the commitment dial.
    /// </summary>
    private void GetExtensionLevelThresholdSuccess() {
        StartCoroutine(MCP.GetTodaysProgressFromServer(() => {
            SetTodaysProgressInfo();
        }, GetTodaysProgressFailed));
    }

    private void RetryGetExtensionLevelThreshold(System.Action success) {
        GetExtensionLevelThresholdFailed(0, success);
    }

    /// <summary>
    /// When this handler re-issues the request, the new request always continues with
    /// GetExtensionLevelThresholdSuccess rather than the success callback passed in. Only the popup
    /// retry path forwards the passed callback.
    /// </summary>
    private void GetExtensionLevelThresholdFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup(new System.Action<System.Action>(RetryGetExtensionLevelThreshold), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetExtensionLevelThreshold(() => {
                GetExtensionLevelThresholdSuccess();
            }, GetExtensionLevelThresholdFailed, _retryNumber));
        }
    }

    /// <summary>
    /// Reads the current course's duration into orderDuration before the current day is requested.
    /// Without a current course, orderDuration keeps its previous value.
    /// </summary>
    private void GetDaysOnCourseSuccess() {
        if (MCP.userInfo.currentCourseInfo != null) {
            MCP.userInfo.currentCourseInfo.GetProductType();
            Int32.TryParse(MCP.userInfo.currentCourseInfo.duration, out orderDuration);
        }
        StartCoroutine(MCP.GetCurrentOblavanDayFromRatings(GetCurrentOblavanDaySuccess, GetCurrentOblavanDayFailed));
    }

    private void RetryGetDaysOnCourse(System.Action success) {
        GetDaysOnCourseFailed(0, success);
    }

    private void GetDaysOnCourseFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetDaysOnCourse), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetDaysOnCourse(success, GetDaysOnCourseFailed, _retryNumber));
        }
    }

    private void GetHasUserDoneReadingAssessmentSuccess() {
        // Previous self-assessment results are fetched only when the vanity insight number is
        // above 0. For a user with no insights yet, the stored results are set to null and the
        // next step runs directly.
        if (MCP.userInfo.memberProfile.currentInsightNumberVanity > 0) {
            StartCoroutine(MCP.GetPreviousSelfAssessmentResults(GetPreviousSelfAssessmentResultsSuccess, GetPreviousSelfAssessmentResultsFailed));
        } else {
            MCP.previousSelfAssessmentResults = null;
            GetPreviousSelfAssessmentResultsSuccess();
        }
    }

    /// <summary>
    /// End of the load chain. It checks payment status and may show the next-order popup. It then
    /// fills the course and progress text, starts the insight state request and the tutorial and
    /// button setup, hides the waiting avatar and restacks the popups.
    /// </summary>
    private void GetPreviousSelfAssessmentResultsSuccess() {
		PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.PAYMENT_FAILED_OR_NOT_PAID, mainCanvas.transform);

		// The next-order popup applies only when there is a current course that is neither
		// FREE_INSIGHT nor MAINTENANCE, no next course is booked, and the user isn't a bootcamp
		// member type.
		bool showNextOrderPopup = MCP.userInfo.currentCourseInfo != null && MCP.userInfo.currentCourseInfo.GetProductType() != MCP.ProductType.FREE_INSIGHT && MCP.userInfo.currentCourseInfo.GetProductType() != MCP.ProductType.MAINTENANCE &&
		                          MCP.userInfo.nextCourseInfo == null && !SolriVioUtility.IsBootcampMemberTypeUser();
		if (MCP.userInfo.currentCourseInfo != null && showNextOrderPopup) {
			// Passing true inside the upsell window makes ShowNextOrderPopupProcess show the
			// payment popup even when the order isn't over yet.
			ShowNextOrderPopupProcess(ShouldDoUpsellAlertUsersOfNewOrders());
        }

		UpdateCourseInfo();
		GetCurrentInsightState();
		UpdateTutorialInfo();
        waitingPopupAvatar.SetActive(false);

        // The flag is cleared right after the popup is instantiated, so a later pass through this
        // method doesn't open a second copy.
        if (lockedOutFromSessionsHurt) {
            GameObject ratingHurtStrikesPopupObj = Instantiate(Resources.Load<Transform>("Prefabs/GUI Elements/RatingHurtStrikesPopup")).gameObject;
            ratingHurtStrikesPopupObj.GetComponent<RatingHurtStrikesPopup>().SetTextAndButtons();
            lockedOutFromSessionsHurt = false;
        }

        OrderPopups();
    }

    /// <summary>
    /// Reports whether the user is in the upsell window at the end of the course. Twelve-month
    /// members compare daysOnCourseVanity against a 360-day end; others compare daysOnCourse
    /// against the course duration. With a duration of 90 and numDaysUpsell of 7, days 84 to 90
    /// qualify and day 91 doesn't.
    /// </summary>
    private bool ShouldDoUpsellAlertUsersOfNewOrders() {
        //Members
        if (MCP.userInfo.member_type != null && SolriVioUtility.Is12MonthMemberTypeUser()) {
            return MCP.daysOnCourseVanity > 360 - MCP.Constants.numDaysUpsell && MCP.daysOnCourseVanity <= 360;
        }
        //Regular Users
        else {
            // Int32.Parse throws FormatException for a non-numeric duration. This branch also
            // needs a non-null currentCourseInfo, which the only caller has already checked.
            return MCP.daysOnCourse > Int32.Parse(MCP.userInfo.currentCourseInfo.duration) - MCP.Constants.numDaysUpsell && MCP.daysOnCourse <= Int32.Parse(MCP.userInfo.currentCourseInfo.duration);
        }
    }

    private void RetryGetHasUserDoneReadingAssessment(System.Action success) {
        GetHasUserDoneReadingAssessmentFailed(0, success);
    }

    private void GetHasUserDoneReadingAssessmentFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetHasUserDoneReadingAssessment), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetHasUserDoneReadingAssessment(success, GetHasUserDoneReadingAssessmentFailed, _retryNumber));
        }
    }

    private void RetryGetPreviousSelfAssessmentResults(System.Action success) {
        GetPreviousSelfAssessmentResultsFailed(0, success);
    }

    private void GetPreviousSelfAssessmentResultsFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetPreviousSelfAssessmentResults), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetPreviousSelfAssessmentResults(success, GetPreviousSelfAssessmentResultsFailed, _retryNumber));
        }
    }

    public void RetryGetAppDashboardNotificationData(System.Action success) {
        GetAppDashboardNotificationDataFailed(0, success);
    }

    /// <summary>
    /// Also serves as the failure callback for the notifications refresh that
    /// UpdateBadgeCollectionSuccess starts.
    /// </summary>
    public void GetAppDashboardNotificationDataFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetAppDashboardNotificationData), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetAppDashboardNotificationsData(success, GetAppDashboardNotificationDataFailed, _retryNumber));
        }
    }

    public void RetryUpdateAppDashboardNotification(string notificationGUID, System.Action notificationAction, System.Action<System.Action> success) {
        UpdateAppDashboardNotificationFailed(0, notificationGUID, notificationAction, success);
    }

    /// <summary>
    /// Carries the notification GUID and its action through each retry, so the same notification
    /// update is re-sent each time.
    /// </summary>
    public void UpdateAppDashboardNotificationFailed(int _retryNumber, string notificationGUID, System.Action notificationAction, System.Action<System.Action> success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<string, System.Action, System.Action<System.Action>>(new System.Action<string, System.Action, System.Action<System.Action>>(RetryUpdateAppDashboardNotification), notificationGUID, notificationAction, success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.UpdateAppDashboardNotification(success, UpdateAppDashboardNotificationFailed, notificationGUID, notificationAction, _retryNumber));
        }
    }

    private void RetryGetActivityLevels(System.Action success) {
        GetActivityLevelsFailed(0, success);
    }

    private void GetActivityLevelsFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetActivityLevels), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetActivityLevels(success, GetActivityLevelsFailed, _retryNumber));
        }
    }

    /// <summary>
    /// When the course has run past orderDuration and no next course is booked, both dial values
    /// show the course-ended text at font size 19 with auto-sizing off. This runs after
    /// SetCommitmentDial and SetInsightDial, so it overwrites the numbers they wrote.
    /// </summary>
    private void UpdateCourseInfo() {
		if (MCP.daysOnCourse > orderDuration && MCP.userInfo.nextCourseInfo == null) {
            commitmentValue.text = MCP.Text("home_graph_courseended_text01");
            insightDialValue.text = MCP.Text("home_graph_courseended_text01");
            commitmentValue.fontSize = 19f;
            insightDialValue.fontSize = 19f;
            commitmentValue.enableAutoSizing = false;
            insightDialValue.enableAutoSizing = false;
        }

        //Update progress desc
        int todaysProgress = MCP.todaysProgress / 25;
        // Integer division turns the progress into a step count out of a maximum. With
        // todaysProgress at 60, the default scale gives 60/25 = 2 of 4 and the maintenance scale
        // gives 60/50 = 1 of 2. At 100 it gives 4 of 4, and below 25 it gives 0.
        int progressMaxValue = 4;
        
		// A current course flagged maintenance selects the two-step scale and the alternate body
		// text for the commitment dial.
		if (MCP.userInfo.currentCourseInfo != null && MCP.userInfo.currentCourseInfo.maintenance) {
            todaysProgress = MCP.todaysProgress / 50;
            progressMaxValue = 2;
            commitmentDialDescription.text = "<line-height=65%><b>" + MCP.Text("home_graph02_title") + "</b>\n<size=12>" + MCP.Text("home_graph02_body02");
        } else {
            commitmentDialDescription.text = "<line-height=65%><b>" + MCP.Text("home_graph02_title") + "</b>\n<size=12>" + MCP.Text("home_graph02_body");
        }
        string descriptionText = MCP.Text("home_exercises_text01");
        // There are three cases. At or above the maximum, the done text is shown. From 1 up to
        // just below the maximum, the partial text is shown with {X} and {Y} filled, for example 2
        // and 4. At 0, text01 stays.
        if (todaysProgress >= progressMaxValue) {
            descriptionText = MCP.Text("home_exercises_text03");
        } else if (todaysProgress >= 1 && todaysProgress < progressMaxValue) {
            descriptionText = MCP.Text("home_exercises_text02");
            descriptionText = descriptionText.Replace("{X}", todaysProgress.ToString());
            descriptionText = descriptionText.Replace("{Y}", progressMaxValue.ToString());
        }
        todaysProgressDescription.text = "<line-height=65%><b>" + MCP.Text("home_exercises_title01") + "</b>\n<size=12>" + descriptionText;
    }

    /// <summary>
    /// Sends the insight state request at most once, guarded by getInsightStateCalled, and only
    /// when userInfo is present.
    /// </summary>
    private void GetCurrentInsightState() {
		if (MCP.userInfo != null && !getInsightStateCalled) {
			StartCoroutine(MCP.GetCurrentInsightState(GetCurrentInsightStateSuccess, GetCurrentInsightStateFailed));
            getInsightStateCalled = true;
		}
    }

    //Process All Onboarding Speeches
    private void UpdateTutorialInfo() {
        // Shows the speech bubble's parent with the user's first name substituted for {firstname},
        // then scales it in through AnimateSpeechBubble.
        speechBubbleText.transform.parent.gameObject.SetActive(true);
        speechBubbleText.text = MCP.Text("home_welcome_text01").Replace("{firstname}", MCP.userInfo.firstName);
        StartCoroutine(AnimateSpeechBubble());
        
        if (MCP.userInfo != null) {
            // Only tutorial step 4 together with hasPaid 1 plays the onboarding clip and shows the
            // blocker; Update ends that state when the clip stops. Any other profile marks the
            // onboarding audio as finished immediately.
            if (MCP.userInfo.memberProfile != null && MCP.userInfo.memberProfile.tutorialStep == "4" && MCP.userInfo.hasPaid == "1") {
                SoundManager.Instance.PlaySound(onboardingHomeAudio, "speech", 1f, 1f);
                isPlayingIntroAudio = true;
                onboardingBlockerObj.SetActive(true);
        	} else {
        		onboardingAudioFinished = true;
        	}
        }

        //Setup Button
        SetUpButtons();

        // Badges are refreshed only when rewards apply. Success refetches the notifications so the
        // pips reflect any new badge, and no failure callback is passed for the badge request.
        if (SolriVioUtility.ShouldHaveRewardsFunctionality()) {
            StartCoroutine(MCP.UpdateBadgeCollection(UpdateBadgeCollectionSuccess, null, mainCanvas.gameObject));
        }

        //Set Up timed processes
        StartCoroutine(TimedCourseStartAndCompulsoryInsightProcess());
        // Both coroutines wait out the onboarding clip before making their requests, so the order
        // start popup and the goals request don't arrive during the intro.
        StartCoroutine(TimedCheckGoalsProcess());
    }

    /// <summary>
    /// Grows the bubble from its current x scale to 1.2 and then back to 1, awaiting each step
    /// before the next.
    /// </summary>
    private IEnumerator AnimateSpeechBubble() {
        yield return AnimateHelper.SmoothStepGameObjectScale(speechBubbleText.transform.parent.gameObject, speechBubbleText.transform.parent.gameObject.transform.localScale.x, 1.2f, 2f, false, false);
        yield return AnimateHelper.SmoothStepGameObjectScale(speechBubbleText.transform.parent.gameObject.gameObject, 1.2f, 1f, 2f, false, false);
    }

    private void UpdateBadgeCollectionSuccess() {
        StartCoroutine(MCP.GetAppDashboardNotificationsData(() => {
            appDashboardNotificationsManager.InitialiseDashboardNotificationPips();
        }, GetAppDashboardNotificationDataFailed));
    }

    /// <summary>
    /// Stopping the clip is enough. Update sees that the clip is no longer playing, clears the
    /// blocker, marks onboarding audio finished and saves tutorial step 0.
    /// </summary>
    public void SkipOnboardingHomeAudioButton() {
        if (SoundManager.Instance.IsSoundPlaying(onboardingHomeAudio)) {
            SoundManager.Instance.StopSound(onboardingHomeAudio);
        }
    }

    /// <summary>
    /// Waits while isPlayingIntroAudio is true, plus one second afterwards, then requests the order
    /// start state. When no intro is playing, it requests immediately.
    /// </summary>
    private IEnumerator TimedCourseStartAndCompulsoryInsightProcess() {
        if (isPlayingIntroAudio) {
            while (isPlayingIntroAudio) {
                yield return null;
            }

            yield return new WaitForSeconds(1f);
        }
        StartCoroutine(MCP.GetUserOrderStartState(GetUserOrderStartStateSuccess, GetUserOrderStartStateFailed));
    }

    /// <summary>
    /// A waiting order opens the order start popup, and a compulsory insight with a current course
    /// opens the forced insight popup. In either case isInit becomes true and the dashboard buttons
    /// start responding. A request that ends in the error popup leaves them disabled until a retry
    /// succeeds.
    /// </summary>
    private void GetUserOrderStartStateSuccess() {
        if (MCP.userOrderStartState == MCP.OrderStartState.ORDER_WAITING_FOR_START) {
            OrderStartPopup();
        } else if (MCP.userOrderStartState == MCP.OrderStartState.COMPULSORY_INSIGHT_NEEDED && MCP.userInfo.currentCourseInfo != null) {
            forceInsightPopup = ForceInsightPopup.DisplayForcedInsightPopup(mainCanvas.transform);
        }
        topButtonsManager.isInit = true;
    }

    /// <summary>
    /// Fills the order start popup through the child paths Background/Title, Background/Description
    /// and Background/NextButton/Text, choosing texts by product type. Product types not listed
    /// fall back to the extension texts. Every case activates the popup, and OrderPopups then
    /// brings it forward.
    /// </summary>
    private void OrderStartPopup() {
        TextMeshProUGUI titleComponent = orderStartPopup.transform.Find("Background").Find("Title").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI descriptionComponent = orderStartPopup.transform.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI nextButtonText = orderStartPopup.transform.Find("Background").Find("NextButton").Find("Text").GetComponent<TextMeshProUGUI>();

        switch (MCP.userInfo.currentCourseInfo.GetProductType()) {
            case MCP.ProductType.NORMAL:
                titleComponent.text = MCP.Text("challenge_fullstart_popovertitle01");
                descriptionComponent.text = MCP.Text("challenge_fullstart_popovertext01");
                nextButtonText.text = MCP.Text("challenge_fullstart_button01");
                orderStartPopup.SetActive(true);
                break;
            case MCP.ProductType.THIRTY_DAY_EXTENSION:
            case MCP.ProductType.NINETY_DAY_EXTENSION:
                titleComponent.text = MCP.Text("completion_extensionstart_popovertitle01");
                descriptionComponent.text = MCP.Text("completion_extensionstart_popovertext01");
                nextButtonText.text = MCP.Text("completion_extensionstart_button01");
                orderStartPopup.SetActive(true);
                break;
            case MCP.ProductType.MAINTENANCE:
            case MCP.ProductType.MAINTENANCE_FIXED:
                titleComponent.text = MCP.Text("completion_maintenancestart_popovertitle01");
                descriptionComponent.text = MCP.Text("completion_maintenancestart_popovertext01");
                nextButtonText.text = MCP.Text("completion_maintenancestart_button01");
                orderStartPopup.SetActive(true);
                break;
            default:
                titleComponent.text = MCP.Text("completion_extensionstart_popovertitle01");
                descriptionComponent.text = MCP.Text("completion_extensionstart_popovertext01");
                nextButtonText.text = MCP.Text("completion_extensionstart_button01");
                orderStartPopup.SetActive(true);
                break;
        }
        OrderPopups();
    }

    private void RetryUpdateCurrentInsightNumber(MCP.UpdateCurrentInsightValues values, System.Action success) {
        UpdateCurrentInsightNumberFailed(0, values, success);
    }

    /// <summary>
    /// Carries generalJSON and both insight numbers from values through each retry, and the popup
    /// retry restores them all.
    /// </summary>
    private void UpdateCurrentInsightNumberFailed(int _retryNumber, MCP.UpdateCurrentInsightValues values, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<MCP.UpdateCurrentInsightValues, System.Action>(new System.Action<MCP.UpdateCurrentInsightValues, System.Action>(RetryUpdateCurrentInsightNumber), values, success, mainCanvas.gameObject);
        } else {
			StartCoroutine(MCP.UpdateCurrentInsightNumber(success, UpdateCurrentInsightNumberFailed, values.generalJSON, values.currentInsightNumber, values.currentInsightNumberVanity, _retryNumber));
        }
    }

    private void RetryGetUserOrderStartState(System.Action success) {
        GetUserOrderStartStateFailed(0, success);
    }

    /// <summary>
    /// Also serves as the failure callback for the insight dial's order start state request.
    /// </summary>
    private void GetUserOrderStartStateFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetUserOrderStartState), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetUserOrderStartState(success, GetUserOrderStartStateFailed, _retryNumber));
        }
    }

    /// <summary>
    /// After the intro clip wait, goals are requested only when MCP.noRecentRating is false.
    /// </summary>
    private IEnumerator TimedCheckGoalsProcess() {
        if (isPlayingIntroAudio) {
            while (isPlayingIntroAudio) {
                yield return null;
            }

            yield return new WaitForSeconds(1f);
        }

        // A set recent session date only delays the rest of the coroutine by one frame.
        if (MCP.recentOblavanSessionDate != DateTime.MinValue) {
            yield return null;
        }

        if (!MCP.noRecentRating) {
            StartCoroutine(MCP.GetGoals(GetGoalsSuccess, GetGoalsFailed));
        }
    }

    private void GetGoalsSuccess() {
        int goalsSetCount = MCP.goals.Count;
    }

    private void RetryGetGoals(System.Action success) {
        GetGoalsFailed(0, success);
    }

    private void GetGoalsFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetGoals), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetGoals(success, GetGoalsFailed, _retryNumber));
        }
    }

    /// <summary>
    /// Replays whichever speech clip SoundManager played last, such as the onboarding clip.
    /// </summary>
    public void ReplayAudio() {
        Debug.LogWarning("CLICKED REPLAY AUDIO BUTTON");
        SoundManager.Instance.ReplayLastSpeechClip();
    }

    //<summary>
    //Callback of successful retrieval of today's progress from server. Show the avatar and request the commitment data
    //</summary>
    private void SetTodaysProgressInfo() {
        // ShowAvatar runs alongside the commitment request and waits on its own until the avatar
        // has loaded.
        StartCoroutine(ShowAvatar());

        // The commitment request here always uses CommitmentValue.SEVEN, and
        // GetCommitmentDataFailed carries that same value through its retries.
        MCP.CommitmentValue commitmentValue = MCP.CommitmentValue.SEVEN;
        StartCoroutine(MCP.GetCommitmentFromServer(SetCommitmentDial, GetCommitmentDataFailed, commitmentValue));
    }

    /// <summary>
    /// Fills the commitment dial, hides its waiting popup, spins and pulses it, then requests days
    /// to insight to continue the chain. Maintenance users see MCP.maintenanceCommitment as a plain
    /// number; other users see a percentage.
    /// </summary>
    private void SetCommitmentDial() {
        //Maintenance Check
        if (SolriVioUtility.IsUserOnMaintenance()) {
            commitmentValue.text = MCP.maintenanceCommitment.ToString();
            commitmentDialWaitingPopup.gameObject.SetActive(false);

            //Spin this dial
            StartCoroutine(SpinHomeScreenDial(commitmentDial.gameObject));
            StartCoroutine(PulseHomeScreenDial(commitmentDial.gameObject));
            StartCoroutine(MCP.GetDaysToInsightFromServer(SetInsightDial, GetDaysToInsightFailed));
        } else {

            commitmentDone = MCP.commitmentDone;
            // On day 0 the dial shows 100% regardless of MCP.commitmentDone. Otherwise the value
            // is shown as is, so 85 becomes 85%.
            if (MCP.userInfo.memberProfile.currentOblavanDay == 0) {
                commitmentDone = 100;
            }

            //Update commitment value
            string commitmentDialValue;
            commitmentDialValue = commitmentDone.ToString() + "%";
            commitmentValue.text = commitmentDialValue;
            commitmentDialWaitingPopup.gameObject.SetActive(false);

            //Spin this dial
            StartCoroutine(SpinHomeScreenDial(commitmentDial.gameObject));
            StartCoroutine(PulseHomeScreenDial(commitmentDial.gameObject));
            StartCoroutine(MCP.GetDaysToInsightFromServer(SetInsightDial, GetDaysToInsightFailed));
        }
    }

    //<summary>
    //Callback of successful retrieval of Days to Insight from server. Update necessary display variables with latest information
    //</summary>
    private void SetInsightDial() {
        //Update display values
        if (MCP.daysToInsight <= 0) {
            // Zero or negative days means the insight is due. The dial then shows the action text
            // at font size 20, with auto-sizing off, instead of a count.
            insightDialValue.text = MCP.Text("home_graph03_action");
            insightDialValue.fontSize = 20f;
            insightDialValue.enableAutoSizing = false;
        } else {
            insightDialValue.text = MCP.daysToInsight.ToString();
        }
        insightDialWaitingPopup.gameObject.SetActive(false);

        // The MCP flag is cleared as the popup opens and insightPopupTripped is set, so the
        // missed-insight popup opens once.
        if (MCP.missedInsight) {
            missedInsightPopup.SetActive(true);
            MCP.missedInsight = false;
            insightPopupTripped = true;

            OrderPopups();
        }

        // When daysToInsight equals 100000, the description text is left unchanged.
        if (MCP.daysToInsight != 100000) {
            // Within the suggestion window the description counts down: daysUntilMissedInsight =
            // numDaysSuggestInsight + daysToInsight. With a constant of 3, a daysToInsight of -1
            // reads 2 days, and -3 gives 0 and the body02 wording. Positive values and values
            // below the window use the standard body text.
            if (MCP.daysToInsight < 1 && MCP.daysToInsight >= -MCP.Constants.numDaysSuggestInsight) {
                int daysUntilMissedInsight = MCP.Constants.numDaysSuggestInsight + MCP.daysToInsight;
                OrderPopups();
                insightDialDescription.text = "<line-height=65%><b>" + MCP.Text("home_graph03_title") + "</b>\n<size=12>"
                                              + MCP.Text("home_insightdue_body01") + " " + (daysUntilMissedInsight == 0 ? MCP.Text("home_insightdue_body02") : MCP.Text("home_insightdue_body03") + " " + daysUntilMissedInsight.ToString() + " " + MCP.Text("home_insightdue_body04"))
                                              + " " + MCP.Text("home_insightdue_body05");
            } else {
                insightDialDescription.text = "<line-height=65%><b>" + MCP.Text("home_graph03_title") + "</b>\n<size=12>" + MCP.Text("home_graph03_body");
            }
        }

        //Spin Dial
        StartCoroutine(SpinHomeScreenDial(insightDial.gameObject));
        // Both animations run alongside the reading assessment request that follows, which
        // continues the chain.
        StartCoroutine(PulseHomeScreenDial(insightDial.gameObject));

        //Get information if user has started their course to see if they can take the assessment
        StartCoroutine(MCP.GetHasUserDoneReadingAssessment(GetHasUserDoneReadingAssessmentSuccess, GetHasUserDoneReadingAssessmentFailed));
    }

    //<summary>
    //Spin Dial once (360 Degree) over a period of 0.75 sec
    //</summary>
    private IEnumerator SpinHomeScreenDial(GameObject dial) {
        // Rotates the dial about Y in proportion to elapsed time over 0.75 s, then snaps it back
        // to zero; at 0.375 s it sits at 180 degrees. Each loop pass yields one frame.
        float timer = 0;
        float spinDuration = 0.75f;

        while (true) {
            timer += Time.deltaTime;
            float percentage = timer / spinDuration;

            if (percentage >= 1f) {
                dial.transform.localEulerAngles = Vector3.zero;
                break;
            }

            if (dial.transform != null) {
                dial.transform.localEulerAngles = new Vector3(0, 360 * percentage, 0);
            }

            yield return null;
        }
    }

    //<summary>
    //Pulse Game Object
    //</summary>
    private IEnumerator PulseHomeScreenDial(GameObject dial) {
        // Scales from 1 to 1.3 and back again, starting the second step only after the first has
        // finished.
        yield return StartCoroutine(AnimateHelper.SmoothStepGameObjectScale(dial, 1, 1.3f, 3f, false, false));
        yield return StartCoroutine(AnimateHelper.SmoothStepGameObjectScale(dial, 1.3f, 1, 3f, false, false));
    }

    private void RetryGetCurrentOblavanDay(System.Action success) {
        GetCurrentOblavanDayFailed(0, success);
    }

    private void GetCurrentOblavanDayFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetCurrentOblavanDay), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetCurrentOblavanDayFromRatings(success, GetCurrentOblavanDayFailed, _retryNumber));
        }
    }

    /// <summary>
    /// The current day has loaded, so the streak is requested next and then the rating-hurt
    /// strikes.
    /// </summary>
    private void GetCurrentOblavanDaySuccess() {
        StartCoroutine(MCP.GetCurrentStreak(GetCurrentStreakSuccess, GetCurrentStreakFailed));
    }

    private void GetCurrentStreakSuccess() {
        StartCoroutine(MCP.GetRatingHurtStrikesInfo(GetRatingHurtStrikesInfoSuccess, GetRatingHurtStrikesInfoFailed));
    }

    public void DoBeforeEnterSceneTransition() {
    }

    public void DoAfterEnterSceneTransition() {
        Debug.LogWarning("Homescreen Do After Scene Transitino");
    }

    //<summary>
    //Controller of the bottom bar display after updating fields
    //</summary>
    private void BottomPanelProcess() {
        // Starts the days-on-course request, whose success moves the chain on to the current day.
        StartCoroutine(MCP.GetDaysOnCourse(GetDaysOnCourseSuccess, GetDaysOnCourseFailed));
    }

    private void RetryGetCurrentStreak(System.Action success) {
        GetCurrentStreakFailed(0, success);
    }

    private void GetCurrentStreakFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetCurrentStreak), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetCurrentStreak(success, GetCurrentStreakFailed, _retryNumber));
        }
    }

	/// <summary>
	/// Sets the profile's tutorial step to 1 locally and saves the profile. The screen leaves for
	/// the OnboardingChecklist menu only after the save succeeds, and a failed save retries through
	/// UpdateMemberProfileFailed.
	/// </summary>
	public void EnterOnboarding() {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

		if (MCP.userInfo != null && MCP.userInfo.memberProfile != null) {
			MCP.userInfo.memberProfile.tutorialStep = "1";
		}
		StartCoroutine(MCP.UpdateMemberProfile(EnterOnboardingUpdateMemberProfileSuccess, UpdateMemberProfileFailed));
	}

	/// <summary>
	/// Follows the navigation steps shared by the Open methods. It hides the avatar's animator
	/// parent when an avatar with a non-zero index is loaded, turns off every environment, and then
	/// loads the target menu through SolriVioUtility.LoadMenu.
	/// </summary>
	private void EnterOnboardingUpdateMemberProfileSuccess() {
		//Set avatar for loading saftey
		if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
			AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
		}

		PersonalisationManager.TurnOffAllEnvironments(environments);
		StartCoroutine(SolriVioUtility.LoadMenu("OnboardingChecklist", false, false, true, false, ""));
    }

	/// <summary>
	/// When ignoreCourseOver is true, a 12-month member on vanity days 181 to 360 whose order is
	/// over first gets the progression error popup, and the payment popup then always follows. When
	/// it is false, nothing shows unless the order is over. In that case 12-month members get the
	/// error for days 181 to 360, payment after day 360 and nothing at or below 180, while other
	/// users get the payment popup.
	/// </summary>
	private void ShowNextOrderPopupProcess(bool ignoreCourseOver = false) {
        bool isSufficientForMaintenance = SolriVioUtility.IsUserSufficientForMaintenance();
		//Cancel out this popup by just opening the PurchasePopupScript nextCoursePayment popup
		if (ignoreCourseOver) {
            //Use Different Material For 12 Month Users
            if (MCP.userInfo.member_type != null && SolriVioUtility.Is12MonthMemberTypeUser() && 
                MCP.daysOnCourseVanity > 180 && MCP.daysOnCourseVanity <= 360 && SolriVioUtility.IsOrderOver()) {
                PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PROGRESSION_ERROR, mainCanvas.transform);
            }
			PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PAYMENT, mainCanvas.transform, isSufficientForMaintenance);
		} else {
			if (SolriVioUtility.IsOrderOver()) {
                //Include 12 month users
                if (MCP.userInfo.member_type != null && SolriVioUtility.Is12MonthMemberTypeUser()) {
                    if (MCP.daysOnCourseVanity > 180 && MCP.daysOnCourseVanity <= 360) {
                        PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PROGRESSION_ERROR, mainCanvas.transform);
                    } else if (MCP.daysOnCourseVanity > 360) {
                        PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PAYMENT, mainCanvas.transform, isSufficientForMaintenance);
                    }
                } else {
                    PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PAYMENT, mainCanvas.transform, isSufficientForMaintenance);
                }
			}
		}
	}

	/// <summary>
	/// Runs every frame. It ends the onboarding clip state once the clip stops, keeps the skybox in
	/// step with the environments, scales the environment view for narrow screens, and restacks the
	/// popups.
	/// </summary>
	private void Update() {
        if (isPlayingIntroAudio) {
            if (!SoundManager.Instance.IsSoundPlaying(onboardingHomeAudio)) {
                isPlayingIntroAudio = false;
                onboardingBlockerObj.SetActive(false);
                onboardingAudioFinished = true;
                
                //Update this to indicate that the user has completed video
                if (MCP.userInfo != null && MCP.userInfo.memberProfile != null) {
                    // Tutorial step 0 is saved with no success callback, and failures retry
                    // through UpdateMemberProfileFailed.
                    MCP.userInfo.memberProfile.tutorialStep = "0";
                    StartCoroutine(MCP.UpdateMemberProfile(null, UpdateMemberProfileFailed));
                }
            }
        }

        PersonalisationManager.ProcessSkyboxOnCamera(mainCamera, environments);

        //When The Screen Wide Ratio Is Odd, Enlarge The Environment To Fix
        if (Camera.main.aspect < 1.34f) {
            environmentView.localScale = new Vector3(1.3f, 1.3f, 1.3f);
        } else {
            environmentView.localScale = Vector3.one;
        }

        OrderPopups();
    }

    /// <summary>
    /// Moves each visible popup to the end of its parent's children so that it draws over earlier
    /// siblings. Because each call pushes one popup to the end, later checks win. From the top down
    /// the stack is order start, please pay, progression error, next course pay, rating hurt,
    /// missed insight, forced insight, no goals, debug menu. Popups under different parents are
    /// ordered only within their own parent.
    /// </summary>
    private void OrderPopups() {
        if (debugMenu.activeInHierarchy) {
            debugMenu.transform.SetAsLastSibling();
        }
        if (noGoalsSetPopup.activeInHierarchy) {
            noGoalsSetPopup.transform.SetAsLastSibling();
        }
        if (forceInsightPopup != null && forceInsightPopup.activeInHierarchy) {
            forceInsightPopup.transform.SetAsLastSibling();
        }
        if (missedInsightPopup.activeInHierarchy) {
            missedInsightPopup.transform.SetAsLastSibling();
        }
        if (GameObject.Find("RatingHurtStrikesPopup") != null) {
            GameObject.Find("RatingHurtStrikesPopup").transform.SetAsLastSibling();
        }
        if (GameObject.Find("NextCoursePayPopup") != null && GameObject.Find("NextCoursePayPopup").activeInHierarchy) {
            GameObject.Find("NextCoursePayPopup").transform.SetAsLastSibling();
        }
        if (GameObject.Find("NextOrderProgressionErrorPopup") != null && GameObject.Find("NextOrderProgressionErrorPopup").activeInHierarchy) {
            GameObject.Find("NextOrderProgressionErrorPopup").transform.SetAsLastSibling();
        }
        if (GameObject.Find("PleasePayPopup") != null && GameObject.Find("PleasePayPopup").activeInHierarchy) {
            GameObject.Find("PleasePayPopup").transform.SetAsLastSibling();
        }
        if (orderStartPopup.activeInHierarchy) {
            orderStartPopup.transform.SetAsLastSibling();
        }
    }
    
    /// <summary>
    /// Runs after SetInsightDial has loaded daysToInsight. While the insight isn't due, the Button
    /// component itself is destroyed so the dial can't be pressed. When it is due, a press made
    /// after isInit is set refreshes the strike info and the order start state, then chooses
    /// between the forced popup and OpenInsight.
    /// </summary>
    private void SetUpButtons() {
        //Remove the button while the insight is not yet due
        if (MCP.daysToInsight > 0) {
            Destroy(insightDialButton.GetComponent<Button>());
        } else {
            //Set Here
            insightDialButton.onClick.AddListener(() => {
                if (topButtonsManager.isInit) {
                    SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
                    StartCoroutine(MCP.GetRatingHurtStrikesInfo(InsightDialDaysDataButtonGetUserOrderStartState, GetRatingHurtStrikesInfoFailed));
                }
            });
        }
    }

    /// <summary>
    /// Second step of a dial press: it fetches a fresh order start state before the decision in
    /// InsightDialDaysDataButtonContinueProcess.
    /// </summary>
    private void InsightDialDaysDataButtonGetUserOrderStartState() {
        StartCoroutine(MCP.GetUserOrderStartState(InsightDialDaysDataButtonContinueProcess, GetUserOrderStartStateFailed));
    }

    private void InsightDialDaysDataButtonContinueProcess() {
        if (MCP.userInfo != null && MCP.userInfo.memberProfile != null && MCP.userOrderStartState == MCP.OrderStartState.COMPULSORY_INSIGHT_NEEDED) {
            forceInsightPopup = ForceInsightPopup.DisplayForcedInsightPopup(mainCanvas.transform);
        } else {
            OpenInsight();
        }
    }

    /// <summary>
    /// Marks the insight state as loaded and clears the missed-insight trip flag.
    /// </summary>
    public void GetCurrentInsightStateSuccess() {
        getInsightStateCalled = true;
        insightPopupTripped = false;
    }

    public void RetryGetCurrentInsightState(System.Action success) {
        insightPopupTripped = false;
        GetCurrentInsightStateFailed(0, success);
    }

	/// <summary>
	/// After more than 3 retries this gives up without an error popup and only clears
	/// insightPopupTripped.
	/// </summary>
	public void GetCurrentInsightStateFailed(int _retryNumber, System.Action success) {
		if (_retryNumber > 3) {
            insightPopupTripped = false;
        } else {
			StartCoroutine(MCP.GetCurrentInsightState(success, GetCurrentInsightStateFailed, _retryNumber));
		}
	}

	public void RetryGetCommitmentData(MCP.CommitmentValue commitmentValue, System.Action success) {
		GetCommitmentDataFailed(0, commitmentValue, success);
	}

	public void GetCommitmentDataFailed(int _retryNumber, MCP.CommitmentValue commitmentValue, System.Action success) {
		if (_retryNumber > 3) {
			MCP.CreateErrorPopup<MCP.CommitmentValue, System.Action>(new System.Action<MCP.CommitmentValue, System.Action>(RetryGetCommitmentData), commitmentValue, success, mainCanvas.gameObject);
		} else {
			StartCoroutine(MCP.GetCommitmentFromServer(success, GetCommitmentDataFailed, commitmentValue, _retryNumber));
		}
	}

	private void RetryGetTodaysProgress(System.Action success) {
		GetTodaysProgressFailed(0, success);
	}

	private void GetTodaysProgressFailed(int _retryNumber, System.Action success) {
        if (_retryNumber > 3) {
            MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetTodaysProgress), success, mainCanvas.gameObject);
        } else {
            StartCoroutine(MCP.GetTodaysProgressFromServer(success, GetTodaysProgressFailed, _retryNumber));
        }
	}

	private void RetryGetDaysToInsight(System.Action success) {
		GetDaysToInsightFailed(0, success);
	}

	private void GetDaysToInsightFailed(int _retryNumber, System.Action success) {
		if (_retryNumber > 3) {
			MCP.CreateErrorPopup<System.Action>(new System.Action<System.Action>(RetryGetDaysToInsight), success, mainCanvas.gameObject);
		} else {
			StartCoroutine(MCP.GetDaysToInsightFromServer(success, GetDaysToInsightFailed, _retryNumber));
		}
	}

    //<summary>
    //Loads the insights screen
    //</summary>
    public void OpenInsight() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        // The forced insight popup is hidden rather than destroyed, so CloseForceInsightPopup can
        // still remove it later.
        if (forceInsightPopup != null) {
            forceInsightPopup.SetActive(false);
        }

		//Check if rating hurt
		bool shouldDoNormalProcedure = true;
		// A non-zero lock_status opens the rating-hurt popup and blocks navigation, but the checks
		// below still run.
		if (MCP.ratingHurtStrikesInfo.lock_status != 0) {
			GameObject ratingHurtStrikesPopupObj = Instantiate(Resources.Load<Transform>("Prefabs/GUI Elements/RatingHurtStrikesPopup")).gameObject;
			ratingHurtStrikesPopupObj.GetComponent<RatingHurtStrikesPopup>().SetTextAndButtons();

			shouldDoNormalProcedure = false;
		}

		//Check If Order Is Over = Get Popups If Necessary
		if (MCP.userInfo.currentCourseInfo == null || MCP.userInfo.currentCourseInfo.GetProductType() != MCP.ProductType.MAINTENANCE) {
			// These checks apply when there is no current course or the course isn't MAINTENANCE,
			// the order is over, and the user isn't a bootcamp member. Twelve-month members on
			// vanity days 181 to 360 get the progression error popup and those past day 360 get
			// the payment popup. At or below day 180 no popup opens, yet navigation is still
			// blocked.
			if (SolriVioUtility.IsOrderOver() && !SolriVioUtility.IsBootcampMemberTypeUser()) {
				bool isSufficientForMaintenance = SolriVioUtility.IsUserSufficientForMaintenance();
                //Use Different Material For 12 Month Users
                if (MCP.userInfo.member_type != null && SolriVioUtility.Is12MonthMemberTypeUser()) {
                    if (MCP.daysOnCourseVanity > 180 && MCP.daysOnCourseVanity <= 360) {
                        PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PROGRESSION_ERROR, mainCanvas.transform);
                    } else if (MCP.daysOnCourseVanity > 360) {
                        PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PAYMENT, mainCanvas.transform, isSufficientForMaintenance);
                    }
                } else {
                    PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PAYMENT, mainCanvas.transform, isSufficientForMaintenance);
                }

				shouldDoNormalProcedure = false;
			}
		}
        
		// A true result from ProcessPaymentPopup also blocks navigation. This check runs even when
		// navigation is already blocked, so more than one popup can open, and OrderPopups then
		// stacks them.
		if (PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.PAYMENT_FAILED_OR_NOT_PAID, mainCanvas.transform)) {
			shouldDoNormalProcedure = false;
        }
		
		//Uninit Dashboard if user is going somewhere else
		if (shouldDoNormalProcedure) {
			//Set avatar for loading saftey
			if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
			}

			PersonalisationManager.TurnOffAllEnvironments(environments);
			StartCoroutine(SolriVioUtility.LoadMenu("InsightIntro_Screen", false, false, true, false, ""));
		}
        OrderPopups();
	}

	/// <summary>
	/// Takes effect only after isInit is set. A review_goals notification takes precedence over
	/// set_goals, and either one goes through the notifications manager, whose callback opens goals
	/// and closes its popup. When neither is pending, goals open directly.
	/// </summary>
	public void OpenGoalsDashboardButton() {
		if (topButtonsManager.isInit) {
            if (appDashboardNotificationsManager.GetAnyNeededAppDashboardNotificationData("review_goals") != null) {
                appDashboardNotificationsManager.ProcessNotification(() => {
                    OpenGoals();
                    appDashboardNotificationsManager.TogglePopup(false);
                });
            } else if (appDashboardNotificationsManager.GetAnyNeededAppDashboardNotificationData("set_goals") != null) {
                appDashboardNotificationsManager.ProcessNotification(() => {
                    OpenGoals();
                    appDashboardNotificationsManager.TogglePopup(false);
                });
            } else {
                OpenGoals();
            }
        }
	}

	//<summary>
	//Loads the goals screen
	//</summary>
	public void OpenGoals() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        
		//Load menu
		//Set avatar for loading saftey
		if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
			AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
		}
		
		PersonalisationManager.TurnOffAllEnvironments(environments);
		StartCoroutine(SolriVioUtility.LoadMenu("GoalsScreen", false, false, true, false, ""));
	}

	//<summary>
	//Loads the results screen
	//</summary>
	public void OpenResults() {
		// Presses are ignored until isInit has been set by the order start state success.
		if (topButtonsManager.isInit) {
			//Play sound
			SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
      	  
			//Set avatar for loading saftey
			if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
			}
			
			PersonalisationManager.TurnOffAllEnvironments(environments);
			StartCoroutine(SolriVioUtility.LoadMenu("Overview", false, false, true, false, ""));
		}
	}

    /// <summary>
    /// Works like the goals button, checking only the rewards notification before opening the
    /// rewards screen.
    /// </summary>
    public void OpenRewardsDashboardButton() {
        if (topButtonsManager.isInit) {
            if (appDashboardNotificationsManager.GetAnyNeededAppDashboardNotificationData("rewards") != null) {
                appDashboardNotificationsManager.ProcessNotification(() => {
                    OpenRewards();
                    appDashboardNotificationsManager.TogglePopup(false);
                });
            } else {
                OpenRewards();
            }
        }
    }

	//<summary>
	//Loads the Rewards screen
	//</summary>
	public void OpenRewards() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        
		//Load menu
		//Set avatar for loading saftey
		if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
			AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
		}
		
		PersonalisationManager.TurnOffAllEnvironments(environments);
		StartCoroutine(SolriVioUtility.LoadMenu("Rewards_Screen", false, false, true, false, ""));
	}

    /// <summary>
    /// Works like the goals button, checking only the coaching_session notification before opening
    /// the coaching link.
    /// </summary>
    public void OpenCoachingDashboardButton() {
        if (topButtonsManager.isInit) {
            if (appDashboardNotificationsManager.GetAnyNeededAppDashboardNotificationData("coaching_session") != null) {
                appDashboardNotificationsManager.ProcessNotification(() => {
                    OpenCoaching();
                    appDashboardNotificationsManager.TogglePopup(false);
                });
            } else {
                OpenCoaching();
            }
        }
    }

	//<summary>
	//Opens the coaching link
	//</summary>
	public void OpenCoaching() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        
		//Open Coaching
		Application.OpenURL(MCP.GetAppLinkByID("coachingURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
	}

	public void OpenSupportDashboardButton() {
		if (topButtonsManager.isInit) {
            // A general_update notification opens the notification popup instead of support. A
            // oblavan_games notification opens the games app.
            if (appDashboardNotificationsManager.GetAnyNeededAppDashboardNotificationData("general_update") != null) {
                appDashboardNotificationsManager.ProcessNotification(() => {
                    appDashboardNotificationsManager.TogglePopup(true);
                });
            } else if (appDashboardNotificationsManager.GetAnyNeededAppDashboardNotificationData("oblavan_games") != null) {
                appDashboardNotificationsManager.ProcessNotification(() => {
                    OpenAppUtility.OpenGamesApp();
                    appDashboardNotificationsManager.TogglePopup(false);
                });
            } else {
                OpenSupport();
            }
        }
	}

	//<summary>
	//Loads the support screen
	//</summary>
	public void OpenSupport() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

		// The support scene is loaded additively, so the home screen stays loaded underneath it.
		SceneManager.LoadSceneAsync(SupportPopup.supportPopupScene, LoadSceneMode.Additive);
	}

	//<summary>
	//Loads the personalisation screen
	//</summary>
	public void OpenPersonalise() {
		if (topButtonsManager.isInit) {
			//Play sound
			SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

			//Load menu
			//Set avatar for loading saftey
			if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
			}

			PersonalisationManager.TurnOffAllEnvironments(environments);
			StartCoroutine(SolriVioUtility.LoadMenu("AvatarPersonalisation", false, false, true, false, ""));
		}
	}

	/// <summary>
	/// Hides the popup locally and then reports ORDER_RUNNING_NO_ACTION_NEEDED to the server with
	/// no success callback. Failures retry with that same state.
	/// </summary>
	public void CloseOrderStartPopup() {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        orderStartPopup.SetActive(false);
		StartCoroutine(MCP.UpdateUserOrderStartState(null, UpdateUserOrderStartStateFailed, MCP.OrderStartState.ORDER_RUNNING_NO_ACTION_NEEDED));
    }

	private void RetryUpdateUserOrderStartState(MCP.OrderStartState orderStartState, System.Action success) {
		UpdateUserOrderStartStateFailed(0, orderStartState, success);
	}

	private void UpdateUserOrderStartStateFailed(int _retryNumber, MCP.OrderStartState orderStartState, System.Action success) {
		if (_retryNumber > 3) {
			MCP.CreateErrorPopup<MCP.OrderStartState, System.Action>(new System.Action<MCP.OrderStartState, System.Action>(RetryUpdateUserOrderStartState), orderStartState, success, mainCanvas.gameObject);
		} else {
			StartCoroutine(MCP.UpdateUserOrderStartState(success, UpdateUserOrderStartStateFailed, orderStartState, _retryNumber));
		}
	}

    /// <summary>
    /// Destroys the forced popup rather than hiding it. Afterwards Unity's overloaded null check
    /// treats forceInsightPopup as null, so the later checks skip it.
    /// </summary>
    public void CloseForceInsightPopup() {
		if (forceInsightPopup != null) {
        	Destroy(forceInsightPopup);
    	}
    }

    public void OpenDebugMenu() {
        //Play sound
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        debugMenu.SetActive(true);
    }

    public void CloseDebugMenu() {
        //Play sound
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        debugMenu.SetActive(false);
    }

	public void ClosePlayServicesPopup() {
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
		playServicesPopup.SetActive(false);
	}

	/// <summary>
	/// The store link id takes the app type postfix, as the coaching link does.
	/// </summary>
	public void PlayServicesLink() {
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
		Application.OpenURL(MCP.GetAppLinkByID("playServicesStorePageURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
	}

    /// <summary>
    /// The content is rebuilt only when the popup is being opened, and the same call closes it when
    /// it is already active.
    /// </summary>
    public void ToggleNoGoalsSetPopup() {
        if (!noGoalsSetPopup.activeInHierarchy) {
            SetupGoalsPopup();
        }
        
        noGoalsSetPopup.SetActive(!noGoalsSetPopup.activeInHierarchy);
    }

    private void DismissNoGoalsSetPopup() {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        
        ToggleNoGoalsSetPopup();
    }

    /// <summary>
    /// Finds the popup's parts by child name under Background, so these lookups depend on the
    /// prefab keeping those names.
    /// </summary>
    private void SetupGoalsPopup() {
        Transform background = noGoalsSetPopup.transform.Find("Background");

        TextMeshProUGUI title = background.Find("Title").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI description = background.Find("Description").GetComponent<TextMeshProUGUI>();
        Button okButton = background.Find("NextButton").GetComponent<Button>();
        Button notNowButton = background.Find("PrevButton").GetComponent<Button>();
        Button leaveButton = background.Find("LeaveButton").GetComponent<Button>();

        TextMeshProUGUI okButtonText = okButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI notNowButtonText = notNowButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();

        title.text = MCP.Text("goals_set_popup_title01");
        
        //Get a random desription
        List<string> possibleMessages = new List<string>();
        // Keys are built for i from 0 to 9, and since i is always below 10 each gets a 0 prefix,
        // giving body00 through body09. A lookup that returns # followed by the key is skipped. If
        // no message remains, body01 is used.
        for (int i = 0; i < 10; i++) {
            string textStub = "goals_set_popup_body" + (i < 10 ? "0" + i.ToString() : i.ToString());
            string text = MCP.Text(textStub);
            if (text != "#" + textStub) {
                possibleMessages.Add(text);
            }
        }

        if (possibleMessages.Count > 0) {
            // Random.Range with int arguments excludes the upper bound, so the index ranges from 0
            // to Count - 1.
            int index = UnityEngine.Random.Range(0, possibleMessages.Count);
            description.text = possibleMessages[index];
        } else {
            description.text = MCP.Text("goals_set_popup_body01");
        }
        
        
        
        //Set up button with goals as target
        okButton.onClick.RemoveAllListeners();
        // Listeners are cleared before new ones are added because this setup runs on every
        // opening. Without clearing, each opening would stack another OpenGoals handler on the
        // button.
        okButton.onClick.AddListener(() => {
            OpenGoals();
        });

        notNowButton.onClick.RemoveAllListeners();
        notNowButton.onClick.AddListener(() => {
            DismissNoGoalsSetPopup();
        });

        // Assigns the same event object, so the Leave button fires whatever Not now fires,
        // including the dismiss handler just added.
        leaveButton.onClick = notNowButton.onClick;
        
        okButtonText.text = MCP.Text("goals_set_popup_button01");
        notNowButtonText.text = MCP.Text("goals_set_popup_button02");
    }

	public void OpenWeeklyCommitmentScreen() {
		if (topButtonsManager.isInit) {
			//Play sound
			SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

			//Load menu
			//Set avatar for loading saftey
			if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
			}

			PersonalisationManager.TurnOffAllEnvironments(environments);
			StartCoroutine(SolriVioUtility.LoadMenu("WeeklyCommitment_Screen", false, false, true, false, ""));
		}
	}

	/// <summary>
	/// Unlike the other navigation handlers, this one loads the menu without hiding the avatar or
	/// turning off the environments.
	/// </summary>
	public void OpenDebugAvatarPersonalisationScene() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

		//Load menu
		StartCoroutine(SolriVioUtility.LoadMenu("DebugAvatarPersonalisation", false, false, true, false, ""));
	}

	private void RetryUpdateMemberProfile(int updateDebugDays, System.Action success) {
		UpdateMemberProfileFailed(0, updateDebugDays, success);
	}

	/// <summary>
	/// The updateDebugDays value is passed to UpdateMemberProfile on every retry and restored by
	/// the popup retry.
	/// </summary>
	private void UpdateMemberProfileFailed(int _retryNumber, int updateDebugDays, System.Action success) {
		if (_retryNumber > 3) {
			MCP.CreateErrorPopup<int, System.Action>(new System.Action<int, System.Action>(RetryUpdateMemberProfile), updateDebugDays, success, mainCanvas.gameObject);
		} else {
			StartCoroutine(MCP.UpdateMemberProfile(success, UpdateMemberProfileFailed, _retryNumber, updateDebugDays));
		}
	}

	//<summary>
	//Test Method To Test Environment Changing
	//</summary>
	public void DebugMoveToNextEnvironment() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

		// Cycles the environment index 0, 1, 2 and then back to 0.
		if (environmentIndex == 2) {
			environmentIndex = 0;
		} else {
			environmentIndex++;
		}

		PersonalisationManager.ActivateNeededEnvironment(environments, MCP.appPersonalisationData, environmentIndex);
	}

	//<summary>
	//Test Method To Test Hair Change
	//</summary>
	public void DebugChangeHairStyle() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
      
		//Move forward list no edge cases
		foreach (MCP.AvatarPersonalisationSettingsData avatarPersonalisationSettingsData in MCP.appPersonalisationData.avatarPersonalisation) {
			if(avatarPersonalisationSettingsData.targetArea == MCP.AvatarPersonalisationTargetArea.HAIR) {
				// Hair styles cycle from 0 to 5, and the style after 5 is 0.
				if (avatarPersonalisationSettingsData.style == 5) {
					avatarPersonalisationSettingsData.style = 0;
				} else {
					avatarPersonalisationSettingsData.style += 1;
				}
			}
		}

		ChangeDebugHairStyleText();
		PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);
	}

	//<summary>
	//Change Debug Hair Style Text
	//</summary>
	private void ChangeDebugHairStyleText() {
		debugHairStyleText.text = "Current: " + PersonalisationManager.GetStyleWithTargetArea (MCP.appPersonalisationData, MCP.AvatarPersonalisationTargetArea.HAIR);
	}

	//<summary>
	//Test Method To Test Top Change
	//</summary>
	public void DebugChangeTopStyle() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
      
		//Move forward list no edge cases
		foreach (MCP.AvatarPersonalisationSettingsData avatarPersonalisationSettingsData in MCP.appPersonalisationData.avatarPersonalisation) {
			if (avatarPersonalisationSettingsData.targetArea == MCP.AvatarPersonalisationTargetArea.TOP) {
				// Top styles cycle from 0 to 2, and the style after 2 is 0.
				if (avatarPersonalisationSettingsData.style == 2) {
					avatarPersonalisationSettingsData.style = 0;
				} else {
					avatarPersonalisationSettingsData.style += 1;
				}
			}
		}
      
		ChangeDebugTopStyleText();
		PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);
	}

	//<summary>
	//Change Debug Top Style Text
	//</summary>
	private void ChangeDebugTopStyleText() {
		debugTopStyleText.text = "Current: " + PersonalisationManager.GetStyleWithTargetArea (MCP.appPersonalisationData, MCP.AvatarPersonalisationTargetArea.TOP);
	}

	//<summary>
	//Test Method To Test Bottoms Change
	//</summary>
	public void DebugChangeBottomsStyle() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
      
		//Move forward list no edge cases
		foreach (MCP.AvatarPersonalisationSettingsData avatarPersonalisationSettingsData in MCP.appPersonalisationData.avatarPersonalisation) {
			if (avatarPersonalisationSettingsData.targetArea == MCP.AvatarPersonalisationTargetArea.BOTTOMS) {
				// Bottoms styles cycle from 0 to 2, and the style after 2 is 0.
				if (avatarPersonalisationSettingsData.style == 2) {
					avatarPersonalisationSettingsData.style = 0;
				} else {
					avatarPersonalisationSettingsData.style += 1;
				}
			}
		}
      
		ChangeDebugBottomsStyleText();
		PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);
	}

	//<summary>
	//Change Debug Bottoms Style Text
	//</summary>
	private void ChangeDebugBottomsStyleText() {
		debugBottomsStyleText.text = "Current: " + PersonalisationManager.GetStyleWithTargetArea (MCP.appPersonalisationData, MCP.AvatarPersonalisationTargetArea.BOTTOMS);
	}

	//<summary>
	//Toggle Gender Setting
	//</summary>
	public void DebugChangeGender() {
		//Play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

		StartCoroutine(DebugChangeGenderProcess());
	}

	/// <summary>
	/// Flips the gender style between 0 and 1, with any non-zero value becoming 0, and switches to
	/// the matching avatar. It then waits on ShowAvatar, which polls until the new avatar is ready
	/// and reapplies the environment, colours and position.
	/// </summary>
	private IEnumerator DebugChangeGenderProcess() {
		//Move forward list no edge cases
		foreach (MCP.AvatarPersonalisationSettingsData avatarPersonalisationSettingsData in MCP.appPersonalisationData.avatarPersonalisation) {
			if (avatarPersonalisationSettingsData.targetArea == MCP.AvatarPersonalisationTargetArea.GENDER) {
				avatarPersonalisationSettingsData.style = (avatarPersonalisationSettingsData.style == 0) ? 1 : 0;
			}
		}

		//Change current avatar
		AvatarController.Instance.ChangeAvatar(PersonalisationManager.GetNeededAvatarIndexForPersonalisationData(MCP.appPersonalisationData));

		yield return StartCoroutine(ShowAvatar());
	}

	public void OpenEULADisclaimerDebug() {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

		//Load menu
		//Set avatar for loading saftey
		if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0) {
			AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
		}

		PersonalisationManager.TurnOffAllEnvironments(environments);
		StartCoroutine(SolriVioUtility.LoadMenu("EULA_Screen", false, false, true, false, ""));
    }
}
