/*
 * Fires the Blink trigger after a random interval between the min and max times. It does not fire
 * while EyesClosed is set, but the timer restarts either way.
 */
using UnityEngine;

/// <summary>
/// RandomBlinker procedurally trigers blink animation
/// </summary>
public class RandomBlinker : MonoBehaviour {
    // Blinking time min-max
    public float InterBlinkTimeMin = 4f;
    public float InterBlinkTimeMax = 10f;
    float blinkTimer = 0;
    float blinkInterval;
    Animator cAnimator;

    void Awake() {
        cAnimator = GetComponent<Animator>();
        SetNextBlinkTime();
    }
    
    void Update() {
        blinkTimer += Time.deltaTime;
        if (blinkTimer > blinkInterval) {
            if (!cAnimator.GetBool("EyesClosed"))
            {
                cAnimator.SetTrigger("Blink");
            }
            SetNextBlinkTime();
        }
    }
    
    void SetNextBlinkTime() {
        blinkTimer = 0;
        // Random.Range with floats can return either bound, so intervals fall from 4 to 10 s by
        // default.
        blinkInterval = Random.Range(InterBlinkTimeMin, InterBlinkTimeMax);
        return;
    }
}
