using UnityEngine;

/// <summary>
/// Copies the hip's local pose after animation has run each frame, so this object tracks it.
/// </summary>
public class NewAvatarHipTweak : MonoBehaviour
{

    public Transform newAvatarHip;

    // Update is called once per frame
    void LateUpdate ()
    {
        gameObject.transform.localPosition = newAvatarHip.localPosition;
        gameObject.transform.localRotation = newAvatarHip.localRotation;
    }
}
