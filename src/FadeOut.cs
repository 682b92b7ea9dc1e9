/*
 * Fades an Image from opaque to transparent after a delay, then deactivates the object. Enabling
 * it again resets the alpha to opaque and restarts the cycle.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class FadeOut : MonoBehaviour {
  private enum State {
    Delay, 
    Fading, 
    Idle
  }
 
  public float startAfterSeconds;
  public float fadeDuration;
 
  private float delayTimer;
  private float fadeTimer;
  private Image image;
  private State state;
 
  private void Fade(float _percent) {
    _percent = Mathf.Clamp01(_percent);
    Color c = image.color;
    // Alpha falls linearly: with fadeDuration 2, a fadeTimer of 0.5 gives alpha 0.75.
    c.a = 1f - _percent;
    image.color = c;
  }
 
  public void Reset() {
    image = GetComponent<Image>();
    state = State.Delay;
    delayTimer = 0f;
    fadeTimer = 0f;
    Color c = image.color;
    c.a = 1f;
    image.color = c;
  }
 
  private void OnEnable() {
    Reset();
  }
 
  private void Update() {
    switch (state) {
      case State.Delay:
        delayTimer += Time.deltaTime; 
        if (delayTimer > startAfterSeconds) {
          state = State.Fading;
        }   
        break;
      case State.Fading:
        fadeTimer += Time.deltaTime;
        // A zero duration skips Fade, so the image stays opaque until the Idle state deactivates
        // it on the next frame.
        if (fadeDuration > 0f) {
          Fade(fadeTimer / fadeDuration);
        }
        if (fadeTimer > fadeDuration) {
          state = State.Idle;
        }     
        break;
      case State.Idle:
        delayTimer = 0f;
        fadeTimer = 0f;
        gameObject.SetActive(false);
        break;
    }
  }
}
