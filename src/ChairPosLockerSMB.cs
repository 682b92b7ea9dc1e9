/*
 * On state entry, writes m_LockChairPosition to the ChairLock bool, but only when the animator's
 * object has a ChairObjSetter; otherwise the parameter is left untouched.
 */
using UnityEngine;


public class ChairPosLockerSMB : StateMachineBehaviour
{
    public bool m_LockChairPosition = false; //This will unlock by default
    public const string k_strLockChair = "ChairLock";

    public override void OnStateEnter(Animator myAnimator, AnimatorStateInfo myAnimatorStateInfo, int iLayerIndex)
    {
        // The bool cast uses Unity's object test, which is false for a missing or destroyed
        // component.
        bool IsChairInParentheirarchy = (bool)myAnimator.GetComponent<ChairObjSetter>();
        if (IsChairInParentheirarchy)
        {
            myAnimator.SetBool(k_strLockChair, m_LockChairPosition);
        }
    }
}
