/*
 * Fits the camera's viewport to a 16:9 area and adjusts UI scaling to the screen's shape. DoTweak
 * compares the longer screen side over the shorter one against 16:9. On wider screens it narrows
 * and centres the viewport, creates one BlackBoxCamera from a prefab if required and applies the
 * extra-wide canvas match value. On other screens it restores the full viewport, sets the canvas
 * match and destroys any BlackBoxCamera. Start runs it once, and in the editor a coroutine repeats
 * it so that resizing the game view is picked up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraAspectRatioTweaker : MonoBehaviour
{
    public bool blackBoxCameraRequired = true;
    public List<CanvasScaler> canvasScalarsToTweak;
    public float matchWidthAndHeightToUseForExtraWide = 0.5f;
    private Camera cameraToTweak;

    // Use this for initialization
    void Start ()
    {
        // Without a Camera component on this object, DoTweak does nothing.
        cameraToTweak = this.GetComponent<Camera>();
        DoTweak();

        if(Application.isEditor)
            StartCoroutine(ContinuouslyTweak());

    }

    IEnumerator ContinuouslyTweak() {
        while (true)
        {
            DoTweak();
            yield return new WaitForSeconds(0.25f);
        }
    }

    public void OnDestroy() {
        if(Application.isEditor)
            StopCoroutine(ContinuouslyTweak());
    }

    void DoTweak() {
		
        if (cameraToTweak != null)
        {
            float startAspectRatio = 16.0f / 9.0f;
            // Dividing the larger side by the smaller makes the ratio independent of orientation,
            // so 1080x2400 and 2400x1080 both give about 2.22.
            int screenWidthHeightLarger = Mathf.Max(Screen.width, Screen.height);
            int screenWidthHeightSmaller = Mathf.Min(Screen.width, Screen.height);

            float screenAspectRatio = (float)screenWidthHeightLarger / (float)screenWidthHeightSmaller;

            float screenAspectRatioFraction = screenAspectRatio / startAspectRatio;

            if (screenAspectRatio > startAspectRatio)
            {
				// Extra wide screen found
                if (screenAspectRatioFraction < 1)
                {
                    Rect cameraRect = cameraToTweak.rect;
                    cameraRect.width = 1;
                    cameraRect.height = screenAspectRatioFraction;
                    cameraRect.x = 0;
                    cameraRect.y = (1.0f - screenAspectRatioFraction) / 2.0f;
                    cameraToTweak.rect = cameraRect;
                }
                else
                {
                    // For 2400x1080 the ratio is about 2.22 and the fraction 1.25, so the viewport
                    // width is 0.8 with x at 0.1, leaving equal bars on both sides.
                    float newScreenAspectRatioFraction = 1.0f / screenAspectRatioFraction;

                    Rect cameraRect = cameraToTweak.rect;
                    cameraRect.width = newScreenAspectRatioFraction;
                    cameraRect.height = 1;
                    cameraRect.x = (1.0f - newScreenAspectRatioFraction) / 2.0f;
                    cameraRect.y = 0;
                    cameraToTweak.rect = cameraRect;
                }

                // The name check keeps a single BlackBoxCamera across repeated tweaks. The prefab
                // is loaded from a Resources folder under Prefabs/BlackBoxCamera.
                if (blackBoxCameraRequired == true && GameObject.Find("BlackBoxCamera") == null)
                {
                    Transform cameraPrefab = Resources.Load<Transform>("Prefabs/BlackBoxCamera");
                    Transform cameraInstance = Transform.Instantiate(cameraPrefab);
                    cameraInstance.name = "BlackBoxCamera";
                }

                // Null entries in the scaler list are skipped.
                foreach (CanvasScaler canvasScaler in canvasScalarsToTweak)
                {
					if (canvasScaler != null)
					{
						canvasScaler.matchWidthOrHeight = matchWidthAndHeightToUseForExtraWide;
					}
				}
            }
            else
            {
                // At or below 16:9 the camera uses the whole screen, so a 4:3 display gets no
                // bars.
                cameraToTweak.rect = new Rect(0, 0, 1, 1);

				foreach (CanvasScaler canvasScaler in canvasScalarsToTweak)
				{
					if (canvasScaler != null)
					{
						if (screenAspectRatio > 1.95f)
						{
							canvasScaler.matchWidthOrHeight = matchWidthAndHeightToUseForExtraWide;
						}
						else
						{
							canvasScaler.matchWidthOrHeight = 0;
						}
					}
				}

                // Removes the BlackBoxCamera created above once the screen is no longer wider than
                // 16:9.
                if(GameObject.Find("BlackBoxCamera") != null) {
                    Destroy(GameObject.Find("BlackBoxCamera"));
                }
            }
        }
    }
}
