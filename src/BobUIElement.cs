/*
 * Bobs the object around the local position captured in Awake, or captured again by StartSet after
 * the object has been moved, and leaves z untouched.
 */
using UnityEngine;

public class BobUIElement : MonoBehaviour {
	public float amplitudeY;
	public float amplitudeX;

	private float omegaX = 5F;
	private float omegaY = 5F;

	private float elapsedTime;

	private float startY;
	private float startX;

	void Awake () {
		startY = transform.localPosition.y;
		startX = transform.localPosition.x;
	}

	void Update () {
		elapsedTime += Time.deltaTime;

		// Abs keeps each offset between 0 and the amplitude's size, so with amplitudeY 10 the
		// element only rises up to startY+10 and never drops below startY.
		float y = startY + Mathf.Abs (amplitudeY * Mathf.Sin (omegaY * elapsedTime));
		float x = startX + Mathf.Abs (amplitudeX * Mathf.Cos (omegaX * elapsedTime));
		transform.localPosition = new Vector3 (x, y, transform.localPosition.z);
	}

	public void StartSet() {
		startY = transform.localPosition.y;
		startX = transform.localPosition.x;
	}
}
