/*
 * Lazily created singleton that adds the LoadingScreen scene when it first starts, then drives
 * scene changes through two global coroutines. SceneRemovalTimer briefly disables input and audio
 * in the outgoing scene. SceneTransition loads the target scene additively with activation held
 * back, shows the loading screen, unloads every other scene, allows activation at 90%, sets the
 * new scene active and calls ISceneTransitionTrigger hooks. The two state enums block new requests
 * while either coroutine runs, so only one transition proceeds at a time. Progress and
 * target-scene strings are exposed through getters.
 */
using System.Collections;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneTransitionManager
{
    /// <summary>
    /// Active from the start of SceneTransition until it ends; while Active, RequestSceneToLoad
    /// ignores new requests.
    /// </summary>
    private enum TransitionState
    {
        Inactive,
        Active
    }

    /// <summary>
    /// Active while SceneRemovalTimer runs; it also blocks new requests and, inside the load loop,
    /// decides when the loading screen may appear.
    /// </summary>
    private enum UnloadState
    {
        Inactive,
        Active
    }

    /// <summary>
    /// Name of the scene being loaded; set on request and cleared once activation is allowed.
    /// </summary>
    private string activeSceneStr = string.Empty;

    /// <summary>
    /// Latest progress text such as "45%", or empty at the start of a transition.
    /// </summary>
    private string percentLoadedStr = string.Empty;

    /// <summary>
    /// Cleared by DestroyInstance, so the next GetInstance builds a fresh manager and adds the
    /// loading screen again.
    /// </summary>
    private static SceneTransitionManager Instance;

    /// <summary>
    /// Starts as Unity's active scene at init and is replaced by each loaded target; a buildIndex
    /// of -1 means no build entry, which skips the removal timer.
    /// </summary>
    private Scene activeScene;

    private GameObject loadingScreenCanvasGameObject;

    /// <summary>
    /// Kept so the transition can stop the timer when it unloads the old scenes itself.
    /// </summary>
    private Coroutine activeUnloadCourotine;

    private UnloadState unloadState;

    private TransitionState transitionState;

    /// <summary>
    /// Set after the loading screen is shown, other scenes are unloaded and a one-second wait
    /// passes; it gates scene activation.
    /// </summary>
    private bool delayTriggered;

    /// <summary>
    /// Makes the ISceneTransitionTrigger hooks run once per transition even if the set-active loop
    /// repeats.
    /// </summary>
    private bool beforeCalled;

    private bool hasInit;

    private SceneTransitionManager()
    {
    }

    public static SceneTransitionManager GetInstance()
    {
        if (Instance == null)
        {
            Instance = new SceneTransitionManager();
            Instance.Start();
        }
        return Instance;
    }

    public static void DestroyInstance()
    {
        Instance = null;
    }

    /// <summary>
    /// Resets the state, records the current active scene and adds the LoadingScreen scene; it runs
    /// from GetInstance, and again from RequestSceneToLoad when hasInit is false.
    /// </summary>
    private void Start()
    {
        delayTriggered = false;
        unloadState = UnloadState.Inactive;
        transitionState = TransitionState.Inactive;
        activeScene = SceneManager.GetActiveScene();
        Debug.Log("Loading Screen Created");
        SceneManager.LoadScene("LoadingScreen", LoadSceneMode.Additive);
        hasInit = true;
    }

    /// <summary>
    /// Starts a transition only when none is running, no removal timer is active, and the target
    /// differs from activeScene or activeScene has no build index; otherwise the call does nothing.
    /// </summary>
    public void RequestSceneToLoad(string levelToLoad, bool setForceLoading = false, bool waitForNetwork = false)
    {
        if (hasInit)
        {
            string uniID = SolriVioUtility.GenerateUniqueID();
            MCP.Log("REACHED INNER ################# LOADING SCENE:  " + levelToLoad + " #################");
            if (transitionState == TransitionState.Inactive && unloadState == UnloadState.Inactive && (SceneManager.GetSceneByName(levelToLoad) != activeScene || activeScene.buildIndex == -1))
            {
                // The removal timer runs only when the current scene has a build index.
                if (activeScene.buildIndex != -1)
                {
                    activeUnloadCourotine = SolriVioUtility.RunGlobalCoroutine("SceneRemovalTimer", uniID, SceneRemovalTimer(uniID));
                }
                // A fresh ID is needed so each coroutine registers under its own ID.
                uniID = SolriVioUtility.GenerateUniqueID();
                SolriVioUtility.RunGlobalCoroutine("SceneTransition", uniID, SceneTransition(levelToLoad, setForceLoading, waitForNetwork, uniID));
                SetCurrentSceneText(levelToLoad);
            }
        }
        else
        {
            // Before init, the request is dropped and only Start runs, so the caller must request
            // again.
            Instance.Start();
        }
    }

    /// <summary>
    /// Disables the outgoing scene's root EventSystem and the AudioListener on its root Main
    /// Camera, so they do not clash with the incoming scene's, then holds unloadState Active for
    /// 0.1 s.
    /// </summary>
    private IEnumerator SceneRemovalTimer(string uniID = "")
    {
        unloadState = UnloadState.Active;
        GameObject[] rootGameObjects = SceneManager.GetSceneByName(activeScene.name).GetRootGameObjects();
        for (int i = 0; i < rootGameObjects.Length; i++)
        {
            if (rootGameObjects[i].name == "EventSystem")
            {
                rootGameObjects[i].SetActive(value: false);
            }
            if (rootGameObjects[i].name == "Main Camera" && rootGameObjects[i].GetComponent<AudioListener>() != null)
            {
                rootGameObjects[i].GetComponent<AudioListener>().enabled = false;
            }
        }
        yield return new WaitForSeconds(0.1f);
        unloadState = UnloadState.Inactive;
        SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
    }

    private IEnumerator SceneTransition(string levelToLoad, bool setForceLoading, bool waitForNetwork, string uniID = "")
    {
        SetCurrentLoadingPercentage(string.Empty);
        delayTriggered = false;
        beforeCalled = false;
        transitionState = TransitionState.Active;
        // Forced loading adds a half-second wait before anything else happens.
        if (setForceLoading)
        {
            yield return new WaitForSeconds(0.5f);
        }
        // A target that is already loaded skips loading; the else branch only unloads the other
        // scenes and sets it active.
        if (!SceneManager.GetSceneByName(levelToLoad).isLoaded)
        {
            AsyncOperation asyncLevelLoad = SceneManager.LoadSceneAsync(levelToLoad, LoadSceneMode.Additive);
            MCP.Log("SceneTransitionManager::StartLoadSceneAsync");
            // With activation held, Unity stops progress at 0.9, which leaves time to show the
            // loading screen and unload old scenes before the new scene activates.
            asyncLevelLoad.allowSceneActivation = false;
            // Progress 0.45 formats with F0 as "45", giving "45%".
            SetCurrentLoadingPercentage((asyncLevelLoad.progress * 100f).ToString("F0") + "%");
            while (!asyncLevelLoad.isDone)
            {
                SetCurrentLoadingPercentage((asyncLevelLoad.progress * 100f).ToString("F0") + "%");
                // Runs once per transition, after any removal timer has finished: shows the
                // loading screen without the network text, unloads every other scene, then waits a
                // second.
                if (unloadState == UnloadState.Inactive && !delayTriggered)
                {
                    SetActiveStateForLoadingScreen(isActive: true);
                    SetActiveStateForLoadingScreenNetworkText(isActive: false);
                    MCP.Log("SceneTransitionManager::UnloadAllScenes");
                    UnloadAllScenes(levelToLoad);
                    yield return new WaitForSeconds(1f);
                    delayTriggered = true;
                }
                // Activation is allowed at 90% once the delay has passed, or at once while the
                // removal timer is still active; e.g. progress 0.9 with delayTriggered true lets
                // isDone turn true on a later frame.
                if (asyncLevelLoad.progress >= 0.9f && ((unloadState == UnloadState.Inactive && delayTriggered) || unloadState == UnloadState.Active))
                {
                    asyncLevelLoad.allowSceneActivation = true;
                    Resources.UnloadUnusedAssets();
                    SetCurrentSceneText(string.Empty);
                }
                SetCurrentLoadingPercentage((asyncLevelLoad.progress * 100f).ToString("F0") + "%");
                yield return null;
            }
            // If loading finished before the loading-screen step ran, the old scenes are still
            // loaded, so the timer is stopped and they are unloaded here.
            if (!delayTriggered)
            {
                if (activeUnloadCourotine != null)
                {
                    SolriVioUtility.StopGlobalCoroutine(activeUnloadCourotine);
                }
                UnloadAllScenes(levelToLoad);
                activeUnloadCourotine = null;
                unloadState = UnloadState.Inactive;
            }
            // Each frame in which the scene path is null counts one attempt; after seven such
            // misses the loop ends and an error is logged.
            int maxAttempts = 6;
            int attempts = 0;
            while (attempts <= maxAttempts)
            {
                activeScene = SceneManager.GetSceneByName(levelToLoad);
                if (activeScene.path != null)
                {
                    SceneManager.SetActiveScene(activeScene);
                    if (SceneManager.GetActiveScene() != SceneManager.GetSceneByName(levelToLoad))
                    {
                        Debug.LogError("Current scene has failed to be set as the active scene, expect scene navigation to break");
                    }
                    else
                    {
                        if (!beforeCalled)
                        {
                            FindAndRunAllBeforeSceneTransitionFunctions();
                            beforeCalled = true;
                        }
                        // With waitForNetwork, the loading screen stays up with its network text
                        // until SolriVioUtility reports no running global coroutines.
                        while (waitForNetwork && SolriVioUtility.GetGlobalCoroutineCount() > 0)
                        {
                            SetActiveStateForLoadingScreen(isActive: true);
                            SetActiveStateForLoadingScreenNetworkText(isActive: true);
                            yield return new WaitForEndOfFrame();
                        }
                        SetActiveStateForLoadingScreen(isActive: false);
                        MCP.Log("SceneTransitionManager::SetActiveStateForLoadingScreenFalse");
                        break;
                    }
                }
                else
                {
                    attempts++;
                }
                yield return new WaitForEndOfFrame();
            }
            if (attempts > maxAttempts)
            {
                Debug.LogError("Current scene could not be found, expect scene navigation to break");
            }
            delayTriggered = false;
            transitionState = TransitionState.Inactive;
        }
        else
        {
            if (activeUnloadCourotine != null)
            {
                SolriVioUtility.StopGlobalCoroutine(activeUnloadCourotine);
            }
            UnloadAllScenes(levelToLoad);
            activeUnloadCourotine = null;
            unloadState = UnloadState.Inactive;
            SetActiveStateForLoadingScreen(isActive: false);
            // Logs only when SetActiveScene returns false and the target is still not the active
            // scene.
            if (!SceneManager.SetActiveScene(SceneManager.GetSceneByName(levelToLoad)) && SceneManager.GetActiveScene() != SceneManager.GetSceneByName(levelToLoad))
            {
                Debug.LogError("Current scene has failed to be set as the active scene, expect scene navigation to break");
            }
            transitionState = TransitionState.Inactive;
        }
        // The coroutine is declared finished before loaded scenes and the active scene are logged
        // as JSON.
        SolriVioUtility.DeclareGlobalCoroutineFinished(uniID);
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            MCP.Log("SCENE: " + JsonMapper.ToJson(SceneManager.GetSceneAt(i)));
        }
        MCP.Log("ACTIVE SCENE: " + JsonMapper.ToJson(SceneManager.GetActiveScene()));
    }

    /// <summary>
    /// Toggles every root of the LoadingScreen scene except LoadingBackgroundComponent, which keeps
    /// its state; does nothing when that scene is not loaded.
    /// </summary>
    private void SetActiveStateForLoadingScreen(bool isActive)
    {
        if (SceneManager.GetSceneByName("LoadingScreen").isLoaded)
        {
            GameObject[] rootGameObjects = SceneManager.GetSceneByName("LoadingScreen").GetRootGameObjects();
            foreach (GameObject obj in rootGameObjects)
            {
                if (obj.transform.name != "LoadingBackgroundComponent")
                {
                    obj.SetActive(isActive);
                }
            }
        }
    }

    /// <summary>
    /// Searches two levels under each LoadingScreen root: children named LoadingPopup, then their
    /// children tagged LSNetworkInfo, which get the PrimaryDark colour and are shown or hidden.
    /// </summary>
    private void SetActiveStateForLoadingScreenNetworkText(bool isActive)
    {
        if (!SceneManager.GetSceneByName("LoadingScreen").isLoaded)
        {
            return;
        }
        GameObject[] rootGameObjects = SceneManager.GetSceneByName("LoadingScreen").GetRootGameObjects();
        foreach (GameObject obj in rootGameObjects)
        {
            foreach (Transform item in obj.transform)
            {
                if (!(item.name == "LoadingPopup"))
                {
                    continue;
                }
                foreach (Transform item2 in item.transform)
                {
                    if (item2.tag == "LSNetworkInfo")
                    {
                        item2.GetComponent<TextMeshProUGUI>().color = SolriVioUtility.SetColorFromColorType(ColourBank.ColourType.PrimaryDark);
                        item2.gameObject.SetActive(isActive);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caches the LoadingScreen root named Canvas on the first call made while that scene is
    /// loaded, then stores the text returned by GetCurrentLoadingPercentage.
    /// </summary>
    private void SetCurrentLoadingPercentage(string percentageLoaded)
    {
        if (loadingScreenCanvasGameObject == null && SceneManager.GetSceneByName("LoadingScreen").isLoaded)
        {
            GameObject[] rootGameObjects = SceneManager.GetSceneByName("LoadingScreen").GetRootGameObjects();
            for (int i = 0; i < rootGameObjects.Length; i++)
            {
                if (rootGameObjects[i].name == "Canvas")
                {
                    loadingScreenCanvasGameObject = rootGameObjects[i];
                    break;
                }
            }
        }
        percentLoadedStr = percentageLoaded;
    }

    public string GetCurrentLoadingPercentage()
    {
        return percentLoadedStr;
    }

    private void SetCurrentSceneText(string setScene)
    {
        activeSceneStr = setScene;
    }

    public string GetCurrentSceneText()
    {
        return activeSceneStr;
    }

    /// <summary>
    /// Collects loaded scenes other than SceneTransitionManager, LoadingScreen, DontDestroyOnLoad
    /// and sceneToIgnore, growing the array by one per match, then starts an async unload for each
    /// with a build index without waiting for it; e.g. with LoadingScreen, Menu and Level2 loaded
    /// and Level2 ignored, only Menu is unloaded.
    /// </summary>
    private void UnloadAllScenes(string sceneToIgnore)
    {
        Scene[] scenesToUnload = new Scene[0];
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            string name = SceneManager.GetSceneAt(i).name;
            if (name != "SceneTransitionManager" && name != "LoadingScreen" && name != "DontDestroyOnLoad" && name != sceneToIgnore)
            {
                Scene[] array = (Scene[])scenesToUnload.Clone();
                scenesToUnload = new Scene[array.Length + 1];
                for (int j = 0; j < array.Length; j++)
                {
                    if (j >= scenesToUnload.Length)
                    {
                        Debug.LogError("An error has occured gathering scenes");
                    }
                    else
                    {
                        scenesToUnload[j] = array[j];
                    }
                }
                scenesToUnload[scenesToUnload.Length - 1] = SceneManager.GetSceneAt(i);
            }
        }
        for (int k = 0; k < scenesToUnload.Length; k++)
        {
            if (scenesToUnload[k].buildIndex != -1)
            {
                SceneManager.UnloadSceneAsync(scenesToUnload[k].name);
            }
        }
    }

    /// <summary>
    /// Calls DoBeforeEnterSceneTransition on every ISceneTransitionTrigger component under each
    /// root of the now-active scene; components on inactive objects are not returned by
    /// GetComponentsInChildren and so are skipped.
    /// </summary>
    private void FindAndRunAllBeforeSceneTransitionFunctions()
    {
        for (int i = 0; i < SceneManager.GetActiveScene().GetRootGameObjects().Length; i++)
        {
            GameObject gameObject = SceneManager.GetActiveScene().GetRootGameObjects()[i];
            for (int j = 0; j < gameObject.GetComponentsInChildren(typeof(ISceneTransitionTrigger)).Length; j++)
            {
                (gameObject.GetComponentsInChildren(typeof(ISceneTransitionTrigger))[j] as ISceneTransitionTrigger)?.DoBeforeEnterSceneTransition();
            }
        }
    }
}
