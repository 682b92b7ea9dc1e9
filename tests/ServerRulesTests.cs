/*
 * Drives the whole app against the in-process server with one seeded account, then checks both
 * what the screens show and what the server's store holds afterwards. Start builds an AppRun whose
 * seed callback creates the account and applies the test's own edit. Stored reads that same
 * account back from the store, and Shown reads the text of a named on-screen object. The first
 * test follows a badge from the dashboard's award, through its notification popup, to the rewards
 * screen. The second runs the results tutorial over a full set of assessment uploads and checks
 * that the onboarding step advances.
 */
using System;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Rules of the server stand-in that a job on screen depends on.</summary>
public class ServerRulesTests
{
    /// <summary>
    /// Looks the path up again on every call, so the text returned is what the screen holds at that
    /// moment.
    /// </summary>
    static string Shown(string path) => AppRun.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// AddAccount must come before Edit, because Edit finds the account by the same name.
    /// </summary>
    static AppRun Start(string appType, Action<Account> edit) => new AppRun(seed: store =>
    {
        store.AddAccount("alice", "secret", appType);
        store.Edit("alice", edit);
    });

    /// <summary>
    /// Reads from the server's store rather than from the app, so the asserts see what was actually
    /// sent and saved.
    /// </summary>
    static Account Stored(AppRun run) => run.Server.Store.Find("alice");

    [Fact]
    public void ABadgeEarnedComesWithItsRewardsNotificationOnTheDashboardOnce()
    {
        // One activity rated yesterday: the dashboard's badge update awards "first activity" (badge 1).
        using var run = Start("8", a =>
        {
            a.firstName = "Alice";
            // This is the only activity on the account, which is why exactly one badge and one
            // notification are expected below.
            a.ratings.Add(new Rating { timeStamp = DateTime.Today.AddDays(-1), codeID = "D101", rating = 2 });
        });
        run.LogIn("alice", "secret");
        // Both conditions must hold together: the TopButtons are initialised, and the app's
        // dashboard notification data already holds a rewards entry.
        Assert.True(run.RunUntil(() => GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true
                                       && MCP.appDashboardNotificationData?.Any(n => n.type == "rewards") == true));
        DashboardNotification notification = Assert.Single(Stored(run).dashboardNotifications);
        // A single tuple compare checks the type, content id 1 and an actioned value still at 0
        // before any click.
        Assert.Equal(("rewards", 1, 0), (notification.type, notification.content_id, notification.actioned));
        // The pip counts as visible once its x scale is above zero.
        Assert.True(run.RunUntil(() => AppRun.Find("HomeCanvas/rewardsButton/NotificationPip").transform.localScale.x > 0, 5));

        // The rewards button shows the notification first; its button goes on to the rewards.
        run.Type("click rewardsButton");
        Assert.Equal(notification.title, Shown("AppDashboardNotificationPopup/Background/Title"));
        Assert.Equal(notification.body_text, Shown("AppDashboardNotificationPopup/Background/Description"));
        run.Type("click AppDashboardNotificationPopup/Background/NextButton");
        // Requiring HomeScreen to be unloaded as well makes sure the scene change has finished
        // before the rewards screen is checked.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Rewards_Screen") && !AppRun.SceneLoaded("HomeScreen")));
        run.Run(3);

        // The rewards screen updates the badges again: nothing new, so no second notification.
        Assert.Equal(1, Stored(run).dashboardNotifications.Single().actioned);
        Assert.Single(Stored(run).badges);
    }

    /// <summary>
    /// Every upload shares insight 0, device "1", input "0" and yesterday's date; only the
    /// assessment number and its JSON differ below.
    /// </summary>
    static InsightUpload Upload(int assessment, string json) =>
        new InsightUpload { insightNumber = 0, assessment = assessment, json = json, device = "1", input = "0", received = DateTime.Today.AddDays(-1) };

    /// <summary>Ten main trials, correct of them right.</summary>
    static string Trials(int correct) =>
        "[" + string.Join(",", Enumerable.Range(0, 10).Select(i => "{\"isPractice\":\"0\",\"isCorrect\":\"" + (i < correct ? "1" : "0") + "\"}")) + "]";

    [Fact]
    public void AJuniorWhoHasDoneTheBatteryRunsTheResultsTutorialToTheNextOnboardingStep()
    {
        // The junior battery (MemberRules.InsightAssessments): no attention task, go/no-go (9) instead.
        using var run = Start("5", a =>
        {
            a.profile.tutorialStep = "3";
            a.insightUploads.AddRange(new[]
            {
                Upload(121, "{\"questionInfo\":{\"correctAnswers\":[1,2,3,4],\"numberCorrect\":3}}"),
                Upload(8, Trials(6)), Upload(9, Trials(7)), Upload(7, Trials(5)), Upload(2, Trials(4)),
                Upload(4, "[{\"trialTime\":20},{\"trialTime\":15},{\"trialTime\":10},{\"trialTime\":5}]"),
                Upload(122, "{\"questionInfo\":{\"correctAnswers\":[1,2,3,4],\"numberCorrect\":2}}"),
                Upload(3, "[{\"SAuid\":\"SA03\",\"score\":2}]"),
            });
        });
        // The profile's tutorialStep is seeded at "3"; the end of the test expects the tutorial to
        // have moved it to "4".
        ResultsTests.StartTutorialFromTheChecklist(run);

        // The pointer finds the concentration bar, scored from the go/no-go upload (7 of 10).
        GameObject pointer = AppRun.Find("TutorialPointer");
        Assert.True(run.RunUntil(() => pointer.activeSelf));
        // Here 70f is a percentage: seven of the ten trials built by Trials(7) have isCorrect "1".
        Assert.Equal(70f, MCP.overviewResults.GetLatestScoreForCategory("con"));
        Assert.NotNull(AppRun.Find("OverviewDisplayArea").transform.Find("ResultsBar~CONCENTRATION"));
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("SubCategoryHistory")));
        // The static subCategoryTag records which subcategory the tutorial opened.
        Assert.Equal("con", SubcategoryHistory_Target.subCategoryTag);

        // The longer bound of 90 covers the whole tutorial, up to its return to the checklist with
        // both result scenes gone.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("OnboardingChecklist") && !AppRun.SceneLoaded("SubCategoryHistory") && !AppRun.SceneLoaded("Overview"), 90));
        Assert.False(MCP.insightResultTutorialRunning);
        Assert.Equal("4", Stored(run).profile.tutorialStep);
        // Errors from other classes are tolerated; only exceptions naming a method of the two
        // tutorial-driven screens fail the test.
        Assert.DoesNotContain(UnityEngine.StandIn.Player.Errors, e => e.ToString().Contains(" Overview_Targets.") || e.ToString().Contains(" SubcategoryHistory_Target."));
    }
}
