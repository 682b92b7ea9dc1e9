/*
 * Logout popup buttons: both play the click sound, then Logout signs out and Dismiss destroys the
 * parent object to close the popup.
 */
using UnityEngine;

public class LogoutPopup : MonoBehaviour
{
    public void Logout()
    {
        MCP.Log("Logout popup action called", 1);

        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        SolriVioUtility.Logout();
    }

    public void DismissLogoutPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        Destroy(transform.parent.gameObject);
    }
}
