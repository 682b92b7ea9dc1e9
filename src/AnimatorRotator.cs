using UnityEngine;

/// <summary>
/// Spins the animator's transform about the world up axis, around a pivot given by m_PivotOffset in
/// the object's local space. It turns m_FullRotations times over m_TimeToRotate seconds, with each
/// step scaled by animator.speed. When a circle ends, it restores the start rotation and horizontal
/// position and begins another circle. In figure-of-eight mode each circle reverses direction and
/// moves the pivot to the opposite side, and from the second finished circle onward it sets the
/// m_sTrigger bool. As with the position mover, a run starts only when entering a state that
/// differs from the layer's last recorded state.
/// </summary>
public class AnimatorRotator : StateMachineBehaviour
{
    private enum EUpdateState {Inactive, FirstFrame, Updating};

    public float m_FullRotations;

    public float m_TimeToRotate;

    public Vector3 m_PivotOffset = Vector3.zero;
    private Vector3 m_v3RotateAroundPoint = Vector3.zero;
    private Quaternion m_qStartRotation = Quaternion.identity;
    private Vector3 m_v3StartPosition = Vector3.zero;

    public string m_sTrigger = string.Empty;

    public bool m_bFigureOfEight;
    private int m_iCircleCount;
    private float m_cDegreesPerSecond;
    private float m_fRotationStopTime;
    private float timer = 0f;

    private EUpdateState m_eUpdateState;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(animator.GetComponent<AnimatorStateTracker>().GetLayerLastStateNameHash(layerIndex) != stateInfo.shortNameHash)
        {
            m_eUpdateState = EUpdateState.FirstFrame;
        }
    }

    public override void OnStateUpdate(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
    {
        switch(m_eUpdateState)
        {
            case EUpdateState.FirstFrame:
                m_qStartRotation = _animator.transform.rotation;
                m_v3StartPosition = _animator.transform.position;
                m_v3RotateAroundPoint = _animator.transform.TransformPoint(m_PivotOffset);
                // One rotation in 2 s gives 180 degrees per second.
                m_cDegreesPerSecond = m_FullRotations * 360f / m_TimeToRotate;
                m_fRotationStopTime = m_TimeToRotate;
                m_eUpdateState = EUpdateState.Updating;
                timer = 0f;
                break;
            case EUpdateState.Updating:
                     
                // Time is counted unscaled, while each step is scaled by animator.speed. The angle
                // reached after m_TimeToRotate therefore depends on speed, and the restore below
                // returns the transform to its start pose either way.
                if (timer < m_fRotationStopTime)
                {
                    _animator.transform.RotateAround(m_v3RotateAroundPoint, Vector3.up, m_cDegreesPerSecond * Time.smoothDeltaTime * _animator.speed);
                    timer += Time.smoothDeltaTime;

                }
                else
                {
                    m_iCircleCount++;
                    _animator.transform.RotateAround(m_v3RotateAroundPoint, Vector3.up, m_cDegreesPerSecond * Time.smoothDeltaTime * _animator.speed);
                    _animator.transform.position = new Vector3(m_v3StartPosition.x, _animator.transform.position.y, m_v3StartPosition.z); // Protection incase the duration is not quite right and we are overrotated.
                    _animator.transform.rotation = m_qStartRotation;
                    // Going back to FirstFrame recaptures the pose and pivot, so circles repeat
                    // for as long as the state updates.
                    m_eUpdateState = EUpdateState.FirstFrame;
                    if (m_bFigureOfEight)
                    {
                        // Negating the turn count reverses the direction. Mirroring the pivot
                        // offset puts the next circle on the opposite side, which traces the
                        // figure of eight.
                        m_FullRotations = -m_FullRotations;
                        m_PivotOffset = new Vector3(-m_PivotOffset.x, -m_PivotOffset.y, -m_PivotOffset.z);
                        // m_iCircleCount is only ever incremented, so once two circles are done
                        // the bool is set again at the end of every circle.
                        if (m_iCircleCount > 1 && !string.IsNullOrEmpty(m_sTrigger))
                        {
                            _animator.SetBool(m_sTrigger, true);
                        }
                    }
                }
                break;
        }
    }
}
