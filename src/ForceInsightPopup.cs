using UnityEngine;

/// <summary>
/// The popup that tells a member whose order waits on a compulsory insight to take it first.
/// </summary>
public class ForceInsightPopup : MonoBehaviour
{
	/// <summary>
	/// Shows the popup over the canvas and returns it, so the caller can close it.
	/// </summary>
	public static GameObject DisplayForcedInsightPopup(Transform canvasTransform)
	{
		GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/ForceInsightPopup"), canvasTransform);
		popup.name = "ForceInsightPopup";
		popup.transform.SetAsLastSibling();
		popup.SetActive(true);
		return popup;
	}
}
