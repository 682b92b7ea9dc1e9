using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the image onto a greyscale material at 75% alpha; the shader must be included in the build
/// for Shader.Find to find it.
/// </summary>
public class InsightCompleteNumberGrayscale : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Image image = GetComponent<Image>();
        Material mat = new Material(Shader.Find("Unlit/Transparent/GreyscaleAlphaWithMasking"));
        mat.SetFloat("Alpha", 0.75f);
        image.material = mat;
    }
}
