/*
 * Writes FloatValue to the named animator float, ArrowSpeed by default, on every state entry.
 */
using UnityEngine;

public class Anim_FloatSetter : StateMachineBehaviour
{
    public string FloatName = "ArrowSpeed";
    public float FloatValue;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat(FloatName, FloatValue);
    }
}
