/*
 * Sets an animator bool, AnimFinished true by default, when the state exits. When TriggerAt95 is
 * on, it also sets it on every update frame that falls in the last 5 percent of each loop.
 */
using UnityEngine;

public class Anim_State_SetterExit : StateMachineBehaviour
{
    public string BoolName = "AnimFinished";
    public bool BoolState = true;
    public bool TriggerAt95 = true;

       override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

        animator.SetBool(BoolName, BoolState);          
        
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The modulo keeps only the fraction of the current loop, so a normalizedTime of 2.97
        // gives 0.97 and writes the bool again.
        if ((stateInfo.normalizedTime % 1f) > 0.95f && TriggerAt95 == true)
        {         
            animator.SetBool(BoolName, BoolState);
        }
    }
}
