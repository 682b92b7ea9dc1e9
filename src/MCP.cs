using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using System.Net.Mail;
using Assets.Scripts;
using Assets.Scripts.Server;
using UnityEngine.Networking;
using UnityEngine.UI;
using static ExerciseRatingHurt;
using Application = UnityEngine.Application;
using static SelfAssessment;
using SelfAssessment = Assets.Scripts.Insight.SelfAssessments;
using static DebugInfoOverlay;
using ExercisePlayer;
using static MCP;
using static Assets.Scripts.Insight.DebugInformation;
using Scripts;
using Assets.Scripts.Courses;
using TMPro;
using Assets.Scripts.Tutorial;

//methods for managing all server connections, requests and responses

public partial class MCP : MonoBehaviour
{
    public static int originalWidth;         // original horizontal resolution
    public static int originalHeight;        // original vertical resolution
 
    /// <summary>
    /// This is the version of cortex due to this state node. It is shown to the client side when the login screen is displayed currently (2021-08) and is updated in all the projects in the platform at various dates, usually approximately once a month.
    /// </summary>
    public static string cortexVersion; 

    /// <summary>
    /// Bananamode used for bug fixing
    /// </summary>
    public const bool bananaMode = false;

    /// <summary>
    /// Used for bug-fixing to limit the
    /// frame-rate of the app for Unity.
    /// </summary>
    /// <remarks>
    /// Don't alter this value on your local.
    /// </remarks>
    public const bool runAtLowFrameRate = false;   //used for bug fixing

    /// <summary>
    /// The debugCortexVersion is the version of Cortex that can be set by whatever state node needs it. 
    /// It determines which version of Cortex the site connects to in all server requests. 
    /// This is the version of Cortex due to this state node. It is shown to the client side when the login screen is displayed currently (2021-08) and is updated 
    /// in all the projects in the platform at various dates, usually approximately once a month.
    /// </summary>
    public static string debugCortexVersion;

    /// <summary>
    /// Static instance of this class. Singleton pattern.
    /// </summary>
    public static MCP Instance;

    /// <summary>
    /// Used to findout if the user has logged in or not
    /// </summary>
    public static bool loginSuccess;


    //global user vars - Email
    public static UserInfo userInfo;
    public static UserAccountTypeInfo accountTypeInfo;
    public static System.DateTime lastInsightDueDate;

    public static GameObject errorPopupPrefab;
    public static GameObject universalErrorPopupPrefab;
    public static GameObject errorPopupParent;
    public static NewsFeedManager newsFeedManager;

    // Exercise level requirements that comes from server
    public static ExercisePickerActivities exerciseLevels;

    // The server healthprofile datas 
    public static List<QuestionData> serverQuestionData;
    public static Dictionary<string, int> previousSelfAssessmentResults;

    // the received oblavan messages from the GetOblavanPendingNotifications
    public static List<OblavanMessage> oblavanNotifications;

    public static OfflineTransmissionLog offlineTransmissionLog;

    public static InsightState insightState;

    public static ActivityData activityData; // Static Class Objects - urls to icons, days on, feedback vars, completed from server
    public static AppLinksData appLinksData;

    // Goals Panel Vars
    public static List<Goal> goals;

    public static ExperienceData experienceData;
    public static ExperienceRewardData experienceRewardData;

    public static List<BadgeProcessingData> badgeProcessingData;
    public static List<Badge> badgeCollection;

    public static List<Reminder> remindersData;

    // Self assessment comparison Data
    // The purpose of the selfAssessmentComparisons is to understand the previous way the data was collected, and how it compares to the new way
    public static OverviewResults overviewResults;
    public static SubcategoryResults subcategoryResults;
    public static AdditionalRawResultsData additionalRawResultsData;
    public static SelfAssessmentComparisonResults selfAssessmentComparisonResults;
    public static RatingHurtStrikesInfo ratingHurtStrikesInfo;

    // HS done assessment missed and state saved

    // Used to leave the SA if completed - to prevent drop out if nextFivedone or the experience is not available - then tell the user to quit the app
    public static InsightSanityAssessmentNumberData insightSanityAssessmentNumberData;
    public static MissedInsightCheckData missedInsightCheckData;      //Used mainly for Debug when test account needs to skip, but is done by anyone coming too early into the SA

    // Personalisation PHP Vars
    public static AppPersonalisationData appPersonalisationData;

    public static List<AppDashboardNotificationData> appDashboardNotificationData;

    public static AppEULADisclaimerData appEULADisclaimerData;

