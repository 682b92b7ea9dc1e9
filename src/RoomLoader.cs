/*
 * On start, instantiates a room prefab loaded from Resources, parents it under this object, and,
 * only when useStartingTransform is set, replaces its local position, Euler rotation and scale
 * with the inspector values.
 */
using UnityEngine;

public class RoomLoader : MonoBehaviour
{
	private string roomResourcePath;

	public Vector3 startingLocalPosition;

	public Vector3 startingLocalRotation;

	public Vector3 startingLocalScale;

	public bool useStartingTransform;

	public bool balance;

	private void Start()
	{
		roomResourcePath = "Rooms/2016roomSPO";
		GameObject gameObject = Object.Instantiate(Resources.Load<GameObject>(roomResourcePath));
		gameObject.transform.SetParent(base.transform);
		if (useStartingTransform)
		{
			gameObject.transform.localPosition = startingLocalPosition;
			gameObject.transform.localEulerAngles = startingLocalRotation;
			gameObject.transform.localScale = startingLocalScale;
		}
	}
}
