/*
 * On entering the state, passes its settings to the SpeedMultiplierController on the animator's
 * GameObject, which does the ramping over later frames. That controller ignores the request unless
 * it is idle.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class AnimationSpeedMultiplierRamper : StateMachineBehaviour
{
	public string m_AnimatorSpeedParameter = "GlobalSpeedMultiplier";
    public float m_initialSpeedMultiplier = 1;
    public float m_TargetSpeedMultiplier = 1;

    public float m_TimeToReturnToPreviousMultiplierAfterRamping = 0.2f;
    public float m_TimeToChangeSpeedMultiplierOver = 1;

    public bool m_ReturnToBeginning = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<SpeedMultiplierController>().RequestSpeedMultiplierChange(m_initialSpeedMultiplier, m_TargetSpeedMultiplier, m_TimeToChangeSpeedMultiplierOver, m_TimeToReturnToPreviousMultiplierAfterRamping, m_ReturnToBeginning);
    }
}
