/*
 * Writes cameraEnabled to the EyeCameraEnabled animator bool on each state entry; the parameter is
 * a bool, not a trigger.
 */
using UnityEngine;

public class EyeCameraEnabled : StateMachineBehaviour
{
    public const string stateMachineTriggerName = "EyeCameraEnabled";
    public bool cameraEnabled = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(stateMachineTriggerName, cameraEnabled);
    }
}
