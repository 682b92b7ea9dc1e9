/*
 * Writes EyesClosed to the named animator bool, EyesClosed by default, on every entry into the
 * state.
 */
using UnityEngine;

public class Anim_SetEyeState : StateMachineBehaviour
{
    public string AnimParameterBool = "EyesClosed";
    public bool EyesClosed = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(AnimParameterBool,EyesClosed);
    }
}
