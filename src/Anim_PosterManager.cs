/*
 * Applies poster-related scene setup when an animator state is entered. Each entry whose code
 * letter and three digits match the animator's exercise flag and ExCode does three things: it
 * moves the Poster object to a standing or sitting height, switches OblavanSessions between the
 * poster and normal camera positions, and starts an avatar orientation coroutine. All of this runs
 * synchronously except the orientation change, which runs on AvatarController.Instance. Matching
 * entries are applied in array order, so the last one's settings stand.
 */
using UnityEngine;

public class Anim_PosterManager : StateMachineBehaviour
{
    [System.Serializable]
    public struct PosterData
    {
        // Format = <D_S_F>XXX
        public string exerciseCode;
        public PosterHeightSetter.PosterHeightType height;
        public CameraPositionSetter.ECameraPosition cameraPosition;
        public SetAvatarOrientation.AvatarOrientation avatarOrientation;
    }

    public PosterData[] posterData;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject cameraObj = GameObject.Find("Main Camera");

        if (cameraObj != null)
        {
            OblavanSessions oblavanSessions = cameraObj.GetComponent<OblavanSessions>();

            foreach (var data in posterData)
            {
                //Check poster data against anim code and exercise type
                string CheckInput = data.exerciseCode[0].ToString().ToUpper();
                // For "S104", CheckInput is "S" and data_code is 104. A code shorter than four
                // characters, or with non-digits in positions 1 to 3, throws and stops processing
                // of the remaining entries.
                int data_code = int.Parse(data.exerciseCode.Substring(1, 3));
                int anim_code = animator.GetInteger("ExCode");
                var isValidExerciseType =
                    (animator.GetBool("DExercise") && CheckInput == "D")
                    || (animator.GetBool("FExercise") && CheckInput == "F")
                    || (animator.GetBool("SExercise") && CheckInput == "S");

                if (anim_code == data_code && isValidExerciseType)
                {
                    ProcessPosterHeight(data);
                    ProcessCameraPosition(data, oblavanSessions);
                    ProcessAvatarOrientation(data);

                    if (MCP.isDebug)
                    {
                        Debug.Log("PosterManager Processing: " + LitJson.JsonMapper.ToJson(posterData));
                        Debug.Log("PosterManager Executed - " + CheckInput + anim_code + " - : " + LitJson.JsonMapper.ToJson(data));
                    }
                }
            }
        }
    }

    private void ProcessPosterHeight(PosterData posterData)
    {
        if (GameObject.Find("Poster") != null)
        {
            float yHeight = 0;

            // Only the two defined heights set yHeight; any other value leaves it at zero. The
            // heights come from PosterHeightSetter's constants, so changing them there affects
            // both classes.
            switch(posterData.height)
            {
                case PosterHeightSetter.PosterHeightType.STANDING:
                    yHeight = PosterHeightSetter.STANDING_Y;
                    break;
                case PosterHeightSetter.PosterHeightType.SITTING:
                    yHeight = PosterHeightSetter.SITTING_Y;
                    break;
            }
            // Only Y changes; X and Z are read back from the poster's current position.
            GameObject.Find("Poster").transform.position = new Vector3(GameObject.Find("Poster").transform.position.x, yHeight, GameObject.Find("Poster").transform.position.z);
        }
    }

    private void ProcessCameraPosition(PosterData data, OblavanSessions oblavanSessions)
    {
        // Every value other than POSTER, including NORMAL, goes to the normal camera position.
        if (data.cameraPosition == CameraPositionSetter.ECameraPosition.POSTER)
        {
            oblavanSessions.GoToPosterCameraPosition(false);
        }
        else
        {
            oblavanSessions.GoToNormalCameraPosition();
        }
    }

    private void ProcessAvatarOrientation(PosterData data)
    {
        // AvatarController.Instance hosts the coroutine because this state behaviour cannot run
        // one.
        AvatarController.Instance.StartCoroutine(AvatarController.Instance.SetAvatarOrientationProcess(data.avatarOrientation));
    }
}
