/*
 * Hides its game object when any listed condition holds: build platform, debug mode, tutorial
 * progress, app type, server site or scene. Each condition is checked in turn; a match sets the
 * result to hidden, while a miss moves on, so a single match is enough. The result can then be
 * inverted. On exercise viewer builds, a visible object flagged checkForExerciseTester is hidden.
 * The check reruns on each enable and on Refresh.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DisableOnCondition : MonoBehaviour
{
    /// <summary>
    /// Inverts the result: the object then shows only when some condition matches, and an empty
    /// list hides it.
    /// </summary>
    public bool reverseCondition = false;
    public bool checkForExerciseTester = false;

    public enum Condition
    {
        Admin,
        NonDebug,
        Mobile,
        Tutorial,
        PinkDemo,
        AnimTest,
        Junior,
        Youth,
        Dev,
        Staging,
        TestBase,
        Sessions,
        Insight,
        iOS,
        Non_iOS,
    }
    public Condition[] condition;

    // Start is called before the first frame update
    void Start()
    {
        bool showObject = true;

        for (int i = 0; i < condition.Length; i++)
        {
            Condition currentCondition = condition[i];
            switch (currentCondition)
            {
                // continue skips to the next condition, leaving showObject unchanged; break only
                // leaves the switch after hiding.
                case Condition.iOS:
                    if (!BuildID.IsIOSBuild())
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Non_iOS:
                    if (BuildID.IsIOSBuild())
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.NonDebug:
                    if (MCP.isDebug)
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Mobile:
                    if (!BuildID.IsMobileBuild())
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Tutorial:
                    if (MCP.userInfo != null && MCP.userInfo.memberProfile != null)
                    {
                        int step = 0;
                        // Hides only when tutorialStep parses to a positive number. "3" hides;
                        // null, "0" or unparsable text, which TryParse leaves as 0, keep the
                        // object shown.
                        int.TryParse(MCP.userInfo.memberProfile.tutorialStep, out step);
                        if (MCP.userInfo.memberProfile.tutorialStep == null || step <= 0)
                        {
                            continue;
                        }
                    }
                    else { continue; }
                    showObject = false;
                    break;
                case Condition.Junior:
                    // Matches only when both the app type and the vanity app type map to junior;
                    // if either differs, the condition is skipped.
                    if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_JUNIOR
                        || SolriVioUtility.GetAppType(MCP.appTypeVanity) != SolriVioUtility.AppType.OBLAVAN_JUNIOR)
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Youth:
                    // As with Junior, both app type values must map to youth.
                    if (SolriVioUtility.GetAppType(MCP.appType) != SolriVioUtility.AppType.OBLAVAN_YOUTH
                        || SolriVioUtility.GetAppType(MCP.appTypeVanity) != SolriVioUtility.AppType.OBLAVAN_YOUTH)
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Dev:
                    // Matches on a substring of the lower-cased site address; Staging below works
                    // the same way.
                    if (!MCP.siteURL.ToLower().Contains("app.devhost.example/"))
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Staging:
                    if (!MCP.siteURL.ToLower().Contains("stag.app.stagingsite.example"))
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Sessions:
                    if (SceneManager.GetActiveScene().name != "OblavanSessions_Screen")
                    {
                        continue;
                    }
                    showObject = false;
                    break;
                case Condition.Insight:
                    Scene insightScene;
                    insightScene = SceneManager.GetSceneByName("InsightIntro_Screen");
                    // Matches whenever the name of the looked-up scene is not null.
                    if (insightScene.name == null)
                    {
                        continue;
                    }
                    showObject = false;
                    break;
            }
        }

        if (reverseCondition)
        {
            showObject = !showObject;
        }

        if (BuildID.IsExerciseViewerBuild())
        {
            // Runs after the inversion, so it can hide an object even when reverseCondition made
            // it visible.
            if (showObject && checkForExerciseTester)
            {
                showObject = false;
            }
        }

        // OnEnable also reaches this point, so activating the object again reruns the whole check.
        gameObject.SetActive(showObject);
    }

    public void Refresh()
    {
        Start();
    }

    private void OnEnable()
    {
        Start();
    }
}
