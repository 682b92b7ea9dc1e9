/*
 * Once, at Start, tints this object's Image with the first colorMap entry whose build ID matches,
 * using that entry's own alpha; with no match the Image becomes opaque white.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

public class ChangeImageColorForBuild : MonoBehaviour {
	public ColorTypeMapper[] colorMap;

	private Image image;
	
	private Color color = Color.white;
	private float alpha = 1.0f;
	
	// Use this for initialization
	void Start () {
		image = GetComponent<Image> ();

		for (int i = 0; i < colorMap.Length; ++i) {
			if (BuildID.Is(colorMap[i]._BuildID)) {
				color = SolriVioUtility.SetColorFromColorType(colorMap[i]._ColorType, 1.0f);
				alpha = colorMap[i]._alpha;
				break;
			}
		}

		if (image != null) {
			image.color = new Color(color.r, color.g, color.b, alpha);
		}
	}
}
