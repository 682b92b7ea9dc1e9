/*
 * On state entry, moves the object named Poster to the standing or sitting height chosen in
 * neededPosterHeightType, keeping its X and Z. With no Poster in the scene it does nothing. Its
 * enum and height constants are also used by the poster manager.
 */
using UnityEngine;

public class PosterHeightSetter : StateMachineBehaviour
{
    public enum PosterHeightType
    {
        STANDING = 0,
        SITTING = 1
    }

    /// <summary>
    /// World-space Y values, written directly to the poster's position.
    /// </summary>
    public const float STANDING_Y = 34.0f;
    public const float SITTING_Y = 25.0f;

    public PosterHeightType neededPosterHeightType;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (GameObject.Find("Poster") != null)
        {
            float yHeight = 0;

            switch(neededPosterHeightType)
            {
                case PosterHeightType.STANDING:
                    yHeight = STANDING_Y;
                    break;
                case PosterHeightType.SITTING:
                    yHeight = SITTING_Y;
                    break;
            }
            // The Poster must be active, because GameObject.Find skips inactive objects.
            GameObject.Find("Poster").transform.position = new Vector3(GameObject.Find("Poster").transform.position.x, yHeight, GameObject.Find("Poster").transform.position.z);
        }
    }
}