    /// <summary>
    /// This initializes all the URLs to the SERVER
    /// </summary>
    private static void SetUpServerConnections(string setCortexVersion)
    {
        // The version is stored before it is used, so a later SetToAppBuild call can rebuild every
        // address with the same version. For example, a site URL ending in "/" and version
        // 1.0.0.10.6 give a server URL of siteURL + "cortex/1.0.0.10.6/".
        debugCortexVersion = setCortexVersion;
        serverURL = siteURL + "cortex/" + setCortexVersion + "/";

        //Sends an email to someone who has been invited to join the platform
        inviteEmailURL = serverURL + "Messages/SendInvitationEmail.php";

        //Sends what the user rated the exercise to the server
        submitActivityRatingURL = serverURL + "Activity/SubmitActivityRating.php";

        // geting the schedule
        getActivityDataURL = serverURL + "Activity/GetActivityData.php";

        callExercisePickerURL = serverURL + @"Activity/ExercisePicker/ExercisePicker.php";
        getActivityScheduleURL = serverURL + "Activity/GetActivitySchedule.php";

        //Collects why someone may have rated an exercise below 3
        getRatingHurtStrikesInfoURL = serverURL + "Activity/RatingHurtStrikes/GetRatingHurtStrikesInfo.php";
        updateRatingHurtStrikesInfoURL = serverURL + "Activity/RatingHurtStrikes/UpdateRatingHurtStrikesInfo.php";
        addNewRatingHurtStrikesRowAfterRestartURL = serverURL + "Activity/RatingHurtStrikes/AddNewRatingHurtStrikesRowAfterRestart.php";

        //Checks if a users's log in details are present in the db, if it is, log them in and save their details to class variables
        checkLoginURL = serverURL + "checkLogin_MelnetraEncryption.php";

        //Checks the version of the app
        checkVersionURL = serverURL + "checkUpdateVersion.php";

        //Updates the resilience, love and power level of a user
        updateMemberProfileURL = serverURL + "MemberProfile/UpdateMemberProfile.php";

        //Updates the reliance mode of a user
        updateEquipmentModeURL = serverURL + "MemberProfile/UpdateEquipmentMode.php";
        
        //Gets the resilience, love and power level and email address of a user if we are not logging them in
        memberProfileURL = serverURL + "MemberProfile/GetMemberProfile_MelnetraEncryption.php";

        //Gets the exercise level requirements needed for players
        getActivityLevelsURL = serverURL + "Activity/GetActivityLevels.php";

        //Gets the number of current day based on the prescription algorithm
        getCurrentOblavanDayURL = serverURL + "CourseData/GetCurrentOblavanDayNew.php";

        //Updates the streak of the user
        updateMemberStreakURL = serverURL + "MemberProfile/UpdateMemberStreak.php";

        //Update current insight state for insights that are still to be completed
        updateCurrentInsightStateURL = serverURL + "Insight/UpdateCurrentInsightState.php";

        //Updates the insight number of user
        updateInsightNumberURL = serverURL + "MemberProfile/UpdateInsightNumber.php";

        //Updates the last exercise day of user
        updateLastExerciseDayURL = serverURL + "MemberProfile/UpdateLastExerciseDay.php";

        // Get the current ExtensionLevelThreshold for the last insight corrosponding to the current day
        getExtensionLevelThresholdURL = serverURL + "CourseData/GetExtensionLevelThreshold.php";

        //Get current day expiry data time, current extension level, if of extension will occur and the course expiry date
        getDaysOnCourseURL = serverURL + "CourseData/GetDaysOnCourse.php";

        //Get course info
        getCourseInfoURL = serverURL + "CourseData/GetCourseInfo.php";

        //Update first time login user for course to next course
        updateNextCourseURL = serverURL + "CourseData/UpdateNextCourse.php";

        // Set the start date of the users next course on server and return the date
        startNextCourseURL = serverURL + "CourseData/StartNextCourse.php";

        // Get the GetUserOrderStartState for user
        getUserOrderStartStateURL = serverURL + "CourseData/GetUserOrderStartState.php";

        // Update the GetUserOrderStartState for user
        updateUserOrderStartStateURL = serverURL + "CourseData/UpdateUserOrderStartState.php";

        // Get Account type Info
        getAccountTypeInfoURL = serverURL + "CourseData/GetAccountTypeInfo.php";

        //Gets the resilience, love and power level change after an exercise
        getExperienceAwardedURL = serverURL + "MemberProfile/GetExperienceAwarded.php";

        //Gets the overall resilience, love and power data for the user once they exercise
        getExperienceDataURL = serverURL + "MemberProfile/GetExperienceData.php";

        //Determines if the user is a tester
        isExerciseTesterURL = serverURL + "MemberProfile/IsExerciseTester.php";

        //Handles the matters when the user closes the app
        updateLastLoginURL = serverURL + "MemberProfile/FinishLogin.php";

        //Checks if a user has agreed to the EULA or not and saves the result
        eulaURL = serverURL + "EULA/eulaAgreed.php";

        //Checks if a user has agreed to the disclaimer or not and saves the result
        disclaimerURL = serverURL + "EULA/disclaimerAgreed.php";
        getEULADisclaimerDataURL = serverURL + "EULA/GetEULADisclaimerData.php";
        
        //Sends a log email when the user quits the app
        sendLogEmailURL = serverURL + "Messages/SendLogEmail.php";

        getCurrentInsightStateURL = serverURL + "Insight/GetCurrentInsightState.php";

        deleteCurrentInsightStateURL = serverURL + "Insight/DeleteCurrentInsightState.php";

        missedInsightCheckURL = serverURL + "Insight/MissedInsightCheck.php";

        getDaysSinceLastInsightURL = serverURL + "Insight/GetDaysSinceLastInsight.php";

        getInsightAssessmentSanityNumberURL = serverURL + "Insight/GetInsightAssessmentSanityNumber.php";

        collectSAQuestionsURL = serverURL +  "Insight/CollectSAQuestions.php";

        //Gets the last time and previous results of the SA
        getPreviousSelfAssessmentResultsURL = serverURL + "Insight/GetPreviousSelfAssessmentResults.php";

        //Gets the list of oblavan notifications
        getNotificationsURL = serverURL + "Notifications/GetNotifications.php";

        //Trips a notification
        tripNotificationURL = serverURL + "Notifications/TripNotification.php";

        //Gets the commitment data for the week
        getCommitmentFromServerURL = serverURL + "Activity/get-commitment-data.php";

        //Gets the progress data for the plaform - the number of children in the state nodes. This list should be checked in Cortex.
        getProgressFromServerURL = serverURL + "Activity/get-progress-data.php";

        //Gets the number of days until they receive their next insight. If the days remaining is less than 5, they need to fill in the SA thus enabling SANITY test to take place for HS 
        getDaysToInsightFromServerURL = serverURL + "Activity/get-daystoinsight-data.php";

        //Checks if the user has done the insight or not
        hasUserDoneReadingAssessmentURL = serverURL + "Insight/HasUserDoneReadingAssessment.php";

        //Get Current Streak
        getCurrentStreakURL = serverURL + "Activity/GetCurrentStreak.php";

        //Get Days done for a Timeframe
        getDaysDoneInTimeFrameURL = serverURL + "Activity/GetDaysDoneInTimeframe.php";

        areOblavanBoostsActiveURL = serverURL + "Activity/AreOblavanBoostsActive.php";
        updateSeenOblavanBoostURL = serverURL + "Activity/UpdateSeenOblavanBoost.php";


        getServerMessageURL = serverURL + "Notifications/GetServerMessage.php";

        getAppLinksURL = serverURL + "Links/GetAppLinks.php";

        //Get Weekly Commitment Data for Progress Scene
        getWeeklyCommitmentDataURL = serverURL + "Activity/GetWeeklyCommitmentData.php";


        getBadgesProcessingDataURL = serverURL + "Badges/GetBadgeProcessingData.php";
        getBadgesCollectionURL = serverURL + "Badges/GetBadgeCollection.php";
        updateBadgesCollectionURL = serverURL + "Badges/UpdateBadgeCollection.php";
        updateBadgesViewedURL = serverURL + "Badges/UpdateBadgesViewed.php";

        getRemindersDataURL = serverURL + "Notifications/GetRemindersData.php";
        updateRemindersDataURL = serverURL + "Notifications/UpdateRemindersData.php";
        cancelReminderNotificationsURL = serverURL + "Notifications/OneSignal/CancelReminderNotifications.php";
        rescheduleReminderURL = serverURL + "Notifications/OneSignal/RescheduleReminder.php";

        refreshHasPaidURL = serverURL + "MemberProfile/RefreshHasPaid.php";

        sendFacebookEmailURL = serverURL + "Messages/SendFacebookEmail.php";

        addXPURL = serverURL + "MemberProfile/AddXP.php";

        getGoalCategoriesURL = serverURL + "Goals/GetGoalCategories.php";
        addGoalURL = serverURL + "Goals/AddGoal.php";
        getGoalsURL = serverURL + "Goals/GetGoals.php";
        updateGoalURL = serverURL + "Goals/UpdateGoal.php";

        getOverviewResultsURL = serverURL + "Insight/Results_Collectors/GetOverviewResults.php";
        getSubCategoryResultsURL = serverURL + "Insight/Results_Collectors/GetSubcategoryResults.php";
        getAdditionalRawResultsDataURL = serverURL + "Insight/Results_Collectors/GetAdditionalRawResultsData.php";
        getSelfAssessmentComparisonDataURL = serverURL + "Insight/Results_Collectors/GetSelfAssessmentComparisonResults.php";

        getAppPersonalisationDataURL = serverURL + "Personalise/GetAppPersonalisationData.php";
        updateAppPersonalisationDataURL = serverURL + "Personalise/UpdateAppPersonalisationData.php";

        getAppDashboardNotificationsDataURL = serverURL + "NewsFeed/GetAppDashboardNotificationData.php";
        updateAppDashboardNotificationURL = serverURL + "NewsFeed/UpdateAppDashboardNotification.php";
    }

