/*
 * Shows a 2D poster panel whose texture is picked by the entry's side, and draws arrows between
 * named position markers in the order the entry's sequence lists them. currentPosterDataEntryV2 is
 * the shared state: TurnOnPosterDisplayWithSide stores it and draws, ResetPosterDisplay clears it
 * and the arrows, and IsPosterDisplayOn reports whether it is set. Set3DPosterVisibility works
 * apart from that state, showing or hiding a 3D poster in a given room or else in the last active
 * child of Environments.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using static ActivityMatrixEditor;

public class OblavanSessions_PosterDisplay : MonoBehaviour
{
    public Transform posterPanel;
    public Transform[] posterPositionsCollections;
    public Transform posterArrowsParent;
    public Material posterMaterial;
    public Texture[] posterTextures;

    public ActivityMatrixV2PosterDataEntry currentPosterDataEntryV2 = null;

    void Update ()
    {

    }

    public void TurnOnPosterDisplayWithSide(ActivityMatrixV2PosterDataEntry posterDataEntry) 
    {
        currentPosterDataEntryV2 = posterDataEntry;

        if(currentPosterDataEntryV2 != null)
        {
            // Valid sides are 1 and 2; anything else is only logged, and the clamp below still
            // picks a texture, e.g. side 3 gives index 2, clamped to 1, and side 0 gives -1,
            // clamped to 0.
            if( ( currentPosterDataEntryV2.side-1 > 1) || (currentPosterDataEntryV2.side-1 < 0))
            {
                Debug.LogError("INVALID POSTER SIDE - USING BEST POSSIBLE POSTER");
            }

            posterPanel.GetComponent<Image>().material = posterMaterial;
            posterPanel.GetComponent<Image>().material.mainTexture = posterTextures[Mathf.Clamp(currentPosterDataEntryV2.side-1, 0 , 1)];
        }
        
        if (!posterPanel.gameObject.activeInHierarchy)
        {
            posterPanel.gameObject.SetActive(true);
        }

        // Runs even with a null entry, in which case it only clears old arrows.
        DrawPosterMapping();




    }

    public void DrawPosterMapping() 
    {
        // Clears earlier arrows first so repeated calls don't stack them.
        RemovePosterMapping();

        //Create arrows 
        if (currentPosterDataEntryV2 != null)
        {
            for (int i = 0; i < currentPosterDataEntryV2.sequence.Count; i++)
            {
                // Only consecutive pairs make arrows: a sequence of 3, 1, 4 gives 3 to 1 and 1 to
                // 4, so n entries yield n-1 arrows and fewer than two yield none.
                if (i+1 <= currentPosterDataEntryV2.sequence.Count -1)
                {
                    // Markers are children named Position plus the sequence number, under the
                    // collection for the clamped side.
                    Transform pos1 = posterPositionsCollections[Mathf.Clamp(currentPosterDataEntryV2.side-1, 0 , 1)].Find("Position" + currentPosterDataEntryV2.sequence[i].ToString());
                    Transform pos2 = posterPositionsCollections[Mathf.Clamp(currentPosterDataEntryV2.side-1, 0 , 1)].Find("Position" + currentPosterDataEntryV2.sequence[i + 1].ToString());

                    Transform arrowObj = Transform.Instantiate(Resources.Load<Transform>("Exercises/PosterArrow"));
                    arrowObj.SetParent(posterArrowsParent);
                    arrowObj.localPosition = Vector3.zero;
                    arrowObj.localRotation = Quaternion.identity;
                    arrowObj.localScale = Vector3.one;
                    arrowObj.name = "PosterArrow~" + pos1.name + "~" + pos2.name;

                    Vector3 diff = pos2.localPosition - pos1.localPosition;

                    arrowObj.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                    // Length is the gap minus 40, at least 35, and 2 units thick: a gap of 100
                    // gives 60, a gap of 50 gives 35.
                    arrowObj.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Clamp(diff.magnitude - 40f,35f, 10000f), 2f);
                    // Centred halfway between the markers and rotated below to point from the
                    // first to the second, e.g. a gap of (0, 10) gives 90 degrees.
                    arrowObj.GetComponent<RectTransform>().localPosition = pos1.localPosition + 0.5f * diff;

                    float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
                    arrowObj.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0f, 0f, angle);
                }
            }
        }
        
        
    }

    public void RemovePosterMapping() 
    {
        // Destroy takes effect at end of frame, so childCount stays fixed during the loop and
        // every child is reached.
        for (int i = 0; i < posterArrowsParent.childCount; i++)
        {
            Destroy(posterArrowsParent.GetChild(i).gameObject);
        }
    }

    public void TurnOffPosterDisplay() 
    {
        posterPanel.gameObject.SetActive(false);
        posterPanel.GetComponent<Image>().material = null;

        ResetPosterDisplay();

    }

    public void ResetPosterDisplay()
    {
        currentPosterDataEntryV2 = null;
        RemovePosterMapping();
    }    

    public bool IsPosterDisplayOn() 
    {
        return currentPosterDataEntryV2 != null;
    }

    public void Set3DPosterVisibility(Transform roomHolder, ActivityMatrixV2PosterDataEntry posterDataEntryForGroupV2)
    {
        Debug.Log("Set3DPosterVisibility() was called");
        if (roomHolder != null && roomHolder.gameObject.activeInHierarchy)
        {
            Transform posterParent = roomHolder.transform.GetChild(0).Find("Poster"); 
            if (posterParent != null)
            {
                // A null entry hides the poster; otherwise the texture index is side-1 without the
                // panel's clamp, so side must fall within posterTextures.
                bool enableFlag = posterDataEntryForGroupV2 != null;
                if (enableFlag && posterDataEntryForGroupV2 != null)
                {
                    posterParent.GetComponent<MeshRenderer>().material.mainTexture = posterTextures[posterDataEntryForGroupV2.side-1];
                }
                posterParent.gameObject.SetActive(enableFlag);

                Debug.LogWarning("Poster enabled: " + enableFlag);
            }
        } 
        else 
        {
            Debug.LogWarning("room Holder is null");
            
            // Find Room Holder
            GameObject environmentHolder = GameObject.Find("Environments");
            GameObject foundRoomHolder = null;
            if (environmentHolder != null)
            {
                // If several children are active, the last one found is used.
                for (int i = 0; i < environmentHolder.transform.childCount; i++)
                {
                    if (environmentHolder.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        foundRoomHolder = environmentHolder.transform.GetChild(i).gameObject;
                    }
                }
            }

            if (foundRoomHolder != null)
            {
                // Here Poster is found directly under the holder rather than its first child, and
                // the texture goes on a nested Poster child.
                Transform posterParent = foundRoomHolder.transform.transform.Find("Poster");

                if (posterParent != null)
                {
                    bool enableFlag = posterDataEntryForGroupV2 != null;
                    if (enableFlag && posterDataEntryForGroupV2 != null)
                    {
                        posterParent.Find("Poster").GetComponent<MeshRenderer>().material.mainTexture = posterTextures[posterDataEntryForGroupV2.side - 1];
                    }
                    posterParent.gameObject.SetActive(enableFlag);

                    Debug.LogWarning("Poster enabled: " + enableFlag);
                }
            }
        }
    }

}
