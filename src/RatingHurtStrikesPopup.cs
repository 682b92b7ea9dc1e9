/*
 * Fills in and wires a popup whose text and next button depend on
 * MCP.ratingHurtStrikesInfo.lock_status, after moving it under the scene object named Canvas. With
 * status 1 the next button opens a contact link, when one is configured, and then closes the
 * popup. With status 2 it plays a click and chains two MCP coroutines, first adding a row and then
 * fetching the info again, before closing. A failure in either step goes to a handler that reruns
 * the same coroutine with the retry number it was given, and once that number exceeds 3 it shows
 * an MCP error popup that offers to start again from zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using Random = UnityEngine.Random;

public class RatingHurtStrikesPopup : MonoBehaviour
{
    public void SetTextAndButtons()
    {
        RectTransform rect = GetComponent<RectTransform>();
        // The popup must contain Background with the children Title, Description, PrevButton and
        // NextButton, each button holding a Text child; if any of these is missing, GetComponent
        // is called on null and throws.
        TextMeshProUGUI popupTitle = rect.Find("Background").Find("Title").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI popupDescription = rect.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI popupPrevButtonText = rect.Find("Background").Find("PrevButton").GetComponent<Button>().transform.Find("Text").GetComponent<TextMeshProUGUI>();
        Button popupNextButton = rect.Find("Background").Find("NextButton").GetComponent<Button>();
        TextMeshProUGUI popupNextButtonText = popupNextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        
        rect.transform.SetParent(GameObject.Find("Canvas").transform);
        rect.name = "RatingHurtStrikesPopup";
        rect.transform.localScale = new Vector3(1f, 1f, 1f);
        rect.transform.localPosition = Vector3.zero;
        // Offsets of (0,0) and (1,1) make the rect match its anchors, reaching one unit past them
        // at the top right.
        rect.offsetMin = new Vector2(0f, 0f);
        rect.offsetMax = new Vector2(1f, 1f);

        // Statuses other than 1 and 2 leave the texts and the next button as they already are; in
        // every case the previous button gets only its text and no listener.
        if (MCP.ratingHurtStrikesInfo.lock_status == 1)
        {
            popupTitle.text = MCP.Text("strike_popup01_title01");
            popupDescription.text = MCP.Text("strike_popup01_text01");
            popupPrevButtonText.text = MCP.Text("strike_popup01_button02");
            // A link equal to NOT_SET_YET hides the next button; any other value wires the button
            // to open that link.
            if (MCP.GetAppLinkByID("ratingHurtStrikesLockedOutContactUSURL" + SolriVioUtility.GetAppTypeLinkPostfix()) != "NOT_SET_YET")
            {
                popupNextButton.onClick.AddListener(ConfirmButtonRatingHurtStrikesPopupWhenLocked);
                popupNextButtonText.text = MCP.Text("strike_popup01_button01");
            }
            else { popupNextButton.gameObject.SetActive(false); }
        }
        else if (MCP.ratingHurtStrikesInfo.lock_status == 2)
        {
            popupTitle.text = MCP.Text("rating_popup02_title01");
            popupDescription.text = MCP.Text("rating_popup02_text01");
            popupPrevButtonText.text = MCP.Text("rating_popup02_button02");
            popupNextButton.onClick.AddListener(SelfCertifyRestartWhenPartiallyLocked);
            popupNextButtonText.text = MCP.Text("rating_popup02_button01");
        }
    }

    public void ConfirmButtonRatingHurtStrikesPopupWhenLocked()
    {
        if (MCP.GetAppLinkByID("ratingHurtStrikesLockedOutContactUSURL" + SolriVioUtility.GetAppTypeLinkPostfix()) != "NOT_SET_YET")
        {
            Application.OpenURL(MCP.GetAppLinkByID("ratingHurtStrikesLockedOutContactUSURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
        }

        DismissRatingHurtStrikesPopup();
    }

    public void SelfCertifyRestartWhenPartiallyLocked()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        StartCoroutine(MCP.AddNewRatingHurtStrikesRowAfterRestart(AddNewRatingHurtStrikesRowAfterRestartSuccess, AddNewRatingHurtStrikesRowAfterRestartFailed, 0));
    }

    public void DismissRatingHurtStrikesPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        Destroy(gameObject);
    }

    private void GetRatingHurtStrikesInfoSuccessAfterRestart()
    {
        DismissRatingHurtStrikesPopup();
    }

    public void RetryGetRatingHurtStrikesInfoSuccessAfterRestart(Action success) { GetRatingHurtStrikesInfoSuccessAfterRestartFailed(0, success); }
    public void GetRatingHurtStrikesInfoSuccessAfterRestartFailed(int _retryNumber, Action success)
    {
        // The error popup is parented to this popup's parent, which is the Canvas once
        // SetTextAndButtons has run.
        if (_retryNumber > 3) { MCP.CreateErrorPopup(RetryGetRatingHurtStrikesInfoSuccessAfterRestart, success, transform.parent.gameObject); return; }
        StartCoroutine(MCP.GetRatingHurtStrikesInfo(success, GetRatingHurtStrikesInfoSuccessAfterRestartFailed, _retryNumber));
    }

    public void AddNewRatingHurtStrikesRowAfterRestartSuccess()
    {
        // The failure handler here is the info-fetch one, so retries of this second step rerun
        // GetRatingHurtStrikesInfo instead of adding another row.
        StartCoroutine(MCP.GetRatingHurtStrikesInfo(GetRatingHurtStrikesInfoSuccessAfterRestart, GetRatingHurtStrikesInfoSuccessAfterRestartFailed, 0));
    }

    public void RetryAddNewRatingHurtStrikesRowAfterRestart(Action success) { AddNewRatingHurtStrikesRowAfterRestartFailed(0, success); }
    public void AddNewRatingHurtStrikesRowAfterRestartFailed(int _retryNumber, Action success)
    {
        if (_retryNumber > 3) { MCP.CreateErrorPopup(RetryAddNewRatingHurtStrikesRowAfterRestart, success, transform.parent.gameObject); return; }
        StartCoroutine(MCP.AddNewRatingHurtStrikesRowAfterRestart(success, AddNewRatingHurtStrikesRowAfterRestartFailed, _retryNumber));
    }
}
