/*
 * Copies the colour of a UI element on another transform onto this object's Image or
 * TextMeshProUGUI every frame, or, in the button mode, copies only the alpha that a Button's
 * colour block gives for its current interactable state. Start caches every component that any
 * mode could need from both objects, and Update then picks one pairing by mimicType, so changing
 * mimicType at runtime works without re-running Start. When a pairing's components are missing,
 * that frame logs an error instead of copying, and the error repeats on every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MimicTransformColor : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Start runs, because Start calls GetComponent on it directly.
    /// </summary>
    public Transform transformToMimic;
    [System.Serializable]
    public enum MimicType
    {
        ImageForImage,
        TextForImage,
        ImageForText,
        TextForText,
        ButtonDisabledAlpha
    }
    /// <summary>
    /// Selects which cached source and target Update pairs: the first word of each name is the
    /// source on transformToMimic and the last word is the target on this object.
    /// </summary>
    public MimicType mimicType;
    /// <summary>
    /// When set, the copied colour keeps the source's RGB but gets alpha 1, so a source at alpha
    /// 0.5 still yields a fully opaque target; the ButtonDisabledAlpha mode ignores it.
    /// </summary>
    public bool forceFullAlpha;

    private Image image;
    private Image mimicImage;
    private TextMeshProUGUI tmp;
    private TextMeshProUGUI mimicTmp;
    private Button mimicButton;

    // Start is called before the first frame update
    void Start()
    {
        // Both objects are queried for both component types; missing ones stay null and are only
        // reported once Update runs a mode that needs them.
        image = GetComponent<Image>();
        mimicImage = transformToMimic.GetComponent<Image>();
        tmp = GetComponent<TextMeshProUGUI>();
        mimicTmp = transformToMimic.GetComponent<TextMeshProUGUI>();
        mimicButton = transformToMimic.GetComponent<Button>();
    }

    // Update is called once per frame
    void Update()
    {
        switch (mimicType)
        {
            case MimicType.ImageForImage:
            if (mimicImage != null && image != null)
            {
                // The comparison skips the assignment when the colours already match.
                if (mimicImage.color != image.color)
                {
                    image.color = mimicImage.color;
                    if (forceFullAlpha)
                    {
                        image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
                    }
                }
            }
            else
            {
                Debug.LogError("MimicTransformColor: One of the components is null");
            }
            break;

            case MimicType.TextForImage:
            if (mimicTmp != null && image != null)
            {
                if (mimicTmp.color != image.color)
                {
                    image.color = mimicTmp.color;
                    if (forceFullAlpha)
                    {
                        image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
                    }
                }
            }
            else
            {
                Debug.LogError("MimicTransformColor: One of the components is null");
            }
            break;

            case MimicType.ImageForText:
            if (mimicImage != null && tmp != null)
            {
                if (mimicImage.color != tmp.color)
                {
                    tmp.color = mimicImage.color;
                    if (forceFullAlpha)
                    {
                        tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, 1);
                    }
                }
            }
            else
            {
                Debug.LogError("MimicTransformColor: One of the components is null");
            }
            break;

            case MimicType.TextForText:
            if (mimicTmp != null && tmp != null)
            {
                if (mimicTmp.color != tmp.color)
                {
                    tmp.color = mimicTmp.color;
                    if (forceFullAlpha)
                    {
                        tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, 1);
                    }
                }
            }
            else
            {
                Debug.LogError("MimicTransformColor: One of the components is null");
            }
            break;

            case MimicType.ButtonDisabledAlpha:
            // Either target alone is enough here, and each one is updated only if it is present.
            if (mimicButton != null && (tmp != null || image != null))
            {
                // A disabled button drives the alpha from disabledColor and an enabled one from
                // normalColor, while the target keeps its own RGB; for example, a white label
                // under a disabledColor alpha of 0.5 becomes white at half opacity.
                if (!mimicButton.interactable)
                {
                    if (tmp != null && mimicButton.colors.disabledColor.a != tmp.color.a)
                    {
                        tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, mimicButton.colors.disabledColor.a);
                    }

                    if (image != null && mimicButton.colors.disabledColor.a != image.color.a)
                    {
                        image.color = new Color(image.color.r, image.color.g, image.color.b, mimicButton.colors.disabledColor.a);
                    }
                }
                else
                {
                    if (tmp != null && mimicButton.colors.normalColor.a != tmp.color.a)
                    {
                        tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, mimicButton.colors.normalColor.a);
                    }

                    if (image != null && mimicButton.colors.normalColor.a != image.color.a)
                    {
                        image.color = new Color(image.color.r, image.color.g, image.color.b, mimicButton.colors.normalColor.a);
                    }
                }
            }
            else
            {
                Debug.LogError("MimicTransformColor: One of the components is null");
            }
            break;
        }
    }
}
