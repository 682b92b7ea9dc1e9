using UnityEngine;

/// <summary>
/// Moves the animator's transform by m_MoveAmount in local space over m_TimeToMove seconds, at a
/// steady rate. A move starts only when the state entered differs from the last state
/// AnimatorStateTracker recorded for that layer, so re-entering the same state does not restart it.
/// The first update records the start point, later updates interpolate, and the last update snaps
/// to the end.
/// </summary>
public class AnimatorChangePosition : StateMachineBehaviour
{
    public float m_TimeToMove;

    private enum EUpdateState {Inactive, FirstFrame, Updating};

    public Vector3 m_MoveAmount = Vector3.zero;

    private Vector3 startPosition = Vector3.zero;
    private float m_cMetersPerSecond;
    private float m_fMoveStopTime;
    private float m_fMoveStartTime;
    private EUpdateState m_eUpdateState;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.GetComponent<AnimatorStateTracker>().GetLayerLastStateNameHash(layerIndex) != stateInfo.shortNameHash)
        {
            m_eUpdateState = EUpdateState.FirstFrame;
        }
    }

    public override void OnStateUpdate(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
    {
        switch (m_eUpdateState)
        {
            case EUpdateState.FirstFrame:
                startPosition = _animator.transform.localPosition;
                // This is the fraction of the move done per second. With a 2 s move it is 0.5, so
                // 1 s in the lerp t is 0.5 and half of m_MoveAmount has been applied.
                m_cMetersPerSecond = 1f / m_TimeToMove;
                m_fMoveStopTime = Time.time + m_TimeToMove;
                m_fMoveStartTime = Time.time;
                m_eUpdateState = EUpdateState.Updating;
                startPosition = _animator.transform.localPosition;
                break;
            case EUpdateState.Updating:
                if (Time.time < m_fMoveStopTime)
                {
                    Vector3 targetPosition = _animator.transform.localPosition;
                    targetPosition = Vector3.Lerp(startPosition, startPosition + m_MoveAmount, m_cMetersPerSecond * (Time.time - m_fMoveStartTime));
                    _animator.transform.localPosition = targetPosition;
                }
                else
                {
                    // The last frame can fall short of the end point, so this places the transform
                    // exactly at start plus m_MoveAmount and stops updating.
                    _animator.transform.localPosition = startPosition + m_MoveAmount;
                    m_eUpdateState = EUpdateState.Inactive;
                }
                break;
        }
    }
}
