using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using TMPro;
using Object = UnityEngine.Object;


public static class SolriVioUtility
{
    public enum LogType
    {
        INFO
    }

    public enum AppType
    {
        OBLAVAN_WOMEN = 0,
        OBLAVAN_MEN = 1,
        OBLAVAN_SPORT_UNIVERSAL = 2,
        OBLAVAN_YOUTH = 3,
        OBLAVAN_JUNIOR = 4,
        OBLAVAN_ADULT = 5, //Same as OBLAVAN_MEN
    }

    public enum InsightState
    {
        Instructions = 0,
        Practice = 1,
        MainAssessment = 2,
        Finish = 3,
    }
    public static GameObject avatarObj;

    public static bool isInit = false;
    public static bool shouldLoadFromServer = true;
    public static Font defaultFont; 
    public static Font defaultFontBold;
    public static TMP_FontAsset defaultFontTMP;
    public static TMP_FontAsset defaultFontMediumTMP;
    public static TMP_FontAsset defaultFontBoldTMP;

    public static IEnumerator Init()
    {
        if (!isInit)
        {
            defaultFont = Resources.LoadAsync("Fonts & Materials/HVD Fonts - BrandonText-Light").asset as Font;
            defaultFontBold = Resources.LoadAsync("Fonts & Materials/HVD Fonts - BrandonText-Bold").asset as Font;
            defaultFontTMP = Resources.LoadAsync("Fonts & Materials/HVD Fonts - BrandonText-Light SDF").asset as TMP_FontAsset;
            defaultFontMediumTMP = Resources.LoadAsync("Fonts & Materials/HVD Fonts - BrandonText-Medium SDF").asset as TMP_FontAsset;
            defaultFontBoldTMP = Resources.LoadAsync("Fonts & Materials/HVD Fonts - BrandonText-Bold SDF").asset as TMP_FontAsset;

            if (SceneManager.GetSceneByName("SceneTransitionManager").isLoaded == false)
            {
                yield return SceneManager.LoadSceneAsync("SceneTransitionManager", LoadSceneMode.Additive);
            }

            isInit = true;
        }
    }

    public static IEnumerator LoadSceneTransitionManager()
    {
        // Loading STM
        if (SceneManager.GetSceneByName("SceneTransitionManager").isLoaded == false)
        {
            yield return SceneManager.LoadSceneAsync("SceneTransitionManager", LoadSceneMode.Additive);
            SceneManager.LoadScene("LoadingScreen", LoadSceneMode.Additive);
        }
    }

    public static Coroutine RunGlobalCoroutine(string name, string id, IEnumerator coroutineToRun, bool waitForEnd = false)
    {
      return CoroutineManager.GetInstance().RunGlobalCoroutine(name, id, coroutineToRun, waitForEnd);
    }

    public static void StopGlobalCoroutine(IEnumerator coroutineToStop)
    {
      CoroutineManager.GetInstance().StopGlobalCoroutine(coroutineToStop);
    }

    public static void StopGlobalCoroutine(Coroutine coroutineToStop)
    {
      CoroutineManager.GetInstance().StopGlobalCoroutine(coroutineToStop);
    }  

    public static void DeclareGlobalCoroutineFinished(string _uid)
    {
      CoroutineManager.GetInstance().DeclareGlobalCoroutineFinished(_uid);
    }

    public static int GetGlobalCoroutineCount()
    {
      return CoroutineManager.GetInstance().GetCoroutineCount();
    }

    public static System.DateTime GetInvalidDate()
    {
        return new System.DateTime(1955, 11, 5);
    }

    //Properly adjusts for United states english cultural Dates (else uses regular toString which uses regional/cultural DateTime.Date format)
    public static string CultureDateFormat(DateTime dateTime, bool shorten = false)
    {
        // Date format for EN-US is --> "M/dd/yyyy" //Non-Zero 'm'
        // Date format for EN-WORLD is --> "DD/MM/YYYY" 
        if (shorten)
        {
            return dateTime.ToString("M/d/y");
        }

        return dateTime.ToString("MM/dd/yyyy");
    }    

