/*
 * Shows notification pips on four home-screen buttons and drives one shared popup for the
 * dashboard notifications held in MCP.appDashboardNotificationData.
 * InitialiseDashboardNotificationPips scans that list, maps each notification type to a button,
 * and shows or hides the button's pip, growing a pip in when it is shown below full size.
 * GetAnyNeededAppDashboardNotificationData stores a matching notification in
 * targetNotificationData, which SetPopup reads later, so the lookup must come before
 * ProcessNotification. Either popup button sends an update for that notification; on success the
 * list is fetched again, the pips are rebuilt and a follow-up action runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class AppDashboardNotificationsManager : MonoBehaviour
{
    public HomeScreen homeScreen;

    public Transform appDashboardNotificationPopup;
    public MCP.AppDashboardNotificationData targetNotificationData;

    private void Start()
    {
        // Pips start at zero scale, so ChangeNotificationPip sees x below 1 and animates each one
        // in the first time it is shown.
        homeScreen.goalsButton.Find("NotificationPip").localScale = Vector3.zero;
        homeScreen.rewardsButton.Find("NotificationPip").localScale = Vector3.zero;
        homeScreen.coachingButton.Find("NotificationPip").localScale = Vector3.zero;
        homeScreen.supportButton.Find("NotificationPip").localScale = Vector3.zero;
    }

    public void InitialiseDashboardNotificationPips()
    {
        bool showGoalPip = false;
        bool showRewardPip = false;
        bool showCoachingPip = false;
        bool showUpdatePip = false;

        // The flags only ever go from false to true, so repeated types change nothing and unknown
        // types set no flag; an empty list hides all four pips.
        foreach(var data in MCP.appDashboardNotificationData)
        {
            if (data.type == "set_goals" || data.type == "review_goals")
            {
                if (showGoalPip == false)
                    showGoalPip = true;
            }
                
            if (data.type == "rewards")
            {
                if (showRewardPip == false)
                    showRewardPip = true;
            }

            if (data.type == "coaching_session")
            {
                if (showCoachingPip == false)
                    showCoachingPip = true;
            }

            if (data.type == "oblavan_games" || data.type == "general_update")
            {
                if (showUpdatePip == false)
                    showUpdatePip = true;
            }
        }

        ChangeNotificationPip(homeScreen.goalsButton, showGoalPip);
        ChangeNotificationPip(homeScreen.rewardsButton, showRewardPip);
        ChangeNotificationPip(homeScreen.coachingButton, showCoachingPip);
        // Update-type notices (oblavan_games, general_update) are flagged on the support button.
        ChangeNotificationPip(homeScreen.supportButton, showUpdatePip);
    }

    void ChangeNotificationPip(Transform button, bool active)
    {
        // The animation starts only when the scale is below 1, so a pip that is already full size
        // is not bounced again on a refresh. Hiding zeroes the scale but leaves the object active.
        if(active == true)
        {
            button.Find("NotificationPip").gameObject.SetActive(active);
            if (button.Find("NotificationPip").localScale.x < 1.0f)
                StartCoroutine(AnimatePip(button.Find("NotificationPip")));
        }
        else
        {
            button.Find("NotificationPip").localScale = Vector3.zero;
        }
    }

    IEnumerator AnimatePip(Transform pip)
    {
        // The pip grows from its current x scale past full size to 1.2, then settles back to 1.0.
        yield return AnimateHelper.SmoothStepGameObjectScale(pip.gameObject, pip.transform.localScale.x, 1.2f, 3);
        yield return AnimateHelper.SmoothStepGameObjectScale(pip.gameObject, 1.2f, 1.0f, 3);
    }

    /// <summary>
    /// Returns the first match in list order, or null if none matches; it overwrites
    /// targetNotificationData in both cases.
    /// </summary>
    public MCP.AppDashboardNotificationData GetAnyNeededAppDashboardNotificationData(string type)
    {
        targetNotificationData = null;

        foreach (var notif in MCP.appDashboardNotificationData)
        {
            if (notif.type == type)
            {
                targetNotificationData = notif;
                break;
            }
        }

        return targetNotificationData;
    }

    /// <summary>
    /// Call GetAnyNeededAppDashboardNotificationData first with a type that matched, because
    /// SetPopup reads the fields of targetNotificationData.
    /// </summary>
    public  void ProcessNotification(System.Action popupAction)
    {
        SetPopup(popupAction);
    }

    void SetPopup(System.Action popupAction)
    {
        appDashboardNotificationPopup.Find("Background").Find("Title").GetComponent<TextMeshProUGUI>().text = targetNotificationData.title;
        appDashboardNotificationPopup.Find("Background").Find("Description").GetComponent<TextMeshProUGUI>().text = targetNotificationData.body_text;
        appDashboardNotificationPopup.Find("Background").Find("NextButton").Find("Text").GetComponent<TextMeshProUGUI>().text = targetNotificationData.action_button_text;
        appDashboardNotificationPopup.Find("Background").Find("PrevButton").Find("Text").GetComponent<TextMeshProUGUI>().text = targetNotificationData.dismiss_button_text;

        var okButton = appDashboardNotificationPopup.Find("Background").Find("NextButton").GetComponent<Button>();
        var dismissButton = appDashboardNotificationPopup.Find("Background").Find("PrevButton").GetComponent<Button>();
        var leaveButton = appDashboardNotificationPopup.Find("Background").Find("LeaveButton").GetComponent<Button>();

        //okButton
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(delegate { StartCoroutine(MCP.UpdateAppDashboardNotification(UpdateAppDashboardNotificationSuccess, homeScreen.UpdateAppDashboardNotificationFailed, targetNotificationData.notification_guid, popupAction)); });

        //dismissButton
        dismissButton.onClick.RemoveAllListeners();
        // The dismiss path passes TogglePopup as its follow-up, which flips the open popup shut.
        // The OK path runs the caller's action instead and closes nothing unless that action does.
        // LeaveButton is then given this same event object, so it acts as dismiss.
        dismissButton.onClick.AddListener(delegate { StartCoroutine(MCP.UpdateAppDashboardNotification(UpdateAppDashboardNotificationSuccess, homeScreen.UpdateAppDashboardNotificationFailed, targetNotificationData.notification_guid, delegate { TogglePopup(true); })); });

        //leaveButton
        leaveButton.onClick = dismissButton.onClick;

        // TogglePopup flips the active state, so this opens the popup only if it was inactive.
        TogglePopup(true);
    }

    void UpdateAppDashboardNotificationSuccess(System.Action popupAction)
    {
        // The follow-up runs only after the refetch succeeds, so the pips reflect the handled
        // notification first; a failed fetch calls the home screen's handler instead.
        StartCoroutine(MCP.GetAppDashboardNotificationsData(delegate {
            InitialiseDashboardNotificationPips();
            popupAction(); }, homeScreen.GetAppDashboardNotificationDataFailed));
    }

    /// <summary>
    /// Flips rather than sets, so calling it while the popup is open closes it. Passing false skips
    /// the click sound.
    /// </summary>
    public void TogglePopup(bool buttonClick = true)
    {
        if (buttonClick == true)
            SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        appDashboardNotificationPopup.gameObject.SetActive(!appDashboardNotificationPopup.gameObject.activeInHierarchy);
    }
}
