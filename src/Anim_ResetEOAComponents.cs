/*
 * On state entry, resets the Exit and ForceChairOverrideOff triggers and zeroes EComponentID. It
 * also clears the override and additive component slots.
 */
using UnityEngine;

public class Anim_ResetEOAComponents : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.ResetTrigger("Exit");
        animator.ResetTrigger("ForceChairOverrideOff");
        animator.SetInteger("EComponentID", 0);

        // Slots run 1 through 5 inclusive, giving names such as O3ComponentID and A3Enable, the
        // same names the override and additive managers read and write.
        for (int i = 1; i <= 5; ++i)
        {
            animator.SetInteger("O" + i.ToString() + "ComponentID", 0);
            animator.SetBool("O" + i.ToString() + "Enable", false);

            animator.SetInteger("A" + i.ToString() + "ComponentID", 0);
            animator.SetBool("A" + i.ToString() + "Enable", false);
        }
    }
}
