/*
 * Styles a button's background Image and its child "Text" and "Icon" for normal, hover and
 * disabled states, using colours and font styles set directly on the component rather than
 * resolved from colour types. The hover flag, set on pointer enter and cleared on exit, keeps
 * Update from overwriting the hover look. Otherwise Update reapplies the disabled or normal look
 * every frame, depending on whether the button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

public class ChangeButtonTextColorManual : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public Color bgNormalColor = Color.white;
	public Color bgHoverColor = Color.white;
	public Color bgDisabledColor = Color.white;
	
	public Color fgNormalColor = Color.white;
	public Color fgHoverColor = Color.white;
	public Color fgDisabledColor = Color.white;

	public FontStyle fgNormalFontStyle;
	public FontStyle fgHoverFontStyle;
	public FontStyle fgDisabledFontStyle;
	
	private Text text;
	private TextMeshProUGUI textMP;
	private Image icon;
	private Image buttonImage;
	
	/// <summary>
	/// Set only when the pointer enters while the button is interactable, and cleared by any exit;
	/// while it is true, Update leaves the hover look alone.
	/// </summary>
	public bool hover;
	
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
		
		buttonImage = GetComponent<Image> ();
		
		if(button != null && !button.interactable) {
			SetToDisabled();
		} else {
			SetToNormal();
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
		}
		
		if(buttonImage != null) {
			buttonImage.color = bgDisabledColor;
		}
	}
	
	void SetToHover() {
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
			icon.color = fgNormalColor;
		}
		
		if(buttonImage != null) {
			buttonImage.color = bgNormalColor;
		}
	}
	
	void Update() {
		// A look is reapplied every frame in either state; with no Button on the object neither
		// branch runs, so the colours change only on pointer events.
		if(button != null && !button.interactable) {
			SetToDisabled();
		}

		if(button != null && button.interactable && !hover) {
			SetToNormal();
		}
	}
	
	public void OnPointerEnter(PointerEventData eventData) {
		if(button == null || button.interactable) {
			hover = true;
			SetToHover();
		}
	}
	
	public void OnPointerExit(PointerEventData eventData) {
		// Cleared even while the button is disabled, so hover cannot stay true after the pointer
		// leaves a button that became disabled under it.
		hover = false;
		if(button == null || button.interactable) {
			SetToNormal();
		}
	}
	
	void OnDestroy() {
		SetToNormal();
	}
	
	void OnDisable() {
		SetToNormal();
	}
}
