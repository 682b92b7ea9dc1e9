/*
 * At Start, sets this object's Image to the explicit Color of the first colorMap entry that
 * matches the current build, or to white if none match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;

public class ChangeImageColorForBuildRGB : MonoBehaviour {
	public ColorTypeMapperRGB[] colorMap;
	
	private Image image;
	
	private Color color = Color.white;
	
	// Use this for initialization
	void Start () {
		image = GetComponent<Image> ();
		
		for (int i = 0; i < colorMap.Length; ++i) {
			if (BuildID.Is(colorMap[i]._BuildID)) {
				color = colorMap[i]._Color;
				break;
			}
		}

		if (image != null) {
			image.color = color;
		}
	}
}
