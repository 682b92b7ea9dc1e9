/*
 * Shows news feed messages one at a time, with a counter, a date, an unread marker and clickable
 * links. GetNewsFeedContentOnOpen starts a fetch through MCP.newsFeedManager, which reports back
 * through success and failure callbacks; failures retry while the reported count is below 3.
 * Paging fades the text out, swaps the message and fades it back in. Update drives both the alpha
 * animation and the per-frame link hit-testing. Each newly shown unread item is reported as
 * viewed. Start must run before Update, because Update uses the raycaster and pointer data that
 * Start sets up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NewsFeed : MonoBehaviour
{
	public class FeedInfoContainer
	{
		public List<FeedInfo> feedInfoList;
	}

	public class FeedInfo
	{
		public string messageGUID;

		public string messageType;

		public string dateAdded;

		public string messageHeading;

		public string message;

		/// <summary>
		/// 0 marks an unread item; UpdateFeedItemViewedSuccess sets it to 1 locally after the
		/// server call succeeds.
		/// </summary>
		public int viewed;
	}

	private GraphicRaycaster raycaster;

	private PointerEventData pointerEventData;

	private EventSystem eventSystem;

	public TextMeshProUGUI outputText;

	public TextMeshProUGUI counterText;

	public Transform unreadIcon;

	public Transform prevCounterButton;

	public Transform nextCounterButton;

	public TextMeshProUGUI dateText;

	public Transform waitingPopup;

	private List<RaycastResult> results = new List<RaycastResult>();

	/// <summary>
	/// Null before the first successful load and after CloseNewsFeed, which makes the paging
	/// methods ignore clicks.
	/// </summary>
	private List<FeedInfo> currentFeedInfo;

	private int currentFeedInfoIndex;

	private Vector2 selectPointerPos = new Vector2(8f, 0f);

	private Texture2D buttonTex;

	/// <summary>
	/// Direction of the alpha animation in Update: true raises alpha toward 1, false lowers it
	/// toward 0.
	/// </summary>
	private bool fadeIn = true;

	private void Start()
	{
		buttonTex = Resources.Load<Texture2D>("Cursor/zingcursor_hand");
		// The parent must carry a GraphicRaycaster and an EventSystem, or Update fails on its
		// first raycast.
		raycaster = base.transform.parent.GetComponent<GraphicRaycaster>();
		eventSystem = base.transform.parent.GetComponent<EventSystem>();
		pointerEventData = new PointerEventData(eventSystem);
	}

	public void GetNewsFeedContentOnOpen()
	{
		if (MCP.userInfo != null)
		{
			waitingPopup.gameObject.SetActive(value: true);
			StartCoroutine(MCP.newsFeedManager.GetNewsFeedData(GetNewsFeedDataSuccess, GetNewsFeedDataFailed, 0));
		}
	}

	private void OnDestroy()
	{
		if (MCP.newsFeedManager != null)
		{
			MCP.newsFeedManager.isOn = false;
		}
	}

	private void Update()
	{
		Vector3 vector = new Vector3(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y, 0f);
		RaycastHit2D raycastHit2D = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), base.transform.forward * -1f, 1000f);
		pointerEventData.position = Input.mousePosition;
		results.Clear();
		// Link handling runs only when the pointer is over some UI element of this canvas.
		raycaster.Raycast(pointerEventData, results);
		if (results.Count > 0)
		{
			_ = results[0].gameObject.name;
			// Returns -1 when no link lies under the pointer. In that case the default cursor is
			// restored; otherwise the hand cursor shows and a left click opens the link.
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(outputText, Input.mousePosition, Camera.main);
			if (linkIndex != -1)
			{
				Cursor.SetCursor(buttonTex, selectPointerPos, CursorMode.Auto);
				if (Input.GetMouseButtonDown(0))
				{
					string linkID = outputText.textInfo.linkInfo[linkIndex].GetLinkID();
					Debug.Log(linkIndex + "  " + linkID);
					ProcessLink(linkID);
				}
			}
			else if (linkIndex < 0)
			{
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
		}
		Color outputTextColor = outputText.color;
		Color dateTextColor = dateText.color;
		Color unreadIconColor = unreadIcon.GetComponent<Image>().color;
		Color unreadIconTextColor = unreadIcon.GetComponentInChildren<TextMeshProUGUI>().color;
		// Alpha moves 6 per second, so a full fade takes about 0.17 s. For example, alpha 0.9 plus
		// a 0.02 s step gives 1.02, and the fade stops on the next frame. Only outputText's alpha
		// gates the four elements.
		if (fadeIn && outputTextColor.a < 1f)
		{
			outputText.color = new Color(outputTextColor.r, outputTextColor.g, outputTextColor.b, outputTextColor.a + Time.smoothDeltaTime * 6f);
			dateText.color = new Color(dateTextColor.r, dateTextColor.g, dateTextColor.b, dateTextColor.a + Time.smoothDeltaTime * 6f);
			unreadIcon.GetComponent<Image>().color = new Color(unreadIconColor.r, unreadIconColor.g, unreadIconColor.b, unreadIconColor.a + Time.smoothDeltaTime * 6f);
			unreadIcon.GetComponentInChildren<TextMeshProUGUI>().color = new Color(unreadIconTextColor.r, unreadIconTextColor.g, unreadIconTextColor.b, unreadIconTextColor.a + Time.smoothDeltaTime * 6f);
		}
		// ChangeNewsFeed waits 0.25 s, longer than this fade, before swapping the text.
		if (!fadeIn && outputTextColor.a > 0f)
		{
			outputText.color = new Color(outputTextColor.r, outputTextColor.g, outputTextColor.b, outputTextColor.a - Time.smoothDeltaTime * 6f);
			dateText.color = new Color(dateTextColor.r, dateTextColor.g, dateTextColor.b, dateTextColor.a - Time.smoothDeltaTime * 6f);
			unreadIcon.GetComponent<Image>().color = new Color(unreadIconColor.r, unreadIconColor.g, unreadIconColor.b, unreadIconColor.a - Time.smoothDeltaTime * 6f);
			unreadIcon.GetComponentInChildren<TextMeshProUGUI>().color = new Color(unreadIconTextColor.r, unreadIconTextColor.g, unreadIconTextColor.b, unreadIconTextColor.a - Time.smoothDeltaTime * 6f);
		}
	}

	public void CloseNewsFeed()
	{
		currentFeedInfo = null;
		MCP.newsFeedManager.ToggleNewsFeed();
	}

	private void GetNewsFeedDataSuccess(FeedInfoContainer newsFeedData, int number)
	{
		if (waitingPopup.gameObject.activeInHierarchy)
		{
			waitingPopup.gameObject.SetActive(value: false);
		}
		currentFeedInfo = newsFeedData.feedInfoList;
		outputText.text = string.Empty;
		prevCounterButton.gameObject.SetActive(value: false);
		nextCounterButton.gameObject.SetActive(value: false);
		counterText.text = string.Empty;
		dateText.text = string.Empty;
		// An empty feed leaves the panel blank, with no counter or arrows.
		if (currentFeedInfo.Count == 0)
		{
			return;
		}
		// This sets currentFeedInfoIndex to 0, so the viewed check below refers to the first item.
		AddMessageToNewsFeed(0);
		// An empty feed returns above, so the list is non-empty when this check runs.
		if (MCP.userInfo != null && currentFeedInfo[currentFeedInfoIndex].viewed == 0)
		{
			StartCoroutine(MCP.newsFeedManager.UpdateFeedItemViewed(UpdateFeedItemViewedSuccess, UpdateFeedItemViewedFailed, currentFeedInfo[currentFeedInfoIndex].messageGUID, 0));
		}
	}

	/// <summary>
	/// The manager supplies the retry count, which is passed back unchanged. From 3 on, the fetch
	/// stops and the error text is shown.
	/// </summary>
	private void GetNewsFeedDataFailed(int _retryNumber, Action<FeedInfoContainer, int> success)
	{
		if (_retryNumber < 3)
		{
			MCP.Log("Error in getting newsfeed data - retrying", 1);
			waitingPopup.gameObject.SetActive(value: true);
			StartCoroutine(MCP.newsFeedManager.GetNewsFeedData(success, GetNewsFeedDataFailed, _retryNumber));
		}
		else
		{
			outputText.text = "<color=red>Error in getting News Feed Data</color>";
			waitingPopup.gameObject.SetActive(value: false);
		}
	}

	private void UpdateFeedItemViewedSuccess()
	{
		currentFeedInfo[currentFeedInfoIndex].viewed = 1;
	}

	/// <summary>
	/// After 3 attempts the method gives up silently. The item keeps viewed 0, so showing it again
	/// triggers a new report.
	/// </summary>
	private void UpdateFeedItemViewedFailed(int _retryNumber, string messageGUID, Action success)
	{
		if (_retryNumber < 3)
		{
			MCP.Log("Error in getting updating view data - retrying", 1);
			StartCoroutine(MCP.newsFeedManager.UpdateFeedItemViewed(success, UpdateFeedItemViewedFailed, messageGUID, _retryNumber));
		}
	}

	private void AddMessageToNewsFeed(int index, bool reverse = false)
	{
		// Must be set first, because the counter, unread icon and date helpers all read it.
		currentFeedInfoIndex = index;
		UpdateCounterText();
		UpdateUnreadIcon();
		// DateTime.Parse throws FormatException on an unparsable dateAdded.
		UpdateDateText(DateTime.Parse(currentFeedInfo[currentFeedInfoIndex].dateAdded));
		string text = currentFeedInfo[currentFeedInfoIndex].message;
		outputText.textInfo.linkInfo = new TMP_LinkInfo[1];
		text = TMPLinksManager.SearchAndProcessLinks(text, "#0000ff");
		// Turns literal backslash-n and backslash-r sequences from the message into real line
		// breaks.
		text = text.Replace("\\n", "\n");
		text = text.Replace("\\r", "\r");
		outputText.text = text;
	}

	public void MoveBackNewsFeed()
	{
		// Ignored while the text is faded or fading, so paging cannot start mid-transition.
		if (outputText.color.a >= 1f && currentFeedInfo != null)
		{
			StartCoroutine(ChangeNewsFeed(reverse: true));
		}
	}

	public void MoveOnNewsFeed()
	{
		if (outputText.color.a >= 1f && currentFeedInfo != null)
		{
			StartCoroutine(ChangeNewsFeed(reverse: false));
		}
	}

	/// <summary>
	/// The new index stays in range only because UpdateCounterText hides the previous arrow at the
	/// first item and the next arrow at the last. Buttons stay disabled until the swap is done.
	/// </summary>
	private IEnumerator ChangeNewsFeed(bool reverse)
	{
		yield return null;
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
		fadeIn = false;
		prevCounterButton.GetComponent<Button>().interactable = false;
		nextCounterButton.GetComponent<Button>().interactable = false;
		yield return new WaitForSeconds(0.25f);
		AddMessageToNewsFeed(reverse ? (currentFeedInfoIndex - 1) : (currentFeedInfoIndex + 1), reverse);
		prevCounterButton.GetComponent<Button>().interactable = true;
		nextCounterButton.GetComponent<Button>().interactable = true;
		fadeIn = true;
		if (MCP.userInfo != null && currentFeedInfo[currentFeedInfoIndex].viewed == 0)
		{
			StartCoroutine(MCP.newsFeedManager.UpdateFeedItemViewed(UpdateFeedItemViewedSuccess, UpdateFeedItemViewedFailed, currentFeedInfo[currentFeedInfoIndex].messageGUID, 0));
		}
	}

	private void UpdateUnreadIcon()
	{
		if (currentFeedInfo[currentFeedInfoIndex].viewed == 0)
		{
			unreadIcon.gameObject.SetActive(value: true);
		}
		else
		{
			unreadIcon.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// With 3 items and index 2, prev shows, next hides and the counter reads "3/3". A single item
	/// hides both arrows and reads "1/1".
	/// </summary>
	private void UpdateCounterText()
	{
		if (currentFeedInfoIndex == 0)
		{
			prevCounterButton.gameObject.SetActive(value: false);
			nextCounterButton.gameObject.SetActive(currentFeedInfo.Count > 1);
		}
		else if (currentFeedInfoIndex == currentFeedInfo.Count - 1)
		{
			prevCounterButton.gameObject.SetActive(value: true);
			nextCounterButton.gameObject.SetActive(value: false);
		}
		else
		{
			prevCounterButton.gameObject.SetActive(value: true);
			nextCounterButton.gameObject.SetActive(value: true);
		}
		counterText.text = (currentFeedInfoIndex + 1) + "/" + currentFeedInfo.Count;
	}

	private void UpdateDateText(DateTime date)
	{
		// Two-digit day, abbreviated month name from the current culture, and four-digit year.
		dateText.text = date.ToString("dd MMM yyyy");
	}

	/// <summary>
	/// Resolves the link ID through TMPLinksManager. Two reserved values open the games app or load
	/// GoalsScreen; any other value is opened as a URL.
	/// </summary>
	private void ProcessLink(string id)
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
		string linkWithGUID = TMPLinksManager.GetLinkWithGUID(id);
		Debug.Log(linkWithGUID);
		if (linkWithGUID == "GAMES_APP")
		{
			OpenAppUtility.OpenGamesApp();
		}
		else if (linkWithGUID == "GOALS_PAGE")
		{
			StartCoroutine(SolriVioUtility.LoadMenu("GoalsScreen", false, false, true, false, ""));
		}
		else
		{
			Application.OpenURL(linkWithGUID);
		}
	}
}