    //Standard method used by Unity that is called when something is written to the console log
    public static void WriteLogEntry(string text, string stacktrace, UnityEngine.LogType type)
    {
        //Using string because no public access but it's on the error stream! hack!
        if (text.Contains("When used with builtin render pipeline, Postprocessing package expects to be used on a fullscreen Camera."))
            return;

        // Only errors and exceptions reach the log file. Warnings and normal log messages are
        // dropped.
        if (type is UnityEngine.LogType.Error or UnityEngine.LogType.Exception)
        {
            WriteToLogFile(text + Environment.NewLine + stacktrace);
        }
    }
    
    /// <summary>
    /// Keeps the current cortex version and changes only the server. Passing true also reloads the
    /// text resources for the new server.
    /// </summary>
    public static void SetToAppBuild(AppBuild appBuildToBeSet, bool setAfterInitialSetup = false)
    {
        appBuild = appBuildToBeSet;
        ConfigureCurrentBuildSetting(debugCortexVersion, setAfterInitialSetup);
    }
    /// <summary>
    /// Instance is set here and the build config is applied in Awake. Other scripts' Start methods
    /// can then rely on the server URLs already being set.
    /// </summary>
    void Awake()
    {   
        Instance = this;

        // This must match the cortexNumber sent in every request form, which is written out
        // separately in GetOblavanMultipartFormSection.
        debugCortexVersion = "1.0.0.10.6";                 
        ConfigureCurrentBuildSetting(debugCortexVersion);

        PlayerPrefsManager.FirstInstallAndroidNotificationPromptProcess();
    }

