/*
 * Loads named lists of audio resource paths and plays them one after another through SoundManager,
 * leaving half a second of silence between clips. Playback is driven by repeated Update calls,
 * which do nothing until Play has succeeded and stop once every clip has finished.
 * AudioInstructionSequences looks up sequences by key, and Unload releases clip data so that the
 * next Play loads the clips again.
 */
using UnityEngine;

[System.Serializable]
public class CameraPosition {
    public Transform transform;
    public float fov;
}

public class AudioInstructionSequence {
    public string key;
    public string[] seq;
    public bool loaded;
    public int currentClip;
    public bool isPlaying;

    bool clipPlaying; // when a clip is playing it will set this, when a clip is done it will set this to false
    bool silence;
    float silenceTimer;

    public AudioClip[] clips;

    /// <summary>
    /// Resolves each seq entry under Audio/Activities; a single missing clip leaves loaded false,
    /// but the clips that did load stay in the array. An empty seq returns false without touching
    /// loaded.
    /// </summary>
    public bool Load() {
        if (loaded) return true;
        if (seq.Length == 0) return false;

        if (clips == null)
            clips = new AudioClip[seq.Length];

        loaded = true;
        for (int i = 0; i < seq.Length; i++) {
            string path = "Audio/Activities/" + seq[i];
            Debug.LogWarning("Loading " + path);
            clips[i] = Resources.Load(path) as AudioClip;
            if (clips[i] == null) {
                loaded = false;
                Debug.LogWarning("FAILED to load " + path);
            }
        }

        return loaded;
    }

    public void Unload() {
        Debug.LogWarning("Unloading sequence " + key);
        if (clips == null) return;

        for (int i = 0; i < clips.Length; i++) {
            if (clips[i] != null)
                clips[i].UnloadAudioData();
        }
        // Dropping the array makes the next Load allocate a fresh one sized to seq.
        clips = null;
        loaded = false;
    }

    public void Stop() {
        isPlaying = false;
        clipPlaying = false;
        silence = false;
        currentClip = 0;
    }

    /// <summary>
    /// On success it always restarts from the first clip, even if the sequence was already playing.
    /// </summary>
    public bool Play() {
        if (!loaded) if (!Load()) { 
                Debug.LogWarning("LOAD Failed");
                isPlaying = false; return false;
        }

        isPlaying = true;
        silence = false;
        currentClip = 0;

        return true;
    }

    /// <summary>
    /// Moves through three phases: start the clip, wait for it to end, then wait out the gap and
    /// advance. For example, two clips play as clip 0, a 0.5 s gap, clip 1 and a 0.5 s gap, and the
    /// call after currentClip reaches 2 stops playback.
    /// </summary>
    public void Update() {
        if (!isPlaying) return;
        if (!loaded) return;

        // done
        if (currentClip >= clips.Length)  {
            isPlaying = clipPlaying = false;
            currentClip = 0;
            return;
        }

        if (!silence) {
            if (!clipPlaying) {
                // not currently playing, play sound
                if (!SoundManager.Instance.IsSoundPlaying(clips[currentClip])) {
                    SoundManager.Instance.PlaySound(clips[currentClip], "speech", 1f, 1f);
                    clipPlaying = true;
                }
            } else {
                if (!SoundManager.Instance.IsSoundPlaying(clips[currentClip])) {
                    // done playing
                    clipPlaying = false;
                    silence = true;
                    silenceTimer = Time.time + 0.5f; // add a bit of silence between sequence clips
                }
            }
        } else {
            // The comparison is strict, so the gap lasts slightly longer than 0.5 s.
            if (Time.time > silenceTimer) {
                silence = false;
                currentClip++;
            }
        }
    }
}

public class AudioInstructionSequences {
    public AudioInstructionSequence[] sequences;

    /// <summary>
    /// An exact match returns the stored instance, so its playback state is shared with every
    /// caller. The other paths build a new, unloaded sequence on each call.
    /// </summary>
    public AudioInstructionSequence GetSequence(string _key) {
        int idx = -1;
        for (int i = 0; i < sequences.Length; i++) {
            if (_key == sequences[i].key) {
                idx = i;
                break;
            }
        }

        if (idx >= 0) {
            return sequences[idx];
        }

        // see if there's a mapped sequence from the regex
        // LI_basic_1 => LI1_1 where 1_1 should match in terms of mapping
        //                                   The var           LI1          _  1
        string _exerciseCodeMapping = System.Text.RegularExpressions.Regex.Match(_key, "([a-zA-Z][0-9]+)(_)([0-9]+)").Groups[1].Value;
        // A key with no letter-digits-underscore-digits match yields an empty group, which does
        // not parse, so such a key falls through to the single-clip sequence below.
        int _instructionIndex;
        bool _indexParsed = int.TryParse(System.Text.RegularExpressions.Regex.Match(_key, "([a-zA-Z][0-9]+)(_)([0-9]+)").Groups[3].Value, out _instructionIndex);

        // For a key such as "AB12_3", group 1 is "B12" because the pattern needs only one letter
        // before the digits. Group 3 is "3", so the result is the mapped value for "B12" followed
        // by "_3".
        if (_indexParsed && OblavanSessions.lowImpactExerciseCodeMappingGroupAudioLookupData.codeMappings.ContainsKey(_exerciseCodeMapping)) {
            string mappedGroup = OblavanSessions.lowImpactExerciseCodeMappingGroupAudioLookupData.codeMappings[_exerciseCodeMapping] + "_" + _instructionIndex.ToString();

            // This lookup uses the full key, not the extracted code, and its clip plays before the
            // mapped group.
            if (OblavanSessions.lowImpactExerciseCodeMappingGroupAudioLookupData.addAudioFromLookupToBeginningOfGroup.ContainsKey(_key)) {
                string addAudioToBeginning = OblavanSessions.lowImpactExerciseCodeMappingGroupAudioLookupData.addAudioFromLookupToBeginningOfGroup[_key];
                return new AudioInstructionSequence { key = _key, seq = new string[] { addAudioToBeginning, mappedGroup } };
            } else {
                return new AudioInstructionSequence { key = _key, seq = new string[] { mappedGroup } };
            }
        }

        // if here means the key was not found..
        return new AudioInstructionSequence { key = _key, seq = new string[] { _key } };
    }

    /// <summary>
    /// Only the stored sequences are checked, so this returns false for keys that GetSequence still
    /// resolves through the mapping or the fallback.
    /// </summary>
    public bool Contains(string _key) {
        for (int i = 0; i < sequences.Length; i++) {
            if (_key == sequences[i].key) {
                return true;
            }
        }

        return false;
    }
}
