/*
 * Shows or hides a chair object and places it at a world position, keeping that position in
 * chairPosition.
 */
using UnityEngine;

public class AnimationChairController : MonoBehaviour 
{
	public GameObject chairObj;
	
	Vector3 chairPosition = Vector3.zero;
	
	public void SetIsShowing(bool _showing)
	{
		chairObj.SetActive(_showing);
	}

	public void SetPosition(Vector3 _position)
	{
		chairPosition = _position;
		chairObj.transform.position = chairPosition;
	}
}
