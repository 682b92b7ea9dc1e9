/*
 * Ramps an Animator float toward a target at a constant rate per second, clamping so it lands
 * exactly on the target. RequestSpeedMultiplierChange is accepted only when idle. It sets the
 * initial value, ramps to the new multiplier, and with returnToBeginning ramps back to the initial
 * value. Setting the Exit bool sends the controller to Resetting, which sets the value to 1 and
 * then settles to Idle.
 */
using UnityEngine;

public class SpeedMultiplierController : MonoBehaviour
{
    public string m_AnimatorSpeedParameter = "GlobalSpeedMultiplier";
    public string m_ExitParam = "Exit";
    private float m_fTargetMultiplier = 1f;
    private float m_fPreviousMultiplier = 1f;
    private float m_fMultiplierDeltaPerSecond;
    private float m_fTimeToReturnToPreviousMultiplier;
    private bool m_returnToBeginning = false;
    private Animator m_cAnimator;
    private enum EState { Idle, LerpingToTarget, LerpingFromTarget, Resetting }
    private EState m_eState = EState.Idle;

    public void Awake()
    {
        m_cAnimator = GetComponent<Animator>();
    }

    public void RequestSpeedMultiplierChange(float fInitialSpeed, float fNewMultiplier, float fLerpTime, float fLerpBackTime, bool returnToBeginning)
    {        
        if(m_eState == EState.Idle)
        {
            m_cAnimator.SetFloat(m_AnimatorSpeedParameter, fInitialSpeed);
            // Reading the value back right after setting it records fInitialSpeed as the value to
            // return to.
            m_fPreviousMultiplier = m_cAnimator.GetFloat(m_AnimatorSpeedParameter);
            m_fTimeToReturnToPreviousMultiplier = fLerpBackTime;
            m_returnToBeginning = returnToBeginning;
            m_eState = EState.LerpingToTarget;
            InternalRequestLerp(fNewMultiplier, m_fPreviousMultiplier, fLerpTime);
        }
    }

    public void Reset()
    {
        m_fTargetMultiplier = 1;
        m_fPreviousMultiplier = 1;
        m_returnToBeginning = false;

        if (m_cAnimator != null)
        {
            m_cAnimator.SetFloat(m_AnimatorSpeedParameter, 1);
        }

        // With the target at 1 and the value already 1, the next lerp clamps straight to 1 and
        // goes Idle. While Exit stays set, Update alternates between this and Resetting, holding
        // the value at 1.
        m_eState = EState.LerpingToTarget;
    }

    void Update()
    {
        if(m_cAnimator.GetBool(m_ExitParam) && m_eState != EState.Resetting)
        {
            m_eState = EState.Resetting;
        }

        float fCurrentMultiplier;

        switch(m_eState)
        {
            case EState.LerpingToTarget:
                fCurrentMultiplier = DoLerping(m_fTargetMultiplier);
                // Exact float equality works here because DoLerping clamps to exactly the target.
                if(fCurrentMultiplier == m_fTargetMultiplier)
                {
                    if(m_returnToBeginning)
                    {
                        m_eState = EState.LerpingFromTarget;
                        InternalRequestLerp(m_fPreviousMultiplier, m_fTargetMultiplier, m_fTimeToReturnToPreviousMultiplier);
                    }
                    else
                    {
                        m_eState = EState.Idle;
                    }
                }
                break;
            case EState.LerpingFromTarget:
                fCurrentMultiplier = DoLerping(m_fPreviousMultiplier);
                if (fCurrentMultiplier == m_fPreviousMultiplier)
                {
                    m_eState = EState.Idle;
                }
                break;
            case EState.Resetting:
                Reset();
                break;
        }

    }

    private void InternalRequestLerp(float fTargetMultiplier, float fCurrentMultiplier, float fLerpTime)
    {
        m_fTargetMultiplier = fTargetMultiplier;
        // Going from 1 to 2 over 0.5 s gives 2 per second. A lerp time of 0 gives an infinite
        // rate, which the clamp turns into a one-frame jump.
        m_fMultiplierDeltaPerSecond = (m_fTargetMultiplier - fCurrentMultiplier) / fLerpTime;
    }

    private float DoLerping(float fTarget)
    {
        float fNewMultiplier = m_cAnimator.GetFloat(m_AnimatorSpeedParameter);
        fNewMultiplier += m_fMultiplierDeltaPerSecond * Time.deltaTime;
        // The clamp direction follows the sign of the rate, so the value never passes the target.
        // A zero rate uses Min.
        if (m_fMultiplierDeltaPerSecond < 0)
        {
            fNewMultiplier = Mathf.Max(fNewMultiplier, fTarget);
        }
        else
        {
            fNewMultiplier = Mathf.Min(fNewMultiplier, fTarget);
        }
        m_cAnimator.SetFloat(m_AnimatorSpeedParameter, fNewMultiplier);

        return fNewMultiplier;
    }
}
