/*
 * Maps the app type reported by SolriVioUtility to a build edition ID, which the swapper
 * components compare against, and answers fixed platform questions. Get is evaluated again on
 * every call, so Is always reflects the current app type. The platform checks return constants,
 * and macOS is the only true one. That makes IsDesktopBuild true and the mobile and editor checks
 * false.
 */
using UnityEngine;



public class BuildID
{
    //------------------------------

    public static EBuildID Get()
    {
        // OBLAVAN_MEN and OBLAVAN_ADULT share one build ID; any unlisted app type gives ERROR_NOT_SET,
        // which matches no mapper entry that uses a real edition.
        switch(SolriVioUtility.GetAppType(MCP.appTypeVanity))
        {
            case SolriVioUtility.AppType.OBLAVAN_WOMEN:
                {
                    return EBuildID.ZP3050W;
                }
            case SolriVioUtility.AppType.OBLAVAN_MEN:
            case SolriVioUtility.AppType.OBLAVAN_ADULT:
                {
                    return EBuildID.ZP60;
                }
            case SolriVioUtility.AppType.OBLAVAN_SPORT_UNIVERSAL:
                {
                    return EBuildID.UNIVERSAL;
                }
            case SolriVioUtility.AppType.OBLAVAN_YOUTH:
                {
                    return EBuildID.ZP30Y;
                }
            case SolriVioUtility.AppType.OBLAVAN_JUNIOR:
                {
                    return EBuildID.ZP30J;
                }
            default:
                {
                    return EBuildID.ERROR_NOT_SET;
                }
        }
    }

    /// <summary>
    /// Used by the swappers' matching loops; an entry naming ERROR_NOT_SET would match whenever the
    /// app type is unlisted.
    /// </summary>
    public static bool Is(EBuildID eTestValue)
    {
        return (Get() == eTestValue);
    }

    //------------------------------

    public static bool IsMobileBuild()
    {
        // False with the current constants, since neither iOS nor Android reports true.
        return (IsIOSBuild() || IsAndroidBuild());
    }

    public static bool IsIOSBuild()
    {
        return false;
    }

    public static bool IsAndroidBuild()
    {
        return false;
    }

    //------------------------------

    public static bool IsDesktopBuild()
    {
        // True here because IsMacOSBuild returns true.
        return (IsWindowsBuild() || IsMacOSBuild() || IsLinuxBuild());
    }

    public static bool IsWindowsBuild()
    {
        return false;
    }

    public static bool IsMacOSBuild()
    {
        return true;
    }

    public static bool IsLinuxBuild()
    {
        return false;
    }

    //------------------------------

    public static bool IsUnityEditor()
    {
        return IsUnityEditorWindows() || IsUnityEditorMacOS() || IsUnityEditorLinux();
    }

    public static bool IsUnityEditorWindows()
    {
        return false;
    }

    public static bool IsUnityEditorMacOS()
    {
        return false;
    }

    public static bool IsUnityEditorLinux()
    {
        return false;
    }

    //------------------------------

    public static bool IsAmazonBuild()
    {
        return false;
    }

    public static bool IsExerciseViewerBuild()
    {
        return false;
    }

    //------------------------------

    public static string GetDevicePlatformString()
    {
        // Checks run through the desktop platforms first, then Android (split into Amazon or
        // Android), then iOS. With the current constants the result is MacOS; it would be Unknown
        // only if every check were false.
        string sDevicePlatform = "Unknown";
        if (IsWindowsBuild())
        {
            sDevicePlatform = "Windows";
        }
        else if (IsMacOSBuild())
        {
            sDevicePlatform = "MacOS";
        }
        else if (IsLinuxBuild())
        {
            sDevicePlatform = "Linux";
        }
        else if (IsAndroidBuild())
        {
            if (IsAmazonBuild())
            {
                // Amazon is reported only inside the Android branch, so the Amazon flag alone does
                // not change the string.
                sDevicePlatform = "Amazon";
            }
            else
            {
                sDevicePlatform = "Android";
            }
        }
        else if (IsIOSBuild())
        {
            sDevicePlatform = "iOS";
        }

        return sDevicePlatform;
    }
}
