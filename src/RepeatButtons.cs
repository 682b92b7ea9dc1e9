using UnityEngine;

[AddComponentMenu("NGUI/Examples/Repeating Button")]
public class RepeatButtons : MonoBehaviour
{
    /// <summary>
    /// Time to wait before sending repeated events.
    /// </summary>

    public float delay = 1f;

    /// <summary>
    /// Interval between repeated events.
    /// </summary>

    public float interval = 0.25f;

    /// <summary>
    /// Private variable indicating whether the button is currently pressed.
    /// </summary>

    bool mIsPressed = false;

    /// <summary>
    /// At what point in time the event will fire next.
    /// </summary>

    float mNextClick = 0f;

    void OnPress (bool isPressed)
    {
        this.mIsPressed = isPressed;
        // Unscaled clock, so repeats still fire while Time.timeScale is zero. With delay 1 and
        // interval 0.25, a press at t=0 fires at 0, 1.0, 1.25, 1.5 and so on.
        this.mNextClick = Time.realtimeSinceStartup + this.delay;

        if (isPressed)
        {
            this.PerformAction();
        }
    }

    void Update ()
    {
        // Release sets mIsPressed false, which alone stops the repeats.
        if (this.mIsPressed && Time.realtimeSinceStartup >= this.mNextClick)
        {
            this.mNextClick = Time.realtimeSinceStartup + this.interval;
            PerformAction();
        }
    }

    void PerformAction () {
        print("touch on button");
    }
}
