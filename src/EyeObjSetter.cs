/*
 * In LateUpdate, outside the BalanceAnimations controller, mirrors the eyes when the Animator's
 * EyeMirror bool is set.
 */
using UnityEngine;

//眼球对象设定器
public class EyeObjSetter : MonoBehaviour
{
	public GameObject lEyeGameObject; 
	public GameObject rEyeGameObject;
	
	Animator cAnim; //动画师
	
	void Start() 
	{	
		this.cAnim = GetComponent<Animator>();
	}
	
	void LateUpdate()
	{
		if(this.cAnim && this.cAnim.runtimeAnimatorController && this.cAnim.runtimeAnimatorController.name != "BalanceAnimations") //动画体,平衡动画
		{
			if(this.cAnim && this.cAnim.GetBool("EyeMirror"))
			{
				//眼睛
				Vector3 eyeRotation = this.lEyeGameObject.transform.localEulerAngles;
				eyeRotation.y = -eyeRotation.y;
				this.lEyeGameObject.transform.localEulerAngles = eyeRotation;
				// Both eyes get the left eye's negated yaw, so they end up with the same rotation.
				this.rEyeGameObject.transform.localEulerAngles = eyeRotation;
			}
		}
	}
}
