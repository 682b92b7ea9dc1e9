using UnityEngine;

public class EyeCameraWorld : StateMachineBehaviour
{
    public const string stateMachineTriggerName = "EyeCameraWorld";
    public const string transitionSpeedTriggerName = "EyeCameraTransitionDuration";

    /// <summary>
    /// if false the camera is free movement and positioning, if true its fixed by the world and will move in world space rigidly
    /// </summary>
	public bool cameraWorld = false;
    /// <summary>
    /// Written to the EyeCameraTransitionDuration float together with the world flag on entry.
    /// </summary>
    public float cameraTransitionDuration;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(stateMachineTriggerName, cameraWorld);
        animator.SetFloat(transitionSpeedTriggerName, cameraTransitionDuration);
    }

}
