/*
 * Builds and runs the settings popup, which holds sound, music, notification, equipment and
 * screen-size or resolution controls. Start sets the static init flag and calls
 * SetupSettingsPopup. That method chooses the resolution or screen-size dropdown for the build,
 * starts SolriVioUtility.Init if it has not run, and starts NotificationToggleCheck. The check
 * waits for the OneSignal manager to settle and ends in ContinueStart, which loads the stored
 * values into the controls, shows the main panel and turns event handling back on. The UI handlers
 * write changes to SoundManager, PlayerPrefs, MCP or OneSignalManager. Failed network requests are
 * retried, and after a few failures an error popup with a retry action appears.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.SceneManagement;


public class Settings_Screen : MonoBehaviour
{
    /// <summary>
    /// Only Main has work in InitState and CleanUpState, so switching to Personalize just hides the
    /// main panel.
    /// </summary>
    public enum InternalState
    {
        Main,
        Personalize
    }
    
    public GameObject localCanvas;
    public GameObject mainPanel;
    public Toggle muteObj;
    public Toggle musicMuteObj;
    public Slider volumeObj;
    public Slider musicObj;
    public TextMeshProUGUI avatarObj;
    public Toggle notificationsObj;
    public GameObject crossButton;
    public TMP_Dropdown screenSizeDropdown;
    public GameObject screenSizeText;
    public GameObject oneSignalObj;
    public TMP_Dropdown resDropdown;
    public GameObject waitingPopup;
    public Toggle equipmentObj;
    
    /// <summary>
    /// Stays true until ContinueStart finishes. SliderChangeClick checks it as well as
    /// doEventHandlers, so slider values set during setup are not written back to PlayerPrefs.
    /// </summary>
    private bool isInInit = true;
    
    /// <summary>
    /// Cleared while code assigns toggle, slider and dropdown values, because Unity raises the
    /// controls' change events on those assignments. Every UI handler here does nothing while this
    /// is false.
    /// </summary>
    private bool doEventHandlers = true;
    
    private InternalState internalState;
    
    /// <summary>
    /// The order matches screenSizeDropdown options 0 to 3, so ContinueStart casts the stored
    /// window-size index straight to this enum; for example, 2 becomes MEDIUM.
    /// </summary>
    public enum ToggleState
    {
        FULLSCREEN,
        LARGE,
        MEDIUM,
        SMALL
    }
    
    private ToggleState desktopScreenSizeToggleState = ToggleState.LARGE;
    
    /// <summary>
    /// Static, so every settings instance shares it. Start sets it, ContinueStart clears it, and
    /// ReinitialiseCheck does nothing while it is true.
    /// </summary>
    public static bool inInitPhase = false; 

    void Start()
    {
        inInitPhase = true;
        SetupSettingsPopup();
    }

    /// <summary>
    /// On regaining focus with a logged-in user, this resets the manager's cached permission to
    /// NotDetermined and clears its cached subscription state. It then sets
    /// checkForPermissionState, which the waiting loop in NotificationToggleCheck treats as busy.
    /// Nothing happens if notifications are off or a permission check is already pending.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus && MCP.userInfo != null && OneSignalManager.Instance != null)
        {
            if (OneSignalManager.Instance.doNotifications && !OneSignalManager.Instance.checkForPermissionState)
            {
                OneSignalManager.Instance.checkForPermissionState = true;
                OneSignalManager.Instance.currentNotificationPermission = OneSignalSDK.Notifications.Models.NotificationPermission.NotDetermined;
                OneSignalManager.Instance.currentPushSubscriptionState = null;
            }
        }
    }

    /// <summary>
    /// Can run more than once; OnScreenSizeSelected calls it again after a window change. Handlers
    /// stay off from here until ContinueStart re-enables them at the end of the notification check.
    /// </summary>
    public void SetupSettingsPopup()
    {
        doEventHandlers = false;

        if (BuildID.IsMobileBuild())
        {
            if (OneSignalManager.Instance != null)
            {
                // Mobile builds force a fresh permission check here in the same way
                // OnApplicationFocus does.
                if (OneSignalManager.Instance.doNotifications && !OneSignalManager.Instance.checkForPermissionState)
                {
                    OneSignalManager.Instance.checkForPermissionState = true;
                    OneSignalManager.Instance.currentNotificationPermission = OneSignalSDK.Notifications.Models.NotificationPermission.NotDetermined;
                    OneSignalManager.Instance.currentPushSubscriptionState = null;
                }
            }
            // Mobile builds show the resolution dropdown and desktop builds show the screen-size
            // dropdown. On any other build neither dropdown's visibility is changed.
            resDropdown.gameObject.SetActive(true);
            screenSizeDropdown.gameObject.SetActive(false);
        }
        else if (BuildID.IsDesktopBuild())
        {
            resDropdown.gameObject.SetActive(false);
            screenSizeDropdown.gameObject.SetActive(true);
        }

        Debug.Log("Settings screen start");
        // Started without waiting, so ContinueStart can run before SolriVioUtility.Init has
        // finished.
        if (!SolriVioUtility.isInit)
        {
            StartCoroutine(SolriVioUtility.Init());
        }

        // ContinueStart is reached only through this coroutine and its success callback, so
        // controls stay unfilled and handlers stay off until this finishes.
        StartCoroutine(NotificationToggleCheck());
    }

    /// <summary>
    /// Re-runs only the notification check and ContinueStart, not the dropdown selection. It is
    /// skipped while a settings screen is still in its first setup.
    /// </summary>
    public void ReinitialiseCheck()
    {
        if (!inInitPhase)
            StartCoroutine(NotificationToggleCheck());
    }

    /// <summary>
    /// Final step of setup. The equipment toggle only shows outside OblavanSessions_Screen and only
    /// when the profile's equipmentMode is not negative; 1 means on.
    /// </summary>
    private void ContinueStart()
    {
        // The toggle shows only outside OblavanSessions_Screen and only when equipmentMode is zero
        // or more.
        if (equipmentObj != null)
            equipmentObj.gameObject.SetActive(SceneManager.GetActiveScene().name != "OblavanSessions_Screen" && MCP.userInfo.memberProfile.equipmentMode >= 0);
        // Only the equipment lines are guarded by the null check; the rest need every control
        // assigned.
        if (equipmentObj != null)
            equipmentObj.isOn = MCP.userInfo.memberProfile.equipmentMode == 1;
        // Each volume slider can be used only while its matching enable toggle is on;
        // ToggleSoundEnabled and OnMusicToggle keep this link after setup.
        muteObj.isOn = SoundManager.Instance.GetSoundEnabled();
        volumeObj.interactable = muteObj.isOn;
        musicMuteObj.isOn = SoundManager.Instance.GetBackgroundMusicEnabled();
        musicObj.interactable = musicMuteObj.isOn;
        volumeObj.normalizedValue = SoundManager.Instance.GetSoundVolume();
        musicObj.normalizedValue = SoundManager.Instance.GetBackgroundMusicVolume();
        if (BuildID.IsMobileBuild())
        {
            screenSizeDropdown.gameObject.SetActive(false);
            screenSizeText.SetActive(false);
            // The options are indexed 0 to 3, so the dropdown needs at least four entries.
            resDropdown.options[0].text = MCP.Text("settings_resolution_label01");
            resDropdown.options[1].text = MCP.Text("settings_resolution_label02");
            resDropdown.options[2].text = MCP.Text("settings_resolution_label03");
            resDropdown.options[3].text = MCP.Text("settings_resolution_label04");
            // A missing key reads as 0 and selects the first option. A stored value outside the
            // option count would throw on the options lookup below.
            int resolution = PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.RESOLUTION_LEVEL));
            resDropdown.value = resolution;
            resDropdown.captionText.text = resDropdown.options[resolution].text;
            MCP.SetResolutionLevel(resolution);
        }
        else if(BuildID.IsDesktopBuild())
        {
            screenSizeDropdown.options[0].text = MCP.Text("settings_screensize_label00");
            screenSizeDropdown.options[1].text = MCP.Text("settings_screensize_label01");
            screenSizeDropdown.options[2].text = MCP.Text("settings_screensize_label02");
            screenSizeDropdown.options[3].text = MCP.Text("settings_screensize_label03");
            // The stored index selects the option and, cast to ToggleState, is applied to the
            // window at once.
            int windowSize = PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.DESKTOP_WINDOW_SIZE));
            screenSizeDropdown.value = windowSize;
            screenSizeDropdown.captionText.text = screenSizeDropdown.options[windowSize].text;
            desktopScreenSizeToggleState = (ToggleState)windowSize;
            MCP.ChangeDesktopWindow(desktopScreenSizeToggleState);
        }
        // Runs CleanUpState for the current state and then InitState for Main, so the main panel
        // ends up shown even if Main was already current.
        ChangeState(InternalState.Main);
        // These flags are cleared last so that none of the value assignments above trigger the
        // handlers.
        isInInit = false;
        inInitPhase = false;
        doEventHandlers = true;
    }
    
    /// <summary>
    /// Ignores its parameter and reads resDropdown.value instead, then applies that level and
    /// refreshes the caption.
    /// </summary>
    public void SetResolutionQuality(int i)
    {
        if (doEventHandlers)
        {
            int qualitylevel = resDropdown.value;
            MCP.SetResolutionLevel(qualitylevel);

            //Change the text
            resDropdown.captionText.text = resDropdown.options[qualitylevel].text;
        }
    }

    /// <summary>
    /// Hides the notification toggle first and shows it again only if the success path finds a
    /// subscribed, authorized device. Only mobile builds that are not Amazon and not the editor
    /// wait on the manager; every other build goes straight to ContinueStart.
    /// </summary>
    private IEnumerator NotificationToggleCheck()
    {
        notificationsObj.gameObject.SetActive(false);
        notificationsObj.transform.Find("Background").gameObject.SetActive(false);

        if (BuildID.IsMobileBuild() && !BuildID.IsAmazonBuild() && !BuildID.IsUnityEditor())
        {
            if (OneSignalManager.Instance != null)
            {
                while (OneSignalManager.Instance.processingChanges ||
                      OneSignalManager.Instance.checkForPermissionState || OneSignalManager.Instance.checkForSubscriptionState)
                {
                    // oneSignalObj is shown as a waiting indicator while the manager is busy.
                    // Every path below hides it or skips it.
                    if (!oneSignalObj.activeInHierarchy)
                    {
                        oneSignalObj.SetActive(true);
                    }
                    yield return null;
                }

                // If doNotifications is false or the manager is missing, setup carries on without
                // the notification toggle.
                if (OneSignalManager.Instance.doNotifications)
                {
                    OneSignalManager.OneSignalManagerSubscriptionState subscriptionState = OneSignalManager.Instance.GetCurrentPushSubscriptionState();
                    // With an ID and push token, the server is asked whether this device should
                    // receive notifications. Without them, the success handler runs directly, and
                    // its own subscription check then hides the toggle.
                    if(OneSignalManager.Instance.IsSubscribedWithIDAndPushToken(subscriptionState))
                    {
                        StartCoroutine(OneSignalManager.Instance.ShouldReceiveNotifications(ShouldReceiveNotificationsNotificationToggleCheckSuccess,
                                                                                          ShouldReceiveNotificationsNotificationToggleCheckFailed));
                    }
                    else
                    {
                        ShouldReceiveNotificationsNotificationToggleCheckSuccess();
                    }
                }
                else
                {
                    oneSignalObj.SetActive(false);
                    ContinueStart();
                }
            }
            else
            {
                MCP.Log("ONESIGNAL MANAGER NOT FOUND", 1);
                ContinueStart();
            }
        }
        else
        {
            ContinueStart();
        }

        yield return null;
    }

    /// <summary>
    /// Shows the toggle and sets it from userShouldReceiveNotificationsOnThisDevice only when the
    /// device is subscribed and permission is authorized. In every case it then hides the waiting
    /// indicator and finishes setup through ContinueStart.
    /// </summary>
    private void ShouldReceiveNotificationsNotificationToggleCheckSuccess()
    {
        if (OneSignalManager.Instance.IsSubscribedWithIDAndPushToken(OneSignalManager.Instance.GetCurrentPushSubscriptionState()) && OneSignalManager.Instance.IsCurrentNotificationPermissionAuthorized())
        {
            notificationsObj.gameObject.SetActive(true);
            notificationsObj.transform.Find("Background").gameObject.SetActive(true);
            notificationsObj.GetComponent<Toggle>().isOn = OneSignalManager.Instance.userShouldReceiveNotificationsOnThisDevice;
        }
        else
        {
            notificationsObj.gameObject.SetActive(false);
            notificationsObj.transform.Find("Background").gameObject.SetActive(false);
        }

        oneSignalObj.SetActive(false);
        ContinueStart();
    }
    
    public void RetryShouldReceiveNotificationsNotificationToggleCheck(Action success)
    {
        ShouldReceiveNotificationsNotificationToggleCheckFailed(0, success);
    }
    
    /// <summary>
    /// For retry numbers 0 to 3 the request starts again, passing the number back. At 4 or more an
    /// error popup appears, and its retry action restarts the count at 0.
    /// </summary>
    public void ShouldReceiveNotificationsNotificationToggleCheckFailed(int _retryNumber, Action success)
    {
        if(_retryNumber > 3)
        {
            MCP.CreateErrorPopup(RetryShouldReceiveNotificationsNotificationToggleCheck, success, GameObject.Find("Canvas"));
        }
        else
        {
            StartCoroutine(OneSignalManager.Instance.ShouldReceiveNotifications(success, ShouldReceiveNotificationsNotificationToggleCheckFailed, _retryNumber));
        }
    }
    
    /// <summary>
    /// Ignores its parameter. It maps dropdown values 0 to 3 to the four window states, and any
    /// other value counts as MEDIUM. It then applies the window and re-runs SetupSettingsPopup, so
    /// ContinueStart reloads the window size from PlayerPrefs and applies it again.
    /// </summary>
    public void OnScreenSizeSelected(int i)
    {
        if (doEventHandlers)
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick);
            switch (screenSizeDropdown.value)
            {
                case 0:
                    ToggleFull();
                    break;
                case 1:
                    ToggleLarge();
                    break;
                case 2:
                    ToggleMedium();
                    break;
                case 3:
                    ToggleSmall();
                    break;
                default:
                    ToggleMedium();
                    break;
            }
            MCP.ChangeDesktopWindow(desktopScreenSizeToggleState);
            SetupSettingsPopup();
        }
    }

    /// <summary>
    /// This and the three methods below only set desktopScreenSizeToggleState. Nothing changes on
    /// screen until MCP.ChangeDesktopWindow is called.
    /// </summary>
    public void ToggleFull()
    {
        if (desktopScreenSizeToggleState != ToggleState.FULLSCREEN)
        {
            desktopScreenSizeToggleState = ToggleState.FULLSCREEN;
        }
    }

    public void ToggleLarge()
    {
        if (desktopScreenSizeToggleState != ToggleState.LARGE)
        {
            desktopScreenSizeToggleState = ToggleState.LARGE;
        }
    }

    public void ToggleMedium()
    {
        if (desktopScreenSizeToggleState != ToggleState.MEDIUM)
        {
            desktopScreenSizeToggleState = ToggleState.MEDIUM;
        }
    }

    public void ToggleSmall()
    {
        if (desktopScreenSizeToggleState != ToggleState.SMALL)
        {
            desktopScreenSizeToggleState = ToggleState.SMALL;
        }
    }

    public void CleanUpState( InternalState _state )
    {
        switch (_state)
        {
            case InternalState.Main:
            {
				mainPanel.SetActive(false);
                break;
            }
            default:
                break;
        }
    }
    
    public void InitState( InternalState _state )
    {
        switch (_state)
        {
            case InternalState.Main:
            {
				mainPanel.SetActive(true);
                break;
            }
            default:
                break;
        }
    }
    
    /// <summary>
    /// Cleans up the old state before setting up the new one, so an InternalState with no case in
    /// either switch leaves the main panel hidden.
    /// </summary>
    public void ChangeState( InternalState _state )
	{	
        CleanUpState(internalState);
		internalState = _state;
        InitState(internalState);
	}
    
    /// <summary>
    /// An overload that takes an int, for callbacks that pass one. The value is cast without a
    /// range check.
    /// </summary>
    public void ChangeState( int _state )
	{	
        CleanUpState(internalState);
		internalState = (InternalState)_state;
        InitState(internalState);
	}
	
    public void ChangeAvatar( int _value )
    {

    }

    /// <summary>
    /// One toggle drives both sound effects and speech. Its state is saved as 1 or 0 and written to
    /// disk straight away.
    /// </summary>
    public void ToggleSoundEnabled()
    {
        if (doEventHandlers)
        {
            SoundManager.Instance.SetSoundEnabled(muteObj.isOn);
            SoundManager.Instance.SetSpeechEnabled(muteObj.isOn);
            volumeObj.interactable = muteObj.isOn;
            PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_ENABLED), muteObj.isOn ? 1 : 0);
            PlayerPrefs.Save();
            SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        }
    }

    /// <summary>
    /// Background music is started whenever SoundManager reports none playing. The enable flag is
    /// then saved as 1 or 0.
    /// </summary>
    public void OnMusicToggle()
    {
        if (doEventHandlers)
        {
            // The second argument is false inside OblavanSessions_Screen.
            SoundManager.Instance.SetBackgroundMusicEnabled(musicMuteObj.isOn, SceneManager.GetActiveScene().name != "OblavanSessions_Screen");
            if (!SoundManager.Instance.IsBackgroundMusicPlaying())
                SoundManager.Instance.StartBackgroundMusic();
            musicObj.interactable = musicMuteObj.isOn;
            PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_ENABLED), musicMuteObj.isOn ? 1 : 0);
            PlayerPrefs.Save();
            SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        }
    }

    /// <summary>
    /// Sends the toggle's value as 1 or 0 only for profiles whose equipmentMode is zero or more.
    /// The local profile is updated only when UpdateEquipmentModeSuccess runs.
    /// </summary>
    public void OnEquipmentToggle()
    {
        if (doEventHandlers)
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick);

            if (MCP.userInfo.memberProfile.equipmentMode >= 0)
            {
                StartCoroutine(MCP.UpdateEquipmentMode(UpdateEquipmentModeSuccess, UpdateEquipmentModeFailed, equipmentObj.isOn ? 1 : 0));
            }
        }
    }

    void UpdateEquipmentModeSuccess()
    {
        MCP.userInfo.memberProfile.equipmentMode = equipmentObj.isOn ? 1 : 0;
    }

    private void RetryUpdateEquipmentMode(int value, Action success)
    {
        UpdateEquipmentModeFailed(0, value, success);
    }

    /// <summary>
    /// Uses the same retry rule as the notification check: retry numbers 0 to 3 resend the value,
    /// and 4 or more show an error popup whose retry starts again at 0.
    /// </summary>
    private void UpdateEquipmentModeFailed(int _retryNumber, int value, Action success)
    {
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup(RetryUpdateEquipmentMode, value, success, GameObject.Find("Canvas"));
        }
        else
        {
            StartCoroutine(MCP.UpdateEquipmentMode(success, UpdateEquipmentModeFailed, value, _retryNumber));
        }
    }

    /// <summary>
    /// When notifications are enabled, this hides the toggle and close button and shows the waiting
    /// popup while the request runs. The three objects and the chosen value go with the request, so
    /// the callbacks can restore them.
    /// </summary>
    public void OnNotificationToggle()
    {
        if (doEventHandlers)
        {
            if (OneSignalManager.Instance != null)
            {
                if (OneSignalManager.Instance.doNotifications)
                {
                    notificationsObj.gameObject.SetActive(false);
                    crossButton.SetActive(false);
                    waitingPopup.SetActive(true);
                    StartCoroutine(OneSignalManager.Instance.UpdateReceiveNotifications(UpdateReceiveNotificationsSuccess,
                                                                                        UpdateReceiveNotificationsFailed, 
                                                                                        notificationsObj.gameObject, waitingPopup, crossButton, notificationsObj.isOn));
                }
                else
                {
                    doEventHandlers = false;
                    notificationsObj.gameObject.SetActive(false);
                    crossButton.SetActive(true);
                    waitingPopup.SetActive(false);
                    doEventHandlers = true;
                }
            }
            else
            {
                MCP.Log("ONESIGNAL MANAGER NOT FOUND", 1);
            }
        }
    }

    /// <summary>
    /// Handlers are turned off around the visibility changes so that they cannot fire a toggle
    /// event.
    /// </summary>
    private void UpdateReceiveNotificationsSuccess(MCP.UpdateReceiveNotificationValues values)
    {
        doEventHandlers = false;
        values.toggle.SetActive(true);
        values.crossButton.SetActive(true);
        values.spinner.SetActive(false);
        doEventHandlers = true;
    }

    /// <summary>
    /// The error popup calls this. It shows the spinner again before restarting the request count
    /// at 0.
    /// </summary>
    private void RetryUpdateReceiveNotifications(MCP.UpdateReceiveNotificationValues values, Action<MCP.UpdateReceiveNotificationValues> success)
    {
        doEventHandlers = false;
        values.toggle.SetActive(false);
        values.crossButton.SetActive(false);
        values.spinner.SetActive(true);
        doEventHandlers = true;
        UpdateReceiveNotificationsFailed(0, values, success);
    }

    /// <summary>
    /// After the fourth failed retry, this restores the toggle and close button, hides the spinner,
    /// and offers a retry popup. Below that count it resends with the same toggle value.
    /// </summary>
    private void UpdateReceiveNotificationsFailed(int _retryNumber, MCP.UpdateReceiveNotificationValues values, Action<MCP.UpdateReceiveNotificationValues> success)
    {
        if (_retryNumber > 3)
        {
            doEventHandlers = false;
            values.toggle.SetActive(true);
            values.crossButton.SetActive(true);
            values.spinner.SetActive(false);
            doEventHandlers = true;
            MCP.CreateErrorPopup(RetryUpdateReceiveNotifications, values, success, GameObject.Find("Canvas"));
        }
        else
        {
            StartCoroutine(OneSignalManager.Instance.UpdateReceiveNotifications(success, UpdateReceiveNotificationsFailed, values.toggle, values.spinner, values.crossButton, values.toggleValue, _retryNumber));
        }
    }

    /// <summary>
    /// Destroys the whole GameObject this component is on, not only the panel.
    /// </summary>
    public void Cancel()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        Destroy(gameObject);
    }

    /// <summary>
    /// Does nothing for any type other than "Music" or "Sound". Each saves its slider's
    /// normalizedValue, from 0 to 1, and applies it to SoundManager.
    /// </summary>
    public void SliderChangeClick(string type)
    {
        if (!isInInit && doEventHandlers)
        {
            if (type == "Music")
            {
                PlayerPrefs.SetFloat(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_VOLUME), musicObj.normalizedValue);
                PlayerPrefs.Save();
                SoundManager.Instance.SetBackgroundMusicVolume(musicObj.normalizedValue);
            }
            if (type == "Sound")
            {
                PlayerPrefs.SetFloat(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_VOLUME), volumeObj.normalizedValue);
                PlayerPrefs.Save();
                SoundManager.Instance.SetSFXVolume(volumeObj.normalizedValue);
                
                // update the centralised cache of sound for using 3d speech with unity objects in insight mode
                if (InsightManager.Instance != null)
                    InsightManager.Instance.UpdateSoundCaches(SoundManager.Instance.GetSoundEnabled(), SoundManager.Instance.GetSoundVolume());
            }
        }
    }
}
