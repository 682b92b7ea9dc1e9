/*
 * Runs coroutines on a single shared GameObject created on demand and keeps a registry of them.
 * RunGlobalCoroutine records each coroutine with a name, an ID and a wait flag, then starts it
 * through CoroutineHandler. The entry is removed later through DeclareGlobalCoroutineFinished, by
 * the coroutine itself or a caller, or through StopGlobalCoroutine. The registry feeds
 * GetCoroutineCount and a list of names pushed to DebugInfoOverlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Thin MonoBehaviour that lets the manager, which is not a MonoBehaviour, start and stop
/// coroutines on its host object.
/// </summary>
public class CoroutineHandler : MonoBehaviour
{
    public Coroutine StartNewCoroutine(IEnumerator currentCoroutine)
    {
        return StartCoroutine(currentCoroutine);
    }

    public void StopNewCoroutine(IEnumerator currentCoroutine)
    {
        StopCoroutine(currentCoroutine);
    }
}

/// <summary>
/// Lazy singleton: GetInstance creates the instance on the first call, and the private constructor
/// stops other code from making one.
/// </summary>
public class CoroutineManager
{
    private CoroutineManager() { }

    /// <summary>
    /// Registry of running coroutines. It stays null until the first RunGlobalCoroutine, and
    /// entries are replaced rather than edited because CoroutineMetaData has no setters.
    /// </summary>
    List<CoroutineMetaData> allActiveCoroutines;

    private static CoroutineManager instance;
    /// <summary>
    /// Static host object, created by CheckGameobject the first time any method needs it.
    /// </summary>
    private static GameObject couGameObject;
    /// <summary>
    /// Lines shown in the debug overlay: a header followed by one name per registered coroutine, or
    /// empty when none remain.
    /// </summary>
    private List<string> debugInfo;

    public static CoroutineManager GetInstance()
    {
        if (instance == null)
        {
            instance = new CoroutineManager();
        }
        return instance;
    }

    public Coroutine RunGlobalCoroutine(string name, string thisID, IEnumerator coroutineToRun, bool waitForEnd)
    {
        if (CheckGameobject())
        {
            // The coroutine is recorded before it starts, so one that finishes in its first step
            // and reports itself done finds its entry; the handle is stored once it is known.
            CoroutineMetaData cmd = new CoroutineMetaData(name, thisID, coroutineToRun, null, waitForEnd);
            if (allActiveCoroutines == null)
            {
                allActiveCoroutines = new List<CoroutineMetaData>();
            }
            allActiveCoroutines.Add(cmd);
            Debug.Log("[#0001] Coroutine added: " + name + " - Coroutine count: " + allActiveCoroutines.Count);

            AddLineToDebugText(name);

            Coroutine cou = couGameObject.GetComponent<CoroutineHandler>().StartNewCoroutine(coroutineToRun);
            // IndexOf returns -1 if the coroutine already declared itself finished during its
            // first step; in that case no entry is re-added.
            int index = allActiveCoroutines.IndexOf(cmd);
            if (index >= 0)
            {
                // The recorded entry is swapped for one carrying the handle, so lookups by
                // Coroutine can find it.
                allActiveCoroutines[index] = new CoroutineMetaData(name, thisID, coroutineToRun, cou, waitForEnd);
            }
            return cou;
        }
        else
        {
            Debug.LogError("Could not load Coroutine Handler");
            return null;
        }
    }

    public void StopGlobalCoroutine(IEnumerator coroutineToStop)
    {
        if (CheckGameobject())
        {
            // The registry entry is matched by the same IEnumerator reference that was passed to
            // RunGlobalCoroutine.
            couGameObject.GetComponent<CoroutineHandler>().StopCoroutine(coroutineToStop);
            DeclareGlobalCoroutineFinished(coroutineToStop);
        }
        else
        {
            Debug.LogError("Could not load Coroutine Handler");
        }
    }

    public void StopGlobalCoroutine(Coroutine coroutineToStop)
    {
        if (CheckGameobject())
        {
            couGameObject.GetComponent<CoroutineHandler>().StopCoroutine(coroutineToStop);
            DeclareGlobalCoroutineFinished(coroutineToStop);
        }
        else
        {
            Debug.LogError("Could not load Coroutine Handler");
        }
    }

    bool CheckGameobject()
    {
        // Unity's null check is also true for a destroyed object, so a host destroyed since the
        // last call is rebuilt with a new handler.
        if (couGameObject == null)
        {
            couGameObject = new GameObject();
            couGameObject.name = "Coroutine Manager";
            couGameObject.AddComponent<CoroutineHandler>();
            couGameObject.AddComponent<DontDestroyOnLoad>();
        }
        if (couGameObject != null)
        {
            return true;
        }
        return false;
    }


    //Call from the Co that has finished running
    public void DeclareGlobalCoroutineFinished(string _id)
    {
        // Nothing has been run yet when the list is still null, so there is nothing to remove.
        if (allActiveCoroutines == null)
        {
            return;
        }
        // Walks backwards so that removing an entry does not shift entries not yet checked; every
        // entry with the ID is removed, so two runs sharing one ID both go.
        for (int i = allActiveCoroutines.Count - 1; i >= 0; i--)
        {
            if (allActiveCoroutines[i].GetID() == _id)
            {
                string name = allActiveCoroutines[i].GetName();

                allActiveCoroutines.Remove(allActiveCoroutines[i]);
                Debug.Log("[#0001] Coroutine removed: " + name + " - Coroutine count: " + allActiveCoroutines.Count);
                RemoveLineFromDebugText(name);
            }
        }
    }
    /// <summary>
    /// Matches by enumerator reference; StopGlobalCoroutine(IEnumerator) relies on this.
    /// </summary>
    public void DeclareGlobalCoroutineFinished(IEnumerator _cou)
    {
        for (int i = allActiveCoroutines.Count - 1; i >= 0; i--)
        {
            if (allActiveCoroutines[i].GetIEnumeratior() == _cou)
            {
                string name = allActiveCoroutines[i].GetName();

                allActiveCoroutines.Remove(allActiveCoroutines[i]);
                Debug.Log("[#0001] Coroutine removed: " + name + " - Coroutine count: " + allActiveCoroutines.Count);
                RemoveLineFromDebugText(name);
            }
        }
    }

    public void DeclareGlobalCoroutineFinished(Coroutine _cou)
    {
        for (int i = allActiveCoroutines.Count - 1; i >= 0; i--)
        {
            if (allActiveCoroutines[i].GetCoroutine() == _cou)
            {
                string name = allActiveCoroutines[i].GetName();


                allActiveCoroutines.Remove(allActiveCoroutines[i]);
                Debug.Log("[#0001] Coroutine removed: " + name + " - Coroutine count: " + allActiveCoroutines.Count);
                RemoveLineFromDebugText(name);
            }
        }
    }


    /// <summary>
    /// Counts only entries created with waitForEnd true, so three running with one flagged gives 1.
    /// It returns 0 with a warning before any coroutine has run.
    /// </summary>
    public int GetCoroutineCount()
    {
        if (allActiveCoroutines != null)
        {

            int actualCoroutinesCount = 0;

            foreach (var CMD in allActiveCoroutines)
            {
                if (CMD.GetWaitForEnd())
                {
                    actualCoroutinesCount++;
                }
            }
            return actualCoroutinesCount;
        }
        else
        {
        Debug.LogWarning("Coroutine manager has not been accessed at this point");
            return 0;
        }
    }




    private void AddLineToDebugText(string _strToAdd)
    {
        if(debugInfo == null)
        {
            debugInfo = new List<string>();
        }

        // The header is added only when the list is empty, so it appears once at the top.
        if(debugInfo.Count <= 0)
        {
            debugInfo.Add("Active Global Coroutines: ");
        }
        debugInfo.Add(_strToAdd);


        DebugInfoOverlay.PushCoroutineInfoArray(debugInfo);
    }

    private void RemoveLineFromDebugText(string _strToRemove)
    {
        if (debugInfo == null)
        {
            debugInfo = new List<string>();
        }
        // Removes the first line equal to the name, so with two coroutines of one name, one line
        // stays until the second finishes.
        if(debugInfo.Remove(_strToRemove) == false)
        {
            Debug.LogError("Unable to remove name from global coroutine list (Name: " + _strToRemove + ")");
        }

        // With only the header left, for example after the last name is removed, the list is
        // cleared so the overlay shows nothing.
        if (debugInfo.Count <= 1)
        {
            debugInfo.Clear();
        }

        DebugInfoOverlay.PushCoroutineInfoArray(debugInfo);
    }


    /// <summary>
    /// Immutable record of one registered coroutine: its name, ID, enumerator, handle, and whether
    /// GetCoroutineCount should include it.
    /// </summary>
    private class CoroutineMetaData
    {
        string coroutineName;
        string id;
        IEnumerator enu;
        Coroutine cou;
        bool waitForEnd;

        public CoroutineMetaData(string _nameToAdd, string _idToAdd, IEnumerator _enuToAdd, Coroutine _couToAdd, bool _waitToCheck)
        {
            coroutineName = _nameToAdd;
            id = _idToAdd;
            enu = _enuToAdd;
            cou = _couToAdd;
            waitForEnd = _waitToCheck;
        }

        public string GetName()
        {
            return coroutineName;
        }
        public string GetID()
        {
            return id;
        }

        public IEnumerator GetIEnumeratior()
        {
            return enu;
        }

        public Coroutine GetCoroutine()
        {
            return cou;
        }

        public bool GetWaitForEnd()
        {
            return waitForEnd;
        }
    }
}
