/*
 * After each frame's animation update, records the short name hash of the current state on every
 * Animator layer, so GetLayerLastStateNameHash can report a layer's most recent state.
 */
using UnityEngine;

public class AnimatorStateTracker : MonoBehaviour
{
	Animator m_cAnimator;

	#region Public
	#region Methods
	public int GetLayerLastStateNameHash(int iLayer) { return this.m_aiEachLayerLastStateNameHash[iLayer]; }
	#endregion
	#endregion

	#region Private
	#region Methods
	void Start() 
	{
		this.m_cAnimator = GetComponent<Animator>();
	}

	void LateUpdate()
	{
		for(int iLayer = 0; iLayer < this.m_cAnimator.layerCount; iLayer++)
			this.m_aiEachLayerLastStateNameHash[iLayer] = this.m_cAnimator.GetCurrentAnimatorStateInfo(iLayer).shortNameHash;
	}
	#endregion
	#endregion

	#region Private
	#region Variables
	/// <summary>
	/// Holds one hash for each of up to 32 layers, so the Animator must have no more layers than
	/// that.
	/// </summary>
	private readonly int[] m_aiEachLayerLastStateNameHash = new int[k_iMaxExpectedLayerCount];
	private const int k_iMaxExpectedLayerCount = 32;
	#endregion
	#endregion
}
