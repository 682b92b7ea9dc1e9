/*
 * On state entry, moves the Main Camera's OblavanSessions to the poster camera position when
 * postion is POSTER, and to the normal position otherwise. A missing camera or component makes it
 * do nothing. Its enum is also used by the poster manager's entries.
 */
using UnityEngine;

public class CameraPositionSetter : StateMachineBehaviour
{
    public enum ECameraPosition
    {
        NORMAL = 0,
        POSTER = 1
    }

    public ECameraPosition postion;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject cameraObj = GameObject.Find("Main Camera");

        if (cameraObj != null)
        {
            OblavanSessions oblavanSessions = cameraObj.GetComponent<OblavanSessions>();

            if (oblavanSessions != null)
            {
                if (postion == ECameraPosition.POSTER)
                {
                    oblavanSessions.GoToPosterCameraPosition(false);
                }
                else
                {
                    oblavanSessions.GoToNormalCameraPosition();
                }
            }
        }
    }
}
