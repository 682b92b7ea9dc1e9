/*
 * Each frame, shows or hides arrowObject to match the Animator's ArrowShow bool, once an Animator
 * exists.
 */
using UnityEngine;

//箭头
public class ArrowObjSetter : MonoBehaviour
{
	public GameObject arrowObject;
	
	Animator cAnim;
	
	void Start() 
	{	
		this.cAnim = GetComponent<Animator>();
	}

	void Update() 
	{
		if( this.cAnim )
		{
			arrowObject.transform.gameObject.SetActive( this.cAnim.GetBool("ArrowShow") );
		}
	}
}
