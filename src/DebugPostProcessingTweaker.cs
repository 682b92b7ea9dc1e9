using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Debug buttons for comparing how the Personalisation scene looks with and without each effect.
/// </summary>
public class DebugPostProcessingTweaker : MonoBehaviour
{
    /// <summary>
    /// Toggle the effect on and off for all environments within Personalisation scene
    /// </summary>
    public void ToggleDepthOfField()
    {
        // play button click
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);

        // Each environment must have a child named "PostFX" with a PostProcessVolume; environments
        // whose profile lacks the effect are skipped.
        foreach (Transform environment in this.GetComponent<PersonalisationManager>().environmentsCollection)
        {
            if (environment.Find("PostFX").GetComponent<PostProcessVolume>().profile.TryGetSettings(out DepthOfField depthOfField))
            {
                // Flips each profile on its own, so environments that started out differently stay
                // out of step.
                depthOfField.active = !depthOfField.active;
            }
        }
    }

    /// <summary>
    /// Toggle the effect on and off for all environments within Personalisation scene
    /// </summary>
    public void ToggleColourGrading()
    {
        // play button click
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);

        foreach (Transform environment in this.GetComponent<PersonalisationManager>().environmentsCollection)
        {
            if (environment.Find("PostFX").GetComponent<PostProcessVolume>().profile.TryGetSettings(out ColorGrading colourGrading))
            {
                colourGrading.active = !colourGrading.active;
            }
        }
    }

}
