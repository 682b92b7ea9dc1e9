/*
 * Runs a self-playing demo of a balance trial on a UI canvas. A hand sprite glides between fixed
 * positions, spawns click effects, drives a timer dial and text, and sets the avatar's animator
 * flags as it loops through the TrialState sequence. Update first waits for a main camera and
 * InsightManager, plays an audio instruction once per page when the manager's screen index is 3,
 * and advances the state machine only while playing is true; otherwise it shows the pause overlay
 * and hides the avatar. Each Process method adds Time.deltaTime to its own timer and, once past
 * its interval, zeroes that timer and hands off to the next state. PrevScreen restarts the loop
 * from Idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DemoBalanceAssessment : MonoBehaviour, IDemoInsightAssessment
{
	public GameObject handObj;
	public TextMeshProUGUI timerTextObj;
	public Image pauseButton, eyeImageObj, legImageObj;
	public GameObject pauseOverlay;
	public Image pauseIcon;
	public GameObject pauseText;
	public Image confirmButtonImage;
	public TextMeshProUGUI confirmButtonText;
	public GameObject localCanvas;
	public GameObject debugListener;
	public SimpleDial timerObj;

	/// <summary>
	/// Every click effect spawned by the state methods is added here so TogglePause can destroy
	/// them when the demo is paused.
	/// </summary>
	private List<GameObject> clickObjs;

	public Sprite eyeOpenSprite, eyeClosedSprite, legLeftSprite, legRightSprite, pauseSprite, playSprite;

	/// <summary>
	/// Latches that let each of the two simulated adjust clicks in ProcessAdjusting fire once per
	/// loop; ProcessConfirming and PrevScreen clear them.
	/// </summary>
	private bool firstAdjustClicked = false;
	private bool secondAdjustClicked = false;

	/// <summary>
	/// Stores trial values as display strings; the time uses two decimals, so 4.5f becomes "4.50".
	/// </summary>
	class TrialData
	{
		public string trialNumber;
		public string trialType;
		public string leg;
		public string eyes;
		public string trialTime;

		public TrialData(int _trialNumber, string _trialType, string _leg, string _eyes, float _trialTime)
		{
			trialNumber = _trialNumber.ToString();
			trialType = _trialType;
			leg = _leg;
			eyes = _eyes;
			trialTime = _trialTime.ToString("F2");
		}		
	}

	/// <summary>
	/// States run in declaration order, Idle through Confirming, and ProcessConfirming sends the
	/// loop back to Idle.
	/// </summary>
	enum TrialState
    {
		Idle,
		Starting,
		Clicking,
		Waiting,
		Stopping,
		Adjusting,
		Confirming
    }

	enum ModelState
    {
		LeftLegEyesOpen,
		RightLegEyesOpen,
		LeftLegEyesClosed,
		RightLegEyesClosed
    }

	private GameObject clickPrefab;

	private int currentPage = 0;
	private bool instructionsFired = false;
	private bool cameraLoaded = false;
	private TrialState trialState = TrialState.Idle;
	/// <summary>
	/// Makes ProcessStopping spawn a single click in the half second after its interval; it is
	/// cleared again on each frame while the hand is still moving.
	/// </summary>
	private bool clickCreated = false;
	private bool playing = false;

	private bool useLeftLeg = true;
	private float idleTimer = 0f;
	private float startingTimer = 0f;
	private float clickingTimer = 0f;
	private float waitingTimer = 0f;
	private float stoppingTimer = 0f;
	private float adjustingTimer = 0f;
	private float confirmingTimer = 0f;

	/// <summary>
	/// Denominator for the dial fill: a displayTimer of 15 gives a fill of 0.5.
	/// </summary>
	private float maxTimer = 30f;
	private float displayTimer = 0f;
	/// <summary>
	/// Holds the overlay's authored alpha, read in Start, so ToggleOverlay can restore it after
	/// hiding the overlay with alpha 0.
	/// </summary>
	private float startAlpha = 1f;

	/// <summary>
	/// Once currentPage reaches this value, NextScreen hides the canvas instead of updating the
	/// icons.
	/// </summary>
	private int maxPage = 2;

	/// <summary>
	/// Durations in seconds. One loop takes about 2 + 1 + 3 + 5 + 1.5 + 3 + 2 = 17.5 s of playing
	/// time, plus per-frame overshoot, because Stopping waits an extra 0.5 s past its interval.
	/// </summary>
	private float idleInterval = 2f, startingInterval = 1f, clickingInterval = 3f, waitingInterval = 5f, stoppingInterval = 1f, adjustingInterval = 3f, confirmingInterval = 2f;

	/// <summary>
	/// Local positions in canvas space, applied to handObj.transform.localPosition.
	/// </summary>
	private Vector3 handStartPos = new Vector3(44f, -130f, 0f), handPausePos = new Vector3(-146f, -100f, 0f), handAdjustPos = new Vector3(-220f, 0.5f, 0f), handConfirmPos = new Vector3(210f, -135f, 0f);

	// Use this for initialization
	void Start()
    {
		clickObjs = new List<GameObject>();
		
		localCanvas.AddComponent<MainCameraSetter>();

		// Any avatar other than index 0 starts hidden; the branches below show it again where the
		// canvas is shown.
		if (AvatarController.Instance.currentAvatar != null)
		{
			if(AvatarController.Instance.GetCurrentAvatarIndex() != 0)
            {
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
			}
		}

		// With both a camera and InsightManager, the canvas is registered and stays hidden unless
		// the manager is already on screen 3. In either other branch, the canvas is shown at once
		// and cameraLoaded stays false, so Update keeps polling.
		if (Camera.main != null)
		{
			if (InsightManager.Instance != null)
			{
				cameraLoaded = true;

				InsightManager.Instance.demoCanvas = localCanvas;

				localCanvas.SetActive(false);

				if (InsightManager.Instance.currentScreenIndex == 3)
				{
					localCanvas.SetActive(true);

					if (AvatarController.Instance.currentAvatar != null)
					{
						if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
						{
							AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
						}
					}

					Animator avatarAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
					avatarAnimator.GetComponent<Animator>().SetBool("EyesClosed", false);
					avatarAnimator.GetComponent<Animator>().SetBool("LeftLeg", true);
				}
			}
			else
			{
				cameraLoaded = false;

				localCanvas.SetActive(true);

				if (AvatarController.Instance.currentAvatar != null)
				{
					if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
					{
						AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
					}
				}

				Animator avatarAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
				avatarAnimator.GetComponent<Animator>().SetBool("EyesClosed", false);
				avatarAnimator.GetComponent<Animator>().SetBool("LeftLeg", true);
			}
		}
		else
		{
			cameraLoaded = false;

			localCanvas.SetActive(true);

			if (AvatarController.Instance.currentAvatar != null)
			{
				if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
				{
					AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
				}
			}

			Animator avatarAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
			avatarAnimator.GetComponent<Animator>().SetBool("EyesClosed", false);
			avatarAnimator.GetComponent<Animator>().SetBool("LeftLeg", true);
		}

		// Every simulated click instantiates this prefab.
		clickPrefab = Resources.LoadAsync("Prefabs/GUI Elements/ClickObj").asset as GameObject;

		confirmButtonImage.color = GetUnselectedColor();
		confirmButtonText.color = GetUnselectedColor();

		startAlpha = pauseOverlay.GetComponent<Image>().color.a;
	}

	/// <summary>
	/// Called from Update only while playing, so pausing freezes every state timer.
	/// </summary>
	void ProcessHand()
    {
		switch (trialState)
		{
			case TrialState.Idle:
				{
					ProcessIdle();
					break;
				}
			case TrialState.Starting:
				{
					ProcessStarting();
					break;
				}
			case TrialState.Clicking:
				{
					ProcessClicking();
					break;
				}

			case TrialState.Waiting:
				{
					ProcessWaiting();
					break;
				}

			case TrialState.Stopping:
				{
					ProcessStopping();
					break;
				}

			case TrialState.Adjusting:
				{
					ProcessAdjusting();
					break;
				}

			case TrialState.Confirming:
				{
					ProcessConfirming();
					break;
				}
		}
	}

	void ProcessIdle()
    {
		idleTimer += Time.deltaTime;

		if(idleTimer > idleInterval)
        {
			trialState = TrialState.Starting;
			handObj.SetActive(true);
			idleTimer = 0f;

			Vector3 sp = handStartPos;

			handObj.transform.localPosition = sp;
		}
		else
        {
			// The hand stays visible for the first 0.5 s of Idle and is then hidden until the
			// interval ends, when it reappears at the start position.
			if (idleTimer > 0.5f)
			{
				handObj.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Shrinks the hand to 75% for 0.25 s as press feedback. ProcessConfirming passes true so the
	/// confirm button returns to its unselected colour after its highlight.
	/// </summary>
	IEnumerator HandClickScaleChange(bool resetButtonColor = false)
	{
		handObj.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

		yield return new WaitForSeconds(0.25f);

		handObj.transform.localScale = new Vector3(1f, 1f, 1f);

		if(resetButtonColor)
        {
			confirmButtonImage.color = GetUnselectedColor();
			confirmButtonText.color = GetUnselectedColor();
		}
	}

	void ProcessStarting()
    {
		startingTimer += Time.deltaTime;

        if (startingTimer > startingInterval)
        {
			trialState = TrialState.Clicking;
			startingTimer = 0f;

			// Change pause button to pause icon.........
			pauseButton.transform.Find("PauseButtonIcon").GetComponent<Image>().sprite = pauseSprite;

			GameObject clickObj = Instantiate(clickPrefab);

			clickObj.transform.SetParent(localCanvas.transform);

			RectTransform handImage = handObj.GetComponent<RectTransform>();

			Vector3 pos = handObj.transform.position;

			// The click effect is placed slightly up and to the left of the hand: 2.5% of the rect
			// width is subtracted and 5% of its height is added. Every click site uses the same
			// offset.
			pos.x -= (handImage.rect.width * 0.025f);

			pos.y += (handImage.rect.height * 0.05f);

			clickObj.transform.position = pos;

			clickObjs.Add(clickObj);

			StartCoroutine(HandClickScaleChange());

		}
		else
        {
			// The fraction runs from 0 to 1 over the interval. At 0.5 s the hand is halfway from
			// the start position to the pause button.
			Vector3 sp = Vector3.Lerp(handStartPos, handPausePos, (startingTimer/ startingInterval));

			handObj.transform.localPosition = sp;
		}
    }

	void ProcessClicking()
    {
		clickingTimer += Time.deltaTime;

		if(clickingTimer > clickingInterval)
        {
			trialState = TrialState.Waiting;
			clickingTimer = 0f;
		}
		else
        {
			// clickingInterval - 2.5 is 0.5 s. The first 0.5 s shows the "ready" text; the
			// remaining 2.5 s shows "go", hides the hand and holds the animator at eyes open, left
			// leg.
			if(clickingTimer > (clickingInterval - 2.5f))
            {
				handObj.SetActive(false);
				timerTextObj.text = MCP.Text("sessions_go"); 
				Animator avatarAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
				avatarAnimator.GetComponent<Animator>().SetBool("EyesClosed", false);
				avatarAnimator.GetComponent<Animator>().SetBool("LeftLeg", true);
			}
            else
            {
				timerTextObj.text = MCP.Text("sessions_ready");
			}
        }
	}

	void ProcessWaiting()
    {
		waitingTimer += Time.deltaTime;
		// displayTimer is not reset between Waiting and Stopping, so the displayed seconds keep
		// climbing. About 5 s accumulate here and up to 1 more during Stopping's move.
		displayTimer += Time.deltaTime;

		if(waitingTimer > waitingInterval)
        {
			handObj.SetActive(true);
			trialState = TrialState.Stopping;
			waitingTimer = 0f;

			Vector3 sp = handStartPos;

			handObj.transform.localPosition = sp;
		}
        else
        {
			// F0 rounds to whole seconds, so 4.6 shows as "5".
			timerTextObj.text = displayTimer.ToString("F0");

			timerObj.SetFillAmount(displayTimer / maxTimer);

			handObj.SetActive(false);
        }
    }

	void ProcessStopping()
    {
		stoppingTimer += Time.deltaTime;

        // After the 1 s move, one click is spawned and the icon flips to play. The state changes
        // only after a further 0.5 s, which leaves the press effect visible.
        if (stoppingTimer > stoppingInterval)		
		{
			if (!clickCreated)
			{
				clickCreated = true;

				GameObject clickObj = Instantiate(clickPrefab);

				clickObj.transform.SetParent(localCanvas.transform);

				RectTransform handImage = handObj.GetComponent<RectTransform>();

				Vector3 pos = handObj.transform.position;

				pos.x -= (handImage.rect.width * 0.025f);

				pos.y += (handImage.rect.height * 0.05f);

				clickObj.transform.position = pos;

				clickObjs.Add(clickObj);

				StartCoroutine(HandClickScaleChange());

				pauseButton.transform.Find("PauseButtonIcon").GetComponent<Image>().sprite = playSprite;
			}

			if(stoppingTimer > (stoppingInterval + 0.5f))
            {
				trialState = TrialState.Adjusting;

				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().GetComponent<Animator>().SetBool("LeftLeg", false);

				stoppingTimer = 0f;
			}
		}
		else
        {
			Vector3 sp = Vector3.Lerp(handStartPos, handPausePos, (stoppingTimer / stoppingInterval));

			handObj.transform.localPosition = sp;

			displayTimer += Time.deltaTime;

			timerTextObj.text = displayTimer.ToString("F0");

			timerObj.SetFillAmount(displayTimer / maxTimer);

			// Clearing the flag here means the next pass through Stopping can spawn its click
			// again.
			clickCreated = false;
		}
    }
	
	void ProcessAdjusting()
    {
		adjustingTimer += Time.deltaTime;

		if (adjustingTimer > adjustingInterval)
        {
			trialState = TrialState.Confirming;
			adjustingTimer = 0f;
        }
        else
        {
			// t is the raw timer, not divided by the interval. Vector3.Lerp clamps t to [0,1], so
			// the hand reaches the adjust position after 1 s and stays there.
			Vector3 sp = Vector3.Lerp(handPausePos, handAdjustPos, adjustingTimer);

			handObj.transform.localPosition = sp;

			RectTransform handImage = handObj.GetComponent<RectTransform>();

			// Casting to int truncates, so this fires on the first frame with the timer in [1,2)
			// and the next branch in [2,3). Each click subtracts 1 s, so a display near 6 drops to
			// about 4.
			if ((int)adjustingTimer == 1 && !firstAdjustClicked)
			{
				displayTimer -= 1f;
				firstAdjustClicked = true;

				GameObject clickObj = Instantiate(clickPrefab);

				clickObj.transform.SetParent(localCanvas.transform);

				Vector3 pos = handObj.transform.position;

				pos.x -= (handImage.rect.width * 0.025f);

				pos.y += (handImage.rect.height * 0.05f);

				clickObj.transform.position = pos;

				clickObjs.Add(clickObj);

				StartCoroutine(HandClickScaleChange());
			}
			else
			{
				if ((int)adjustingTimer == 2 && !secondAdjustClicked)
				{
					displayTimer -= 1f;
					secondAdjustClicked = true;
					
					GameObject clickObj = Instantiate(clickPrefab);

					clickObj.transform.SetParent(localCanvas.transform);

					Vector3 pos = handObj.transform.position;

					pos.x -= (handImage.rect.width * 0.025f);

					pos.y += (handImage.rect.height * 0.05f);

					clickObj.transform.position = pos;

					clickObjs.Add(clickObj);

					StartCoroutine(HandClickScaleChange());
				}
			}

			timerTextObj.text = displayTimer.ToString("F0");

			timerObj.SetFillAmount(displayTimer / maxTimer);
		}
	}

	void ProcessConfirming()
    {
		confirmingTimer += Time.deltaTime;

		// When the interval ends, the loop returns to Idle. The displayed time and dial go back to
		// zero, and the confirm button is highlighted until the coroutine restores it 0.25 s
		// later.
		if(confirmingTimer > confirmingInterval)
        {
			trialState = TrialState.Idle;
			firstAdjustClicked = false;
			secondAdjustClicked = false;
			confirmingTimer = 0f;
			displayTimer = 0f;
			timerTextObj.text = displayTimer.ToString("F0");
			timerObj.SetFillAmount(displayTimer / maxTimer);

			confirmButtonImage.color = GetSelectedColor();
			confirmButtonText.color = GetSelectedColor();

			GameObject clickObj = Instantiate(clickPrefab);

			clickObj.transform.SetParent(localCanvas.transform);

			RectTransform handImage = handObj.GetComponent<RectTransform>();

			Vector3 pos = handObj.transform.position;

			pos.x -= (handImage.rect.width * 0.025f);

			pos.y += (handImage.rect.height * 0.05f);

			clickObj.transform.position = pos;

			clickObjs.Add(clickObj);

			StartCoroutine(HandClickScaleChange(true));

		}
		else
        {
			// This lerp starts from handAdjustPos, which is where Adjusting left the hand.
			Vector3 sp = Vector3.Lerp(handAdjustPos, handConfirmPos, (confirmingTimer / confirmingInterval));

			handObj.transform.localPosition = sp;
		}
	}

	Color GetSelectedColor()
    {
		return SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.SecondaryDark, 1f);
	}

	Color GetUnselectedColor()
	{
		return SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.Secondary, 1f);
	}

	// Update is called once per frame
	void Update ()
    {
		// Until the camera and manager are found, Update returns early on every frame, including
		// the frame on which they are found. When userInfo is null, execution falls through
		// instead.
		if (!cameraLoaded && MCP.userInfo != null)
		{
			if (Camera.main != null)
			{
				if(InsightManager.Instance != null)
                {
					cameraLoaded = true;

					InsightManager.Instance.demoCanvas = localCanvas;
				}
			}

			return;
		}

		// The instruction plays once per page; NextScreen and PrevScreen clear instructionsFired
		// so it plays again.
		if(MCP.userInfo != null && !instructionsFired)
        {
			if(InsightManager.Instance.currentScreenIndex == 3)
            {
				instructionsFired = true;

				if (AvatarController.Instance.currentAvatar != null)
				{
					if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
					{
						AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
					}
				}

				// Page 0 gets the first instruction; every later page gets the second.
				if (currentPage == 0)
				{
					InsightManager.Instance.PlayAudioInstruction("balanceInstruction1");
				}
				else
				{
					InsightManager.Instance.PlayAudioInstruction("balanceInstruction2");
				}
			}
        }

        // Called on every frame until the dial reports animDone.
        if (!timerObj.animDone)
        {
            timerObj.StartAnimation();
            timerObj.duration = 0.001f;
            timerObj.startTime = 0f;
        }

        // The overlay and avatar visibility are reapplied on every frame to match playing.
        if (playing)
		{
			ProcessHand();

			ToggleOverlay(false);

			ToggleAvatar(true);
		}
		else
		{
			ToggleOverlay(true);

			ToggleAvatar(false);
		}
	}

	void ToggleAvatar(bool showAvatar)
    {
		if (AvatarController.Instance.currentAvatar != null)
		{
			if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
			{
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(showAvatar);
			}
		}
	}

	/// <summary>
	/// Hides the overlay by setting its alpha to zero rather than deactivating it.
	/// BuildColorSwapper is disabled while the overlay is hidden.
	/// </summary>
	void ToggleOverlay(bool showOverlay)
    {
		pauseOverlay.GetComponent<BuildColorSwapper>().enabled = showOverlay;
		pauseIcon.enabled = showOverlay;
		pauseText.SetActive(showOverlay);

		Color c = pauseOverlay.GetComponent<Image>().color;

		if (showOverlay)
        {
			c.a = startAlpha;

		}
        else
        {
			c.a = 0f;
        }

		pauseOverlay.GetComponent<Image>().color = c;
	}

	/// <summary>
	/// Pausing destroys the spawned click effects. State and timers are kept, so resuming continues
	/// mid-loop.
	/// </summary>
	public void TogglePause()
	{
		playing = !playing;

        if (!playing)
        {
			for (int i = clickObjs.Count - 1; i >= 0; i--)
			{
				Destroy(clickObjs[i]);
			}
		}
	}

	void ResetTimers()
    {
		idleTimer = 0f;
		startingTimer = 0f;
		clickingTimer = 0f;
		waitingTimer = 0f;
		stoppingTimer = 0f;
		adjustingTimer = 0f;
		confirmingTimer = 0f;
	}

	void SetTaskTextAndIcons()
    {
		// Both branches use the open-eye sprite; only the leg sprite depends on useLeftLeg.
		if (useLeftLeg)
		{
			eyeImageObj.sprite = eyeOpenSprite;
			legImageObj.sprite = legLeftSprite;
		}
		else
		{
			eyeImageObj.sprite = eyeOpenSprite;
			legImageObj.sprite = legRightSprite;
		}
	}

	/// <summary>
	/// Unlike PrevScreen, this leaves the trial state and timers as they are. It only advances the
	/// page and sets LeftLeg to false.
	/// </summary>
	public void NextScreen()
	{
		currentPage += 1;
		instructionsFired = false;

		if (AvatarController.Instance.currentAvatar != null)
		{
			if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
			{
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
			}
		}

		AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().GetComponent<Animator>().SetBool("LeftLeg", false);

		if (currentPage >= maxPage)
		{
			localCanvas.SetActive(false);
		}
		else
		{
			SetTaskTextAndIcons();
		}
	}

	public void PrevScreen()
	{
		currentPage -= 1;
		instructionsFired = false;

		// Clamps the page at 0, so pressing back on the first page only replays the instruction
		// and resets the loop.
		if (currentPage < 0)
		{
			currentPage = 0;
		}

		if (AvatarController.Instance.currentAvatar != null)
		{
			if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
			{
				AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(true);
			}
		}

		Animator avatarAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();
		avatarAnimator.GetComponent<Animator>().SetBool("EyesClosed", false);
		avatarAnimator.GetComponent<Animator>().SetBool("LeftLeg", true);

		// Restarts the demo loop from Idle with all timers and both adjust latches cleared.
		// playing is not changed, so a running demo restarts at once.
		trialState = TrialState.Idle;
		firstAdjustClicked = false;
		secondAdjustClicked = false;
		ResetTimers();
		displayTimer = 0f;
		pauseButton.transform.Find("PauseButtonIcon").GetComponent<Image>().sprite = playSprite;
		timerTextObj.text = displayTimer.ToString("F0");

		timerObj.SetFillAmount(displayTimer / maxTimer);
	}
}
