/*
 * Adjusts the chair mesh's root bone while a state plays. On entry it finds the
 * Female01_chair_Mesh child; on each update it can shift the bone's local position and set its
 * local rotation.
 */
using UnityEngine;


public class ChairPositionModifier : StateMachineBehaviour
{
    GameObject chairGameObject;
    public bool offsetChairPosition = false;
    public Vector3 positionOffset;
    public bool overrideChairRotation = false;
    public Quaternion rotationOverride;

    public override void OnStateEnter(Animator myAnimator, AnimatorStateInfo myAnimatorStateInfo, int iLayerIndex)
    {
        // Transform.Find returns null when no such child exists, and reading .gameObject from null
        // throws.
        chairGameObject = myAnimator.transform.Find("Female01_chair_Mesh").gameObject;
    }

    public override void OnStateUpdate(Animator myAnimator, AnimatorStateInfo myAnimatorStateInfo, int iLayerIndex)
    {
        // The offset is added every frame, so it accumulates: 60 updates with an offset of (0,
        // 0.01, 0) raise the bone by 0.6. The rotation, by contrast, is assigned outright.
        if(offsetChairPosition == true)
            chairGameObject.GetComponent<SkinnedMeshRenderer>().rootBone.transform.localPosition += positionOffset;

        if(overrideChairRotation == true)
            chairGameObject.GetComponent<SkinnedMeshRenderer>().rootBone.transform.localRotation = rotationOverride;

    }
}
