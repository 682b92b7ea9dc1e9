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

	/// <summary>
	/// The close button: removes the popup, whichever caller showed it. A HomeScreen that kept it
	/// then holds a destroyed object, as after its own CloseForceInsightPopup.
	/// </summary>
	public void ClosePopup()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// The insight button: closes the popup and opens the insight as the dashboard opens it.
	/// </summary>
	public void OpenInsight()
	{
		ClosePopup();
		FindObjectOfType<HomeScreen>().OpenInsight();
	}
}
