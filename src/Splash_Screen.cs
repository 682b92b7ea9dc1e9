/*
 * Shows the launch logo while the app prepares itself, then starts loading the login scene. Start
 * runs as a coroutine: it waits for DoScreenChange and SolriVioUtility.Init, fixes the culture,
 * initializes the avatar, sound, personalisation and OneSignal services, and then loads text
 * resources, whose callback fetches app links with retries. Meanwhile Update moves the logo
 * through FadeIn, Hold, FadeOut and Finished on a timer that SetState resets, and Hold cannot end
 * until the app-link fetch succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Globalization;

public class Splash_Screen : MonoBehaviour 
{
	private enum State
	{
		FadeIn,
		FadeOut,
		Hold,
		Finished
	}

	/// <summary>
	/// Window size used on desktop when no saved preference exists.
	/// </summary>
	private Settings_Screen.ToggleState desktopScreenSizeToggleState = Settings_Screen.ToggleState.LARGE;

	/// <summary>
	/// Static flag that limits the login scene load to one call; Awake resets it to false.
	/// </summary>
	public static bool splashComplete = false;

	public GameObject localCanvas;
	public Image logoImage;

	private Color logoCol = Color.white;
	public string levelToLoad;
	private State state;
	/// <summary>
	/// Set only by a successful app-link fetch, and Hold waits on it.
	/// </summary>
	private bool allProcessesComplete = false;
	private float timer;

	public float fadeInDuration;
	public float holdDuration;
	public float fadeOutDuration;
	public Vector3 logoEndPos;
	public Vector2 logoEndSize;
	private Vector3 logoStartPos;
	private Vector2 logoStartSize;
	private float progress;

	IEnumerator DoScreenChange()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		if (BuildID.IsDesktopBuild() || BuildID.IsUnityEditor())
		{
			// A saved window size replaces the LARGE default, and on desktop the window is changed
			// either way.
			if (PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.DESKTOP_WINDOW_SIZE)))
			{
				desktopScreenSizeToggleState = (Settings_Screen.ToggleState)PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.DESKTOP_WINDOW_SIZE));
			}

			MCP.ChangeDesktopWindow(desktopScreenSizeToggleState);
		}
		else if (BuildID.IsMobileBuild())
		{
			MCP.Log("Device Orientation: " + Screen.orientation.ToString());

			// Polls every frame until the screen reports a non-zero size, logging each check.
			while (Screen.width == 0 || Screen.height == 0)
			{
				MCP.Log("Screen Check - " + Screen.width.ToString() + ", " + Screen.height.ToString());
				yield return null;
			}

			Screen.orientation = ScreenOrientation.LandscapeLeft;

			MCP.Log("Device Orientation: " + Screen.orientation.ToString());

			// The starting size is recorded only while the stored value is still 0, so later calls
			// keep the first value.
			if (MCP.originalHeight == 0)
			{
				MCP.originalHeight = Screen.height;
			}

			if (MCP.originalWidth == 0)
			{
				MCP.originalWidth = Screen.width;
			}

			MCP.SetResolutionLevel(0, false);
		}
		yield return null;
	}

	void Awake()
	{
		// Reset so that this instance's Finished state starts the scene load even if an earlier
		// splash already set the flag.
		splashComplete = false;
		SoundManager.Instance.FadeMusicToNone(1.5f);
		MCP.loginSuccess = false;

		if(BuildID.IsMobileBuild())
        {
			OneSignalSDK.OneSignal.ConsentRequired = false;
        }
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	// Use this for initialization
	IEnumerator Start () 
	{
		// Screen setup and utility init finish before anything else. The logo fade already runs
		// meanwhile, because FadeIn is the state field's default value and Update advances the
		// timer from the first frame.
		yield return StartCoroutine(DoScreenChange());
		yield return StartCoroutine(SolriVioUtility.Init());
		SetCultureToEnglishUSA();

		this.state = State.FadeIn;
		AvatarController.Instance.Init();
		SoundManager.Init();
		PersonalisationManager.SetupOpacityMaps();

		OneSignalManager.Init();
		OneSignalManager.Instance.StartProcess();

        // When notifications are enabled, OneSignal is reset, given half a second, and fully
        // initialized before text resources start loading.
        if (OneSignalManager.Instance.doNotifications)
        {
			OneSignalManager.Instance.ResetOneSignalManager();
			yield return new WaitForSeconds(0.5f);
			yield return StartCoroutine(OneSignalManager.Instance.OneSignalInitialisation());
		}

		StartCoroutine(MCP.LoadTextResources(null, this.LoadTextResourcesDone, SolriVioUtility.GetLocalizationFilePath()));
	}

	private void LoadTextResourcesDone()
	{
		StartCoroutine(MCP.GetAppLinks(this.GetAppLinksSuccess, this.GetAppLinksFailed));
	}

	private void GetAppLinksSuccess()
	{
		allProcessesComplete = true;
	}

	/// <summary>
	/// Used as the error popup's retry action: it restarts the retry count at 0 with the same
	/// success action.
	/// </summary>
	private void RetryGetAppLinks(System.Action success)
	{
		GetAppLinksFailed(0, success);
	}

	private void GetAppLinksFailed(int _retryNumber, System.Action success)
	{
		// Once the retry number is above 3, the user gets an error popup instead of another
		// automatic request. Otherwise the request is issued again with the current retry number.
		if (_retryNumber > 3)
		{
			MCP.CreateErrorPopup<System.Action>(RetryGetAppLinks, success, localCanvas);
			return;
		}

		StartCoroutine(MCP.GetAppLinks(success, GetAppLinksFailed, _retryNumber));
	}

	void SetState(State state)
	{
		// Hold and FadeOut both restart the timer. Hold also snaps the logo to full opacity, and
		// FadeOut captures the logo's current position and size as the start of its move.
		switch (state)
		{
			case State.Hold:
			{
				this.timer = 0.0f;
				this.logoImage.color = this.logoCol;
				break;
			}

			case State.FadeOut:
			{
				this.timer = 0.0f;
				this.logoStartPos = this.logoImage.rectTransform.localPosition;
				this.logoStartSize = this.logoImage.rectTransform.sizeDelta;
				break;
			}
		}

		this.state = state;
	}

	void LoadNextScene()
	{
		StartCoroutine(LoadingNextScene());
	}

	/// <summary>
	/// Keeps activation off until loading reports 0.9, where Unity stops while activation is
	/// disabled, and then lets the scene switch.
	/// </summary>
	IEnumerator LoadingNextScene()
	{
		AsyncOperation loadLevel = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelToLoad);
		loadLevel.allowSceneActivation = false;
		while (loadLevel.progress < 0.9f)
		{
			MCP.Log("Progress: " + loadLevel.progress.ToString());
			yield return null;
		}

		loadLevel.allowSceneActivation = true;
	}


	// Update is called once per frame
	void Update () 
	{
		if (state != State.Finished) 
		{
			this.timer += Time.smoothDeltaTime;
		}

		switch (state) 
		{
			case State.FadeIn:
				// Alpha grows linearly: with fadeInDuration 2 and timer 0.5 the alpha is 0.25, and
				// Lerp clamps it at 1 past the end.
				this.logoImage.color = new Color(this.logoCol.r, this.logoCol.g, this.logoCol.b, Mathf.Lerp(0.0f, 1.0f, this.timer / this.fadeInDuration));

				if (this.timer >= this.fadeInDuration) 
				{
					SetState(State.Hold);
				}
				break;

			case State.Hold:
				// The logo stays for at least holdDuration, and longer if app links have not been
				// fetched yet.
				if (this.timer >= this.holdDuration && this.allProcessesComplete)
				{
					SetState(State.FadeOut);
				}
				break;

			case State.FadeOut:
				// The timer is clamped to fadeOutDuration before dividing, so progress runs from 0
				// to 1. With duration 1 and timer 0.4, the logo is 40% of the way to logoEndPos
				// and logoEndSize, while z takes the end value at once.
				this.progress = Mathf.Lerp(0.0f, 1.0f, Mathf.Clamp(this.timer, 0.0f, this.fadeOutDuration) / this.fadeOutDuration);
				this.progress = this.progress < 1.0f ? this.progress : 1.0f;
				this.logoImage.rectTransform.localPosition = new Vector3(Mathf.Lerp(this.logoStartPos.x, this.logoEndPos.x, this.progress),
																		 Mathf.Lerp(this.logoStartPos.y, this.logoEndPos.y, this.progress),
																		 this.logoEndPos.z);
				this.logoImage.rectTransform.sizeDelta = new Vector2(Mathf.Lerp(this.logoStartSize.x, this.logoEndSize.x, this.progress),
														             Mathf.Lerp(this.logoStartSize.y, this.logoEndSize.y, this.progress));

				if (Mathf.Approximately(this.progress, 1.0f)) 
				{
					SetState(State.Finished);
				}
				break;

			case State.Finished:
				// Update keeps running in Finished, so the static flag is what stops the load from
				// being requested again.
				if (!splashComplete)
				{
					MCP.Log("################# LOADING SCENE:  " + this.levelToLoad + " #################");
					UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Login_Screen");
					splashComplete = true;
				}
				break;
		}
	}

	/// <summary>
	/// Sets en-US for the current thread and as the default for new threads, so number and date
	/// formatting and parsing ignore the device locale.
	/// </summary>
	private void SetCultureToEnglishUSA()
	{
		MCP.Log("CURRENT THREAD CULTURE SETTINGS: Culture = " + Thread.CurrentThread.CurrentCulture.Name + ", UI Culture = " + Thread.CurrentThread.CurrentUICulture.Name);
		Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
		Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
		MCP.Log("NEW CURRENT THREAD CULTURE SETTINGS: Culture = " + Thread.CurrentThread.CurrentCulture.Name + ", UI Culture = " + Thread.CurrentThread.CurrentUICulture.Name);

		CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
		CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
		MCP.Log("DEFAULT CULTURE SETTINGS: Culture = " + CultureInfo.DefaultThreadCurrentCulture.Name + ", UI Culture = " + CultureInfo.DefaultThreadCurrentUICulture.Name);
	}

	private void OnDestroy()
	{
		
	}
}
