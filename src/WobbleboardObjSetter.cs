/*
 * Shows or hides wobbleboard objects every frame from Animator bools on the same GameObject, then
 * mirrors their local pose after animation when WobbleboardMirror is set. Element 0 is shown only
 * when both WobbleboardShow and GymballShow are true.
 */
using UnityEngine;

public class WobbleboardObjSetter : MonoBehaviour
{
    public GameObject[] wobbleboardObjs;

    private Animator cAnim = null;

    // Use this for initialization
    void Start()
    {
        cAnim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        if(cAnim)
        {
           
            if(cAnim.GetBool("WobbleboardShow") && cAnim.GetBool("GymballShow"))
            {
                wobbleboardObjs[0].SetActive(true);
            }
            else
            {
                wobbleboardObjs[0].SetActive(false);
            }

            // The parent of element 1 is shown when only WobbleboardShow is set, so the array
            // needs at least two elements.
            if(cAnim.GetBool("WobbleboardShow") && !cAnim.GetBool("GymballShow"))
            {
                wobbleboardObjs[1].transform.parent.gameObject.SetActive(true);
            }
            else
            {
                wobbleboardObjs[1].transform.parent.gameObject.SetActive(false);
            }

        }

    }

    void LateUpdate()
    {
        // Mirroring is skipped for a controller named BalanceAnimations.
        if (cAnim && cAnim.runtimeAnimatorController.name != "BalanceAnimations")
        {
            if (cAnim && cAnim.GetBool("WobbleboardMirror") == true)
            {
                // Negating x and the y and z Euler angles reflects each object across its parent's
                // local YZ plane; in LateUpdate the Animator has already evaluated for this frame.
                for (int i = 0; i < wobbleboardObjs.Length; i++)
                {
                    Vector3 pos = wobbleboardObjs[i].transform.localPosition;
                    pos.x = -pos.x;
                    wobbleboardObjs[i].transform.localPosition = pos;

                    Vector3 angle = wobbleboardObjs[i].transform.localEulerAngles;
                    angle.y = -angle.y;
                    angle.z = -angle.z;
                    wobbleboardObjs[i].transform.localEulerAngles = angle;
                }
            }
        }
    }
}
