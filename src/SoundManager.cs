using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Sound Manager.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public enum ScaleMode { Chromatic, Major, Minor };
    private static SoundManager instance;
    /// <summary>
    /// These are semitone offsets above a base note. The major and minor tables follow the step
    /// pattern of those scales across two octaves, and their 15 entries make scale degrees run from
    /// 0 to 14. The chromatic table has 16 entries, so its degrees run from 0 to 15.
    /// </summary>
    private int[] chromaticModeIndex = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 },
        ionianModeIndex = { 0, 2, 4, 5, 7, 9, 11, 12, 14, 16, 17, 19, 21, 23, 24 },
        aeolianModeIndex = { 0, 2, 3, 5, 7, 8, 10, 12, 14, 15, 17, 19, 20, 22, 24 };
    private bool backgroundMusicEnabled = true;
    private bool soundEnabled = true;
    private bool speechEnabled = true;
    private float backgroundMusicVolume = 0.5f;
    private float soundVolume = 0.75f;
    private int audioPolyphony = 6;
    
    public static AudioClip buttonClick, pop, beep, longBeep;

    private AudioMixer mixer;
    private AudioMixerGroup[] mixerGroups;
    private AudioMixerGroup currentMixerGroup;
    private bool activityMusicEnabled;
    
    private AudioSource[] sfxSource;
    private AudioSource musicSource;
    private AudioSource sessionMusicSource;

    private float musicVolumeFadeTarget = 1f;
    private float musicVolumeFadeCurrent = 1f;
    private float musicVolumeFadeStart = 1f;
    private float musicFadeDuration = 1f;
    private float musicFadeTimer;

    private float sessionMusicVolumeFadeTarget = 1f;
    private float sessionMusicVolumeFadeCurrent = 1f;
    private float sessionMusicVolumeFadeStart = 1f;
    private float sessionMusicFadeDuration = 1f;
    private float sessionMusicFadeTimer;

    private AudioClip currentSpeechClip;
    private AudioClip currentMusicClip;
    private AudioClip sessionMusicClip;
    private Dictionary<AudioClip, bool> pausedAudioClips;

    private static bool isQuitting;

    public const float SESSIONS_MUSIC_VOLUME = 0.75f;

    private SilenceDetector silenceDetector;

    /// <summary>
    /// Returns the note frequency, offset by semiotones from the base frequency.
    /// </summary>
    /// <returns>The note frequency.</returns>
    /// <param name="baseFreq">Base freq.</param>
    /// <param name="semitones">Semitones.</param>
    private double GetNoteFrequency(float baseFreq, int semitones)
    {
        // The constant is the twelfth root of two, the equal-temperament semitone ratio. For
        // example, semitones = 12 doubles the frequency, and semitones = 7 multiplies it by about 1.498.
        return baseFreq * Mathf.Pow(1.05946309436f, (float)semitones);
    }

    /// <summary>
    /// Returns the ratio fo the frequency of a base frequency and its 
    /// semitone offset frequencies.
    /// </summary>
    /// <returns>The note ratio.</returns>
    /// <param name="baseFreq">Base freq.</param>
    /// <param name="semitones">Semitones.</param>
    private double GetNoteRatio(float baseFreq, int semitones)
    {
        // Because the base frequency cancels out, the ratio depends only on the semitone count.
        // For example, 4 semitones gives about 1.26 for any base frequency, and that ratio is used
        // directly as the AudioSource pitch.
        return GetNoteFrequency(baseFreq, semitones) / (double)baseFreq;
    }

    

    /// <summary>
    /// Fades the music using the specified start, target, time.
    /// </summary>
    /// <param name="start">Start.</param>
    /// <param name="target">Target.</param>
    /// <param name="time">Time.</param>
    public void FadeMusic(float start, float target, float time)
    {
        // When music is disabled, the request is ignored and the current volume and fade state are
        // left unchanged.
        if (backgroundMusicEnabled)
        {
            // StopCoroutine is given a new enumerator here rather than the running one, so it may
            // leave an earlier fade still running. The fade field values are overwritten before
            // the new coroutine starts, so any coroutine still running reads these new values.
            StopCoroutine(FadeMusicVolume());
            musicVolumeFadeTarget = Mathf.Clamp01(target);
            musicVolumeFadeStart = start;
            musicFadeDuration = time;
            // The fade is timed against Time.time, so it depends on the time scale and stalls
            // while Time.timeScale is 0.
            musicFadeTimer = Time.time;
            StartCoroutine(FadeMusicVolume());
        }
    }

    /// <summary>
    /// Fades the music to full.
    /// </summary>
    /// <param name="time">Time.</param>
    public void FadeMusicToFull(float time)
    {
        // The fade starts from the live source volume, so it continues smoothly from wherever an
        // interrupted fade left off.
        FadeMusic(musicSource.volume, GetBackgroundMusicVolume(), time);
    }

    /// <summary>
    /// Fades the music to none.
    /// </summary>
    /// <param name="time">Time.</param>
    public void FadeMusicToNone(float time)
    {
        FadeMusic(musicSource.volume, 0, time);
    }

    IEnumerator FadeMusicVolume()
    {
        float progress = 0.0f;

        // Music has to be playing before a fade-in can be heard, so a fade to any non-zero target
        // starts the track first.
        if (musicVolumeFadeTarget != 0.0f && !IsBackgroundMusicPlaying())
        {
            StartBackgroundMusic();
        }

        // The loop runs once more after progress passes 1, and Lerp clamps t to that range. A
        // duration of 0 makes progress infinite or NaN, so the loop ends after one frame, and the
        // final assignment below still sets the target volume.
        while (progress <= 1f)
        {
            progress = (Time.time - musicFadeTimer) / musicFadeDuration;
            musicVolumeFadeCurrent = Mathf.Lerp(musicVolumeFadeStart, musicVolumeFadeTarget, progress);
            musicSource.volume = musicVolumeFadeCurrent;
            yield return null;
        }

        musicSource.volume = musicVolumeFadeTarget;

        // A fade to exactly 0 pauses the music rather than stopping it. A later
        // StartBackgroundMusic calls Play again, which restarts the clip from the beginning.
        if (musicVolumeFadeTarget == 0.0f)
        {
            StopBackgroundMusic();
        }
    }

    /// <summary>
    /// Fades the session music using the specified start, target, time.
    /// </summary>
    /// <param name="start">Start.</param>
    /// <param name="target">Target.</param>
    /// <param name="time">Time.</param>
    public void FadeSessionMusic(float start, float target, float time)
    {
        StopCoroutine(FadeSessionMusicVolume());
        sessionMusicVolumeFadeTarget = Mathf.Clamp01(target);
        sessionMusicVolumeFadeStart = start;
        sessionMusicFadeDuration = time;
        sessionMusicFadeTimer = Time.time;
        StartCoroutine(FadeSessionMusicVolume());
    }
        
    IEnumerator FadeSessionMusicVolume()
    {
        float progress = 0.0f;

        // Unlike the background music fade, this one runs whatever the setting. Audibility is
        // controlled by the SessionMusicLevel mixer parameter set in SetActivityMusicEnabled.
        if (sessionMusicVolumeFadeTarget != 0.0f && !sessionMusicSource.isPlaying)
        {
            StartSessionMusic();
        }

        while (progress <= 1f)
        {
            progress = (Time.time - sessionMusicFadeTimer) / sessionMusicFadeDuration;
            sessionMusicVolumeFadeCurrent = Mathf.Lerp(sessionMusicVolumeFadeStart, sessionMusicVolumeFadeTarget, progress);
            sessionMusicSource.volume = sessionMusicVolumeFadeCurrent;
            yield return null;
        }

        sessionMusicSource.volume = sessionMusicVolumeFadeTarget;

        if (sessionMusicVolumeFadeTarget == 0.0f)
        {
            StopSessionMusic();
        }
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static SoundManager Instance
    {
        get
        {
            // Once OnDestroy has run, callers get null instead of a newly created manager during
            // shutdown, so every caller has to handle a null Instance.
            if (isQuitting)
            {
                Debug.LogWarning("SOUNDMANAGER IS QUITTING!");
                return null;
            }
            
            if (instance == null)
            {
                Debug.LogWarning("Soundmanager Instance is null");
                // This creates the manager lazily on first access. AddComponent runs Awake at
                // once, so the settings and audio sources already exist by the time instance is
                // assigned.
                GameObject obj = new GameObject("SoundManager");
                obj.AddComponent<DrawWaveform>();
                instance = obj.AddComponent<SoundManager>();
                // The paused-clip dictionary is created only on this path. A SoundManager placed
                // directly in a scene would have a null dictionary, and the pause, resume and stop
                // methods would throw.
                instance.pausedAudioClips = new Dictionary<AudioClip, bool>();
                DontDestroyOnLoad(instance);
            }

            return instance;
        }
    }

    public static void Init()
    {
        // This touches Instance only to force creation. The log line runs only while quitting,
        // when Instance returns null.
        if (Instance == null)
        {
            Debug.Log("Init SoundManager");
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // We always expect this is false at the start of app.
        isQuitting = false;

        mixer = Resources.Load("OblavanAudioMixer") as AudioMixer;
        if (mixer != null)
        {
            Debug.Log("SoundManager loaded " + mixer.name + " successfully");
            // An empty search path matches every group in the mixer. Later lookups by name scan
            // this array.
            mixerGroups = mixer.FindMatchingGroups(string.Empty);
            if (MCP.isDebug)
            {
                for (int i = 0; i < mixerGroups.Length; i++)
                {
                    Debug.Log("Found group '" + mixerGroups[i].name + "' in " + mixer.name);
                }
            }
            currentMixerGroup = GetMixerGroupByName("master");
        }

        // create as many SFX sources as we have polyphony
        sfxSource = new AudioSource[audioPolyphony];
        for (int i = 0; i < audioPolyphony; i++)
        {
            sfxSource[i] = gameObject.AddComponent<AudioSource>();
            sfxSource[i].playOnAwake = false;
        }

        // create the music source
        musicSource = gameObject.AddComponent<AudioSource>();

        // Neither music source sets playOnAwake to false, but no clip is assigned here, so they do
        // not play on their own.
        sessionMusicSource = gameObject.AddComponent<AudioSource>();

        // read the current settings from PlayerPrefs
        
        // MUSIC
        MCP.Log("Setting up sound manager settings", MCP.LogLevel.VERBOSE);
        // Each setting is written with its default the first time it is read. For example, music
        // is enabled at volume 0.5, which matches the field defaults.
        if (!PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_ENABLED)))
        {
            PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_ENABLED), 1);
            PlayerPrefs.Save();
        }
        SetBackgroundMusicEnabled(PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_ENABLED)) == 1);
        if (!PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_VOLUME)))
        {
            PlayerPrefs.SetFloat(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_VOLUME), 0.5f);
            PlayerPrefs.Save();
        }
        // The mixer must be loaded before this point, because the setters only write mixer levels
        // when mixer is non-null.
        SetBackgroundMusicVolume(PlayerPrefs.GetFloat(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_VOLUME)));

        // SOUND FX
        if (!PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_ENABLED)))
        {
            PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_ENABLED), 1);
            PlayerPrefs.Save();
        }
        SetSoundEnabled(PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_ENABLED)) == 1);
        
        // SPEECH SFX
        SetSpeechEnabled(PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_ENABLED)) == 1);

        if (!PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_VOLUME)))
        {
            PlayerPrefs.SetFloat(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_VOLUME), 0.75f);
            PlayerPrefs.Save();
        }
        SetSFXVolume(PlayerPrefs.GetFloat(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.SOUND_VOLUME)));

        // Music in sessions starts off by default, unlike the other settings.
        if (!PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_IN_SESSIONS)))
		{
			PlayerPrefs.SetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_IN_SESSIONS), 0);
            PlayerPrefs.Save();
		}
        SetActivityMusicEnabled(PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_IN_SESSIONS)) == 1);
        
        MCP.Log("Finished setting up sound manager settings", MCP.LogLevel.VERBOSE);

        // load shared clips if not set
        if (buttonClick == null)
        {
            buttonClick = Resources.Load<AudioClip>("Audio/ButtonClick");
        }
        
        if (pop == null)
        {
            pop = Resources.Load<AudioClip>("Audio/Pop");
        }
        
        if (beep == null)
        {
            beep = Resources.Load<AudioClip>("Audio/Beep1");
        }
        
        if (longBeep == null)
        {
            // The .asset of a LoadAsync request is read straight away rather than after it
            // completes. Unity then finishes the load synchronously, so the clip is available on
            // return.
            longBeep = (AudioClip)Resources.LoadAsync("Audio/LongBeep").asset;
        }
    }

    /// <summary>
    /// Gets the free sfx source.
    /// </summary>
    /// <returns>The free sfx source.</returns>
    private AudioSource GetFreeSFXSource()
    {
        // Index 0 is skipped because that source is reserved for speech, so only polyphony minus
        // one sources, five by default, are available for ordinary effects. When all of them are
        // busy this returns null and callers drop the sound silently.
        for (int i = 1; i < sfxSource.Length; i++)
        {
            if (!sfxSource[i].isPlaying)
            {
                // A reused source may still carry pitch or loop from an earlier call, such as a
                // looped effect or a scale-degree pitch, so both are reset before it is handed
                // out.
                sfxSource[i].pitch = 1.0f;
                sfxSource[i].loop = false;
                return sfxSource[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the used sfx source.
    /// </summary>
    /// <returns>The used sfx source.</returns>
    /// <param name="clip">Clip.</param>
    private AudioSource GetUsedSFXSource(AudioClip clip)
    {
        for (int i = 0; i < sfxSource.Length; i++)
        {
            // Sources are matched by clip name rather than by reference, so two distinct clips
            // sharing a name are treated as the same sound.
            if (sfxSource[i].clip != null && clip.name == sfxSource[i].clip.name)
            {
                return sfxSource[i];
            }
        }
        // When no source holds a clip with this name, the speech source is returned, so a one-shot
        // sound can cut off whatever speech is playing.
        return sfxSource[0];   // retun first as fallback - spech SFX source
    }

    /// <summary>
    /// Gets the music mixer vol.
    /// </summary>
    /// <returns>The music mixer vol.</returns>
    /// <param name="volume">Volume.</param>
    private float GetMusicMixerVol(float volume)
    {
        // This maps a 0..1 volume to a mixer level in decibels. For example, 0 gives -80 dB, 0.5
        // gives -47.5 dB and 1 gives -15 dB, which is the same level that
        // SetBackgroundMusicEnabled uses for enabled music.
        return (volume * 65f) - 80f;
    }

    /// <summary>
    /// Sets the background music track.
    /// </summary>
    /// <param name="trackPath">Track path.</param>
    public void SetBackgroundMusicTrack(string trackPath)
    {
        if (currentMusicClip == null)
        {
            MCP.Log("Setting background music track: " + trackPath, MCP.LogLevel.VERBOSE);
            // This loads synchronously in the same way through .asset. A path that does not exist
            // leaves the clip null, and StartBackgroundMusic then does not play.
            currentMusicClip = Resources.LoadAsync("Audio/Music/" + trackPath).asset as AudioClip;
            musicSource.clip = currentMusicClip;
        }
        else
        {
            // The track is compared against the loaded clip's name, so the asset's file name has
            // to match the track string passed in for the reload to be skipped.
            if (currentMusicClip.name != trackPath)
            {
                MCP.Log("Setting background music track: " + trackPath, MCP.LogLevel.VERBOSE);
                if (currentMusicClip != null)
                {
                    // The old clip's sample data is released before the new track is loaded, so
                    // only one music track stays in memory.
                    currentMusicClip.UnloadAudioData();
                }
                currentMusicClip = Resources.LoadAsync("Audio/Music/" + trackPath).asset as AudioClip;
                musicSource.clip = currentMusicClip;
            }
            else
            {
                MCP.Log("No need to set background music track: " + trackPath, MCP.LogLevel.VERBOSE);
            }
        }
    }

    /// <summary>
    /// Sets the background music volume.
    /// </summary>
    /// <param name="volume">Volume.</param>
    public void SetBackgroundMusicVolume(float volume)
    {
        backgroundMusicVolume = volume;
        // This sets the source volume directly and cuts across any fade that is running. The
        // fade's next frame overwrites it.
        musicSource.volume = backgroundMusicVolume;
    }

    /// <summary>
    /// Sets the SF X volume.
    /// </summary>
    /// <param name="volume">Volume.</param>
    public void SetSFXVolume(float volume)
    {
        soundVolume = volume;
        for (int i = 0; i < sfxSource.Length; i++)
        {
            sfxSource[i].volume = soundVolume;
        }
    }

    /// <summary>
    /// Starts the background music.
    /// </summary>
    public void StartBackgroundMusic()
    {       
        // This is the track used when the app type matches none of the cases below.
        string musicTrack = "Champion_Spirit_1_135";
        
        switch(SolriVioUtility.GetAppType(MCP.appType))
        {
            case SolriVioUtility.AppType.OBLAVAN_WOMEN:
            musicTrack = "Your_World_60";
            break;
            case SolriVioUtility.AppType.OBLAVAN_MEN:
            case SolriVioUtility.AppType.OBLAVAN_ADULT:
            musicTrack = "Champion_Spirit_1_135";
            break;
            case SolriVioUtility.AppType.OBLAVAN_SPORT_UNIVERSAL:
            musicTrack = "Champion_Spirit_2_135";
            break;
            case SolriVioUtility.AppType.OBLAVAN_YOUTH:
            musicTrack = "Way_To_Go_120";
            break;
            case SolriVioUtility.AppType.OBLAVAN_JUNIOR:
            musicTrack = "Teenage_Years_85";
            break;
        }
        
        SetBackgroundMusicTrack(musicTrack);

        if (currentMusicClip != null && musicSource.clip != null)
        {
            musicSource.loop = true;
            try
            {
                // If the "music" group is missing, the lookup returns null, which routes the
                // source straight to the output. The try block only guards against an exception
                // thrown by the lookup itself.
                musicSource.outputAudioMixerGroup = GetMixerGroupByName("music");
            }
            catch
            {
                ;
            }

            musicSource.Play();
        }
    }

    public void StartSessionMusic()
    {
        if (sessionMusicClip == null)
        {
            sessionMusicClip = Resources.LoadAsync("Audio/Music/SessionMusic").asset as AudioClip;
        }

        sessionMusicSource.clip = sessionMusicClip;

        if (sessionMusicClip != null && sessionMusicSource.clip != null)
        {
            sessionMusicSource.loop = true;
            try
            {
                sessionMusicSource.outputAudioMixerGroup = GetMixerGroupByName("sessions_music");
            }
            catch
            {
                ;
            }

            sessionMusicSource.Play();
        }
    }

    public void StopBackgroundMusic()
    {
        // This pauses rather than stops, so isPlaying reports false afterwards and the fade
        // coroutine can restart playback.
        musicSource.Pause();
    }

    public void StopSessionMusic()
    {
        sessionMusicSource.Pause();
    }

    /// <summary>
    /// Gets the speech audio source.
    /// </summary>
    /// <returns>The speech audio source.</returns>
    public AudioSource GetSpeechAudioSource()
    {
        if (sfxSource != null && sfxSource.Length > 0)
        {
            return sfxSource[0];
        }
        return null;
    }

    /// <summary>
    /// Plays the one shot sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    public void PlayOneShotSound(AudioClip clip, string groupName)
    {
        AudioSource SFXSource = GetUsedSFXSource(clip);

        // The volume is set to 1 here, which overrides the effects volume that SetSFXVolume
        // applied, so loudness depends only on the mixer group.
        SFXSource.clip = clip;
        SFXSource.pitch = 1.0f;
        SFXSource.volume = 1.0f;
        SFXSource.outputAudioMixerGroup = GetMixerGroupByName(groupName);
        SFXSource.Play();
    }

    /// <summary>
    /// Plays the sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    /// <param name="pitchMin">Pitch min.</param>
    /// <param name="pitchMax">Pitch max.</param>
    public void PlaySound(AudioClip clip, float pitchMin, float pitchMax)
    {
        AudioSource SFXSource = GetFreeSFXSource();
        if (SFXSource == null)
        {
            return;
        }
        SFXSource.pitch = UnityEngine.Random.Range(pitchMin, pitchMax);
        SFXSource.clip = clip;
        // The sound goes through the "sfx" group, so the SFXLevel mute applies to it.
        SFXSource.outputAudioMixerGroup = GetMixerGroupByName("sfx");
        SFXSource.Play();
    }

    /// <summary>
    /// Plays the sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    /// <param name="pitchMin">Pitch min.</param>
    /// <param name="pitchMax">Pitch max.</param>
    public void PlaySound(AudioClip clip, string groupName, float pitchMin = 1.0f, float pitchMax = 1.0f)
    {
        // Button clicks are always dropped through this overload, so the random click pitch
        // further down can never run.
        if (clip == buttonClick)
        {
            return;
        }
        AudioSource SFXSource = null;

        if (groupName == "speech")
        {
            // Speech always takes over source 0 and cuts off whatever that source was playing.
            SFXSource = sfxSource[0];
        }
        else
        {
            SFXSource = GetFreeSFXSource();
        }

        if (SFXSource == null)
        {
            return;
        }

        SFXSource.pitch = UnityEngine.Random.Range(pitchMin, pitchMax);

        if (clip == buttonClick)
        {
            SFXSource.pitch = UnityEngine.Random.Range(0.925f, 1.075f);
        }

        // handle missing clip!
        if (clip == null)
        {
            Debug.LogWarning("Null Audio Clip");
            return;
        }
        SFXSource.clip = clip;
        if (groupName == "speech")
        {
            // store the latest speech clip
            Debug.Log("playing speech clip: " + clip.name);
            // When the same clip is played again, StopSound also clears its paused state before
            // playback restarts.
            if (currentSpeechClip != null)
            {
                StopSound(currentSpeechClip);
            }
            currentSpeechClip = clip;
        }
        try
        {
            SFXSource.outputAudioMixerGroup = GetMixerGroupByName(groupName);
        }
        catch
        {
            ;
        }
        SFXSource.Play();
    }

    /// <summary>
    /// Plays the sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    /// <param name="scaleDegree">Scale degree.</param>
    /// <param name="mode">Mode.</param>
    public void PlaySound(AudioClip clip, int scaleDegree, ScaleMode mode = ScaleMode.Chromatic, string groupName = "sfx")
    {
        AudioSource SFXSource = GetFreeSFXSource();
        if (SFXSource == null)
        {
            return;
        }
        float pitch = 1.0f;
        switch (mode)
        {
            case ScaleMode.Chromatic:
            {
                // Clamping already keeps the degree inside the table, so the modulo that follows
                // never changes the value. A degree outside the range plays the lowest or highest
                // note instead of wrapping.
                scaleDegree = Mathf.Clamp(scaleDegree, 0, chromaticModeIndex.Length - 1);
                pitch = (float)GetNoteRatio(523.25f, chromaticModeIndex[scaleDegree % chromaticModeIndex.Length]);
            }
            break;
            case ScaleMode.Major:
            {
                scaleDegree = Mathf.Clamp(scaleDegree, 0, ionianModeIndex.Length - 1);
                pitch = (float)GetNoteRatio(523.25f, ionianModeIndex[scaleDegree % ionianModeIndex.Length]);
            }
            break;
            case ScaleMode.Minor:
            {
                scaleDegree = Mathf.Clamp(scaleDegree, 0, aeolianModeIndex.Length - 1);
                pitch = (float)GetNoteRatio(523.25f, aeolianModeIndex[scaleDegree % aeolianModeIndex.Length]);
            }
            break;
        }

        SFXSource.pitch = pitch;
        SFXSource.clip = clip;
        try
        {
            SFXSource.outputAudioMixerGroup = GetMixerGroupByName(groupName);
        }
        catch
        {
            ;
        }
        SFXSource.Play();
    }
    
    /// <summary>
    /// Plays the sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    /// <param name="rndPitch">If set to <c>true</c> rnd pitch.</param>
    public void PlaySound(AudioClip clip, bool rndPitch = false)
    {
        // This check excludes the speech source in the same way the overload it calls does, so
        // both give the same answer.
        if (GetFreeSFXSource() == null)
        {
            Debug.Log("no audiosource available");
            return;
        }
        if (rndPitch)
        {
            PlaySound(clip, 0.99f, 1.01f);
        }
        else
        {
            PlaySound(clip, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Plays the sound looped.
    /// </summary>
    /// <param name="clip">Clip.</param>
    public void PlaySoundLooped(AudioClip clip, string groupName = "sfx")
    {
        AudioSource SFXSource = GetFreeSFXSource();
        if (SFXSource == null)
        {
            return;
        }
        SFXSource.clip = clip;
        SFXSource.loop = true;
        try
        {
            SFXSource.outputAudioMixerGroup = GetMixerGroupByName(groupName);
        }
        catch
        {
            ;
        }
        SFXSource.Play();
    }

    /// <summary>
    /// Replays the last speech clip.
    /// </summary>
    public void ReplayLastSpeechClip()
    {
        // As with the fades, StopCoroutine receives a fresh enumerator, so a replay already in
        // progress is not cancelled.
        StopCoroutine(DoReplayLastSpeechClip());
        StartCoroutine(DoReplayLastSpeechClip());
    }

    private IEnumerator DoReplayLastSpeechClip()
    {
        if (currentSpeechClip != null)
        {
            StopSound(currentSpeechClip);
        }
        // There is a half-second gap between stopping the clip and replaying it. Replaying a clip
        // that is still null only logs a warning.
        yield return new WaitForSeconds(0.5f);
        PlaySound(currentSpeechClip, "speech", 1.0f, 1.0f);
    }

    /// <summary>
    /// Resets the mixer to default.
    /// </summary>
    public void ResetMixerToDefault() {
        if (mixer != null) {
            AudioMixerSnapshot defaultSnapshot = mixer.FindSnapshot("DefaultShapshot");
            if (defaultSnapshot != null) {
                defaultSnapshot.TransitionTo (0f);
            }
        }
    }

    /// <summary>
    /// Gets the mixer group by name.
    /// </summary>
    /// <returns>The mixer group by name.</returns>
    /// <param name="name">Name.</param>
    public AudioMixerGroup GetMixerGroupByName(string name)
    {
        // Group names are matched without regard to case, so "music" finds a group named "Music".
        name = name.ToUpper();
        if (mixerGroups != null)
        {
            for (int i = 0; i < mixerGroups.Length; i++)
            {
                if (mixerGroups[i].name.ToUpper() == name)
                {
                    return mixerGroups[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Sets the current mixer group.
    /// </summary>
    /// <returns><c>true</c>, if current mixer group was set, <c>false</c> otherwise.</returns>
    /// <param name="name">Name.</param>
    public bool SetCurrentMixerGroup(string name)
    {
        currentMixerGroup = GetMixerGroupByName(name);
        return (currentMixerGroup != null);
    }

    /// <summary>
    /// Pauses the sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    public void PauseSound(AudioClip clip)
    {
        if (clip != null)
        {
            for (int i = 0; i < sfxSource.Length; i++)
            {
                if (sfxSource[i].clip != null)
                {
                    if (clip.name == sfxSource[i].clip.name)
                    {
                        if (sfxSource[i].isPlaying)
                        {
                            // The dictionary is keyed by clip, so each clip is tracked at most
                            // once. The break means only the first source holding that clip name
                            // is examined.
                            if (!pausedAudioClips.ContainsKey(clip))
                            {
                                sfxSource[i].Pause();
                                Debug.Log("Pausing audio clip: " + clip.name);
                                pausedAudioClips.Add(clip, true);
                            }
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resumes the sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    public void ResumeSound(AudioClip clip)
    {
        for (int i = 0; i < sfxSource.Length; i++)
        {
            if (sfxSource[i].clip != null)
            {
                // Unlike PauseSound, this has no null check on clip, so a null clip throws as soon
                // as any source holds a clip.
                if (sfxSource[i].clip.name == clip.name)
                {
                    if (!sfxSource[i].isPlaying)
                    {
                        if (pausedAudioClips.ContainsKey(clip))
                        {
                            sfxSource[i].UnPause();
                            Debug.Log("Resuming audio clip: " + clip.name);
                            pausedAudioClips.Remove(clip);
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Determines whether this instance is sound paused the specified clip.
    /// </summary>
    /// <returns><c>true</c> if this instance is sound paused the specified clip; otherwise, <c>false</c>.</returns>
    /// <param name="clip">Clip.</param>
    public bool IsSoundPaused(AudioClip clip)
    {
        return pausedAudioClips.ContainsKey(clip);
    }

    /// <summary>
    /// Determines whether this instance is silent.
    /// </summary>
    /// <returns><c>true</c> if this instance is silent; otherwise, <c>false</c>.</returns>
    public bool IsSilent()
    {
        // With no detector present, the manager always reports silence.
        bool isSilent = true;
        if (silenceDetector != null)
        {
            isSilent = silenceDetector.silence;
        }
        return isSilent;
    }

    /// <summary>
    /// Determines whether this instance is background music playing.
    /// </summary>
    /// <returns><c>true</c> if this instance is background music playing; otherwise, <c>false</c>.</returns>
    public bool IsBackgroundMusicPlaying()
    {
       
            return musicSource.isPlaying;
    
    }

    /// <summary>
    /// Gets the background music volume.
    /// </summary>
    /// <returns>The background music volume.</returns>
    public float GetBackgroundMusicVolume()
    {
        return backgroundMusicVolume;
    }

    /// <summary>
    /// Gets the sound volume.
    /// </summary>
    /// <returns>The sound volume.</returns>
    public float GetSoundVolume()
    {
        return soundVolume;
    }

    /// <summary>
    /// Determines whether if sound is playing the specified clip.
    /// </summary>
    /// <returns><c>true</c> if this instance is sound playing the specified clip; otherwise, <c>false</c>.</returns>
    /// <param name="clip">Clip.</param>
    public bool IsSoundPlaying(AudioClip clip)
    {
        for (int i = 0; i < sfxSource.Length; i++)
        {
            if (sfxSource[i].clip == clip)
            {
                if (sfxSource[i].isPlaying)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Determines whether any sound is playing.
    /// </summary>
    /// <returns><c>true</c> if any sound is playing; otherwise, <c>false</c>.</returns>
    public bool IsSoundPlaying()
    {
        for (int i = 0; i < sfxSource.Length; i++)
        {
            if (sfxSource[i].isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stops the sound.
    /// </summary>
    /// <param name="clip">Clip.</param>
    public void StopSound(AudioClip clip)
    {
        for (int i = 0; i < sfxSource.Length; i++)
        {
            // Here matching is by reference rather than by name, unlike the pause and resume
            // methods.
            if (sfxSource[i].clip != null && sfxSource[i].clip == clip)
            {
                if (sfxSource[i].isPlaying)
                {
                    sfxSource[i].loop = false;
                    sfxSource[i].Stop();
                }
                if (pausedAudioClips.ContainsKey(clip))
                {
                    pausedAudioClips.Remove(clip);
                }
            }
        }
    }

    public void StopSpeech()
    {
        sfxSource[0].Stop();
    }

    /// <summary>
    /// Stops all sounds.
    /// </summary>
    public void StopAllSounds()
    {
        // Background music is not stopped here, only session music, speech and effects.
        StopSessionMusic();
        StopSpeech();

        foreach (AudioSource source in sfxSource)
        {
            if (source.clip != null)
            {
                if (IsSoundPlaying(source.clip))
                {
                    StopSound(source.clip);
                }
            }
        }
    }

    /// <summary>
    /// Sets the background music enabled.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    public void SetBackgroundMusicEnabled(bool enabled, bool tweakMixerLevelsUsingEnabled = true)
    {
        backgroundMusicEnabled = enabled;
        if (mixer != null)
        {
            // Enabled music sits at -15 dB, and disabled music, or a call with tweaking turned
            // off, sits at -80 dB, which is effectively silent.
            mixer.SetFloat("MusicLevel", tweakMixerLevelsUsingEnabled ? (backgroundMusicEnabled ? -15f : -80f) : -80f);
        }
    }

    /// <summary>
    /// Gets the background music enabled.
    /// </summary>
    /// <returns><c>true</c>, if background music enabled was gotten, <c>false</c> otherwise.</returns>
    public bool GetBackgroundMusicEnabled()
    {
        return backgroundMusicEnabled;
    }

    public void SetActivityMusicEnabled(bool enabled)
    {
        activityMusicEnabled = enabled;
        if (mixer != null)
        {
            mixer.SetFloat("SessionMusicLevel", activityMusicEnabled ? 0f : -80f);
        }
    }

    /// <summary>
    /// Gets the activity music enabled.
    /// </summary>
    /// <returns><c>true</c>, if activity music enabled was gotten, <c>false</c> otherwise.</returns>
    public bool GetActivityMusicEnabled()
    {
        return activityMusicEnabled;
    }

    public bool GetSpeechEnabled()
    {
        return speechEnabled;
    }

    /// <summary>
    /// Sets the speech enabled.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
	public void SetSpeechEnabled(bool enabled)
	{
		if (mixer != null)
		{
			mixer.SetFloat("SpeechLevel", enabled ? 0f : -80f);
		}
		speechEnabled = enabled;
	}

	public void SetSpeechReverbLevel(float level)
	{
		if (mixer != null)
		{
			// The value is clamped to the range the mixer parameter accepts, from -80 dB (silent)
			// up to 0 dB.
			level = Mathf.Clamp(level, -80.0f, 0.0f);
			mixer.SetFloat("SpeechReverbLevel", level);
		}
	}

    /// <summary>
    /// Sets the sound enabled.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    public void SetSoundEnabled(bool enabled)
    {
        if (mixer != null)
        {
            mixer.SetFloat("SFXLevel", enabled ? 0f : -80f);
        }
        soundEnabled = enabled;
    }

    /// <summary>
    /// Gets the sound enabled.
    /// </summary>
    /// <returns><c>true</c>, if sound enabled was gotten, <c>false</c> otherwise.</returns>
    public bool GetSoundEnabled()
    {
        return soundEnabled;
    }

	public void OnDestroy()
	{
		// This marks the manager as gone so that Instance returns null instead of building a new
		// one during teardown.
		isQuitting = true;
		Debug.LogWarning("SOUNDMANAGER HAS BEEN DESTROYED!");
    }
}
