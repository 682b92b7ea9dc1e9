/*
 * Sets a goal panel's title, its description and its dial value. The float overload passes 0 and
 * the target to the dial's StartLerp, while the string overload hands the text to SetDialValue.
 */
using UnityEngine;
using TMPro;

public class GoalDial : MonoBehaviour
{

    public TextMeshProUGUI goalsTitle;
    public TextMeshProUGUI goalsDescription;
    public InteractiveDial goalsDial;
    public GameObject goalsButton;
    public string activeGoalID = string.Empty;
    
    public void SetGoalsTitle(string titleStringToSet)
    {
        goalsTitle.text = titleStringToSet;
    }

    public void SetGoalsDescription(string descStringToSet)
    {
        goalsDescription.text = descStringToSet;
    }

    public void SetGoalsValue(float floatValueToSet)
    {
        goalsDial.StartLerp(0f, floatValueToSet);
    }

    public void SetGoalsValue(string stringValueToSet)
    {
        goalsDial.SetDialValue(stringValueToSet);
    }

}
