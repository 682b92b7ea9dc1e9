/*
 * On Start, replaces the renderer's materials with three loaded from Resources, in floor, left,
 * right order; an object without a Renderer is left unchanged.
 */
using UnityEngine;

public class SwapRoomTextures : MonoBehaviour {

	// On start load in new textures
	void Start () 
	{
		Renderer rend = GetComponent<Renderer>();

		if (rend != null)
		{
			Material[] mats = new Material[3];
			mats[0] = (Material)Resources.LoadAsync("Materials/floor_sport").asset;
			mats[1] = (Material)Resources.LoadAsync("Materials/left_sport").asset;
			mats[2] = (Material)Resources.LoadAsync("Materials/right_sport").asset;

			rend.materials = mats;
		}
	}
}
