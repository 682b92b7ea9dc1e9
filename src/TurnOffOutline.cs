/*
 * On mobile builds, disables this object's UI Outline at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurnOffOutline : MonoBehaviour
{
    void Start() {

        if (BuildID.IsMobileBuild())
            GetComponent<Outline>().enabled = false;
    }
}
