/*
 * Each frame, points this canvas at the current main camera and registers the canvas's
 * CanvasScaler with that camera's aspect-ratio tweaker. Entries whose scalers have been destroyed
 * are dropped first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainCameraSetter : MonoBehaviour
{

    // Update is called once per frame
    void Update()
    {
        if (Camera.main != null)
        {
            GetComponent<Canvas>().worldCamera = Camera.main;

            CameraAspectRatioTweaker ratioTweaker = Camera.main.GetComponent<CameraAspectRatioTweaker>();
            if (ratioTweaker != null)
            {
                List<int> scalarIndexesToClear = new List<int>();
                int scalerIndex = 0;
                foreach (CanvasScaler scaler in ratioTweaker.canvasScalarsToTweak)
                {
                    // Destroyed Unity objects compare equal to null, so this catches scalers from
                    // objects that no longer exist.
                    if (scaler == null)
                    {
                        // Each destroyed entry's own position is recorded; removals run from the
                        // highest index down so earlier removals don't shift later ones.
                        scalarIndexesToClear.Add(scalerIndex);
                    }
                    scalerIndex++;
                }

                // For example, [A, gone, B, gone] records 1 and 3; removing 3 and then 1 leaves
                // [A, B].
                scalarIndexesToClear.Reverse();
                foreach (int toRemove in scalarIndexesToClear)
                {
                    if (toRemove >= 0 && toRemove < ratioTweaker.canvasScalarsToTweak.Count)
                    {
                        ratioTweaker.canvasScalarsToTweak.RemoveAt(toRemove);
                    }
                }

                // The Contains check stops this scaler from being added again on later frames.
                if (GetComponent<CanvasScaler>() != null && !ratioTweaker.canvasScalarsToTweak.Contains(GetComponent<CanvasScaler>()))
                {
                    ratioTweaker.canvasScalarsToTweak.Add(GetComponent<CanvasScaler>());
                }
            }
        }
    }
}
