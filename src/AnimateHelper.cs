/*
 * Coroutine helpers that ease a UI object's local position, or any object's local scale, from a
 * start value to a target using Mathf.SmoothStep, advancing once per frame. Callers run them with
 * StartCoroutine. Each one finishes in roughly 1/speed seconds and then snaps exactly onto the
 * target once its interpolation parameter passes 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimateHelper
{
	public static IEnumerator SmoothStepGameObjectPosition(GameObject objToMove, Vector3 moveFrom, Vector3 moveTo, float speed = 1f)
	{
		if (objToMove.GetComponent<RectTransform>() == null)
		{
			throw new ArgumentException("<color=red>GameObject must have a RectTransform Component</color>");
		}

		float t = 0f;
		RectTransform rtrans = objToMove.GetComponent<RectTransform>();

		Vector3 startPos = moveFrom;

		// If x and y are already within 0.1 of the target, the loop is skipped and the object is
		// snapped straight to moveTo.
		bool isInPosition = (Mathf.Abs(rtrans.localPosition.x - moveTo.x) < 0.1f) && (Mathf.Abs(rtrans.localPosition.y - moveTo.y) < 0.1f);

		while (!isInPosition && objToMove != null)
		{
			// t grows by smoothDeltaTime times speed, so with speed 2 it passes 1 after about half
			// a second.
			t += Time.smoothDeltaTime * speed;

			// The tween eases from moveFrom, not from the current position, and z is carried over
			// unchanged on every frame.
			rtrans.localPosition = new Vector3(Mathf.SmoothStep(startPos.x, moveTo.x, t), Mathf.SmoothStep(startPos.y, moveTo.y, t), rtrans.localPosition.z);

			isInPosition = (t > 1f);

			yield return null;
		}

		// The final snap also writes moveTo.z, which the loop never touched.
		rtrans.localPosition = moveTo;
	}

	public static IEnumerator SmoothStepGameObjectScale(GameObject objectToScale, float moveFrom, float moveTo, float speed = 1f, bool onlyAnimateX = false, bool onlyAnimateY = false)
	{
		float t = 0f;
		float start = moveFrom;

		// Both x and y are checked against moveTo even when only one axis is animated, so a
		// single-axis call can still start its loop.
		bool isNear = (Mathf.Abs(objectToScale.transform.localScale.x - moveTo) < 0.05f) && (Mathf.Abs(objectToScale.transform.localScale.y - moveTo) < 0.05f);

		while (!isNear && objectToScale != null)
		{
			t += Time.smoothDeltaTime * speed;
			if (onlyAnimateX)
			{
				if (objectToScale != null)
				{
					// Only x is eased. The other axis keeps its value and z is forced to 1.
					objectToScale.transform.localScale = new Vector3(Mathf.SmoothStep(start, moveTo, t), objectToScale.transform.localScale.y, 1f);
				}
			}
			else if (onlyAnimateY)
			{
				if (objectToScale != null)
				{
					objectToScale.transform.localScale = new Vector3(objectToScale.transform.localScale.x, Mathf.SmoothStep(start, moveTo, t), 1f);
				}
			}
			else
			{
				if (objectToScale != null)
				{
					objectToScale.transform.localScale = new Vector3(Mathf.SmoothStep(start, moveTo, t), Mathf.SmoothStep(start, moveTo, t), 1f);
				}
			}

			isNear = (t > 1f);

			yield return null;
		}

		if (onlyAnimateX)
		{
			if (objectToScale != null)
			{
				objectToScale.transform.localScale = new Vector3(moveTo, objectToScale.transform.localScale.y, 1f);
			}
		}
		else if (onlyAnimateY)
		{
			if (objectToScale != null)
			{
				objectToScale.transform.localScale = new Vector3(objectToScale.transform.localScale.x, moveTo, 1f);
			}
		}
		else
		{
			if (objectToScale != null)
			{
				objectToScale.transform.localScale = new Vector3(moveTo, moveTo, 1f);
			}
		}
	}
}
