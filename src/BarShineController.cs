/*
 * Fires a shine on one randomly chosen entry of shineScripts each time the accumulated frame time
 * passes a random interval, then restarts the timer and draws a new interval.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarShineController : MonoBehaviour {
	public List<BarShine> shineScripts;

	public float minInterval = 5F;
	public float maxInterval = 10F;

	private float currentTimer;
	private float currentInterval;

	void Start () {
		currentInterval = GetRandomInterval ();
	}

	private float GetRandomInterval () {
        return Random.Range (minInterval, maxInterval);
	}
	
	void Update () {
		if (shineScripts != null && shineScripts.Count > 0) {
			currentTimer += Time.deltaTime;

			if (currentTimer > currentInterval) {
				// The integer overload of Random.Range excludes its upper bound, so the index
				// stays within 0..Count-1.
				int theIndex = Random.Range (0, shineScripts.Count);
				shineScripts [theIndex].FireBarShine ();
				currentTimer = 0;
				currentInterval = GetRandomInterval ();
			}
		}
	}
}
