/*
 * Plays one pulse on this transform, growing it to 1.125 times its Start scale and back again,
 * then removes this component while the GameObject and its other components remain.
 */
using System.Collections;
using UnityEngine;

public class PulseUIElement : MonoBehaviour
{
    private Vector3 startScale;
    private Vector3 endScale;
    private float duration = 0.5f;
    private float timer;

    void Start()
    {
        startScale = transform.localScale;
        endScale = startScale * 1.125f;
        StartCoroutine(DoPulse());
    }

    /// <summary>
    /// Runs a small pulse UI element loop then kills the instance.
    /// </summary>
    private IEnumerator DoPulse()
    {
        timer = Time.time;
        float lerp = 0f;
        while (true)
        {
            yield return null;
            // Each half of the pulse takes duration * 0.5, which is 0.25 seconds with the default
            // 0.5; once lerp passes 1 the loop breaks and the scale is snapped to the exact end
            // value.
            lerp = (Time.time - timer) / (duration * 0.5f);
            if (lerp > 1) { break; }
            Vector3 vector3 = Vector3.Lerp(startScale, endScale, Mathf.SmoothStep(0, 1, lerp));

            transform.localScale = vector3;
        }

        transform.localScale = endScale;
        timer = Time.time;

        while (true)
        {
            yield return null;
            lerp = (Time.time - timer) / (duration * 0.5f);
            if (lerp > 1) { break; }
            Vector3 vector3 = Vector3.Lerp(endScale, startScale, Mathf.SmoothStep(0, 1, lerp));

            transform.localScale = vector3;
        }

        transform.localScale = startScale;

        Kill();
    }

    private void Kill()
    {
        Destroy(this);
    }
}
