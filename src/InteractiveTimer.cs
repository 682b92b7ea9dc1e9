/*
 * Drives a circular countdown widget through a small state machine. It starts in Paused, then
 * moves to PressedPlay where the Foreground image fills up, then an optional ReadyAnimation with
 * the ready and begin texts and beeps, then Running. In Running a coroutine takes one second off
 * currentTime at a time while Update drains the fill. At zero it plays the end beep, resets to
 * maxTime, raises a one-shot response flag and returns to Paused. A negative maxTime selects
 * ButtonInit instead, where a press only raises that flag; callers poll TimerResponse and the
 * other queries each frame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InteractiveTimer : MonoBehaviour
{
    public enum InteractiveTimerState
    {
        Paused,
        PressedPlay,
        ReadyAnimation,
        Running,
        ButtonInit,
        ButtonPress,
    }

    /// <summary>
    /// Normally changed through SwitchState so the CleanUpState and InitState hooks run.
    /// StartTimer, PauseTimer, UnpauseTimer and one ReadyAnimation branch assign it directly and so
    /// skip those hooks.
    /// </summary>
    public InteractiveTimerState interactiveTimerState = InteractiveTimerState.Paused;
    public InteractiveTimerState prevInteractiveTimerState = InteractiveTimerState.Paused;

    /// <summary>
    /// A negative maxTime selects button mode in InitTimer; an intervalTime of -1 turns interval
    /// beeps off.
    /// </summary>
    public float maxTime = 0;
    public float intervalTime = 0;
    /// <summary>
    /// Whole seconds left, lowered by CountDownTimer. remainingTime is the length the fill drains
    /// over, and -1 means it is not yet captured, in which case currentTime is used instead.
    /// </summary>
    public float currentTime;
    public float remainingTime;
    /// <summary>
    /// Seconds elapsed in the current run as Update counts them; drives the fill, the shown number
    /// and the halfway and five-second checks.
    /// </summary>
    private float countdownFillTimer;
    public float restartTimerDelay;

    /// <summary>
    /// Indexed by currentBuildIndex, so each array needs an entry for every build index in use.
    /// </summary>
    public ColourBank.ColourType[] playButtonStartColorType;
    public ColourBank.ColourType[] playButtonFadeColorType;
    public float fillDuration;
    public ColourBank.ColourType[] fillColorType;

    private float currentFillDuration;
    private Color playButtonStartColor;
    private Color playButtonFadeColor;
    private Color fillColor;
    /// <summary>
    /// Falls back to 0 in Start when it is past the end of any of the three colour arrays.
    /// </summary>
    private int currentBuildIndex = SolriVioUtility.GetBuildIndex();

    private Image foreground;
    private Image playButton;
    private TextMeshProUGUI timerText;
    private TextMeshProUGUI readyText;

    public float playButtonFadeDuration;
    private float playButtonFadeTimer;
    public float readyTextFadeDelay;
    private float currentReadyTextFadeDelay;
    public float readyTextFadeDuration;
    public float beginTextFadeDuration;
    private float readyTextFadeTimer;
    public bool skipReady;

    /// <summary>
    /// One-shot flags so each beep plays once per run; InitTimer, ResetTimer and StartTimer clear
    /// them.
    /// </summary>
    public bool playedIntervalBeep;
    private bool playedGoBeep;
    private bool playedShortBeep;

    private AudioClip endBeep;
    private AudioClip readyBeep;
    private AudioClip goBeep;
    private AudioClip intervalBeep;

    /// <summary>
    /// Handle of the active CountDownTimer, kept so it can be stopped before another starts.
    /// </summary>
    private Coroutine timerCoroutine;

    private bool activeResponse;
    /// <summary>
    /// True while CountDownTimer is active; decides whether leaving ReadyAnimation starts a new
    /// countdown.
    /// </summary>
    private bool isCountingDown;
    private bool hasUserPaused;

    /// <summary>
    /// Set by CheckIfInitComplete; OverrideBeepAudio waits for it so its clips are assigned after
    /// the ones Start loads.
    /// </summary>
    private bool hasInit;

    private void Start()
    {
        // Children are looked up by these exact names, and any that is missing leaves its
        // reference null.
        GameObject fg = (transform.Find("Foreground") == null) ? null : transform.Find("Foreground").gameObject;
        GameObject pb = (transform.Find("PlayButton") == null) ? null : transform.Find("PlayButton").gameObject;
        GameObject tt = (transform.Find("TimerText") == null) ? null : transform.Find("TimerText").gameObject;
        GameObject rt = (transform.Find("ReadyText") == null) ? null : transform.Find("ReadyText").gameObject;

        foreground = fg != null ? fg.GetComponent<Image>() : null;
        playButton = pb != null ? pb.GetComponent<Image>() : null;
        timerText = tt != null ? tt.GetComponent<TextMeshProUGUI>() : null;
        readyText = rt != null ? rt.GetComponent<TextMeshProUGUI>() : null;

        // Ensure the currentBuildIndex is valid for the arrays
        if (currentBuildIndex >= playButtonStartColorType.Length || currentBuildIndex >= playButtonFadeColorType.Length || currentBuildIndex >= fillColorType.Length)
        {
            Debug.LogWarning("Build Index Not Set, Resetting to Default!");
            currentBuildIndex = 0; // Default to 0 if the build index is out of range
        }

        // Set colors using SolriVioUtility.SetColorFromColorType
        playButtonStartColor = SolriVioUtility.SetColorFromColorType(playButtonStartColorType[currentBuildIndex], 1);
        playButtonFadeColor = SolriVioUtility.SetColorFromColorType(playButtonFadeColorType[currentBuildIndex], 1);
        fillColor = SolriVioUtility.SetColorFromColorType(fillColorType[currentBuildIndex], 1);

        // The timer and ready texts share the fill colour, while the play button starts at half
        // alpha.
        readyText.color = fillColor; // Use the fillColor determined above

        timerText.color = fillColor; // Use the fillColor determined above

        playButton.color = new Color(playButtonStartColor.r, playButtonStartColor.g, playButtonStartColor.b, 0.5f); // Use the playButtonStartColor determined above

        endBeep = (AudioClip)Resources.LoadAsync("Audio/LongBeep").asset;
        readyBeep = (AudioClip)Resources.LoadAsync("Audio/LongBeep").asset;
        goBeep = (AudioClip)Resources.LoadAsync("Audio/Beep1").asset;
        intervalBeep = (AudioClip)Resources.LoadAsync("Audio/Beep1").asset;

        // InitTimer runs after the references and colours are set, since it writes to timerText
        // and readyText.
        InitTimer(maxTime);
        StartCoroutine(CheckIfInitComplete());
    }


    /// <summary>
    /// Each yield of a bool waits one frame. The loop then waits in 0.1 s steps while all four
    /// clips are still null, and only then sets hasInit.
    /// </summary>
    private IEnumerator CheckIfInitComplete()
    {
        yield return endBeep != null;
        yield return readyBeep != null;
        yield return goBeep != null;
        yield return intervalBeep != null;

        while (endBeep == null && readyBeep == null && goBeep == null && intervalBeep == null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        hasInit = true;
    }

    /// <summary>
    /// Run as a coroutine by the caller; it replaces the go and ready beeps only after hasInit is
    /// set.
    /// </summary>
    public IEnumerator OverrideBeepAudio(AudioClip _goClip, AudioClip _readyClip)
    {
        while (!hasInit)
        {
            yield return new WaitForSeconds(0.1f);
        }
        goBeep = _goClip;
        readyBeep = _readyClip;
    }

    private void Update()
    {
        // Cleared every frame, then filled in by the current state's branch; states that set
        // nothing leave it blank.
        timerText.text = string.Empty;

        switch (interactiveTimerState)
        {
            case InteractiveTimerState.Paused:
                if (playButton != null)
                {
                    playButton.enabled = true;
                }

                // Pausing while the ready text is up resets the button to half alpha and hides
                // that text.
                if (readyText.text == MCP.Text("sessions_ready"))
                {
                    if (playButton != null)
                    {
                        playButton.color = new Color(playButtonStartColor.r, playButtonStartColor.g, playButtonStartColor.b, 0.5f);
                    }
                    readyText.alpha = 0;
                }

                timerText.gameObject.SetActive(false);
                break;
            case InteractiveTimerState.PressedPlay:
                // A remainingTime of -1 falls back to currentTime, and an rt of exactly 0 shows
                // nothing.
                float rt = remainingTime;

                if (rt == -1)
                {
                    rt = currentTime;
                }

                if (rt == 0)
                {
                    timerText.text = string.Empty;
                }
                else
                {
                    timerText.text = (rt - countdownFillTimer).ToString("F0");
                }

                if (foreground != null)
                {
                    if (foreground.fillAmount < 1)
                    {
                        // The fill grows linearly from 0 to 1 over fillDuration, so with
                        // fillDuration 2 it is 0.25 after 0.5 s. This runs only when a Foreground
                        // image was found, and the state moves on only once the fill reaches 1.
                        currentFillDuration += Time.deltaTime;

                        if (currentFillDuration > fillDuration)
                        {
                            currentFillDuration = fillDuration;
                        }

                        foreground.fillAmount = Mathf.Lerp(0.0f, 1.0f, (currentFillDuration) / fillDuration);
                    }
                    else
                    {
                        if (skipReady)
                        {
                            SwitchState(InteractiveTimerState.Running);
                        }
                        else
                        {
                            SwitchState(InteractiveTimerState.ReadyAnimation);
                        }
                    }
                }
                break;
            case InteractiveTimerState.ReadyAnimation:
                // Computes the same number Running will show, and a value that rounds to "0" is
                // hidden.
                float c = ((int)remainingTime != -1 ? remainingTime : currentTime) - countdownFillTimer;

                timerText.text = c.ToString("F0") == "0" ? string.Empty : c.ToString("F0");

                if (readyText != null)
                {
                    if (readyText.text == MCP.Text("sessions_ready"))
                    {
                        // Ready stage: beep once, wait readyTextFadeDelay, and fade the text from
                        // alpha 1 to 0 over readyTextFadeDuration. It then switches to the begin
                        // text with the delay reset.
                        if (!playedShortBeep)
                        {
                            SoundManager.Instance.PlaySound(readyBeep, "speech");
                            playedShortBeep = true;
                        }

                        if (currentReadyTextFadeDelay < 0)
                        {
                            readyTextFadeTimer += Time.deltaTime;

                            if (readyTextFadeTimer > readyTextFadeDuration)
                            {
                                readyTextFadeTimer = 0;
                                readyText.text = MCP.Text("sessions_begin");
                                readyText.alpha = 0;
                                currentReadyTextFadeDelay = readyTextFadeDelay;
                            }
                            else
                            {
                                readyText.alpha = Mathf.Lerp(1.0f, 0.0f, readyTextFadeTimer / readyTextFadeDuration);
                            }
                        }
                        else
                        {
                            currentReadyTextFadeDelay -= Time.deltaTime;
                        }
                    }
                    else if (readyText.text == MCP.Text("sessions_begin"))
                    {
                        // readyTextFadeTimer stays 0 until the begin fade's first frame, so the go
                        // beep plays once that fade has started rather than when the text first
                        // changes.
                        if (!playedGoBeep && readyTextFadeTimer != 0)
                        {
                            SoundManager.Instance.PlaySound(goBeep, "speech");
                            playedGoBeep = true;
                        }

                        if (currentReadyTextFadeDelay <= 0)
                        {
                            readyTextFadeTimer += Time.deltaTime;

                            if (readyTextFadeTimer > beginTextFadeDuration)
                            {
                                currentReadyTextFadeDelay = readyTextFadeDelay;
                                readyText.alpha = 0;

                                // A fresh start goes through SwitchState, which starts
                                // CountDownTimer and zeroes countdownFillTimer. When resuming a
                                // run whose length was already captured, the elapsed time is put
                                // back so the fill continues where it stopped.
                                if (!isCountingDown)
                                {
                                    float elapsed = countdownFillTimer;
                                    SwitchState(InteractiveTimerState.Running);
                                    if (!Mathf.Approximately(remainingTime, -1))
                                    {
                                        countdownFillTimer = elapsed;
                                    }
                                    break;
                                }
                                else
                                {
                                    // A countdown coroutine is still alive, so the state is set
                                    // directly to keep InitState from starting a second one.
                                    this.interactiveTimerState = InteractiveTimerState.Running;
                                    break;
                                }
                            }
                            else
                            {
                                readyText.alpha = Mathf.Lerp(1.0f, 0.0f, readyTextFadeTimer / beginTextFadeDuration);
                            }
                        }
                        else
                        {
                            currentReadyTextFadeDelay -= Time.deltaTime;
                        }
                    }
                }
                break;
            case InteractiveTimerState.Running:
                float cc = ((int)remainingTime != -1 ? remainingTime : currentTime) - countdownFillTimer;

                timerText.text = cc.ToString("F0") == "0" ? string.Empty : cc.ToString("F0");

                // The first running frame captures the run length from currentTime, and the fill
                // is the elapsed share of it. For a 30 s run, after 10 s the fill is 1 - 10/30,
                // about 0.67, and the text reads 20.
                if (foreground != null && foreground.fillAmount > 0)
                {
                    if (Mathf.Approximately(remainingTime, -1))
                    {
                        remainingTime = currentTime;
                    }

                    countdownFillTimer += Time.deltaTime;

                    if (countdownFillTimer > remainingTime)
                    {
                        countdownFillTimer = remainingTime;
                    }

                    foreground.fillAmount = Mathf.Lerp(1.0f, 0.0f, (countdownFillTimer / remainingTime));
                }

                break;
        }

        // The fill ring is shown only while the play button is hidden, and the other way round.
        foreground.enabled = !playButton.enabled;
    }

    /// <summary>
    /// True in a 0.2 s window around the midpoint. With maxTime and r of 30 it holds while
    /// countdownFillTimer is between 14.9 and 15.1, so a caller polling each frame sees it for a
    /// few frames.
    /// </summary>
    public bool ReachedHalfway()
    {
        float r = remainingTime != -1 ? remainingTime : currentTime;
        return Mathf.Floor(r) - countdownFillTimer > maxTime / 2.0f - 0.1f && Mathf.Floor(r) - countdownFillTimer < maxTime / 2.0f + 0.1f;
    }


    /// <summary>
    /// Same window test at five seconds left; for a 30 s run it holds while countdownFillTimer is
    /// between 24.9 and 25.1.
    /// </summary>
    public bool Reached5SecondsToGo()
    {
        float r = remainingTime != -1 ? remainingTime : currentTime;
        return Mathf.Floor(r) - countdownFillTimer > 4.9f && Mathf.Floor(r) - countdownFillTimer < 5.1f;
    }

    public bool IsPaused()
    {
        return interactiveTimerState == InteractiveTimerState.Paused;
    }

    /// <summary>
    /// Also requires the play button to be hidden, so a Running state with the button still shown
    /// does not count.
    /// </summary>
    public bool IsRunning()
    {
        return interactiveTimerState == InteractiveTimerState.Running && !playButton.enabled;
    }

    private void SetResponseToTrue()
    {
        activeResponse = true;
    }

    /// <summary>
    /// Read-and-clear: returns true once per raised flag. The flag is raised when a countdown ends
    /// or when StartTimer is pressed in button mode.
    /// </summary>
    public bool TimerResponse()
    {
        bool r = activeResponse;

        activeResponse = false;

        return r;
    }

    public bool CheckIfButtonHasBeenPaused()
    {
        return hasUserPaused;
    }

    public bool IsInBegin()
    {
        return readyText != null && readyText.text == MCP.Text("sessions_begin");
    }

    /// <summary>
    /// Stops any countdown, resets the beep flags and times, then enters Paused for a maxTime of 0
    /// or more, or ButtonInit for negative values. SetReadyTextToSkip runs last, so its transparent
    /// play button overrides the half alpha that Paused sets.
    /// </summary>
    public void InitTimer(float _maxTime, float _intervalTime = -1)
    {
        if (timerCoroutine != null)
        {
            isCountingDown = false;
            StopCoroutine(timerCoroutine);
        }

        playedGoBeep = false;
        playedShortBeep = false;
        playedIntervalBeep = false;

        maxTime = _maxTime;
        intervalTime = _intervalTime;
        currentTime = maxTime;

        if (timerText != null)
        {
            timerText.text = _maxTime.ToString("F0");
        }

        if (maxTime >= 0)
        {
            SwitchState(InteractiveTimerState.Paused);
        }
        else
        {
            SwitchState(InteractiveTimerState.ButtonInit);
        }

        SetReadyTextToSkip();
    }

    /// <summary>
    /// Restores the full time without touching the state or the coroutine. RestartTimerDelay only
    /// hides the timer text, and its wait does not hold up the caller.
    /// </summary>
    public void ResetTimer(float _maxTime)
    {
        playedGoBeep = false;
        playedShortBeep = false;
        playedIntervalBeep = false;

        maxTime = _maxTime;
        currentTime = maxTime;

        if (timerText != null)
        {
            timerText.text = _maxTime.ToString("F0");
        }


        StartCoroutine(RestartTimerDelay());
    }

    /// <summary>
    /// Acts as the play/pause button. From Paused it starts the PressedPlay sequence, from Running
    /// it pauses at once, and in button mode it only raises the response flag; other states ignore
    /// the press.
    /// </summary>
    public void StartTimer()
    {
        switch (interactiveTimerState)
        {
            case InteractiveTimerState.Paused:
                // Unity cannot start a coroutine on an inactive GameObject.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(PressedPlay());
                }
                break;
            case InteractiveTimerState.Running:
                // Set directly, so CleanUpState(Running) and InitState(Paused) do not run;
                // Update's Paused branch re-enables the play button on the next frame.
                interactiveTimerState = InteractiveTimerState.Paused;
                playedGoBeep = false;
                playedShortBeep = false;
                playedIntervalBeep = false;

                if (timerCoroutine != null)
                {
                    isCountingDown = false;
                    StopCoroutine(timerCoroutine);
                }
                break;
            case InteractiveTimerState.ButtonInit:
                SetResponseToTrue();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Like StartTimer's Running case, but the beep flags are kept so a resumed run does not replay
    /// beeps.
    /// </summary>
    public void PauseTimer()
    {
        this.interactiveTimerState = InteractiveTimerState.Paused;

        if (timerCoroutine != null)
        {
            isCountingDown = false;
            StopCoroutine(timerCoroutine);
        }
    }

    /// <summary>
    /// Jumps into ReadyAnimation without InitState, so the ready text is not reset and carries on
    /// from whatever it shows.
    /// </summary>
    public void UnpauseTimer()
    {
        this.interactiveTimerState = InteractiveTimerState.ReadyAnimation;
        playButton.enabled = false;
    }

    private IEnumerator CountDownTimer()
    {
        isCountingDown = true;
        // With intervalTime 10 this starts at 9, and after second k the check sees 10 - k, so
        // beeps fall at 10, 20 and so on. The counter is set back to 10 after each beep, and no
        // beep plays when the count has just reached 0.
        float currentIntervalTime = intervalTime - 1;

        while (currentTime >= 1)
        {
            // we use coroutine here with a time variable instead of currentTime -= deltatime, because if the player goes to another popup
            // the time may be change as more than 1 frame can pass and the current time values change dramatically
            yield return StartCoroutine(WaitTimerRunning(1.0f));
            currentTime--;

            if (intervalTime != -1)
            {
                if (currentIntervalTime <= 0 && !Mathf.Approximately(currentTime, 0))
                {
                    currentIntervalTime = intervalTime;
                    playedIntervalBeep = true;
                    SoundManager.Instance.PlaySound(intervalBeep, "sfx");
                }
                currentIntervalTime--;
            }
            yield return null;
        }

        if (currentTime < 0)
        {
            currentTime = 0;
        }

        // End of a run: stop any interval beep, play the end beep, restore maxTime, raise the
        // response flag and return to Paused, whose InitState shows the play button again.
        SoundManager.Instance.StopSound(intervalBeep);
        SoundManager.Instance.PlaySound(endBeep, "sfx");
        ResetTimer(maxTime);
        SetResponseToTrue();
        SwitchState(InteractiveTimerState.Paused);
        isCountingDown = false;
    }

    /// <summary>
    /// Waits the given seconds frame by frame using smoothDeltaTime, and ends early if currentTime
    /// is already 0.
    /// </summary>
    private IEnumerator WaitTimerRunning(float seconds)
    {
        float timer = seconds;
        while (timer > 0)
        {
            if (currentTime == 0)
            {
                break;
            }

            timer -= Time.smoothDeltaTime;

            yield return null;
        }
    }

    /// <summary>
    /// Fades the play button toward the fade colour at full alpha over playButtonFadeDuration,
    /// advancing only while paused or while the ready text is not up. The loop ends on an exact
    /// colour match, reached when the timer clamps at the duration. It then marks the run length as
    /// not yet captured and enters PressedPlay.
    /// </summary>
    private IEnumerator PressedPlay()
    {
        if (interactiveTimerState != InteractiveTimerState.ButtonInit)
        {
            Color targetColor = playButtonFadeColor;
            targetColor.a = 1;

            if (playButton != null)
            {
                while (playButton.color != targetColor)
                {
                    if (interactiveTimerState == InteractiveTimerState.Paused || readyText.text != MCP.Text("sessions_ready"))
                    {
                        playButtonFadeTimer += Time.deltaTime;

                        if (playButtonFadeTimer > playButtonFadeDuration)
                        {
                            playButtonFadeTimer = playButtonFadeDuration;
                        }

                        playButton.color = Color.Lerp(playButtonFadeColor, targetColor, playButtonFadeTimer / playButtonFadeDuration);
                    }

                    yield return null;
                }
            }

            remainingTime = -1;
            SwitchState(InteractiveTimerState.PressedPlay);
        }
        else
        {
            SwitchState(InteractiveTimerState.ButtonPress);
        }

        yield return null;
    }

    private IEnumerator RestartTimerDelay()
    {
        if (timerText != null)
        {
            timerText.gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(restartTimerDelay);
    }

    /// <summary>
    /// Runs CleanUpState for the old state, then InitState for the new one while
    /// interactiveTimerState still holds the old value, then records both. A switch to the current
    /// state does nothing.
    /// </summary>
    private void SwitchState(InteractiveTimerState newState)
    {
        if (interactiveTimerState != newState)
        {
            CleanUpState(interactiveTimerState);
            InitState(newState);
            prevInteractiveTimerState = interactiveTimerState;
            interactiveTimerState = newState;
        }
    }

    private void InitState(InteractiveTimerState state)
    {
        switch (state)
        {
            case InteractiveTimerState.Paused:
                if (playButton != null)
                {
                    playButton.enabled = true;
                    playButton.color = new Color(playButtonStartColor.r, playButtonStartColor.g, playButtonStartColor.b, 0.5f);
                }
                break;
            case InteractiveTimerState.PressedPlay:
                if (foreground != null)
                {
                    // Inside the foreground check, the button goes to full alpha and the fill
                    // restarts from empty for the fill-up animation.
                    playButton.color = new Color(playButton.color.r, playButton.color.g, playButton.color.b, 1);
                    foreground.color = fillColor;

                    foreground.fillAmount = 0;
                    currentFillDuration = 0;
                }
                break;
            case InteractiveTimerState.ReadyAnimation:
                if (readyText != null)
                {
                    readyText.gameObject.SetActive(true);
                    readyText.color = fillColor;
                    readyText.fontStyle = FontStyles.Bold;
                    readyTextFadeTimer = 0;
                    readyText.text = MCP.Text("sessions_ready");
                    currentReadyTextFadeDelay = readyTextFadeDelay;
                }
                break;
            case InteractiveTimerState.Running:
                if (timerText != null)
                {
                    timerText.color = fillColor;
                    timerText.text = currentTime.ToString("F0");
                    timerText.gameObject.SetActive(true);

                    // Stops any earlier countdown so only one CountDownTimer runs; none is started
                    // when TimerText is missing.
                    if (timerCoroutine != null)
                    {
                        StopCoroutine(timerCoroutine);
                    }

                    timerCoroutine = StartCoroutine(CountDownTimer());
                }
                // Zeroed on every entry to Running; the ReadyAnimation branch puts the elapsed
                // value back when resuming.
                countdownFillTimer = 0;
                break;
            // Button mode: no play button, and the ready text shows the done key instead of a
            // countdown.
            case InteractiveTimerState.ButtonInit:
                if (playButton != null)
                {
                    playButton.enabled = false;
                }

                if (readyText != null)
                {
                    readyText.gameObject.SetActive(true);
                    readyText.color = fillColor;
                    readyText.fontStyle = FontStyles.Bold;
                    readyTextFadeTimer = 0;
                    readyText.text = MCP.Text("sessions_done");
                    currentReadyTextFadeDelay = readyTextFadeDelay;
                }
                break;
            case InteractiveTimerState.ButtonPress:
                SwitchState(InteractiveTimerState.ButtonInit);
                break;
        }
    }

    private void CleanUpState(InteractiveTimerState state)
    {
        switch (state)
        {
            case InteractiveTimerState.Paused:
                if (playButton != null)
                {
                    playButton.enabled = false;
                }

                break;
            case InteractiveTimerState.PressedPlay:
                currentFillDuration = 0;
                break;
            case InteractiveTimerState.Running:
                // Leaving Running writes the final value into the text and hides it.
                if (timerText != null)
                {
                    timerText.text = currentTime.ToString("F0");
                    timerText.gameObject.SetActive(false);
                }

                break;
            case InteractiveTimerState.ButtonInit:
                // Resets the ready text to full alpha and hides it, so the next state starts with
                // it off.
                if (readyText != null)
                {
                    readyTextFadeTimer = 0;
                    readyText.alpha = 1;
                    readyText.gameObject.SetActive(false);
                    currentReadyTextFadeDelay = readyTextFadeDelay;
                }

                break;
        }
    }

    public void SetFillAmount(float percent)
    {
        if (foreground != null)
        {
            foreground.fillAmount = percent;
        }
    }

    /// <summary>
    /// Shows the skip text at full alpha and makes the play button fully transparent while leaving
    /// it enabled.
    /// </summary>
    public void SetReadyTextToSkip()
    {
        if (readyText != null)
        {
            readyText.gameObject.SetActive(true);
            readyText.text = MCP.Text("sessions_skip");
            readyText.fontStyle = FontStyles.Bold;
            readyText.color = new Color(readyText.color.r, readyText.color.g, readyText.color.b, 1);
        }

        if (playButton != null)
        {
            playButton.color = new Color(playButton.color.r, playButton.color.g, playButton.color.b, 0);
        }
    }
    public void HideReadyText()
    {
        if (readyText != null)
        {
            readyText.gameObject.SetActive(false);
            readyText.color = new Color(readyText.color.r, readyText.color.g, readyText.color.b, 0);
        }
    }

    /// <summary>
    /// Empties the fill, hides the ready text and returns the play button to its half-alpha start
    /// look; the timer state is not changed.
    /// </summary>
    private void OnDisable()
    {
        SetFillAmount(0.0f);

        if (readyText != null)
        {

            readyText.alpha = 0;
        }

        if (playButton != null)
        {
            playButton.enabled = true;
            playButton.color = new Color(playButtonStartColor.r, playButtonStartColor.g, playButtonStartColor.b, 0.5f);
        }
    }
}