    public static AppType GetAppType(string appType)
    {
        AppType t = AppType.OBLAVAN_WOMEN;
        switch(appType)
        {
            case "1":
                t = SolriVioUtility.AppType.OBLAVAN_WOMEN;
                break;
            case "2":
                t = SolriVioUtility.AppType.OBLAVAN_MEN;
                break;
            case "3":
                t = SolriVioUtility.AppType.OBLAVAN_SPORT_UNIVERSAL;
                break;
            case "4":
                t = SolriVioUtility.AppType.OBLAVAN_YOUTH;
                break;
            case "5":
                t = SolriVioUtility.AppType.OBLAVAN_JUNIOR;
                break;
            case "8":
                t = SolriVioUtility.AppType.OBLAVAN_ADULT;
                break;
        }

        return t;
    }

    /// <summary>
    /// Gets the app type link postfix.
    /// </summary>
    /// <returns>The app type link postfix.</returns>
    public static string GetAppTypeLinkPostfix()
    {
        if(GetAppType(MCP.appType) == AppType.OBLAVAN_ADULT)
        {
            return "2";  // In this case we are using OBLAVAN_MEN code since this is adult which is equivilant of 'Men's version'            
        }
        else
        {
            return MCP.appType;
        }
    }

    /// <summary>
    /// Gets the date string.
    /// </summary>
    /// <returns>The date string.</returns>
    /// <param name="date">Date.</param>
    public static string GetDateString(DateTime date)
    {
        return date.ToString("dd MMM yyyy");
    }

    /// <summary>
    /// Gets the date and time string.
    /// </summary>
    /// <returns>The date and time string.</returns>
    /// <param name="date">Date.</param>
    public static string GetDateTimeString(DateTime date)
    {
        return date.ToString("dd MMM yyyy HH:mm:ss");
    }

