/*
 * Builds and shows a payment popup from the "Prefabs/PleasePayPopup" resource under a given
 * canvas, and handles the buttons on that popup. The static ProcessPaymentPopup is the entry
 * point: it removes any earlier popup with the same default name, creates a new one, stores the
 * context on the new component through SetPurchasePopupInstanceVariables, and fills the title,
 * description and button texts from MCP.Text keys. That stored context is the only per-instance
 * state, and OnNextButtonClicked reads it to choose between the support link and the payment link.
 * Each click handler plays the button-click sound before acting.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Random = System.Random;

public class PurchasePopupScript : MonoBehaviour
{
    /// <summary>
    /// Chooses which popup variant ProcessPaymentPopup builds and where the next button leads; the
    /// values are fixed at 0 to 2, so any other integer cast to this enum matches no switch case.
    /// </summary>
    public enum PurchasePopupContext
    {
        PAYMENT_FAILED_OR_NOT_PAID = 0,
        NEXT_ORDER_PAYMENT = 1,
        NEXT_ORDER_PROGRESSION_ERROR = 2,
    }

    /// <summary>
    /// Set only through SetPurchasePopupInstanceVariables, right after the prefab is instantiated;
    /// if it is never set it stays at 0 (PAYMENT_FAILED_OR_NOT_PAID), so the next button opens the
    /// payment page.
    /// </summary>
    private PurchasePopupContext purchasePopupContext;

    /// <summary>
    /// Static so the static builder can write the private field on a freshly instantiated
    /// component; the caller passes the GetComponent result directly, so a prefab without this
    /// component would throw here.
    /// </summary>
    public static void SetPurchasePopupInstanceVariables(PurchasePopupScript instance, PurchasePopupContext popupContext)
    {
        instance.purchasePopupContext = popupContext;
    }

    /// <summary>
    /// Destroys the GameObject this component is attached to, after playing the click sound.
    /// </summary>
    public void closePurchasePop()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        Destroy(gameObject);
    }

    public void openPurchasePage()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        MCP.OpenPaymentLink();
    }

    /// <summary>
    /// The link id is a fixed prefix plus the postfix from SolriVioUtility; ProcessPaymentPopup
    /// checks the same id against "NOT_SET_YET" and hides the next button in that case.
    /// </summary>
    public void openNextOrderProgressionErrorSupport()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        Application.OpenURL(MCP.GetAppLinkByID("paymentNextOrderProgressionErrorURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }

    public void openBookACall()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        MCP.OpenBookACallLink();
    }

    /// <summary>
    /// Only the progression-error context opens the support link; both payment contexts open the
    /// payment page.
    /// </summary>
    public void OnNextButtonClicked()
    {
        if (purchasePopupContext == PurchasePopupContext.NEXT_ORDER_PROGRESSION_ERROR)
        {
            this.openNextOrderProgressionErrorSupport();
        }
        else
        {
            this.openPurchasePage();
        }
    }

    /// <summary>
    /// Returns true when a popup was created and shown, and false otherwise. A non-null name
    /// replaces the default object name, so a later call that searches by the default name will not
    /// find and remove that popup. isUserSufficientForMaintenance is read only in the
    /// NEXT_ORDER_PAYMENT case.
    /// </summary>
    public static bool ProcessPaymentPopup(PurchasePopupContext popupContext, Transform canvasTransform, bool isUserSufficientForMaintenance = false, string name = null)
    {
        // With no user info, no popup is built and no existing popup is touched; the method falls
        // through to return false.
        if (MCP.userInfo != null)
        {
            switch (popupContext)
            {
                case PurchasePopupContext.PAYMENT_FAILED_OR_NOT_PAID:
                    // The user counts as unpaid when hasPaid is null, empty or "0"; any other
                    // value, for example "1", returns false without removing an existing popup.
                    if (string.IsNullOrEmpty(MCP.userInfo.hasPaid) || MCP.userInfo.hasPaid == "0")
                    {
                        // GameObject.Find returns only active objects, and Destroy takes effect at
                        // the end of the frame, so the old popup still exists while the new one is
                        // being built.
                        if (GameObject.Find("PleasePayPopup") != null)
                        {
                            Destroy(GameObject.Find("PleasePayPopup"));
                        }

                        Transform pleasePayPopup = Instantiate(Resources.Load<Transform>("Prefabs/PleasePayPopup"));
                        pleasePayPopup.name = "PleasePayPopup";
                        if (name != null)
                        {
                            pleasePayPopup.name = name;
                        }

                        SetPurchasePopupInstanceVariables(pleasePayPopup.GetComponent<PurchasePopupScript>(), popupContext);

                        // SetParent keeps the world position by default, so scale and local
                        // position are reset afterwards. offsetMin (0,0) puts the lower-left
                        // corner on its anchors, and offsetMax (1,1) puts the upper-right corner
                        // one unit right of and above its anchors.
                        RectTransform rectTransform = pleasePayPopup.GetComponent<RectTransform>();
                        rectTransform.SetParent(canvasTransform);
                        rectTransform.localScale = new Vector3(1f, 1f, 1f);
                        rectTransform.localPosition = Vector3.zero;
                        rectTransform.offsetMin = new Vector2(0, 0);
                        rectTransform.offsetMax = new Vector2(1, 1);

                        Transform background = pleasePayPopup.transform.Find("Background");
                        background.Find("Title").GetComponent<TextMeshProUGUI>().text = MCP.Text("onboarding_dashboard_paymentpopover05_title");

                        string payText = MCP.Text("onboarding_dashboard_paymentpopover05_body");
                        background.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;

                        // Both next buttons are turned on first, because the same prefab is reused
                        // and either one may have been inactive; NextButton2 gets no text here and
                        // keeps the text from the prefab.
                        Transform nextButton = background.Find("Buttons").Find("NextButton");
                        Transform nextButton2 = background.Find("Buttons").Find("NextButton2");
                        nextButton.gameObject.SetActive(true);
                        nextButton2.gameObject.SetActive(true);

                        nextButton.Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("onboarding_dashboard_paymentpopover05_button02");

                        // For FREE_EXTENSION and FREE_INSIGHT accounts the second next button is
                        // hidden again, which leaves only one next button.
                        if (MCP.accountTypeInfo.GetAccountTypeAndOrigin() == MCP.AccountTypeAndOrigin.FREE_EXTENSION
                            || MCP.accountTypeInfo.GetAccountTypeAndOrigin() == MCP.AccountTypeAndOrigin.FREE_INSIGHT)
                        {
                            nextButton2.gameObject.SetActive(false);
                        }

                        background.Find("PrevButton").Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("onboarding_dashboard_paymentpopover05_button01");
                        pleasePayPopup.gameObject.SetActive(true);
                        return true;
                    }

                    return false;
                case PurchasePopupContext.NEXT_ORDER_PAYMENT:
                    // This case and the progression-error case remove each other's popups, so at
                    // most one of these two default-named popups stays on screen.
                    if (GameObject.Find("NextCoursePayPopup") != null)
                    {
                        Destroy(GameObject.Find("NextCoursePayPopup"));
                    }

                    if (GameObject.Find("NextOrderProgressionErrorPopup") != null)
                    {
                        Destroy(GameObject.Find("NextOrderProgressionErrorPopup"));
                    }

                    // The same prefab is used for all three contexts; only the object name, the
                    // texts and the visible buttons differ.
                    Transform nextCoursePayPopup = Instantiate(Resources.Load<Transform>("Prefabs/PleasePayPopup"));
                    nextCoursePayPopup.name = "NextCoursePayPopup";
                    if (name != null)
                    {
                        nextCoursePayPopup.name = name;
                    }

                    SetPurchasePopupInstanceVariables(nextCoursePayPopup.GetComponent<PurchasePopupScript>(), popupContext);

                    RectTransform rectTransform2 = nextCoursePayPopup.GetComponent<RectTransform>();
                    rectTransform2.transform.SetParent(canvasTransform);
                    rectTransform2.localScale = new Vector3(1f, 1f, 1f);
                    rectTransform2.localPosition = Vector3.zero;
                    rectTransform2.offsetMin = new Vector2(0, 0);
                    rectTransform2.offsetMax = new Vector2(1, 1);

                    // int.TryParse sets duration to 0 when parsing fails, so the 180 is restored
                    // afterwards. When currentCourseInfo is null the value is never read, because
                    // the description then uses the past-duration text.
                    int duration = 180; // For entry level course
                    if (MCP.userInfo.currentCourseInfo != null && !int.TryParse(MCP.userInfo.currentCourseInfo.duration, out duration))
                    {
                        duration = 180;
                    }

                    Transform background2 = nextCoursePayPopup.transform.Find("Background");

                    Transform nextButton3 = background2.Find("Buttons").Find("NextButton");
                    Transform nextButton4 = background2.Find("Buttons").Find("NextButton2");
                    nextButton3.gameObject.SetActive(true);
                    // In this context only the first next button is shown, whatever the account
                    // type.
                    nextButton4.gameObject.SetActive(false);

                    // The maintenance and extension branches have the same structure and differ
                    // only in their text key family.
                    if (isUserSufficientForMaintenance == true)
                    {
                        background2.Find("Title").GetComponent<TextMeshProUGUI>().text = MCP.Text("completion_maintenance_popovertitle02");
                        string replacingString = "";

                        // Franchise-added users get text06 as the closing sentence and everyone
                        // else gets text05; this suffix is appended to every description variant
                        // below.
                        if (MCP.userInfo.isFranchiseAddedUser == true)
                        {
                            replacingString = MCP.Text("completion_maintenance_popovertext06");
                        }
                        else
                        {
                            replacingString = MCP.Text("completion_maintenance_popovertext05");
                        }

                        if (MCP.userInfo.currentCourseInfo != null)
                        {
                            // Compares days already spent with the course length. Equal uses
                            // text03, fewer uses text01 with the days left and text02, and more
                            // uses text04.
                            if (MCP.daysOnCourse == duration)
                            {
                                #region First text variant

                                string payText = MCP.Text("completion_maintenance_popovertext03");
                                payText += replacingString;
                                background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;

                                #endregion      
                            }
                            else if (MCP.daysOnCourse < duration)
                            {
                                #region loop text variant

                                string payText = MCP.Text("completion_maintenance_popovertext01");
                                // Days left are duration minus daysOnCourse. For example, duration
                                // 180 and daysOnCourse 150 give "30", which is followed by a space
                                // and text02.
                                payText += (duration - MCP.daysOnCourse).ToString();
                                payText += (" " + MCP.Text("completion_maintenance_popovertext02"));
                                payText += replacingString;
                                background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;

                                #endregion
                            }
                            else
                            {
                                #region Second text variant

                                string payText = MCP.Text("completion_maintenance_popovertext04");
                                payText += replacingString;
                                background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;

                                #endregion
                            }
                        }
                        else
                        {
                            // Without course info there is no duration to compare, so the
                            // past-duration text04 is used.
                            string payText = MCP.Text("completion_maintenance_popovertext04");
                            payText += replacingString;
                            background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;
                        }

                        nextButton3.Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("completion_maintenance_button01");

                        background2.Find("PrevButton").Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("completion_maintenance_button02");
                    }
                    else
                    {
                        // Mirrors the maintenance branch with the completion_extension keys, using
                        // the same equal, fewer and more comparison against duration.
                        background2.Find("Title").GetComponent<TextMeshProUGUI>().text = MCP.Text("completion_extension_popovertitle01");

                        string replacingString = "";

                        if (MCP.userInfo.isFranchiseAddedUser == true)
                        {
                            replacingString = MCP.Text("completion_extension_popovertext06");
                        }
                        else
                        {
                            replacingString = MCP.Text("completion_extension_popovertext05");
                        }

                        if (MCP.userInfo.currentCourseInfo != null)
                        {
                            if (MCP.daysOnCourse == duration)
                            {
                                #region First text variant

                                string payText = MCP.Text("completion_extension_popovertext03");
                                payText += replacingString;
                                background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;

                                #endregion
                            }
                            else if (MCP.daysOnCourse < duration)
                            {
                                #region loop text variant

                                string payText = MCP.Text("completion_extension_popovertext01");
                                // The same subtraction as in the maintenance branch: duration 180
                                // and daysOnCourse 175 insert "5" before text02.
                                payText += (duration - MCP.daysOnCourse).ToString();
                                payText += (" " + MCP.Text("completion_extension_popovertext02"));
                                payText += replacingString;
                                background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;

                                #endregion
                            }
                            else
                            {
                                #region Second text variant

                                string payText = MCP.Text("completion_extension_popovertext04");
                                payText += replacingString;
                                background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;

                                #endregion
                            }
                        }
                        else
                        {
                            string payText = MCP.Text("completion_extension_popovertext04");
                            payText += replacingString;
                            background2.Find("Description").GetComponent<TextMeshProUGUI>().text = payText;
                        }

                        nextButton3.Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("completion_extension_button01");

                        background2.Find("PrevButton").Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("completion_extension_button02");
                    }

                    nextCoursePayPopup.gameObject.SetActive(true);
                    return true;

                // Builds the progression-error popup, whose next button opens the support link
                // through OnNextButtonClicked instead of the payment page.
                case PurchasePopupContext.NEXT_ORDER_PROGRESSION_ERROR:
                    if (GameObject.Find("NextCoursePayPopup") != null)
                    {
                        Destroy(GameObject.Find("NextCoursePayPopup"));
                    }

                    if (GameObject.Find("NextOrderProgressionErrorPopup") != null)
                    {
                        Destroy(GameObject.Find("NextOrderProgressionErrorPopup"));
                    }

                    Transform errorPopupTransform = Instantiate(Resources.Load<Transform>("Prefabs/PleasePayPopup"));
                    errorPopupTransform.name = "NextOrderProgressionErrorPopup";
                    if (name != null)
                    {
                        errorPopupTransform.name = name;
                    }

                    SetPurchasePopupInstanceVariables(errorPopupTransform.GetComponent<PurchasePopupScript>(), popupContext);

                    RectTransform errorPopupRectTransform = errorPopupTransform.GetComponent<RectTransform>();
                    errorPopupRectTransform.transform.SetParent(canvasTransform);
                    errorPopupRectTransform.localScale = new Vector3(1f, 1f, 1f);
                    errorPopupRectTransform.localPosition = Vector3.zero;
                    errorPopupRectTransform.offsetMin = new Vector2(0, 0);
                    errorPopupRectTransform.offsetMax = new Vector2(1, 1);

                    Transform errorBackground = errorPopupTransform.transform.Find("Background");

                    Transform errorNextButton = errorBackground.Find("Buttons").Find("NextButton");
                    Transform errorNextButton2 = errorBackground.Find("Buttons").Find("NextButton2");
                    errorNextButton.gameObject.SetActive(true);
                    errorNextButton2.gameObject.SetActive(false);

                    errorBackground.Find("Title").GetComponent<TextMeshProUGUI>().text = MCP.Text("next_order_progression_error_popovertitle01");

                    // The next button stays hidden when the link id resolves to "NOT_SET_YET",
                    // since clicking it would pass that value to Application.OpenURL.
                    if (MCP.GetAppLinkByID("paymentNextOrderProgressionErrorURL" + SolriVioUtility.GetAppTypeLinkPostfix()) == "NOT_SET_YET")
                    {
                        errorNextButton.gameObject.SetActive(false);
                    }

                    string errorText = "";
                    // Franchise-added users get text02 and everyone else gets text01; unlike the
                    // payment case, this description takes no day count.
                    if (MCP.userInfo.isFranchiseAddedUser == true)
                    {
                        errorText = MCP.Text("next_order_progression_error_popovertext02");
                    }
                    else
                    {
                        errorText = MCP.Text("next_order_progression_error_popovertext01");
                    }

                    errorBackground.Find("Description").GetComponent<TextMeshProUGUI>().text = errorText;

                    errorNextButton.Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("next_order_progression_error_button01");

                    errorBackground.Find("PrevButton").Find("Text").GetComponent<TextMeshProUGUI>().text = MCP.Text("next_order_progression_error_button02");
                    errorPopupTransform.gameObject.SetActive(true);
                    return true;
            }
        }

        // Reached when user info is null, or when the context value matches no case.
        return false;
    }
}
