using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SupportPopup : MonoBehaviour
{
    public Transform supportButton;
    public Transform informationButton;
    public Transform welcomeVideoButton;
    public static string supportPopupScene = "ContactScreen";

    private void Awake()
    {
        if(!SolriVioUtility.isInit)
            StartCoroutine(SolriVioUtility.Init());
    }


    void Update()
    {
        bool isActive = SceneManager.GetActiveScene().name == "OnboardingChecklist" || SceneManager.GetActiveScene().name == "OblavanSessions_Screen";
        informationButton.GetComponent<Button>().interactable = !isActive;
        welcomeVideoButton.GetComponent<Button>().interactable = !isActive;
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        UnloadSupport();
    }

    public void OpenSupportLink()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
#if !UNITY_EDITOR && UNITY_IOS
        UnSubscriptionController.ResetBadgeCount();
#endif
        Application.OpenURL(MCP.GetAppLinkByID("supportLink" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }

    public void OpenInstructions()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        Application.OpenURL(MCP.GetAppLinkByID("programInstructionsLink" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }



    public void OpenWelcomeVideo()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        UnloadSupport();
        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
        {
            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
        }
        PersonalisationManager.TurnOffAllEnvironmentsGameObject();
        NewVideoPlayerController.rewatchVideo = true;
        StartCoroutine(SolriVioUtility.LoadMenu("NewVideoPlayer", false));
    }

    void UnloadSupport()
    {
        SceneManager.UnloadSceneAsync(supportPopupScene);
    }
}