    public static void RemoveAppEventSystem()
    {
        Destroy(GameObject.Find("AppEventSystem"));
    }

    /// <summary>
    /// Used for mac Builds as the window being beyond the screen doesn't make the window
    /// look at it's best.
    /// </summary>
    /// <param name="currentDesktopScreenResolution"></param>
    /// <param name="factor"></param>
    /// <returns></returns>
    static Vector2 GetScreenSizeWithFactor(Vector2 currentDesktopScreenResolution, float factor, ScreenOrientation screenOrientation)
	{
        // The first pass uses the bare 16x9 ratio, not a multiple of 5. After that, every size is
        // a multiple of 5 times the ratio.
        Vector2 orientation = screenOrientation==ScreenOrientation.Portrait ? new Vector2(9, 16) : new Vector2(16, 9);
        int resChange = 1;
        // Only Portrait compares heights and only LandscapeLeft compares widths. Every caller in
        // this file passes LandscapeLeft.
        while ((screenOrientation == ScreenOrientation.Portrait && orientation.y < currentDesktopScreenResolution.y * factor)
            || (screenOrientation == ScreenOrientation.LandscapeLeft && orientation.x < currentDesktopScreenResolution.x * factor))
		{
            resChange++;
            orientation = screenOrientation == ScreenOrientation.Portrait
                            ? new Vector2(9 * resChange * 5, 16 * resChange * 5)
                            : new Vector2(16 * resChange * 5, 9 * resChange * 5);
        }
        // The loop exits on the first size at or above the target, so stepping back one keeps the
        // window inside the desktop.
        resChange--;
        orientation = screenOrientation == ScreenOrientation.Portrait
                        ? new Vector2(9 * resChange * 5, 16 * resChange * 5)
                        : new Vector2(16 * resChange * 5, 9 * resChange * 5);
        Log("GetScreenSizeWithFactor - Current Desktop Screen Resolution: " + currentDesktopScreenResolution.ToString() 
            + ", Factor: " + factor.ToString() 
            + ", New Window Size: " + orientation);


        return orientation;
	}

	/// <summary>
	/// Gets the current desktop resolution
	/// </summary>
	/// <returns></returns>
	static Vector2 GetCurrentDesktopScreenResolution()
	{
        Vector2 currentDesktopScreenResolution = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
        return currentDesktopScreenResolution;
    }

