/*
 * Reassigns a TextMeshProUGUI's text to itself every frame when that component is present.
 */
using UnityEngine;
using TMPro;

public class UpdateTextEveryFrame : MonoBehaviour
{
    private TextMeshProUGUI text;

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        if (text != null)
        {
            text.text = text.text;
        }
    }
}
