/*
 * Plays a welcome video from StreamingAssets, chosen by app type and by whether simplified insight
 * is required. It offers pause, a controls panel, a time readout and a skip button. Start prepares
 * the video by URL, and the prepare-completed event starts playback. Reaching the end or pressing
 * skip leads to FinishVideo. For a first viewing at tutorial step "1", FinishVideo saves step "2"
 * through MCP, with retries, before loading the next menu. The static rewatchVideo flag marks a
 * rewatch, which leaves the tutorial step alone and is cleared when leaving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Globals;

public class NewVideoPlayerController : MonoBehaviour
{
    /// <summary>
    /// This is static, so it keeps its value across scene loads. It is cleared both after the next
    /// menu is requested and in OnDestroy.
    /// </summary>
    public static bool rewatchVideo;
    public Transform eventSystem;
    public GameObject localCanvas;

    public GameObject loadingPanel;

    public VideoClip[] videos;

    public AudioSource audioSource;

    public VideoPlayer videoPlayer;

    public GameObject skipButton;

    private bool isPaused;

    private bool controlsVisible;

    public GameObject controlsPanel;

    public TextMeshProUGUI vidTime;

    public Image playPauseButton;

    private Sprite pauseSprite;
    private Sprite playSprite;
    
    #region Monobehaviour Methods

    /// <summary>
    /// Handlers are added here and removed in OnDisable in matching pairs, so none stay attached
    /// while the component is disabled.
    /// </summary>
    private void OnEnable()
    {
        videoPlayer.errorReceived += OnErrorReceived;
        videoPlayer.frameReady += OnFrameReady;
        videoPlayer.loopPointReached += OnLoopPointReached;
        videoPlayer.prepareCompleted += OnPrepareCompleted;
        videoPlayer.seekCompleted += OnSeekCompleted;
        videoPlayer.started += OnVideoStarted;
    }

    private void OnDisable()
    {
        videoPlayer.errorReceived -= OnErrorReceived;
        videoPlayer.frameReady -= OnFrameReady;
        videoPlayer.loopPointReached -= OnLoopPointReached;
        videoPlayer.prepareCompleted -= OnPrepareCompleted;
        videoPlayer.seekCompleted -= OnSeekCompleted;
        videoPlayer.started -= OnVideoStarted;
    }

    // Use this for initialization
    void Start()
    {
        if (MCP.userInfo == null)
        {
            eventSystem.gameObject.SetActive(true);
        }
        
        pauseSprite = Resources.Load<Sprite>("GUI/SolriVio_Fixed/Icons/button_pause");
        playSprite = Resources.Load<Sprite>("GUI/SolriVio_Fixed/Icons/button_play");
        
        SoundManager.Instance.FadeMusicToNone(1);

        PlayVideo();

        // The skip button is hidden only on a first viewing at tutorial step "1". For example, a
        // new user not rewatching sees no skip button unless MCP.isDebug is set.
        bool hideSkipButton = true;
        if (!rewatchVideo && MCP.userInfo != null && MCP.userInfo.memberProfile != null && MCP.userInfo.memberProfile.tutorialStep == "1")
        {
            hideSkipButton = false;
        }

        skipButton.SetActive(hideSkipButton || MCP.isDebug);
    }

    private void PlayVideo()
    {
        // This reduced volume is set back to 1 in OnDestroy.
        audioSource.volume = 0.33f;
        
        videoPlayer.playOnAwake = false;
        audioSource.playOnAwake = false;

        videoPlayer.source = VideoSource.Url;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;

        // Sends the video's first audio track to audioSource and routes it through the "Speech"
        // mixer group.
        if (audioSource != null)
        {
            //Assign the Audio from Video to AudioSource to be played
            videoPlayer.EnableAudioTrack(0, true);
            videoPlayer.SetTargetAudioSource(0, audioSource);

            //Set the mode of VideoPlayer to AudioSource
            audioSource.outputAudioMixerGroup = SoundManager.Instance.GetMixerGroupByName("Speech");
        }

        // With no user, the adult welcome is used. An app type that no case matches leaves only
        // the folder path as the URL.
        string videoName = Application.streamingAssetsPath + "/";
        if (MCP.userInfo != null)
        {
            switch (SolriVioUtility.GetAppType(MCP.appType))
            {
                case SolriVioUtility.AppType.OBLAVAN_WOMEN:
                case SolriVioUtility.AppType.OBLAVAN_MEN:
                case SolriVioUtility.AppType.OBLAVAN_YOUTH:
                case SolriVioUtility.AppType.OBLAVAN_ADULT:
                    if (MCP.userInfo.simplifiedInsightRequired)
                        videoName += "Welcome_PRIMER.mp4";
                    else
                        videoName += "Welcome_ZPAdult.mp4";
                    break;
                case SolriVioUtility.AppType.OBLAVAN_SPORT_UNIVERSAL:
                    videoName += "Welcome_ZP90.mp4";
                    break;
                case SolriVioUtility.AppType.OBLAVAN_JUNIOR:
                    if (MCP.userInfo.simplifiedInsightRequired)
                    {
                        videoName += "Welcome_PRIMER.mp4";
                    }
                    else
                    {
                        videoName += "Welcome_ZP30J_ZP30Y.mp4";
                    }
                    break;
            }
        }
        else
        {
            videoName += "Welcome_ZPAdult.mp4";
        }

        videoPlayer.url = videoName;

        // Prepare completes asynchronously, and playback begins in OnPrepareCompleted.
        videoPlayer.Prepare();
    }
    #endregion

    #region Event methods
    void OnVideoStarted(VideoPlayer vp)
    {
        
        Debug.LogWarning("VIDEO HAS STARTED");
    }

    /// <summary>
    /// On error, the loading panel is hidden and skip is shown, so the user can still leave the
    /// screen.
    /// </summary>
    void OnErrorReceived(VideoPlayer vp, string message)
    {
        Debug.LogWarning("VideoPlayer Error: " + message);

        loadingPanel.SetActive(false);
        skipButton.SetActive(true);
    }

    void OnFrameReady(VideoPlayer vp, long frame)
    {
        Debug.LogWarning("VideoPlayer Frame Ready: " + frame);
    }

    /// <summary>
    /// The end of the clip is handled the same way as pressing skip.
    /// </summary>
    void OnLoopPointReached(VideoPlayer vp)
    {
        Debug.LogWarning("VideoPlayer Loop Point Reached");

        FinishVideo();
    }

    void OnPrepareCompleted(VideoPlayer vp)
    {
        Debug.LogWarning("VideoPlayer Prepare Completed");

        StartCoroutine(DoInitialScreenTransition());
    }

    void OnSeekCompleted(VideoPlayer vp)
    {
        Debug.LogWarning("VideoPlayer Seek Completed");
    }
    #endregion

    #region Public methods

    IEnumerator DoInitialScreenTransition()
    {
        yield return null;

        loadingPanel.SetActive(false);

        videoPlayer.Play();
        audioSource.Play();
    }

    private void Update()
    {
        // The time readout refreshes only while playing. The button sprite is set from isPaused on
        // every frame.
        if (videoPlayer.isPlaying)
        {
            vidTime.text = GetVideoTime(videoPlayer.time) +" / "+GetVideoTime(videoPlayer.length);
        }

        if (isPaused)
        {
            playPauseButton.sprite = playSprite;
        }
        else
        {
            playPauseButton.sprite = pauseSprite;
        }
    }

    /// <summary>
    /// Formats seconds as mm:ss. For 125.7, (int) gives 125, so mins is 2 and secs is 5, giving
    /// "02:05". Past 99 minutes the minute part grows to more digits.
    /// </summary>
    string GetVideoTime(double time)
    {
        int mins = (int)time/60;
        int secs = ((int)time - (mins*60));
        string minString = "";
        string secString = "";

        minString = (mins < 10)?"0":"";
        minString += mins.ToString();

        secString = (secs < 10) ? "0" : "";
        secString += secs.ToString();
        
        return minString+":"+secString;
    }

    public void TogglePause()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        
        isPaused = !isPaused;

        if (isPaused)
        {
            videoPlayer.Pause();
            playPauseButton.sprite = playSprite;
        }
        else
        {
            videoPlayer.Play();
            playPauseButton.sprite = pauseSprite;
        }
    }

    public void ToggleControls()
    {
        controlsVisible = !controlsVisible;
        controlsPanel.SetActive(controlsVisible);
    }

    public void SkipVideo()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");

        FinishVideo();
    }
    #endregion

    /// <summary>
    /// Stops playback, fades the music back in, then chooses between saving tutorial progress and
    /// going straight to the success path.
    /// </summary>
    void FinishVideo()
    {
        Debug.Log("FINISH VIDEO");

        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }

        SoundManager.Instance.FadeMusicToFull(1);

        if (!rewatchVideo)
        {
            if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
            {
                if(MCP.userInfo.memberProfile.tutorialStep == "1")
                {
                    Debug.LogWarning("SETTING TUTORIAL STEP TO 2 AFTER FINISHING VIDEO");

                    MCP.userInfo.memberProfile.tutorialStep = "2";

                    loadingPanel.SetActive(true);

                    // UpdateMemberProfile is given the success method and the retrying failure
                    // method, starting at retry number 0.
                    StartCoroutine(MCP.UpdateMemberProfile(UpdateMemberProfileSuccess, UpdateMemberProfileFailed, 0, 0));
                }
                else
                {
                    UpdateMemberProfileSuccess();
                }
            }
            else
            {
                UpdateMemberProfileSuccess();
            }
        }
        else
        {
            UpdateMemberProfileSuccess();
        }
    }
    
    /// <summary>
    /// Hides loading and loads the next menu. A rewatch goes to HomeScreen when the tutorial step
    /// parses to 0, otherwise to OnboardingChecklist. int.Parse throws if the step text is not a
    /// number.
    /// </summary>
    public void UpdateMemberProfileSuccess()
    {
        loadingPanel.SetActive(false);

        if (!rewatchVideo)
        {
            StartCoroutine(SolriVioUtility.LoadMenu("OnboardingChecklist"));
        }
        else
        {
            if (int.Parse(MCP.userInfo.memberProfile.tutorialStep) == 0)
            {
                StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen"));
            }
            else
            {
                StartCoroutine(SolriVioUtility.LoadMenu("OnboardingChecklist"));
            }
        }

        rewatchVideo = false;
    }

    /// <summary>
    /// Called from the error popup. It shows loading again and restarts the retry count at 0.
    /// </summary>
    public void RetryUpdateMemberProfile(int updateDebugDays, Action success)
    {
        loadingPanel.SetActive(true);
        
        UpdateMemberProfileFailed(0, updateDebugDays, success);
    }

    /// <summary>
    /// Retries the profile update, passing itself as the failure callback. Once the retry number
    /// passed in exceeds 3, it hides loading and shows an error popup whose retry button calls
    /// RetryUpdateMemberProfile.
    /// </summary>
    public void UpdateMemberProfileFailed(int _retryNumber, int updateDebugDays, Action success)
    {
        if (_retryNumber > 3)
        {
            loadingPanel.SetActive(false);

            MCP.CreateErrorPopup(RetryUpdateMemberProfile, updateDebugDays, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.UpdateMemberProfile(success, UpdateMemberProfileFailed, _retryNumber, updateDebugDays));
        }
    }

    /// <summary>
    /// Clears the rewatch flag and restores full volume when the scene object goes away.
    /// </summary>
    public void OnDestroy()
    {
        rewatchVideo = false;
        audioSource.volume = 1;
    }
}
