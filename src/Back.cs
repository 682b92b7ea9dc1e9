/*
 * Handles back navigation between menu scenes. BackButton sends each of the two history screens to
 * its parent screen, and every other non-home scene to HomeScreen. Before going home it hides a
 * non-default avatar and all environments. GoBackToHomeScreen always takes the home path and
 * always plays the click sound. The static click flag lets other code mute the next back sound.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Back : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance. When false, BackButton skips its sound, and
    /// BackButton sets it back to true only on its home path.
    /// </summary>
    public static bool click = true;

    private void Start()
    {
        // Shrinks the Icon child to 0.8 scale and shows its BackText child; nothing happens if
        // either child is missing.
        Vector3 backButtonDefaultScale = new Vector3(0.8f, 0.8f, 0.8f);
        Transform currentButton = this.transform.Find("Icon");
        if (currentButton != null)
        {
            currentButton.localScale = backButtonDefaultScale;
            Transform backText = currentButton.Find("BackText");
            if (backText != null)
            {
                backText.gameObject.SetActive(true);
            }
        }
    }

    public void BackButton()
    {
        string currentScene = SceneManager.GetActiveScene().name;

        // HomeScreen is a no-op, so no sound plays there.
        if (currentScene == "HomeScreen")
            return;

        if (click) {
            // Play click sound
            SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);
        }
        // History screens go up one level and leave the avatar, the environments and the click
        // flag untouched.
        if (currentScene == "GoalsHistoryScreen")
        {
            StartCoroutine(SolriVioUtility.LoadMenu("GoalsScreen"));
            return;
        }
        if (currentScene == "SubCategoryHistory")
        {
            StartCoroutine(SolriVioUtility.LoadMenu("Overview"));
            return;
        }
        if (AvatarController.Instance.currentAvatar != null
            && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
        {

            // Deactivates the parent of the grandchild's Animator, which is the controller's first
            // child; the grandchild must carry an Animator.
            AvatarController.Instance.transform
                .GetChild(0)
                .GetChild(0)
                .GetComponent<Animator>()
                .transform.parent.gameObject.SetActive(false);
        }
        PersonalisationManager.TurnOffAllEnvironmentsGameObject();
        StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen"));
        click = true;
    }

    public void GoBackToHomeScreen()
    {
        string currentScene = SceneManager.GetActiveScene().name;

        if (currentScene == "HomeScreen")
            return;

        // Play click sound
        SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx", 1f, 1f);

        if (AvatarController.Instance.currentAvatar != null
            && AvatarController.Instance.GetCurrentAvatarIndex() != 0)
        {
            AvatarController.Instance.transform
                .GetChild(0)
                .GetChild(0)
                .GetComponent<Animator>()
                .transform.parent.gameObject.SetActive(false);
        }
        PersonalisationManager.TurnOffAllEnvironmentsGameObject();
        StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen"));
    }
}
