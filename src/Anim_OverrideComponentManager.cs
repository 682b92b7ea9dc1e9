/*
 * On state entry, uses the Main Camera's OblavanSessions component to run a coroutine that applies
 * the configured override flags. An entry matches when its code letter agrees with the animator's
 * D, F or S exercise flag and its three digits equal ExCode. A matching entry sets O<n>Enable to
 * its enable value only when that bool currently differs, so the debug log records actual changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Anim_OverrideComponentManager : StateMachineBehaviour
{
    [Serializable]
    public struct OverrideData
    {
        public string exerciseCode;
        public int overrideNumber;
        public bool enable;
    }

    public OverrideData[] overrideData;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject cameraObj = GameObject.Find("Main Camera");

        if (cameraObj != null)
        {
            OblavanSessions oblavanSessions = cameraObj.GetComponent<OblavanSessions>();
            oblavanSessions.StartCoroutine(OverrideProcess(animator));           
        }
    }

    IEnumerator OverrideProcess(Animator animator)
    {
        // When ExCode is still zero, this waits a single frame and then proceeds with whatever
        // value is present. Entries match only if ExCode then equals their digits.
        if (animator.GetInteger("ExCode") == 0)
        {
            yield return null;
        }

        foreach (var data in overrideData)
        {
            var cOverrideData = data;
            string CheckInput = cOverrideData.exerciseCode[0].ToString().ToUpper();
            int data_code = int.Parse(cOverrideData.exerciseCode.Substring(1, 3));
            int anim_code = animator.GetInteger("ExCode");
            var isValidExerciseType =
                (animator.GetBool("DExercise") && CheckInput == "D")
                || (animator.GetBool("FExercise") && CheckInput == "F")
                || (animator.GetBool("SExercise") && CheckInput == "S");

            // With several entries for the same slot and code, later ones compare against the
            // value earlier ones wrote, so the last matching entry's value stands.
            if (anim_code == data_code && isValidExerciseType && animator.GetBool("O" + cOverrideData.overrideNumber.ToString() + "Enable") != cOverrideData.enable)
            {
                animator.SetBool("O" + cOverrideData.overrideNumber.ToString() + "Enable", cOverrideData.enable);

                if (MCP.isDebug)
                {
                    Debug.Log("OverrideComponentManager Processing: " + LitJson.JsonMapper.ToJson(overrideData));
                    Debug.Log("OverrideComponentManager Executed - " + CheckInput + anim_code + " - " + cOverrideData.overrideNumber + " - : " + LitJson.JsonMapper.ToJson(cOverrideData));
                }
            }
        }
    }
}
