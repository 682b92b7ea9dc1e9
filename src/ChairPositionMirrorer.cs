/*
 * On state entry, writes m_MirrorChairPersistently to the ChairMirror bool when the animator's
 * object carries a ChairObjSetter component; otherwise the parameter is left as it was.
 */
using UnityEngine;


public class ChairPositionMirrorer : StateMachineBehaviour
{
    public bool m_MirrorChairPersistently = false;
    public const string k_strMirrorChair = "ChairMirror";

    public override void OnStateEnter(Animator myAnimator, AnimatorStateInfo myAnimatorStateInfo, int iLayerIndex)
    {
        bool IsChairInParentheirarchy = (bool)myAnimator.GetComponent<ChairObjSetter>();
        if (IsChairInParentheirarchy)
        {
            myAnimator.SetBool(k_strMirrorChair, m_MirrorChairPersistently);
        }
    }
}
