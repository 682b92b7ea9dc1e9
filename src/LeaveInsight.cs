/*
 * Drives a pause popup for an insight session: opening it freezes game time, loads the popup scene
 * on top of the current one and pauses audio instructions, and closing it undoes each step.
 * Leaving instead also clears SolriVioUtility.isInit, hides the InsightManager canvases and, for
 * any avatar other than index 0, the avatar, then loads a home scene chosen from the member's
 * tutorial step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class LeaveInsight : MonoBehaviour
{
    /// <summary>
    /// Scene name shared by all three methods, so opening and closing load and unload the same
    /// scene.
    /// </summary>
    public string leavingPopupScene;
    public void OpenPopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        Time.timeScale = 0;
        // Additive loading keeps the insight scene loaded underneath the popup.
        SceneManager.LoadSceneAsync(leavingPopupScene, LoadSceneMode.Additive);

        InsightManager.Instance.PauseAudioInstructions();
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        Time.timeScale = 1;
        SceneManager.UnloadSceneAsync(leavingPopupScene);

        InsightManager.Instance.ResumeAudioInstructions();
    }

    public void CloseInsight()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
        // Time.timeScale persists across scene loads, so it is reset before returning home.
        Time.timeScale = 1;
        SolriVioUtility.isInit = false;
        SceneManager.UnloadSceneAsync(leavingPopupScene);

        InsightManager im = GameObject.Find("Main Camera").GetComponent<InsightManager>();

        if (im != null)
        {
            im.localCanvas.gameObject.SetActive(false);

            if (im.demoCanvas != null && im.demoCanvas.transform.childCount > 0)
            {
                im.demoCanvas.transform.GetChild(0).gameObject.SetActive(false);
            }

            if (im.practiceCanvas != null && im.practiceCanvas.transform.childCount > 0)
            {
                im.practiceCanvas.transform.GetChild(0).gameObject.SetActive(false);
            }

            if (im.mainCanvas != null && im.mainCanvas.transform.childCount > 0)
            {
                im.mainCanvas.transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        if (AvatarController.Instance.currentAvatar != null && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
        {
            AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>().transform.parent.gameObject.SetActive(false);
        }

        StartCoroutine(SolriVioUtility.LoadMenu(GetHomeScene(), true));
    }

    // Local method to determine which home scene to return to
    private string GetHomeScene()
    {
        // Check if member has completed tutorial
        int tutorialStep = 0;
        // An unparsable or null step leaves tutorialStep at 0, so "abc" returns HomeScreen, while
        // "3" returns OnboardingChecklist.
        int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out tutorialStep);

        // If tutorial not complete (tutorialStep > 0), go to tutorial
        if (tutorialStep > 0)
        {
            return "OnboardingChecklist";
        }
        else
        {
            // Tutorial complete, go to regular home screen
            return "HomeScreen";
        }
    }
}
