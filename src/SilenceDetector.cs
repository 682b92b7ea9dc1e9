using UnityEngine;

public class SilenceDetector : MonoBehaviour
{
    // Declare public variables
    [SerializeField]
    public bool silence;
    public float avg;

    // Set limits for silence detection
    public float silenceThreshold = 0.0125f;
    public int consecutiveSamplesLimit = 11025;
    // Store number of samples below threshold
    private int consecutiveSamples;

    // Called with the data of the audio stream
    public void OnAudioFilterRead(float[] data, int channels)
    {
        // Iterate through sound data and measure samples below threshold
        for (int i = 0; i < data.Length; i++)
        {
            // Interleaved channels are counted as separate samples, so the limit spans fewer
            // frames with more channels; at 44100 Hz mono 11025 is about a quarter second.
            if (Mathf.Abs(data[i]) < silenceThreshold) consecutiveSamples++;
            else consecutiveSamples = 0;
        }

        // Check if there have not been enough samples to represent sound
        silence = consecutiveSamples > consecutiveSamplesLimit;
    }
}
