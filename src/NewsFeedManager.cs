using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// On the "MCP" object: opens and closes the news feed on the home screen's main canvas, and
/// fetches its items and marks them viewed on the server.
/// </summary>
public class NewsFeedManager : MonoBehaviour
{
	public bool isOn;

	private GameObject newsFeed;

	/// <summary>
	/// Opens the feed on the home screen's main canvas and loads its items, or closes the open one.
	/// </summary>
	public void ToggleNewsFeed()
	{
		if (isOn)
		{
			// The feed's OnDestroy clears isOn.
			Destroy(newsFeed);
			return;
		}

		newsFeed = Instantiate(Resources.Load<GameObject>("Prefabs/NewsFeed"), FindObjectOfType<HomeScreen>().mainCanvas.transform);
		newsFeed.name = "NewsFeed";
		isOn = true;
		newsFeed.GetComponent<NewsFeed>().GetNewsFeedContentOnOpen();
	}

	/// <summary>
	/// The items come newest first; success is also given how many are still unread.
	/// </summary>
	public IEnumerator GetNewsFeedData(Action<NewsFeed.FeedInfoContainer, int> callbackSuccess, Action<int, Action<NewsFeed.FeedInfoContainer, int>> callbackFailed, int _retryNumber)
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> form = MCP.GetOblavanMultipartFormSection();

		using (UnityWebRequest request = UnityWebRequest.Post(MCP.serverURL + "NewsFeed/GetNewsFeedData.php", form))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = DateTime.Now.Subtract(startTime);
			NewsFeed.FeedInfoContainer container = null;
			if (string.IsNullOrEmpty(request.error) && request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				try
				{
					container = JsonMapper.ToObject<NewsFeed.FeedInfoContainer>(request.downloadHandler.text);
				}
				catch (Exception e)
				{
					MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.EXCEPTION, request, timeTaken, e);
				}
			}

			if (container != null && container.feedInfoList != null)
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				callbackSuccess?.Invoke(container, container.feedInfoList.FindAll(item => item.viewed == 0).Count);
			}
			else
			{
				MCP.LogAfterNetworkCortexRequest(string.IsNullOrEmpty(request.error) ? MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE : MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber, callbackSuccess);
			}
		}
	}

	public IEnumerator UpdateFeedItemViewed(Action callbackSuccess, Action<int, string, Action> callbackFailed, string messageGUID, int _retryNumber)
	{
		DateTime startTime = DateTime.Now;
		List<IMultipartFormSection> form = MCP.GetOblavanMultipartFormSection();
		form.Add(new MultipartFormDataSection("messageGUID", messageGUID));

		using (UnityWebRequest request = UnityWebRequest.Post(MCP.serverURL + "NewsFeed/UpdateFeedItemViewed.php", form))
		{
			yield return request.SendWebRequest();

			TimeSpan timeTaken = DateTime.Now.Subtract(startTime);
			if (string.IsNullOrEmpty(request.error) && request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
			{
				MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, timeTaken);
				callbackSuccess?.Invoke();
			}
			else
			{
				MCP.LogAfterNetworkCortexRequest(string.IsNullOrEmpty(request.error) ? MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE : MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, timeTaken);
				callbackFailed?.Invoke(++_retryNumber, messageGUID, callbackSuccess);
			}
		}
	}
}