    /// <summary>
    /// Gets the desktop window size for the selected toggle state. Fullscreen uses the
    /// desktop resolution (reduced by a factor on mac), the other states use a
    /// smaller portion of the desktop resolution.
    /// </summary>
    /// <param name="toggleState"></param>
    /// <param name="currentDesktopScreenResolution"></param>
    /// <returns></returns>
    public static Vector2 GetWindowSize(Settings_Screen.ToggleState toggleState, Vector2 currentDesktopScreenResolution)
    {
        Vector2 windowSize;
        switch (toggleState)
        {
            case Settings_Screen.ToggleState.FULLSCREEN:
                // On mac, fullscreen uses a 0.95 factor window instead of the full desktop size.
                // The other states use 0.85, 0.7 (the default, which includes MEDIUM) and 0.55.
                windowSize = BuildID.IsMacOSBuild()
                                ? GetScreenSizeWithFactor(currentDesktopScreenResolution, 0.95f, ScreenOrientation.LandscapeLeft)
                                : currentDesktopScreenResolution;
                break;
            case Settings_Screen.ToggleState.LARGE:
                windowSize = GetScreenSizeWithFactor(currentDesktopScreenResolution, 0.85f, ScreenOrientation.LandscapeLeft);
                break;
            case Settings_Screen.ToggleState.SMALL:
                windowSize = GetScreenSizeWithFactor(currentDesktopScreenResolution, 0.55f, ScreenOrientation.LandscapeLeft);
                break;
            default:
                windowSize = GetScreenSizeWithFactor(currentDesktopScreenResolution, 0.7f, ScreenOrientation.LandscapeLeft);
                break;
        }
        return windowSize;
    }

    /// <summary>
    /// This changes the size of the desktop window depending on the selected resolution option.
    /// The window sizes are whole multiples of 16x9 * 5, so that they don't deviate much
    /// from the native desktop resolution. 
    /// The resizing still works on higher and lower resolution desktops as we do
    /// the width and height calculation manually.
    /// 
    /// Special note: On mac pre-fullscreen mode causes an issue when switching apps, 
    /// seemingly there is no way to switch apps when in fullscreen, look into whether it can be fixed.
    /// The current Fullscreen implementation is not perfect due to this.
    /// 
    /// </summary>
    /// <param name="toggleState"></param>