    public static string SQLDateTime(this DateTime dateTime)
    {
        return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public static Color SetColorFromColorType(ColourBank.ColourType cType, float alpha = 1.0f)
    {
        Color col = Color.white;
        col = ColourBank.GetColourBank().GetColourFromAppTypePalette("universal", cType);
        col.a = alpha;

        return col;
    }

    public static string GetHexColorValue(Color col)
    {
        return string.Format("#{0}{1}{2}",
            ((int)(col.r * 255)).ToString("X2"), 
            ((int)(col.g * 255)).ToString("X2"), 
            ((int)(col.b * 255)).ToString("X2"));
    }

    public static Color ConvertColor(float r, float g, float b)
    {
        return new Color(r / 255f, g / 255f, b / 255f);
    }

    public static List<Color> GetAttentionBorderColors()
    {
        List<Color> attentionBorderColours = new List<Color>();

        //F - Black
        attentionBorderColours.Add(Color.black);

        //O - Green
        attentionBorderColours.Add(ConvertColor(126, 234, 223));

        //G - Teal
        attentionBorderColours.Add(ConvertColor(74, 150, 143));

        //E - Purple
        attentionBorderColours.Add(ConvertColor(150, 104, 133));

        //D - Red
        attentionBorderColours.Add(ConvertColor(170, 101, 107));

        return attentionBorderColours;
    }

    public static IEnumerator LoadMenu(string menuToLoad, bool forceLoadingScreen = false, bool useOriginalMethod = false, bool loadAdditive = true, bool waitForNetwork = false, string uniID = "")
    {
        if(menuToLoad == "Overview" || menuToLoad == "OnboardingChecklist")
        {
            // For American Football and Motorsports
            if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
            {
                AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
            }
        }

        string scene = SceneManager.GetActiveScene().name;

        if (useOriginalMethod)
        {
            MCP.Log("########### Load Menu called, Loading: " + menuToLoad + " ###############");
            loadProgress = SceneManager.LoadSceneAsync(menuToLoad, loadAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            yield return loadProgress;
        }
        else
        {
            while (SceneTransitionManager.GetInstance() == null)
            {
                yield return null;
            }
            SceneTransitionManager.GetInstance().RequestSceneToLoad(menuToLoad, forceLoadingScreen, waitForNetwork);
            yield return null;
        }
        DeclareGlobalCoroutineFinished(uniID);
    }

    public static int GetCurrentBuildIndex()
    {
        return GetBuildIndex();
    }  

    /// <summary>
    /// Gets the design palette index.
    /// </summary>
    /// <returns>The design palette index.</returns>
    public static int GetBuildIndex()
    {
        if (MCP.appTypeVanity == null)
        {
            return 0;
        }

        switch (MCP.appTypeVanity)
        {
            default:
                GetAppType(MCP.appTypeVanity);
                return 0;
        }
    }

    public static AsyncOperation loadProgress;

    public static string GetLocalizationFilePath()
    {
        string localizationFilePath = "";
        switch(GetAppType(MCP.appType))
        {
            case AppType.OBLAVAN_WOMEN:
                localizationFilePath = "Text/women v3.89-2.51";
                break;
            case AppType.OBLAVAN_MEN:
            case AppType.OBLAVAN_ADULT:
                localizationFilePath = "Text/adult v3.89-2.52";
                break;
            case AppType.OBLAVAN_SPORT_UNIVERSAL:
                localizationFilePath = "Text/sport v3.89-2.48";
                break;
            case AppType.OBLAVAN_YOUTH:
                localizationFilePath = "Text/teen v3.89-1.43";
                break;
            case AppType.OBLAVAN_JUNIOR:
                localizationFilePath = "Text/junior v3.89-1.57";
                break;
        }
		
		return localizationFilePath;
    }

    public static IEnumerator RejigForSKU()
    {
        MCP.textLoaded = false;
        MCP.textResourcesLoaded = false;

        string uniID = GenerateUniqueID();
        //Re-localize all text
        yield return SolriVioUtility.RunGlobalCoroutine("LoadTextResources", uniID, MCP.LoadTextResources(null,null,GetLocalizationFilePath(), shouldLoadFromServer, uniID), false);
    }

    public static string GenerateUniqueID()
    {
      return Guid.NewGuid().ToString().ToUpper();
    }

    public static bool OnFirstOrder()
    {
        MCP.ProductType productType = MCP.userInfo.currentCourseInfo.GetProductType();
        MCP.AccountTypeAndOrigin accountTypeAndOrigin = MCP.accountTypeInfo.GetAccountTypeAndOrigin();
        return productType == MCP.ProductType.NORMAL && accountTypeAndOrigin == MCP.AccountTypeAndOrigin.NORMAL ||
            productType == MCP.ProductType.FREE_INSIGHT && accountTypeAndOrigin == MCP.AccountTypeAndOrigin.FREE_INSIGHT;
    }

    public static bool ShouldLoadOnboarding(int tutorialStep)
    {
        if (MCP.userInfo.currentCourseInfo == null)
        {
            return tutorialStep > 0;
        }
        MCP.ProductType productType = MCP.userInfo.currentCourseInfo.GetProductType();
        MCP.AccountTypeAndOrigin accountTypeAndOrigin = MCP.accountTypeInfo.GetAccountTypeAndOrigin();

        bool userOnFirstOrder = OnFirstOrder();
        bool freeInsighterWithoutCourse = productType == MCP.ProductType.NORMAL && accountTypeAndOrigin == MCP.AccountTypeAndOrigin.FREE_INSIGHT;
        return tutorialStep > 0 && MCP.userInfo.currentCourseInfo == null | userOnFirstOrder | freeInsighterWithoutCourse;
    }

    public static bool IsOrderOver()
    {
        //Courses are one-time Only, if Course is finished, User needs to upgrade 
        //(Used to allow maintenace extension previously)
        if (MCP.userInfo.currentCourseInfo == null)
        {
            return false;
        }

        if (MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.MAINTENANCE)
        {
            return false;
        }

        int courseDuration = 180;

        int.TryParse(MCP.userInfo.currentCourseInfo.duration, out courseDuration);

        //Check last day of course
        if(MCP.daysOnCourse > courseDuration && MCP.userInfo.nextCourseInfo == null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether this user is sufficient for maintainence.
    /// </summary>
    /// <returns><c>true</c> if this instance is user sufficient for maintainence; otherwise, <c>false</c>.</returns>
    public static bool IsUserSufficientForMaintenance()
    {
        if (IsBootcampMemberTypeUser())
        {
            return MCP.userInfo.maintenance_start_date != null;
        }

        return !string.IsNullOrEmpty(MCP.userInfo.next_product_guid) &&
            (MCP.userInfo.next_product_guid == "4" || MCP.userInfo.next_product_guid == "7");
    }

    /// <summary>
    /// Determines whether this user is on maintenance.
    /// </summary>
    /// <returns><c>true</c> if this instance is user on maintenance; otherwise, <c>false</c>.</returns>
    public static bool IsUserOnMaintenance()
    {
        if (IsBootcampMemberTypeUser())
        {
            return MCP.userInfo.maintenance_start_date != null;
        }

        // For Normal members order 1 the 'maintenance' flag of their subscription is true by default and cannot be false,
        // that aside:
        // If a user subscribes to Maintenance for the main program, 'next_product_guid' will always be not null
        // If a user is on their main program only, and NOT 'maintenance' they will only have access to console path 1-90,
        // next_product_guid will be 'null' for the main program, and they will be on 'maintenance' once they can subscribe.
        return !string.IsNullOrEmpty(MCP.userInfo.next_product_guid) &&
            (MCP.userInfo.currentCourseInfo != null && MCP.userInfo.currentCourseInfo.maintenance == true);
    }

    /// <summary>
    /// Determines whether this user is a 12 month user type
    /// </summary>
    /// <returns><c>true</c> if this instance is 12 month user type; otherwise, <c>false</c>.</returns>
    public static bool Is12MonthMemberTypeUser()
    {
        return MCP.userInfo != null &&
            MCP.userInfo.member_type != null &&
            MCP.userInfo.member_type == "12_month";
    }

    /// <summary>
    /// Determines whether this user is a bootcamp user type
    /// </summary>
    /// <returns><c>true</c> if this instance is bootcamp user type; otherwise, <c>false</c>.</returns>
    public static bool IsBootcampMemberTypeUser()
    {
        return MCP.userInfo != null && 
            MCP.userInfo.member_type != null && 
            MCP.userInfo.member_type == "bootcamp";
    }

    public static bool ShouldHaveRewardsFunctionality()
    {
        return GetAppType(MCP.appType) == AppType.OBLAVAN_ADULT || 
            GetAppType(MCP.appType) == AppType.OBLAVAN_YOUTH ||
            GetAppType(MCP.appType) == AppType.OBLAVAN_JUNIOR;
    }

    public static int GetAndroidAPILevel()
    {
        int androidAPI = 0;
#if !UNITY_EDITOR && UNITY_ANDROID

        using (AndroidJavaClass osVersion = new
            AndroidJavaClass("android.os.Build$VERSION"))
        {
            androidAPI = osVersion.GetStatic<int>("SDK_INT");
        }

#endif

        return androidAPI;
    }
    public static void Logout()
    {
        MCP.Log("Logout called");

        //Allows us to 'reset' the avatar for login in as a different user
        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
        {
            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
        }

        //Allows us to 'reset' PersonalisationManager (Avatar System/ Environment System) for login in as a different user
        PersonalisationManager.TurnOffAllEnvironmentsGameObject();

        Object.Destroy(AvatarController.Instance.transform.gameObject);

        DebugAvatarPersonaliser.loadedAvatars.Clear();
        MCP.insightState = null;
        MCP.loginSuccess = false;
        MCP.loginCompleted = false;
        //Destroy any data results we still hold
        PersistentResultsDataStorage.DestroyInstance();

        //MCP Option Variables, reset on Logout
        MCP.recentOblavanSessionDate = DateTime.MinValue;
        MCP.noRecentRating = false;
        SolriVioUtility.isInit = false;
        WeeklyCommitmentScreen.fromSessions = false;
        HomeScreen.lockedOutFromSessionsHurt = false;
        MCP.daysToInsight = 10000;
        MCP.hasDoneReadingAssessment = false;
        MCP.exerciseTester = 0;
        MCP.userOrderStartState = MCP.OrderStartState.ORDER_RUNNING_NO_ACTION_NEEDED;
        HomeScreen.onboardingAudioFinished = false;

        //Onboarding Checklist Script Values
        OnboardingChecklist.playWelcomeVideoOnYouTubeAfterError = false;

        // To allow a user to rewatch an exercise video
        NewVideoPlayerController.rewatchVideo = false;

        //Back Button Reset (i.e for Profiling)
        Back.click = true;

        //Settings Script
        Settings_Screen.inInitPhase = false;

        //Reminders Script
        RemindersPopup.inInitPhase = false;

        MCP.appType = "1";

        //Force Localization for if different SKU (Desync) after Logging out
        MCP.textResourcesLoaded = false;
        MCP.textLoaded = false;
        MCP.textResourcePathsLoaded.Clear(); 
        TMPLinksManager.ResetManager();

        MCP.RemoveAppEventSystem();
        SoundManager.Instance.StopAllSounds();

        //Perform Load Screen Asynchronously and check for new configuration after
        string uniID = GenerateUniqueID();
        RunGlobalCoroutine("LogOut", uniID, SolriVioUtility.LoadMenu("Splash_Screen", false, false, true, false, uniID), false);

    }

}
