/*
 * Once, at Start, tints the Image on this object with the colour of colorType at the given alpha;
 * without an Image nothing is changed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

public class ChangeImageColor : MonoBehaviour {
	public ColourBank.ColourType colorType;
	public float alpha = 1.0f;

	private Image image;
	private Color color;

	// Use this for initialization
	void Start () {
		image = GetComponent<Image> ();

		color = SolriVioUtility.SetColorFromColorType (colorType, alpha);

		if (image != null) {
			image.color = color;
		}
	}
}
