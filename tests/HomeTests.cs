/*
 * Runs the app against a seeded server and checks the dashboard. It covers the figures derived
 * from the stored account, the popups that stand in front of a screen (payment, strikes, order
 * start, forced insight, notifications), moving to and back from each screen, logout, idle logout,
 * the news feed and the side menu. Home seeds one account through its edit and seed delegates,
 * logs in and waits for DashboardReady, so each test that uses it starts once the load chain has
 * ended. Tests type click, call, set and key commands, then assert on loaded scenes, found
 * objects, MCP statics, opened URLs and, through Stored, the server's store.
 */
using System;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

public class HomeTests
{
    static string Shown(string path) => AppRun.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// GameObject.Find returns only active objects, so Showing is false for an object that exists
    /// but is inactive. Checks on inactive objects use AppRun.Find instead.
    /// </summary>
    static bool Showing(string name) => GameObject.Find(name) != null;

    /// <summary>The dashboard's load chain has run to its end: GetUserOrderStartStateSuccess lets the buttons act.</summary>
    static bool DashboardReady() => GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true;

    /// <summary>Alice's account as edit leaves it, logged in and on the dashboard once its load chain has finished.</summary>
    static AppRun Home(Action<Account> edit = null, bool paid = false, Action<ServerStore> seed = null)
    {
        // The order matters. firstName is set before edit runs, so an edit may override it.
        // MarkPaid comes after the edit, and seed runs last, on the store's shared data such as
        // the news feed.
        var run = new AppRun(seed: store =>
        {
            store.AddAccount("alice", "secret");
            store.Edit("alice", a => { a.firstName = "Alice"; edit?.Invoke(a); });
            if (paid) store.MarkPaid("alice");
            seed?.Invoke(store);
        });
        // If login or the wait fails, the run is disposed here and the exception rethrown. The
        // caller's using only takes over a run that was returned.
        try
        {
            run.LogIn("alice", "secret");
            Assert.True(run.RunUntil(DashboardReady));
            return run;
        }
        catch
        {
            run.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Reads the server's copy of the account, so assertions check what the app posted rather than
    /// the app's own state.
    /// </summary>
    static Account Stored(AppRun run) => run.Server.Store.Find("alice");

    /// <summary>Two rated exercises on each of the last three days (today too) of a course that started ten days ago.</summary>
    static void TenDaysInWithThreeFullDays(Account a)
    {
        // The chained assignment gives the current course and the first course the same start, ten
        // days before today.
        a.currentCourse.startDate = a.firstCourseStart = DateTime.Today.AddDays(-10);
        a.profile.currentInsightNumberVanity = 1;
        // Each entry is a number of days back: two ratings today, two yesterday and two the day
        // before, so three consecutive days have two ratings each.
        foreach (int daysAgo in new[] { 0, 0, 1, 1, 2, 2 })
            a.ratings.Add(new Rating { timeStamp = DateTime.Today.AddDays(-daysAgo), codeID = "D101" });
    }

    [Fact]
    public void DashboardShowsTheDaysOnCourseStreakAndProgressTheServerHolds()
    {
        using var run = Home(TenDaysInWithThreeFullDays);
        Assert.False(Showing("LoadingPopup"));
        // Ten days since the start date give daysOnCourse 10. The dial's 20 below is the 30 days
        // to the second insight less these 10.
        Assert.Equal(10, MCP.daysOnCourse);
        // The streak of 3 matches the three consecutive rated days ending today.
        Assert.Equal(3, MCP.userInfo.memberProfile.currentOblavanStreak);
        Assert.Equal(2, MCP.userInfo.memberProfile.currentOblavanDay);
        // The commitment figure below is 3 of 7 days, 42.86%, shown as "42%": the percentage is
        // cut down, not rounded.
        Assert.EndsWith(MCP.Text("home_exercises_text02").Replace("{X}", "2").Replace("{Y}", "4"), Shown("UICamera/todaysProgressDescription"));
        // Three of the last seven days had a whole session.
        Assert.Equal("42%", Shown("UICamera/commitmentValue"));
        // The second insight falls due 30 days after the course start.
        Assert.Equal("20", Shown("UICamera/insightDialValue"));
        // The greeting's {firstname} is filled from the firstName that Home sets on the account.
        Assert.Equal(MCP.Text("home_welcome_text01").Replace("{firstname}", "Alice"), Shown("HomeCanvas/SpeechBubble/speechBubbleText"));
    }

    [Fact]
    public void MaintenanceMemberSeesDaysDoneAndTwoSessionsADay()
    {
        // Uses the same six ratings as above, plus the account fields that put the member on
        // maintenance.
        using var run = Home(a => { TenDaysInWithThreeFullDays(a); a.nextProductGuid = "4"; a.currentCourse.maintenance = true; });
        Assert.True(SolriVioUtility.IsUserOnMaintenance());
        // GetDaysDoneInTimeframe: days of the last seven with two exercises.
        Assert.Equal("3", Shown("UICamera/commitmentValue"));
        // The regular dashboard showed "42%" for these ratings; maintenance shows the count 3 and
        // a different progress line.
        Assert.EndsWith(MCP.Text("home_exercises_text03"), Shown("UICamera/todaysProgressDescription"));
    }

    [Theory]
    [InlineData("click TopButtons/activitiesButton", "OblavanSessions_Screen")]
    [InlineData("click UICamera/insightDialButton", "InsightIntro_Screen")]
    public void UnpaidAccountOpeningSessionsOrTheInsightGetsThePayPopup(string open, string screen)
    {
        using var run = Home();
        string guid = Stored(run).guid;
        // The dashboard greets an unpaid member with the popup; closed, it comes back on the way in.
        Assert.True(Showing("PleasePayPopup"));
        // The popup is closed first, so the popup awaited after the press is a new one brought by
        // that press.
        run.Type("click PleasePayPopup/Background/PrevButton");
        Assert.True(run.RunUntil(() => !Showing("PleasePayPopup")));

        run.Type(open);
        Assert.True(run.RunUntil(() => Showing("PleasePayPopup")));
        // Run(3) gives the screen time to load had the press opened it, so its absence below means
        // the popup held it back.
        run.Run(3);
        Assert.False(AppRun.SceneLoaded(screen));
        Assert.Equal("HomeScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(MCP.Text("onboarding_dashboard_paymentpopover05_title"), Shown("PleasePayPopup/Background/Title"));

        run.Type("click PleasePayPopup/Background/Buttons/NextButton");
        // Application.OpenedURLs records each opened link. Last is the one the button just opened,
        // and it carries the member's guid from the server.
        Assert.EndsWith("paymentURL/3?member=" + guid, Application.OpenedURLs.Last());
        run.Type("click PleasePayPopup/Background/Buttons/NextButton2");
        Assert.EndsWith("bookACallURL/3?member=" + guid, Application.OpenedURLs.Last());
    }

    [Fact]
    public void LogOutReturnsToSplashAndASecondLoginWorks()
    {
        using var run = Home(paid: true);
        run.Type("click TopButtons/logoutButton");
        // Dismissing the logout popup keeps the member logged in, as the loginSuccess check below
        // confirms.
        run.Type("click \"LogoutPopup(Clone)/Popup/dismissButton\"");
        Assert.True(run.RunUntil(() => !Showing("LogoutPopup(Clone)")));
        Assert.True(MCP.loginSuccess);

        run.Type("click TopButtons/logoutButton");
        run.Type("click \"LogoutPopup(Clone)/Popup/confirmButton\"");
        // Confirming goes to Splash_Screen and clears loginSuccess. The wait also needs HomeScreen
        // unloaded, so no dashboard objects linger into the second login.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Splash_Screen") && !AppRun.SceneLoaded("HomeScreen")));
        Assert.False(MCP.loginSuccess);

        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(DashboardReady));
        Assert.True(MCP.loginSuccess);
        // The second login in the same run must load the same account: its guid matches the
        // server's.
        Assert.Equal(Stored(run).guid, MCP.userInfo.guid);
    }

    [Theory]
    [InlineData("click TopButtons/activitiesButton", "OblavanSessions_Screen")]
    [InlineData("click UICamera/insightDialButton", "InsightIntro_Screen")]
    [InlineData("click HomeCanvas/goalsButton", "GoalsScreen")]
    [InlineData("click HomeCanvas/resultsButton", "Overview")]
    [InlineData("click HomeCanvas/rewardsButton", "Rewards_Screen")]
    [InlineData("click HomeCanvas/personaliseButton", "AvatarPersonalisation")]
    [InlineData("click HomeCanvas/weeklyCommitmentButton", "WeeklyCommitment_Screen")]
    [InlineData("click HomeCanvas/onboardingButton", "OnboardingChecklist")]
    public void DashboardButtonOpensItsScreen(string press, string screen)
    {
        // The rewards button shows only in the apps with rewards (adult, youth, junior).
        using var run = Home(paid: true, edit: screen == "Rewards_Screen" ? a => a.appType = "8" : null);
        run.Type(press);
        // The first wait needs the new scene loaded and HomeScreen gone. The second also needs the
        // new scene to be the active one.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(screen) && !AppRun.SceneLoaded("HomeScreen")));
        Assert.True(run.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == screen));
        // The loading screen covers only the move.
        Assert.True(run.RunUntil(() => !Showing("LoadingPopup")));
    }

    [Fact]
    public void SupportOpensOverTheDashboardAndCoachingOpensItsLink()
    {
        using var run = Home(paid: true);
        run.Type("click HomeCanvas/supportButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("ContactScreen")));
        // Support loads ContactScreen over the dashboard, so HomeScreen stays loaded, unlike the
        // buttons that replace it.
        Assert.True(AppRun.SceneLoaded("HomeScreen"));
        run.Type("click HomeCanvas/coachingButton");
        Assert.EndsWith("coachingURL/3?member=" + Stored(run).guid, Application.OpenedURLs.Last());
    }

    [Theory]
    [InlineData("GoalsScreen", "HomeScreen")]
    [InlineData("GoalsHistoryScreen", "GoalsScreen")]
    [InlineData("SubCategoryHistory", "Overview")]
    public void ScreenBackButtonsLeadBackUp(string from, string to)
    {
        // A concentration score, so that the results show a bar whose history opens.
        using var run = Home(paid: true, edit: a => a.insightUploads.Add(new InsightUpload
            { assessment = 1, json = "[{\"isPractice\":\"0\",\"isCorrect\":\"1\"}]", received = DateTime.Today }));
        // As the member gets there: the dashboard's goals or results button, then the goals' history button or a results bar.
        run.Type(from == "SubCategoryHistory" ? "click HomeCanvas/resultsButton" : "click HomeCanvas/goalsButton");
        // via is the screen the dashboard button leads to: Overview for SubCategoryHistory,
        // GoalsScreen otherwise. For GoalsScreen, via equals from and no second step is taken.
        // GoalsHistoryScreen is reached by historyButton and SubCategoryHistory by the
        // concentration results bar.
        string via = from == "SubCategoryHistory" ? "Overview" : "GoalsScreen";
        Assert.True(run.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == via && !AppRun.SceneLoaded("HomeScreen")));
        // Each Run(1) gives the screen just reached time to set up before a button on it is
        // clicked.
        run.Run(1);
        if (from != via)
        {
            run.Type(from == "GoalsHistoryScreen" ? "click historyButton" : "click \"ResultsBar~CONCENTRATION/subcategoryAccessButton\"");
            Assert.True(run.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == from && !AppRun.SceneLoaded(via)));
            run.Run(1);
        }
        run.Type("click BackButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(to) && !AppRun.SceneLoaded(from)));
        if (to == "HomeScreen") Assert.True(run.RunUntil(DashboardReady));
    }

    [Theory]
    [InlineData("NextButton", "GoalsScreen")]
    [InlineData("PrevButton", "HomeScreen")]
    public void DashboardNotificationIsMarkedActionedEitherWay(string button, string screen)
    {
        // One unactioned set_goals notification, which shows as the pip on the goals button.
        using var run = Home(paid: true, edit: a => a.dashboardNotifications.Add(new DashboardNotification
        {
            id = 1, notification_guid = "goals-1", type = "set_goals", title = "Set your goals", body_text = "Pick three goals.",
            action_button_text = "Go", dismiss_button_text = "Later",
        }));
        Assert.True(AppRun.Find("HomeCanvas/goalsButton/NotificationPip").transform.localScale.x > 0);
        // While the notification is pending, the goals button shows its popup rather than going
        // straight to GoalsScreen.
        run.Type("click HomeCanvas/goalsButton");
        Assert.Equal("Set your goals", Shown("AppDashboardNotificationPopup/Background/Title"));
        Assert.Equal("Later", Shown("AppDashboardNotificationPopup/Background/PrevButton/Text"));

        run.Type("click AppDashboardNotificationPopup/Background/" + button);
        // Either button actions the notification: the app's list empties and the server records
        // actioned as 1. Next goes on to GoalsScreen; Prev stays on HomeScreen.
        Assert.True(run.RunUntil(() => !Showing("AppDashboardNotificationPopup") && MCP.appDashboardNotificationData.Count == 0
                                       && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == screen));
        Assert.Equal(1, Stored(run).dashboardNotifications.Single().actioned);
        // The pip is checked only when the dashboard remains; a zero scale hides it.
        if (screen == "HomeScreen") Assert.Equal(Vector3.zero, AppRun.Find("HomeCanvas/goalsButton/NotificationPip").transform.localScale);
    }

    [Theory]
    // Strikes on the first row: the member may self-certify and restart, which starts a new row.
    [InlineData(1, "rating_popup02_title01", 2, null)]
    // Strikes after a restart: locked, the popup offers the contact link.
    [InlineData(2, "strike_popup01_title01", 2, "ratingHurtStrikesLockedOutContactUSURL/3?member=")]
    public void StruckOutMemberGetsTheStrikesPopupInsteadOfSessions(int rows, string titleId, int rowsAfter, string link)
    {
        using var run = Home(paid: true, edit: a =>
        {
            while (a.strikes.Count < rows) a.strikes.Add(new StrikeRow { strike_guid = "row" + a.strikes.Count });
            // Rows are added until there are as many as the case gives, named row0, row1 and so
            // on. The last row, index rows - 1, gets three entries. With rows 2, row0 is empty and
            // row1 holds the three strikes.
            for (int i = 0; i < 3; i++) a.strikes[rows - 1].entries.Add(new StrikeEntry { exCode = "D101", sessionNumber = i });
        });
        run.Type("click TopButtons/activitiesButton");
        Assert.True(run.RunUntil(() => Showing("RatingHurtStrikesPopup")));
        Assert.Equal(MCP.Text(titleId), Shown("RatingHurtStrikesPopup/Background/Title"));

        run.Type("click RatingHurtStrikesPopup/Background/NextButton");
        Assert.True(run.RunUntil(() => !Showing("RatingHurtStrikesPopup")));
        // Case 1: NextButton self-certifies, the server adds a row (1 to 2), and lock_status is 0.
        // Case 2: the count stays at 2 and the contact link opens with the member's guid.
        Assert.Equal(rowsAfter, Stored(run).strikes.Count);
        if (link != null) Assert.EndsWith(link + Stored(run).guid, Application.OpenedURLs.Last());
        else Assert.Equal(0, MCP.ratingHurtStrikesInfo.lock_status);
        // Run(2) shows that in neither case did the press open the sessions screen.
        run.Run(2);
        Assert.False(AppRun.SceneLoaded("OblavanSessions_Screen"));
    }

    [Fact]
    public void OrderStartPopupSavesTheOrderAsRunning()
    {
        using var run = Home(paid: true, edit: a => a.orderStartState = (int)MCP.OrderStartState.ORDER_WAITING_FOR_START);
        Assert.True(Showing("orderStartPopup"));
        Assert.Equal(MCP.Text("challenge_fullstart_popovertitle01"), Shown("orderStartPopup/Background/Title"));
        run.Type("click orderStartPopup/Background/NextButton");
        // The state is saved through the server, so the test polls the store until it reads
        // ORDER_RUNNING_NO_ACTION_NEEDED.
        Assert.True(run.RunUntil(() => Stored(run).orderStartState == (int)MCP.OrderStartState.ORDER_RUNNING_NO_ACTION_NEEDED));
        Assert.False(Showing("orderStartPopup"));
    }

    [Fact]
    public void CompulsoryInsightShowsTheForcedPopupAndKeepsSessionsShut()
    {
        using var run = Home(paid: true, edit: a => a.orderStartState = (int)MCP.OrderStartState.COMPULSORY_INSIGHT_NEEDED);
        Assert.True(Showing("ForceInsightPopup"));
        Assert.Equal(MCP.Text("insight_forced_popup_title"), Shown("ForceInsightPopup/Title"));
        Assert.Equal(MCP.Text("insight_forced_popup_body"), Shown("ForceInsightPopup/Description"));
        run.Type("click ForceInsightPopup/closeButton");
        Assert.True(run.RunUntil(() => !Showing("ForceInsightPopup")));

        // The sessions button shows it again (the top bar's own copy) and opens no session; this one closes too.
        run.Type("click TopButtons/activitiesButton");
        Assert.True(run.RunUntil(() => Showing("ForceInsightPopup")));
        run.Run(2);
        Assert.False(AppRun.SceneLoaded("OblavanSessions_Screen"));
        Assert.Equal(MCP.Text("insight_forced_popup_title"), Shown("ForceInsightPopup/Title"));
        run.Type("click ForceInsightPopup/closeButton");
        Assert.True(run.RunUntil(() => !Showing("ForceInsightPopup")));

        // Its insight button opens the insight, as the dashboard does.
        run.Type("click TopButtons/activitiesButton");
        Assert.True(run.RunUntil(() => Showing("ForceInsightPopup")));
        run.Type("click ForceInsightPopup/insightButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("InsightIntro_Screen") && !AppRun.SceneLoaded("HomeScreen")));
    }

    [Fact]
    public void NewsFeedShowsItsItemsInTurnAndMarksWhatWasShownViewed()
    {
        using var run = Home(paid: true, seed: store =>
        {
            // The default feed is cleared, so only these two items exist: "newer" from yesterday
            // and "older" from three days back.
            store.Data.newsFeed.Clear();
            store.Data.newsFeed.Add(new NewsItem { messageGUID = "newer", messageType = "general_update", dateAdded = DateTime.Today.AddDays(-1), messageHeading = "Newer", message = "The newer news." });
            store.Data.newsFeed.Add(new NewsItem { messageGUID = "older", messageType = "general_update", dateAdded = DateTime.Today.AddDays(-3), messageHeading = "Older", message = "The older news." });
        });
        // call invokes ToggleNewsFeed on the NewsFeedManager of the MCP object.
        run.Type("call MCP NewsFeedManager.ToggleNewsFeed");
        // The feed opens on the newer item, counted 1/2, and marks it viewed on the server as it
        // shows. "older" stays unviewed until the feed is paged to it.
        Assert.True(run.RunUntil(() => Showing("NewsFeed") && Stored(run).newsFeedViewed.Contains("newer")));
        Assert.Equal("The newer news.", Shown("NewsFeed/outputText"));
        Assert.Equal("1/2", Shown("NewsFeed/counterText"));
        Assert.DoesNotContain("older", Stored(run).newsFeedViewed);

        run.Type("click NewsFeed/nextCounterButton");
        Assert.True(run.RunUntil(() => Stored(run).newsFeedViewed.Contains("older")));
        Assert.Equal("The older news.", Shown("NewsFeed/outputText"));
        Assert.Equal("2/2", Shown("NewsFeed/counterText"));
        run.Run(1);

        run.Type("click NewsFeed/closeButton");
        Assert.True(run.RunUntil(() => !Showing("NewsFeed")));
        Assert.False(MCP.newsFeedManager.isOn);
    }

    [Fact]
    public void AnEmptyNewsFeedOpensWithNothingToPage()
    {
        using var run = Home(paid: true, seed: store => store.Data.newsFeed.Clear());
        run.Type("call MCP NewsFeedManager.ToggleNewsFeed");
        Assert.True(run.RunUntil(() => Showing("NewsFeed")));
        run.Run(1);
        // With no items, the counter must not read "1/0", and the run must have logged no
        // exceptions.
        Assert.NotEqual("1/0", Shown("NewsFeed/counterText"));
        Assert.Empty(UnityEngine.StandIn.Player.Errors);
    }

    [Fact]
    public void IdleMemberIsLoggedOutAndTheLoginScreenSaysWhy()
    {
        // The run is built without Home so the idle limit can be set before login. The account is
        // paid, so no pay popup opens on the dashboard.
        using var run = new AppRun(seed: store => { store.AddAccount("alice", "secret"); store.MarkPaid("alice"); });
        run.Type("set MCP Idle.secondsBeforeLogout 60");
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(DashboardReady));
        // 40 idle, a Space key press, then 40 more: 80 in all, but never 60 in a row, so the key
        // press must reset the idle timer.
        run.Run(40);
        run.Type("key Space");
        run.Run(40);
        Assert.True(MCP.loginSuccess);
        Assert.True(AppRun.SceneLoaded("HomeScreen"));

        // Left idle now, the member is logged out within the 60 given to RunUntil and lands on
        // Login_Screen with IdlePopup showing.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Login_Screen") && Showing("IdlePopup"), 60));
        Assert.False(MCP.loginSuccess);
    }

    [Fact]
    public void SideMenuOpensInviteSettingsRemindersAndTheAccountPage()
    {
        using var run = Home(paid: true);
        // The menu is opened and given Run(1) before its buttons are clicked.
        run.Type("click SideGizmo/menuButton");
        run.Run(1);
        run.Type("click SideGizmo/accountButton");
        Assert.EndsWith("accountURL/3?member=" + Stored(run).guid, Application.OpenedURLs.Last());
        run.Type("click SideGizmo/inviteButton");
        Assert.True(Showing("InviteCanvas"));
        run.Type("click SideGizmo/settingsButton");
        Assert.True(Showing("SettingsCanvas"));
        // The reminders button shows only on mobile builds: on this desktop one only a call reaches its handler.
        Assert.False(AppRun.Find("SideGizmo/remindersButton").activeSelf);
        run.Type("call Canvas/SideGizmo SideGizmo.OnRemindersButtonPress");
        Assert.True(Showing("Canvas/RemindersPopup(Clone)"));
    }
}
