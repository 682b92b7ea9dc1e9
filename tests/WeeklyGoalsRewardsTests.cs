/*
 * Drives the goals, weekly commitment and rewards screens from the dashboard against one seeded
 * account, then checks both the screen and the stored account. Start seeds an adult account, and
 * each test adds the goals, ratings, badges or experience it needs. Open logs in, waits for the
 * dashboard, clicks the scene's button, and steps through a rewards notification if a badge was
 * awarded on the way. Member reads the account back from the server's store, so each assert on it
 * reflects what the app sent. ErrorsOfThisJob limits the error checks to exceptions raised by the
 * screens these tests cover.
 */
using System;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class WeeklyGoalsRewardsTests
{
    /// <summary>
    /// Popup paths below are built from these two prefixes.
    /// </summary>
    const string Popup = "Canvas/GoalPopup/Background/";
    const string Confirmation = "Canvas/ConfirmationPopup/Background/";

    /// <summary>Clicks the dial of goal slot number (0 to 2), which opens the goal popup for it.</summary>
    static string ClickDial(int number) => "click Canvas/GoalParent/Goal" + (number + 1) + "/goalsButton";

    /// <summary>
    /// Looks the path up again on each call, so the text returned is current.
    /// </summary>
    static string Shown(string path) => AppRun.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>An adult member (an app type with rewards), with whatever else the test keeps for them.</summary>
    static AppRun Start(Action<Account> member = null) => new AppRun(seed: store =>
    {
        store.AddAccount("alice", "secret", "8");
        // The member callback runs after firstName is set, so a test may overwrite it; a null
        // callback leaves the account as seeded.
        store.Edit("alice", a => { a.firstName = "Alice"; member?.Invoke(a); });
    });

    /// <summary>The dashboard's load chain has run to its end: GetUserOrderStartStateSuccess lets the buttons act.</summary>
    static bool DashboardReady() => GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true;

    /// <summary>The dashboard's button that opens each scene.</summary>
    static string ButtonFor(string scene) => scene switch
    {
        "GoalsScreen" => "goalsButton",
        "Rewards_Screen" => "rewardsButton",
        _ => "weeklyCommitmentButton",
    };

    /// <summary>Logs in to HomeScreen and opens the scene with its dashboard button once the dashboard has its data.</summary>
    static void Open(AppRun run, string scene)
    {
        // Open logs in each time it is called, so it is used once per test.
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(DashboardReady));
        run.Type("click " + ButtonFor(scene));
        // A badge the dashboard has just awarded comes first as its rewards notification, whose button goes on.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(scene) || GameObject.Find("AppDashboardNotificationPopup") != null));
        // The popup's next button is clicked only when the popup came first; both paths then meet
        // at the same wait.
        if (!AppRun.SceneLoaded(scene)) run.Type("click AppDashboardNotificationPopup/Background/NextButton");
        // HomeScreen must be unloaded too, so the checks that follow do not find the dashboard's
        // objects.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded(scene) && !AppRun.SceneLoaded("HomeScreen")));
    }

    /// <summary>
    /// Single fails if the store holds more than the one account each test seeds.
    /// </summary>
    static Account Member(AppRun run) => run.Server.Store.Read(d => d.accounts.Single());

    /// <summary>
    /// Ratings on one day are a minute apart: count ratings share a date but have distinct times,
    /// and a count of 0 adds nothing.
    /// </summary>
    static void Rate(Account a, int daysAgo, int count)
    {
        for (int i = 0; i < count; i++)
            a.ratings.Add(new Rating { timeStamp = DateTime.Today.AddDays(-daysAgo).AddMinutes(i), codeID = "D101", rating = 2 });
    }

    /// <summary>
    /// Builds a goal set 20 days ago in area 02; an open goal passes the invalid date as its
    /// completion. Each history value becomes an entry with the same fixed date, so the single
    /// value 10 gives [{"date":...,"value":10}].
    /// </summary>
    static GoalData Goal(int number, string description, DateTime complete, params int[] history) => new GoalData
    {
        goal_id = Guid.NewGuid().ToString(), goal_number = number, goal_area = "goals_area02", description = description,
        date_set = DateTime.Today.AddDays(-20), date_complete = complete,
        history_json = "[" + string.Join(",", history.Select(v => "{\"date\":\"2020-01-01 00:00:00\",\"value\":" + v + "}")) + "]",
    };

    /// <summary>
    /// An exception whose text names a method of one of these classes counts as raised by the
    /// screens under test.
    /// </summary>
    static readonly string[] s_Classes = { "WeeklyCommitmentScreen", "ShareCommitment", "GoalsScreen", "GoalDial", "InteractiveDial", "ToolTipPopup",
        "GoalsHistoryScreen", "GoalsHistoryObject", "Profile_Screen", "Badge" };

    /// <summary>
    /// The leading space and trailing dot stop partial matches: " GoalDial." does not match
    /// InteractiveDial, and " GoalsScreen." does not match GoalsHistoryScreen.
    /// </summary>
    static Exception[] ErrorsOfThisJob() => Player.Errors.Where(e => s_Classes.Any(c => e.ToString().Contains(" " + c + "."))).ToArray();

    // ---- Goals ----

    [Fact]
    public void GoalAddedAndCompletedIsStoredOnTheServerAndShowsInHistory()
    {
        using var run = Start();
        Open(run, "GoalsScreen");
        // An empty slot shows its area title, so Goal2's area-02 title shows that the dials have
        // been drawn.
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal2/goalsTitle") == MCP.Text("goals_overview_areatitle02")));

        // Index 1 opens the second slot, Goal2.
        run.Type(ClickDial(1));
        // Dropdown index 2 is stored as goals_area03, as the assert below shows; the area texts
        // count from 01.
        run.Type("set " + Popup + "AreaOption/AreaDropdown 2");
        // The description field must be interactable here, or the set on the next line would not
        // take.
        Assert.True(AppRun.Find(Popup + "PGOption/DescriptionInput").GetComponent<TMP_InputField>().interactable);
        run.Type("set " + Popup + "PGOption/DescriptionInput Walk every day");
        run.Type("click " + Popup + "SaveButton");
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal2/goalsDescription") == "Walk every day"));
        // Goal number 1 matches the second slot the popup was opened from.
        GoalData added = Member(run).goals.Single();
        Assert.Equal((1, "goals_area03", "Walk every day"), (added.goal_number, added.goal_area, added.description));
        Assert.Equal(MCP.Text("goals_area03"), Shown("Canvas/GoalParent/Goal2/goalsTitle"));

        // The dial is dragged by the pointer: no control sets it.
        run.Type(ClickDial(1));
        // A value of 100 is full progress, which turns the save into a completion that asks for
        // confirmation first.
        run.Type("call " + Popup + "ProgressOption/Dial InteractiveDial.SetDialValue 100");
        run.Type("click " + Popup + "SaveButton");
        Assert.Equal(MCP.Text("goals_complete_popovertitle01"), Shown(Confirmation + "Title"));
        // Before confirmation nothing is completed on the server: date_complete still holds the
        // invalid date.
        Assert.Equal(SolriVioUtility.GetInvalidDate(), Member(run).goals.Single().date_complete);
        run.Type("click " + Confirmation + "ConfirmButton");

        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("GoalsHistoryScreen") && GameObject.FindObjectOfType<GoalsHistoryObject>() != null));
        GoalData done = Member(run).goals.Single();
        Assert.Equal(DateTime.Today, done.date_complete.Date);
        // History is newest first: the new 100 comes before the 0 the goal was created with.
        Assert.Equal(new[] { 100, 0 }, LitJson.JsonMapper.ToObject<MCP.Goal.HistoryEntry[]>(done.history_json).Select(h => h.value));
        var row = GameObject.FindObjectOfType<GoalsHistoryObject>();
        Assert.Equal("Walk every day", row.goalGameObject.text);
        // The history row shows today's completion date in the app's date format.
        Assert.Equal(SolriVioUtility.GetDateString(DateTime.Today), row.dateCompletedGameObject.text);
        Assert.Empty(ErrorsOfThisJob());
    }

    [Fact]
    public void ProgressBelowHundredIsSavedAndTheGoalStaysOpen()
    {
        // Goal number 0 fills the first slot, Goal1, with 10 as its only recorded value.
        using var run = Start(a => a.goals.Add(Goal(0, "Read more", SolriVioUtility.GetInvalidDate(), 10)));
        Open(run, "GoalsScreen");
        // The dial's text is the latest history value with a percent sign.
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal1/goalsDial/TextSingle") == "10%"));

        run.Type(ClickDial(0));
        Assert.Equal("Read more", AppRun.Find(Popup + "PGOption/DescriptionInput").GetComponent<TMP_InputField>().text);
        // At 40, under 100, the save goes through with no confirmation step.
        run.Type("call " + Popup + "ProgressOption/Dial InteractiveDial.SetDialValue 40");
        run.Type("click " + Popup + "SaveButton");

        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal1/goalsDial/TextSingle") == "40%"));
        GoalData goal = Member(run).goals.Single();
        // The new 40 is stored ahead of the seeded 10, and the goal stays open.
        Assert.Equal(new[] { 40, 10 }, LitJson.JsonMapper.ToObject<MCP.Goal.HistoryEntry[]>(goal.history_json).Select(h => h.value));
        Assert.Equal(SolriVioUtility.GetInvalidDate(), goal.date_complete);
        Assert.True(AppRun.SceneLoaded("GoalsScreen"));
    }

    [Fact]
    public void CancellingACompletionPutsTheDialBackAndSendsNothing()
    {
        using var run = Start(a => a.goals.Add(Goal(2, "Sleep early", SolriVioUtility.GetInvalidDate(), 60)));
        Open(run, "GoalsScreen");
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal3/goalsDescription") == "Sleep early"));

        run.Type(ClickDial(2));
        run.Type("call " + Popup + "ProgressOption/Dial InteractiveDial.SetDialValue 100");
        run.Type("click " + Popup + "SaveButton");
        // This Cancel belongs to the completion confirmation; the goal popup remains open behind
        // it.
        run.Type("click " + Confirmation + "CancelButton");

        Assert.False(AppRun.Find("Canvas/ConfirmationPopup").activeSelf);
        // The dial goes back to 60%, the last stored value, not the 100 it was set to.
        Assert.Equal("60%", Shown(Popup + "ProgressOption/Dial/TextSingle"));
        // Runs on for a second so that any request that had been sent would reach the store before
        // the checks.
        run.Run(1);
        GoalData goal = Member(run).goals.Single();
        Assert.Equal(SolriVioUtility.GetInvalidDate(), goal.date_complete);
        Assert.Equal(new[] { 60 }, LitJson.JsonMapper.ToObject<MCP.Goal.HistoryEntry[]>(goal.history_json).Select(h => h.value));
    }

    [Fact]
    public void DeletedGoalIsMarkedOnTheServerAndItsDialIsFreed()
    {
        using var run = Start(a => a.goals.Add(Goal(0, "Run 5k", SolriVioUtility.GetInvalidDate(), 30)));
        Open(run, "GoalsScreen");
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal1/goalsDescription") == "Run 5k"));

        run.Type(ClickDial(0));
        // Delete also asks for confirmation before anything is sent.
        run.Type("click " + Popup + "DeleteButton");
        Assert.Equal(MCP.Text("goals_delete_popovertitle01"), Shown(Confirmation + "Title"));
        run.Type("click " + Confirmation + "ConfirmButton");

        // Once the goal is deleted, the slot shows the empty-slot description text again.
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal1/goalsDescription") == MCP.Text("goals_overview_descriptiontitle01")));
        // The goal stays in the store with is_deleted set; it is not removed.
        Assert.True(Member(run).goals.Single().is_deleted);
    }

    [Fact]
    public void HistoryListsOnlyCompletedGoalsNewestCompletionFirst()
    {
        using var run = Start(a =>
        {
            // Goals 0 and 2 were completed nine and two days ago; goal 1 is still open and must
            // not appear in the history.
            a.goals.Add(Goal(0, "Older", DateTime.Today.AddDays(-9), 100));
            a.goals.Add(Goal(1, "Still open", SolriVioUtility.GetInvalidDate(), 50));
            a.goals.Add(Goal(2, "Newer", DateTime.Today.AddDays(-2), 100));
        });
        Open(run, "GoalsScreen");
        // The open goal stays on its dial, which also shows that the goals screen has loaded.
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal2/goalsDescription") == "Still open"));
        run.Type("click Canvas/historyButton");
        // Two rows are expected, one for each completed goal.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("GoalsHistoryScreen") && AppRun.Find("Canvas/Content").transform.childCount == 2));
        run.Run(1);

        var rows = AppRun.Find("Canvas/Content").GetComponentsInChildren<GoalsHistoryObject>();
        // Newer, completed two days ago, comes before Older, completed nine days ago.
        Assert.Equal(new[] { "Newer", "Older" }, rows.Select(r => r.goalGameObject.text));
        Assert.Equal(SolriVioUtility.GetDateString(DateTime.Today.AddDays(-2)), rows[0].dateCompletedGameObject.text);
        // The no-goals message stays hidden while there are rows.
        Assert.False(AppRun.Find("Main Camera/noGoalsGameObject").activeSelf);

        run.Type("click Canvas/BackButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("GoalsScreen") && !AppRun.SceneLoaded("GoalsHistoryScreen")));
    }

    /// <summary>
    /// Each goal popup section has its own info button, with a numbered tooltip title and text.
    /// </summary>
    [Theory]
    [InlineData("AreaOption", "goals_tooltip_title01", "goals_tooltip_text01")]
    [InlineData("PGOption", "goals_tooltip_title02", "goals_tooltip_text02")]
    [InlineData("ProgressOption", "goals_tooltip_title03", "goals_tooltip_text03")]
    public void EachInfoButtonShowsItsTooltip(string option, string title, string text)
    {
        using var run = Start();
        Open(run, "GoalsScreen");
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal1/goalsTitle") == MCP.Text("goals_overview_areatitle01")));
        run.Type(ClickDial(0));

        run.Type("click " + Popup + option + "/InfoButton");
        Assert.True(AppRun.Find("Canvas/ToolTip").activeSelf);
        Assert.Equal(MCP.Text(title), Shown("Canvas/ToolTip/Container/Title"));
        Assert.Equal(MCP.Text(text), Shown("Canvas/ToolTip/Container/Text"));

        // Close shuts the whole goal popup, not just the tooltip.
        run.Type("click " + Popup + "CloseButton");
        Assert.False(AppRun.Find("Canvas/GoalPopup").activeSelf);
    }

    // ---- Weekly commitment ----

    static string Sprite(string day, string indicator) =>
        AppRun.Find("Canvas/DaysContainer/" + day + "/" + indicator).GetComponent<Image>().sprite.name;

    /// <summary>
    /// Any text in the Today label means the days have been drawn; the null check covers the moment
    /// before the component exists.
    /// </summary>
    static bool DaysDrawn() => AppRun.SceneLoaded("WeeklyCommitment_Screen") && AppRun.Find("Canvas/DaysContainer/Today").GetComponent<TextMeshProUGUI>() != null
        && AppRun.Find("Canvas/DaysContainer/Today").GetComponent<TextMeshProUGUI>().text.Length > 0;

    [Fact]
    public void WeeklyScreenTicksTheDaysTheServerHoldsRatingsFor()
    {
        // Ratings per day: one five days ago, four four days ago, two three days ago, none two
        // days ago, three yesterday and two today; none six or seven days ago.
        using var run = Start(a => { Rate(a, 5, 1); Rate(a, 4, 4); Rate(a, 3, 2); Rate(a, 1, 3); Rate(a, 0, 2); });
        Open(run, "WeeklyCommitment_Screen");
        Assert.True(run.RunUntil(DaysDrawn));

        // Day1 is seven days ago, Day7 yesterday; the first rating was five days ago (Day3).
        var expected = new (string day, string one, string two)[]
        {
            ("Day1", "greyedOutTick", "greyedOutTick"), ("Day2", "greyedOutTick", "greyedOutTick"), ("Day3", "cross", "cross"),
            ("Day4", "tick", "tick"), ("Day5", "tick", "cross"), ("Day6", "cross", "cross"), ("Day7", "tick", "cross"),
            ("Today", "tick", "greyedOutTick"),
        };
        // Each tick needs two ratings. Day3's single rating gives no tick, Day5's two give one,
        // Day7's three still give one, and Day4's four give both. Today's second indicator stays
        // greyed, and the days before the first rating are greyed entirely.
        Assert.Equal(expected, expected.Select(e => (e.day, Sprite(e.day, "SessionStatusOne"), Sprite(e.day, "SessionStatusTwo"))));
        // Day4, with both ticks, shows the happy face; Day6, with no ratings, shows the sad face;
        // Day1, before any rating, shows a question mark.
        Assert.True(AppRun.Find("Canvas/DaysContainer/Day4/BackCircle/FrontCircle/HappyFace").activeSelf);
        Assert.True(AppRun.Find("Canvas/DaysContainer/Day6/BackCircle/FrontCircle/SadFace").activeSelf);
        Assert.True(AppRun.Find("Canvas/DaysContainer/Day1/BackCircle/FrontCircle/QuestionMark").activeSelf);
        // Day7's label comes from yesterday's weekday name in lower case, looked up under
        // commitment_week_.
        Assert.Contains(MCP.Text("commitment_week_" + DateTime.Today.AddDays(-1).DayOfWeek.ToString().ToLower()), Shown("Canvas/DaysContainer/Day7"));
        Assert.Contains(MCP.Text("commitment_week_today"), Shown("Canvas/DaysContainer/Today"));

        // The continue button appears later than the days, so it is waited for separately; no XP
        // level popup shows meanwhile.
        Assert.True(run.RunUntil(() => AppRun.Find("Canvas/ContinueButton").activeSelf));
        Assert.False(AppRun.Find("Canvas/XPLevelPopup").activeSelf);
        run.Type("click Canvas/ContinueButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("WeeklyCommitment_Screen")));
        Assert.Empty(ErrorsOfThisJob());
    }

    [Fact]
    public void OnMaintenanceEachDayShowsOneIndicatorAndOneSessionFillsIt()
    {
        using var run = Start(a =>
        {
            // Both the course's maintenance flag and the next product id are set;
            // IsUserOnMaintenance below confirms the app reads the account as on maintenance.
            a.currentCourse.maintenance = true;
            a.nextProductGuid = "maintenance";
            Rate(a, 3, 2); Rate(a, 2, 0); Rate(a, 1, 2);
        });
        Open(run, "WeeklyCommitment_Screen");
        Assert.True(run.RunUntil(DaysDrawn));

        Assert.True(SolriVioUtility.IsUserOnMaintenance());
        // On maintenance the two session indicators are hidden, and the third carries each day's
        // result: Day7's two ratings give a tick, Day6's none a cross.
        Assert.False(AppRun.Find("Canvas/DaysContainer/Day7/SessionStatusOne").activeSelf);
        Assert.False(AppRun.Find("Canvas/DaysContainer/Day7/SessionStatusTwo").activeSelf);
        Assert.Equal("tick", Sprite("Day7", "SessionStatusThree"));
        Assert.True(AppRun.Find("Canvas/DaysContainer/Day7/BackCircle/FrontCircle/HappyFace").activeSelf);
        Assert.Equal("cross", Sprite("Day6", "SessionStatusThree"));
        Assert.True(AppRun.Find("Canvas/DaysContainer/Day6/BackCircle/FrontCircle/SadFace").activeSelf);
    }

    [Fact]
    public void MemberWithNoRatingsHasNoDayMarkedMissed()
    {
        using var run = Start();
        Open(run, "WeeklyCommitment_Screen");
        Assert.True(run.RunUntil(DaysDrawn));
        // With no ratings at all, every day checked, today included, is greyed and shows the
        // question mark rather than a cross.
        foreach (string day in new[] { "Day1", "Day4", "Day7", "Today" })
        {
            Assert.Equal("greyedOutTick", Sprite(day, "SessionStatusOne"));
            Assert.True(AppRun.Find("Canvas/DaysContainer/" + day + "/BackCircle/FrontCircle/QuestionMark").activeSelf);
        }
    }

    /// <summary>
    /// Five days on the course keeps the share button hidden; twenty days shows it.
    /// </summary>
    [Theory]
    [InlineData(5, false)]
    [InlineData(20, true)]
    public void ShareButtonShowsAfterTheFirstWeekAndSharesNameAndCommitment(int daysOnCourse, bool shown)
    {
        using var run = Start(a =>
        {
            // The first course start and the current course start are moved back by the same
            // number of days.
            a.firstCourseStart = DateTime.Today.AddDays(-daysOnCourse);
            a.currentCourse.startDate = DateTime.Today.AddDays(-daysOnCourse);
            Rate(a, 1, 2); Rate(a, 2, 2);
        });
        Open(run, "WeeklyCommitment_Screen");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("WeeklyCommitment_Screen") && AppRun.Find("Canvas/ContinueButton").activeSelf));
        // Runs on half a second so the share button settles after Continue appears.
        run.Run(0.5f);
        Assert.Equal(shown, AppRun.Find("Canvas/ShareButton").activeSelf);
        if (!shown) return;

        // Cleared so that Single below sees only the URL this click opens.
        Application.OpenedURLs.Clear();
        run.Type("click Canvas/ShareButton");
        string url = Assert.Single(Application.OpenedURLs);
        Assert.Contains("/facebookShareCommitmentURL/2?", url);
        // The URL ends with the member's first name and the percentage held in MCP.commitmentDone,
        // with its percent sign encoded as %25.
        Assert.EndsWith("&name=Alice&percent=" + MCP.commitmentDone + "%25", url);
    }

    [Fact]
    public void WeeklyDataThatFailsThreeTimesOffersARetry()
    {
        using var run = Start(a => Rate(a, 1, 4));
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(DashboardReady));
        Account member = Member(run);
        // Removing the account makes the weekly data requests fail until it is put back; Read is
        // used here only to run the removal.
        run.Server.Store.Read(d => d.accounts.Remove(member));
        run.Type("click weeklyCommitmentButton");

        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("WeeklyCommitment_Screen") && GameObject.Find("ErrorPopup(Clone)") != null));
        Assert.False(DaysDrawn());
        // The lambda returns 0 only because Read needs a value; with the account restored, the
        // retry can succeed.
        run.Server.Store.Read(d => { d.accounts.Add(member); return 0; });
        run.Type("click \"ErrorPopup(Clone)/RetryButton\"");
        Assert.True(run.RunUntil(DaysDrawn));
        // Day7's four ratings give both ticks once the retried data arrives.
        Assert.Equal(("tick", "tick"), (Sprite("Day7", "SessionStatusOne"), Sprite("Day7", "SessionStatusTwo")));
        Assert.Null(GameObject.Find("ErrorPopup(Clone)"));
    }

    // ---- Rewards ----

    static Transform Badges() => AppRun.Find("Canvas/BadgeContent").transform;

    [Fact]
    public void RewardsScreenShowsTheBadgesTheServerHolds()
    {
        using var run = Start(a =>
        {
            a.profile.experience = 150;
            // Badges 5 and 3 share a date, so their order falls to the id; 5 is the one not yet
            // viewed.
            a.badges.Add(new EarnedBadge { id = 1, dateAdded = DateTime.Today.AddDays(-10), viewed = 1 });
            a.badges.Add(new EarnedBadge { id = 5, dateAdded = DateTime.Today.AddDays(-2), viewed = 0 });
            a.badges.Add(new EarnedBadge { id = 3, dateAdded = DateTime.Today.AddDays(-2), viewed = 1 });
        });
        Open(run, "Rewards_Screen");
        Assert.True(run.RunUntil(() => Badges().childCount > 0 && Shown("Main Camera/levelText") != ""));
        // Runs on so that the badges' display scale and the stored viewed flags have settled
        // before the checks.
        run.Run(3);

        // Earned badges first (newest day first, then by id), then the rest; the mystery badge (7) is not listed.
        Assert.Equal(new[] { 3, 5, 1, 2, 4, 6, 64, 65, 66, 67, 68, 69, 70, 71 },
            Badges().Cast<Transform>().Select(b => b.GetComponent<Badge>().id));
        // Only earned badges are shown at full scale.
        Assert.Equal(new[] { 3, 5, 1 }, Badges().Cast<Transform>().Where(b => b.Find("BadgeDisplay").localScale == Vector3.one).Select(b => b.GetComponent<Badge>().id));
        // Opening the screen marks every earned badge as viewed, 5 included, and adds no new
        // badge.
        Assert.All(Member(run).badges, b => Assert.Equal(1, b.viewed));
        Assert.Equal(3, Member(run).badges.Count);

        // 150 XP: level 0 takes 100, level 1 another 120.
        Assert.Equal(MCP.Text("badges_xplevel_text01") + " 1", Shown("Main Camera/levelText"));
        // 70 is 220 minus 150: the experience still needed to finish level 1.
        Assert.Equal(MCP.Text("badges_xplevel_text02").ToUpper() + " 70", Shown("Main Camera/xpRequiredText"));
        Assert.True(AppRun.Find("Main Camera/infoButton").activeSelf);
        // The path is quoted because it contains a space.
        run.Type("click \"Main Camera/infoButton\"");
        Assert.True(AppRun.Find("Canvas/ZPInfoPopup").activeSelf);
        run.Type("click Canvas/ZPInfoPopup/Background/CloseButton");
        // After closing, no active ZPInfoPopup remains for Find to return.
        Assert.Null(GameObject.Find("ZPInfoPopup"));
        run.Type("click Canvas/BackButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Rewards_Screen")));
        Assert.Empty(ErrorsOfThisJob());
    }

    [Fact]
    public void BadgeEarnedSinceTheLastVisitIsAwardedAndShown()
    {
        // One rating yesterday earns badge 1 on this visit; it is listed first, and its display
        // reaches full scale within the bound of 5.
        using var run = Start(a => Rate(a, 1, 1));
        Open(run, "Rewards_Screen");
        Assert.True(run.RunUntil(() => Badges().childCount > 0));
        Assert.Equal(1, Badges().GetChild(0).GetComponent<Badge>().id);
        Assert.True(run.RunUntil(() => Badges().GetChild(0).Find("BadgeDisplay").localScale == Vector3.one, 5));
        EarnedBadge earned = Assert.Single(Member(run).badges);
        // The badge is stored as viewed, with today's date, since the award happened during this
        // run.
        Assert.Equal((1, 1, DateTime.Today), (earned.id, earned.viewed, earned.dateAdded.Date));
    }

    /// <summary>
    /// With 0 experience, 100 is needed for the next level; at 20000 the panel shows a different
    /// label and the total instead.
    /// </summary>
    [Theory]
    [InlineData(0, "badges_xplevel_text02", 100)]
    [InlineData(20000, "badges_xplevel_text07", 20000)]
    public void LevelPanelShowsXpToTheNextLevelOrTheTotalAtTheLastLevel(double experience, string label, double figure)
    {
        using var run = Start(a => a.profile.experience = experience);
        Open(run, "Rewards_Screen");
        Assert.True(run.RunUntil(() => Shown("Main Camera/xpRequiredText") != ""));
        Assert.Equal(MCP.Text(label).ToUpper() + " " + figure, Shown("Main Camera/xpRequiredText"));
    }

    [Fact]
    public void BadgePopupOpensAndCloses()
    {
        using var run = Start(a => a.badges.Add(new EarnedBadge { id = 2, dateAdded = DateTime.Today, viewed = 1 }));
        Open(run, "Rewards_Screen");
        Assert.True(run.RunUntil(() => Badges().childCount > 0));

        // Badge objects are named Badge followed by their id.
        run.Type("click Canvas/BadgeContent/Badge2");
        Assert.True(AppRun.Find("Canvas/BadgePopup").activeSelf);
        // The popup title is the badge's title text in upper case.
        Assert.Equal(MCP.Text("badge_title_2").ToUpper(), Shown("Canvas/BadgePopup/Background/Title"));
        run.Type("click Canvas/BadgePopup/Background/DismissButton");
        Assert.False(AppRun.Find("Canvas/BadgePopup").activeSelf);
    }

    [Fact]
    public void GoalAreasShowTheirNamesInTheDropdownAndOnTheDials()
    {
        using var run = Start(a => a.goals.Add(Goal(0, "Walk more", SolriVioUtility.GetInvalidDate(), 10)));
        Open(run, "GoalsScreen");
        Assert.True(run.RunUntil(() => Shown("Canvas/GoalParent/Goal1/goalsDescription") == "Walk more"));
        var areas = AppRun.Find("Canvas/GoalPopup/Background/AreaOption/AreaDropdown").GetComponent<TMP_Dropdown>().options.Select(o => o.text).ToArray();
        // The dropdown lists five areas, and none of their texts may contain "#".
        Assert.Equal(5, areas.Length);
        Assert.All(areas, text => Assert.DoesNotContain("#", text));
        // The seeded goal's area, goals_area02, is shown on the first dial as its looked-up text.
        Assert.Equal(MCP.Text("goals_area02"), Shown("Canvas/GoalParent/Goal1/goalsTitle"));
        Assert.DoesNotContain("#", Shown("Canvas/GoalParent/Goal1/goalsTitle"));
        // Covers every description tag in the static goal category list, not only those on screen.
        Assert.All(GoalsScreen.goalCatList.descTags, tag => Assert.DoesNotContain("#", MCP.Text(tag)));
    }

    [Fact]
    public void EveryBadgeHasATitleAndDescription()
    {
        using var run = Start(a => a.badges.Add(new EarnedBadge { id = 64, dateAdded = DateTime.Today, viewed = 1 }));
        Open(run, "Rewards_Screen");
        Assert.True(run.RunUntil(() => Badges().childCount > 0));
        // Checks every badge in the processing data, not only the one the account has earned.
        Assert.All(MCP.badgeProcessingData, b => Assert.DoesNotContain("#", MCP.Text(b.title_id) + MCP.Text(b.description_id)));

        // Badge 64 was earned at seeding, so its object is listed and can be clicked.
        run.Type("click Canvas/BadgeContent/Badge64");
        Assert.Equal(MCP.Text("badge_title_64").ToUpper(), Shown("Canvas/BadgePopup/Background/Title"));
        Assert.DoesNotContain("#", Shown("Canvas/BadgePopup/Background/Title"));
        Assert.DoesNotContain("#", Shown("Canvas/BadgePopup/Background/BadgeDescription"));
    }
}
