/*
 * On each frame, shows or hides the pen objects' ancestors from the Animator bools PenShow and
 * PenShow2. In LateUpdate, it mirrors them horizontally with an x scale of -1 while PenMirror is
 * set. For element 0, visibility acts on the third ancestor and scale on the second; for element
 * 1, both act on its parent. Mirroring is skipped when the controller is named
 * "BalanceAnimations". Because LateUpdate runs after the Animator evaluates, the scale set there
 * is the one rendered.
 */
using UnityEngine;

public class PenObjSetter : MonoBehaviour
{
    public GameObject[] penGameObjects;
    Animator cAnim;

	// Use this for initialization
	void Start ()
    {
        cAnim = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(cAnim)
        {
            penGameObjects[0].transform.parent.parent.parent.gameObject.SetActive(cAnim.GetBool("PenShow"));
            penGameObjects[1].transform.parent.gameObject.SetActive(cAnim.GetBool("PenShow2"));
        }
    }

    private void LateUpdate()
    {
        if(cAnim && cAnim.runtimeAnimatorController && cAnim.runtimeAnimatorController.name != "BalanceAnimations")
        {
            if (cAnim && cAnim.GetBool("PenMirror"))
            {
                penGameObjects[0].transform.parent.parent.localScale = new Vector3(-1, 1, 1);
                penGameObjects[1].transform.parent.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                penGameObjects[0].transform.parent.parent.localScale = new Vector3(+1, 1, 1);
                penGameObjects[1].transform.parent.localScale = new Vector3(+1, 1, 1);
            }
        }
    }


}
