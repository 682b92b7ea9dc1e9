/*
 * Drives an Animator float through a timed envelope while its state updates: a wait, a ramp from
 * the start value to the target, a hold, and a ramp to the end value. After that it eases back to
 * the start value and begins again. Setting the Exit bool skips straight to that easing back. Each
 * step measures its progress from m_Timer, which is restarted at every state change. No values are
 * written while OblavanSessions.pauseActivated is set.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class AnimationFloatLerp : StateMachineBehaviour
{
    public string m_AnimatorParameterName = "GlobalSpeedMultiplier";

    public string m_ExitParam = "Exit";

    public float m_StartValue = 1;
    public float m_TargetValue = 1;
    public float m_EndValue = 1;
    public float m_ResetTime = 1;

    /// <summary>
    /// Makes the first update call Reset, so the timer starts when the state first runs rather than
    /// at load time.
    /// </summary>
    private bool m_Started = false;
    private bool m_Finished = false;
    float m_Value = 0;
    float m_Timer = 0;
    float m_CurrentValue = 0;
    float m_Progress = 0;

    public enum e_AnimLerpState
    {
        StartDelay,
        In,
        Hold,
        Out,
        Finished,
        Resetting
    }

    public float m_StartDelayTime;
    public float m_RampInTime;
    public float m_RampHoldTime;
    public float m_RampOutTime;
    /// <summary>
    /// This is static, so every instance of this behaviour shares one lerp state.
    /// </summary>
    public static e_AnimLerpState m_LerpState;
	
    /// <summary>
    /// Restarts the envelope at StartDelay, with the value at m_StartValue and the timer at the
    /// current time.
    /// </summary>
    public void Reset(Animator animator)
    {
        Debug.LogWarning("Resetting: AFL");

        m_Finished = false;

        m_LerpState = e_AnimLerpState.StartDelay;

        m_Progress = 0;
        m_Value = animator.GetFloat(m_AnimatorParameterName);
        m_Value = m_StartValue;
        m_Timer = Time.time;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OblavanSessions.pauseActivated)
            return;
        
        if (!m_Started)
        {
            m_Started = true;
            Reset(animator);
        }
		
        // The Exit bool starts easing back from the current value. The Resetting check stops this
        // from restarting the ease on every frame while Exit stays set.
        if (animator.GetBool(m_ExitParam) && m_LerpState != e_AnimLerpState.Resetting)
        {
            m_CurrentValue = m_Value;
            m_Progress = 0;
            m_Timer = Time.time;
            m_LerpState = e_AnimLerpState.Resetting;
        }

        if (m_Finished == false)
        {
            switch(m_LerpState)
            {
                case e_AnimLerpState.StartDelay:
                    // Progress is the fraction of the phase that has elapsed. With
                    // m_StartDelayTime = 0.5, progress is 1.2 after 0.6 s, which moves on to In.
                    m_Progress = (Time.time - m_Timer) / m_StartDelayTime;
                    if (m_Progress > 1)
                    {
                        m_LerpState = e_AnimLerpState.In;
                        m_Timer = Time.time;
                    }
                    break;
                case e_AnimLerpState.In:
                    m_Progress = (Time.time - m_Timer) / m_RampInTime;
                    // Mathf.Lerp clamps t to 0..1, so overshoot past the ramp time cannot exceed
                    // the target. With start 1, target 2 and a 2 s ramp, 1 s in gives 1.5.
                    m_Value = Mathf.Lerp(m_StartValue, m_TargetValue, m_Progress);
                    if (m_Progress > 1)
                    {
                        m_Value = m_TargetValue;
                        m_LerpState = e_AnimLerpState.Hold;
                        m_Timer = Time.time;
                    }
                    break;
                case e_AnimLerpState.Hold:
                    m_Progress = (Time.time - m_Timer) / m_RampHoldTime;
                    if (m_Progress > 1)
                    {
                        m_LerpState = e_AnimLerpState.Out;
                        m_Timer = Time.time;
                    }
                    break;
                case e_AnimLerpState.Out:
                    m_Progress = (Time.time - m_Timer) / m_RampOutTime;
                    m_Value = Mathf.Lerp(m_TargetValue, m_EndValue, m_Progress);
                    if (m_Progress > 1)
                    {
                        m_LerpState = e_AnimLerpState.Finished;
                        m_Timer = Time.time;
                    }
                    break;
                // Finished lasts for one update only. It records the value the Resetting ease will
                // start from.
                case e_AnimLerpState.Finished:
                    m_CurrentValue = m_Value;
                    m_Timer = Time.time;
                    m_LerpState = e_AnimLerpState.Resetting;
                    break;
                case e_AnimLerpState.Resetting:
                    // Easing back reuses m_RampOutTime as its duration.
                    m_Progress = (Time.time - m_Timer) / m_RampOutTime;
                    m_Value = Mathf.Lerp(m_CurrentValue, m_StartValue, m_Progress);
                    if (m_Progress > 1)
                    {
                        // Calling Reset here restarts the whole envelope, so it repeats for as
                        // long as the state stays active.
                        Reset(animator);
                    }
                    break;
            }

            animator.SetFloat(m_AnimatorParameterName, m_Value);
        }
    }
}
