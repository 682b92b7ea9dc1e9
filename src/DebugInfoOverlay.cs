/*
 * Shows a debug overlay with a logout countdown, scene-loading progress, recent network messages,
 * running coroutine names and a test title, all read from static fields that other code fills
 * through the static methods. Update draws nothing until StartDebugOverlay has set hasInit, either
 * from Start when autoStartDebugOverlay is set or from a call elsewhere. Each frame, Update either
 * shows scene-loading text and empties the network log, or shows the network panel while a
 * five-second timer from the last AddNetworkText runs and lists the coroutine entries. Outside
 * debug mode, with exerciseTester at 1, or in an exercise viewer build, every child is hidden.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugInfoOverlay : MonoBehaviour
{
    // Inspector Hooks
    // Text gameobjects
    public bool showSceneLoadingText = true;
    public bool showTestTitleText = true;
    public bool showNetworkText = true;
    public bool showCoroutineText = true;

    public bool autoStartDebugOverlay = false;
    public TextMeshProUGUI logoutText;
    public TextMeshProUGUI sceneLoadingTextObj;
    public TextMeshProUGUI testTitleTextObj;
    public TextMeshProUGUI networkDataInfo;
    public TextMeshProUGUI runningCoroutineInfo;
    public ScrollRect networkScrollRectGameObject;
    public ScrollRect coroutineScrollRectGameObject;

    /// <summary>
    /// Static, like the lists and timer below, so callers can set it without a reference to the
    /// overlay, and the value outlives any one overlay instance.
    /// </summary>
    private static string testTitle = "";

    // Network stuff
    private bool hasInit = false;
    private Idle idleScript;
    /// <summary>
    /// Holds at most 25 lines, and AddNetworkText drops the oldest when it is full; it stays null
    /// until the first AddNetworkText call creates it.
    /// </summary>
    private static List<string> networkDataEntries;
    private static List<string> allActiveCoroutines;
    /// <summary>
    /// Seconds left to show the network panel; each AddNetworkText resets it to 5, and Update
    /// counts it down only while no scene is loading.
    /// </summary>
    private static float timer = 0f;

    void Start()
    {
        if (autoStartDebugOverlay == true)
            StartDebugOverlay();

        // Fetched here and again in Update while still null, so the logout countdown can appear
        // once an object named MCP with Idle exists.
        idleScript = GameObject.Find("MCP").GetComponent<Idle>();

        // Hack as it was not always initialising at the bottom.
        networkScrollRectGameObject.gameObject.SetActive(false);
        networkScrollRectGameObject.gameObject.SetActive(true);

        coroutineScrollRectGameObject.gameObject.SetActive(false);
        coroutineScrollRectGameObject.gameObject.SetActive(true);
    }

    /// <summary>
    /// Outside debug mode this hides the whole overlay. In debug mode it destroys this overlay when
    /// the object found under the name DebugCanvas is a different one, leaving a single overlay.
    /// hasInit is set in every case, including just before a Destroy takes effect at the end of the
    /// frame.
    /// </summary>
    public void StartDebugOverlay()
    {
        // Clear old debug overlay
        if (!MCP.isDebug)
        {
            // test title text is persistent, this assures that is left empty outside debug window
            if (testTitleTextObj.text == "###TestTitleInfo###")
            {
                testTitleTextObj.text = testTitle;
            }

            // Deactivating the object stops Unity calling Update on it, so nothing is redrawn
            // until it is activated again.
            gameObject.SetActive(false);
        }
        else if (GameObject.Find("DebugCanvas") != null && GameObject.Find("DebugCanvas") != gameObject)
            Destroy(gameObject);

        // PushCoroutineInfoArray may already have supplied the list, so one is created here only
        // while it is still null, which lets Update iterate it.
        if (allActiveCoroutines == null)
            allActiveCoroutines = new List<string>();

        hasInit = true;
    }

    void Update()
    {
        // Runs every frame, even before hasInit, and rebinds the canvas to the camera named
        // DebugCanvasCamera whenever one exists.
        if (GameObject.Find("DebugCanvasCamera") != null)
            this.GetComponent<Canvas>().worldCamera = GameObject.Find("DebugCanvasCamera").GetComponent<Camera>();

        if (hasInit)
        {
            if (MCP.isDebug && MCP.exerciseTester != 1 && !BuildID.IsExerciseViewerBuild())
            {
                // Every child is switched on each frame, and the branches below then hide the
                // panels that should not show, so visibility follows the flags on every frame.
                for (int i = 0; i < transform.childCount; i++)
                    transform.GetChild(i).gameObject.SetActive(true);

                // Get Idle script if we don't have it
                if (idleScript == null)
                {
                    GameObject idleObj = GameObject.Find("MCP");
                    if (idleObj != null)
                    {
                        idleScript = idleObj.GetComponent<Idle>();
                    }
                }

                // idle script is active
                if (idleScript != null)
                {
                    if (MCP.exerciseTester != 1)
                    {
                        logoutText.gameObject.SetActive(true);
                        logoutText.text = "Logout: " + idleScript.SecondsTillLogout.ToString("F0") + " sec";
                    }
                    else
                    {
                        logoutText.gameObject.SetActive(false);
                    }
                }

                // Scene Loading Info
                if (!string.IsNullOrEmpty(SceneTransitionManager.GetInstance().GetCurrentSceneText()))
                {
                    if (sceneLoadingTextObj.gameObject.activeSelf == false)
                        sceneLoadingTextObj.gameObject.SetActive(showSceneLoadingText);

                    sceneLoadingTextObj.text = "Loading Scene: " + SceneTransitionManager.GetInstance().GetCurrentSceneText() + " " + SceneTransitionManager.GetInstance().GetCurrentLoadingPercentage();

                    // While a scene loads the network log is emptied, so entries added before or
                    // during loading are not shown afterwards; the timer keeps running.
                    if (networkDataEntries != null)
                        networkDataEntries.Clear();
                    networkDataInfo.text = string.Empty;
                }
                else
                {
                    // Network Data
                    if (timer > 0f)
                    {
                        // Example: an AddNetworkText call sets timer to 5, so the panel shows for
                        // about five seconds of frames with no new entries and then hides.
                        timer -= Time.deltaTime;
                        networkDataInfo.text = GetNetworkTextUsingEntries();
                        networkDataInfo.gameObject.SetActive(showNetworkText);
                        if (networkScrollRectGameObject != null)
                            networkScrollRectGameObject.gameObject.SetActive(showNetworkText);
                    }
                    else
                    {
                        networkDataInfo.gameObject.SetActive(false);
                        if (networkScrollRectGameObject != null)
                            networkScrollRectGameObject.gameObject.SetActive(false);
                    }

                    // Coroutine Info
                    if (allActiveCoroutines != null && showCoroutineText == true)
                    {
                        runningCoroutineInfo.text = string.Empty;
                        // Rebuilt from the list every frame, one entry per line, so the text
                        // reflects whatever list PushCoroutineInfoArray last supplied.
                        foreach (string res in allActiveCoroutines)
                        {
                            runningCoroutineInfo.text += res + "\n";
                        }
                    }
                    else
                    {
                        runningCoroutineInfo.text = string.Empty;
                        runningCoroutineInfo.gameObject.SetActive(false);
                    }

                    if (sceneLoadingTextObj.gameObject.activeSelf == true)
                        sceneLoadingTextObj.gameObject.SetActive(false);

                    sceneLoadingTextObj.text = string.Empty;
                }

                testTitleTextObj.text = testTitle;
                testTitleTextObj.gameObject.SetActive(showTestTitleText);

                // A normalized position of 0 is the bottom of a ScrollRect, so both panels stay
                // scrolled to their newest lines each frame.
                if (networkScrollRectGameObject != null)
                    networkScrollRectGameObject.verticalNormalizedPosition = 0f;
                if (coroutineScrollRectGameObject != null)
                    coroutineScrollRectGameObject.verticalNormalizedPosition = 0f;
            }
            else
            {
                for (int i = 0; i < transform.childCount; i++)
                    transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    //--------------------------------------------------------------------- Test title
    public static void SetTestTitleText(string _testTitle)
    {
        testTitle = _testTitle;
    }


    //--------------------------------------------------------------------- Network Data
    // Using a list of strings.
    public static void AddNetworkText(string networkText)
    {
        if (networkDataEntries == null)
            networkDataEntries = new List<string>();

        // Example: with 25 entries stored, the 26th call removes index 0 before adding, so the
        // count stays at 25.
        if (networkDataEntries.Count == 25)
            networkDataEntries.RemoveAt(0);

        networkDataEntries.Add(networkText);
        timer = 5f;
    }

    private static string GetNetworkTextUsingEntries()
    {
        string output = "";
        foreach (string networkData in networkDataEntries)
        {
            output += networkData + "\n";
        }
        return output;
    }
    //--------------------------------------------------------------------- End Network Data


    //--------------------------------------------------------------------- Coroutine Data
    public static void PushCoroutineInfoArray(List<string> _activeCoroutineInfoArray)
    {
        // Stores the caller's list reference, not a copy, so later changes the caller makes to
        // that list appear in the overlay on the next frame.
        allActiveCoroutines = _activeCoroutineInfoArray;
    }
    //--------------------------------------------------------------------- End Coroutine Data

}
