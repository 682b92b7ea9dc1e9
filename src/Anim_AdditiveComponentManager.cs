/*
 * On entering an animator state, finds the Main Camera's OblavanSessions component and starts a
 * coroutine on it, because a StateMachineBehaviour cannot run coroutines itself. The coroutine
 * waits until ExCode is set, then checks each configured entry against ExCode and the animator's
 * D, F or S exercise flag. For each matching entry whose additive slot has a nonzero component ID,
 * it writes the entry's enable value to that slot's Enable bool. With no Main Camera, nothing
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Anim_AdditiveComponentManager : StateMachineBehaviour
{
    [Serializable]
    public struct AdditiveData
    {
        public string exerciseCode;
        public int additiveNumber;
        public bool enable;
    }

    public AdditiveData[] additiveData;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GameObject cameraObj = GameObject.Find("Main Camera");

        if (cameraObj != null)
        {
            OblavanSessions oblavanSessions = cameraObj.GetComponent<OblavanSessions>();
            oblavanSessions.StartCoroutine(AdditiveProcess(animator));
        }
    }

    IEnumerator AdditiveProcess(Animator animator) 
    {
        // Polls once per frame with no limit, so the loop runs until something sets ExCode to a
        // nonzero value.
        while (animator.GetInteger("ExCode") == 0)
        {
            yield return null;
        }

        foreach (var data in additiveData)
        {
            var cAdditiveData = data;
            // Codes look like "D012": the first letter, uppercased, picks the exercise type and
            // the next three characters parse to 12. A code shorter than four characters, or with
            // non-digits there, throws.
            string CheckInput = cAdditiveData.exerciseCode[0].ToString().ToUpper();
            int data_code = int.Parse(cAdditiveData.exerciseCode.Substring(1, 3));
            int anim_code = animator.GetInteger("ExCode");
            var isValidExerciseType =
                (animator.GetBool("DExercise") && CheckInput == "D")
                || (animator.GetBool("FExercise") && CheckInput == "F")
                || (animator.GetBool("SExercise") && CheckInput == "S");

            // Parameter names are built from the slot number, so additiveNumber 2 reads
            // A2ComponentID and writes A2Enable.
            if (anim_code == data_code && isValidExerciseType && animator.GetInteger("A" + cAdditiveData.additiveNumber.ToString() + "ComponentID") != 0)
            {
                animator.SetBool("A" + cAdditiveData.additiveNumber.ToString() + "Enable", cAdditiveData.enable);

                if (MCP.isDebug)
                {
                    Debug.Log("AdditiveComponentManager Processing: " + LitJson.JsonMapper.ToJson(additiveData));
                    Debug.Log("AdditiveComponentManager Executed - " + CheckInput + anim_code + " - " + cAdditiveData.additiveNumber + " - : " + LitJson.JsonMapper.ToJson(cAdditiveData));
                }
            }
        }
    }
}
