/*
 * Deactivates its GameObject on Start whenever MCP.isDebug is false.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugOnly : MonoBehaviour
{
	private void Start()
	{
		if (!MCP.isDebug)
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
