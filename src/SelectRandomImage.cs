/*
 * Shows a sprite picked at random from images each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectRandomImage : MonoBehaviour
{
    public Sprite[] images;

    void OnEnable()
    {
        // The int overload of Random.Range excludes the maximum, so rnd is a valid index from 0 to
        // Length-1; an empty array would fail on the lookup.
        int rnd = Random.Range(0, images.Length);
        GetComponent<Image>().sprite = images[rnd];
    }
}
