/*
 * Fires the named animator trigger each time the state this is attached to is entered.
 */
using UnityEngine;

public class Anim_SetTrigger : StateMachineBehaviour
{
    public string trigger;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetTrigger(trigger);
    }

}
