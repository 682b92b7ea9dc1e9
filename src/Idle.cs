using UnityEngine;

/// <summary>
/// The inactivity log-out timer on the "MCP" object: while a member is logged in it counts down,
/// any key or click starts it again, and when it runs out the member is logged out. The login
/// screen then tells them why.
/// </summary>
public class Idle : MonoBehaviour
{
	/// <summary>
	/// Seconds without input before a logged-in member is logged out.
	/// </summary>
	public float secondsBeforeLogout = 1800f;

	private static bool loggedOutWhileIdle;

	public float SecondsTillLogout { get; private set; }

	void Awake()
	{
		SecondsTillLogout = secondsBeforeLogout;
	}

	void Update()
	{
		// The timer only runs down while a member is logged in; it waits full otherwise.
		if (!MCP.loginSuccess || Input.anyKeyDown)
		{
			SecondsTillLogout = secondsBeforeLogout;
			return;
		}

		SecondsTillLogout -= Time.unscaledDeltaTime;
		if (SecondsTillLogout <= 0)
		{
			SecondsTillLogout = 0;
			loggedOutWhileIdle = true;
			MCP.Log("Idle: no input for " + secondsBeforeLogout + " seconds, logging out");
			SolriVioUtility.Logout();
		}
	}

	/// <summary>
	/// After an inactivity log-out, shows the idle popup once on the first canvas of the login
	/// screen; its close button removes it.
	/// </summary>
	public static void IdlePopup()
	{
		if (!loggedOutWhileIdle)
		{
			return;
		}
		loggedOutWhileIdle = false;

		GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/GUI Elements/IdlePopup"), FindObjectOfType<Canvas>().transform);
		popup.name = "IdlePopup";
		popup.transform.Find("CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => Destroy(popup));
	}
}
