/*
 * Keeps one persistent avatar host that loads avatar prefabs and animator controllers from
 * Resources and places the avatar for different screens. Instance creates the host on first
 * access. Init loads the E, B and P controllers in sequence, and isInit is set once all three are
 * stored. ChangeAvatar destroys the current avatar and starts a coroutine that spawns the new one
 * hidden under the host; ShowAvatar, SetPosition, ChangeAnimationController and the orientation
 * coroutine then act on currentAvatar. Position presets are TransformSet values applied to the
 * avatar's local transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

//虚拟形象
public class AvatarController : MonoBehaviour
{
	public struct TransformSet
	{
		public Vector3 position;
		public Vector3 eulerAngle;
		public Vector3 scale;

		//挪动节点树
		public void SetGameObjectToTransform(GameObject _obj, bool _resetChildTrans = false)
		{
			// Applies the stored values as local position, rotation and scale. With
			// _resetChildTrans, every Animator under _obj is also reset to zero offset, zero
			// rotation and unit scale, so only this set decides placement.
			_obj.transform.localPosition = position;
			_obj.transform.localEulerAngles = eulerAngle;
			_obj.transform.localScale = scale;

			if(_resetChildTrans)
			{
				foreach(Animator animator in _obj.GetComponentsInChildren<Animator>())
				{
					animator.transform.localPosition = Vector3.zero;
					animator.transform.localEulerAngles = Vector3.zero;
					animator.transform.localScale = Vector3.one;
				}
			}
		}
	}
	
	public enum AvatarType
	{
		Clinician = 0
	}

	public enum ScreenPositions
	{
		Sessions,
		Balance,
		BalanceDemo
	}
	
	#region Public
	#region Variables
	public GameObject currentAvatar; 
	public Dictionary<string, RuntimeAnimatorController> animationControllers;
	#endregion
	#endregion
	
	#region Private
	#region Variables
	private TransformSet sessionsTSet;
	private TransformSet balanceTSet;
	private TransformSet balanceDemoTSet;
	private TransformSet balanceDemoTSet4x3;

	private int currentAvatarIndex;
	private bool isInit = false;

	static AvatarController instance;
	#endregion
	#region Variables
	public static AvatarController Instance
	{
		get
		{
			// Builds a host GameObject on the Character layer and adds this component, so the
			// first caller of Instance gets a new host when none is stored.
			if (instance == null)
			{
				instance = new GameObject
				{
					name = "AvatarController",
					
					transform =
					{
						localPosition = Vector3.zero,
						localEulerAngles = Vector3.zero,
						localScale = Vector3.one
					},
					
					layer = LayerMask.NameToLayer("Character")

				}.AddComponent<AvatarController>();
			}
			
			return instance;
		}
	}
	#endregion
	#region Methods
	const int MALE_AVATAR = 9;
	const int FEMALE_AVATAR = 8;

	void SetDefaultTransforms() //设置默认变换
	{
		// Presets used by SetPosition: sessions and balance share scale 20 at the origin, while
		// the two demo sets are smaller and offset to the side.
		sessionsTSet = new TransformSet
		{
			position = Vector3.zero,
			eulerAngle = new Vector3(0.0f, -60.0f, 0.0f),
			scale = new Vector3(20.0f, 20.0f, 20.0f)
		};
		
		balanceDemoTSet = new TransformSet
		{
			position = new Vector3(-30.0f, 10.0f, 0.0f),
			eulerAngle = new Vector3(0.0f, 300.0f, 0.0f),
			scale = new Vector3(10.0f, 10.0f, 10.0f)
		};

		balanceDemoTSet4x3 = new TransformSet
		{
			position = new Vector3(-37.29f, 13.24f, 8.2f),
			eulerAngle = new Vector3(0.0f, 300.0f, 0.0f),
			scale = new Vector3(8.0f, 8.0f, 8.0f)
		};

		balanceTSet = new TransformSet
		{
			position = Vector3.zero,
			eulerAngle = new Vector3(0.0f, 300.0f, 0.0f),
			scale = new Vector3(20.0f, 20.0f, 20.0f)
		};
	}
	
	public void Init() //初始化
	{
		if( this.isInit == false )
		{
			MCP.Log("Avatar Initialisation Started - Not Initialised");
			SetDefaultTransforms();
			this.animationControllers = new Dictionary<string, RuntimeAnimatorController>(); //初始化字典,字符串为Key
			base.StartCoroutine(InitialLoadAnimationControllers());
			// Keeps the host, and the avatar parented under it, alive across scene loads.
			DontDestroyOnLoad(base.gameObject);
		}
	}
	
	public void RemoveOldAvatar() //去除旧的虚拟形象
	{
		if( this.currentAvatar != null )
		{
			this.currentAvatarIndex = 0;
			Destroy(this.currentAvatar);
			this.currentAvatar = null;
		}
	}

	GameObject GetAvatarObject(int _avatarIndex) 
	{
		string loadingAsset = "Prefabs/Avatars/";

		// Only 8 (female) and 9 (male) add a prefab name to the path.
		switch(_avatarIndex)
		{
			case FEMALE_AVATAR:
				loadingAsset += "ClothedFemaleAvatarV1";
			break;

			case MALE_AVATAR:
				loadingAsset += "ClothedMaleAvatarV1";
			break;
		}

		return Instantiate(Resources.Load<GameObject>(loadingAsset));
	}
	
	public void InstantiateAvatar(int _avatarIndex)
	{
		base.StartCoroutine(InstantiateAvatarProcess(_avatarIndex));
	}
	
	IEnumerator InstantiateAvatarProcess(int _avatarIndex)
	{
		this.currentAvatar = GetAvatarObject(_avatarIndex);
		
		//等待,直到不为null
		while(this.currentAvatar == null || instance == null)
		{
			yield return null;
		}
		
		// Parents the avatar under the host and hides it, so ShowAvatar must be called to make it
		// visible.
		this.currentAvatar.transform.SetParent(instance.transform);
		this.currentAvatar.SetActive(false);
		
		// The index and the sessions transform are applied only after this short wait, so
		// GetCurrentAvatarIndex still reports the earlier index during it.
		yield return new WaitForSeconds(0.15f);
		
		this.currentAvatarIndex = _avatarIndex;
		this.sessionsTSet.SetGameObjectToTransform(currentAvatar, true);
	}

	public void ChangeAvatar(int _avatarIndex)
	{
		MCP.Log("Avatar Change - Index: " + _avatarIndex + ", Time: " + SolriVioUtility.SQLDateTime(DateTime.Now));
		
		// The old avatar is removed first, and the new one arrives over the following frames
		// because instantiation runs in a coroutine.
		RemoveOldAvatar();
		InstantiateAvatar(_avatarIndex); //实例化头像
	}
	
	public void SetPosition(ScreenPositions _screenPositions)
	{
		if(this.currentAvatar != null)
		{
			// The sessions placement is applied first and is then overwritten by the chosen
			// preset.
			sessionsTSet.SetGameObjectToTransform(currentAvatar, true);
			switch(_screenPositions)
			{
				case ScreenPositions.Sessions:
					this.sessionsTSet.SetGameObjectToTransform(this.currentAvatar, true);
				break;
				
				case ScreenPositions.Balance:
					this.balanceTSet.SetGameObjectToTransform(this.currentAvatar, true);
				break;
				
				case ScreenPositions.BalanceDemo:
					
					float aspect= ((float)Screen.width) / ((float)Screen.height); //宽高比
					Debug.LogWarning("ASPECT: " + aspect);
					// Below 1.6 picks the narrower-screen set: 1024x768 gives 1.33 and uses
					// balanceDemoTSet4x3, while 1920x1080 gives 1.78 and uses balanceDemoTSet.
					if(aspect < 1.6f) //宽高比
					{
						this.balanceDemoTSet4x3.SetGameObjectToTransform(this.currentAvatar, true);
					}
					else
					{
						this.balanceDemoTSet.SetGameObjectToTransform(this.currentAvatar, true);
					}
				break;
			}
		}
	}
	
	IEnumerator InitialLoadAnimationControllers()
	{
		// Each yield waits for the nested coroutine to finish before the next load starts.
		yield return InitialLoadAnimationController('E');
		yield return InitialLoadAnimationController('B');
		yield return InitialLoadAnimationController('P');
		
		MCP.Log("Avatar Initialisation Controllers Loaded");
		
		this.isInit = true;
	}

	public void SetDefaultAnimationController(bool personalisation=false)
	{
		if(personalisation)
		{
			ChangeAnimationController('P');
		}
		else
		{
			ChangeAnimationController('E');
		}
	}
	
	IEnumerator InitialLoadAnimationController(char _controller)
	{
		string loadingAsset = "AnimationControllers/";
		switch(_controller)
		{
			case 'B':
				loadingAsset += "BalanceAnimations";
			break;
			
			case 'E':
				loadingAsset += "ExerciseAnimationsController";
			break;
			
			case 'P':
				loadingAsset += "Personalisation";
			break;
			
			// Any other letter loads the exercise controller but stores it under that letter's
			// key.
			default:
				loadingAsset += "ExerciseAnimationsController";
			break;
		}
		
		ResourceRequest rr = Resources.LoadAsync<RuntimeAnimatorController>(loadingAsset);
		// Polls each frame until the asynchronous load completes.
		while(!rr.isDone)
			yield return null;

		// Overwrites any earlier entry for the same letter; asset is null if nothing was found at
		// the path.
		this.animationControllers[_controller.ToString()] = (RuntimeAnimatorController)rr.asset;
		MCP.Log("Animation Controller - " + _controller + " - loaded from resources");
	}
	
	RuntimeAnimatorController LoadAnimationController(char _controller)
	{
		// The Dictionary indexer throws for a letter not yet loaded, so this depends on Init
		// having finished (IsInit true).
		return this.animationControllers[_controller.ToString()];
	}
	
	public void ChangeAnimationController(char _controller, bool _default = false)
	{
		// _default only changes the log message.
		if(_default)
		{
			MCP.Log("Change Animation Controller - " + _controller + " - Default");
		}
		else
		{
			MCP.Log("Change Animation Controller - " + _controller);
		}
		
		RuntimeAnimatorController rac = LoadAnimationController(_controller);
		
		// The controller goes to the Animator on the avatar's first child; nothing changes if the
		// controller is null or no avatar exists.
		if(rac != null && this.currentAvatar != null)
		{
			this.currentAvatar.transform.GetChild(0).GetComponent<Animator>().runtimeAnimatorController = rac;
		}
	}
	//展现虚拟形象
	public void ShowAvatar(bool show)
	{
		if(this.currentAvatar != null)
		{
			this.currentAvatar.SetActive(show);
		}
	}
	//隐藏训练道具
	public void ShowHideForBalance(bool _enabled)
	{
		// Toggles named props under the Female01_Rig child, and every listed child must exist
		// because Find returns null for a missing one.
		GameObject avatar = this.currentAvatar;
		
		if(avatar == null)
		{
			return;
		}
		
		Transform mesh = avatar.transform.Find("Female01_Rig");
		
		mesh.Find("TreadmillPLane").gameObject.SetActive(_enabled);
		mesh.Find("Chair").gameObject.SetActive(_enabled);
		mesh.Find("Marker").gameObject.SetActive(_enabled);
		mesh.Find("Marker_2").gameObject.SetActive(_enabled);
		mesh.Find("Beanbag1").gameObject.SetActive(_enabled);
		mesh.Find("Beanbag2").gameObject.SetActive(_enabled);
		mesh.Find("Female01_Mesh_Gymball").gameObject.SetActive(_enabled);
		mesh.Find("Female01_Mesh_Wobbleboard").gameObject.SetActive(_enabled);
		mesh.Find("Wobbleboard").gameObject.SetActive(_enabled);
		mesh.Find("Female01_table_Mesh").gameObject.SetActive(_enabled);
		mesh.Find("Female01_Mesh_Mug").gameObject.SetActive(_enabled);
	}
	
	public IEnumerator SetAvatarOrientationProcess(SetAvatarOrientation.AvatarOrientation avatarOrientation)
	{
		//等待,直到虚拟形象及其父节点不为空
		while(this.currentAvatar == null || this.currentAvatar.transform.parent == null)
		{
			yield return null;
		}
		
		if(avatarOrientation == SetAvatarOrientation.AvatarOrientation.CAMERA) //屏幕展示的虚拟形象,CAMERA属性
		{
			// Both modes first reset the host (the avatar's parent) to the world origin with no
			// rotation.
			this.currentAvatar.transform.parent.rotation = Quaternion.identity;
			this.currentAvatar.transform.parent.position = Vector3.zero;
		}
		else if(avatarOrientation == SetAvatarOrientation.AvatarOrientation.POSTER_BOARD)
		{
			this.currentAvatar.transform.parent.rotation = Quaternion.identity;
			this.currentAvatar.transform.parent.position = Vector3.zero;
			
			GameObject poster = GameObject.Find("Poster");
			if(poster != null)
			{
				// Turns the host to face the poster in the horizontal plane by using the host's
				// own height, then adds 60 degrees of yaw and moves it 40 units along its local x.
				this.currentAvatar.transform.parent.LookAt(new Vector3(poster.transform.position.x, this.currentAvatar.transform.parent.position.y, poster.transform.position.z)); //朝向海报,旋转头像
				this.currentAvatar.transform.parent.eulerAngles = this.currentAvatar.transform.parent.eulerAngles + new Vector3(0,60,0);
				this.currentAvatar.transform.parent.localPosition = new Vector3(this.currentAvatar.transform.parent.localPosition.x + 40, this.currentAvatar.transform.parent.localPosition.y, this.currentAvatar.transform.parent.localPosition.z);
            }
		}
	}
	
	public bool IsInit() { return this.isInit; }
	public int GetCurrentAvatarIndex() { return this.currentAvatarIndex; }
	#endregion
	#endregion
}
