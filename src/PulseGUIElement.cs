/*
 * Makes a RectTransform pulse by setting both its X and Y scale each frame to the start X scale
 * plus the absolute cosine of a time-driven angle, multiplied by scaleFactor.
 */
using UnityEngine;

public class PulseGUIElement : MonoBehaviour
{
    public float scaleFactor = 2f;
    public float scaleSpeed = 60f; // In degrees per second.
    public Vector3 startScale = Vector3.one;

    private RectTransform rectTransform;
    private float scaleX = 1f;
    private float scaleY = 1f;
    private float angle = 0f;
    private float startTime;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        startScale = rectTransform.localScale;
        angle = 0f;
    }

    private void Update()
    {
        // With the defaults of scaleSpeed 60 and scaleFactor 2, and a start scale of 1, the scale
        // is 3 on enable, falls to 1 after 1.5 seconds and is back at 3 after 3 seconds.
        angle = (Time.time - startTime) * scaleSpeed % 360f;

        scaleX = scaleY = startScale.x + Mathf.Abs(Mathf.Cos(angle * Mathf.Deg2Rad) * scaleFactor);

        rectTransform.localScale = new Vector3(scaleX, scaleY, 1);
    }

    public void OnEnable()
    {
        rectTransform.localScale = startScale;
        startTime = Time.time;
    }

    public void OnDisable()
    {
        rectTransform.localScale = startScale;
    }
}
