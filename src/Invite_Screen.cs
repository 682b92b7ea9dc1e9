/*
 * Drives an invite form with first name, last name and email fields plus a product dropdown. Start
 * fills the dropdown, caches each field's Empty/Invalid/Valid indicator children and hides social
 * share buttons whose links aren't configured. After that, Update moves keyboard focus and
 * re-validates all three fields every frame, enabling the send button only when all pass and a
 * product is chosen. Sending switches to a progress panel and hands success and failure callbacks
 * to MCP.SendInviteEmail, which retries on failure. Cancelling may update the badge collection and
 * refresh home screen pips before the screen is destroyed.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;

public class Invite_Screen : MonoBehaviour
{

    public TMP_InputField firstNameField;
    public TMP_InputField lastNameField;
    public TMP_InputField emailField;
    public Button facebookShareButton;
    public Button twitterShareButton;
    public TMP_Dropdown productSelection;
    public TextMeshProUGUI shareSocialSubtitle;
    public Button sendEmailInviteButton;
    public GameObject invitePanel;
    public GameObject progressPanel;
    public GameObject localCanvas;

    private GameObject firstEmptyObj;
    private GameObject firstInvalidObj;
    private GameObject firstValidObj;

    private GameObject lastEmptyObj;
    private GameObject lastInvalidObj;
    private GameObject lastValidObj;
    
    private GameObject emailEmptyObj;
    private GameObject emailInvalidObj;
    private GameObject emailValidObj;
    
    /// <summary>
    /// Recounted every frame in Update; 3 means all three fields passed.
    /// </summary>
    private int numberValid;
    /// <summary>
    /// Dropdown index. 0 is the title option, so 0 means no product has been chosen.
    /// </summary>
    private int productSelected;
    /// <summary>
    /// App type numbers for dropdown entries 1 onward; entry n maps to productList[n - 1].
    /// </summary>
    private List<int> productList;
    /// <summary>
    /// Set at the end of Start so that Update doesn't touch the indicator objects before they are
    /// looked up.
    /// </summary>
    private bool init;
    private void Start()
    {
        // Starts utility initialisation as a coroutine; Start carries on without waiting for it.
        if (!SolriVioUtility.isInit)
        {
            StartCoroutine(SolriVioUtility.Init());
        }
        
        if (productSelection != null)
        {
            productList = new List<int>();
            
            productList.Add(6);
            productList.Add(3);
            productList.Add(4);
            productList.Add(5);
            
            List<string> optionList = new List<string>();
            // The title option comes first, which keeps dropdown indexes one ahead of productList.
            optionList.Add(MCP.Text("invite_product_title01"));

            foreach (int i in productList)
            {
                // Each key takes a two-digit suffix, e.g. app type 6 gives
                // "invite_product_type06".
                optionList.Add(MCP.Text("invite_product_type" + i.ToString("D2")));
            }
            
            productSelection.AddOptions(optionList);
        }
        
        // The dismiss button only appears once a send has finished.
        progressPanel.transform.Find("DismissButton").gameObject.SetActive(false);

        firstEmptyObj = firstNameField.transform.Find("Empty").gameObject;
        firstInvalidObj = firstNameField.transform.Find("Invalid").gameObject;
        firstValidObj = firstNameField.transform.Find("Valid").gameObject;

        lastEmptyObj = lastNameField.transform.Find("Empty").gameObject;
        lastInvalidObj = lastNameField.transform.Find("Invalid").gameObject;
        lastValidObj = lastNameField.transform.Find("Valid").gameObject;

        emailEmptyObj = emailField.transform.Find("Empty").gameObject;
        emailInvalidObj = emailField.transform.Find("Invalid").gameObject;
        emailValidObj = emailField.transform.Find("Valid").gameObject;
        
        // A link that still holds the NOT_SET_YET sentinel hides its button. The shared subtitle
        // is hidden if either link is missing.
        if (MCP.GetAppLinkByID("facebookShareSiteURL" +  SolriVioUtility.GetAppTypeLinkPostfix()) == "NOT_SET_YET")
        {
            facebookShareButton.gameObject.SetActive(false);
            shareSocialSubtitle.gameObject.SetActive(false);
        }
        
        if (MCP.GetAppLinkByID("twitterShareSiteURL" +  SolriVioUtility.GetAppTypeLinkPostfix()) == "NOT_SET_YET")
        {
            twitterShareButton.gameObject.SetActive(false);
            shareSocialSubtitle.gameObject.SetActive(false);
        }

        init = true;
    }

    /// <summary>
    /// Tab and Down move focus forward through first name, last name and email, wrapping back to
    /// first name. Up and Shift+Tab move backward.
    /// </summary>
    private void ProcessKeyPresses()
    {
        bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        if (Input.GetKeyDown(KeyCode.Tab) && !shiftHeld)
        {
            if (firstNameField.isFocused)
            {
                lastNameField.ActivateInputField();
            }
            else if (lastNameField.isFocused)
            {
                emailField.ActivateInputField();
            }
            else if (emailField.isFocused)
            {
                firstNameField.ActivateInputField();
            }
        }
        
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            if (firstNameField.isFocused)
            {
                lastNameField.ActivateInputField();
            }
            else if (lastNameField.isFocused)
            {
                emailField.ActivateInputField();
            }
            else if (emailField.isFocused)
            {
                firstNameField.ActivateInputField();
            }
        }
        
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            if (firstNameField.isFocused)
            {
                emailField.ActivateInputField();
            }
            else if (lastNameField.isFocused)
            {
                firstNameField.ActivateInputField();
            }
            else if (emailField.isFocused)
            {
                lastNameField.ActivateInputField();
            }
        }

        // Shift+Tab is handled apart from plain Tab, which the first block skips when shift is
        // held.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (shiftHeld)
            {
                if (firstNameField.isFocused)
                {
                    emailField.ActivateInputField();
                }

                if (lastNameField.isFocused)
                {
                    firstNameField.ActivateInputField();
                }

                if (emailField.isFocused)
                {
                    lastNameField.ActivateInputField();
                }
            }
        }
    }

    private void Update()
    {
        if (init)
        {
            ProcessKeyPresses();
            
            numberValid = 0;
            // A name is valid when it is non-empty, has no double space and isn't a single space:
            // "Ann Lee" passes, while "Ann  Lee" and " " don't.
            if(firstNameField.text.Length == 0)
            {
                firstEmptyObj.SetActive(true);
                firstInvalidObj.SetActive(false);
                firstValidObj.SetActive(false);
            }
            else if(firstNameField.text.Length != 0 && !firstNameField.text.Contains("  ") && firstNameField.text != " ")
            {
                numberValid++;
                firstEmptyObj.SetActive(false);
                firstInvalidObj.SetActive(false);
                firstValidObj.SetActive(true);
            }
            else
            {
                firstEmptyObj.SetActive(false);
                firstInvalidObj.SetActive(true);
                firstValidObj.SetActive(false);
            }

            if(lastNameField.text.Length == 0)
            {
                lastEmptyObj.SetActive(true);
                lastInvalidObj.SetActive(false);
                lastValidObj.SetActive(false);
            }
            else if(lastNameField.text.Length != 0 && !lastNameField.text.Contains("  ") && lastNameField.text != " ")
            {
                numberValid++;
                lastEmptyObj.SetActive(false);
                lastInvalidObj.SetActive(false);
                lastValidObj.SetActive(true);
            }
            else
            {
                lastEmptyObj.SetActive(false);
                lastInvalidObj.SetActive(true);
                lastValidObj.SetActive(false);
            }

            if(emailField.text.Length == 0)
            {
                emailEmptyObj.SetActive(true);
                emailInvalidObj.SetActive(false);
                emailValidObj.SetActive(false);
            }
            else if(emailField.text.Length != 0 && IsEmailValid(emailField.text))
            {
                numberValid++;
                emailEmptyObj.SetActive(false);
                emailInvalidObj.SetActive(false);
                emailValidObj.SetActive(true);
            }
            else if(emailField.text.Length != 0 && !IsEmailValid(emailField.text))
            {
                emailEmptyObj.SetActive(false);
                emailInvalidObj.SetActive(true);
                emailValidObj.SetActive(false);
            }

            // Only writes interactable when it differs from the wanted state.
            if (numberValid == 3 && productSelected > 0)
            {
                if (!sendEmailInviteButton.interactable)
                {
                    sendEmailInviteButton.interactable = true;
                }
            }
            else
            {
                if (sendEmailInviteButton.interactable)
                {
                    sendEmailInviteButton.interactable = false;
                }
            }
        }
    }

    private bool IsEmailValid(string email)
    {
        // Return true if email is in valid e-mail format. 
        return (new System.Text.RegularExpressions.Regex(@"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$")).Match(email).Success;    
    }
    
    public void OpenFacebookShare()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
        Application.OpenURL(MCP.GetAppLinkByID("facebookShareSiteURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }
    
    public void OpenTwitterShare()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
        Application.OpenURL(MCP.GetAppLinkByID("twitterShareSiteURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }

    /// <summary>
    /// Wired to the dropdown; Update reads productSelected to decide whether sending is allowed.
    /// </summary>
    public void OnProductValueChanged(int value)
    {
        productSelected = value;
        Debug.LogWarning("Product Value: " + value);
    }
    
    public void OnSendClicked()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
        invitePanel.SetActive(false);
        progressPanel.SetActive(true);
        progressPanel.transform.Find("Sending").gameObject.SetActive(true);
        progressPanel.transform.Find("DismissButton").gameObject.SetActive(false);
        // The send button is only enabled when productSelected is above 0, so productSelected - 1
        // indexes productList. The name is sent as first and last name joined by a space, and the
        // retry count starts at 0.
        StartCoroutine(MCP.SendInviteEmail(SendInviteEmailSuccess, SendInviteEmailFailed, emailField.text, firstNameField.text + " " + lastNameField.text, productList[productSelected - 1], 0));
    }

    private void SendInviteEmailSuccess()
    {
        progressPanel.transform.Find("Sending").gameObject.SetActive(false);
        progressPanel.transform.Find("Succeeded").gameObject.SetActive(true);
        progressPanel.transform.Find("DismissButton").gameObject.SetActive(true);
        // Clearing the fields and the product makes Update disable the send button again.
        firstNameField.text = lastNameField.text = emailField.text = "";
        productSelected = 0;
        if (productSelection == null)
        {
            Debug.LogWarning("Product Selection is null");
        }    
        productSelection.value = 0;
        productSelection.RefreshShownValue();
    }
    
    /// <summary>
    /// Receives the retry number and the original request. Above 3 it shows the Failure state;
    /// otherwise it reissues the same send with the number it received and the original success
    /// callback.
    /// </summary>
    private void SendInviteEmailFailed(int _retryNumber, string email, string name, int productAppType, System.Action success)
    {
        if (_retryNumber > 3)
        {
            progressPanel.transform.Find("Sending").gameObject.SetActive(false);
            progressPanel.transform.Find("Failure").gameObject.SetActive(true);
            progressPanel.transform.Find("DismissButton").gameObject.SetActive(true);
        }
        else
        {
            StartCoroutine(MCP.SendInviteEmail(success, SendInviteEmailFailed, email, name, productAppType, _retryNumber));
        }
    }
    
    public void Cancel()
    {
        CancelProcess();
    }
    
    private void CancelProcess()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
        // With rewards enabled, the badge collection update runs first and the screen is destroyed
        // from its success path; otherwise the screen closes at once.
        if (SolriVioUtility.ShouldHaveRewardsFunctionality())
        {
            // Passes this screen as the canvas and an empty target JSON, starting at retry 0.
            StartCoroutine(MCP.UpdateBadgeCollection(UpdateBadgeCollectionSuccess, UpdateBadgeCollectionFailed, gameObject, "", 0));    
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void UpdateBadgeCollectionSuccess()
    {
        HomeScreen homeScreen;
        // When a UICamera with a HomeScreen exists, personalisation data is fetched again so its
        // notification pips can be rebuilt. Destruction waits for that fetch's success callback,
        // and HomeScreen's own handler takes the failure.
        if ((GameObject.Find("UICamera") != null) && (GameObject.Find("UICamera").GetComponent<HomeScreen>() != null))
        {
            homeScreen = GameObject.Find("UICamera").GetComponent<HomeScreen>();
            StartCoroutine(MCP.GetAppPersonalisationData((() =>
            {
                homeScreen.appDashboardNotificationsManager.InitialiseDashboardNotificationPips();
                Destroy(gameObject);
            }), homeScreen.GetAppDashboardNotificationDataFailed));    
        }
        else
        {
            Destroy(gameObject);
        }
        
    }
    
    /// <summary>
    /// Restarts the retry count at 0, so each retry from the error popup gets a fresh round of
    /// automatic attempts.
    /// </summary>
    private void RetryUpdateBadgeCollection(GameObject canvas, string targetInformationJSON, System.Action success)
    {
        UpdateBadgeCollectionFailed(0, canvas, targetInformationJSON, success);
    }
    
    private void UpdateBadgeCollectionFailed(int _retryNumber, GameObject canvas, string targetInformationJSON, System.Action success)
    {
        // Once the retry number exceeds 3, an error popup on localCanvas offers a retry through
        // RetryUpdateBadgeCollection.
        if (_retryNumber > 3)
        {
            MCP.CreateErrorPopup(RetryUpdateBadgeCollection, canvas, targetInformationJSON, success, localCanvas);
        }
        else
        {
            StartCoroutine(MCP.UpdateBadgeCollection(success, UpdateBadgeCollectionFailed, canvas, targetInformationJSON, _retryNumber));
        }
    }

    /// <summary>
    /// Returns the progress panel's children to their Sending layout before hiding it, so the next
    /// send starts from the same state.
    /// </summary>
    public void DismissProgressPanel()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1.0f, 1.0f);
        progressPanel.transform.Find("Sending").gameObject.SetActive(true);
        progressPanel.transform.Find("Succeeded").gameObject.SetActive(false);
        progressPanel.transform.Find("Failure").gameObject.SetActive(false);
        progressPanel.transform.Find("DismissButton").gameObject.SetActive(false);
        progressPanel.SetActive(false);
        invitePanel.SetActive(true);
    }
}
