/*
 * Tracks a list of selectable UI fields alongside a per-field list of recorded heights. AddField
 * only appends to the list, while RemoveField and ClearFields drop entries from both collections.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AndroidFieldBugChecker : MonoBehaviour {
    public List<Selectable> inputFields;
    Dictionary<Selectable, List<int>> heightData;
    float checkTimer;
    const int COMPARISON_COUNT = 5;

    void Start ()
    {
        // heightData exists only after Start has run, so RemoveField and ClearFields need Start to
        // have happened first.
        heightData = new Dictionary<Selectable, List<int>>();
	}

    public void AddField(Selectable field)
    {
        inputFields.Add(field);
    }

    public void RemoveField(Selectable field)
    {
        inputFields.Remove(field);
        heightData.Remove(field);
    }

    public void ClearFields()
    {
        inputFields.Clear();
        heightData.Clear();
    }

    void Update ()
    {
    }

    /// <summary>
    /// Returns true only when every value equals equalTo, and stops at the first mismatch; an empty
    /// list returns true.
    /// </summary>
    bool AllEqual(List<int> list, int equalTo)
    {
        bool result = true;
        foreach (int value in list)
        {
            if (value != equalTo)
            {
                result = false;
                break;
            }
        }
        return result;
    }
}
