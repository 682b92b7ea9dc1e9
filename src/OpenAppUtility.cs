/*
 * Opens a companion app or its download page, depending on the build. Desktop builds, and Android
 * builds running in the Unity editor, open a link looked up by an ID made of a fixed prefix plus
 * the app type postfix. Android devices launch the installed package through OpenAppAndroid, which
 * falls back to a store link when the launch throws. Other builds, such as iOS, do nothing.
 */
using UnityEngine;

public class OpenAppUtility : MonoBehaviour
{

    public static void OpenZPTabletApp()
    {
        if (BuildID.IsDesktopBuild())
        {
            // Exercise viewer builds use a separate link ID.
            if (!BuildID.IsExerciseViewerBuild())
            {
                Application.OpenURL(MCP.GetAppLinkByID("updateAppURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
            }
            else
            {
                Application.OpenURL(MCP.GetAppLinkByID("updateExerciseTesterAppURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
            }
        }
        else if (!BuildID.IsIOSBuild() && BuildID.IsAndroidBuild())
        {
            // Inside the editor a link is opened instead of launching a package; IsAmazonBuild
            // picks which link ID.
            if (BuildID.IsUnityEditor())
            {
                if (BuildID.IsAmazonBuild())
                {
                    Application.OpenURL(MCP.GetAppLinkByID("updateAppFromEditorTabletAmazonURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                }
                else
                {
                    Application.OpenURL(MCP.GetAppLinkByID("updateAppFromEditorTabletAndroidURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                }
            }
            else
            {
                OpenAppAndroid("com.melrazo.zptablet");
            }
        }
    }

    public static void OpenGamesApp()
    {
        if (BuildID.IsDesktopBuild())
        {
        	Application.OpenURL(MCP.GetAppLinkByID("updateGamesAppURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
        }
        else if (!BuildID.IsIOSBuild() && BuildID.IsAndroidBuild())
        {
            if (BuildID.IsUnityEditor())
            {
                if (BuildID.IsAmazonBuild())
                {
                    Application.OpenURL(MCP.GetAppLinkByID("updateGamesAppFromEditorTabletAmazonURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                }
                else
                {
                    Application.OpenURL(MCP.GetAppLinkByID("updateGamesAppFromEditorTabletAndroidURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                }
            }
            else
            {
                OpenAppAndroid("com.melrazo.zpgames");
            }
        }
    }

    /// <summary>
    /// Gets the launch intent for the package from the current activity's package manager, then
    /// starts it. If either Java call throws, the matching store link opens instead. Bundle IDs
    /// other than the two handled here get no fallback.
    /// </summary>
    public static void OpenAppAndroid(string bundleID)
    {
        bool fail = false;

        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = jc.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject pm = ca.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject LaunchIntent = null;
        // fail records a throw here, so the store fallback runs in place of startActivity.
        try
        {
            LaunchIntent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
        }
        catch (AndroidJavaException e)
        {
            fail = true;
            MCP.Log("FAILED OpenAppAndroid - " + bundleID + e.Message + " " + e.StackTrace, 1);
        }

        if (fail)
        {
            switch (bundleID)
            {
                case "com.melrazo.zptablet":
                    if (BuildID.IsAmazonBuild())
                    {
                        Application.OpenURL(MCP.GetAppLinkByID("updateAppStoreTabletAmazonURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                    }
                    else
                    {
                        Application.OpenURL(MCP.GetAppLinkByID("updateAppStoreTabletAndroidURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                    }
                    break;
                case "com.melrazo.zpgames":
                    if (BuildID.IsAmazonBuild())
                    {
                        Application.OpenURL(MCP.GetAppLinkByID("updateGamesAppStoreTabletAmazonURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                    }
                    else
                    {
                        Application.OpenURL(MCP.GetAppLinkByID("updateGamesAppStoreTabletAndroidURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                    }
                    break;
            }
        }
        else
        {
            try
            {
                // Anything thrown here is caught below, which opens the same store links as the
                // earlier failure path.
                ca.Call("startActivity", LaunchIntent);
            }
            catch
            {
                switch (bundleID)
                {
                    case "com.melrazo.zptablet":
                        if (BuildID.IsAmazonBuild())
                        {
                            Application.OpenURL(MCP.GetAppLinkByID("updateAppStoreTabletAmazonURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                        }
                        else
                        {
                            Application.OpenURL(MCP.GetAppLinkByID("updateAppStoreTabletAndroidURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                        }
                        break;
                    case "com.melrazo.zpgames":
                        if (BuildID.IsAmazonBuild())
                        {
                            Application.OpenURL(MCP.GetAppLinkByID("updateGamesAppStoreTabletAmazonURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                        }
                        else
                        {
                            Application.OpenURL(MCP.GetAppLinkByID("updateGamesAppStoreTabletAndroidURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
                        }
                        break;
                }
            }
        }

        // Java references are released after either path. LaunchIntent stays null when the lookup
        // threw, hence the check before disposing it.
        jc.Dispose();
        ca.Dispose();
        pm.Dispose();
        if (LaunchIntent != null)
        {
            LaunchIntent.Dispose();
        }
    }
}
