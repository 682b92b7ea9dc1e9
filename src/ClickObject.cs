using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a marker that grows from 0.1 to 3 times scale and fades out over 1.5 s, then is destroyed
/// or restarted.
/// </summary>
public class ClickObject : MonoBehaviour
{
    /// <summary>
    /// How frequently you will be clicking on this object.
    /// </summary>
    private float clickInterval = 1.5f;

    /// <summary>
    /// Whether or not this object will be destroyed after one pulse.
    /// </summary>
    public bool destroyAfterPulse = true;

    /// <summary>
    /// The timer that tracks when to return this object back to its original position.
    /// </summary>
    private float clickTimer;

    //Pulse animation to emphasise the spot to click on.
    private Image image;
    private Vector3 startScale = new Vector3(0.1f, 0.1f, 0.1f);
    private Vector3 endScale = new Vector3(3.0f, 3.0f, 3.0f);

    private Vector3 currentScale = new Vector3(0.1f, 0.1f, 0.1f);
    private Color startCol;
    private Color endCol;

    private void Start()
    {
        // Reset here so the value is 1.5 whatever was serialized.
        clickInterval = 1.5f;
        image = GetComponent<Image>();
        transform.localScale = startScale;
        startCol = image.color;
        endCol = new Color(startCol.r, startCol.g, startCol.b, 0.0f);
        transform.localRotation = Quaternion.identity;
        StartCoroutine(ResetPulse(0.25f));
    }

    private IEnumerator ResetPulse(float waitTime = 0.25f)
    {
        image.enabled = false;
        // Hidden at zero scale during the pause so no stale frame shows before the pulse restarts.
        transform.localScale = Vector2.zero;
        yield return new WaitForSeconds(waitTime);
        clickTimer = 0.0f;
        image.enabled = true;
    }

    void Update()
    {
        clickTimer += Time.deltaTime;
        // Without destroyAfterPulse a new reset coroutine starts each frame until its wait ends
        // and clears the timer.
        if (clickTimer > clickInterval) //If its time for the object to return back to its original position...
        {
            if(destroyAfterPulse) {
                Destroy(gameObject);
                return;
            }
            StartCoroutine(ResetPulse(0.25f));
            return;
        }

        //Pulse Animation
        float ratio = clickTimer / clickInterval;
        currentScale = Vector3.Lerp(startScale, endScale, ratio);

        // The alpha fade is eased while the scale grows linearly, so at halfway scale is 1.55 and
        // alpha half gone.
        Color lerpColor = Color.Lerp(startCol, endCol, Mathf.SmoothStep(0.0f, 1.0f, ratio));
        image.color = lerpColor;


        transform.localScale = currentScale;
    }
}
