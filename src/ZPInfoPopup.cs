using UnityEngine;

/// <summary>
/// The popup that explains experience points; its close button removes it.
/// </summary>
public class ZPInfoPopup : MonoBehaviour
{
	public static void DisplayXPInfoPopup(Transform canvasTransform)
	{
		GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/ZPInfoPopup"), canvasTransform);
		popup.name = "ZPInfoPopup";
		popup.transform.SetAsLastSibling();
		popup.transform.Find("Background/CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => Destroy(popup));
		popup.SetActive(true);
	}
}
