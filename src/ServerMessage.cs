/*
 * Fetches a server message through MCP and shows it in the "ServerMessagePanel" child. The panel
 * is hidden when the message is empty or every retry has failed.
 */
using UnityEngine;
using TMPro;

public class ServerMessage : MonoBehaviour
{
    TextMeshProUGUI messageText;
    bool init = false;

    /// <summary>
    /// Must be called before either callback runs, because it is what looks up messageText; later
    /// calls reuse the cached lookup.
    /// </summary>
    public void SetServerMessageText()
    {
        if (!init)
        {
            messageText = transform.Find("ServerMessagePanel").Find("Server Message").GetComponent<TextMeshProUGUI>();
            init = true;
        }

        StartCoroutine(MCP.GetServerMessage(GetServerMessageSuccess, GetServerMessageFailed, 0));
    }

    public void GetServerMessageSuccess(string message)
    {
        if(!string.IsNullOrEmpty(message))
        {
            transform.Find("ServerMessagePanel").gameObject.SetActive(true);
            messageText.text = message;
        }
        else
        {
            transform.Find("ServerMessagePanel").gameObject.SetActive(false);
            messageText.text = "";
        }
    }

    public void GetServerMessageFailed(int _retryNumber, System.Action<string> success)
    {
        // Retries while the number passed back is below 3, handing that number and the original
        // success callback back to MCP unchanged.
        if (_retryNumber < 3)
        {
            StartCoroutine(MCP.GetServerMessage(success, GetServerMessageFailed, _retryNumber));
        }
        else
        {
            transform.Find("ServerMessagePanel").gameObject.SetActive(false);
            messageText.text = "";
        }
    }

}
