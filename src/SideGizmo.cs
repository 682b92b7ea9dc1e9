/*
 * Slides a side menu panel on and off the screen and opens the screens behind its buttons.
 * MoveSideGizmo flips gizmoOpen and starts SlideOn or SlideOff; these move the panel 340 local
 * units down or back up and clear gizmoMoving when they finish. While gizmoMoving is set, further
 * presses are ignored. Each button handler plays a click, calls MoveSideGizmo to toggle the panel
 * back, and then instantiates a prefab or opens a URL.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class SideGizmo : MonoBehaviour
{
	public GameObject localCanvas;
    public Button accountButton;
    public Button inviteButton;
    public Button remindersButton;
    public TextMeshProUGUI versionTextObj;
	public GameObject blocker;

	private bool gizmoOpen = false;
	private bool gizmoMoving = false;

    void Start() 
	{
		// Falls back to the scene object named "Canvas"; MoveSideGizmo falls back again to the
		// parent's Canvas.
		if (localCanvas == null)
			localCanvas = GameObject.Find("Canvas");

        versionTextObj.text = MCP.Text("hamburger_version") + " 1.49.002";
    }
	
	void Update()
	{
		// The blocker appears only while the panel is fully open, never during a slide.
		blocker.gameObject.SetActive (gizmoOpen && !gizmoMoving);
	}
	
	public void MoveSideGizmo()
	{
        if (!gizmoMoving)
        {
            SoundManager.Instance.PlaySound(SoundManager.buttonClick);

            // The reminders button is visible only on builds that are neither desktop nor Amazon.
            // The three scenes below and exercise testers get it non-interactable.
            remindersButton.gameObject.SetActive(!BuildID.IsDesktopBuild() && !BuildID.IsAmazonBuild());

            if (SceneManager.GetActiveScene().name == "InsightIntro_Screen" ||
                SceneManager.GetActiveScene().name == "OnboardingChecklist" ||
                SceneManager.GetActiveScene().name == "OblavanSessions_Screen")
            {
                remindersButton.interactable = false;
            }

            if (MCP.exerciseTester == 1)
            {
                inviteButton.interactable = false;
                remindersButton.interactable = false;
            }

            gizmoOpen = !gizmoOpen;
            if (localCanvas == null)
                localCanvas = transform.parent.GetComponent<Canvas>().gameObject;

            if (localCanvas != null)
            {
                if (gizmoOpen)
                    StartCoroutine(SlideOn());
                else
                    StartCoroutine(SlideOff());
            }
        }
    }

    private IEnumerator SlideOn()
    {
        gizmoMoving = true;
        // Both positions are read from the current position, so repeated slides move the panel by
        // a fixed 340 units each way.
        Vector3 offscreenpos = transform.localPosition;
        Vector3 onscreenpos = transform.localPosition - new Vector3(0, 340, 0);
        yield return AnimateHelper.SmoothStepGameObjectPosition(gameObject, offscreenpos, onscreenpos, 4);
        gizmoMoving = false;
    }

    private IEnumerator SlideOff()
    {
        gizmoMoving = true;
        Vector3 onscreenpos = transform.localPosition;
        Vector3 offscreenpos = transform.localPosition + new Vector3(0, 340, 0);
        yield return AnimateHelper.SmoothStepGameObjectPosition(gameObject, onscreenpos, offscreenpos, 4);
        gizmoMoving = false;
    }

    public void OnInviteButtonPress()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        MoveSideGizmo();

        Transform inviteCanvas = Instantiate(Resources.Load<Transform>("Prefabs/InviteCanvas"));
        inviteCanvas.name = "InviteCanvas";
    }

    public void OnSettingsButtonPress()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        MoveSideGizmo();

        Transform settingsCanvas = Instantiate(Resources.Load<Transform>("Prefabs/SettingsCanvas"));
        settingsCanvas.name = "SettingsCanvas";
    }

    public void OnRemindersButtonPress()
    {
        SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        MoveSideGizmo();

        // Parents the popup to "Canvas" and then to "RootCanvas"; when both exist, RootCanvas wins
        // because it is set last.
        GameObject reminders = Instantiate(Resources.Load<GameObject>("Prefabs/GUI Elements/RemindersPopup"));
        RectTransform rect = reminders.GetComponent<RectTransform>();
        if (GameObject.Find("Canvas") != null)
        {
            reminders.transform.SetParent(GameObject.Find("Canvas").transform);
        }

        if (GameObject.Find("RootCanvas") != null)
        {
            reminders.transform.SetParent(GameObject.Find("RootCanvas").transform);
        }
        // Resets scale, position, rotation and offsets after reparenting so that the popup fills
        // its new parent's rect.
        rect.localScale = new Vector3(1, 1, 1);
        rect.localPosition = new Vector3(-1, -1, -1);
        rect.localRotation = Quaternion.identity;
        rect.offsetMin = new Vector2(0, 0);
        rect.offsetMax = new Vector2(1, 1);
    }

	public void OnAccountButtonPress()
	{
		SoundManager.Instance.PlaySound(SoundManager.buttonClick);
        MoveSideGizmo();

        Application.OpenURL(MCP.GetAppLinkByID("accountURL" + SolriVioUtility.GetAppTypeLinkPostfix()));
    }
}
