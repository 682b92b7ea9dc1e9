/*
 * Handles the top-bar buttons and decides what happens when the user asks for the Oblavan
 * sessions. Start resets MCP.recentOblavanSessionDate and, when user info exists, runs
 * RetrieveActivityRating to set that date from the latest stored activity. The activities button
 * starts a chain: rating/strike info is fetched, then the order start state, then
 * ContinueOnActivitiesButtonPressed picks a payment popup, a strike popup, a session-limit popup
 * or the sessions screen. Each request's failure handler retries with a growing count and, once
 * that count passes 3, shows an error popup whose retry starts again from 0. State passes between
 * the steps through static MCP fields rather than through this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LitJson;

public class TopButtons : MonoBehaviour
{
    /// <summary>
    /// List containing information of user's previous sessions
    /// </summary>
    List<ActivityRecord> activityRating;
    /// <summary>
    /// Reference to the canvas in which this GameObject resides
    /// </summary>
    Canvas localCanvas;
    /// <summary>
    /// Flag indicating whether this object is ready to perform and interaction, or otherwise busy
    /// </summary>
    public bool isInit = false;
    /// <summary>
    /// Daily session cap compared with todaysExerciseCount; starts at 4 and is set to 2 for
    /// maintenance users, and nothing in this class sets it back to 4.
    /// </summary>
    private int maxNumberOfSessions = 4;
    /// <summary>
    /// Hours since the latest session below which the session-limit popup is shown, provided the
    /// day's count is even and above zero.
    /// </summary>
    private const int sessionBufferHours = 4;

    /// <summary>
    /// Object holding basic info we are interested to retrieve from a stored activity
    /// </summary>
    public class ActivityRecord
    {
        /// <summary>
        /// Kept as a string and read with DateTime.Parse, both to sort the records and to set
        /// MCP.recentOblavanSessionDate.
        /// </summary>
        public string timeStamp;
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    public void Start()
    {
        // Precondition: the parent holds a Canvas, because every popup and error popup below is
        // attached to localCanvas.
        localCanvas = this.transform.parent.GetComponent<Canvas>();
        if(!SolriVioUtility.isInit)
        {
            // Started as a coroutine and not awaited, so the fetch below can begin before the
            // utility has finished initialising.
            StartCoroutine(SolriVioUtility.Init());
        }
        // Because the date is cleared just before the check, the fetch below depends only on
        // whether MCP.userInfo is set. Until the fetch finishes, the hours computed in
        // ContinueOnActivitiesButtonPressed are very large, so the session-limit branch cannot
        // fire.
        MCP.recentOblavanSessionDate = DateTime.MinValue;
        if (MCP.recentOblavanSessionDate == DateTime.MinValue && MCP.userInfo != null)
        {
            // No success callback is needed because the coroutine writes the date itself. On
            // failure it passes retry number 1 to RetrieveActivityRatingFailed.
            StartCoroutine(RetrieveActivityRating(null, RetrieveActivityRatingFailed, 0));
        }
    }

    /// <summary>
    /// Method to run in order to navigate from the HomeScreen to the previous sessions screen
    /// </summary>
    public void OnActivitiesButtonPressed()
    {
        // Presses are ignored while isInit is false.
        if (isInit)
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
            // First step of the chain: on success GetRatingHurtStrikesInfoSuccess fetches the
            // order start state, which in turn calls ContinueOnActivitiesButtonPressed.
            StartCoroutine(MCP.GetRatingHurtStrikesInfo(GetRatingHurtStrikesInfoSuccess, GetRatingHurtStrikesInfoFailed, 0));
        }
    }

    /// <summary>
    /// Runs after both MCP fetches have succeeded. It reads MCP.ratingHurtStrikesInfo,
    /// MCP.userOrderStartState and MCP.recentOblavanSessionDate, which must already be filled in.
    /// </summary>
    public void ContinueOnActivitiesButtonPressed()
    {
        // The forced-insight popup does not end the method. The flag only stops the session popups
        // and the screen load further down.
        bool paymentForcedInsightNotCompleted = false;
        if (MCP.userOrderStartState == MCP.OrderStartState.COMPULSORY_INSIGHT_NEEDED)
        {
            ForceInsightPopup.DisplayForcedInsightPopup(localCanvas.transform);
            paymentForcedInsightNotCompleted = true;
        }

        // When this call returns true, the whole method ends here and no session logic runs.
        if (!PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.PAYMENT_FAILED_OR_NOT_PAID, localCanvas.transform, false))
        {
            if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
            {
                // Example: a latest session at 10:00 and a press at 12:30 give 2.5 hours. After an
                // empty activity list the date is the previous midnight, so a press at 09:00 gives
                // 33 hours.
                var hours = (DateTime.Now - MCP.recentOblavanSessionDate).TotalHours;
                // Everything below runs only when tutorialStep is the string "0". Any other value
                // leaves the press with no effect.
                if ((MCP.userInfo.memberProfile.tutorialStep == "0"))
                {
                    int todaysExerciseCount = 0;

                    if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
                    {
                        todaysExerciseCount = MCP.userInfo.memberProfile.todaysExerciseCount;

                        // Maintenance users with a current course get a cap of 2 sessions.
                        if (MCP.userInfo.currentCourseInfo != null && SolriVioUtility.IsUserOnMaintenance())
                        {
                            maxNumberOfSessions = 2;
                        }
                    }

                    // Only users with no course, or with a non-maintenance product, go through the
                    // order-over payment check.
                    if (MCP.userInfo.currentCourseInfo == null 
                        || MCP.userInfo.currentCourseInfo.GetProductType() != MCP.ProductType.MAINTENANCE)
                    {
                        // When the order is over for a non-bootcamp user, a payment popup may be
                        // shown and the method returns, so no session popup or screen load
                        // follows.
                        if (SolriVioUtility.IsOrderOver() && !SolriVioUtility.IsBootcampMemberTypeUser())
                        {
                            bool maintenanceUpgradeAvailable = SolriVioUtility.IsUserSufficientForMaintenance();

                            if (MCP.userInfo.member_type != null && SolriVioUtility.Is12MonthMemberTypeUser())
                            {
                                // 12-month members: at 181 to 360 days the progression-error popup
                                // is shown, above 360 days the payment popup is shown, and at 180
                                // days or fewer no payment popup appears.
                                if (MCP.daysOnCourseVanity > 180 && MCP.daysOnCourseVanity <= 360)
                                {
                                    PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PROGRESSION_ERROR, localCanvas.transform, false);
                                }
                                else if (MCP.daysOnCourseVanity > 360)
                                {
                                    PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PAYMENT, localCanvas.transform, maintenanceUpgradeAvailable);
                                }
                            }
                            else
                            {
                                PurchasePopupScript.ProcessPaymentPopup(PurchasePopupScript.PurchasePopupContext.NEXT_ORDER_PAYMENT, localCanvas.transform, maintenanceUpgradeAvailable);
                            }

                            // A nonzero lock_status also stacks the strike popup on top of any
                            // payment popup before the method returns.
                            if(MCP.ratingHurtStrikesInfo.lock_status != 0)
                            {
                                Transform ratingHurtStrikesPopupPrefab = Instantiate(Resources.Load<Transform>("Prefabs/GUI Elements/RatingHurtStrikesPopup"));
                                RatingHurtStrikesPopup ratingHurtStrikesPopup = ratingHurtStrikesPopupPrefab.GetComponent<RatingHurtStrikesPopup>();

                                ratingHurtStrikesPopup.SetTextAndButtons();
                            }

                            return;
                        }
                    }

                    // Example: with a cap of 4, a count of 4 or more takes this branch, unless the
                    // forced-insight popup was just shown.
                    if (todaysExerciseCount >= maxNumberOfSessions && !paymentForcedInsightNotCompleted)
                    {
                        // lock_status 0 means unlocked. Any other value shows the strike popup
                        // instead.
                        if(MCP.ratingHurtStrikesInfo.lock_status == 0)
                        {
                            // Looking up the instance name "(Clone)" stops a second copy from
                            // being created on repeated presses.
                            if (GameObject.Find("AlreadyCompletedCanvas(Clone)") == null)
                            {
                                // hasPaid is compared as a string, so only the exact value "1"
                                // counts as paid.
                                if (MCP.userInfo.hasPaid == "1")
                                {
                                    GameObject alreadyCompletedSessionsPopup = Instantiate(Resources.Load<GameObject>("Prefabs/AlreadyCompletedCanvas"));
                                    RectTransform alreadyCompletedSessionsRect = alreadyCompletedSessionsPopup.GetComponent<RectTransform>();
                                    Transform backgroundContainer = alreadyCompletedSessionsPopup.transform.Find("Popup/Background");
                                    Button crossButton = backgroundContainer.Find("CrossButton").GetComponent<Button>();
                                    Button dismissButton = backgroundContainer.Find("DismissButton").GetComponent<Button>();
                                    Button oblavanSessionButton = backgroundContainer.Find("SessionButton").GetComponent<Button>();

                                    // The prefab is instantiated without a parent, so its scale
                                    // and position are reset here.
                                    alreadyCompletedSessionsRect.localScale = new Vector3(1f, 1f, 1f);
                                    alreadyCompletedSessionsRect.localPosition = Vector3.zero;

                                    // The dismiss and cross buttons both just play the click and
                                    // destroy the popup.
                                    dismissButton.onClick.AddListener(() =>
                                    {
                                        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
                                        Destroy(alreadyCompletedSessionsPopup);
                                    });

                                    crossButton.onClick.AddListener(() =>
                                    {
                                        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
                                        Destroy(alreadyCompletedSessionsPopup);
                                    });

                                    // Lets the user open the sessions screen even though the cap
                                    // has been reached, using the same steps as the direct load
                                    // below.
                                    oblavanSessionButton.onClick.AddListener(() =>
                                    {
                                        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
                                        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
                                        {
                                            // Relies on the avatar hierarchy: the Animator sits on
                                            // the first grandchild, and its parent object is the
                                            // one hidden.
                                            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                                        }
                                        PersonalisationManager.TurnOffAllEnvironmentsGameObject();
                                        StartCoroutine(SolriVioUtility.LoadMenu("OblavanSessions_Screen", true, false, true));
                                    });
                                }
                            }
                        }
                        else
                        {
                            Transform ratingHurtStrikesPopupPrefab = Instantiate(Resources.Load<Transform>("Prefabs/GUI Elements/RatingHurtStrikesPopup"));
                            RatingHurtStrikesPopup ratingHurtStrikesPopup = ratingHurtStrikesPopupPrefab.GetComponent<RatingHurtStrikesPopup>();

                            ratingHurtStrikesPopup.SetTextAndButtons();
                        }
                    }
                    else if (hours < sessionBufferHours && todaysExerciseCount % 2 == 0 && todaysExerciseCount > 0 && !paymentForcedInsightNotCompleted)
                    {
                        // Reached when the count is under the cap, the latest session is under 4
                        // hours old, and the count is even and nonzero. Example: cap 4, count 2,
                        // 1.5 hours. A count of 3 would skip this and go straight to the screen.
                        if(MCP.ratingHurtStrikesInfo.lock_status == 0)
                        {
                            if (GameObject.Find("OblavanSessionsPopup(Clone)") == null)
                            {
                                if (MCP.userInfo.hasPaid == "1")
                                {
                                    GameObject oblavanSessionsPopup = Instantiate(Resources.Load<GameObject>("Prefabs/OblavanSessionsPopup"));
                                    RectTransform oblavanSessionRect = oblavanSessionsPopup.GetComponent<RectTransform>();
                                    Transform backgroundContainer = oblavanSessionsPopup.transform.Find("Grey/Background");
                                    Button dismissButton = backgroundContainer.Find("DismissButton").GetComponent<Button>();
                                    Button cancelButton = backgroundContainer.Find("CancelButton").GetComponent<Button>();
                                    Button continueButton = backgroundContainer.Find("ContinueButton").GetComponent<Button>();

                                    oblavanSessionRect.localScale = new Vector3(1f, 1f, 1f);
                                    oblavanSessionRect.localPosition = Vector3.zero;

                                    dismissButton.onClick.AddListener(() =>
                                    {
                                        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
                                        Destroy(oblavanSessionsPopup);
                                    });

                                    cancelButton.onClick.AddListener(() =>
                                    {
                                        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
                                        Destroy(oblavanSessionsPopup);
                                    });

                                    continueButton.onClick.AddListener(() =>
                                    {
                                        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
                                        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
                                        {
                                            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                                        }
                                        PersonalisationManager.TurnOffAllEnvironmentsGameObject();
                                        StartCoroutine(SolriVioUtility.LoadMenu("OblavanSessions_Screen", true, false, true));
                                    });

                                    // Find is called a second time inside the block to read the
                                    // canvas size.
                                    if (GameObject.Find("BGCanvas") != null)
                                    {
                                        //resize the Grey panel according to the size of the background canvas
                                        RectTransform bgSizeDelta = GameObject.Find("BGCanvas").GetComponent<RectTransform>();
                                        RectTransform greyPanelSizeDelta = oblavanSessionsPopup.transform.Find("Grey").GetComponent<RectTransform>();
                                        greyPanelSizeDelta.sizeDelta = bgSizeDelta.sizeDelta;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Transform ratingHurtStrikesPopupPrefab = Instantiate(Resources.Load<Transform>("Prefabs/GUI Elements/RatingHurtStrikesPopup"));
                            RatingHurtStrikesPopup ratingHurtStrikesPopup = ratingHurtStrikesPopupPrefab.GetComponent<RatingHurtStrikesPopup>();

                            ratingHurtStrikesPopup.SetTextAndButtons();
                        }
                    }
                    else
                    {
                        // Default case. Unlocked, paid users without a pending forced insight go
                        // straight to the sessions screen. Unpaid users get no response here.
                        if(MCP.ratingHurtStrikesInfo.lock_status == 0)
                        {
                            if (MCP.userInfo.hasPaid == "1" && !paymentForcedInsightNotCompleted)
                            {
                                if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
                                {
                                    AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
                                }
                                PersonalisationManager.TurnOffAllEnvironmentsGameObject();
                                StartCoroutine(SolriVioUtility.LoadMenu("OblavanSessions_Screen", true, false, true));
                            }
                        }
                        else
                        {
                            Transform ratingHurtStrikesPopupPrefab = Instantiate(Resources.Load<Transform>("Prefabs/GUI Elements/RatingHurtStrikesPopup"));
                            RatingHurtStrikesPopup ratingHurtStrikesPopup = ratingHurtStrikesPopupPrefab.GetComponent<RatingHurtStrikesPopup>();

                            ratingHurtStrikesPopup.SetTextAndButtons();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Second step of the chain. Its failure handler keeps this method's successor,
    /// GetUserOrderStartStateSuccess, as the success callback.
    /// </summary>
    private void GetRatingHurtStrikesInfoSuccess()
    {
        StartCoroutine(MCP.GetUserOrderStartState(GetUserOrderStartStateSuccess, GetUserOrderStartStateFailed, 0));
    }

    /// <summary>
    /// Final step: both MCP values are now current, so the decision logic can run.
    /// </summary>
    private void GetUserOrderStartStateSuccess()
    {
        ContinueOnActivitiesButtonPressed();
    }

    ///<summary>
    ///If we don't successfully get the Rating or Hurt Strikes info, retry, and show an error popup after repeated failures
    ///</summary>
    private void RetryGetRatingHurtStrikesInfo(System.Action success)
    {
        // Used as the error popup's retry action. Starting the count at 0 gives the user a fresh
        // round of automatic retries.
        GetRatingHurtStrikesInfoFailed(0, success);
    }
    private void GetRatingHurtStrikesInfoFailed(int _retryNumber, System.Action success)
    {
        // Counts of 1 to 3 retry the request at once. Once the count passes 3, retries stop and
        // the user gets an error popup.
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup<System.Action>(RetryGetRatingHurtStrikesInfo, success, localCanvas.gameObject);
        }
        else
        {
            // Passes the original success callback through every retry, so a later success still
            // continues the chain.
            StartCoroutine(MCP.GetRatingHurtStrikesInfo(success, GetRatingHurtStrikesInfoFailed, _retryNumber));
        }
    }

    ///<summary>
    ///If we don't successfully get the user's order start state, retry, and show an error popup after repeated failures
    ///</summary>
    private void RetryGetUserOrderStartState(System.Action success)
    {
        // Same reset-to-0 retry as for the rating/strike info, used by the error popup.
        GetUserOrderStartStateFailed(0, success);
    }
    private void GetUserOrderStartStateFailed(int _retryNumber, System.Action success)
    {
        if (_retryNumber > 3)
        {
            // The popup's retry action re-enters this handler with count 0 and the same success
            // callback.
            MCP.CreateErrorPopup<System.Action>(RetryGetUserOrderStartState, success, localCanvas.gameObject);
        }
        else
        {
            StartCoroutine(MCP.GetUserOrderStartState(success, GetUserOrderStartStateFailed, _retryNumber));
        }
    }

    public void OnHomeButtonPressed()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        // Loads the home screen with different flags from the sessions screen load.
        StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen", false, false, true));
    }

    public void OnLogoutButtonPressed()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        // Instantiated without a parent or a duplicate check, so each press adds another logout
        // popup.
        Instantiate(Resources.Load<GameObject>("Prefabs/GUI Elements/LogoutPopup"));
    }

    /// <summary>
    /// Retrieves IA / Oblavan Session activity rating for every Oblavan Session, re-parses it and set the recent Oblavan Session date
    /// </summary>
    /// <returns>
    /// Nothing - iterator.
    /// </returns>
    public IEnumerator RetrieveActivityRating(System.Action callbackSuccess, System.Action<int, System.Action> callbackFailed, int _retryNumber)
    {
        // Taken before the request so the time spent on the network can be logged with every
        // outcome.
        DateTime startTime = DateTime.Now;

        List<IMultipartFormSection> formData = MCP.GetOblavanMultipartFormSection();

        // The using block disposes the request after every branch, including the exception path.
        using (UnityWebRequest request = UnityWebRequest.Post(MCP.serverURL + "Activity/RetrieveActivityRating.php", formData))
        {
            yield return request.SendWebRequest();

            TimeSpan networkTime = DateTime.Now.Subtract(startTime);

            // A transport or HTTP error is logged as FAILED, and the retry count is incremented
            // before the failure callback. Example: a first call with 0 reaches
            // RetrieveActivityRatingFailed with 1, and a call with 3 passes 4, which brings up the
            // error popup.
            if (!string.IsNullOrEmpty(request.error))
            {
                MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.FAILED, request, networkTime);

                // Without a failure callback, a failed request is only logged and is not retried.
                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
            else if (request.downloadHandler != null 
                && !string.IsNullOrEmpty(request.downloadHandler.text))
            {
                // An empty array means no past sessions: the latest session date becomes the
                // previous midnight and MCP.noRecentRating becomes true.
                if (request.downloadHandler.text == "[]")
                {
                    activityRating = new List<ActivityRecord>();

                    MCP.recentOblavanSessionDate = DateTime.Today.Date.Subtract(new TimeSpan(1, 0, 0, 0));
                    MCP.noRecentRating = true;
                    callbackSuccess?.Invoke();

                    MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, networkTime);
                }
                else
                {
                    string activityRatingText = request.downloadHandler.text;
                    // Every returned record is read through its timestamp string only.
                    activityRating = JsonMapper.ToObject<List<ActivityRecord>>(activityRatingText);

                    // Sorts oldest first, so the last element is the newest session.
                    activityRating.Sort(delegate (ActivityRecord a, ActivityRecord b) { return DateTime.Parse(a.timeStamp).CompareTo(DateTime.Parse(b.timeStamp)); });

                    //DateTime.Parse() theoretically throws a FormatException but that shouldn't really happen
                    try
                    {
                        // If the list is empty, the index here throws inside the try and is
                        // handled by the catch below.
                        MCP.recentOblavanSessionDate = DateTime.Parse(activityRating[activityRating.Count - 1].timeStamp);
                        callbackSuccess?.Invoke();

                        MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.SUCCESS, request, networkTime);
                    }
                    catch (Exception e)
                    {
                        // On an exception the success callback is skipped and the failure callback
                        // is not called, so no retry or error popup follows.
                        MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.EXCEPTION, request, networkTime, e);
                    }

                    // Set after the try/catch, so it is false even when parsing the date failed.
                    MCP.noRecentRating = false;
                }
            }
            else
            {
                // A missing handler or empty body is logged as NO_RESPONSE and retried the same
                // way as an error.
                MCP.LogAfterNetworkCortexRequest(MCP.NetworkCortexAfterRequestLogStatus.NO_RESPONSE, request, networkTime);

                if (callbackFailed != null)
                {
                    callbackFailed(++_retryNumber, callbackSuccess);
                }
            }
        }
    }

    private void RetryRetrieveActivityRating(System.Action success)
    {
        // Error-popup retry: starts a new round of attempts from count 0.
        RetrieveActivityRatingFailed(0, success);
    }
    private void RetrieveActivityRatingFailed(int _retryNumber, System.Action success)
    {
        // The threshold matches the other handlers: four failed requests (counts 0 to 3) lead to
        // the popup.
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup<System.Action>(RetryRetrieveActivityRating, success, localCanvas.gameObject);
        }
        else
        {
            // Restarts the coroutine with the current count. The coroutine increments it on the
            // next failure.
            StartCoroutine(RetrieveActivityRating(success, RetrieveActivityRatingFailed, _retryNumber));
        }

    }
}
