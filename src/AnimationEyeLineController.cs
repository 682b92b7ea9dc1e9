/*
 * Draws a LineRenderer line from the midpoint between two eye objects to a chosen target: the left
 * hand, the right hand or a distant object. Update recomputes both ends each frame while isVisible
 * is set, and SetTargetPoint changes the target used from the next frame. The line is hidden by
 * making it fully transparent, and SetEnabled(false) also gives it zero width.
 */
using UnityEngine;

public class AnimationEyeLineController : MonoBehaviour 
{
	public enum TargetPoint
	{
		None,
		LeftHand,
		RightHand,
		Distance
	}
	
	public TargetPoint targetPoint = TargetPoint.Distance;
	public GameObject[] eyeObjects;
	public GameObject leftHand;
	public GameObject rightHand;
	public GameObject distantObj;
	public bool isVisible;
	
	LineRenderer lineRenderer;
	Vector3 startPos;
	Vector3 targetPos;

	// Use this for initialization
	void Start () 
	{
		// Starts the line fully transparent, so nothing shows until SetEnabled(true) turns it red.
		lineRenderer = GetComponent<LineRenderer>();		
		if(lineRenderer != null)
		{
			lineRenderer.startColor = new Color (0,0,0,0);
			lineRenderer.endColor = new Color (0,0,0,0);
		}
	}

	public void SetEnabled(bool _enabled)
	{
		isVisible = _enabled;
		if(lineRenderer != null)
		{
			if(_enabled)
			{
				lineRenderer.startColor = Color.red;
				lineRenderer.endColor = Color.red;
			}
			else
			{
				lineRenderer.startColor = new Color (0,0,0,0);
				lineRenderer.endColor = new Color (0,0,0,0);
				// Width is only zeroed here, so turning the line back on relies on Update setting
				// a width for the current target.
				lineRenderer.startWidth = 0;
				lineRenderer.endWidth = 0;
			}
		}
	}
	
	void SetStartPosition()
	{
		// A half-way Lerp gives the midpoint of the first two eye objects, so eyeObjects needs at
		// least two entries.
		startPos = Vector3.Lerp(eyeObjects[0].transform.position, eyeObjects[1].transform.position, 0.5f);
	}
	
	void SetTargetPosition(GameObject _target)
	{
		targetPos = _target.transform.position;
	}
	
	// Update is called once per frame
	void Update () 
	{
		LineRenderer lr = GetComponent<LineRenderer>();
		if(isVisible && lr != null)
		{
			SetStartPosition();
	
			switch(targetPoint)
			{
				case TargetPoint.None:
					// Clears isVisible, so later frames skip drawing until SetEnabled(true) is
					// called again.
					SetEnabled(false);
				break;
				case TargetPoint.LeftHand:
					SetTargetPosition(leftHand);
					lr.startWidth = 0.5f;
					lr.endWidth = 0.5f;
				break;
				case TargetPoint.RightHand:
					SetTargetPosition(rightHand);
					lr.startWidth = 0.5f;
					lr.endWidth = 0.5f;
				break;
				case TargetPoint.Distance:
					if(distantObj != null)
					{
						SetTargetPosition(distantObj);
						lr.startWidth = 0.5f;
						lr.endWidth = 0.2f;
					}
					else
					{
						SetEnabled(false);
					}
				break;
			}
			
			lr.SetPositions(new Vector3[]{startPos, targetPos});
		}
	}
	
	public void SetTargetPoint(TargetPoint _target)
	{
		targetPoint = _target;
	}
}
