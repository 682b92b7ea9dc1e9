/*
 * On state entry, writes m_MirrorEyePersistently to the EyeMirror bool, but only when the
 * animator's object has an EyeObjSetter component.
 */
using UnityEngine;

public class EyeRotationMirrorer : StateMachineBehaviour
{
    public bool m_MirrorEyePersistently = false;
    public const string k_strMirrorEye = "EyeMirror";

    public override void OnStateEnter(Animator myAnimator, AnimatorStateInfo myAnimatorStateInfo, int iLayerIndex)
    {
        bool EyeObjSetterExists = (bool)myAnimator.GetComponent<EyeObjSetter>();
        if (EyeObjSetterExists)
        {
            myAnimator.SetBool(k_strMirrorEye, m_MirrorEyePersistently);
        }
    }
}
