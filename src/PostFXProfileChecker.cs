/*
 * Turns off depth of field in the post-processing profile of each direct child of a given
 * transform. Each child needs a child named PostFX that carries a PostProcessVolume. One method
 * acts only on iOS builds; the other acts on every build.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostFXProfileChecker : MonoBehaviour
{
    /// <summary>
    /// Will disable the DepthOfField profile ONLY IF ios, extracted into a Function for posterity
    /// </summary>
    public static void PostFXProfileCheck(Transform environments)
    {
        if (BuildID.IsIOSBuild())
        {
            // Enumerating a Transform yields its direct children only.
            foreach (Transform environment in environments)
            {
                if (environment.Find("PostFX").GetComponent<PostProcessVolume>().profile.TryGetSettings(out DepthOfField depthOfField) && depthOfField.active)
                {
                    depthOfField.active = false;
                }
            }
        }
    }

    /// <summary>
    /// Same change as PostFXProfileCheck, without the platform check.
    /// </summary>
    public static void HomeScreenDisableDepthOfFieldForEnvironments(Transform environments)
    {
        foreach (Transform environment in environments)
        {
            if (environment.Find("PostFX").GetComponent<PostProcessVolume>().profile.TryGetSettings(out DepthOfField depthOfField) && depthOfField.active)
            {
                depthOfField.active = false;
            }
        }
    }
}
