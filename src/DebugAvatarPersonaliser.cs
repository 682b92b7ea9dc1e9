/*
 * Drives a debug scene that shows one of five avatars and lets hair, top, bottoms, shoes and body
 * be recoloured through RGB sliders, text fields and a dropdown that picks the area. Start
 * initialises AvatarController, waits for it, fills the dropdown from colourAreas and shows a
 * random avatar. Update then reapplies every area's current colour while that avatar is visible.
 * The sliders and fields mirror each other, and two flags stop code-driven updates from writing
 * colours back. In debug mode, F10 cycles through the children of the Environments object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugAvatarPersonaliser : MonoBehaviour
{
	[Serializable]
	public class ColourArea
	{
		/// <summary>
		/// Compared with the dropdown's selected index to find the area being edited. When several
		/// areas share a value, the last one wins.
		/// </summary>
		public int dropdownValue;
		public string dropdownText;
		public ColourAreaType areaType;
		public Color currentColour;
		/// <summary>
		/// Indexed by avatar index minus one, so avatar 5 takes element 4. An array too short for
		/// the current avatar leaves that area's colour unchanged.
		/// </summary>
		public Color[] defaultColours;
	}
	public ColourArea[] colourAreas;
	private ColourAreaType currentColourAreaType;

	public enum ColourAreaType
    {
		HAIR,
		TOP,
		BOTTOMS,
		SHOES,
		BODY
    }

	public Slider redColour;
	public Slider greenColour;
	public Slider blueColour;

	public TMP_InputField redColourValueInputField;
	public TMP_InputField greenColourValueInputField;
	public TMP_InputField blueColourValueInputField;

	public TMP_Dropdown colourTargetDropdown;

	private Animator currentAnimator;

	/// <summary>
	/// Cleared while code sets the sliders, so the slider handler ignores those changes.
	/// </summary>
	private bool sliderChangeRecording = true;
	private bool inputFieldChangeRecording = true;

	/// <summary>
	/// Static, so it outlives this scene. It lists the avatar indexes shown so far.
	/// </summary>
	public static List<int> loadedAvatars = new List<int>();


	void Start()
	{
		StartCoroutine(DebugSceneSetup());
	}

	void Update()
	{
		DebugSceneProcessing();
	}

	void OnDestroy()
	{
		// An index of 0 means no avatar is loaded. Otherwise the avatar is reset to its default
		// colours and its root hidden.
		if (AvatarController.Instance.GetCurrentAvatarIndex() != 0)
		{
			SetAvatarMaterialsToDefaultColours();
			if (currentAnimator != null)
			{
				currentAnimator.transform.parent.gameObject.SetActive(false);
			}
		}
	}

	private IEnumerator DebugSceneSetup()
    {
		MCP.Log("Setting Animator and Animator Controller to default as D", 1);

		AvatarController.Instance.Init();

		while (!AvatarController.Instance.IsInit())
		{
			yield return null;
		}

		// Range(0, 5) gives 0 to 4, which maps to avatar indexes 1, 2, 5, 6 and 7. For example, 2
		// gives avatar 5.
		int randomAvatar = UnityEngine.Random.Range(0, 5);
		int avatarNumber = 0;
		switch (randomAvatar)
		{
			case 0:
				avatarNumber = 1;
				break;
			case 1:
				avatarNumber = 2;
				break;
			case 2:
				avatarNumber = 5;
				break;
			case 3:
				avatarNumber = 6;
				break;
			case 4:
				avatarNumber = 7;
				break;
			default:
				break;
        }
		colourTargetDropdown.ClearOptions();

		List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
		foreach (ColourArea option in colourAreas)
        {
			options.Add(new TMP_Dropdown.OptionData(option.dropdownText));
		}

		colourTargetDropdown.AddOptions(options);
		// Assumes the first option is hair until ShowAvatar calls DebugColourTargetDropdownUpdate,
		// which reads the real selection.
		currentColourAreaType = ColourAreaType.HAIR;

		StartCoroutine(ShowAvatar(avatarNumber));
	}

	private Color GetCurrentColourForAreaType()
	{
		return GetCurrentColourForAreaType(currentColourAreaType);
    }

	/// <summary>
	/// Returns the first area of the given type, or black when none matches.
	/// </summary>
	private Color GetCurrentColourForAreaType(ColourAreaType areaType)
	{
		foreach (ColourArea area in colourAreas)
        {
			if (area.areaType == areaType)
            {
				return area.currentColour;
            }
        }
		return Color.black;
    }

	/// <summary>
	/// Looks the area up by dropdown index rather than by type, taking the last match.
	/// </summary>
	private void SetCurrentColourForAreaType(Color newColour)
	{
		ColourArea currentColourArea = null;
		foreach (ColourArea area in colourAreas)
		{
			if (area.dropdownValue == colourTargetDropdown.value)
			{
				currentColourArea = area;
			}
		}

		currentColourArea.currentColour = newColour;
	}

	public void DebugSceneBack()
    {
		SoundManager.Instance.PlaySound(SoundManager.buttonClick, "sfx");
		StartCoroutine(SolriVioUtility.LoadMenu("HomeScreen"));
	}

	private void DebugSceneProcessing()
    {
		// Colours are pushed to the materials every frame once the avatar is active, so slider
		// edits appear on the next Update.
		if (AvatarController.Instance.IsInit() && currentAnimator != null && currentAnimator.transform.parent.gameObject.activeInHierarchy)
		{
			ChangeCurrentAvatarColours();
		}

		if (MCP.isDebug)
		{
			if (Input.GetKeyDown(KeyCode.F10))
			{
				GameObject environmentsParent = GameObject.Find("Environments");
				int childCount = environmentsParent.transform.childCount;
				int currentEnvironment = 0;
				int nextEnvironment = 0;

				for (int i = 0; i < childCount; i++)
				{
					if (environmentsParent.transform.GetChild(i).gameObject.activeInHierarchy)
					{
						currentEnvironment = i;
						break;
					}
				}

				// Wraps around from the last child to the first. With three environments and the
				// second active, the third is shown. If none is active, index 0 counts as current,
				// so child 1 is shown.
				nextEnvironment = (currentEnvironment == childCount - 1) ? 0 : currentEnvironment + 1;

				for (int i = 0; i < childCount; i++)
				{
					environmentsParent.transform.GetChild(i).gameObject.SetActive((i == nextEnvironment) ? true : false);
				}
			}
		}
	}

	public void DebugChangeAvatar()
    {
		// Also ignores presses while ShowAvatar is loading, since it clears currentAnimator first.
		if (AvatarController.Instance.IsInit() && currentAnimator != null && currentAnimator.transform.parent.gameObject.activeInHierarchy)
		{
			List<int> avatarOrder = new List<int>() { 1, 2, 5, 6, 7 };
			// Steps through the same five indexes that Start picks from, so 7 goes back to 1. An
			// index missing from the list gives -1 and also moves to 1.
			int listIndex = avatarOrder.IndexOf(AvatarController.Instance.GetCurrentAvatarIndex());
			if (listIndex != (avatarOrder.Count - 1))
			{
				listIndex++;
			}
			else
			{
				listIndex = 0;
			}

			StartCoroutine(ShowAvatar(avatarOrder[listIndex]));
		}
    }

    public void DebugColourTargetDropdownUpdate()
    {
		foreach (ColourArea area in colourAreas)
		{
			if (area.dropdownValue == colourTargetDropdown.value)
			{
				currentColourAreaType = area.areaType;
			}
		}

		Color currentColour = GetCurrentColourForAreaType();

		// Both flags are cleared so any change handlers fired by these assignments do not store
		// the colour back.
		sliderChangeRecording = false;
		inputFieldChangeRecording = false;

		// Colour channels run from 0 to 1, while the sliders and fields show 0 to 255. For
		// example, r 0.5 becomes slider 127.5 and field text "127".
		redColour.value = currentColour.r * 255;
		greenColour.value = currentColour.g * 255;
		blueColour.value = currentColour.b * 255;

		redColourValueInputField.text = ((int)redColour.value).ToString();
		greenColourValueInputField.text = ((int)greenColour.value).ToString();
		blueColourValueInputField.text = ((int)blueColour.value).ToString();

		sliderChangeRecording = true;
		inputFieldChangeRecording = true;
	}

	public void DebugSliderUpdateColour()
    {
		if (sliderChangeRecording) // Slider has changed manually and not by code
		{
			// Dividing by 255 maps back to 0 to 1, so slider 255 gives 1.
			SetCurrentColourForAreaType(new Color(redColour.value / 255, greenColour.value / 255, blueColour.value / 255));

			// Stops the input-field handler from pushing the truncated integers back into the
			// sliders while the fields are rewritten.
			inputFieldChangeRecording = false;
			redColourValueInputField.text = ((int)redColour.value).ToString();
			greenColourValueInputField.text = ((int)greenColour.value).ToString();
			blueColourValueInputField.text = ((int)blueColour.value).ToString();
			inputFieldChangeRecording = true;
		}
	}

    public void DebugInputFieldUpdateColour()
    {
		if (inputFieldChangeRecording)
		{
			// Text that is not a whole number, including empty text, makes Convert.ToInt32 throw a
			// FormatException.
			redColour.value = System.Convert.ToInt32(redColourValueInputField.text);
			greenColour.value = System.Convert.ToInt32(greenColourValueInputField.text);
			blueColour.value = System.Convert.ToInt32(blueColourValueInputField.text);

			SetCurrentColourForAreaType(new Color(redColour.value / 255, greenColour.value / 255, blueColour.value / 255));
		}
	}

	private IEnumerator ShowAvatar(int index)
    {
		// Cleared first so Update and DebugChangeAvatar leave the avatar alone until the new one
		// is ready.
		currentAnimator = null;

		AvatarController.Instance.ChangeAvatar(index);

		// Waits frame by frame until AvatarController reports a loaded avatar with a non-zero
		// index.
		while (AvatarController.Instance.currentAvatar == null || AvatarController.Instance.GetCurrentAvatarIndex() == 0)
		{
			yield return null;
		}

		AvatarController.Instance.ChangeAnimationController('E', false);
		// Expects the Animator on the first child of the first child of the AvatarController
		// object.
		currentAnimator = AvatarController.Instance.transform.GetChild(0).GetChild(0).GetComponent<Animator>();

		// The prefabs with the default materials always load first - first avatar loaded will get set to defaults, rest will get animated as normal
		if (loadedAvatars.Count == 0)
        {
			SetAvatarMaterialsToDefaultColours();
		}

		// Records each index only once.
		if (!loadedAvatars.Contains(index))
        {
			loadedAvatars.Add(index);
        }

        // The meshes are hidden while their colours are set and shown again straight afterwards,
        // all within this frame.
        foreach (SkinnedMeshRenderer skin in currentAnimator.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
			skin.enabled = false;
        }

		ChangeCurrentAvatarColours();

		foreach (SkinnedMeshRenderer skin in currentAnimator.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			skin.enabled = true;
		}

		// Activating the parent lets Update start reapplying colours. The dropdown sync then loads
		// the selected area's colour into the controls.
		currentAnimator.transform.parent.gameObject.SetActive(true);
		DebugColourTargetDropdownUpdate();
	}

	private void SetAvatarMaterialsToDefaultColours()
    {
		foreach (ColourArea area in colourAreas)
		{
			// Takes the default whose position is the avatar index minus one. For example, avatar
			// 6 takes defaultColours[5].
			for (int i = 0; i < area.defaultColours.Length; i++)
			{
				if (i == AvatarController.Instance.GetCurrentAvatarIndex() - 1)
				{
					area.currentColour = area.defaultColours[i];
				}
			}
		}

		ChangeCurrentAvatarColours();
	}

	private void ChangeCurrentAvatarColours()
    {
		foreach (ColourArea area in colourAreas)
        {
			ChangeCurrentAvatarColour(area.areaType);
		}
    }

	/// <summary>
	/// Avatar 7 gathers every direct child of the animator with a CC_ name. Other avatars take a
	/// single named mesh under Female01:Meshes_GRP. For BODY, avatar 1 uses Mesh_Body, avatar 7
	/// uses CC_Base_Body, and the rest use Mesh_Skin.
	/// </summary>
	private void ChangeCurrentAvatarColour(ColourAreaType areaType)
	{
		List<Transform> renderers = new List<Transform>();

		switch (areaType)
        {
			case ColourAreaType.HAIR:
				if (AvatarController.Instance.GetCurrentAvatarIndex() == 7)
				{
					for (int i = 0; i < currentAnimator.transform.childCount; i++)
					{
						if (currentAnimator.transform.GetChild(i).name == "CC_Hair")
						{
							renderers.Add(currentAnimator.transform.GetChild(i));
						}
					}
				}
				else
				{
					renderers.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Hair"));
				}
				break;
			case ColourAreaType.TOP:
				if (AvatarController.Instance.GetCurrentAvatarIndex() == 7)
				{
					for (int i = 0; i < currentAnimator.transform.childCount; i++)
					{
						if (currentAnimator.transform.GetChild(i).name == "CC_Top")
						{
							renderers.Add(currentAnimator.transform.GetChild(i));
						}
					}
				}
				else
				{
					renderers.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Tops"));
				}
				break;
			case ColourAreaType.BOTTOMS:
				if (AvatarController.Instance.GetCurrentAvatarIndex() == 7)
				{
					for (int i = 0; i < currentAnimator.transform.childCount; i++)
					{
						if (currentAnimator.transform.GetChild(i).name == "CC_Bottoms")
						{
							renderers.Add(currentAnimator.transform.GetChild(i));
						}
					}
				}
				else
				{
					renderers.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Bottoms"));
				}
				break;
			case ColourAreaType.SHOES:
				if (AvatarController.Instance.GetCurrentAvatarIndex() == 7)
				{
					for (int i = 0; i < currentAnimator.transform.childCount; i++)
					{
						if (currentAnimator.transform.GetChild(i).name == "CC_Shoes")
						{
							renderers.Add(currentAnimator.transform.GetChild(i));
						}
					}
				}
				else
				{
					renderers.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Shoes"));
				}
				break;
			case ColourAreaType.BODY:
				if (AvatarController.Instance.GetCurrentAvatarIndex() == 1) // JR has body and shoulders separated
				{
					renderers.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Body"));
				}
				else if (AvatarController.Instance.GetCurrentAvatarIndex() == 7) // Character Creator
				{
					renderers.Add(currentAnimator.transform.Find("CC_Base_Body"));
				}
				else // It's not JR and not custom - must be Prof Jen
				{
					renderers.Add(currentAnimator.transform.Find("Female01:Meshes_GRP").Find("Female01:Mesh_Skin"));
				}
				break;
			default:
				break;
        }

		// Iterate renderers and set colours for all materials in each
		if (renderers.Count > 0)
		{
			foreach (Transform rendererTransform in renderers)
			{
				SkinnedMeshRenderer skin = rendererTransform.GetComponent<SkinnedMeshRenderer>();

				// Renderer.materials hands back per-renderer instances, so the colour change
				// affects only this avatar's meshes.
				foreach (Material mat in skin.materials)
				{
					// RPM eye lashes all use this material name. Not sure why. They're still named X_EyeLash but the material is custom
					if (mat.name != "Std_Eyelash_Pbr")
					{
						// Writes the colour only when it differs, so the per-frame call leaves
						// unchanged materials alone.
						if (mat.color != GetCurrentColourForAreaType(areaType))
						{
							mat.color = GetCurrentColourForAreaType(areaType);
						}
					}
				}
			}
		}
	}
}