    public static void ChangeDesktopWindow(Settings_Screen.ToggleState toggleState)
    {
        Vector2 currentDesktopScreenResolution = GetCurrentDesktopScreenResolution();
        
        Log("Current Desktop R: " + currentDesktopScreenResolution.x + "x" + currentDesktopScreenResolution.y);
        DebugInfoOverlay.AddNetworkText("Current Desktop R: " + currentDesktopScreenResolution.x + "x" + currentDesktopScreenResolution.y);
        // Gets the window size. If toggle state is fullscreen, this window resolution will
        // be the current desktop resolution, on mac with a factor applied
        // If it's small, medium or large, it will be a smaller portion of the desktop resolution multiplied by a factor.
        Vector2 desktopWindowSize = GetWindowSize(toggleState, currentDesktopScreenResolution);
           
        switch (toggleState)
        {
            case Settings_Screen.ToggleState.LARGE:
            case Settings_Screen.ToggleState.MEDIUM:
            case Settings_Screen.ToggleState.SMALL:
                Log($"{nameof(ChangeDesktopWindow)}: {(int)desktopWindowSize.x}x{(int)desktopWindowSize.y}");
                DebugInfoOverlay.AddNetworkText($"{nameof(ChangeDesktopWindow)}: {(int)desktopWindowSize.x}x{(int)desktopWindowSize.y}");
                // Windowed mode is set before SetResolution, so the new size applies to a window
                // rather than a fullscreen surface.
                Screen.fullScreenMode = FullScreenMode.Windowed;

                //Used to switch out of fullscreen when running a windows build as it is the only way for it to switch out of it.
                if (BuildID.IsWindowsBuild())
                    Screen.fullScreen = false;

                Screen.SetResolution((int)desktopWindowSize.x, (int)desktopWindowSize.y, false);
                break;
            case Settings_Screen.ToggleState.FULLSCREEN:
                Log($"{nameof(ChangeDesktopWindow)}: {(int)desktopWindowSize.x}x{(int)desktopWindowSize.y}");
                DebugInfoOverlay.AddNetworkText($"{nameof(ChangeDesktopWindow)}: {(int)desktopWindowSize.x}x{(int)desktopWindowSize.y}");
                if (BuildID.IsWindowsBuild())
                {
                    Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                    Screen.fullScreen = true;
                    Screen.SetResolution((int)desktopWindowSize.x, (int)desktopWindowSize.y, true);
                }
                else
                {
                    // Outside Windows, fullscreen is shown as a large window sized by
                    // GetWindowSize, not as true fullscreen.
                    Screen.fullScreenMode = FullScreenMode.Windowed;
                    Screen.fullScreen = false;

                    // Set Resolution to false here because it causes some issues with the window.
                    Screen.SetResolution((int)desktopWindowSize.x, (int)desktopWindowSize.y, false);
                }
                break;
        }

        // The toggle state is stored as its enum integer, so reordering
        // Settings_Screen.ToggleState would change what saved settings mean.
        PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.DESKTOP_WINDOW_SIZE), (int)toggleState);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// This changes the quality settings of the desktop window - based on the option given
    /// the resolution level is between 0 and 3, where 0 is the highest quality and based on
    /// the size of the desktop resolution and 3 is the lowest quality. For all other levels
    /// the the width and height is calculated based on a a percentage of the original size,
    /// which is based on the desktop resolution.
    /// 
    /// </summary>
    /// <param name="level"></param>
    public static void SetResolutionLevel(int level, bool savePlayerPrefs = true)
    {
        DebugInfoOverlay.AddNetworkText("SetResolutionLevel: Original: " + originalWidth + "x" + originalHeight);
        Log("SetResolutionLevel: Original: " + originalWidth + "x" + originalHeight);

        //Temporary variables
        int width = 1024;
        int height = 576;
        
        // base Resolution of landscape is vanilla Unity initial values at time of development douplicated also set to recommended portrait

        if (level == 0)
        {
            // Width takes the larger and height the smaller original edge, so the size is
            // landscape whichever way the originals were stored. For example, 1920x1080 gives
            // 1632x918 at level 1, 1152x648 at level 2 and 864x486 at level 3.
            width = Mathf.Max(originalWidth, originalHeight);
            height = Mathf.Min(originalWidth, originalHeight);
        }
        else if (level == 1)
        {
            width = (int)(Mathf.Max(originalWidth, originalHeight) * 0.85f);
            height = (int)(Mathf.Min(originalWidth, originalHeight) * 0.85f);
        }
        else if (level == 3)
        {
            width = (int)(Mathf.Max(originalWidth, originalHeight) * 0.45f);
            height = (int)(Mathf.Min(originalWidth, originalHeight) * 0.45f);
        }
        else
        { 
            width = (int)(Mathf.Max(originalWidth, originalHeight) * 0.6f);
            height = (int)(Mathf.Min(originalWidth, originalHeight) * 0.6f);
        }

        // On devices held in portrait the edges are swapped, so the resolution matches the
        // orientation. The editor keeps landscape.
        if (!Application.isEditor)
		{
            if(Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			{
                int temp = height;
                height = width;
                width = temp;
            }
        }

        DebugInfoOverlay.AddNetworkText("Setting resolution level: " + level + " - Resolution Chosen: " + width + ", " + height);

        Log("Setting resolution level: " + level + " - Resolution Chosen: " + width + ", " + height);
		// The resolution is always applied in fullscreen, whatever the current window mode.
		Screen.SetResolution(width, height, true);

        // The level is saved only when asked, so it can be applied without overwriting the stored
        // setting.
        if (savePlayerPrefs)
        {
            PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.RESOLUTION_LEVEL), level);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Sets up the cortex server config based on the state of the client e.g. debug, staging, production
    /// Please note that the ultimate base for this is the cortex version, which is set by thelatest
    /// state node in. 
    /// 
    /// BE CAREFUL IF USING THIS PURPOSELY - as it can lead to a race condition where if client is reloaded, 
    /// it could make cortex use an incorrect state node. Proceed with caution, or be completely certain that the 
    /// cortex version won't be changed in any respect at runtime.
    /// </summary>
    /// <param name="setAfterInitialSetup">Bool to state whether a switch in the servers is beinging made at runtime.</param>
    private static void ConfigureCurrentBuildSetting(string cortexVersionToAdd, bool setAfterInitialSetup = false)
    {
        // siteURL and portalSiteURL must be set before SetUpServerConnections runs, because every
        // request address is built from siteURL. Production is only treated as debug in the
        // exercise viewer build or in the editor.
        switch (appBuild)
        {
            case AppBuild.Debug:
                isDebug = true;
                siteURL = debugServer;      
                portalSiteURL = debugPortal;
                break;
            case AppBuild.Staging:
                isDebug = true;
                siteURL = stagingServer;
                portalSiteURL = stagingPortal;
                break;
            case AppBuild.Production:
                isDebug = BuildID.IsExerciseViewerBuild() || Application.isEditor;
                siteURL = productionServer;   
                portalSiteURL = productionPortal;
                break;
        }

        SetUpServerConnections(cortexVersionToAdd);

        // When the server is switched at runtime, text resources are marked unloaded and fetched
        // again from the new server. Once they are loaded, LoadTextResourcesDone fetches the app
        // links. The server message is only refreshed if its object is in the scene.
        if (setAfterInitialSetup)
        {
            textResourcesLoaded = false;
            textLoaded = false;
            string tempID = SolriVioUtility.GenerateUniqueID();
            SolriVioUtility.RunGlobalCoroutine("LoadTextResources", tempID, LoadTextResources(null, LoadTextResourcesDone, SolriVioUtility.GetLocalizationFilePath(), true, tempID));
            if(GameObject.Find("ServerMessage") != null)
                GameObject.Find("ServerMessage").GetComponent<ServerMessage>().SetServerMessageText();
        }

        // Marks the build config as applied. Awake runs this before Start, so serverURL is already
        // set when Start logs it.
        setBuildConfig = true;
        Log("ConfigureCurrentBuildSetting: " + siteURL + ", " + portalSiteURL);
    }

    /// <summary>
    /// Runs only after the text resources have reloaded, so the app links are fetched from the
    /// newly selected server. It is called with no callbacks and a retry count of 0.
    /// </summary>
    private static void LoadTextResourcesDone()
	{
        //Gather app links
        string tempID = SolriVioUtility.GenerateUniqueID();
        SolriVioUtility.RunGlobalCoroutine("GetAppLinks", tempID, GetAppLinks(null, null, 0, tempID));
    }

    /// <summary>
    /// This method gets the current build config
    /// </summary>
    /// <returns></returns>
    public static AppBuild GetAppBuild()
    {
        return appBuild;
    }

    void Update()
    {
        //Used to take screenshots for reference
        if (isDebug && BuildID.IsUnityEditor() && Input.GetKeyDown(KeyCode.F12))
        {
            // Each name includes a unique ID, so screenshots never overwrite one another.
            // Screenshots are only taken in the editor with debug on.
            ScreenCapture.CaptureScreenshot("Screenshot" + screenshotNumber + "-" + Screen.width + "x" + Screen.height + "-" + SolriVioUtility.GenerateUniqueID() + ".jpg");
            screenshotNumber++;
        }

        // Process notification from onesignal
        if (OneSignalManager.Instance != null)
        {
            // Runs once per frame while the OneSignal manager exists.
            OneSignalManager.instance.UpdateProcess();
        }
    }

	void Start()
	{
        // The log path is set before subscribing to log messages, so the first error has a file to
        // write to.
        logpath = Application.persistentDataPath + "/Log.txt";

        Application.logMessageReceived += WriteLogEntry;

        Application.runInBackground = true;

        //faster for the pixel IMO
        if(BuildID.IsMobileBuild())
        {
            // Mobile builds run at 60 fps and accept only one touch at a time.
            Application.targetFrameRate = 60;
            Input.multiTouchEnabled = false;
        }

        // LoadAsync is read straight away, so the asset is only there if loading has already
        // finished.
        errorPopupPrefab = (GameObject)Resources.LoadAsync("Prefabs/GUI Elements/ErrorPopup").asset;
        newsFeedManager = GetComponent<NewsFeedManager>();

        List<string> logItems = new List<string>()
            {
                "#################### APP STARTED #############################",
                "LOGPATH IS: " + logpath,
                "Launching Oblavan Performance: Server URL = " + serverURL,
                "Device Date Time: " + DateNow().ToString("yyyy-MM-dd HH:mm:ss"),
                "UTC 0 Date Time: = " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                "Unity Version: " + Application.unityVersion,
                "Application Version: 1.49.002",
                "System Info: " + SystemInfo.deviceType + ", " + SystemInfo.deviceModel + ", " + SystemInfo.operatingSystem + ", " + SystemInfo.graphicsDeviceName,
                "System Language: " + Application.systemLanguage,
                "Audio Sample Rate: " + AudioSettings.outputSampleRate,
            };
        Log(logItems);
        
        // ios transmission log for request error tracking
        if (BuildID.IsIOSBuild())
        {
            // On iOS a transmission log is kept in persistent data. If the file is missing, it is
            // created at once with an empty list and hasTransmitted false. This means later reads
            // always find a JSON object.
            if (File.Exists(Application.persistentDataPath + "/TransmissionLog.txt"))
            {
                offlineTransmissionLog = JsonMapper.ToObject<OfflineTransmissionLog>(ReadFile(Application.persistentDataPath, "TransmissionLog.txt"));
                Log("Found iOS transmission log found at " + Application.persistentDataPath);
            }
            else
            {
                CreateFile(Application.persistentDataPath, "TransmissionLog.txt");
                offlineTransmissionLog = new OfflineTransmissionLog() { transmissionLog = new List<TransmissionLogURLEntry>(), hasTransmitted = false };
                Log("iOS transmission log not found, creating at " + Application.persistentDataPath + "/TransmissionLog.txt");
                WriteFile(Application.persistentDataPath, "TransmissionLog.txt", JsonMapper.ToJson(offlineTransmissionLog));
            }
        }
	}

    public static void SetToRunAtLowFrameRate(bool _enable = true)
    {
        if (_enable)
        {
            // vSync is turned off so that targetFrameRate takes effect. Turning it back on returns
            // to 60 fps with vSync.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 10;
        }
        else
        {
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = 60;
        }
    }

	#region SERVER CONNECTIONS
	#region ### SERVER_CONNECTION ###

	/// <summary>
	/// Every call builds a new form with a fresh request GUID. The user guid and username are left
	/// out when userInfo is null or their values are empty, as they are before login.
	/// </summary>
	public static List<IMultipartFormSection> GetOblavanMultipartFormSection()
	{
		List<IMultipartFormSection> formData = new List<IMultipartFormSection>();

		formData.Add(new MultipartFormDataSection("cereCortexRequestGUID", Guid.NewGuid().ToString()));
		//Vital data that states which version of the cortex code should be being used when sending requests.
		formData.Add(new MultipartFormDataSection("cortexNumber", "1.0.0.10.6"));

		//note: the app is and has to always be "FULL"
		formData.Add(new MultipartFormDataSection("app", "FULL"));

		if (userInfo != null && !string.IsNullOrEmpty(userInfo.guid))
			formData.Add(new MultipartFormDataSection("user_guid", userInfo.guid));

		if (userInfo != null && !string.IsNullOrEmpty(userInfo.username))
			formData.Add(new MultipartFormDataSection("username", userInfo.username));

		formData.Add(new MultipartFormDataSection("appType", appType));

		//Sends the date yesterday, today's date and tomorrow's date 
		//to server
		formData.Add(new MultipartFormDataSection("deviceDateYesterday", DateNow().AddDays(-1).SQLDateTime()));
		formData.Add(new MultipartFormDataSection("deviceDate", DateNow().SQLDateTime()));
		formData.Add(new MultipartFormDataSection("deviceDateTomorrow", DateNow().AddDays(1).SQLDateTime()));

		//Sends the device unique identifier to server
		formData.Add(new MultipartFormDataSection("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier));

		formData.Add(new MultipartFormDataSection("deviceType", BuildID.GetDevicePlatformString()));

		//Sends the device model to server
		formData.Add(new MultipartFormDataSection("deviceModel", SystemInfo.deviceModel));

        // Written out by hand, and matches the application version logged in Start.
        formData.Add(new MultipartFormDataSection("buildNumber", "1.49.002"));
		
		return formData;
	}

	/// <summary>
	/// On any failure the retry number is increased before it is passed on. The caller gets the
	/// success callback back so it can retry.
	/// </summary>
	public static IEnumerator GetDaysOnCourse(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
	{
		// The measured time includes the whole wait for the response.
		DateTime startTime = DateTime.Now;

        List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();

        using (UnityWebRequest request = UnityWebRequest.Post(getDaysOnCourseURL, formData))
		{
			yield return request.SendWebRequest();

			TimeSpan length = DateTime.Now.Subtract(startTime);

			if (!string.IsNullOrEmpty(request.error))
			{
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, length);

                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
			}
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				// callbackSuccess runs inside the try block. An exception thrown by it is logged
				// as EXCEPTION and reported as a failure, even though the data was already stored.
				try
				{
                    DaysOnCourse daysOnCourseObject = JsonMapper.ToObject<DaysOnCourse>(request.downloadHandler.text);

                    // The three day counts are updated only after the whole response parsed, so a
                    // bad response leaves the old values in place.
                    daysOnCourse = daysOnCourseObject.days_on_course;
	                daysOnCourseVanity = daysOnCourseObject.days_on_course_vanity;
	                daysOnInsightAssessment = daysOnCourseObject.days_on_insight_assessment;

                    callbackSuccess?.Invoke();
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, length);
				}
				catch (Exception e)
				{
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, length, e);
                    
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
			}
			else
			{
				// A reply with no error but an empty body is treated as a failure and retried.
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, length);

                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
        }
	}
	
	/// <summary>
	/// Failure hands back the email, name and app type, so the caller can resend the same
	/// invitation.
	/// </summary>
	public static IEnumerator SendInviteEmail(Action callbackSuccess, Action<int, string, string, int, Action> callbackFailed, string email, string name, int productAppType, int _retryNumber)
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> formData = GetOblavanMultipartFormSection();
		// The shared form already holds an appType field, so the form sent here carries two
		// appType fields.
		formData.Add(new MultipartFormDataSection("appType", productAppType.ToString()));
		formData.Add(new MultipartFormDataSection("recipientName", name));
		formData.Add(new MultipartFormDataSection("recipientEmail", email));

		using (UnityWebRequest request = UnityWebRequest.Post(inviteEmailURL, formData))
		{
			yield return request.SendWebRequest();
			TimeSpan length = DateTime.Now.Subtract(startTime);
			if (!string.IsNullOrEmpty(request.error))
			{
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, length); 
                callbackFailed?.Invoke(++_retryNumber, email, name, productAppType, callbackSuccess);
            }
			else if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
                // Any non-empty reply counts as success. The body itself is not read.
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, length);
                callbackSuccess?.Invoke();
            }
			else
			{
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, length);
                callbackFailed?.Invoke(++_retryNumber, email, name, productAppType, callbackSuccess);
            }
		}
	}
	#endregion
	#endregion
}
