/*
 * On state entry, writes m_MirrorPenPersistently to the PenMirror bool when the animator's object
 * has a PenObjSetter component.
 */
using UnityEngine;

public class PenMirrorSMB : StateMachineBehaviour
{
    public bool m_MirrorPenPersistently = false;
    public const string k_strMirrorPen = "PenMirror";

    public override void OnStateEnter(Animator myAnimator, AnimatorStateInfo myAnimatorStateInfo, int iLayerIndex)
    {
        // The cast to Component leaves the lookup unchanged; it still searches the animator's own
        // object.
        bool isPenInParentheirarchy = (bool)((Component)myAnimator).GetComponent<PenObjSetter>();
        if (isPenInParentheirarchy)
        {
            myAnimator.SetBool(k_strMirrorPen, m_MirrorPenPersistently);
        }
    }
}
