/*
 * Shows or hides the chair from the Animator's ChairShow bool. Outside the BalanceAnimations
 * controller, LateUpdate can also mirror the chair and pin it in world space. While ChairLock is
 * set, the first locked frame records the chair's world pose and every later frame restores it,
 * and clearing the lock returns the stored pose to sentinel values.
 */
using UnityEngine;

//椅子摆放器
public class ChairObjSetter : MonoBehaviour 
{
	public GameObject chairGameObject; //椅子的游戏物体
	
	Vector3 chairLockPos;
	Quaternion chairLockRot;
	Vector3 defaultChairLockPos;
	Quaternion defaultChairLockRot;
	
	Animator cAnim;
	
	void Start() 
	{
		// These sentinel values mean no pose is recorded, and LateUpdate compares the position
		// against defaultChairLockPos to detect the first locked frame.
		this.defaultChairLockPos = new Vector3(0, 10000, 0);
		this.defaultChairLockRot = new Quaternion(1000, 1000, 1000, 555555555555555.0f);
		this.chairLockPos = this.defaultChairLockPos;
		this.chairLockRot = this.defaultChairLockRot;
		
		this.cAnim = GetComponent<Animator>();
	}

	void Update() 
	{
		if(this.cAnim)
		{
			this.chairGameObject.transform.parent.gameObject.SetActive(this.cAnim.GetBool("ChairShow"));
		}
	}

	void LateUpdate()
	{
		if(this.cAnim == null || this.chairGameObject == null)
		{
			return;
		}
		
		if(this.cAnim.runtimeAnimatorController.name != "BalanceAnimations")
		{
			if(this.cAnim && this.cAnim.GetBool("ChairMirror"))
			{
				Vector3 chairPosition = this.chairGameObject.transform.localPosition;
				chairPosition.x = -chairPosition.x;
				this.chairGameObject.transform.localPosition = chairPosition;

				// An x angle between 89 and 91 degrees is left unflipped, and any other x angle
				// gets 180 added.
				if(this.chairGameObject.transform.localEulerAngles.x < 89 || this.chairGameObject.transform.localEulerAngles.x > 91)
				{ //椅子的旋转
					Vector3 chairRotation = this.chairGameObject.transform.localEulerAngles;
					chairRotation.x += 180;
					this.chairGameObject.transform.localEulerAngles = chairRotation;
				}
			}

			if(this.cAnim && this.cAnim.GetBool("ChairLock"))
			{
				if(this.chairLockPos == this.defaultChairLockPos)
				{ //记录锁定的位置
					this.chairLockPos = this.chairGameObject.transform.position;
					this.chairLockRot = this.chairGameObject.transform.rotation;
				}
		
				this.chairGameObject.transform.position = this.chairLockPos; //重新设置椅子的位置
				this.chairGameObject.transform.rotation = this.chairLockRot;
			}
			else
			{
				this.chairLockPos = this.defaultChairLockPos;
				this.chairLockRot = this.defaultChairLockRot;
			}
		}
	}
}
