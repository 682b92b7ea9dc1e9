/*
 * Tests the results overview and the per-category history, seeded with insight uploads on the
 * server. Trials builds an upload of ten main trials that the server scores correct × 10,
 * SelfAssessment builds one answer, and Day places insight n at 30 × (10 − n) days ago so later
 * insights are newer. Start seeds the account without logging in. OpenOverview logs in and reaches
 * the overview from either the dashboard or the onboarding checklist, and OpenHistory opens a
 * category from its bar. The waits use SceneCount to require that only one of the four screens is
 * loaded, so a check never reads a screen that is still being left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ResultsTests
{
    static string Shown(string path) => AppRun.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Insight 2 falls 240 days back and insight 9 falls 30 days back; insight 10 would be today.
    /// </summary>
    static DateTime Day(int insight) => DateTime.Today.AddDays(-30 * (10 - insight));

    /// <summary>An upload of ten main trials, correct of them right: the server scores it correct * 10.</summary>
    static InsightUpload Trials(int insight, int assessment, int correct) => new InsightUpload
    {
        insightNumber = insight,
        assessment = assessment,
        json = "[" + string.Join(",", Enumerable.Range(0, 10).Select(i => "{\"isPractice\":\"0\",\"isCorrect\":\"" + (i < correct ? "1" : "0") + "\"}")) + "]",
        device = "1",
        input = "0",
        received = Day(insight),
    };

    /// <summary>
    /// Builds an upload for assessment 3 holding one self-assessment answer for the given question
    /// uid.
    /// </summary>
    static InsightUpload SelfAssessment(int insight, string uid, int answer) => new InsightUpload
    {
        insightNumber = insight,
        assessment = 3,
        json = "[{\"SAuid\":\"" + uid + "\",\"score\":" + answer + "}]",
        received = Day(insight),
    };

    /// <summary>
    /// Seeds the account with the given app type, "3" unless told otherwise, and applies the edit;
    /// the run comes back before any login.
    /// </summary>
    static AppRun Start(Action<Account> edit, string appType = "3", bool debugBuild = false) => new AppRun(seed: store =>
    {
        store.AddAccount("alice", "secret", appType);
        store.Edit("alice", edit);
    }, beforeBoot: () => { if (debugBuild) MCP.appBuild = MCP.AppBuild.Debug; });

    /// <summary>Logs in and opens the results with the dashboard's results button, once the dashboard has its data (the
    /// onboarding checklist's Next at the tutorial's results step).</summary>
    static void OpenOverview(AppRun run)
    {
        run.LogIn("alice", "secret");
        // The ?. keeps the predicate false instead of throwing while there is no TopButtons; the
        // other branch covers accounts whose login lands on the checklist.
        Assert.True(run.RunUntil(() => GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true
            || (AppRun.SceneLoaded("OnboardingChecklist") && GameObject.Find("loadingPopup") == null && GameObject.Find("nextButton") != null)));
        // The button to press depends on the screen the wait ended on.
        if (AppRun.SceneLoaded("HomeScreen")) run.Type("click resultsButton");
        else run.Type("click nextButton");
        // A SceneCount of 1 means the screen left behind has unloaded.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Overview") && SceneCount() == 1 && GameObject.Find("loadingPopup") == null));
    }

    /// <summary>
    /// Counts the loaded scenes among the overview, history, home and checklist.
    /// </summary>
    static int SceneCount() => UnityEngine.StandIn.Player.LoadedScenes.Count(s => s.name == "Overview" || s.name == "SubCategoryHistory" || s.name == "HomeScreen" || s.name == "OnboardingChecklist");

    /// <summary>Opens the category's history from its overview bar, as the member clicks it.</summary>
    static void OpenHistory(AppRun run, string title)
    {
        // The bar's name holds a tilde and may hold spaces, so the whole path is quoted in the
        // typed command.
        run.Type("click \"ResultsBar~" + title + "/subcategoryAccessButton\"");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("SubCategoryHistory") && SceneCount() == 1 && GameObject.Find("loadingPopup") == null));
        // Two frames more let the history fill its bars before a test reads them.
        run.Run(2);
    }

    [Fact]
    public void OverviewShowsABarForEachTagTheServerHoldsWithItsValues()
    {
        using var run = Start(a => a.insightUploads.AddRange(new[]
        {
            Trials(0, 1, 5), Trials(1, 1, 8), Trials(2, 1, 6), // concentration: first 50, latest 60, best 80
            Trials(0, 2, 6),                                   // visual memory: 60 once
            Trials(1, 10, 9),                                  // reading: 90 once
        }));
        OpenOverview(run);
        // Three frames let the bars take their values.
        run.Run(3);

        Transform area = AppRun.Find("OverviewDisplayArea").transform;
        // TutorialPointer lives in the same area but is no bar, so it is left out.
        string[] shown = Enumerable.Range(0, area.childCount).Select(i => area.GetChild(i).name).Where(n => n != "TutorialPointer").ToArray();
        // Each title is followed by its bars, and the groups come in this order whatever order the
        // uploads had.
        Assert.Equal(new[] { "Title1", "ResultsBar~VISUAL MEMORY", "Title2", "ResultsBar~CONCENTRATION", "Title3", "ResultsBar~READING" }, shown);
        Assert.Equal(new[] { "Memory", "Attention", "Body and reading" }, new[] { 1, 2, 3 }.Select(i => Shown("Title" + i + "/TitleArea/TitleText")));

        Assert.Equal("CONCENTRATION", Shown("ResultsBar~CONCENTRATION/resultsBarTitle"));
        // The number is the best score, 80, not the first 50 or the latest 60.
        Assert.Equal("80", Shown("ResultsBar~CONCENTRATION/numberBar/BarNumber"));

        // One insight: the latest and best bars would only cover the first one.
        Assert.Equal("60", Shown("ResultsBar~VISUAL MEMORY/numberBar/BarNumber"));
        Assert.False(AppRun.Find("ResultsBar~VISUAL MEMORY/latestBar").activeSelf);
        Assert.False(AppRun.Find("ResultsBar~VISUAL MEMORY/bestBar").activeSelf);
        Assert.Equal("90", Shown("ResultsBar~READING/numberBar/BarNumber"));

        // The date is that of the newest insight across all categories: insight 2 from
        // concentration, not reading's insight 1.
        Assert.Equal(MCP.Text("insight_latest_date") + " " + SolriVioUtility.GetDateString(Day(2)), Shown("insightDateObj"));
    }

    [Fact]
    public void OverviewWithNothingScoredShowsNoBarsAndNoDate()
    {
        using var run = Start(a => { });
        OpenOverview(run);
        run.Run(2);
        Transform area = AppRun.Find("OverviewDisplayArea").transform;
        // With no uploads only the pointer remains, and the date is hidden.
        Assert.Equal(new[] { "TutorialPointer" }, Enumerable.Range(0, area.childCount).Select(i => area.GetChild(i).name));
        Assert.False(AppRun.Find("insightDateObj").activeSelf);
    }

    [Fact]
    public void PagingTheHistoryMovesThroughTheStoredInsights()
    {
        // Concentration at nine insights, scoring 10, 20 ... 90.
        using var run = Start(a => a.insightUploads.AddRange(Enumerable.Range(0, 9).Select(i => Trials(i, 1, i + 1))));
        OpenOverview(run);
        OpenHistory(run, "CONCENTRATION");
        Assert.Equal("CONCENTRATION", Shown("headerObj"));

        void ShowsPage(int first, int count)
        {
            // Seven slots per page; slots past the page's count show an empty label and cannot be
            // clicked.
            for (int bar = 0; bar < 7; bar++)
            {
                string no = Shown("DynamicNo/No" + (bar + 1));
                Button button = AppRun.Find("SimpleBar Holder/Bar" + (bar + 1)).GetComponent<Button>();
                if (bar < count)
                {
                    // Slot k shows the date of insight first + k, oldest first; on the second page
                    // slot 0 is insight 7.
                    Assert.Equal(SolriVioUtility.GetDateString(Day(first + bar)), no);
                    Assert.True(button.interactable);
                }
                else
                {
                    Assert.Equal("", no);
                    Assert.False(button.interactable);
                }
            }
        }

        ShowsPage(0, 7);
        Assert.True(AppRun.Find("NextPageButton").activeSelf);
        Assert.False(AppRun.Find("PrevPageButton").activeSelf);

        run.Type("click NextPageButton");
        // limitsUsed[0] holds the first insight of the page fetched, 7 here, and the wait also
        // lets the loading popup close.
        Assert.True(run.RunUntil(() => MCP.subcategoryResults != null && MCP.subcategoryResults.limitsUsed[0] == 7 && GameObject.Find("loadingPopup") == null));
        run.Run(2);
        // Nine insights leave two for the second page, insights 7 and 8, and no Next button.
        ShowsPage(7, 2);
        Assert.False(AppRun.Find("NextPageButton").activeSelf);
        Assert.True(AppRun.Find("PrevPageButton").activeSelf);

        run.Type("click PrevPageButton");
        Assert.True(run.RunUntil(() => MCP.subcategoryResults != null && MCP.subcategoryResults.limitsUsed[0] == 0 && GameObject.Find("loadingPopup") == null));
        run.Run(2);
        ShowsPage(0, 7);
        Assert.True(AppRun.Find("NextPageButton").activeSelf);
        Assert.False(AppRun.Find("PrevPageButton").activeSelf);
    }

    [Fact]
    public void BackToAMiddlePageOffersBothWays()
    {
        // Fifteen insights make three pages of seven.
        using var run = Start(a => a.insightUploads.AddRange(Enumerable.Range(0, 15).Select(i => Trials(i, 1, i + 1))));
        OpenOverview(run);
        OpenHistory(run, "CONCENTRATION");
        // Next twice reaches the page starting at 14, and Prev once returns to 7, the middle page.
        foreach (var (button, first) in new[] { ("NextPageButton", 7), ("NextPageButton", 14), ("PrevPageButton", 7) })
        {
            run.Type("click " + button);
            Assert.True(run.RunUntil(() => MCP.subcategoryResults != null && MCP.subcategoryResults.limitsUsed[0] == first && GameObject.Find("loadingPopup") == null));
            run.Run(2);
        }
        Assert.True(AppRun.Find("NextPageButton").activeSelf);
        Assert.True(AppRun.Find("PrevPageButton").activeSelf);
    }

    [Theory]
    [InlineData(1, "N/A")]  // the first insight has no commitment to show
    [InlineData(2, "45%")]  // later ones show the commitment kept for that insight
    public void ABarsTooltipShowsItsInsightsDateCommitmentAndScore(int bar, string commitment)
    {
        using var run = Start(a =>
        {
            a.insightUploads.AddRange(new[] { Trials(0, 1, 4), Trials(1, 1, 7) });
            // The stored commitments are 0 for insight 0 and 45 for insight 1.
            a.profile.generalInformation = "[{\"insightNumber\":0,\"device\":\"1\",\"input\":\"0\",\"commitment\":0},{\"insightNumber\":1,\"device\":\"1\",\"input\":\"0\",\"commitment\":45}]";
        });
        OpenOverview(run);
        OpenHistory(run, "CONCENTRATION");

        run.Type("click Bar" + bar);
        Assert.True(AppRun.Find("tooltipGameobject").activeInHierarchy);
        // Bars count from 1, so bar 1 is insight 0.
        string date = SolriVioUtility.GetDateString(Day(bar - 1));
        Assert.Equal(date, Shown("tooltipGameobject/Title"));
        Assert.Equal(MCP.Text("insight_results_history_popovertext01") + " <b>" + date + "</b>", Shown("tooltipGameobject/Date/Text"));
        // Bar 1 shows the N/A text even though 0 is stored for that insight.
        Assert.Equal(MCP.Text("insight_results_history_popovertext02") + " <b>" + (commitment == "N/A" ? MCP.Text("insight_results_tooltip_na") : commitment) + "</b>", Shown("tooltipGameobject/Commitment/Text"));
        // The score line shows correct × 10: 4 right gives 40 and 7 right gives 70.
        Assert.Equal(MCP.Text("insight_results_history_popovertext04") + " <b>" + (bar == 1 ? 40 : 70) + "</b>", Shown("tooltipGameobject/Answers/Text"));
    }

    [Fact]
    public void TheHistoryLinksOpenTheCategoryVideoAndTheGoalsPage()
    {
        using var run = Start(a => a.insightUploads.Add(Trials(0, 1, 5)));
        OpenOverview(run);
        OpenHistory(run, "CONCENTRATION");

        run.Type("click FAQButton");
        // The FAQ button only opens a confirmation popup, and closing it opens nothing.
        Assert.True(AppRun.Find("videoConfirmationPopup").activeSelf);
        run.Type("click videoConfirmationPopup/closeButton");
        Assert.False(AppRun.Find("videoConfirmationPopup").activeSelf);
        run.Type("click FAQButton");
        run.Type("click openVideoButton");
        // The video address ends in the category's tag, con, and opening it closes the popup.
        Assert.Equal(MCP.portalSiteURL + "videos/con", Application.OpenedURLs.Last());
        Assert.False(AppRun.Find("videoConfirmationPopup").activeSelf);

        // The description's goals-page link, clicked where it is written.
        run.Type("link Description 0");
        // The goals screen takes the history's place.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("GoalsScreen") && !AppRun.SceneLoaded("SubCategoryHistory")));
    }

    /// <summary>
    /// Rows: the status is Higher when the latest answer is larger, Lower when it is smaller, Equal
    /// when they match, and - with no second insight.
    /// </summary>
    [Theory]
    [InlineData(1, 3, "Higher")]
    [InlineData(3, 1, "Lower")]
    [InlineData(2, 2, "Equal")]
    [InlineData(2, -1, "-")]     // one self-assessment only: nothing to compare
    public void DebugBuildComparesTheFirstAndLatestSelfAssessmentAnswers(int first, int latest, string status)
    {
        using var run = Start(a =>
        {
            a.insightUploads.AddRange(new[] { Trials(0, 1, 5), SelfAssessment(0, "SA03", first) });
            // The second insight's trials and answer are added only when latest is 0 or more.
            if (latest >= 0) a.insightUploads.AddRange(new[] { Trials(1, 1, 6), SelfAssessment(1, "SA03", latest) });
        }, debugBuild: true);
        OpenOverview(run);
        OpenHistory(run, "CONCENTRATION");

        run.Type("click SAInfoButton");
        Assert.True(run.RunUntil(() => AppRun.Find("saInfoPopup").activeSelf));
        // The question text is the server's, looked up by SAuid SA03.
        Assert.Equal(run.Server.Store.Data.selfAssessmentQuestions.Single(q => q.SAuid == "SA03").question, Shown("SAInfoRow/SAQuestion"));
        // Answer n maps to the text id ending in 0 followed by n + 1, so answer 3 shows answer04.
        Assert.Equal(MCP.Text("insight_selfassessment_answer0" + (first + 1)), Shown("SAInfoRow/1stInsight"));
        Assert.Equal(latest >= 0 ? MCP.Text("insight_selfassessment_answer0" + (latest + 1)) : "-", Shown("SAInfoRow/LatestInsight"));
        // The latest column is labelled Insight 2 only when a second answer exists.
        Assert.Equal(latest >= 0 ? "Insight 2" : "-", Shown("Labels/LatestInsight"));
        Assert.Equal(status, Shown("SAInfoRow/Status"));

        run.Type("click saInfoPopup/Background/closeButton");
        Assert.False(AppRun.Find("saInfoPopup").activeSelf);
    }

    [Theory]
    [InlineData("8", 7, true)]   // adult, best 70 at or above the low target 60
    [InlineData("8", 5, false)]  // adult, best 50 below it
    [InlineData("3", 7, false)]  // sport: no rewards, so no targets are sent
    public void TheOverviewSendsItsTargetsForTheTargetBadge(string appType, int correct, bool earned)
    {
        using var run = Start(a => a.insightUploads.Add(Trials(0, 1, correct)), appType);
        OpenOverview(run);
        // Three frames let the overview send its targets and the badge reach the store.
        run.Run(3);
        // Earned means badge 6 now appears among the account's badges in the store.
        Assert.Equal(earned, run.Server.Store.Find("alice").badges.Any(b => b.id == 6));
    }

    [Fact]
    public void ThePDFReportButtonOpensItsPopupWhoseButtonOpensTheReportOnThePortal()
    {
        using var run = Start(a => a.insightUploads.Add(Trials(0, 1, 5)));
        OpenOverview(run);
        // The PDF button is waited for, since it shows only some frames after the overview opens.
        Assert.True(run.RunUntil(() => AppRun.Find("insightPDFButton").activeSelf));

        run.Type("click insightPDFButton");
        Assert.True(AppRun.Find("insightPDFReportPopup").activeSelf);
        run.Type("click insightPDFReportPopup/closeButton");
        Assert.False(AppRun.Find("insightPDFReportPopup").activeSelf);

        run.Type("click insightPDFButton");
        run.Type("click openReportButton");
        // The report address is the portal, the report page, "/3?member=" and the guid; the 3
        // matches the app type Start seeds by default. Opening the report also closes the popup.
        Assert.Equal(MCP.portalSiteURL + "insightPDFReportURL/3?member=" + run.Server.Store.Find("alice").guid, Application.OpenedURLs.Last());
        Assert.False(AppRun.Find("insightPDFReportPopup").activeSelf);
    }

    [Fact]
    public void BackLeadsFromTheHistoryToTheOverviewAndFromThereHomeAndTheHomeButtonHome()
    {
        using var run = Start(a => a.insightUploads.Add(Trials(0, 1, 5)));
        OpenOverview(run);
        OpenHistory(run, "CONCENTRATION");
        // Back from the history returns to the overview.
        run.Type("click BackButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Overview") && SceneCount() == 1 && GameObject.Find("loadingPopup") == null));

        OpenHistory(run, "CONCENTRATION");
        // The home highlighter goes straight home from the history, not through the overview.
        run.Type("click homeHighlighter");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && SceneCount() == 1 && GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true));

        run.Type("click resultsButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Overview") && SceneCount() == 1 && GameObject.Find("loadingPopup") == null));
        // Back from the overview goes home.
        run.Type("click BackButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && SceneCount() == 1));
    }

    /// <summary>Logs in at the checklist's results step, whose Next starts the results tutorial on the overview.</summary>
    public static void StartTutorialFromTheChecklist(AppRun run)
    {
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("OnboardingChecklist") && !AppRun.SceneLoaded("Login_Screen")
                                       && GameObject.Find("loadingPopup") == null && GameObject.Find("nextButton") != null));
        // One frame passes before Next is clicked.
        run.Run(1);
        run.Type("click nextButton");
        // The tutorial flag is set by the click itself, before any frame passes.
        Assert.True(MCP.insightResultTutorialRunning);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Overview") && SceneCount() == 1));
    }

    /// <summary>
    /// Rows: step 3 starts from the checklist and ends back on it; step 4 starts from the
    /// overview's tutorial button and returns there; both leave step 4 on the server.
    /// </summary>
    [Theory]
    [InlineData("3", "OnboardingChecklist", "4")]  // after the first insight: the checklist moves on to step 4
    [InlineData("4", "Overview", "4")]             // a replay started from the results returns to them
    public void ResultsTutorialPointsFromTheOverviewIntoTheHistoryThenMovesOn(string step, string next, string stepAfter)
    {
        using var run = Start(a =>
        {
            a.profile.tutorialStep = step;
            a.insightUploads.Add(Trials(0, 1, 5));
        });
        if (step == "3") StartTutorialFromTheChecklist(run);
        else
        {
            OpenOverview(run);
            run.Type("click startTutorialButton");
        }

        // The narrated pointer moves onto the concentration bar, clicks it and opens its history.
        GameObject pointer = AppRun.Find("TutorialPointer");
        // The pointer shows, then hides once it has made its click.
        Assert.True(run.RunUntil(() => pointer.activeSelf));
        Assert.True(run.RunUntil(() => !pointer.activeSelf));
        Transform bar = AppRun.Find("OverviewDisplayArea").transform.Find("ResultsBar~CONCENTRATION");
        // The pointer ended over the concentration bar: their x positions match to 3 decimal
        // places.
        Assert.Equal(bar.localPosition.x, pointer.transform.localPosition.x, 3);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("SubCategoryHistory")));
        // The history opened is the one for tag con.
        Assert.Equal("con", SubcategoryHistory_Target.subCategoryTag);

        // A second pointer guides the member through the history before the tutorial finishes.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("SubCategoryHistory") && SceneCount() == 1 && AppRun.Find("tutorialPointer").activeSelf));
        // Allows up to 60 for the tutorial to end and the next screen to load.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(next) && SceneCount() == 1, 60));
        // Ending the tutorial clears the running flag.
        Assert.False(MCP.insightResultTutorialRunning);
        Assert.Equal(stepAfter, run.Server.Store.Find("alice").profile.tutorialStep);
    }
}
