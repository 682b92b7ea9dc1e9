/*
 * Keeps a static reference to whichever instance most recently ran Start.
 */
using UnityEngine;

public class ActivityMatrixManager : MonoBehaviour
{
	public static ActivityMatrixManager Instance { get; set; }

	private void Start()
	{
		Instance = this;
	}
}
