/*
 * Slides a UI element into its resting position whenever it is enabled. OnEnable records the
 * current localPosition as the end point, moves the element off screen in the chosen direction,
 * and resets the timer. Update then eases it back over lerpInterval seconds. OnDisable snaps the
 * element to the end point, so the next OnEnable reads the same resting position again.
 */
using UnityEngine;

public class SlideObjectOnScreen : MonoBehaviour
{
    public enum Direction
    {
        Top,
        Bottom,
        Right,
        Left
    }

    public Direction direction = Direction.Bottom;
    public float lerpInterval = 0.5f;
    float lerpTimer = 0f;

    RectTransform rectTransform;

    Vector3 startPos;
    Vector3 endPos;

    bool hasFinished;

    /// <summary>
    /// The offset is twice the screen height in every direction, including the horizontal ones.
    /// </summary>
    Vector3 GetStartPositionOffset()
    {
        Vector3 posOffset = Vector3.zero;

        switch (direction)
        {
            case Direction.Top:
                posOffset.y += Screen.height * 2f;
                break;
            case Direction.Bottom:
                posOffset.y -= Screen.height * 2f;
                break;
            case Direction.Right:
                posOffset.x += Screen.height * 2f;
                break;
            case Direction.Left:
                posOffset.x -= Screen.height * 2f;
                break;
            default:
                break;
        }

        return posOffset;
    }

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        hasFinished = false;
        // OnEnable can run before Start, so the RectTransform is fetched here if it is still
        // missing.
        if (rectTransform == null)
            rectTransform = GetComponent<RectTransform>();

        endPos = rectTransform.localPosition;
        startPos = endPos + GetStartPositionOffset();

        rectTransform.localPosition = startPos;
        lerpTimer = 0f;
    }

    void OnDisable()
    {
        hasFinished = false;
        rectTransform.localPosition = endPos;
        lerpTimer = 0f;
    }

    void Update()
    {
        if (lerpTimer < lerpInterval)
        {
            lerpTimer += Time.deltaTime;
            // Snaps exactly to endPos at the end so no fractional step is left over, then stops
            // updating.
            if (lerpTimer >= lerpInterval)
            {
                rectTransform.localPosition = endPos;
                hasFinished = true;
            }
            else
            {
                // SmoothStep eases in and out. With lerpInterval 0.5 and lerpTimer 0.25,
                // divideLerp is 0.5, which SmoothStep keeps at 0.5, so the element sits halfway.
                float divideLerp = lerpTimer / lerpInterval;
                Vector3 lerpPos = Vector3.Lerp(startPos, endPos, Mathf.SmoothStep(0f, 1f, divideLerp));
                rectTransform.localPosition = lerpPos;
                hasFinished = false;
            }
        }
    }

    /// <summary>
    /// True once the slide has finished, and false again after each enable or disable.
    /// </summary>
    public bool GetIsFinished() { return hasFinished; }
}
