/*
 * Runs a manual stress test of activity rating submission. Start configures MCP for the production
 * build and restores the saved desktop window size, defaulting to LARGE. RatingStressTest reads a
 * count from the input field, builds one fixed rating and submits it. Each success callback
 * counts, shows progress and resubmits the same rating until the count is reached, so submissions
 * run one after another. A failure only logs, which ends the chain.
 */
using UnityEngine;
using TMPro;
using System;

public class RatingTest : MonoBehaviour
{
    public static bool stressTest = false;

    public Canvas canvas = null;

    public TextMeshProUGUI statusText = null;

    public TMP_InputField testField = null;

    MCP.ActivityRating rating;
    int count;
    int stressCount;

    void Start()
    {
        MCP.debugCortexVersion = "1.0.0.10.6";
        MCP.SetToAppBuild(MCP.AppBuild.Production, true);
        Settings_Screen.ToggleState toggleState = Settings_Screen.ToggleState.LARGE;
        // The saved int is cast straight to the enum, so the stored value must match a ToggleState
        // member.
        if (PlayerPrefs.HasKey(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.DESKTOP_WINDOW_SIZE)))
        {
            toggleState = (Settings_Screen.ToggleState)PlayerPrefs.GetInt(MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.DESKTOP_WINDOW_SIZE));
        }
        MCP.ChangeDesktopWindow(toggleState);
    }

    public void RatingStressTest()
    {
        ResetStatusText();
    
        count = 0;
        int testCount;
        // A non-integer entry logs an error and submits nothing. Any integer, even 0 or a negative
        // one, still sends one rating, because the count is checked only after a success.
        if (int.TryParse(testField.text, out testCount))
        {
            stressCount = testCount;         
            rating = new MCP.ActivityRating();
            rating.timeStamp = MCP.DateNow();
            // Local short date and time, followed by the UTC date and time in parentheses.
            rating.startDateTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " (" + DateTime.UtcNow.ToShortDateString() + " " + DateTime.UtcNow.ToShortTimeString() + ")";
            rating.sessionNumber = 1;
            rating.codeID = "SXXX";
            rating.level = 4;
            rating.difficulty = 0;
            rating.rating = 3f;
            rating.comment = "1.44.012 XXX";
            rating.exerciseLevelGUID = "BLAH";
            rating.oblavanBoostOn = 0;
            StartCoroutine(MCP.SubmitActivityRating(SubmitActivityRatingSuccess, SubmitActivityRatingFailed, rating, 0));
        }
        else
        {
            Debug.LogError("INVALID TEST");
        }      
    }

    void SubmitActivityRatingSuccess()
    {
        count++;
        SetStatusText("Completed " + count);
        // For an entry of 3, successes raise count to 1, 2 and 3; the third leaves the text at
        // "Completed 3" and does not resubmit.
        if (count < stressCount)
        {           
            StartCoroutine(MCP.SubmitActivityRating(SubmitActivityRatingSuccess, SubmitActivityRatingFailed, rating, 0));
        }
    }

    void SubmitActivityRatingFailed(int _retryNumber, MCP.ActivityRating rating, Action success)
    {
        Debug.Log("FAILED");
    }
    
    void SetStatusText(string text)
    {
        statusText.text = text;
    }

    void ResetStatusText()
    {
        SetStatusText("");
    }
}
