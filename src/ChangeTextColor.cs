/*
 * At Start, sets the colour of a legacy Text and/or a TextMeshProUGUI on this object to colorType
 * at the given alpha, and skips whichever one is absent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

public class ChangeTextColor : MonoBehaviour {
	public ColourBank.ColourType colorType;
	public float alpha = 1.0f;

	private Text text;
	private TextMeshProUGUI textTMP;
	private Color color;
	// Use this for initialization
	void Start () {
		text = GetComponent<Text> ();
		textTMP = GetComponent<TextMeshProUGUI> ();

		color = SolriVioUtility.SetColorFromColorType (colorType, alpha);

		if (text != null) {
			text.color = color;
		}

		if (textTMP != null) {
			textTMP.color = color;
		}
	}
}
