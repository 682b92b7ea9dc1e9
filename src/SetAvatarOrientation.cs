/*
 * On state entry, starts AvatarController's orientation coroutine for the configured orientation,
 * CAMERA by default. The coroutine runs on AvatarController.Instance because a state behaviour
 * cannot run coroutines.
 */
using UnityEngine;

public class SetAvatarOrientation : StateMachineBehaviour
{
    public enum AvatarOrientation
    {
        POSTER = 0,
        CAMERA = 1,
        POSTER_BOARD = 2
    }

    public AvatarOrientation orientation = AvatarOrientation.CAMERA;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AvatarController.Instance.StartCoroutine(AvatarController.Instance.SetAvatarOrientationProcess(orientation));
    } 
}
