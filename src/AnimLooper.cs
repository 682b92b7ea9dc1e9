/*
 * Counts how many times its Animator state is entered. The first entry sets the mirror bool and
 * the optional loop bool. Each later entry can flip the mirror and the loop bool, then adds one to
 * the count. When the count reaches Repetitions, it fires the exit trigger and exit bool and
 * rearms for the next run.
 */
using UnityEngine;

// Animation state machine helper
// Repeat current state (play animation loops) a specific number of times
public class AnimLooper : StateMachineBehaviour
{
    // Public variable. State machine dependent info.
    public int Repetitions = 1;
    public string ExitTrigger = "Exit_2";
    public string MirrorAnimParm = "GlobalMirrorAnim";
    public bool StartsMirrored;
    public bool MirrorOnLoop;
    public string LoopBool = string.Empty;
    public bool LoopBoolState;
    public bool InvertOnLoop;
    public string ExitBool = string.Empty;
    public bool ExitBoolState;

    /// <summary>
    /// A value of -1 means the state has not been entered in this run, so the next entry is treated
    /// as the first.
    /// </summary>
    private int LoopCount = -1;

    public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
    {
        if (LoopCount == -1)
        {
            _animator.SetBool(MirrorAnimParm, StartsMirrored);
            // Animator.Update(0) evaluates the animator with zero elapsed time, so the new mirror
            // value applies at once instead of on the next frame.
            _animator.Update(0);
            LoopCount = 0;
            if (!string.IsNullOrEmpty(LoopBool)) _animator.SetBool(LoopBool, LoopBoolState);
        }
        else
        {
            if (MirrorOnLoop)
            {
                bool bMirrored = _animator.GetBool(MirrorAnimParm);
                _animator.SetBool(MirrorAnimParm, !bMirrored);
                _animator.Update(0);
            }
            ++LoopCount;
            if (!string.IsNullOrEmpty(LoopBool) && InvertOnLoop)
            {
                LoopBoolState = !LoopBoolState;
                _animator.SetBool(LoopBool, LoopBoolState);
            }
            // With Repetitions = 2, the first entry sets the count to 0, the second to 1 and the
            // third to 2, which fires the exit.
            if (LoopCount == (Repetitions))
            {
                // A trigger named exactly "Exit" is never set by this behaviour.
                if (ExitTrigger != "Exit")
                    _animator.SetTrigger(ExitTrigger);
                if (!string.IsNullOrEmpty(ExitBool)) _animator.SetBool(ExitBool, ExitBoolState);
                LoopCount = -1;
            }
        }
    }
}
