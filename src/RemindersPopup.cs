/*
 * Runs a popup for viewing, re-timing and switching on or off two daily session reminders. Start
 * runs Initialise, which waits for OneSignalManager to finish its permission and subscription
 * checks. CheckPushNotificationInformation and RemindersModeCheck then set the mode, and
 * SetDisplay shows either the editable panel or an instructions panel. An edit or a toggle changes
 * the shared MCP.remindersData list in place, uploads it, reloads it through SetDisplay, then
 * cancels and may reschedule that session's notification, each step started from the previous
 * step's success callback. Native pickers only record a time and a session number, and Update
 * performs the edit.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using pingak9;

/// <summary>
/// Picks which panel SetDisplay shows; Initialise resets it to ABLE_TO_DO_REMINDERS, and on device
/// builds RemindersModeCheck can switch it to UNABLE_TO_DO_REMINDERS.
/// </summary>
public enum RemindersPopupMode {
	ABLE_TO_DO_REMINDERS,
	UNABLE_TO_DO_REMINDERS
}

public class RemindersPopup : MonoBehaviour
{
	/// <summary>
	/// Static, so the value is shared by every instance and outlives a destroyed popup; it is only
	/// meaningful once Initialise has reached CheckPushNotificationInformation.
	/// </summary>
	public static RemindersPopupMode mode;
	public GameObject notificationsEnabledPanel, notificationsDisabledPanel, errorTextObj, waitingPopup, oneSignalPopup;
	public GameObject[] toggleButtons;
	public GameObject sessionOneReminderObj, sessionTwoReminderObj, lineSeparatorObj; //Session two text objects to check if there is only one reminder for maintenance users
	public TextMeshProUGUI bulletText2Obj;
	public TextMeshProUGUI[] timeTexts;
	public GameObject timeDebugInputFieldParent;
	public TMP_InputField timeDebugInputField;
	public Sprite uncheckedToggle;
	public Sprite[] ticks;
	/// <summary>
	/// Working copies of the two session times, always on today's date; comparisons use only hour
	/// and minute. They start as 08:00 and 19:30 and are replaced by stored times in SetTimeText,
	/// by the pickers or by the debug field.
	/// </summary>
	public DateTime selectedTime1, selectedTime2;
	/// <summary>
	/// The previous time is captured before an edit overwrites reminder_time, so the cancel success
	/// handler can skip rescheduling when the time did not change.
	/// </summary>
	private string currentEditReminderTimeProcessID = string.Empty, currentEditReminderTimeProcessPreviousTime = string.Empty;
	private string currentToggleReminderIsActiveProcessID = string.Empty;
	/// <summary>
	/// Set by SelectTime12H before the Android picker methods run, because PickTime112H and
	/// PickTime212H pass it to the dialog.
	/// </summary>
	private AndroidJavaObject activity;
	/// <summary>
	/// OnPickerClosed only receives a DateTime, so this records which session opened the picker.
	/// </summary>
	private int currentSelectedReminderForIOS = 0; //0 - NULL, 1 - Session 1, 2 - Session 2.

	//Platform specific
	private bool editProcessBeingUsed = false;
	/// <summary>
	/// Set when EditTimeWithPicker opens the debug field for a session; DebugTimeFieldSelectProcess
	/// reads them to know which time the typed value belongs to.
	/// </summary>
	private bool debugInputFieldPresentForSessionOne = false;
	private bool debugInputFieldPresentForSessionTwo = false;
	/// <summary>
	/// The ToEdit fields hold the position in MCP.remindersData from FindReminderIndexInData (-1
	/// when absent), the Number fields the zero-based session index, e.g. "sessions2" gives 1.
	/// Success callbacks read them later, so an edit or toggle started before a chain finishes
	/// replaces the values that chain uses.
	/// </summary>
	private int currentEditReminderTimeProcessReminderToEdit, currentEditReminderTimeProcessNumber;
	private int currentToggleReminderIsActiveProcessReminderToEdit, currentToggleReminderIsActiveProcessNumber;
	/// <summary>
	/// True when the last toggle switched the reminder on; after the reload it chooses between
	/// cancel-then-reschedule and cancel only.
	/// </summary>
	private bool currentToggleReminderIsActiveProcessFlippedActive;
	/// <summary>
	/// Hand-off from the picker callbacks: 1 or 2 names the session to save and -1 means nothing is
	/// pending. Update polls it and EditReminderTimeProcess resets it.
	/// </summary>
	public int editReminderParameterForMainThread = -1;
	public static bool inInitPhase = false;

	/// <summary>
	/// Set before the coroutine starts so a ReinitialiseCheck in the same frame is ignored.
	/// </summary>
	private void Start() {
		inInitPhase = true;
		StartCoroutine(Initialise());
	}

	/// <summary>
	/// On regaining focus OneSignalManager is told to recheck permission and its cached permission
	/// and subscription state are cleared, so the wait in Initialise blocks until fresh values are
	/// read. Skipped when no user is loaded, notifications are off, or a check is already running.
	/// </summary>
	private void OnApplicationFocus(bool focus) {
		if (focus && MCP.userInfo != null && OneSignalManager.Instance != null && OneSignalManager.Instance.doNotifications && !OneSignalManager.Instance.checkForPermissionState) {
			OneSignalManager.Instance.checkForPermissionState = true;
			OneSignalManager.Instance.currentNotificationPermission = OneSignalSDK.Notifications.Models.NotificationPermission.Default;
			OneSignalManager.Instance.currentPushSubscriptionState = null;
		}
	}

	public void ReinitialiseCheck()
    {
		// inInitPhase stays true from Start until SetDisplay runs, or until the check finds
		// notifications unavailable, so a re-initialise request
		// cannot start a second Initialise while the first is still waiting.
		if (inInitPhase)
			return;
		StartCoroutine(Initialise());
	}

	public IEnumerator Initialise()
	{
		// Session two and its separator stay hidden until SetDisplay decides from the maintenance
		// check whether to show them.
		sessionTwoReminderObj.SetActive(false);
		lineSeparatorObj.SetActive(false);
		oneSignalPopup.SetActive(false);
		if (BuildID.IsMobileBuild() && !BuildID.IsUnityEditor() && OneSignalManager.Instance != null) {
			if (OneSignalManager.Instance.doNotifications && !OneSignalManager.Instance.checkForPermissionState) {
				OneSignalManager.Instance.checkForPermissionState = true;
				OneSignalManager.Instance.currentNotificationPermission = OneSignalSDK.Notifications.Models.NotificationPermission.Default;
				OneSignalManager.Instance.currentPushSubscriptionState = null;
			}
			// Polls once per frame until OneSignalManager is neither processing nor checking
			// permission or subscription, keeping the OneSignal popup up for the whole wait;
			// desktop and editor builds skip the wait.
			while (OneSignalManager.Instance.processingChanges || OneSignalManager.Instance.checkForPermissionState || OneSignalManager.Instance.checkForSubscriptionState)
            {
				if (!oneSignalPopup.activeInHierarchy)
					oneSignalPopup.SetActive(true);
				yield return null;
			}
			oneSignalPopup.SetActive(false);
		}
		waitingPopup.SetActive(true);
		// Starts from ABLE; desktop and editor builds never run RemindersModeCheck, so they keep
		// it.
		mode = RemindersPopupMode.ABLE_TO_DO_REMINDERS;
		CheckPushNotificationInformation();
		yield return null;
	}

	private void Update() {
		if(editReminderParameterForMainThread != -1 && !editProcessBeingUsed) {
			EditReminderTime("sessions" + editReminderParameterForMainThread.ToString());
		}
	}

	public void DebugTimeFieldSelectProcess() {
		// Empty input does nothing. If both rows were tapped, both flags are set and each block
		// parses the same text.
		if (timeDebugInputField.text.Length > 0) {
			if(debugInputFieldPresentForSessionOne) {
				try {
					SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
					// E.g. "07:45" becomes today at 07:45 and is saved through EditReminderTime. A
					// parse failure jumps to the catch, which clears the text and flag but leaves
					// the field showing, since hiding it comes after the parse.
					selectedTime1 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + timeDebugInputField.text);
					timeDebugInputFieldParent.gameObject.SetActive(false);
					debugInputFieldPresentForSessionOne = false;
					timeDebugInputField.text = String.Empty;
					EditReminderTime("sessions1");
				}
				catch (Exception ex) {
					MCP.Log("TIME DEBUG FIELD FOR REMINDER 1 - INVALID INPUT - ERROR: " + ex.Message + ", " + ex.StackTrace, 1);
					debugInputFieldPresentForSessionOne = false;
					timeDebugInputField.text = String.Empty;
				}
			}
			if (debugInputFieldPresentForSessionTwo) {
				try {
					SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
					selectedTime2 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + timeDebugInputField.text);
					timeDebugInputFieldParent.gameObject.SetActive(false);
					debugInputFieldPresentForSessionTwo = false;
					timeDebugInputField.text = String.Empty;
					EditReminderTime("sessions2");
				}
				catch (Exception ex) {
					MCP.Log("TIME DEBUG FIELD FOR REMINDER 2 - INVALID INPUT - ERROR: " + ex.Message + ", " + ex.StackTrace, 1);
					debugInputFieldPresentForSessionTwo = false;
					timeDebugInputField.text = String.Empty;
				}
			}
		}
	}

	private void CheckPushNotificationInformation() {
		// Device builds go through the OneSignal checks; desktop and the editor go straight to the
		// success path and so always show the editable panel.
		if (BuildID.IsMobileBuild() && !BuildID.IsUnityEditor()) {
			CheckPushNotificationInformationMobileProcess();
		}
		else if(BuildID.IsDesktopBuild() || BuildID.IsUnityEditor()) {
			ShouldReceiveNotificationsCheckPushNotificationInformationSuccess();
		}
	}

	private void CheckPushNotificationInformationMobileProcess() {
		if (OneSignalManager.Instance != null) {
			if (OneSignalManager.Instance.doNotifications) {
                OneSignalManager.OneSignalManagerSubscriptionState pushSubscriptionState = OneSignalManager.Instance.GetCurrentPushSubscriptionState();
				// Only a device subscribed with an id and a push token runs
				// ShouldReceiveNotifications; otherwise the success path runs at once and
				// RemindersModeCheck picks the mode from the current state.
				if (OneSignalManager.Instance.IsSubscribedWithIDAndPushToken(pushSubscriptionState)) {
					waitingPopup.SetActive(true);
					StartCoroutine(OneSignalManager.Instance.ShouldReceiveNotifications(ShouldReceiveNotificationsCheckPushNotificationInformationSuccess, ShouldReceiveNotificationsCheckPushNotificationInformationFailed, 0));
				}
				else {
					ShouldReceiveNotificationsCheckPushNotificationInformationSuccess();
				}
			}
			else {
				// With notifications off, init ends here without SetDisplay, so this popup
				// switches on neither panel.
				waitingPopup.SetActive(false);
				inInitPhase = false;
			}
		}
		else {
			MCP.Log("ONESIGNAL MANAGER NOT FOUND", 1);
			waitingPopup.SetActive(false);
			inInitPhase = false;
		}
	}

	private void ShouldReceiveNotificationsCheckPushNotificationInformationSuccess() {
		waitingPopup.SetActive(false);
		if (BuildID.IsMobileBuild() && !BuildID.IsUnityEditor()) {
			RemindersModeCheck();
		}
		// Defaults used by the ordering check in the edit and toggle processes until SetTimeText
		// replaces them; 08:00 against 19:30 compares as earlier, so a first edit is not refused.
		selectedTime1 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " 08:00");
		selectedTime2 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " 19:30");
		SetDisplay(SetDisplayStartSuccess);
	}

	private void RemindersModeCheck() {
		OneSignalManager.OneSignalManagerSubscriptionState pushSubscriptionState = OneSignalManager.Instance.GetCurrentPushSubscriptionState();
		// UNABLE when any one holds: not subscribed, permission not authorised, or subscribed but
		// flagged as not receiving on this device. E.g. subscribed and authorised with
		// userShouldReceiveNotificationsOnThisDevice false gives UNABLE.
		if (!pushSubscriptionState.isSubscribed || !OneSignalManager.Instance.IsCurrentNotificationPermissionAuthorized() || (pushSubscriptionState.isSubscribed && !OneSignalManager.Instance.userShouldReceiveNotificationsOnThisDevice)) {
			mode = RemindersPopupMode.UNABLE_TO_DO_REMINDERS;
		}
		else {
			mode = RemindersPopupMode.ABLE_TO_DO_REMINDERS;
		}
	}

	/// <summary>
	/// Called from the error popup; shows the waiting popup again and restarts the chain with a
	/// count of 0.
	/// </summary>
	public void RetryShouldReceiveNotificationsCheckPushNotificationInformation(Action success) {
		waitingPopup.SetActive(true);
		ShouldReceiveNotificationsCheckPushNotificationInformationFailed(0, success);
	}

	/// <summary>
	/// Re-runs ShouldReceiveNotifications with the count it is handed until that count exceeds 3,
	/// then shows an error popup. This popup is parented to the object named "Canvas", while the
	/// other error popups use this popup's parent.
	/// </summary>
	public void ShouldReceiveNotificationsCheckPushNotificationInformationFailed(int _retryNumber, Action success) {
		if (_retryNumber > 3) {
			waitingPopup.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryShouldReceiveNotificationsCheckPushNotificationInformation, success, GameObject.Find("Canvas"));
		}
		else {
			StartCoroutine(OneSignalManager.Instance.ShouldReceiveNotifications(success, ShouldReceiveNotificationsCheckPushNotificationInformationFailed, _retryNumber));
		}
	}

	/// <summary>
	/// The success callback sets the follow-up once data loads: SetDisplayStartSuccess on first
	/// show, or the edit or toggle handler after an upload.
	/// </summary>
	public void SetDisplay(Action success) {
		if(mode == RemindersPopupMode.ABLE_TO_DO_REMINDERS) {
			//Notifications ENABLED.
			notificationsEnabledPanel.SetActive(true);
			notificationsDisabledPanel.SetActive(false);
			if (SolriVioUtility.IsUserOnMaintenance()) {
				sessionTwoReminderObj.SetActive(false);
				lineSeparatorObj.SetActive(false);
			}
			else {
				sessionTwoReminderObj.SetActive(true);
				lineSeparatorObj.SetActive(true);
			}
			//GET REMINDERS DATA.
			MCP.remindersData = null;
			waitingPopup.SetActive(true);
			StartCoroutine(MCP.GetRemindersData(success, SetDisplayGetRemindersDataFailed, 0));
		}
		else {
			//Notifications DISABLED.
			if (BuildID.IsAndroidBuild()) {
				if (BuildID.IsAmazonBuild()) {
					bulletText2Obj.text = MCP.Text("reminder_enable_notification03").Replace("[PLATFORM]", "Amazon");
				}
				else {
					bulletText2Obj.text = MCP.Text("reminder_enable_notification03").Replace("[PLATFORM]", "Android");
				}
			}
			else if (BuildID.IsIOSBuild()) {
				bulletText2Obj.text = MCP.Text("reminder_enable_notification03").Replace("[PLATFORM]", "iOS");
			}
			else if (BuildID.IsDesktopBuild()) {
				bulletText2Obj.text = MCP.Text("reminder_enable_notification03").Replace("[PLATFORM]", "Device");
			}
			notificationsEnabledPanel.SetActive(false);
			notificationsDisabledPanel.SetActive(true);
			waitingPopup.SetActive(false);
		}
		// Cleared right after the fetch starts, not when it finishes, so ReinitialiseCheck can
		// start a new Initialise while reminders are still loading.
		inInitPhase = false;
	}

	/// <summary>
	/// Each reminder updates the row its id names; rows with no matching reminder keep their last
	/// text and image.
	/// </summary>
	private void SetDisplayGetRemindersDataSuccess() {
		//Set the display of the reminders' time texts and enabled state.
		if(MCP.remindersData != null) {
			foreach(MCP.Reminder reminder in MCP.remindersData) {
				SetTimeText(reminder.id, reminder.reminder_time);
				SetIsActive(reminder.id, (reminder.is_active == 1 ? true : false));
			}
		}
	}

	private void SetDisplayStartSuccess() {
		waitingPopup.SetActive(false);
		SetDisplayGetRemindersDataSuccess();
	}

	private void SetDisplayEditReminderTimeProcessSuccess() {
		waitingPopup.SetActive(false);
		SetDisplayGetRemindersDataSuccess();
		// Uses the index saved by the edit. An active reminder has its notification cancelled and
		// the cancel handler decides whether to reschedule; an inactive one needs no notification
		// change.
		if(MCP.remindersData[currentEditReminderTimeProcessReminderToEdit].is_active == 1) {
			waitingPopup.SetActive(true);
			StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(CancelReminderNotificationsWithSessionsModeEditReminderSuccess, CancelReminderNotificationsWithSessionsModeFailed, currentEditReminderTimeProcessID, 0));
		}
	}

	private void SetDisplayToggleReminderIsActiveProcessSuccess() {
		waitingPopup.SetActive(false);
		SetDisplayGetRemindersDataSuccess();
		if(currentToggleReminderIsActiveProcessFlippedActive) {
			// Session one (index 0) counts as still pending while todaysExerciseCount is below 2,
			// session two while it is below 4; && binds tighter than ||, so each session pairs
			// with its own count. With a count of 2, switching on session one only reloads, while
			// session two cancels and may reschedule.
			if (currentToggleReminderIsActiveProcessNumber + 1 == 1 && MCP.userInfo.memberProfile.todaysExerciseCount < 2 || currentToggleReminderIsActiveProcessNumber + 1 == 2 && MCP.userInfo.memberProfile.todaysExerciseCount < 4) {
				waitingPopup.SetActive(true);
				StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(CancelReminderNotificationsWithSessionsModeToggleReminderActiveSuccess, CancelReminderNotificationsWithSessionsModeFailed, currentToggleReminderIsActiveProcessID, 0));
			}
		}
		else {
			waitingPopup.SetActive(true);
			// Switching off only cancels; the waiting popup is hidden when the cancel succeeds.
			StartCoroutine(MCP.CancelReminderNotificationWithSessionMode((string s) => { waitingPopup.SetActive(false); }, CancelReminderNotificationsWithSessionsModeFailed, currentToggleReminderIsActiveProcessID, 0));
		}
	}

	public void SetTimeText(string id, string time) {
		int remindersPopupNumber = 1;
		// "sessions1" gives row 0 and also sets selectedTime1; time must parse as a clock time
		// such as "19:30".
		int.TryParse(id.Replace("sessions", ""), out remindersPopupNumber);
		//First remindersPopupNumber = 1. Array starts at 0.
		remindersPopupNumber = remindersPopupNumber - 1;
		timeTexts[remindersPopupNumber].text = time; //Just in case we need to have some formatting on the time (12 or 24 hour), do this here.
		if(remindersPopupNumber+1 == 1) selectedTime1 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + time);
		if(remindersPopupNumber+1 == 2) selectedTime2 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + time);
	}

	public void EditTimeWithPicker(string id) {
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
		// On device builds the number from the id goes to the native picker and is remembered for
		// OnPickerClosed.
		if(BuildID.IsMobileBuild() && !BuildID.IsUnityEditor()) { //iOS + Android
			int remindersPopupNumber = 0;
			int.TryParse(id.Replace("sessions", ""), out remindersPopupNumber);
			currentSelectedReminderForIOS = remindersPopupNumber;
			SelectTime12H(remindersPopupNumber);
		}
		if(BuildID.IsDesktopBuild() || BuildID.IsUnityEditor()) { //Always Windows (Even if the build type is Editor or Android, or iOS in debug mode.)
			// Desktop and the editor show a text field instead, but only when MCP.isDebug;
			// otherwise the tap just plays the click.
			if(MCP.isDebug) {
				timeDebugInputFieldParent.gameObject.SetActive(true);
				if (id == "sessions1")
					debugInputFieldPresentForSessionOne = true;
				if (id == "sessions2")
					debugInputFieldPresentForSessionTwo = true;
			}
		}
	}

	public void EditReminderTime(string id) {
		// Stops Update from starting another edit while this one runs; the flag is cleared at the
		// end of EditReminderTimeProcess, before its upload completes.
		editProcessBeingUsed = true;
		EditReminderTimeProcess(id);
	}

	public void EditReminderTimeProcess(string id) {
		waitingPopup.SetActive(true);
		currentEditReminderTimeProcessID = id;
		int remindersPopupNumber = 1;
		int.TryParse(id.Replace("sessions", ""), out remindersPopupNumber);
		//First remindersPopupNumber = 1. Array starts at 0.
		remindersPopupNumber = remindersPopupNumber - 1;
		currentEditReminderTimeProcessNumber = remindersPopupNumber;
		currentEditReminderTimeProcessReminderToEdit = FindReminderIndexInData(id);
		//Prevent early-morning users from choosing earlier time than session two. 
		if (new TimeSpan(selectedTime1.Hour, selectedTime1.Minute, 0).CompareTo(new TimeSpan(selectedTime2.Hour, selectedTime2.Minute, 0)) < 1 || SolriVioUtility.IsUserOnMaintenance()) {
			// "-" in the row means there is no time to edit, so nothing is uploaded.
			if (timeTexts[remindersPopupNumber].text != "-") {
				if (currentEditReminderTimeProcessReminderToEdit != -1) {
					currentEditReminderTimeProcessPreviousTime = MCP.remindersData[currentEditReminderTimeProcessReminderToEdit].reminder_time;
					// Only the edited session's time is written, as "HH:mm", into the shared list
					// before the upload starts.
					MCP.remindersData[currentEditReminderTimeProcessReminderToEdit].reminder_time = ((remindersPopupNumber + 1) == 1 ? selectedTime1.ToString("HH:mm") : selectedTime2.ToString("HH:mm"));
					StartCoroutine(MCP.UpdateRemindersData(UpdateRemindersDataEditReminderSuccess, UpdateRemindersDataFailed, 0));
				}
				else {
					waitingPopup.SetActive(false);
				}
				editReminderParameterForMainThread = -1;
				currentSelectedReminderForIOS = 0; //Reset the Reminder selection after we deal with it.
				errorTextObj.SetActive(false);
			}
			else {
				waitingPopup.SetActive(false);
			}
		}
		else {
			// When refused, the edited session's working time goes back to its stored value so the
			// next comparison uses saved times, and the error text is shown.
			if ((remindersPopupNumber + 1) == 1) selectedTime1 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + MCP.remindersData[currentEditReminderTimeProcessReminderToEdit].reminder_time);
			if ((remindersPopupNumber + 1) == 2) selectedTime2 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + MCP.remindersData[currentEditReminderTimeProcessReminderToEdit].reminder_time);
			StartCoroutine(ErrorTextPresent());
			waitingPopup.SetActive(false);
		}
		editProcessBeingUsed = false;
		// Cleared on every path so Update does not repeat the same edit next frame.
		editReminderParameterForMainThread = -1;
	}

	/// <summary>
	/// Each call runs on its own; if several overlap, the first to finish hides the text.
	/// </summary>
	private IEnumerator ErrorTextPresent() {
		errorTextObj.SetActive(true);
		yield return new WaitForSeconds(8.0f);
		errorTextObj.SetActive(false);
	}

	public void SetIsActive(string id, bool is_active) {
		int remindersPopupNumber = 1;
		int.TryParse(id.Replace("sessions", ""), out remindersPopupNumber);
        //First remindersPopupNumber = 1. Array starts at 0.
        remindersPopupNumber = remindersPopupNumber - 1;
		// ticks holds one sprite per build, chosen by SolriVioUtility.GetBuildIndex.
		Image image = toggleButtons[remindersPopupNumber].GetComponent<Image>();
		if (is_active) {
			int buildIndex = SolriVioUtility.GetBuildIndex();
			image.color = Color.white;
			image.sprite = ticks[buildIndex];
		}
		else {
			// Inactive rows get a dark grey tint and the unchecked sprite; active rows get a white
			// tint and the build's tick.
			image.color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.GreyDark, 1f);
			image.sprite = uncheckedToggle;
		}
	}

	public void ToggleReminderIsActive(string id) {
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
		ToggleReminderIsActiveProcess(id);
	}

	public void ToggleReminderIsActiveProcess(string id) {
		waitingPopup.SetActive(true);
		currentToggleReminderIsActiveProcessID = id;
		int remindersPopupNumber = 1;
		int.TryParse(id.Replace("sessions", ""), out remindersPopupNumber);
		//First remindersPopupNumber = 1. Array starts at 0.
		remindersPopupNumber = remindersPopupNumber - 1;
		currentToggleReminderIsActiveProcessNumber = remindersPopupNumber;
		currentToggleReminderIsActiveProcessReminderToEdit = FindReminderIndexInData(id);
		//Prevent early-morning users from choosing earlier time than session two. 
		if (new TimeSpan(selectedTime1.Hour, selectedTime1.Minute, 0).CompareTo(new TimeSpan(selectedTime2.Hour, selectedTime2.Minute, 0)) < 1 || SolriVioUtility.IsUserOnMaintenance()) {
			if (timeTexts[remindersPopupNumber].text != "-" && currentToggleReminderIsActiveProcessReminderToEdit != -1) {
				// The flip is written to the local list first and UpdateRemindersData is started
				// after; the flag is kept for the follow-up after the reload.
				bool flippedActive = MCP.remindersData[currentToggleReminderIsActiveProcessReminderToEdit].is_active == 1 ? false : true;
				currentToggleReminderIsActiveProcessFlippedActive = flippedActive;
				MCP.remindersData[currentToggleReminderIsActiveProcessReminderToEdit].is_active = flippedActive ? 1 : 0;
				StartCoroutine(MCP.UpdateRemindersData(UpdateRemindersDataToggleReminderActiveSuccess, UpdateRemindersDataFailed, 0));
			}
			else {
				waitingPopup.SetActive(false);
			}
			errorTextObj.SetActive(false);
		}
		else {
			// When refused, the session's working time goes back to its stored value and the error
			// text is shown.
			if ((remindersPopupNumber + 1) == 1) selectedTime1 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + MCP.remindersData[currentToggleReminderIsActiveProcessReminderToEdit].reminder_time);
			if ((remindersPopupNumber + 1) == 2) selectedTime2 = DateTime.Parse(DateTime.Now.Date.ToString("yyyy-MM-dd") + " " + MCP.remindersData[currentToggleReminderIsActiveProcessReminderToEdit].reminder_time);
			StartCoroutine(ErrorTextPresent());
			waitingPopup.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the position of the first reminder whose id matches exactly, or -1 when none matches
	/// or data is not loaded.
	/// </summary>
	public int FindReminderIndexInData(string id) {
		int indexFound = -1;
		if(MCP.remindersData != null) {
			foreach (MCP.Reminder reminder in MCP.remindersData) {
				if(reminder.id == id) {
					indexFound = MCP.remindersData.IndexOf(reminder);
					break;
				}
			}
			return indexFound;
		}
		return -1; //Error
	}

	public void DismissRemindersPopup() {
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
		// Destroying the object also stops coroutines started on this component, so pending chains
		// begun here end with the popup.
		Destroy(this.gameObject);
	}

	//Platforms
	public void DismissDebugInputField() {
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
		// Both flags are cleared so a later submit saves neither session.
		debugInputFieldPresentForSessionOne = false;
		debugInputFieldPresentForSessionTwo = false;
		timeDebugInputField.text = String.Empty;
		timeDebugInputFieldParent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Re-runs GetRemindersData until the count handed back exceeds 3, then offers a retry; the
	/// original success callback is passed through every retry so the right follow-up still runs.
	/// </summary>
	public void SetDisplayGetRemindersDataFailed(int _retryNumber, Action success) {
		if (_retryNumber > 3) {
			waitingPopup.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetrySetDisplay, success, this.gameObject.transform.parent.gameObject);
		}
		else {
			StartCoroutine(MCP.GetRemindersData(success, SetDisplayGetRemindersDataFailed, _retryNumber));
		}
	}

	public void RetrySetDisplay(Action success) {
		waitingPopup.SetActive(true);
		SetDisplayGetRemindersDataFailed(0, success);
	}

	private void UpdateRemindersDataEditReminderSuccess() {
		// A successful upload reloads through SetDisplay with the follow-up that matches the
		// operation, edit here and toggle below.
		SetDisplay(SetDisplayEditReminderTimeProcessSuccess);
	}

	private void UpdateRemindersDataToggleReminderActiveSuccess() {
		SetDisplay(SetDisplayToggleReminderIsActiveProcessSuccess);
	}

	public void UpdateRemindersDataFailed(int _retryNumber, Action success) {
		if (_retryNumber > 3) {
			waitingPopup.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryUpdateRemindersData, success, this.gameObject.transform.parent.gameObject);
		}
		else {
			StartCoroutine(MCP.UpdateRemindersData(success, UpdateRemindersDataFailed, _retryNumber));
		}
	}

	public void RetryUpdateRemindersData(Action success) {
		waitingPopup.SetActive(true);
		UpdateRemindersDataFailed(0, success);
	}

	public void CancelReminderNotificationsWithSessionsModeEditReminderSuccess(string sessionsMode) {
		waitingPopup.SetActive(false);
		// Reschedules only when the session is still pending, the stored time is later than now
		// today, and the time actually changed. E.g. at 14:05 a new time of 19:30 reschedules,
		// while 12:00 leaves the notification cancelled.
		if ((currentEditReminderTimeProcessNumber + 1 == 1 && MCP.userInfo.memberProfile.todaysExerciseCount < 2) || (currentEditReminderTimeProcessNumber + 1 == 2 && MCP.userInfo.memberProfile.todaysExerciseCount < 4)) {
			// Now is cut to whole minutes, so a reminder set for the current minute is not treated
			// as in the future.
			DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
			DateTime set = DateTime.Parse(MCP.remindersData[currentEditReminderTimeProcessReminderToEdit].reminder_time);
			// The stored "HH:mm" is moved onto today's date so only the clock times are compared.
			set = new DateTime(now.Year, now.Month, now.Day, set.Hour, set.Minute, 0);
			if (now.CompareTo(set) < 0 && currentEditReminderTimeProcessPreviousTime != MCP.remindersData[currentEditReminderTimeProcessReminderToEdit].reminder_time) {
				waitingPopup.SetActive(true);
				StartCoroutine(MCP.RescheduleReminderWithSessionMode(() => { waitingPopup.SetActive(false); }, RescheduleReminderWithSessionModeFailed, currentEditReminderTimeProcessID, 0));
			}
		}
	}

	public void CancelReminderNotificationsWithSessionsModeToggleReminderActiveSuccess(string sessionsMode) {
		waitingPopup.SetActive(false);
		DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
		DateTime set = DateTime.Parse(MCP.remindersData[currentToggleReminderIsActiveProcessReminderToEdit].reminder_time);
		set = new DateTime(now.Year, now.Month, now.Day, set.Hour, set.Minute, 0);
		// A reminder switched on after its time has passed today stays cancelled.
		if (now.CompareTo(set) < 0) {
			waitingPopup.SetActive(true);
			StartCoroutine(MCP.RescheduleReminderWithSessionMode(() => { waitingPopup.SetActive(false); }, RescheduleReminderWithSessionModeFailed, currentToggleReminderIsActiveProcessID, 0));
		}
	}

	public void RetryCancelReminderNotificationsWithSessionsMode(string retrySessionsMode, Action<string> success) {
		waitingPopup.SetActive(true);
		CancelReminderNotificationsWithSessionsModeFailed(0, retrySessionsMode, success);
	}

	/// <summary>
	/// Re-runs the cancel with the same session id until the count exceeds 3, then offers a retry
	/// carrying that id and callback.
	/// </summary>
	public void CancelReminderNotificationsWithSessionsModeFailed(int _retryNumber, string sessionsMode, Action<string> success) {
		if (_retryNumber > 3) {
			waitingPopup.SetActive(false);
			MCP.CreateErrorPopup<string, Action<string>>(RetryCancelReminderNotificationsWithSessionsMode, sessionsMode, success, this.gameObject.transform.parent.gameObject);
		}
		else {
			StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(success, CancelReminderNotificationsWithSessionsModeFailed, sessionsMode, _retryNumber));
		}
	}

	public void RetryRescheduleReminderWithSessionMode(string retrySessionsMode, Action success) {
		waitingPopup.SetActive(true);
		RescheduleReminderWithSessionModeFailed(0, retrySessionsMode, success);
	}

	/// <summary>
	/// The same chain for rescheduling, keeping the session id through every retry and the error
	/// popup.
	/// </summary>
	public void RescheduleReminderWithSessionModeFailed(int _retryNumber, string sessionsMode, Action success)
    {
		if (_retryNumber > 3)
		{
			waitingPopup.SetActive(false);
			MCP.CreateErrorPopup<string, Action>(RetryRescheduleReminderWithSessionMode, sessionsMode, success, this.gameObject.transform.parent.gameObject);
		}
		else
		{
			StartCoroutine(MCP.RescheduleReminderWithSessionMode(success, RescheduleReminderWithSessionModeFailed, sessionsMode, _retryNumber));
		}
	}

	//This uses native Android UI Calls to create dialogs.
	private void PickTime112H() {
		// Started on the Android UI thread by SelectTime12H; the dialog opens at session one's
		// working time, and false asks for 12-hour display.
		if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor()) {
			new AndroidJavaObject("android.app.TimePickerDialog", activity, new Time1Callback(this), selectedTime1.Hour, selectedTime1.Minute, false).Call("show");
		}
	}

	private void PickTime212H() {
		if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor()) {
			new AndroidJavaObject("android.app.TimePickerDialog", activity, new Time2Callback(this), selectedTime2.Hour, selectedTime2.Minute, false).Call("show");
		}
	}

	/// <summary>
	/// Implements the Java listener by name, so Java calls onTimeSet; it only stores the time and
	/// sets the hand-off field to 1, leaving the save to Update. Time2Callback does the same for
	/// session two with 2.
	/// </summary>
	public class Time1Callback : AndroidJavaProxy {
		public RemindersPopup remindersPopup;

		public Time1Callback(RemindersPopup _remindersPopup) : base("android.app.TimePickerDialog$OnTimeSetListener") {
			remindersPopup = _remindersPopup;
		}

		public void onTimeSet(AndroidJavaObject view, int hour, int minute) {
			remindersPopup.selectedTime1 = new DateTime(DateTime.Today.Date.Year, DateTime.Today.Date.Month, DateTime.Today.Date.Day, hour, minute, 0);
			remindersPopup.editReminderParameterForMainThread = 1;
		}
	}

	public class Time2Callback : AndroidJavaProxy {
		public RemindersPopup remindersPopup;

		public Time2Callback(RemindersPopup _remindersPopup) : base("android.app.TimePickerDialog$OnTimeSetListener") {
			remindersPopup = _remindersPopup;
		}

		public void onTimeSet(AndroidJavaObject view, int hour, int minute) {
			remindersPopup.selectedTime2 = new DateTime(DateTime.Today.Date.Year, DateTime.Today.Date.Month, DateTime.Today.Date.Day, hour, minute, 0);
			remindersPopup.editReminderParameterForMainThread = 2;
		}
	}

	public void SelectTime12H(int id) { //Top Level for Mobile Select Time Selector
		if (BuildID.IsAndroidBuild() && !BuildID.IsUnityEditor()) {
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			// Stored in the field because PickTime112H and PickTime212H read it when they run.
			activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			if (id == 1) { activity.Call("runOnUiThread", new AndroidJavaRunnable(PickTime112H)); }
			if (id == 2) { activity.Call("runOnUiThread", new AndroidJavaRunnable(PickTime212H)); }
		}
		else if (BuildID.IsIOSBuild() && !BuildID.IsUnityEditor()) { //iOS
			// The iOS picker opens at the session's working time; its callback goes to
			// OnPickerClosed.
			DateTime currentTime = id == 1 ? selectedTime1 : selectedTime2;
			NativeDialog.OpenTimePicker(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second, null, (DateTime _date) => {
				OnPickerClosed(_date);
			});
		}
	}

	//iOS
	private void OnPickerClosed(DateTime time) {
		// Uses the session recorded by EditTimeWithPicker; if it is 0, no time changes and nothing
		// is saved. The object named "MobileDateTimePicker" is then looked up by name and
		// destroyed.
		if(currentSelectedReminderForIOS == 1) {
			selectedTime1 = new DateTime(DateTime.Today.Date.Year, DateTime.Today.Date.Month, DateTime.Today.Date.Day, time.Hour, time.Minute, 0);
			editReminderParameterForMainThread = 1;
		}
		else if(currentSelectedReminderForIOS == 2) {
			selectedTime2 = new DateTime(DateTime.Today.Date.Year, DateTime.Today.Date.Month, DateTime.Today.Date.Day, time.Hour, time.Minute, 0);
			editReminderParameterForMainThread = 2;
		}
		Destroy(GameObject.Find("MobileDateTimePicker"));
	}
}
