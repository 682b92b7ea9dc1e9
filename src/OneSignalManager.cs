/*
 * Drives push-notification setup through the OneSignal SDK from one persistent MonoBehaviour.
 * StartProcess decides whether notifications apply on this build, OneSignalInitialisation
 * downloads an app ID list and initialises the SDK, and OneSignalLoginProcess asks for permission
 * and then clears the cached state. Once init has succeeded and the prompt check is finished,
 * UpdateProcess polls the native permission and push subscription. It feeds each change into
 * observer methods, which record the subscription ID and token and post them to the server. The
 * shared processingChanges flag pauses polling while a change, including its server call, is still
 * in progress. Separate coroutines read or update this device's server-side receive setting and
 * report through caller-supplied callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Sockets;
using LitJson;
using static MCP;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class OneSignalManager : MonoBehaviour
{
    #region instance
    /// <summary>
    /// Backing field of the singleton. Reading it directly skips the lazy creation that Instance
    /// performs, so it can be null.
    /// </summary>
    public static OneSignalManager instance;
    /// <summary>
    /// Lazily creates the singleton on first read. A new GameObject gets this component and is kept
    /// across scene loads, and a warning is logged because no instance existed yet. Later reads
    /// return the same component.
    /// </summary>
    public static OneSignalManager Instance
    {
        get
        {
            if (instance == null)
            {
                Debug.LogWarning("OneSignalManager Instance is null");
                GameObject thisObject = new GameObject("OneSignalManager");
                instance = thisObject.AddComponent<OneSignalManager>();
                DontDestroyOnLoad(instance);
            }

            return instance;
        }
    }
    #endregion
    #region notification permission handling
    /// <summary>
    /// These checks all read the cached currentNotificationPermission, not the live SDK value. They
    /// report whatever UpdateProcess or the login process last stored.
    /// </summary>
    public bool IsCurrentNotificationPermissionAuthorized()
    {
        return currentNotificationPermission == OneSignalSDK.Notifications.Models.NotificationPermission.Authorized;
    }
    public bool IsCurrentNotificationPermissionNotDetermined()
    {
        return currentNotificationPermission == OneSignalSDK.Notifications.Models.NotificationPermission.NotDetermined;
    }
    public bool IsCurrentNotificationPermissionDenied()
    {
        return currentNotificationPermission == OneSignalSDK.Notifications.Models.NotificationPermission.Denied;
    }
    /// <summary>
    /// True for both non-authorized states. PromptForPushCheck uses it to decide whether a
    /// permission request is still needed.
    /// </summary>
    public bool IsCurrentNotificationPermissionNotDeterminedOrDenied()
    {
        return IsCurrentNotificationPermissionNotDetermined() || IsCurrentNotificationPermissionDenied();
    }
    /// <summary>
    /// Called by UpdateProcess when the polled native permission differs from the cached one. It
    /// raises processingChanges, stores changedTo as the new cached permission and lowers the flag
    /// again before returning, so the pause lasts only for this call.
    /// </summary>
    void OneSignal_permissionObserver(OneSignalSDK.Notifications.Models.NotificationPermission changedTo, OneSignalSDK.Notifications.Models.NotificationPermission previous)
    {
        processingChanges = true;

        // Add initial debug prompt about a state change
        DebugInfoOverlay.AddNetworkText("PermissionObserver State Change");

        // Debug.Log messages and reassign the observer state
        OneSignalManagerLog("PermissionObserver State Previous: " + previous);
        OneSignalManagerLog("PermissionObserver State Current: " + changedTo);
        currentNotificationPermission = changedTo;
        OneSignalManagerLog("ONESIGNAL NEW PERMISSION STATUS: " + currentNotificationPermission);

        // Cleanup
        GC.Collect();
        Resources.UnloadUnusedAssets();

        // Set the finish check
        processingChanges = false;
    }
    #endregion
    #region subscription handling
    /// <summary>
    /// Snapshot of the SDK push subscription copied into plain public fields. Being serializable
    /// lets JsonMapper render it for debug logs, and PushSubscriptionStateCompare compares it by
    /// value.
    /// </summary>
    [Serializable]
    public class OneSignalManagerSubscriptionState
    {
        public bool isSubscribed;
        public string subscriptionID;
        public string pushToken;
        public OneSignalManagerSubscriptionState(OneSignalSDK.User.Models.IPushSubscription pushSubscription)
        {
            isSubscribed = pushSubscription.OptedIn;
            subscriptionID = pushSubscription.Id;
            pushToken = pushSubscription.Token;
        }
        /// <summary>
        /// Reads the live SDK push subscription and wraps it in a new snapshot. Each call returns a
        /// new object, so equality must go through PushSubscriptionStateCompare rather than a
        /// reference check.
        /// </summary>
        public static OneSignalManagerSubscriptionState GetOneSignalPushSubscriptionData()
        {
            return new OneSignalManagerSubscriptionState(OneSignalSDK.OneSignal.User.PushSubscription);
        }
    }
    /// <summary>
    /// Invoked by UpdateProcess with the newly polled snapshot and the cached one. previous is null
    /// on the first change after login. processingChanges stays raised until
    /// ObserversChangeTrigger, or the server coroutine it starts, lowers it.
    /// </summary>
    void OneSignal_subscriptionObserver(OneSignalManagerSubscriptionState changedTo, OneSignalManagerSubscriptionState previous)
    {
        processingChanges = true;

        // Add initial debug prompt about a state change
        DebugInfoOverlay.AddNetworkText("SubscriptionObserver State Change");

        // Debug.Log messages and reassign the observer state
        if (isDebug)
		{
            OneSignalManagerLog("SubscriptionObserver State Previous: " + (previous != null ? JsonMapper.ToJson(previous) : "NULL"));
            OneSignalManagerLog("SubscriptionObserver State Current: " + (changedTo != null ? JsonMapper.ToJson(changedTo) : "NULL"));
        }

        // If observer state into string ids and push and store as SolriVio Variables
        ObserversChangeTrigger(changedTo);
    }
    /// <summary>
    /// Adopts a non-null changedTo as the cached state. If it is opted in with a non-empty ID and
    /// token, those are captured and CheckPushNotificationEntries starts, and polling stays paused
    /// until that coroutine ends. Otherwise the flag is lowered at once and the open UI refreshes.
    /// A null argument only lowers the flag.
    /// </summary>
    void ObserversChangeTrigger(OneSignalManagerSubscriptionState changedTo)
    {
        if (changedTo != null)
        {
            // Resets the server-derived receive flag on every adopted change. Only a
            // SUCCESS_SHOULD_RECEIVE reply in ShouldReceiveNotifications sets it true again.
            userShouldReceiveNotificationsOnThisDevice = false;
            currentPushSubscriptionState = changedTo;

            if (isDebug)
            {
                OneSignalManagerLog("ONESIGNAL NEW SUBSCRIPTION STATUS: " + JsonMapper.ToJson(currentPushSubscriptionState));
            }

            if (IsSubscribedWithIDAndPushToken(currentPushSubscriptionState))
            {
                // Store the subscription ID
                capturedSubscriptionID = currentPushSubscriptionState.subscriptionID;
                capturedPushToken = currentPushSubscriptionState.pushToken;

                if (isDebug)
                {
                    OneSignalManagerLog("OneSignalGetSubscriptionIDAndTokenSuccess, ONE SIGNAL SUBSCRIPTION ID: " + capturedSubscriptionID + ", PUSH TOKEN: " + capturedPushToken);
                }

                // Check for push entry record
                string uniqueID = SolriVioUtility.GenerateUniqueID();
                // The unique ID links this global coroutine registration to the
                // DeclareGlobalCoroutineFinished call at the end of CheckPushNotificationEntries.
                SolriVioUtility.RunGlobalCoroutine("OneSignalManager.CheckPushNotificationEntries", uniqueID, CheckPushNotificationEntries(uniqueID), false);
            }
            else
            {
                processingChanges = false;
                currentPushSubscriptionState = changedTo;
                OneSignalManagerRefreshSettingsScreenAndReminders();
            }

            // Cleanup
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }
        else
        {
            processingChanges = false;
        }
    }

    public OneSignalManagerSubscriptionState GetCurrentPushSubscriptionState()
    {
        return currentPushSubscriptionState;
    }
    /// <summary>
    /// Field-by-field equality. Both arguments must be non-null, which UpdateProcess ensures by
    /// testing the cached state for null first. Example: the same ID and token with isSubscribed
    /// changed from true to false compare unequal, so the observer runs.
    /// </summary>
    bool PushSubscriptionStateCompare(OneSignalManagerSubscriptionState p1, OneSignalManagerSubscriptionState p2)
    {
        return p1.isSubscribed == p2.isSubscribed && p1.subscriptionID == p2.subscriptionID && p1.pushToken == p2.pushToken;
    }
    /// <summary>
    /// The argument must not be null. Example: isSubscribed true with an ID but an empty token
    /// returns false, so the state is treated as incomplete and no server call is made.
    /// </summary>
    public bool IsSubscribedWithIDAndPushToken(OneSignalManagerSubscriptionState pushSubscriptionState)
    {
        return pushSubscriptionState.isSubscribed && !String.IsNullOrEmpty(pushSubscriptionState.subscriptionID) && !String.IsNullOrEmpty(pushSubscriptionState.pushToken);
    }
    #endregion
    #region global variables
    /// <summary>
    /// Becomes true only one second after a successful SDK Initialize. UpdateProcess does nothing
    /// while it is false.
    /// </summary>
    public bool hasTriedToInit;
    /// <summary>
    /// Set when OneSignalLoginProcess completes. StartProcess and ResetOneSignalManager clear it.
    /// </summary>
    public bool hasTriedLoginProcess;
    /// <summary>
    /// Cleared on every adopted subscription change and set from the server reply in
    /// ShouldReceiveNotifications.
    /// </summary>
    public bool userShouldReceiveNotificationsOnThisDevice = false;
    /// <summary>
    /// While true, UpdateProcess skips all polling. Observers raise it, and it is lowered in
    /// ObserversChangeTrigger or at the end of CheckPushNotificationEntries.
    /// </summary>
    public bool processingChanges;
    /// <summary>
    /// Scratch values from the latest poll, compared against the cached current values below.
    /// </summary>
    OneSignalSDK.Notifications.Models.NotificationPermission processingNotificationPermission;
    OneSignalManagerSubscriptionState processingPushSubscriptionState;
    public OneSignalSDK.Notifications.Models.NotificationPermission currentNotificationPermission;
    public OneSignalManagerSubscriptionState currentPushSubscriptionState;
    /// <summary>
    /// Sent as onesignalPlayerID in every server request. It stays empty until a complete
    /// subscription with an ID and token is observed.
    /// </summary>
    public string capturedSubscriptionID = "";
    public string capturedPushToken = "";
    /// <summary>
    /// Static list filled by GetOneSignalAppIDs. It is null before a successful download and after
    /// StartProcess.
    /// </summary>
    public static List<OneSignalAppID> appIDs;
    static void OneSignalManagerLog(string log)
    {
        MCP.Log("OneSignal Log -> " + log, 1);
    }
    #endregion
    #region setup observers, notifications and users
    #region onesignal app id handling
    /// <summary>
    /// One entry of the downloaded JSON list, which JsonMapper maps by field name. Initialisation
    /// looks up the entry whose key is "tablet".
    /// </summary>
    [Serializable]
    public class OneSignalAppID
    {
        public string key;
        public string appID;
    }
    #endregion
    /// <summary>
    /// Master switch for polling. StartProcess and CheckPlayServices can only set it false, and
    /// nothing in this class sets it back to true.
    /// </summary>
    public bool doNotifications = true;
    public string playServicesStatus = "";
    /// <summary>
    /// Reading Instance creates the manager when none exists. Calling Init therefore makes sure the
    /// persistent object is present, and the null test is what performs that read.
    /// </summary>
    public static void Init()
    {
        if (Instance == null)
        {
            // Break into this do the method has a body
            Debug.Log("Init OneSignalManager");
        }
    }

    /// <summary>
    /// Permission polling starts enabled. Subscription polling starts only after a permission
    /// change is seen.
    /// </summary>
    public bool checkForPermissionState = true;
    public bool checkForSubscriptionState = false;
    float cleanUpTimer = 0;
    float checkSubscriptionTimer = 0;
    /// <summary>
    /// Set by PromptForPushCheck once any awaited prompt has resolved. UpdateProcess waits on it.
    /// </summary>
    bool promptCheckDone = false;
    /// <summary>
    /// Seconds of accumulated smoothDeltaTime after which subscription polling stops while
    /// permission is authorized but no complete subscription has appeared.
    /// </summary>
    const float MAX_SUBSCRIPTION_TIMER = 30;

    /// <summary>
    /// Returns the polling state to its starting values so tracking begins over. doNotifications,
    /// appIDs and playServicesStatus are left unchanged.
    /// </summary>
    public void ResetOneSignalManager()
    {
        currentNotificationPermission = OneSignalSDK.Notifications.Models.NotificationPermission.NotDetermined;
        currentPushSubscriptionState = null;
        checkForPermissionState = true;
        checkForSubscriptionState = false;
        hasTriedToInit = false;
        hasTriedLoginProcess = false;
        userShouldReceiveNotificationsOnThisDevice = false;
        capturedSubscriptionID = "";
        capturedPushToken = "";
        cleanUpTimer = 0;
        checkSubscriptionTimer = 0;
        promptCheckDone = false;
    }
    /// <summary>
    /// Prepares a fresh run. It clears the init and login flags and the cached app IDs, disables
    /// notifications on desktop or in the editor, and on Android devices queries Play Services,
    /// which may also disable them.
    /// </summary>
    public void StartProcess()
    {
        hasTriedToInit = false;
        hasTriedLoginProcess = false;
        appIDs = null;
        playServicesStatus = "";

		if (BuildID.IsDesktopBuild() || BuildID.IsUnityEditor())
        {
            doNotifications = false;
        }

        if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor())
        {
            CheckPlayServices();
        }
    }

    /// <summary>
    /// Polling step, meant to be called repeatedly. It handles at most one observer call per
    /// invocation and returns right after one. Example after login: native Authorized differs from
    /// the cleared NotDetermined, so the permission observer runs. On the next call the
    /// subscription snapshot differs from the null cache and its observer runs. Once a complete
    /// subscription is cached, both kinds of tracking stop.
    /// </summary>
    public void UpdateProcess()
    {
        // All four conditions must hold. Init must have succeeded, no change may be in progress,
        // and the permission prompt must be finished.
        if (doNotifications && hasTriedToInit && !processingChanges && promptCheckDone)
        {
            if (checkForPermissionState)
            {
                processingNotificationPermission = OneSignalSDK.OneSignal.Notifications.PermissionNative;
                if (processingNotificationPermission != currentNotificationPermission)
                {
                    // Starting subscription tracking here restarts its timeout. The early return
                    // leaves the subscription check for a later call.
                    OneSignal_permissionObserver(processingNotificationPermission, currentNotificationPermission);
                    checkForSubscriptionState = true;
                    checkSubscriptionTimer = 0;
                    OneSignalManagerLog("Start Tracking Subscription State");
                    return;
                }
            }

            if (checkForSubscriptionState)
            {
                // Accumulates across calls. It is compared against MAX_SUBSCRIPTION_TIMER only in
                // the authorized branch.
                checkSubscriptionTimer += Time.smoothDeltaTime;
                processingPushSubscriptionState = null;
                processingPushSubscriptionState = OneSignalManagerSubscriptionState.GetOneSignalPushSubscriptionData();
                if (IsCurrentNotificationPermissionAuthorized())
                {
                    // A complete cached subscription means there is nothing left to wait for, so
                    // both kinds of tracking stop.
                    if (currentPushSubscriptionState != null && IsSubscribedWithIDAndPushToken(currentPushSubscriptionState))
                    {
                        checkForPermissionState = false;
                        checkForSubscriptionState = false;
                        OneSignalManagerLog("Stop Tracking Permission State");
                        OneSignalManagerLog("Stop Tracking Subscription State");
                        OneSignalManagerLog("Check Subscription Timer After Subscription With ID & Token Recognised: " + checkSubscriptionTimer.ToString("F2"));
                    }
                    else if (checkSubscriptionTimer > MAX_SUBSCRIPTION_TIMER)
                    {
                        // The timeout ends tracking without a complete subscription. Both flags
                        // stay false until ResetOneSignalManager sets them again.
                        checkSubscriptionTimer = 0;
                        checkForPermissionState = false;
                        checkForSubscriptionState = false;
                        OneSignalManagerLog("2 Minutes Elapsed With No Subscription With ID & Token");
                        OneSignalManagerLog("Stop Tracking Permission State");
                        OneSignalManagerLog("Stop Tracking Subscription State");
                    }
                    else if (currentPushSubscriptionState == null || !PushSubscriptionStateCompare(processingPushSubscriptionState, currentPushSubscriptionState))
                    {
                        // The poll differs from the cache, or there is no cache yet, so the
                        // snapshot goes through the observer. If it is complete, polling then
                        // pauses for the server call.
                        OneSignal_subscriptionObserver(processingPushSubscriptionState, currentPushSubscriptionState);
                        return;
                    }
                }
                else if (currentPushSubscriptionState != null && !currentPushSubscriptionState.isSubscribed)
                {
                    // Permission is not authorized and the cached snapshot is not opted in, so
                    // polling stops.
                    checkForPermissionState = false;
                    checkForSubscriptionState = false;
                    OneSignalManagerLog("Stop Tracking Permission State");
                    OneSignalManagerLog("Stop Tracking Subscription State");
                }
                else
                {
                    // Permission is not authorized, but there is no cache yet or the cache is
                    // still opted in. The snapshot is fed through the observer so the next call
                    // can reach the stop condition above.
                    if (currentPushSubscriptionState == null || !PushSubscriptionStateCompare(processingPushSubscriptionState, currentPushSubscriptionState))
                    {
                        OneSignal_subscriptionObserver(processingPushSubscriptionState, currentPushSubscriptionState);
                        return;
                    }
                }
            }

            // The cleanup timer advances only on calls that pass the gate and do not return early.
            // About every five seconds it forces a collection and unloads unused assets.
            cleanUpTimer += Time.smoothDeltaTime;

            if (cleanUpTimer > 5f)
            {
                cleanUpTimer = 0;
                GC.Collect();
                Resources.UnloadUnusedAssets();
            }
        }
    }
    /// <summary>
    /// The first yield defers the work by one frame. Initialisation depends on the app ID download,
    /// and if the "tablet" key is missing, hasTriedToInit stays false and polling never starts.
    /// </summary>
    public IEnumerator OneSignalInitialisation()
    {
        yield return null;
        OneSignalManagerLog("ONE SIGNAL INTIALISATION CALLED");
        DebugInfoOverlay.AddNetworkText("OneSignalInitialisation STARTED");

        // Waits for the download to complete. On any failure appIDs stays null, and the lookup
        // below then returns "ERROR".
        yield return StartCoroutine(GetOneSignalAppIDs());

        string oneSignalAppID = GetOneSignalAppIDByKey("tablet");
        // "ERROR" is the lookup's sentinel for a missing list or key.
        if (oneSignalAppID != "ERROR")
        {
            OneSignalSDK.OneSignal.Initialize(oneSignalAppID);
            // Polling is enabled only one second after Initialize, through hasTriedToInit.
            yield return new WaitForSeconds(1.0f);
            hasTriedToInit = true;
            DebugInfoOverlay.AddNetworkText("OneSignalInitialisation FINISHED");
        }
        else
        {
            OneSignalManagerLog("ONE SIGNAL INTIALISATION - ERROR - NO APP ID");
        }
    }

    /// <summary>
    /// Must run after initialisation, because it reads the SDK. It seeds the cached permission and
    /// subscription, starts the prompt check and then clears both caches.
    /// </summary>
    public IEnumerator OneSignalLoginProcess()
    {
        yield return new WaitForEndOfFrame();
        OneSignalManagerLog("ONE SIGNAL LOGIN PROCESS CALLED");
        DebugInfoOverlay.AddNetworkText("OneSignalLoginProcess STARTED");
        // Seeds the cache so the synchronous part of PromptForPushCheck sees the native permission
        // before the reset below.
        currentNotificationPermission = OneSignalSDK.OneSignal.Notifications.PermissionNative;
        currentPushSubscriptionState = OneSignalManagerSubscriptionState.GetOneSignalPushSubscriptionData();
        // This async method is started without awaiting it. It returns at its first await, so the
        // reset below can run before the user answers. promptCheckDone keeps UpdateProcess idle
        // until the prompt resolves.
        PromptForPushCheck();
        OneSignalManagerLog("ONESIGNAL LOGIN PROCESS PERMISSION STATUS: " + currentNotificationPermission);
        if (isDebug)
        {
            OneSignalManagerLog("ONESIGNAL LOGIN PROCESS SUBSCRIPTION STATUS: " + JsonMapper.ToJson(currentPushSubscriptionState));
        }

        // Clearing the caches lets the first poll treat the real state as a change. If the native
        // permission is still NotDetermined, no change is seen, and subscription tracking waits
        // for a later permission change.
        currentNotificationPermission = OneSignalSDK.Notifications.Models.NotificationPermission.NotDetermined;
        currentPushSubscriptionState = null;
        hasTriedLoginProcess = true;
        DebugInfoOverlay.AddNetworkText("OneSignalLoginProcess FINISHED");
    }
    /// <summary>
    /// Requests notification permission at most once per device while the stored prompt flag is not
    /// 1. Every path inside the platform branches stores 1, even when permission is already
    /// granted. Other platforms only mark the check done.
    /// </summary>
    public async void PromptForPushCheck()
    {
        // Computed from the cached value before any await, while it still holds the native
        // permission seeded by the login process.
        bool isNotDeterminedOrDenied = IsCurrentNotificationPermissionNotDeterminedOrDenied();
        if (BuildID.IsAndroidBuild())
        {
            int apiLevel = SolriVioUtility.GetAndroidAPILevel();
            OneSignalManagerLog("PromptForPushCheck - Android API Level: " + apiLevel);
            // Below API level 33 no request is made, and only PlayerPrefs.Save runs.
            if (apiLevel >= 33)
            {
                OneSignalManagerLog("PromptForPushCheck - Android - Permission Not Determined or Denied: " + currentNotificationPermission);
                if (isNotDeterminedOrDenied)
                {
                    OneSignalManagerLog("PromptForPushCheck - Android - Permission Not Determined or Denied");
                    bool ans = PlayerPrefs.HasKey(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT));
                    int val = PlayerPrefs.GetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT), 0);
                    OneSignalManagerLog("PromptForPushCheck - Android - HasKey - PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT = " + ans);
                    OneSignalManagerLog("PromptForPushCheck - Android - Value - PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT = " + val);
                    if (val != 1)
                    {
                        OneSignalManagerLog("PromptForPushCheck - Android - Calling RequestPermissionAsync and awaiting result...");
                        // Suspends until the user answers the system prompt. The flag is written
                        // only afterwards.
                        var accepted = await OneSignalSDK.OneSignal.Notifications.RequestPermissionAsync(true);
                        OneSignalManagerLog("PromptForPushCheck - Android - Prompt completed with: " + accepted);
                        PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT), 1);
                    }
                    else
                    {
                        PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT), 1);
                    }
                }
                else
                {
                    PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.ANDROID_PERMISSION_PROMPT), 1);
                }
            }

            // Persists the flag so the prompt is not repeated on a later launch.
            PlayerPrefs.Save();
        }
        else if (BuildID.IsIOSBuild())
        {
            if (isNotDeterminedOrDenied)
            {
                OneSignalManagerLog("PromptForPushCheck - iOS - Permission Not Determined or Denied");
                bool ans = PlayerPrefs.HasKey(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT));
                int val = PlayerPrefs.GetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT), 0);
                OneSignalManagerLog("PromptForPushCheck - iOS - HasKey - PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT = " + ans);
                OneSignalManagerLog("PromptForPushCheck - iOS - Value - PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT = " + val);
                if (val != 1)
                {
                    OneSignalManagerLog("PromptForPushCheck - iOS - Calling RequestPermissionAsync and awaiting result...");
                    var accepted = await OneSignalSDK.OneSignal.Notifications.RequestPermissionAsync(true);
                    OneSignalManagerLog("PromptForPushCheck - iOS - Prompt completed with: " + accepted);
                    PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT), 1);
                }       
                else
                {
                    PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT), 1);
                }
            }
            else
            {
                PlayerPrefs.SetInt(PlayerPrefsManager.GetPlayerPrefsIdentifier(PlayerPrefsManager.PlayerPrefsIdentifier.IOS_PERMISSION_PROMPT), 1);
            }
            
            PlayerPrefs.Save();
        }
        // Reached only after any awaited prompt resolves, which releases UpdateProcess.
        promptCheckDone = true;
    }
    /// <summary>
    /// Downloads the app ID list as JSON into the static appIDs. A request error, an empty reply or
    /// a parse exception is logged, and appIDs keeps its previous value, which StartProcess sets to
    /// null.
    /// </summary>
    public IEnumerator GetOneSignalAppIDs()
    {
        DateTime startTime = DateTime.Now;

        using (UnityWebRequest request = UnityWebRequest.Get(serverURL + "Notifications/OneSignal/OneSignalAppIDs.txt"))
        {
            yield return request.SendWebRequest();

            TimeSpan timeElapsed = DateTime.Now.Subtract(startTime);

			if (!String.IsNullOrEmpty(request.error))
			{
				// Log the request failed
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeElapsed, null, true, true);

			}
			else if (request.downloadHandler != null && !String.IsNullOrEmpty(request.downloadHandler.text))
			{
				try
				{
					appIDs = JsonMapper.ToObject<List<OneSignalAppID>>(request.downloadHandler.text);
					// Log the request success
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeElapsed, null, true, true);
				}
				catch (Exception error)
				{
					LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeElapsed, error, true, true);
				}
			}
			else
			{
				LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeElapsed, null, true, true);
			}
		}
    }
    /// <summary>
    /// Linear search in which the first entry whose key matches exactly wins. It returns "ERROR"
    /// when the list was never loaded or no key matches.
    /// </summary>
    public string GetOneSignalAppIDByKey(string key)
    {
        if (appIDs != null)
        {
            bool found = false;
            string foundID = "";
            foreach (OneSignalAppID id in appIDs)
            {
                if (id.key.Equals(key))
                {
                    found = true;
                    foundID = id.appID;
                    break;
                }
            }
            
            if (found)
            {
                OneSignalManagerLog("RETURNING APP ID FOR USER: " + foundID);
                return foundID;
            }
            else
            {
                return "ERROR";
            }
        }
        else
        {
            OneSignalManagerLog("GetOneSignalAppIDByKey(" + key + ") FAILED - NO APP IDS COLLECTED");
            return "ERROR";
        }
    }

    /// <summary>
    /// Posts the captured subscription ID and a device tag to the server once a complete
    /// subscription is observed. Whatever the outcome, it ends by lowering processingChanges and
    /// declaring its global coroutine finished, which resumes polling.
    /// </summary>
    public IEnumerator CheckPushNotificationEntries(string uniID = "")
    {
        DateTime startTime = DateTime.Now;

        // Android gets one of two tags, chosen by a second BuildID check, and iOS gets its own
        // tag. Other platforms send NOT_SET.
        string deviceOSTag = "NOT_SET";
        if (BuildID.IsAndroidBuild())
        {
            if (BuildID.IsAmazonBuild())
            {
                deviceOSTag = "Amazon Fire Tablet";
            }
            else
            {
                deviceOSTag = "Android Tablet";
            }
        }
        else if (BuildID.IsIOSBuild())
        {
            deviceOSTag = "iOS Tablet";
        }

        // Starts from the shared MCP form sections and adds the two notification fields.
        List<IMultipartFormSection> form = MCP.GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("onesignalPlayerID", capturedSubscriptionID));
        form.Add(new MultipartFormDataSection("deviceOSTag", deviceOSTag));

        using (UnityWebRequest request = UnityWebRequest.Post(serverURL + "Notifications/OneSignal/CheckNotificationEntries.php", form))
        {
            yield return request.SendWebRequest();

            TimeSpan timeElapsed = DateTime.Now.Subtract(startTime);

            if (!String.IsNullOrEmpty(request.error))
            {
                // Log the request failed
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeElapsed, null, true, true);
            }
            else if (request.downloadHandler != null && !String.IsNullOrEmpty(request.downloadHandler.text))
            {
                // Log the request success
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeElapsed, null, true, true);

                string processResult = request.downloadHandler.text;

                // The server's error replies are only logged. The settings and reminders refresh
                // below still runs for any non-empty reply.
                if (processResult == "ERROR_NO_DEVICE_OS_TAG")
                {
                    Log("CheckPushNotificationEntries(): NO VALID DEVICE OS TAG ERROR", 1);
                } 
				else if (processResult == "ERROR_NO_PLAYER_ID")
				{
                    Log("CheckPushNotificationEntries(): NO VALID SUBSCRIPTION ID OR NOT SENT", 1);
                } 

                OneSignalManagerRefreshSettingsScreenAndReminders();
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeElapsed, null, true, true);
            }
        }

        // Runs after every outcome, including failures. Without it polling would stay paused.
        processingChanges = false;
        SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
    }
    /// <summary>
    /// Asks the server whether this device should receive notifications and stores the answer in
    /// userShouldReceiveNotificationsOnThisDevice. Failures pass an incremented retry count and the
    /// success callback to callbackFailed so the caller can reissue the request.
    /// </summary>
    public IEnumerator ShouldReceiveNotifications(Action callbackSuccess, Action<int, Action> callbackFailed, int _retryNumber = 0)
    {
        DateTime startTime = DateTime.Now;

        string deviceOSTag = "NOT_SET";
        if (BuildID.IsAndroidBuild())
        {
            if (BuildID.IsAmazonBuild())
            {
                deviceOSTag = "Amazon Fire Tablet";
            }
            else
            {
                deviceOSTag = "Android Tablet";
            }
        }
        else if (BuildID.IsIOSBuild())
        {
            deviceOSTag = "iOS Tablet";
        }

        List<IMultipartFormSection> form = MCP.GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("onesignalPlayerID", capturedSubscriptionID));
        form.Add(new MultipartFormDataSection("deviceOSTag", deviceOSTag));

        using (UnityWebRequest request = UnityWebRequest.Post(serverURL + "Notifications/OneSignal/ShouldReceiveNotifications.php", form))
        {
            yield return request.SendWebRequest();

            TimeSpan timeElapsed = DateTime.Now.Subtract(startTime);

            if (!String.IsNullOrEmpty(request.error))
            {
                // Log the request failed
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeElapsed, null, true, true);

                // Pre-increment means a first attempt with 0 reports 1 to the failure callback.
                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
            else if (request.downloadHandler != null && !String.IsNullOrEmpty(request.downloadHandler.text))
            {
                string processResult = request.downloadHandler.text;

                if (processResult == "ERROR_NO_DEVICE_OS_TAG")
                {
                    Log("ShouldReceiveNotifications(): NO VALID DEVICE OS TAG ERROR", 1);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
                else if (processResult == "ERROR_NO_PLAYER_ID")
                {
                    Log("ShouldReceiveNotifications(): NO VALID SUBSCRIPTION ID OR NOT SENT", 1);
                    callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
                }
                else if (processResult == "SUCCESS_SHOULD_RECEIVE" || processResult == "SUCCESS_SHOULD_NOT_RECEIVE")
                {
                    // Log the request success
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeElapsed, null, true, true);

                    // Only these two replies change the flag and invoke callbackSuccess.
                    if (processResult == "SUCCESS_SHOULD_RECEIVE")
                    {
                        userShouldReceiveNotificationsOnThisDevice = true;
                    }

                    if (processResult == "SUCCESS_SHOULD_NOT_RECEIVE")
                    {
                        userShouldReceiveNotificationsOnThisDevice = false;
                    }

                    callbackSuccess?.Invoke();

                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeElapsed, null, true, true);

                callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
            }
        }
    }
    /// <summary>
    /// Posts the new receive setting for this device. Each callback gets the toggle, spinner, cross
    /// button and value bundled together so the caller can restore its UI. Failures carry an
    /// incremented retry count.
    /// </summary>
    public IEnumerator UpdateReceiveNotifications(Action<UpdateReceiveNotificationValues> callbackSuccess, Action<int, UpdateReceiveNotificationValues, Action<UpdateReceiveNotificationValues>> callbackFailed, GameObject toggle, GameObject spinner, GameObject crossButton, bool toggleValue, int _retryNumber = 0)
    {
        DateTime startTime = DateTime.Now;

        string deviceOSTag = "NOT_SET";
        if (BuildID.IsAndroidBuild())
        {
            if (BuildID.IsAmazonBuild())
            {
                deviceOSTag = "Amazon Fire Tablet";
            }
            else
            {
                deviceOSTag = "Android Tablet";
            }
        }
        else if (BuildID.IsIOSBuild())
        {
            deviceOSTag = "iOS Tablet";
        }

        List<IMultipartFormSection> form = MCP.GetOblavanMultipartFormSection();
        form.Add(new MultipartFormDataSection("onesignalPlayerID", capturedSubscriptionID));
        form.Add(new MultipartFormDataSection("deviceOSTag", deviceOSTag));
        // The toggle is sent as "1" for on and "0" for off.
        form.Add(new MultipartFormDataSection("shouldReceiveNotifications", toggleValue ? "1" : "0"));
		
        using (UnityWebRequest request = UnityWebRequest.Post(serverURL + "Notifications/OneSignal/UpdateReceiveNotifications.php", form))
        {
            yield return request.SendWebRequest();

            TimeSpan timeElapsed = DateTime.Now.Subtract(startTime);

            if (!String.IsNullOrEmpty(request.error))
            {
                // Log the request failed
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.FAILED, request, timeElapsed, null, true, true);

                callbackFailed?.Invoke(++_retryNumber, new UpdateReceiveNotificationValues(toggle, spinner, crossButton, toggleValue), callbackSuccess);
            }
            else if (request.downloadHandler != null && !String.IsNullOrEmpty(request.downloadHandler.text))
            {
                string processResult = request.downloadHandler.text;

                if (processResult == "ERROR_NO_DEVICE_OS_TAG")
                {
                    Log("UpdateReceiveNotifications(): NO VALID DEVICE OS TAG ERROR", 1);
                    callbackFailed?.Invoke(++_retryNumber, new UpdateReceiveNotificationValues(toggle, spinner, crossButton, toggleValue), callbackSuccess);
                } 
				else if (processResult == "ERROR_NO_PLAYER_ID_1" || processResult == "ERROR_NO_PLAYER_ID_2")
				{
                    // Either of the two player-ID error replies is treated as the same failure.
                    Log("UpdateReceiveNotifications(): NO VALID SUBSCRIPTION ID OR NOT SENT", 1);
                    callbackFailed?.Invoke(++_retryNumber, new UpdateReceiveNotificationValues(toggle, spinner, crossButton, toggleValue), callbackSuccess);
                }
				else
				{
					// Log the request success
                    LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeElapsed, null, true, true);

                    // Any non-empty reply other than the error strings above counts as success.
                    callbackSuccess?.Invoke(new UpdateReceiveNotificationValues(toggle, spinner, crossButton, toggleValue));
                }
            }
            else
            {
                LogAfterNetworkCortexRequest(NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, timeElapsed, null, true, true);

                callbackFailed?.Invoke(++_retryNumber, new UpdateReceiveNotificationValues(toggle, spinner, crossButton, toggleValue), callbackSuccess);
            }
        }
    }
	
    #endregion
    #region play services
    /// <summary>
    /// Queries Google Play Services availability through JNI on the current Unity activity and
    /// records a readable status.
    /// </summary>
    void CheckPlayServices()
    {
        OneSignalManagerLog("CheckPlayServices: CALLED");

        OneSignalManagerLog("CheckPlayServices: PLAY SERVICES OBJECT AND INSTANCE GET");
        AndroidJavaClass playServicesObject = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        AndroidJavaObject playServicesInstance = playServicesObject.CallStatic<AndroidJavaObject>("getInstance");

        OneSignalManagerLog("CheckPlayServices: UNITY PLAYER AND CURRENT ACTIVITY GET");
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        int playServicesResult = playServicesInstance.Call<int>("isGooglePlayServicesAvailable", currentActivity);
        OneSignalManagerLog("CheckPlayServices: PLAY SERVICES AVAILABLE: " + playServicesResult);
        switch (playServicesResult)
        {
            case 0: //ConnectionResult.SUCCESS
                playServicesStatus = "SUCCESS";
                break;
            case 1: //ConnectionResult.SERVICE_MISSING
                playServicesStatus = "MISSING";
                break;
            case 2: //ConnectionResult.SERVICE_VERSION_UPDATE_REQUIRED
                playServicesStatus = "UPDATE REQUIRED";
                break;
            case 3: //ConnectionResult.SERVICE_DISABLED
                playServicesStatus = "DISABLED";
                break;
            case 9: //ConnectionResult.SERVICE_INVALID
                playServicesStatus = "INVALID";
                break;
            case 18: //ConnectionResult.SERVICE_UPDATING
                playServicesStatus = "UPDATING";
                break;
        }

        // Any non-zero result disables notifications. Codes not in the switch leave
        // playServicesStatus at the empty value set by StartProcess.
        if (playServicesResult != 0) //Not SUCCESS so no notifications by default
        {
            doNotifications = false;
        }
        OneSignalManagerLog("CheckPlayServices: PLAY SERVICES STATUS: " + playServicesStatus);
    }
    #endregion
    #region util
    /// <summary>
    /// Finds the settings canvas and the reminders popup by object name and calls ReinitialiseCheck
    /// on whichever is present with its component. Missing objects are skipped.
    /// </summary>
    void OneSignalManagerRefreshSettingsScreenAndReminders()
    {
        if (GameObject.Find("SettingsCanvas") != null && GameObject.Find("SettingsCanvas").GetComponent<Settings_Screen>() != null)
        {
            GameObject.Find("SettingsCanvas").GetComponent<Settings_Screen>().ReinitialiseCheck();
        }
        if (GameObject.Find("RemindersPopup(Clone)") != null && GameObject.Find("RemindersPopup(Clone)").GetComponent<RemindersPopup>() != null)
        {
            GameObject.Find("RemindersPopup(Clone)").GetComponent<RemindersPopup>().ReinitialiseCheck();
        }
    }
    #endregion
}
