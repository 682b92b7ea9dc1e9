/*
 * Each frame shrinks this RectTransform's height by 100 units per second, and once it falls below
 * range.x resets it to range.y, looping.
 */
using UnityEngine;

public class ScrollHeight : MonoBehaviour {
    public Vector2 range;
    private RectTransform thisRectTransform;

	void Start () 
	{
		thisRectTransform = gameObject.GetComponent<RectTransform>();	
	}

	void Update () 
	{
		if (thisRectTransform.sizeDelta.y < range.x)
		{
			thisRectTransform.sizeDelta = new Vector2(thisRectTransform.sizeDelta.x, range.y);
		}
		float height = thisRectTransform.sizeDelta.y - Time.deltaTime * 100;
		thisRectTransform.sizeDelta = new Vector2(thisRectTransform.sizeDelta.x, height);
	}
}
