/*
 * Shows or hides two bean bag props from Animator bools each frame. In LateUpdate, after the
 * animation pose is written, it mirrors them when BeanBagMirror is set, except under the
 * BalanceAnimations controller.
 */
using UnityEngine;

public class BeanBagObjSetter : MonoBehaviour
{
	public GameObject[] beanBagObjects;
	
	Animator cAnim;
	
	void Start() 
	{	
		this.cAnim = GetComponent<Animator>();
	}

	void Update() 
	{
		if(this.cAnim)
		{	
			this.beanBagObjects[0].transform.parent.gameObject.SetActive( cAnim.GetBool ("BeanBag1Show") );
			this.beanBagObjects[1].transform.parent.gameObject.SetActive( cAnim.GetBool ("BeanBag2Show") );
		}
	}
	
	void LateUpdate()
	{
		// Mirroring is skipped for the balance controller.
		if(this.cAnim && this.cAnim.runtimeAnimatorController && this.cAnim.runtimeAnimatorController.name != "BalanceAnimations")
		{
			if( this.cAnim && cAnim.GetBool ("BeanBagMirror") )
			{
				foreach(GameObject o in this.beanBagObjects)
				{
					// Negating the x position and the y and z angles gives the mirror image across
					// the local YZ plane; beanBagObjects needs at least two entries.
					Vector3 position = o.transform.localPosition;
					position.x = -position.x;
					o.transform.localPosition = position;
					
					Vector3 eulerAngles = o.transform.localEulerAngles;
					eulerAngles.y = -eulerAngles.y;
					eulerAngles.z = -eulerAngles.z;
					o.transform.localEulerAngles = eulerAngles;
				}
			}
		}
	}
}
