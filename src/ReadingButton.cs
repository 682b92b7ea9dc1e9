/*
 * Drives a button's sprite and label colour every frame from its hover and interactable state,
 * with hover tracked through pointer enter and exit events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ReadingButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Sprite youthImage;
    public Sprite youthHoverImage;
    public ColourBank.ColourType youthColourType;
    public ColourBank.ColourType youthHoverColourType;

    private Color youthColour;
    private Color youthHoverColour;
    
    public float disabledAlpha;
    private bool hover = false;
    private Button button;
    private Image image;
    private TextMeshProUGUI tmp;

    public void OnPointerEnter(PointerEventData eventData)
    {
        hover = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hover = false;
    }
    
    private void Start()
    {
        button = GetComponent<Button>();
        image = GetComponent<Image>();
        // The label must be a child named Text; both colours are resolved once here, and only
        // their RGB values are used later.
        tmp = transform.Find("Text").GetComponent<TextMeshProUGUI>();
        youthColour = SolriVioUtility.SetColorFromColorType(youthColourType, 1f);
        youthHoverColour = SolriVioUtility.SetColorFromColorType(youthHoverColourType, 1f);
    }

    // Update is called once per frame
    void Update()
    {
        // Interactable buttons show the hover sprite and colour while hovered, with label and
        // image alpha forced to 1. Disabled buttons show the normal sprite and colour at
        // disabledAlpha, so a disabledAlpha of 0.4 fades both to 40% whether or not the pointer is
        // over the button.
        if (button.interactable)
        {
            if (hover)
            {
                image.sprite = youthHoverImage;
                tmp.color = new Color(youthHoverColour.r, youthHoverColour.g, youthHoverColour.b, 1);
            }
            else
            {
                image.sprite = youthImage;
                tmp.color = new Color(youthColour.r, youthColour.g, youthColour.b, 1);
            }

            // The image keeps whatever RGB it already has; only its alpha is set.
            image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
        }
        else
        {
            image.sprite = youthImage;
            tmp.color = new Color(youthColour.r, youthColour.g, youthColour.b, disabledAlpha);
            image.color = new Color(image.color.r, image.color.g, image.color.b, disabledAlpha);
        }
    }
}
