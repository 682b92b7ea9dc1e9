/*
 * Holds one row of the goals history list, with its set date, area, goal and completion date.
 * GoalsHistoryScreen creates one row per completed goal and fills the row through these four
 * setters.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GoalsHistoryObject : MonoBehaviour
{
    public TextMeshProUGUI dateSetGameObject;
    public TextMeshProUGUI areaGameObject;
    public TextMeshProUGUI goalGameObject;
    public TextMeshProUGUI dateCompletedGameObject;

    public void ChangeDateSetText(string newDateSetString)
    {
        dateSetGameObject.text = newDateSetString;
    }
    public void ChangeAreaText(string newAreaString)
    {
        areaGameObject.text = newAreaString;
    }
    public void ChangeGoalText(string newGoalString)
    {
        goalGameObject.text = newGoalString;
    }
    public void ChangeDateCompleteText(string newDateCompleteString)
    {
        dateCompletedGameObject.text = newDateCompleteString;
    }
}
