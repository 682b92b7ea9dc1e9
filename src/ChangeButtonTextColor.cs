/*
 * Styles a button's background Image and its child "Text" (legacy Text or TextMeshPro) and "Icon"
 * for normal, hovered and disabled states. Start and ResetColors resolve colour types and alphas
 * from parallel per-skin arrays, indexed by the build index, into cached Colors and font styles,
 * and then apply the normal or disabled look. Pointer events switch between hover and normal while
 * the button is interactable. Update forces the disabled look every frame while the button is not
 * interactable and restores normal once it becomes interactable again, and disabling or destroying
 * the component also restores normal.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

public class ChangeButtonTextColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public ColourBank.ColourType[] bgNormalColorType = new ColourBank.ColourType[] { ColourBank.ColourType.White };
	public float[] bgNormalAlpha = new float[] { 1.0f };

	public ColourBank.ColourType[] bgHoverColorType = new ColourBank.ColourType[1];
	public float[] bgHoverAlpha = new float[] { 1.0f };

	public ColourBank.ColourType[] bgDisabledColorType = new ColourBank.ColourType[] { ColourBank.ColourType.White };
	public float[] bgDisabledAlpha = new float[] { 0.25f };

	public ColourBank.ColourType[] fgNormalColorType = new ColourBank.ColourType[1];
	public float[] fgNormalAlpha = new float[] { 1.0f };
	public FontStyle[] fgNormalFontStyles = new FontStyle[1];

	public ColourBank.ColourType[] fgHoverColorType = new ColourBank.ColourType[] { ColourBank.ColourType.White };
	public float[] fgHoverAlpha = new float[] { 1.0f };
	public FontStyle[] fgHoverFontStyles = new FontStyle[1];

	public ColourBank.ColourType[] fgDisabledColorType = new ColourBank.ColourType[1];
	public float[] fgDisabledAlpha = new float[] { 0.25f };
	public FontStyle[] fgDisabledFontStyles = new FontStyle[1];

	private Text text;
	private TextMeshProUGUI textMP;
	private Image icon;
	private Image buttonImage;

	public Sprite bgHoverImage;

	private Sprite bgNormalImage;

	private bool prevDisabled;

    /// <summary>
    /// Indexed by currentSkinIndex in SetToNormal; true tints the icon with the hover background
    /// colour instead of the normal foreground colour.
    /// </summary>
    public bool[] iconFollowHighlightWhenNormal = new bool[5];

    /// <summary>
    /// Read only in SetToDisabled, where every entry whose build matches overrides the icon colour
    /// at full alpha, so the last matching entry wins.
    /// </summary>
    public ColorTypeMapper[] forceDisabledIconColours;

    /// <summary>
    /// Per-skin icon alpha, used in SetToNormal only when the icon does not follow the highlight.
    /// </summary>
    public float[] iconNormalAlpha = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f};

	private Color bgNormalColor;
	private Color bgHoverColor;
	private Color bgDisabledColor;

	private Color fgNormalColor;
	private Color fgHoverColor;
	private Color fgDisabledColor;

	private FontStyle fgNormalFontStyle;
	private FontStyle fgHoverFontStyle;
	private FontStyle fgDisabledFontStyle;

	/// <summary>
	/// Set when the component is constructed; Start and ResetColors reset it to 0 when it is not
	/// below the length of bgNormalColorType.
	/// </summary>
	private int currentSkinIndex = SolriVioUtility.GetBuildIndex();

	private Button button;
    public void Start () {
		button = GetComponent<Button> ();

		Transform textComp = transform.Find ("Text");

		if(textComp != null) {
			text = textComp.GetComponent<Text>();
			textMP = textComp.GetComponent<TextMeshProUGUI>();
		}

		Transform imageComp = transform.Find ("Icon");

		if(imageComp != null) {
			icon = imageComp.GetComponent<Image>();
		}

		// An empty array would make the skin index in SetToNormal throw, so it is refilled with
		// five false entries.
		if (iconFollowHighlightWhenNormal.Length == 0) {
			iconFollowHighlightWhenNormal = new bool[5];
		}
		
		buttonImage = GetComponent<Image> ();

		if(buttonImage != null) {
			// Kept so the original sprite can be put back after hover when a hover sprite is
			// assigned.
			bgNormalImage = buttonImage.sprite;
		}

		if (bgNormalColorType.Length != 0) {
			// Only the length of bgNormalColorType is checked, but every other colour and alpha
			// array is indexed with the same value, so each needs at least that many entries.
			if (currentSkinIndex >= bgNormalColorType.Length) {
				currentSkinIndex = 0;
				Debug.LogWarning ("Skin index out of range, using default: " + gameObject.name);
			}

			bgNormalColor = SolriVioUtility.SetColorFromColorType(bgNormalColorType[currentSkinIndex], bgNormalAlpha[currentSkinIndex]);
			bgHoverColor = SolriVioUtility.SetColorFromColorType(bgHoverColorType[currentSkinIndex], bgHoverAlpha[currentSkinIndex]);
			bgDisabledColor = SolriVioUtility.SetColorFromColorType(bgDisabledColorType[currentSkinIndex], bgDisabledAlpha[currentSkinIndex]);

			fgNormalColor = SolriVioUtility.SetColorFromColorType(fgNormalColorType[currentSkinIndex], fgNormalAlpha[currentSkinIndex]);
			fgHoverColor = SolriVioUtility.SetColorFromColorType(fgHoverColorType[currentSkinIndex], fgHoverAlpha[currentSkinIndex]);
			fgDisabledColor = SolriVioUtility.SetColorFromColorType(fgDisabledColorType[currentSkinIndex], fgDisabledAlpha[currentSkinIndex]);

			// Font style arrays may be shorter than the skin count; an out-of-range index falls
			// back to entry 0.
			try {
				fgNormalFontStyle = fgNormalFontStyles[currentSkinIndex];
			} catch {
				fgNormalFontStyle = fgNormalFontStyles[0];
			}

			try {
				fgHoverFontStyle = fgHoverFontStyles[currentSkinIndex];
			} catch {
				fgHoverFontStyle = fgHoverFontStyles[0];
			}

			try {
				fgDisabledFontStyle = fgDisabledFontStyles[currentSkinIndex];
			} catch {
				fgDisabledFontStyle = fgDisabledFontStyles[0];
			}

			// Chooses the first look from the Button's interactable flag; with no Button on the
			// object the normal look is applied.
			if(button != null && !button.interactable) {
				SetToDisabled();
			} else {
				SetToNormal();
			}
		} else {
			Debug.LogWarning ("Button colors not set!");
		}
	}

	void SetToDisabled() {
		if(text != null) {
			text.color = fgDisabledColor;
			text.fontStyle = fgDisabledFontStyle;
		}
		
		if(textMP != null) {
			textMP.color = fgDisabledColor;
			textMP.fontStyle = (FontStyles)fgDisabledFontStyle;
		}
		
		if(icon != null) {
			icon.color = fgDisabledColor;

            if (forceDisabledIconColours != null){
                foreach (ColorTypeMapper cm in forceDisabledIconColours) {
                    if (BuildID.Is(cm._BuildID)) {
				        icon.color = SolriVioUtility.SetColorFromColorType(cm._ColorType, 1.0f);
			        }
                }
			}
        }

		if(buttonImage != null) {
			buttonImage.color = bgDisabledColor;

			// The sprite is only swapped when a hover sprite exists, so a button without one keeps
			// whatever sprite it has.
			if(bgHoverImage != null) {
				buttonImage.sprite = bgNormalImage;
			}
		}
	}

	void SetToHovered() {
		if(text != null) {
			text.color = fgHoverColor;
			text.fontStyle = fgHoverFontStyle;
		}
		
		if(textMP != null) {
			textMP.color = fgHoverColor;
			textMP.fontStyle = (FontStyles)fgHoverFontStyle;
		}
		
		if(icon != null) {
			icon.color = fgHoverColor;
		}
		
		if(buttonImage != null) {
			buttonImage.color = bgHoverColor;

			if(bgHoverImage != null) {
				buttonImage.sprite = bgHoverImage;
			}
		}
	}

	void SetToNormal() {
		if(text != null) {
			text.color = fgNormalColor;
			text.fontStyle = fgNormalFontStyle;
		}
		
		if(textMP != null) {
			textMP.color = fgNormalColor;
			textMP.fontStyle = (FontStyles)fgNormalFontStyle;
		}
		
		if(icon != null) {
			// The normal icon colour either borrows the hover background or keeps the normal
			// foreground RGB with its own alpha; for example, with iconNormalAlpha[1] set to 0.5,
			// skin 1 draws the icon at half opacity.
			if(iconFollowHighlightWhenNormal[currentSkinIndex]) {
				icon.color = bgHoverColor;
			} else {
				icon.color = new Color(fgNormalColor.r, fgNormalColor.g, fgNormalColor.b, iconNormalAlpha[currentSkinIndex]);
			}
		}
		
		if(buttonImage != null) {
			buttonImage.color = bgNormalColor;

			if(bgHoverImage != null) {
				buttonImage.sprite = bgNormalImage;
			}
		}
	}

	/// <summary>
	/// Recomputes the cached colours for the current skin and reapplies the current state; unlike
	/// Start, every font style here is taken from entry 0.
	/// </summary>
	public void ResetColors() {
		if (bgNormalColorType.Length != 0) {
			if (currentSkinIndex >= bgNormalColorType.Length) {
				currentSkinIndex = 0;
				Debug.LogWarning ("Skin index out of range, using default: " + gameObject.name);
			}

			bgNormalColor = SolriVioUtility.SetColorFromColorType(bgNormalColorType[currentSkinIndex], bgNormalAlpha[currentSkinIndex]);
			bgHoverColor = SolriVioUtility.SetColorFromColorType(bgHoverColorType[currentSkinIndex], bgHoverAlpha[currentSkinIndex]);
			bgDisabledColor = SolriVioUtility.SetColorFromColorType(bgDisabledColorType[currentSkinIndex], bgDisabledAlpha[currentSkinIndex]);

			fgNormalColor = SolriVioUtility.SetColorFromColorType(fgNormalColorType[currentSkinIndex], fgNormalAlpha[currentSkinIndex]);
			fgHoverColor = SolriVioUtility.SetColorFromColorType(fgHoverColorType[currentSkinIndex], fgHoverAlpha[currentSkinIndex]);
			fgDisabledColor = SolriVioUtility.SetColorFromColorType(fgDisabledColorType[currentSkinIndex], fgDisabledAlpha[currentSkinIndex]);

			fgNormalFontStyle = fgNormalFontStyles[0];
			fgHoverFontStyle = fgHoverFontStyles[0];
			fgDisabledFontStyle = fgDisabledFontStyles[0];

			if(button != null && !button.interactable) {
				SetToDisabled();
			} else {
				SetToNormal();
			}
		}
	}

	void Update() {
		// Disabled is reapplied every frame while the button is not interactable, while
		// prevDisabled lets normal be applied only on the first frame after it becomes
		// interactable again, so a hover look set later is not overwritten each frame.
		if(button != null && !button.interactable) {
			SetToDisabled();
		} else if (prevDisabled) {
			SetToNormal();
		}
		if(button != null) {
			prevDisabled = !button.interactable;
		}
	}

	public void OnPointerEnter(PointerEventData eventData) {
		// Enter and exit are ignored while the button is not interactable, which leaves the
		// disabled look from Update in place.
		if(button == null || button.interactable) {
			SetToHovered();
		}
	}
	
	public void OnPointerExit(PointerEventData eventData) {
		if(button == null || button.interactable) {
			SetToNormal();
		}
	}
	
	/// <summary>
	/// Leaves the elements in their normal look when the component goes away, so a hover or
	/// disabled look does not stay on them.
	/// </summary>
	void OnDestroy() {
		SetToNormal();
	}
	
	void OnDisable() {
		SetToNormal();
	}
}
