// Stand-in for Unity's audio and video: no sound and no pixels. An AudioSource "plays" its clip
// for the clip's length, and a VideoPlayer its video for a placeholder length, on the frame clock.
using System;
using System.Linq;
using UnityEngine.Audio;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AudioListener : Behaviour { }
    /// <summary>
    /// A fixed rate here; Unity reports the rate the output device actually runs at.
    /// </summary>
    public static class AudioSettings { public static int outputSampleRate => 48000; }

    public class AudioSource : Behaviour, IActivationListener
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        float m_Started = -1f, m_PausedAt = -1f;

        float Elapsed => m_PausedAt >= 0 ? m_PausedAt : Time.unscaledTime - m_Started;
        public bool isPlaying => m_Started >= 0 && m_PausedAt < 0 && isActiveAndEnabled && clip != null && (loop || Elapsed < clip.length);

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            m_Started = Time.unscaledTime; m_PausedAt = -1f;
        }
        public void Stop() { m_Started = -1f; m_PausedAt = -1f; }
        public void Pause() { if (m_Started >= 0 && m_PausedAt < 0) m_PausedAt = Elapsed; }
        public void UnPause() { if (m_PausedAt >= 0) { m_Started = Time.unscaledTime - m_PausedAt; m_PausedAt = -1f; } }

        void IActivationListener.OnActivated(bool active)
        {
            if (!active) Stop();
            else if (playOnAwake && clip != null && enabled) Play();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }

    /// <summary>The mixer's groups are the ones SoundManager routes to; nothing plays, so its exposed levels are not kept.</summary>
    public class AudioMixer : Object
    {
        static readonly string[] s_Groups = { "Master", "Music", "Sessions_Music", "Speech", "SFX" };
        AudioMixerGroup[] m_Groups;
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            m_Groups ??= s_Groups.Select(n => new AudioMixerGroup { name = n }).ToArray();
            return m_Groups.Where(g => g.name.IndexOf(subPath ?? "", StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }
        /// <summary>
        /// Any name gives a new snapshot here, unlike Unity, which returns null when the mixer has
        /// no snapshot of that name.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name };
        /// <summary>
        /// Every name succeeds here; Unity returns false when no exposed parameter has that name.
        /// </summary>
        public bool SetFloat(string name, float value) => true;
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    public class VideoClip : Object { public double length = 5.0; }

    /// <summary>Plays a placeholder video: any clip or address lasts VideoClip's placeholder length on the frame clock.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event EventHandler prepareCompleted, started, loopPointReached;
        /// <summary>Raised after a seek, and for each frame once sendFrameReadyEvents is set; src never seeks (sets time or
        /// frame) nor sets it, so nothing raises them.</summary>
        public event EventHandler seekCompleted { add { } remove { } }
        public event FrameReadyEventHandler frameReady { add { } remove { } }
        public event ErrorEventHandler errorReceived;

        public VideoSource source;
        public VideoAudioOutputMode audioOutputMode;
        public VideoClip clip;
        public string url;
        public bool playOnAwake = true;
        public bool isLooping;
        bool m_Prepared, m_Playing, m_StartedRaised;
        double m_Time;

        public bool isPlaying => m_Playing;
        public double length => clip != null ? clip.length : new VideoClip().length;
        public double time => m_Time;

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        /// <summary>
        /// Preparing finishes at once here and prepareCompleted is raised inside the call, whereas
        /// Unity prepares in the background and raises it later.
        /// </summary>
        public void Prepare()
        {
            if (source == VideoSource.Url && string.IsNullOrEmpty(url)) { Player.Guard(() => errorReceived?.Invoke(this, "No URL")); return; }
            Hook();
            m_Prepared = true;
            Player.Guard(() => prepareCompleted?.Invoke(this));
        }
        public void Play()
        {
            if (!m_Prepared) Prepare();
            Hook();
            m_Playing = true;
            if (!m_StartedRaised) { m_StartedRaised = true; Player.Guard(() => started?.Invoke(this)); }
        }
        public void Pause() => m_Playing = false;
        public void Stop() { m_Playing = false; m_Time = 0; m_StartedRaised = false; }

        void Hook() { if (!Player.FrameHooks.Contains(Tick)) Player.FrameHooks.Add(Tick); }
        void Tick()
        {
            if (m_Destroyed) { Player.FrameHooks.Remove(Tick); return; }
            if (!m_Playing || !isActiveAndEnabled) return;
            m_Time += Time.unscaledDeltaTime;
            if (m_Time < length) return;
            if (isLooping) m_Time = 0; else { m_Playing = false; m_Time = length; }
            Player.Guard(() => loopPointReached?.Invoke(this));
        }
    }
}
