/*
 * Start reads the animator's base-layer state and parses a JSON activity matrix text asset from
 * Resources into an ActivityMatrixV2 with LitJson. A separate private routine loads four animator
 * controllers from Resources and logs, for each one, a JSON array of its distinct clip names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

public class Animation2022Helper : MonoBehaviour
{
	public Animator animator;

	private RuntimeAnimatorController D_Controller;
	private RuntimeAnimatorController F_Controller;
	private RuntimeAnimatorController S_Controller;
	private RuntimeAnimatorController B_Controller;

    void Start()
    {
		AnimatorStateInfo currentBaseState = animator.GetCurrentAnimatorStateInfo(0);

		// Resources.Load returns null if no asset exists at this path, and then reading text on
		// the cast result fails.
		TextAsset activityMatrixAsset = Resources.Load("ActivityMatrix/activitymatrixV2_v6.94.sam") as TextAsset;

		ActivityMatrixEditor.ActivityMatrixV2 activityMatrix = JsonMapper.ToObject<ActivityMatrixEditor.ActivityMatrixV2>(activityMatrixAsset.text);
	}

	private void OutputAllAnimationClipsUsedInAnimators()
	{
		D_Controller = Resources.Load<RuntimeAnimatorController>("AnimationControllers/D Animations");
		F_Controller = Resources.Load<RuntimeAnimatorController>("AnimationControllers/F Animations");
		S_Controller = Resources.Load<RuntimeAnimatorController>("AnimationControllers/S Animations");
		B_Controller = Resources.Load<RuntimeAnimatorController>("AnimationControllers/BalanceAnimations");

		OutputAllAnimationClipsUsedInAnimator(D_Controller, "D");
		OutputAllAnimationClipsUsedInAnimator(F_Controller, "F");
		OutputAllAnimationClipsUsedInAnimator(S_Controller, "S");
		OutputAllAnimationClipsUsedInAnimator(B_Controller, "B");

		// Asks Unity to free loaded assets that nothing references any more.
		Resources.UnloadUnusedAssets();
	}

	private void OutputAllAnimationClipsUsedInAnimator(RuntimeAnimatorController controller, string id)
	{
		Debug.Log("Outputting animation clips used in " + id + " Animations Controller");

		var list = new List<string>();
		// animationClips can list a clip once per state that uses it, so the Contains check keeps
		// each name only once.
		foreach (AnimationClip clip in controller.animationClips)
		{
			// The filter is a case-sensitive substring match. For example, "Arm_ON" and "LONG_RUN"
			// are dropped, while "Run_on" is kept.
			if (!list.Contains(clip.name) && !clip.name.Contains("OFF") && !clip.name.Contains("ON"))
			{
				list.Add(clip.name);
			}
		}

		Debug.Log(JsonMapper.ToJson(list));
	}
}
