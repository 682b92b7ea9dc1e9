/*
 * Sets one animator bool to a fixed value at a chosen point in a state. By default it writes on
 * entry; with onStateExit set it writes on exit; with halfway set it writes once when playback
 * passes the midpoint. Setting halfway turns off both the entry and exit writes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Anim_StateSetter : StateMachineBehaviour
{
    public string BoolName;
    public bool BoolState;
    public bool onStateExit = false;
    public bool halfway = false;
    private bool halfwayDone = false;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        halfwayDone = false;
        if (onStateExit == false && halfway == false)
        {        
            animator.SetBool(BoolName, BoolState);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(onStateExit == true && halfway == false)
        {      
            animator.SetBool(BoolName, BoolState);
        }

    }

    /// <summary>
    /// normalizedTime keeps growing past 1 on looping states, so the &gt;= 0.5 test alone would
    /// stay true on every later frame.
    /// </summary>
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

        // halfwayDone makes this fire once per entry; it is cleared again in OnStateEnter.
        if (stateInfo.normalizedTime >= 0.5f && halfway == true && halfwayDone == false)
        {
            halfwayDone = true;
            animator.SetBool(BoolName, BoolState);
        }
    }
}
