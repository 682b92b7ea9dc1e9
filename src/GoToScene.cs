/*
 * Button handlers that play a click sound and then load a named scene or hide this object; a third
 * handler quits the application.
 */
using UnityEngine;

public class GoToScene : MonoBehaviour
{
    public void GoToSceneButton(string _sceneName)
    {
        // play button click
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);

        // Scene loading runs as a coroutine on this component.
        StartCoroutine(SolriVioUtility.LoadMenu(_sceneName));
    }

    public void DisableThisObject()
    {
        // play button click
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);

        gameObject.SetActive(false);
    }

    public void ExitApp()
    {
        Debug.Log("Exitting App");
        Application.Quit();
    }
}
