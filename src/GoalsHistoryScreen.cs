/*
 * Builds a scrolling list of completed goals. Start requests goals through MCP.GetGoals, and on
 * success the completed goals are sorted newest first and one prefab row is created per goal.
 * Failures go to GetGoalsFailed, which retries until the retry number it receives exceeds 3 and
 * then shows an error popup. That popup's RetryGetGoals restarts the cycle from 0. The loading
 * popup stays visible while a request is outstanding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class GoalsHistoryScreen : MonoBehaviour
{
    private List<MCP.Goal> completedGoals;

    public GameObject localCanvas;

    public TextMeshProUGUI dashboardTitle;

    public GameObject goalHistroyMidContent;

    public GameObject scrollContentArea;

    public GameObject noGoalsGameObject;

    public GameObject loadingPopup;

    // Use this for initialization
    public void Start()
    {
        completedGoals = new List<MCP.Goal>();

        dashboardTitle.text = "<b>" + MCP.Text("navbar02_oblavan") + " </b>" + MCP.Text("navbar02_goals");
        loadingPopup.SetActive(true);
        StartCoroutine(MCP.GetGoals(GetGoalsSuccess, GetGoalsFailed, 0));
    }

    void Update()
    {
        // Example: a 2340x1080 screen gives about 2.17, which is above 1.95, so the content
        // shrinks to 95%; 1920x1080 gives about 1.78 and keeps full size.
        if ((((float)Screen.width) / ((float)Screen.height)) > 1.95f)
        {
            goalHistroyMidContent.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
        }
        else
        {
            goalHistroyMidContent.transform.localScale = Vector3.one;
        }
    }

    private void GetGoalsSuccess()
    {
        loadingPopup.SetActive(false);

        foreach (MCP.Goal goal in MCP.goals)
        {
            // Only goals whose completion date is later than the utility's invalid date count as
            // completed.
            if (goal.date_complete > SolriVioUtility.GetInvalidDate())
            {
                completedGoals.Add(goal);
            }
        }

        if (completedGoals.Count > 1)
        {
            // Negating CompareTo reverses the order, so the most recently completed goal comes
            // first.
            completedGoals.Sort((a,b) => a.date_complete.CompareTo(b.date_complete) * -1);
        }

        noGoalsGameObject.SetActive(completedGoals.Count == 0);

        for (int i = 0; i < completedGoals.Count; i++)
        {
            GameObject newGoalObject = GameObject.Instantiate( Resources.Load<GameObject>("Prefabs/GUI Elements/GoalsHistoryObject"));
            newGoalObject.transform.SetParent(scrollContentArea.transform);
            RectTransform rect = newGoalObject.GetComponent<RectTransform>();
            rect.localScale = Vector3.one;
            // Rows stack downward by their own height, and the content grows to fit them; for
            // example, rows 100 high put i = 2 at y = -200 with a content height of 300.
            rect.localPosition = new Vector3(0, -rect.sizeDelta.y * i, 0);

            scrollContentArea.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollContentArea.GetComponent<RectTransform>().sizeDelta.x, rect.sizeDelta.y * (i + 1));
            scrollContentArea.GetComponent<RectTransform>().localPosition = Vector2.zero;

            GoalsHistoryObject goalObject = newGoalObject.GetComponent<GoalsHistoryObject>();
            goalObject.ChangeDateSetText(SolriVioUtility.GetDateString(completedGoals[i].date_set));
            goalObject.ChangeDateCompleteText(SolriVioUtility.GetDateString(completedGoals[i].date_complete));

            string goalArea = MCP.Text(completedGoals[i].goal_area);
            // ToTitleCase leaves all-caps words unchanged, so lowercasing first lets an all-caps
            // area name come out in title case.
            goalArea = goalArea.ToLower();
            goalArea = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(goalArea);
            
            goalObject.ChangeAreaText(goalArea);

            goalObject.ChangeGoalText(completedGoals[i].description); 

        }
    }

    private void RetryGetGoals(Action success)
    {
        loadingPopup.SetActive(true);
        GetGoalsFailed(0, success);
    }

    private void GetGoalsFailed(int _retryNumber, Action success)
    {
        // The retry number goes back to GetGoals unchanged, and retrying stops only when a number
        // above 3 reaches this method.
        if (_retryNumber > 3)
        {
            loadingPopup.SetActive(false);
            MCP.CreateErrorPopup<Action>(RetryGetGoals, success, localCanvas);
            return;
        }

        StartCoroutine(MCP.GetGoals(success, GetGoalsFailed, _retryNumber));
    }
}
