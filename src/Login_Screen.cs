/*
 * Drives the login scene: it waits for the splash screen, restores remembered credentials from
 * PlayerPrefs, and keeps the login button off until a server version check succeeds. A login then
 * runs a long chain of MCP requests before loading the next menu. Each request runs as a coroutine
 * with two callbacks: a success callback that starts the next request, and a failure callback that
 * retries with its retry number. Once that number exceeds 3, an error popup offers a manual retry
 * from 0. Update polls shared flags to show login problems and to start the scene load exactly
 * once. On desktop builds the out-of-date popup can also download and launch an installer, tracked
 * through progress, errorLog and a stall timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Start and Update use most of the serialized references below without null checks, so they must
/// all be assigned on the scene object.
/// </summary>
public class Login_Screen : MonoBehaviour
{
	#region Variables

	//references for login and signup screen
	public string passwordToEdit = string.Empty;
	/// <summary>
	/// Username sent to MCP.CheckLogin; filled from the field by GetLoginDetails, from PlayerPrefs
	/// in Start, or by DebugLogin.
	/// </summary>
	private string userNameToEdit = string.Empty;
	/// <summary>
	/// Copy of the saved hash taken in Start; DoLogin sends it unchanged while storedPassword is
	/// true, and Update compares passwordToEdit against it.
	/// </summary>
	private string password = string.Empty;

	//login button
	public Button loginButton;

	//login screen objects
	public GameObject localCanvas;
	public GameObject loginParentObj;
	public TMP_InputField usernameInputObj;
	public RectTransform usernameIcon;
	public TMP_InputField passwordInputObj;
	public RectTransform passwordIcon;
	public Toggle rememberMeObj;
	public Toggle showPasswordObj;
	public Button showPasswordButtonObj;
	public GameObject loginProblemPopupObj;
	public TextMeshProUGUI versionTextObj;
	public TextMeshProUGUI cortexVersionTextObj;

	//globalisation test objects
	public GameObject globalisationTestPopupObj;
	public Button globalisationDataTestButtonObj;
	public TextMeshProUGUI globalisationTestText;

	//login and signup bounce animation
	private float bounceSpeed = 6;
	/// <summary>
	/// Peak lift in local units, so a focused icon moves between its start Y and start Y + 4.
	/// </summary>
	private float maxBounceHeight = 4;

	//remember me variables
	private bool rememberMe;
	/// <summary>
	/// True while the password field shows placeholder asterisks backed by a saved hash; focusing
	/// either field, the check in Update or ResetRememberMeProcess clears it.
	/// </summary>
	private bool storedPassword;

	//log in data variables
	private bool loginClicked;
	/// <summary>
	/// Set by login failures and by Update when MCP reports a completed but unsuccessful login; it
	/// blocks Enter-key logins and the scene load until cleared.
	/// </summary>
	private bool loginProblem;
	/// <summary>
	/// Latched by Update when the first character typed in a frame is a carriage return;
	/// LoginClicked and ResetLoginProblem clear it.
	/// </summary>
	private bool enterKeyPressed;

	//bool for delay when showing login problem popup
	private bool problemPopupEnabled;

	//login variables
	protected Texture2D mouseHandSelect;
	protected Texture2D mouseHandNormal;
	protected int mouseOverCount;
	/// <summary>
	/// True from DoLogin until ShowAvatar finishes, LoginFailed runs or ResetLoginProblem clears
	/// it.
	/// </summary>
	private bool isLoggingIn;
	/// <summary>
	/// Set when the version check reports MCP.cortexVersion "0" or "2"; it blocks Enter-key login
	/// and ResetPassword.
	/// </summary>
	private bool outOfDate;
	/// <summary>
	/// Guards Update so BuildSpecific_LoadNextScene starts only once per successful login;
	/// ResetLoginProblem clears it.
	/// </summary>
	private bool levelLoading;
	/// <summary>
	/// Only ShowAvatar sets this true, marking the end of the request chain; LoginClicked and
	/// networkError set it false before each attempt.
	/// </summary>
	private bool hasFinishedAllCoroutines;
	/// <summary>
	/// Flips once, the first time Splash_Screen.splashComplete is seen; until then Update does
	/// nothing but bounce the icons.
	/// </summary>
	private bool loginEnabled;

	/// <summary>
	/// Set by CheckVersionSuccess and cleared by the staging and production debug buttons;
	/// CheckIfLoginButtonActive keeps the button off while it is false.
	/// </summary>
	private bool checkVersionSuccessTriggered;

	#endregion

	// Start is called before the first frame update
	#region Start
	void Start()
	{
		//FADE OUT SOUND MANAGER MUSIC
		SoundManager.Instance.FadeMusicToNone(1.5f);

		// The sound state is cached before the menu overrides below, and
		// BuildSpecific_LoadNextScene puts it back when leaving the scene.
		cachedSoundEnabled = SoundManager.Instance.GetSoundEnabled();
		cachedSoundVolume = SoundManager.Instance.GetSoundVolume();

		//Turn on sound support for menus
		SoundManager.Instance.SetSoundEnabled(true);
		SoundManager.Instance.SetSFXVolume(0.75f);

		// Init is started here only if it has not run yet; LoginSuccess starts it again, and
		// Update clears isInit before leaving the scene.
		if (!SolriVioUtility.isInit)
		{
			StartCoroutine(SolriVioUtility.Init());
		}

		StartCoroutine(SolriVioUtility.LoadSceneTransitionManager());

		GlobalisationTest();

		// The login UI and this camera stay hidden until Update sees the splash screen complete.
		loginParentObj.SetActive(false);

		// Turn off the camera until the intro is done
		GetComponent<Camera>().enabled = false;

		loginParentObj.SetActive(false);

		// Clearing these static login results keeps Update from acting on leftover values, such as
		// starting the scene load or flagging a problem, before a login is attempted.
		MCP.loginCompleted = false;
		MCP.loginSuccess = false;
		loginProblem = false;
		MCP.userInfo = null;

		// Used for the new update screen that has a little more functionality
		outOfDateBackgroundTrans = outOfDateProblemPopupObj.transform.Find("Background");

		//load the mouse textures
		mouseHandSelect = (Texture2D)Resources.LoadAsync("Cursor/zingcursor_hand").asset;
		mouseHandNormal = (Texture2D)Resources.LoadAsync("Cursor/zingcursor_arrow").asset;

		//set the text field colour of the caret to -1 of orange to set alpha to 0
		usernameInputObj.caretColor = new Color(153.0f / 255, 71.0f / 255, 31.0f / 255, 0);
		passwordInputObj.caretColor = new Color(153.0f / 255, 71.0f / 255, 31.0f / 255, 0);

		// Restores Remember Me only when the flag is stored as 1; the username is loaded next, and
		// then the saved hash if one exists.
		if (PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.REMEMBER_ME)) && PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.REMEMBER_ME)) == 1)
		{
			rememberMe = true;

			if (PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.USERNAME)))
			{
				userNameToEdit = PlayerPrefs.GetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.USERNAME));
				usernameInputObj.text = userNameToEdit;

				if (PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_HASH)))
				{
					passwordToEdit = PlayerPrefs.GetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_HASH));

					// Only the password's length is stored, so the field shows that many
					// asterisks; a stored length of 5 makes the loop build "*****".
					int passwordLength = PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_LENGTH));

					string passwordLengthAsAsterisks = string.Empty;
					for (int passwordLengthAsAsterisksIndex = 0; passwordLengthAsAsterisksIndex < passwordLength; ++passwordLengthAsAsterisksIndex)
					{
						passwordLengthAsAsterisks = passwordLengthAsAsterisks + "*";
					}

					passwordInputObj.text = passwordLengthAsAsterisks;
					// From here on the field text is only a placeholder, and DoLogin sends the
					// saved hash held in password instead of hashing the asterisks.
					storedPassword = true;

					password = passwordToEdit;
				}
			}
		}

		rememberMeObj.isOn = rememberMe;
		showPasswordObj.isOn = false;

		// Revealing the password is disabled while rememberMe is true; ResetRememberMeProcess and
		// OnRememberMeClicked set it from the flag again.
		showPasswordButtonObj.interactable = !rememberMe;

		loggingInPopupObj.SetActive(true);

		// Must run after outOfDateBackgroundTrans is looked up above, because CheckVersionSuccess
		// writes into that popup. Failures go through CheckVersionFailed.
		StartCoroutine(MCP.CheckVersion(CheckVersionSuccess, CheckVersionFailed, 0));

		StartCoroutine(StartingServerMessageCheck());

		SetupBuildAndCortexVersionText();

		SetUpDebugButtons();

		// Runs before the version check can answer, so even a restored username and asterisks
		// leave the button off until CheckVersionSuccess.
		CheckIfLoginButtonActive();

		exerciseViewerLabel.gameObject.SetActive(BuildID.IsExerciseViewerBuild());
	}

	/// <summary>
	/// Polls once per frame until an object named ServerMessage exists in any loaded scene, then
	/// asks it to fill in its text; there is no timeout.
	/// </summary>
	IEnumerator StartingServerMessageCheck()
	{
		//wait until the server message object exists, then set its text
		while (GameObject.Find("ServerMessage") == null)
		{
			yield return null;
		}

		GameObject.Find("ServerMessage").GetComponent<ServerMessage>().SetServerMessageText();
	}

	// Text that appears on login to notify of network error
	public GameObject loggingInPopupObj;
	/// <summary>
	/// Inline message shown when login fails with reason "UoP"; it is hidden at the start of each
	/// attempt.
	/// </summary>
	public GameObject incorrectUsernameOrPasswordObj;

	/// <summary>
	/// Assigns the labels before appending, so calling this again after the version check or a
	/// build switch rebuilds the status line instead of adding a second one.
	/// </summary>
	private void SetupBuildAndCortexVersionText()
	{
		versionTextObj.text = "v1.49.002";
		cortexVersionTextObj.text = "Cortex Version: " + MCP.debugCortexVersion;

		// On Android builds other than Amazon, a device shows OneSignalManager's
		// playServicesStatus (nothing is appended if the manager is absent) and the editor shows a
		// fixed note; every other platform shows Not Needed.
		if (BuildID.IsAndroidBuild() && !BuildID.IsAmazonBuild())
		{
			if (!BuildID.IsUnityEditor())
			{
				if (OneSignalManager.Instance != null)
				{
					cortexVersionTextObj.text += "\nPlay Services Status: " + OneSignalManager.Instance.playServicesStatus;
				}
			}
			else
			{
				cortexVersionTextObj.text += "\nPlay Services Status: Android But In Editor";
			}
		}
		else
		{
			cortexVersionTextObj.text += "\nPlay Services Status: Not Needed";
		}
	}

	/// <summary>
	/// Success callback of MCP.CheckVersion; it also runs after a manual retry from the error
	/// popup, because the retry carries this method along as success.
	/// </summary>
	private void CheckVersionSuccess()
	{
		// Turn of the logging in popup -  even if it was turned off before
		loggingInPopupObj.SetActive(false);

		//compare version to get current version
		if (MCP.cortexVersion == "0" || MCP.cortexVersion == "2")
		{
			// Both "0" and "2" mark the app as out of date. "2" also uses the second description
			// text and shows LeaveButton, while "0" uses the first text.
			UnityEngine.Debug.LogWarning("THERE IS A NEW VERSION OF BRIGHTPATH COACHING AVAILABLE");
			outOfDate = true;

			if (MCP.cortexVersion == "2")
			{
				outOfDateBackgroundTrans.Find("Description").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_popup07_body02");
				outOfDateBackgroundTrans.Find("LeaveButton").gameObject.SetActive(true);
			}
			else
			{
				outOfDateBackgroundTrans.Find("Description").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_popup07_body");
			}

			//show out of date pop up
			outOfDateProblemPopupObj.SetActive(true);
		}



		SetupBuildAndCortexVersionText();

		Idle.IdlePopup();

		// The login button can enable only from this point, once the version result is known.
		checkVersionSuccessTriggered = true;
		CheckIfLoginButtonActive();
	}

	/// <summary>
	/// Manual retry from the error popup: it shows the busy popup and restarts the retry count at
	/// 0.
	/// </summary>
	private void RetryCheckVersion(Action success)
	{
		loggingInPopupObj.SetActive(true);
		CheckVersionFailed(0, success);
	}

	/// <summary>
	/// Failure callback of MCP.CheckVersion, which passes back its retry number. Once that number
	/// exceeds 3 (for example 4), the busy popup is hidden and an error popup wired to
	/// RetryCheckVersion replaces the next request. Every *Failed method below follows this same
	/// rule.
	/// </summary>
	private void CheckVersionFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryCheckVersion, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.CheckVersion(success, CheckVersionFailed, _retryNumber));
	}

	/// <summary>
	/// Wires the three build-switch buttons. Each one copies the typed cortex version, switches the
	/// app build and refreshes the labels, then sets resetDebugButtonColours so the next Update
	/// recolours the buttons.
	/// </summary>
	private void SetUpDebugButtons()
	{
		if (debugButton.GetComponent<Button>() != null)
		{
			debugButton.GetComponent<Button>().onClick.AddListener(() =>
			{
				MCP.debugCortexVersion = cortexInputField.text;
				MCP.SetToAppBuild(MCP.AppBuild.Debug);

				devText.Refresh();
				stagText.Refresh();

				SetupBuildAndCortexVersionText();
				cortexVersionTextObj.GetComponent<DisableOnCondition>().Refresh();

				resetDebugButtonColours = true;
			});
		}

		if (stagingButton.GetComponent<Button>() != null)
		{
			stagingButton.GetComponent<Button>().onClick.AddListener(() =>
			{
				MCP.debugCortexVersion = cortexInputField.text;
				MCP.SetToAppBuild(MCP.AppBuild.Staging);

				devText.Refresh();
				stagText.Refresh();

				SetupBuildAndCortexVersionText();
				cortexVersionTextObj.GetComponent<DisableOnCondition>().Refresh();

				// Staging and production rerun the version check, so login stays disabled until it
				// succeeds again; the debug button does neither.
				checkVersionSuccessTriggered = false;

				StartCoroutine(MCP.CheckVersion(CheckVersionSuccess, CheckVersionFailed, 0));

				resetDebugButtonColours = true;
			});
		}

		if (productionButton.GetComponent<Button>() != null)
		{
			productionButton.GetComponent<Button>().onClick.AddListener(() =>
			{
				MCP.debugCortexVersion = cortexInputField.text;
				MCP.SetToAppBuild(MCP.AppBuild.Production);

				devText.Refresh();
				stagText.Refresh();

				SetupBuildAndCortexVersionText();
				cortexVersionTextObj.GetComponent<DisableOnCondition>().Refresh();

				checkVersionSuccessTriggered = false;

				StartCoroutine(MCP.CheckVersion(CheckVersionSuccess, CheckVersionFailed, 0));

				resetDebugButtonColours = true;
			});
		}
	}

	/// <summary>
	/// Interactable only when both fields have text and the version check has succeeded; for
	/// example, a typed username with an empty password leaves it off whatever the version state.
	/// </summary>
	public void CheckIfLoginButtonActive()
	{
		loginButton.interactable = !(string.IsNullOrEmpty(usernameInputObj.text) || string.IsNullOrEmpty(passwordInputObj.text));

		if (loginButton.interactable)
		{
			if (!checkVersionSuccessTriggered)
			{
				loginButton.interactable = false;
			}
			else
			{
				loginButton.interactable = true;
			}
		}
	}

	// Go to the payment link to purchase a license in the shop
	public void OpenPaymentLink()
	{
		MCP.OpenPaymentLink();
	}
	#endregion
	#region InputField UI Functions

	/// <summary>
	/// Copies the field text into the values LoginClicked saves and DoLogin sends; with a restored
	/// password this copies the asterisks, which DoLogin ignores while storedPassword is true.
	/// </summary>
	private void GetLoginDetails()
	{
		userNameToEdit = usernameInputObj.text;
		passwordToEdit = passwordInputObj.text;
	}

	/// <summary>
	/// If a saved password was restored, this click wipes the saved credentials and both fields
	/// through ResetRememberMeProcess.
	/// </summary>
	public void OnRememberMeClicked()
	{
		//play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

		rememberMeObj.isOn = !rememberMeObj.isOn;

		if (storedPassword)
		{
			if (rememberMe)
			{
				ResetRememberMeProcess();
			}
		}

		showPasswordButtonObj.interactable = !rememberMe;
	}

	/// <summary>
	/// Switches the password field between plain and masked input, following the toggle.
	/// </summary>
	public void ShowPasswordClicked()
	{
		//play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

		showPasswordObj.isOn = !showPasswordObj.isOn;

		if (showPasswordObj.isOn)
		{
			passwordInputObj.inputType = TMPro.TMP_InputField.InputType.Standard;
		}
		else
		{
			passwordInputObj.inputType = TMPro.TMP_InputField.InputType.Password;
		}

		// Cycling the GameObject makes the field redraw its current text under the new input type.
		passwordInputObj.gameObject.SetActive(false);
		passwordInputObj.gameObject.SetActive(true);
	}

	#endregion
	#region Login Flow Functions
	/// <summary>
	/// Entry point for the login button, the Enter key and DebugLogin; passing useInputFields as
	/// false keeps the values already placed in userNameToEdit and passwordToEdit.
	/// </summary>
	public void LoginClicked(bool useInputFields = true)
	{
		if (useInputFields == true)
		{
			GetLoginDetails();
		}

		enterKeyPressed = false;
		loginProblem = false;
		loginClicked = true;

		incorrectUsernameOrPasswordObj.SetActive(false);

		//set player prefs
		if (rememberMeObj.isOn)
		{
			// With Remember Me on, the username is always saved, but the hash and length are
			// written only for a newly typed password, so a restored hash is kept as it is.
			PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.REMEMBER_ME), 1);
			PlayerPrefs.SetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.USERNAME), userNameToEdit);
			if (!storedPassword)
			{
				PlayerPrefs.SetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_HASH), MCP.Md5Sum(passwordToEdit + MCP.secretKey));
				PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_LENGTH), passwordToEdit.Length);
			}
		}
		else
		{
			// With Remember Me off, all four saved keys are cleared.
			PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.REMEMBER_ME), 0);
			PlayerPrefs.SetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.USERNAME), string.Empty);
			PlayerPrefs.SetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_HASH), string.Empty);
			PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_LENGTH), 0);
		}

		PlayerPrefs.Save();

		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

		hasFinishedAllCoroutines = false;
		// Starts the chain at retry 0, with LoginSuccess as the next step.
		DoLogin(0, LoginSuccess);
	}

	/// <summary>
	/// Starts one MCP.CheckLogin attempt; networkError also re-enters here with a higher retry
	/// number. ResetLoginProblem runs first each time and clears MCP.userInfo and every result
	/// flag, and the problem popup's NextButton is rebound to it.
	/// </summary>
	private void DoLogin(int retryNumber, Action success)
	{
		loggingInPopupObj.SetActive(true);
		incorrectUsernameOrPasswordObj.SetActive(false);

		ResetLoginProblem();
		SetButtonFunction(ResetLoginProblem);

		isLoggingIn = true;

		// A restored login sends the saved hash. Otherwise the typed password is joined with
		// MCP.secretKey and passed through MCP.Md5Sum, giving the same value LoginClicked saves.
		if (storedPassword)
		{
			StartCoroutine(MCP.CheckLogin(success, LoginFailed, networkError, userNameToEdit, password, retryNumber));
		}
		else
		{
			StartCoroutine(MCP.CheckLogin(success, LoginFailed, networkError, userNameToEdit, MCP.Md5Sum(passwordToEdit + MCP.secretKey), retryNumber));
		}
	}

	/// <summary>
	/// Branch point: when MCP.exerciseTester is 1, the course, insight, days and streak requests
	/// are skipped and the chain jumps to UpdateMemberStreakProceed.
	/// </summary>
	private void GetAccountTypeInfoSuccess()
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);

		if (MCP.exerciseTester == 1)
		{
			UpdateMemberStreakProceed();
		}
		else
		{
			loggingInPopupObj.SetActive(true);
			StartCoroutine(MCP.GetCourseInfo(MissedInsightCheckGetCourseInfoSuccess, GetCourseInfoFailed, 0));
		}
	}

	private void RetryGetAccountTypeInfo(Action success)
	{
		loggingInPopupObj.SetActive(true);
		GetAccountTypeInfoFailed(0, success);
	}

	private void GetAccountTypeInfoFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryGetAccountTypeInfo, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetAccountTypeInfo(success, GetAccountTypeInfoFailed, _retryNumber));
	}

	/// <summary>
	/// Course info is followed by the missed insight check; StartNextCourseGetMemberProfileSuccess
	/// also returns here after a new course starts.
	/// </summary>
	public void MissedInsightCheckGetCourseInfoSuccess()
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.MissedInsightCheck(MissedInsightCheckSuccess, MissedInsightCheckFailed, 0));

	}

	/// <summary>
	/// Copies the server's insight numbers into the member profile only when data exists and is
	/// marked processed. MCP.missedInsight is overwritten only while it is false, so once true it
	/// stays true here. The chain continues either way.
	/// </summary>
	private void MissedInsightCheckSuccess()
	{
		loggingInPopupObj.SetActive(false);

		if (MCP.missedInsightCheckData != null)
		{
			if (MCP.missedInsightCheckData.processed == true)
			{
				if (MCP.missedInsight == false)
				{
					MCP.missedInsight = MCP.missedInsightCheckData.missedInsight;
				}

				MCP.userInfo.memberProfile.currentInsightNumber = MCP.missedInsightCheckData.currentInsightNumber;
				MCP.userInfo.memberProfile.currentInsightNumberVanity = MCP.missedInsightCheckData.currentInsightNumberVanity;
			}
		}

		GetCourseInfoSuccess();
	}

	private void RetryMissedInsightCheck(Action success)
	{
		loggingInPopupObj.SetActive(true);
		MissedInsightCheckFailed(0, success);
	}

	private void MissedInsightCheckFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryMissedInsightCheck, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.MissedInsightCheck(success, MissedInsightCheckFailed, _retryNumber));
	}

	/// <summary>
	/// Continues the chain by requesting days on course.
	/// </summary>
	public void GetCourseInfoSuccess()
	{
		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.GetDaysOnCourse(GetDaysOnCourseSuccess, GetDaysOnCourseFailed, 0));
	}

	private void RetryGetCourseInfo(Action success)
	{
		loggingInPopupObj.SetActive(true);
		GetCourseInfoFailed(0, success);
	}

	private void GetCourseInfoFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryGetCourseInfo, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetCourseInfo(success, GetCourseInfoFailed, _retryNumber));
	}

	/// <summary>
	/// Decides whether the current course has ended and the next one should start. NORMAL,
	/// thirty-day extension, ninety-day extension and MAINTENANCE_FIXED courses are ready when
	/// daysOnCourse exceeds the duration. A FREE_INSIGHT course is ready once
	/// currentInsightNumberVanity is 0 or more.
	/// </summary>
	private void GetDaysOnCourseSuccess()
	{
		loggingInPopupObj.SetActive(false);

		if (MCP.userInfo.memberProfile != null)
		{
			// Normal goes on 180 days

			// Determine to proceed to start the next course which will only happen if the next course is not on hold
			int courseDuration = 180;
			// The duration defaults to 180, but a duration string that fails to parse makes
			// TryParse write 0. For a NORMAL course with "90", 91 days is ready and 90 days is
			// not.
			if (MCP.userInfo.currentCourseInfo != null)
			{
				Int32.TryParse(MCP.userInfo.currentCourseInfo.duration, out courseDuration);
				bool normalCourseReadyToArchive = ((MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.NORMAL) && (MCP.daysOnCourse > courseDuration));
				bool thirtyDayBonusCourseReadyToArchive = ((MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.THIRTY_DAY_EXTENSION) && (MCP.daysOnCourse > courseDuration));
				bool ninetyDayBonusCourseReadyToArchive = ((MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.NINETY_DAY_EXTENSION) && (MCP.daysOnCourse > courseDuration));
				bool freeCoursePracticeCourseReadyToArchive = ((MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.FREE_INSIGHT) && (MCP.userInfo.memberProfile.currentInsightNumberVanity >= 0));
				bool maintenanceFixedCourseReadyToArchive = ((MCP.userInfo.currentCourseInfo.GetProductType() == MCP.ProductType.MAINTENANCE_FIXED) && (MCP.daysOnCourse > courseDuration));

				bool readyToArchive = (normalCourseReadyToArchive || thirtyDayBonusCourseReadyToArchive || ninetyDayBonusCourseReadyToArchive || freeCoursePracticeCourseReadyToArchive || maintenanceFixedCourseReadyToArchive);

				// The next course starts only if one exists, the current course is ready and the
				// next is not on hold; a held next course, or no change, goes straight to the
				// streak update.
				if (MCP.userInfo.nextCourseInfo != null && readyToArchive == true)
				{
					// Check to Start the Next Course
					if (MCP.userInfo.nextCourseInfo.onHold == false)
					{
						// Check SessionsMode
						if (MCP.userInfo.nextCourseInfo.GetProductType() == MCP.ProductType.MAINTENANCE || MCP.userInfo.nextCourseInfo.GetProductType() == MCP.ProductType.MAINTENANCE_FIXED)
						{
							// A maintenance next course first cancels reminder notifications with
							// session mode "sessions2"; other types call the same success handler
							// directly with an empty mode.
							loggingInPopupObj.SetActive(true);
							StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(
								GetDaysOnCourseCancelReminderNotificationSuccess,
								CancelReminderNotificationsWithSessionsModeFailed,
								"sessions2",
								0));
						}
						else
						{
							GetDaysOnCourseCancelReminderNotificationSuccess(string.Empty);
						}
					}
					else
					{
						// Still print a log out as the day count is still being defined
						MCP.CheckConsecutiveDay();

						// Proceed to Update Member Streak
						loggingInPopupObj.SetActive(true);
						StartCoroutine(MCP.UpdateMemberStreak(UpdateMemberStreakSuccess, UpdateMemberStreakFailed, 0));
					}
				}
				else
				{
					MCP.CheckConsecutiveDay();
					// Proceed to Update Member Streak
					loggingInPopupObj.SetActive(true);
					StartCoroutine(MCP.UpdateMemberStreak(UpdateMemberStreakSuccess, UpdateMemberStreakFailed, 0));
				}
			}
			else
			{
				MCP.CheckConsecutiveDay();
				// Proceed to Update Member Streak
				loggingInPopupObj.SetActive(true);
				StartCoroutine(MCP.UpdateMemberStreak(UpdateMemberStreakSuccess, UpdateMemberStreakFailed, 0));
			}
		}
	}

	/// <summary>
	/// Continues by asking MCP to start the next course.
	/// </summary>
	private void GetDaysOnCourseCancelReminderNotificationSuccess(string sessionsMode)
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.StartNextCourse(StartNextCourseSuccess, StartNextCourseFailed, 0));
	}

	/// <summary>
	/// After the next course starts, the member profile is fetched again, then course info, which
	/// loops back through the missed insight and days checks for the new course.
	/// </summary>
	private void StartNextCourseSuccess()
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.GetMemberProfile(StartNextCourseGetMemberProfileSuccess, GetMemberProfileFailed, 0));
	}

	private void StartNextCourseGetMemberProfileSuccess()
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.GetCourseInfo(MissedInsightCheckGetCourseInfoSuccess, GetCourseInfoFailed, 0));
	}

	private void RetryStartNextCourse(Action success)
	{
		StartNextCourseFailed(0, success);
	}

	private void StartNextCourseFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			MCP.CreateErrorPopup<Action>(RetryStartNextCourse, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.StartNextCourse(success, StartNextCourseFailed, _retryNumber));
	}

	private void RetryGetDaysOnCourse(Action success)
	{
		loggingInPopupObj.SetActive(true);
		GetDaysOnCourseFailed(0, success);
	}

	private void GetDaysOnCourseFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryGetDaysOnCourse, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetDaysOnCourse(success, GetDaysOnCourseFailed, _retryNumber));
	}

	private void UpdateMemberStreakSuccess()
	{
		loggingInPopupObj.SetActive(false);

		UpdateMemberStreakProceed();
	}

	private void RetryUpdateMemberStreak(Action success)
	{
		loggingInPopupObj.SetActive(true);
		UpdateMemberStreakFailed(0, success);
	}

	private void UpdateMemberStreakFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryUpdateMemberStreak, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.UpdateMemberStreak(success, UpdateMemberStreakFailed, _retryNumber));
	}

	/// <summary>
	/// Mobile builds reapply the saved resolution level, defaulting to 1 when none is stored,
	/// before the last login time is updated.
	/// </summary>
	private void UpdateMemberStreakProceed()
	{
		//Reset Resolution if Mobile Build
		if (BuildID.IsMobileBuild())
		{
			int resolutionLevel = 1;
			if (PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.RESOLUTION_LEVEL)))
			{
				resolutionLevel = PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.RESOLUTION_LEVEL));
			}
			MCP.SetResolutionLevel(resolutionLevel, true);
		}

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.UpdateLastLogin(UpdateLastLoginSuccess, UpdateLastLoginFailed, 0));
	}

	/// <summary>
	/// Exercise testers skip the self-assessment question data and go straight to notifications.
	/// </summary>
	private void UpdateLastLoginSuccess()
	{
		loggingInPopupObj.SetActive(false);

		if (MCP.exerciseTester == 1)
		{
			RetrieveSelfAssessmentQuestionDataSuccess();
		}
		else
		{
			loggingInPopupObj.SetActive(true);
			StartCoroutine(MCP.RetrieveSelfAssessmentQuestionData(RetrieveSelfAssessmentQuestionDataSuccess, RetrieveSelfAssessmentQuestionDataFailed, 0));
		}
	}

	private void RetryUpdateLastLogin(Action success)
	{
		loggingInPopupObj.SetActive(true);
		UpdateLastLoginFailed(0, success);
	}

	private void UpdateLastLoginFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryUpdateLastLogin, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.UpdateLastLogin(success, UpdateLastLoginFailed, _retryNumber));
	}

	/// <summary>
	/// Retry pair for MCP.UpdateCurrentInsightNumber; the values bundle travels through each retry
	/// and into the error popup, so a manual retry resends the same JSON and insight numbers.
	/// </summary>
	private void RetryUpdateCurrentInsightNumber(MCP.UpdateCurrentInsightValues values, Action success)
	{
		loggingInPopupObj.SetActive(true);
		UpdateCurrentInsightNumberFailed(0, values, success);
	}

	private void UpdateCurrentInsightNumberFailed(int _retryNumber, MCP.UpdateCurrentInsightValues values, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);
			MCP.CreateErrorPopup<MCP.UpdateCurrentInsightValues, Action>(RetryUpdateCurrentInsightNumber, values, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.UpdateCurrentInsightNumber(success, UpdateCurrentInsightNumberFailed, values.generalJSON, values.currentInsightNumber, values.currentInsightNumberVanity, _retryNumber));
	}

	private void RetrieveSelfAssessmentQuestionDataSuccess()
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.GetNotifications(ProcessNotifications, GetNotificationsFailed, 0));
	}

	/// <summary>
	/// For each notification of type "0" that has not yet tripped, this starts MCP.EmailLogFile and
	/// marks the notification as tripped. Both coroutines run alongside and are not awaited.
	/// Personalisation data is requested afterwards even when the list is null.
	/// </summary>
	public void ProcessNotifications()
	{
		loggingInPopupObj.SetActive(false);

		if (MCP.oblavanNotifications != null)
		{
			foreach (MCP.OblavanMessage message in MCP.oblavanNotifications)
			{
				if (string.Compare(message.type, "0") == 0)
				{
					if (string.Compare(message.hasTripped, "0") == 0)
					{
						StartCoroutine(MCP.EmailLogFile());

						StartCoroutine(MCP.MarkNotificationAsTripped(message.id));
					}
				}
			}
		}

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.GetAppPersonalisationData(GetAppPersonalisationDataSuccess, GetAppPersonalisationDataFailed, 0));
	}

	private void GetAppPersonalisationDataSuccess()
	{
		StartCoroutine(ShowAvatar());
	}

	/// <summary>
	/// Last step of the chain. It requests the avatar chosen for the personalisation data and waits
	/// each frame until an avatar with a non-zero index is present. It then applies the colours and
	/// the Sessions position, and sets the flags Update needs to start the scene load.
	/// </summary>
	private IEnumerator ShowAvatar()
	{
		AvatarController.Instance.ChangeAvatar(PersonalisationManager.GetNeededAvatarIndexForPersonalisationData(MCP.appPersonalisationData));

		while (AvatarController.Instance.currentAvatar == null || AvatarController.Instance.GetCurrentAvatarIndex() == 0)
		{
			yield return null;
		}

		PersonalisationManager.ChangeCurrentAvatarColours(MCP.appPersonalisationData);

		// Start main animations
		AvatarController.Instance.SetDefaultAnimationController(false);
		AvatarController.Instance.SetPosition(AvatarController.ScreenPositions.Sessions);
		
		// With isLoggingIn false and hasFinishedAllCoroutines true, the next Update loads the next
		// scene if MCP.loginSuccess is set and no problem is flagged.
		isLoggingIn = false;
		loginClicked = true;
		hasFinishedAllCoroutines = true;
	}

	private void RetryGetAppPersoanalisationData(Action success)
	{
		loggingInPopupObj.SetActive(true);
		GetAppPersonalisationDataFailed(0, success);
	}

	private void GetAppPersonalisationDataFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryGetAppPersoanalisationData, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetAppPersonalisationData(success, GetAppPersonalisationDataFailed, _retryNumber));
	}

	private void RetryRetrieveSelfAssessmentQuestionData(Action success)
	{
		loggingInPopupObj.SetActive(true);
		RetrieveSelfAssessmentQuestionDataFailed(0, success);
	}

	private void RetrieveSelfAssessmentQuestionDataFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryRetrieveSelfAssessmentQuestionData, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.RetrieveSelfAssessmentQuestionData(success, RetrieveSelfAssessmentQuestionDataFailed, _retryNumber));
	}

	private void RetryGetNotifications(Action success)
	{
		loggingInPopupObj.SetActive(true);
		GetNotificationsFailed(0, success);
	}

	private void GetNotificationsFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryGetNotifications, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetNotifications(success, GetNotificationsFailed, _retryNumber));
	}

	/// <summary>
	/// Opens the update link for this build type, then quits.
	/// </summary>
	public void GoToDownloadsPage()
	{
		if (BuildID.IsExerciseViewerBuild() == false)
		{
			Application.OpenURL(MCP.GetAppLinkByID("updateAppURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
		}
		else
		{
			Application.OpenURL(MCP.GetAppLinkByID("updateExerciseTesterAppURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
		}

		Application.Quit();
	}

	/// <summary>
	/// Failure callback of MCP.CheckLogin for rejected logins; network failures go to networkError
	/// instead. Messages are shown here only when MCP.userInfo is null; otherwise LoginProblem
	/// picks the message from userInfo.loginSuccess on the next Update.
	/// </summary>
	private void LoginFailed(string reason)
	{
		loggingInPopupObj.SetActive(false);

		loginClicked = false;

		// MCP.userInfo will be null if the username/password does not give a result that can be used in the game
		if (MCP.userInfo == null)
		{
			// "UoP" shows the inline message; any other reason shows the problem popup with the
			// generic login text.
			if (reason == "UoP")
			{
				loginProblemPopupObj.SetActive(false);
				incorrectUsernameOrPasswordObj.SetActive(true);
			}
			else
			{
				incorrectUsernameOrPasswordObj.SetActive(false);
				loginProblemPopupObj.SetActive(true);
				loginProblemPopupObj.transform.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_popup04_label01"); ;
			}
		}

		MCP.loginSuccess = false;

		// Completed but unsuccessful makes Update's failure check keep loginProblem set on later
		// frames.
		MCP.loginCompleted = true;
		loginProblem = true;
		isLoggingIn = false;
	}

	private void RetryCheckLogin(Action success)
	{
		loggingInPopupObj.SetActive(true);
		networkError(0, success);
	}

	/// <summary>
	/// Network failure callback of MCP.CheckLogin. It reruns the whole DoLogin with the reported
	/// retry number, so each retry also clears earlier results. Above 3, both popups are hidden and
	/// an error popup calls RetryCheckLogin, which restarts at 0.
	/// </summary>
	private void networkError(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);
			loginProblemPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryCheckLogin, success, localCanvas);
			return;
		}
		hasFinishedAllCoroutines = false;
		DoLogin(_retryNumber, success);
	}

	/// <summary>
	/// Success callback of MCP.CheckLogin. Init is restarted for the logged-in user, and the chain
	/// continues only if MCP.loginSuccess is set, after a short diagnostic log.
	/// </summary>
	private void LoginSuccess()
	{
		loggingInPopupObj.SetActive(false);

		StartCoroutine(SolriVioUtility.Init());

		List<string> debugText = new List<string>();

		if (MCP.loginSuccess)
		{
			debugText.Add("LOGIN APP TYPE " + MCP.appType);
			debugText.Add("Member Type: " + MCP.userInfo.member_type);
			debugText.Add("IsUserSufficientForMaintenance: " + (SolriVioUtility.IsUserSufficientForMaintenance() == true).ToString());
			debugText.Add("IsUserOnMaintenance: " + (SolriVioUtility.IsUserOnMaintenance() == true).ToString());

			MCP.Log(debugText, 1);

			loggingInPopupObj.SetActive(true);
			StartCoroutine(MCP.GetMemberProfile(GetMemberProfileSuccess, GetMemberProfileFailed, 0));
		}
	}

	/// <summary>
	/// The profile is followed by the exercise tester check, then account type info.
	/// </summary>
	private void GetMemberProfileSuccess()
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.IsExerciseTester(IsExerciseTesterSuccess, IsExerciseTesterFailed, 0));
	}

	private void RetryGetMemberProfile(Action success)
	{
		loggingInPopupObj.SetActive(true);
		GetMemberProfileFailed(0, success);
	}

	private void GetMemberProfileFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<Action>(RetryGetMemberProfile, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetMemberProfile(success, GetMemberProfileFailed, _retryNumber));
	}

	private void IsExerciseTesterSuccess()
	{
		loggingInPopupObj.SetActive(false);

		loggingInPopupObj.SetActive(true);
		StartCoroutine(MCP.GetAccountTypeInfo(GetAccountTypeInfoSuccess, GetAccountTypeInfoFailed, 0));
	}

	private void RetryIsExerciseTester(Action success)
	{
		loggingInPopupObj.SetActive(true);
		IsExerciseTesterFailed(0, success);
	}

	private void IsExerciseTesterFailed(int _retryNumber, Action success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);
			MCP.CreateErrorPopup<Action>(RetryIsExerciseTester, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.IsExerciseTester(success, IsExerciseTesterFailed, _retryNumber));
	}
	#endregion
	#region Button Functions
	/// <summary>
	/// Opens the reset password page unless the app is out of date or MCP.cortexVersion is still
	/// null.
	/// </summary>
	public void ResetPassword()
	{
		//if out of date
		if (!outOfDate)
		{
			if (MCP.cortexVersion != null)
			{
				//play sound
				SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

				//go to resetPasswordURL
				Application.OpenURL(MCP.GetAppLinkByID("resetPasswordURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
			}
		}
	}

	/// <summary>
	/// Opens the store or update page for mobile and editor builds. Desktop builds first reset the
	/// update popup's progress bar, text and buttons. macOS and Windows then download the installer
	/// when a link is configured, and otherwise open the update page and quit.
	/// </summary>
	public void UpdateApp()
	{
		if (BuildID.IsDesktopBuild())
		{
			progress = 0;
			closedAfterSuccessfulDownload = false;

			// Fix the UpdateApp Tick Mark
			outOfDateBackgroundTrans.Find("Progress").localScale = new Vector3(progress, 1, 1);

			// Clear the Progress Text
			outOfDateBackgroundTrans.Find("ProgressPercentage").GetComponent<TextMeshProUGUI>().text = string.Empty;

			// Hide the Leave and Next Buttons
			outOfDateBackgroundTrans.Find("LeaveButton").gameObject.SetActive(false);
			outOfDateBackgroundTrans.Find("NextButton").gameObject.SetActive(false);

			errorLog = string.Empty;
		}

		MCP.Log("Login_Screen::UpdateApp() called", 1);

		// The editor checks come first, so an editor running an Android or iOS target opens the
		// editor links, not the store links.
		if ((BuildID.IsAndroidBuild()) && (BuildID.IsUnityEditor()))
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
		else if ((BuildID.IsIOSBuild()) && (BuildID.IsUnityEditor()))
		{
			Application.OpenURL(MCP.GetAppLinkByID("updateAppFromEditorTabletIOSURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
		}
		else if ((BuildID.IsAndroidBuild()) && (!BuildID.IsUnityEditor()))
		{
			if (BuildID.IsAmazonBuild())
			{
				Application.OpenURL(MCP.GetAppLinkByID("updateAppStoreTabletAmazonURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
			}
			else
			{
				Application.OpenURL(MCP.GetAppLinkByID("updateAppStoreTabletAndroidURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
			}
		}
		else if ((BuildID.IsIOSBuild()) && (!BuildID.IsUnityEditor()))
		{
			Application.OpenURL(MCP.GetAppLinkByID("updateAppStoreTabletIOSURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
		}
		else if (BuildID.IsMacOSBuild())
		{
			MCP.Log("ATTEMPTING TO DOWNLOAD MAC INSTALLER", 1);
			// "NOT_SET_YET" means no installer link is configured, and the fallback opens the
			// update page and quits.
			if (MCP.GetAppLinkByID("macMelviLorInstallerLinkURL") != "NOT_SET_YET")
			{
				Uri downloadURL = new Uri(MCP.GetAppLinkByID("macMelviLorInstallerLinkURL"));

				// The installer goes to the Downloads folder beside the Desktop; any existing file
				// with that name is deleted before downloading.
				filename = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "/../Downloads/melviLor.dmg";
				MCP.Log("MAC INSTALLER LOCATION: " + filename, 1);

				if (File.Exists(filename) == true)
				{
					File.Delete(filename);
				}

				// The stall timer and the started flag are reset; Update counts stall time only
				// after the first progress event.
				noProgressTimer = 0;
				installerDownloadStarted = false;

				outOfDateBackgroundTrans.Find("CancelButton").GetComponent<Button>().interactable = true;

				// The progress and completion handlers write progress and errorLog, which Update
				// reads each frame to draw the popup.
				wc = new WebClient(); // initialize it
				wc.DownloadFileAsync(downloadURL, filename);

				wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(MacInstallerDownloadProgress);
				wc.DownloadFileCompleted += new AsyncCompletedEventHandler(MacInstallerDownloadFinished);
			}
			else
			{
				if (BuildID.IsExerciseViewerBuild() == false)
				{					
					Application.OpenURL(MCP.GetAppLinkByID("updateAppURL1"));
				}
				else
				{					
					Application.OpenURL(MCP.GetAppLinkByID("updateExerciseTesterAppURL1"));
				}

				Application.Quit();
			}
		}
		else if (BuildID.IsWindowsBuild())
		{
			MCP.Log("ATTEMPTING TO DOWNLOAD WINDOWS INSTALLER", 1);

			if (MCP.GetAppLinkByID("melviLorInstallerLinkURL") != "NOT_SET_YET")
			{
				Uri downloadURL = new Uri(MCP.GetAppLinkByID("melviLorInstallerLinkURL"));

				filename = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"/../Downloads/melviLorWin.exe";
				MCP.Log("WINDOWS INSTALLER LOCATION: " + filename, 1);

				if (File.Exists(filename) == true)
				{
					File.Delete(filename);
				}

				noProgressTimer = 0;
				installerDownloadStarted = false;

				outOfDateBackgroundTrans.Find("CancelButton").GetComponent<Button>().interactable = true;

				wc = new WebClient(); // initialize it
				wc.DownloadFileAsync(downloadURL, filename);

				wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WindowsInstallerDownloadProgress);
				wc.DownloadFileCompleted += new AsyncCompletedEventHandler(WindowsInstallerDownloadFinished);
			}
			else
			{
				if (BuildID.IsExerciseViewerBuild() == false)
				{					
					Application.OpenURL(MCP.GetAppLinkByID("updateAppURL1"));
				}
				else
				{					
					Application.OpenURL(MCP.GetAppLinkByID("updateExerciseTesterAppURL1"));
				}

				Application.Quit();
			}
		}
	}

	/// <summary>
	/// Converts the reported percentage into 0..1 (for example 45 gives 0.45) and resets the stall
	/// timer, so Update's 60-second limit counts from the last progress event.
	/// </summary>
	public void WindowsInstallerDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
	{
		if (!installerDownloadStarted)
		{
			installerDownloadStarted = true;
		}

		progress = Mathf.Clamp((float)e.ProgressPercentage / 100, 0.0f, 1.0f);

		if (BuildID.IsDesktopBuild())
		{
			noProgressTimer = 0;
		}
	}

	/// <summary>
	/// On error, progress drops to 0 and the message with its stack trace goes into errorLog, which
	/// Update turns into popup text. When an uncancelled download reaches 100%, the installer is
	/// launched directly and closedAfterSuccessfulDownload makes Update quit the app.
	/// </summary>
	public void WindowsInstallerDownloadFinished(object sender, AsyncCompletedEventArgs e)
	{
		if (e.Error != null)
		{
			progress = 0;

			if (BuildID.IsWindowsBuild())
			{
				errorLog = e.Error.Message + " " + e.Error.StackTrace;
			}
		}
		else if (e.Cancelled == false)
		{
			if (progress >= 1)
			{
				ProcessStartInfo startInfo = new ProcessStartInfo(filename);
				startInfo.UseShellExecute = false;
				Process.Start(startInfo);

				if (BuildID.IsWindowsBuild())
				{
					closedAfterSuccessfulDownload = true;
				}
			}
		}
	}

	/// <summary>
	/// Same as the Windows progress handler, for the macOS download.
	/// </summary>
	public void MacInstallerDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
	{
		if (!installerDownloadStarted)
		{
			installerDownloadStarted = true;
		}

		progress = Mathf.Clamp((float)e.ProgressPercentage / 100, 0.0f, 1.0f);

		if (BuildID.IsDesktopBuild())
		{
			noProgressTimer = 0;
		}
	}

	/// <summary>
	/// Same flow as the Windows handler, but a finished download is installed by a bash script. The
	/// script detaches any mounted installer volume, attaches the downloaded disk image, removes
	/// the installed app's Contents, copies the new app into /Applications and detaches again.
	/// WaitForExit blocks until the script ends.
	/// </summary>
	public void MacInstallerDownloadFinished(object sender, AsyncCompletedEventArgs e)
	{
		if (e.Error != null)
		{
			progress = 0;

			if (BuildID.IsMacOSBuild())
			{
				errorLog = e.Error.Message + " " + e.Error.StackTrace;
			}
		}
		else if (e.Cancelled == false)
		{
			if (progress >= 1)
			{				
				Process bash = new Process();

				bash.StartInfo.FileName = "/bin/bash";
				bash.StartInfo.Arguments = "-c \"cd ~;hdiutil detach /Volumes/melviLor\\ Installer;hdiutil attach Downloads/melviLor.dmg;rm -rf /Applications/melviLor.app/Contents;cp -fR /Volumes/melviLor\\ Installer/melviLor.app /Applications;hdiutil detach /Volumes/melviLor\\ Installer;\"";
				bash.StartInfo.RedirectStandardError = true;
				bash.StartInfo.RedirectStandardOutput = true;
				bash.StartInfo.CreateNoWindow = true;
				bash.StartInfo.UseShellExecute = false;

				bash.Start();

				bash.WaitForExit();

				if (BuildID.IsMacOSBuild())
				{
					closedAfterSuccessfulDownload = true;
				}
			}
		}
	}

	/// <summary>
	/// Quit the game when the user clicks the quit button
	/// </summary>
	public void Quit()
	{
		MCP.Log("Quitting Brightpath Coaching App", 1);
		Application.Quit();
	}
	#endregion
	#region Update Functions

	// Starting heights of the login icons, the bounce returns to these
	private float usernameIconStartYPos;
	private float passwordIconStartYPos;

	/// <summary>
	/// Puts both icons back at their start heights and turns any newline or carriage return in the
	/// field text into a space.
	/// </summary>
	public void ResetBounce()
	{
		Vector3 localPosition = usernameIcon.localPosition;
		localPosition.y = usernameIconStartYPos;
		usernameIcon.localPosition = localPosition;

		localPosition = passwordIcon.localPosition;
		localPosition.y = passwordIconStartYPos;
		passwordIcon.localPosition = localPosition;

		usernameInputObj.text = usernameInputObj.text.Replace('\n', ' ').Replace('\r', ' ');
		passwordInputObj.text = passwordInputObj.text.Replace('\n', ' ').Replace('\r', ' ');
	}

	/// <summary>
	/// While a field has focus, its icon rises by |4·sin(6t)| above its start height: at t = 0.25 s
	/// that is about 4 units up, and at t = π/6 it is back at the start. An unfocused icon sits at
	/// its start height.
	/// </summary>
	private void BounceLoginIcons()
	{
		Vector3 localPosition = usernameIcon.localPosition;
		if (usernameInputObj.isFocused)
		{
			localPosition.y = usernameIconStartYPos + Mathf.Abs(maxBounceHeight * Mathf.Sin(Time.time * bounceSpeed));
		}
		else
		{
			localPosition.y = usernameIconStartYPos;
		}
		usernameIcon.localPosition = localPosition;

		localPosition = passwordIcon.localPosition;
		if (passwordInputObj.isFocused)
		{
			localPosition.y = passwordIconStartYPos + Mathf.Abs(maxBounceHeight * Mathf.Sin(Time.time * bounceSpeed));
		}
		else
		{
			localPosition.y = passwordIconStartYPos;
		}
		passwordIcon.localPosition = localPosition;
	}

	// Update is called once per frame
	void Update()
	{
		BounceLoginIcons();

		// Only the icon bounce runs until the splash screen reports completion; the first frame
		// after that shows the login UI and enables the camera.
		if (!loginEnabled)
		{
			if (Splash_Screen.splashComplete)
			{
				loginEnabled = true;
				loginParentObj.SetActive(true);
				GetComponent<Camera>().enabled = true;
			}
			else
			{
				return;
			}
		}

		//check tab to move to next text field input
		if (Input.GetKeyDown(KeyCode.Tab) == true)
		{
			// Tab moves focus between the two fields in either direction.
			if (usernameInputObj.isFocused)
			{
				passwordInputObj.ActivateInputField();
			}
			else if (passwordInputObj.isFocused)
			{
				usernameInputObj.ActivateInputField();
			}
		}

		// Focusing either field while a saved password is shown discards the saved credentials and
		// clears both fields.
		if (storedPassword)
		{
			if (usernameInputObj.isFocused || passwordInputObj.isFocused)
			{
				ResetRememberMeProcess();
			}
		}

		//monitor for loading next level
		if (hasFinishedAllCoroutines == true && MCP.loginSuccess && loginClicked && !isLoggingIn && !loginProblem && !levelLoading)
		{
			// levelLoading stops later frames from starting the load again, and clearing isInit
			// lets the next Init call run instead of being skipped.
			levelLoading = true;
			SolriVioUtility.isInit = false;

			loggingInPopupObj.SetActive(true);
			StartCoroutine(BuildSpecific_LoadNextScene());
		}

		//monitor for username or password change
		//AND REMOVE ERROR IF IT CHANGES
		if (passwordToEdit.CompareTo(password) == 1 || passwordToEdit == string.Empty)
		{
			// CompareTo returns 1 only when passwordToEdit sorts after password; the equal values
			// set in Start give 0 and keep the flag, while an empty passwordToEdit always clears
			// it.
			if (storedPassword)
			{
				storedPassword = false;
			}
		}

		//CHECK FOR ENTER KEY PRESS IN C#
		if (Input.inputString.Length > 0)
		{
			// Only the first character typed in this frame is checked, and Enter arrives as '\r'.
			if (Input.inputString[0] == '\r')
			{
				enterKeyPressed = true;
				loginProblem = false;
			}
		}

		if (enterKeyPressed && !outOfDate && !loginProblem && !isLoggingIn)
		{
			// Enter logs in only when the app is current, no problem is flagged and no attempt is
			// running.
			LoginClicked();
		}

		//if login attempted and not successful
		if (loginClicked && MCP.loginCompleted && !MCP.loginSuccess)
		{
			loginProblem = true;
		}

		// A successful login overrides the problem flag on every frame.
		if (MCP.loginSuccess)
		{
			loginProblem = false;
		}

		// Picks the problem message, but only once MCP.userInfo exists.
		LoginProblem();

		//if download is from windows or mac installer
		//AND checks to see if update progress is currently happening
		if (BuildID.IsDesktopBuild() && outOfDateProblemPopupObj.activeInHierarchy)
		{
			// Stall guard: 60 seconds of Time.deltaTime without a progress event cancels the
			// download as a dropped connection.
			if (installerDownloadStarted)
			{
				noProgressTimer += Time.deltaTime;

				// Give up after 60 seconds!
				if (noProgressTimer > 60)
				{
					noProgressTimer = 0;

					CancelWindowsDownload(true);
				}
			}

			// While progress is above 0, the bar scales with it: 0.45 gives an X scale of 0.45,
			// and the "@" in the localized text is replaced with the percentage. From 0.97 on, the
			// cancel button is hidden.
			if (progress > 0)
			{
				outOfDateBackgroundTrans.Find("Progress").localScale = new Vector3(progress, 1, 1);
				outOfDateBackgroundTrans.Find("CancelButton").gameObject.SetActive(true);
				outOfDateBackgroundTrans.Find("ProgressPercentage").gameObject.SetActive(true);

				if (BuildID.IsWindowsBuild())
				{
					outOfDateBackgroundTrans.Find("ProgressPercentage").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_windowsinstallerdownload_progress").Replace("@", (progress * 100).ToString());
				}
				else if (BuildID.IsMacOSBuild())
				{
					outOfDateBackgroundTrans.Find("ProgressPercentage").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_macinstallerdownload_progress").Replace("@", (progress * 100).ToString());
				}

				if (progress >= 0.97f)
				{
					outOfDateBackgroundTrans.Find("CancelButton").gameObject.SetActive(false);
				}

				// Set by a finished download handler: the popup is reset and the app quits. In the
				// editor, where Application.Quit is ignored, the popup is hidden and the download
				// state cleared instead.
				if (closedAfterSuccessfulDownload)
				{
					MCP.Log("STARTING INSTALLER PROCESS", 1);

					progress = 0;
					closedAfterSuccessfulDownload = false;
					outOfDateBackgroundTrans.Find("Progress").localScale = new Vector3(progress, 1, 1);
					outOfDateBackgroundTrans.Find("CancelButton").gameObject.SetActive(false);
					outOfDateBackgroundTrans.Find("ProgressPercentage").gameObject.SetActive(false);
					outOfDateBackgroundTrans.Find("ProgressPercentage").GetComponent<TextMeshProUGUI>().text = "";

					if (BuildID.IsUnityEditor())
					{
						outOfDateProblemPopupObj.SetActive(false);
						outOfDateBackgroundTrans.Find("NextButton").gameObject.SetActive(true);
						outOfDateBackgroundTrans.Find("LeaveButton").gameObject.SetActive(false);

						wc = null;
						installerDownloadStarted = false;
					}

					//Download process now requires game to be closed to run the installer

					Application.Quit();
				}
			}
			else
			{
				// Make sure the progress doesnt get messed up if the users back attempts to download the install for a second time
				outOfDateBackgroundTrans.Find("Progress").localScale = new Vector3(0, 1, 1);
				outOfDateBackgroundTrans.Find("CancelButton").gameObject.SetActive(false);

				//if error is not empty add it to the error window


				if (errorLog != string.Empty)
				{
					// Messages containing "CANCELLED" are shown as they are; any other error is
					// logged and replaced with the platform's localized generic download error.
					// The text is shown once, then errorLog and the download state are cleared.
					if (!errorLog.Contains("CANCELLED"))
					{
						MCP.Log("ERROR CAPTURED DOWNLOADING WINDOWS INSTALLER: " + errorLog, 1);

						if (BuildID.IsWindowsBuild())
						{
							errorLog = MCP.Text("login_windowsinstallerdownload_error02");
						}
						else if (BuildID.IsMacOSBuild())
						{
							errorLog = MCP.Text("login_macinstallerdownload_error02");
						}
					}

					outOfDateBackgroundTrans.Find("ProgressPercentage").gameObject.SetActive(true);
					outOfDateBackgroundTrans.Find("ProgressPercentage").GetComponent<TextMeshProUGUI>().text = errorLog;
					outOfDateBackgroundTrans.Find("NextButton").gameObject.SetActive(true);

					if (MCP.cortexVersion == "2")
					{
						outOfDateBackgroundTrans.Find("LeaveButton").gameObject.SetActive(true);
					}

					errorLog = string.Empty;
					wc = null;
					installerDownloadStarted = false;
				}
			}
		}

		// Recolours after each build switch and on the first frame past the splash: the active
		// build's button turns white and the others red, and the input field shows
		// MCP.debugCortexVersion.
		if (resetDebugButtonColours)
		{
			switch (MCP.GetAppBuild())
			{
				case MCP.AppBuild.Debug:
					debugButton.GetComponent<Image>().color = Color.white;
					stagingButton.GetComponent<Image>().color = Color.red;
					productionButton.GetComponent<Image>().color = Color.red;
					break;

				case MCP.AppBuild.Staging:
					debugButton.GetComponent<Image>().color = Color.red;
					stagingButton.GetComponent<Image>().color = Color.white;
					productionButton.GetComponent<Image>().color = Color.red;
					break;

				case MCP.AppBuild.Production:
					debugButton.GetComponent<Image>().color = Color.red;
					stagingButton.GetComponent<Image>().color = Color.red;
					productionButton.GetComponent<Image>().color = Color.white;
					break;
			}

			cortexInputField.text = MCP.debugCortexVersion;

			resetDebugButtonColours = false;
		}

		// The globalisation test button is visible only in debug mode.
		globalisationDataTestButtonObj.gameObject.SetActive(MCP.isDebug);
	}
	#endregion
	#region Remember Me and Download Install Cancel Functions

	/// <summary>
	/// Path of the installer download, shared by UpdateApp, the finished handlers and
	/// DeleteAfterCancel.
	/// </summary>
	private string filename = string.Empty;
	/// <summary>
	/// Error or cancel text waiting to appear in the out-of-date popup; Update shows it and clears
	/// it once progress is 0.
	/// </summary>
	private string errorLog = string.Empty;

	// Remember me variables
	private void ResetRememberMeProcess()
	{
		// Forgets everything Remember Me saved: it clears both fields, the three in-memory values
		// and the four PlayerPrefs keys, and turns the toggle off.
		passwordInputObj.text = string.Empty;
		usernameInputObj.text = string.Empty;

		password = string.Empty;
		userNameToEdit = string.Empty;
		passwordToEdit = string.Empty;

		PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.REMEMBER_ME), 0);
		PlayerPrefs.SetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.USERNAME), string.Empty);
		PlayerPrefs.SetString(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_HASH), string.Empty);
		PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PASSWORD_LENGTH), 0);

		rememberMeObj.isOn = false;
		rememberMe = false;
		storedPassword = false;

		// Disabled first, then recomputed; with both fields just emptied, CheckIfLoginButtonActive
		// leaves it off.
		loginButton.interactable = false;

		showPasswordButtonObj.interactable = true;

		CheckIfLoginButtonActive();

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Serves both platforms' downloads, called by the cancel button and by the stall timeout. The
	/// cancel button is disabled so it cannot be pressed twice, and nothing happens when no
	/// download client exists.
	/// </summary>
	public void CancelWindowsDownload(bool dropConnectionError)
	{
		if (wc != null)
		{
			outOfDateBackgroundTrans.Find("CancelButton").GetComponent<Button>().interactable = false;
			wc.CancelAsync();
			StartCoroutine(DeleteAfterCancel(dropConnectionError));
		}
	}

	/// <summary>
	/// Waits 3 seconds after requesting cancellation before deleting the partial file, then sets
	/// errorLog to the platform's drop or cancel message. Resetting progress to 0 makes Update show
	/// that text on the next frame.
	/// </summary>
	IEnumerator DeleteAfterCancel(bool dropConnectionError)
	{
		yield return new WaitForSeconds(3);

		File.Delete(filename);

		if (dropConnectionError)
		{
			MCP.Log("CANCELLED DOWNLOAD DUE TO DROP IN CONNECTION", 1);

			if (BuildID.IsWindowsBuild())
			{
				errorLog = MCP.Text("login_windowsinstallerdownload_error01");
			}
			else if (BuildID.IsMacOSBuild())
			{
				errorLog = MCP.Text("login_macinstallerdownload_error01");
			}
		}
		else
		{
			MCP.Log("CANCELLED DOWNLOAD", 1);

			if (BuildID.IsWindowsBuild())
			{
				errorLog = MCP.Text("login_windowsinstallerdownload_cancelled");
			}
			else if (BuildID.IsMacOSBuild())
			{
				errorLog = MCP.Text("login_macinstallerdownload_cancelled");
			}
		}

		progress = 0;
	}

	#endregion
	#region Miscellaneous Functions


	/// <summary>
	/// Returns the screen to a pre-login state: it clears the input and result flags, MCP's login
	/// results and userInfo, and hides both error displays. Runs at the start of every DoLogin and
	/// from the problem popup's NextButton.
	/// </summary>
	public void ResetLoginProblem()
	{
		enterKeyPressed = false;

		MCP.loginSuccess = false;
		MCP.loginCompleted = false;

		MCP.userInfo = null;

		loginClicked = false;
		loginProblem = false;

		levelLoading = false;

		isLoggingIn = false;

		problemPopupEnabled = false;

		//hide all error ui
		loginProblemPopupObj.SetActive(false);
		incorrectUsernameOrPasswordObj.SetActive(false);
	}

	public void OpenSupportLink()
	{
		//play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

		//go to supportLink1
		Application.OpenURL(MCP.GetAppLinkByID("supportLink1"));
	}

	private static void DownloadOtherApp()
	{
		Application.Quit();
	}

	/// <summary>
	/// Replaces every listener on the problem popup's NextButton with a click sound followed by
	/// func, so repeated calls do not stack handlers.
	/// </summary>
	private void SetButtonFunction(Action func)
	{
		if (loginProblemPopupObj != null)
		{
			Button button = loginProblemPopupObj.transform.Find("Background").Find("NextButton").GetComponent<Button>();

			if (button != null)
			{
				button.onClick.RemoveAllListeners();

				button.onClick.AddListener(() =>
				{
					SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
					func();
				});
			}
		}
	}

	// Used for the New Update Screen from 330 Android
	public GameObject outOfDateProblemPopupObj;
	/// <summary>
	/// The out-of-date popup's Background child, looked up in Start; the version, download and
	/// error UI are all found under it by name.
	/// </summary>
	private Transform outOfDateBackgroundTrans;
	/// <summary>
	/// Set by a finished download handler once the installer has been started; Update then resets
	/// the popup and quits.
	/// </summary>
	private bool closedAfterSuccessfulDownload = false;

	public GameObject debugButton;
	public GameObject stagingButton;
	public GameObject productionButton;

	public DisableOnCondition devText;
	public DisableOnCondition stagText;

	public TMP_InputField cortexInputField;

	public Transform exerciseViewerLabel;

	// Installer download progress
	private float progress = 0;

	// Windows Download File Variables
	private WebClient wc;
	/// <summary>
	/// Set by the first progress event; Update counts stall time only after it.
	/// </summary>
	private bool installerDownloadStarted = false;
	/// <summary>
	/// Seconds since the last progress event; Update cancels the download once this passes 60.
	/// </summary>
	private float noProgressTimer = 0;
	/// <summary>
	/// Starts true, so the first Update past the splash colours the build buttons.
	/// </summary>
	private bool resetDebugButtonColours = true;

	// Used to check if a login popup should be shown

	private void LoginProblem()
	{
		// Runs every frame but acts once per problem through problemPopupEnabled, and only when
		// MCP.userInfo exists; the message depends on userInfo.loginSuccess.
		if (loginProblem && MCP.userInfo != null && !problemPopupEnabled)
		{
			problemPopupEnabled = true;

			if (string.Compare(MCP.userInfo.loginSuccess, "unverified") == 0)
			{
				//email is unverified
				UnityEngine.Debug.Log("Account is unverified");

				loginProblemPopupObj.transform.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_popup03_label01"); ;

				loginProblemPopupObj.SetActive(true);
				incorrectUsernameOrPasswordObj.SetActive(false);
				loggingInPopupObj.SetActive(false);
			}
			else if (string.Compare(MCP.userInfo.loginSuccess, "disabled") == 0)
			{
				// account is disabled

				loginProblemPopupObj.transform.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_popup05_label01"); ;

				loginProblemPopupObj.SetActive(true);
				incorrectUsernameOrPasswordObj.SetActive(false);
				loggingInPopupObj.SetActive(false);
			}
			else if (string.Compare(MCP.userInfo.loginSuccess, "UoP") == 0)
			{
				//username or password is incorrect

				loginProblemPopupObj.transform.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_popup04_label01"); ;

				// "UoP" only sets the popup text and clears the problem flags, including
				// MCP.loginCompleted, so Update's failure check does not raise it again.
				loggingInPopupObj.SetActive(false);

				problemPopupEnabled = false;
				loginProblem = false;
				loginClicked = false;
				MCP.loginCompleted = false;
			}
			else
			{
				// Any other status gets the generic login text.
				loginProblemPopupObj.transform.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>().text = MCP.Text("login_popup04_label01"); ;

				loginProblemPopupObj.SetActive(true);
				incorrectUsernameOrPasswordObj.SetActive(false);
				loggingInPopupObj.SetActive(false);
			}
		}
	}

	// Login the user from PC - used to automate login
	public void DebugLogin(string _username)
	{
		// Sets the credentials directly and skips the fields through LoginClicked(false);
		// storedPassword false makes DoLogin hash passwordToEdit.
		userNameToEdit = _username;
		passwordToEdit = "password";

		storedPassword = false;

		LoginClicked(false);
	}

	// Platform Specific Login Functions
	// BUILD specific testing
	private void BuildSpecific_LoginOnStart()
	{
	}

	// This process now needs splitting into 2 as the SKU will need to be 'rejigged' in order to pull down the correct content to start with
	private IEnumerator BuildSpecific_LoadNextScene()
	{
		// In order to optimise SKU1/3 it needs rejigging HERE

		yield return StartCoroutine(SolriVioUtility.RejigForSKU());

		// Runs after RejigForSKU finishes. It restores the sound settings cached in Start, and
		// fades music in only when background music is enabled.
		if (MCP.userInfo != null)
		{
			if (SoundManager.Instance.GetBackgroundMusicEnabled())
			{
				SoundManager.Instance.FadeMusicToFull(1.5f);
			}

			SoundManager.Instance.SetSoundEnabled(cachedSoundEnabled);
			SoundManager.Instance.SetSFXVolume(cachedSoundVolume);

			// Safety check for the AvatarController - it should have already finished initialising by this point

			if (!AvatarController.Instance.IsInit())
			{
				// Yields one frame if the avatar controller is not initialised; the loop below
				// then waits for a loaded avatar with a non-zero index.
				yield return null;
			}

			while (AvatarController.Instance.currentAvatar == null || AvatarController.Instance.GetCurrentAvatarIndex() == 0)
			{
				yield return null;
			}
			
			MCP.Log("AvatarController - Initialisation Completion Detected", 1);

			// Exercise testers go straight to the sessions screen. Everyone else has the overview
			// request started in the background, the notification login awaited when enabled, and
			// then one of three scenes loaded.
			if (MCP.exerciseTester == 1)
			{
				MCP.Log("################# LOADING SCENE:  OblavanSessions_Screen Exercise Tester Mode #################", 1);
				StartCoroutine(SolriVioUtility.LoadMenu("OblavanSessions_Screen", false, false, true, false, string.Empty));
			}
			else
			{
				string _overviewResultsKey = SolriVioUtility.GenerateUniqueID();
				// Started as a global coroutine under a fresh unique key with null callbacks, and
				// not awaited here.
				SolriVioUtility.RunGlobalCoroutine("GetOverviewResults", _overviewResultsKey, MCP.GetOverviewResults(null, null, 0, _overviewResultsKey), false);

				if (OneSignalManager.Instance != null)
				{
					if (OneSignalManager.Instance.doNotifications)
					{
						yield return StartCoroutine(OneSignalManager.Instance.OneSignalLoginProcess());
					}
				}
				else
				{
					MCP.Log("ONESIGNAL MANAGER NOT FOUND", 1);
				}

				int playerPrefsTutorialStep = 0;
				// TryParse leaves 0 when tutorialStep is missing or not a number.
				int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out playerPrefsTutorialStep);

				// An unsigned EULA or disclaimer takes precedence over onboarding, and the home
				// screen is the fallback.
				if (!MCP.userInfo.eulaAgreed || !MCP.userInfo.disclaimerAgreed)
				{
					MCP.Log("################# LOADING SCENE:  EULA_Screen #################", 1);
					StartCoroutine(SolriVioUtility.LoadMenu("EULA_Screen", false, false, true, false, string.Empty));
				}
				else if (MCP.userInfo.memberProfile != null && SolriVioUtility.ShouldLoadOnboarding(playerPrefsTutorialStep))
				{
					MCP.Log("################# LOADING SCENE:  OnboardingChecklist #################", 1);
					StartCoroutine(SolriVioUtility.LoadMenu("OnboardingChecklist", false, false, true, false, string.Empty));
				}
				else
				{
					MCP.Log("################# LOADING SCENE:  HomeScreen #################", 1);
					StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false, false, true, false, string.Empty));
				}
			}
		}
		else
		{
			UnityEngine.Debug.LogError("An error has occured loading next scene");
		}
	}
	#endregion
	#region Wind Down Functions

	private void OnDestroy()
	{
	}

	/// <summary>
	/// Cancels an installer download that is still running when the app closes.
	/// </summary>
	private void OnApplicationQuit()
	{
		// If an Installer Download is in Progress when leaving cancel the download
		if (BuildID.IsDesktopBuild() && progress > 0 && wc != null)
		{
			wc.CancelAsync();
		}
	}


	public void DismissUpdatePopup()
	{
		//play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

		//hide update popup
		outOfDateProblemPopupObj.SetActive(false);
	}

	/// <summary>
	/// Manual retry for the reminder cancel; it keeps the same sessions mode and restarts at 0.
	/// </summary>
	public void RetryCancelReminderNotificationsWithSessionsMode(string retrySessionsMode, Action<string> success)
	{
		loggingInPopupObj.SetActive(true);
		CancelReminderNotificationsWithSessionsModeFailed(0, retrySessionsMode, success);
	}

	/// <summary>
	/// Same retry rule as the others, but the error popup is parented to the problem popup's parent
	/// rather than localCanvas, and the mode string travels with each retry.
	/// </summary>
	public void CancelReminderNotificationsWithSessionsModeFailed(int _retryNumber, string sessionsMode, Action<string> success)
	{
		if (_retryNumber > 3)
		{
			loggingInPopupObj.SetActive(false);

			MCP.CreateErrorPopup<string, Action<string>>(RetryCancelReminderNotificationsWithSessionsMode, sessionsMode, success, loginProblemPopupObj.transform.parent.gameObject);
			return;
		}

		StartCoroutine(MCP.CancelReminderNotificationWithSessionMode(success, CancelReminderNotificationsWithSessionsModeFailed, sessionsMode, _retryNumber));
	}
	#endregion
	#region Global Variables

	/// <summary>
	/// Sound settings captured in Start and restored when leaving for the next scene.
	/// </summary>
	private bool cachedSoundEnabled;
	private float cachedSoundVolume;

	#endregion
	#region Globalisation Test

	/// <summary>
	/// Formats three fractions with the current culture, showing which decimal separator is in use:
	/// 1/5 with f2 gives 0.20 (0,20 where a comma is the separator), 5/3 gives 1.66667 and 1/7
	/// gives 0.14286.
	/// </summary>
	private void GlobalisationTest()
	{
		globalisationTestText.text = string.Empty;

		globalisationTestText.text += "1/5 = " + ((float)1 / 5).ToString("f2") + "\n";
		globalisationTestText.text += "5/3 = " + ((float)5 / 3).ToString("f5") + "\n";
		globalisationTestText.text += "1/7 = " + ((float)1 / 7).ToString("f5") + "\n";
	}

	/// <summary>
	/// Shows or hides the test popup, based on its current visibility in the hierarchy.
	/// </summary>
	public void ToggleGlobalisationTest()
	{
		//play sound
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

		globalisationTestPopupObj.SetActive(!globalisationTestPopupObj.activeInHierarchy);
	}
	#endregion
}
