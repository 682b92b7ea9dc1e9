/*
 * End-to-end tests of the exercise sessions screen. Each test seeds the store with alice marked
 * paid and a one-day schedule, logs in, presses the home screen's activities button and waits for
 * OblavanSessions_Screen. Helpers start an exercise from its overview, wait for the rating canvas
 * and tick one of six rating boxes. Tests check the ratings, strikes and profile fields the server
 * store holds, alongside scene objects, static state on MCP and OblavanSessions, and PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SessionTests
{
    /// <summary>Logs in a member the test marked paid and opens today's session with the home screen's sessions button.</summary>
    static AppRun OpenSession(Action<StandIn.ServerStore> seed = null)
    {
        // The seed runs after the account is added and marked paid, so it can replace the schedule
        // and exercise lists or edit the account.
        var run = new AppRun(seed: store => { store.AddAccount("alice", "secret"); store.MarkPaid("alice"); seed?.Invoke(store); });
        run.LogIn("alice", "secret");
        // The activities button is pressed only once TopButtons is initialised, since the
        // dashboard answers only after its data has arrived.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen") && GameObject.Find("TopButtons")?.GetComponent<TopButtons>().isInit == true));
        run.Type("click activitiesButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("OblavanSessions_Screen") && !AppRun.SceneLoaded("HomeScreen")));
        return run;
    }

    /// <summary>A server whose every day is the given schedule letters with one exercise of each kind.</summary>
    static Action<StandIn.ServerStore> Today(string schedule, params string[] exercises) => store =>
    {
        // Every day uses schedule key "1"; its letters give the order of exercise kinds, e.g. "DF"
        // is one D exercise and then one F exercise.
        store.Data.schedules["1"] = new List<string> { schedule };
        // Each exercise is keyed by its first letter, so Today("DF", "D101", "F101") sets
        // exercises["D"] = ["D101"] and exercises["F"] = ["F101"]; a later id with the same letter
        // replaces an earlier one.
        foreach (string id in exercises) store.Data.exercises[id.Substring(0, 1)] = new List<string> { id };
    };

    /// <summary>
    /// Looked up again on each access, so it follows whichever OblavanSessions is on the current
    /// Main Camera.
    /// </summary>
    static OblavanSessions Session => AppRun.Find("Main Camera").GetComponent<OblavanSessions>();
    /// <summary>
    /// GameObject.Find returns only active objects, so this means the object exists and is active.
    /// </summary>
    static bool Showing(string path) => GameObject.Find(path) != null;
    static bool RatingShown => AppRun.Find("Main Camera/ratingCanvasObj").activeInHierarchy;
    static UnityEngine.UI.Button RatingNext => AppRun.Find("Main Camera/ratingCanvasObj/RatingNextButton").GetComponent<UnityEngine.UI.Button>();
    /// <summary>
    /// The index passed to Rate is the stored rating: 2 ticks JustRightButton and is stored as 2,
    /// and 5 ticks ItHurtButton and is stored as 5.
    /// </summary>
    static readonly string[] RatingBoxes = { "TooEasyButton", "EasyButton", "JustRightButton", "HardButton", "TooHardButton", "ItHurtButton" };
    static string ExerciseShown => AppRun.Find("Main Camera/activityIDTextObjs 0").GetComponent<TMPro.TextMeshProUGUI>().text;

    /// <summary>Presses start once the overview has come in and the start button is on (it waits for the first launch's spoken introduction).</summary>
    static void StartExercise(AppRun run)
    {
        // The rating canvas must be gone too, or the previous exercise's rating would still be up;
        // 60 is the limit passed to RunUntil.
        Assert.True(run.RunUntil(() => Showing("OverviewCanvas/MiddlePanel") && Showing("OverviewCanvas/TextPanel") && !RatingShown, 60));
        run.Run(1);
        Assert.True(run.RunUntil(() => AppRun.Find("OverviewCanvas/MiddlePanel/overviewStartButton").GetComponent<UnityEngine.UI.Button>().interactable, 60));
        run.Type("click OverviewCanvas/MiddlePanel/overviewStartButton");
    }

    static void DoExercise(AppRun run)
    {
        StartExercise(run);
        // The longer limit lets the whole exercise play out until its rating canvas appears.
        Assert.True(run.RunUntil(() => RatingShown, 300));
    }

    /// <summary>Ticks a rating box: the Next button, off until then, turns on; then presses Next.</summary>
    static void Rate(AppRun run, int index)
    {
        // Asserting Next is off first makes the test fail if a box is already ticked.
        Assert.False(RatingNext.interactable);
        run.Type("click \"Main Camera/ratingCanvasObj/RatingBoxes/" + RatingBoxes[index] + "\"");
        Assert.True(AppRun.Find("Main Camera/ratingCanvasObj/RatingBoxes/" + RatingBoxes[index] + "/Ticked").activeInHierarchy);
        Assert.True(RatingNext.interactable);
        run.Type("click \"Main Camera/ratingCanvasObj/RatingNextButton\"");
    }

    [Fact]
    public void PaidMemberDoesTodaysTwoExercisesAndReachesTheWeeklyCommitment()
    {
        using var run = OpenSession(Today("DF", "D101", "F101"));
        DoExercise(run);
        Rate(run, 2);
        DoExercise(run);
        Rate(run, 1);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("WeeklyCommitment_Screen") && !AppRun.SceneLoaded("OblavanSessions_Screen")));

        var account = run.Server.Store.Find("alice");
        // Ratings are stored in the order done, each with its box index as the value.
        Assert.Equal(new[] { ("D101", 2f), ("F101", 1f) }, account.ratings.Select(r => (r.codeID, r.rating)));
        Assert.Equal(2, account.profile.todaysExerciseCount);
        // Ratings below the hurt box add no strike entries.
        Assert.Empty(account.strikes.SelectMany(s => s.entries));
        Assert.True(WeeklyCommitmentScreen.fromSessions);
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(2, true)]
    public void RatingAboveFourGoesThroughTheHurtStrikes(int strikesBefore, bool locked)
    {
        using var run = OpenSession(store =>
        {
            Today("DF", "D101", "F101")(store);
            // Adds strikesBefore entries to the last strike list, so 2 earlier strikes plus the
            // one this rating adds makes three.
            store.Edit("alice", a => a.strikes.Last().entries.AddRange(Enumerable.Range(0, strikesBefore).Select(i => new StandIn.StrikeEntry { exCode = "D101", sessionNumber = 1 })));
        });
        DoExercise(run);
        Rate(run, 5);
        Assert.True(AppRun.Find("Main Camera/unableToPerformExercisePopupObj").activeInHierarchy);
        // Gives the app time to send anything, so an empty rating list shows that nothing is
        // stored before the popup is confirmed.
        run.Run(1);
        Assert.Empty(run.Server.Store.Find("alice").ratings);

        run.Type("click \"Main Camera/unableToPerformExercisePopupObj/confirmButton\"");
        Assert.True(run.RunUntil(() => run.Server.Store.Find("alice").ratings.Count == 1));
        var account = run.Server.Store.Find("alice");
        Assert.Equal(5f, account.ratings[0].rating);
        Assert.Equal(strikesBefore + 1, account.strikes.Last().entries.Count);
        Assert.Equal("D101", account.strikes.Last().entries.Last().exCode);

        // Three strikes lock the member out, and the app returns home with a nonzero lock_status;
        // with one strike the session moves on to F101 unlocked.
        if (locked)
        {
            Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("OblavanSessions_Screen")));
            Assert.NotEqual(0, MCP.ratingHurtStrikesInfo.lock_status);
        }
        else
        {
            Assert.True(run.RunUntil(() => Showing("OverviewCanvas/MiddlePanel") && !RatingShown));
            Assert.Equal("F101", Session.currentActivityV2.id);
            Assert.Equal(0, MCP.ratingHurtStrikesInfo.lock_status);
        }
    }

    /// <summary>The exercise's components and code reach the avatar's animator, whose states set the props the
    /// avatar's setters then show.</summary>
    [Theory]
    [InlineData("DF", "D101", "O1Enable")]
    [InlineData("SD", "S104", "ChairShow TableShow PenShow")]
    [InlineData("SD", "S103", "ChairShow TableShow MugShow")]
    [InlineData("FD", "F105", "BeanBag1Show BeanBag2Show BeanBagRootStandingCorrect")]
    [InlineData("FD", "F107", "EyesClosed")]
    [InlineData("FD", "F103", "ArrowShow")]
    public void ExerciseSetsUpTheAvatar(string schedule, string exercise, string bools)
    {
        // The second exercise id is the schedule's second letter plus "101", e.g. "SD" gives
        // "D101", so the day always has a second exercise after the tested one.
        using var run = OpenSession(Today(schedule, exercise, schedule[1] + "101"));
        StartExercise(run);
        string[] names = bools.Split(' ');
        // Waits until every named bool is set on the initialised animator, within a limit of 120.
        Assert.True(run.RunUntil(() => Session.currentAnimator.isInitialized && names.All(Session.currentAnimator.GetBool), 120));
        // Lets the avatar's setters catch up with the animator before the props are read.
        run.Run(0.5f);
        var props = new Dictionary<string, string>
        {
            ["ChairShow"] = "Female01_Rig/Chair", ["TableShow"] = "Female01_Rig/Female01_table_Mesh", ["MugShow"] = "Female01_Rig/Female01_Mesh_Mug",
            ["PenShow"] = "Female01_Rig/PenHand", ["BeanBag1Show"] = "Female01_Rig/Beanbag1", ["BeanBag2Show"] = "Female01_Rig/Beanbag2",
            ["ArrowShow"] = "Female01/arrowObject",
        };
        Transform avatar = Session.currentAnimator.transform.parent;
        foreach (var prop in props)
            Assert.Equal(names.Contains(prop.Key), avatar.Find(prop.Value).gameObject.activeInHierarchy);
        // Plays the exercise out to its rating before the run is disposed.
        Assert.True(run.RunUntil(() => RatingShown, 300));
    }

    [Theory]
    [InlineData(0, "Main Camera/equipmentPopup/equipmentOnButton", 1, "D102", "D101")]
    [InlineData(1, "OverviewCanvas/MiddlePanel/equipmentOffButton", 0, "D101", "D102")]
    public void EquipmentPopupSwitchesBetweenTheExerciseAndItsAlternative(int modeBefore, string button, int modeAfter, string before, string after)
    {
        using var run = OpenSession(store =>
        {
            Today("DF", "F101")(store);
            // The D kind has two entries: with equipmentMode 0 the session starts on D102 and
            // shows the popup, and with mode 1 it starts on D101.
            store.Data.exercises["D"] = new List<string> { "D101", "D102" };
            store.Edit("alice", a => a.profile.equipmentMode = modeBefore);
        });
        // The popup comes with the end of the start-up chain, when the waiting popup goes.
        Assert.True(run.RunUntil(() => Showing("OverviewCanvas/MiddlePanel") && !AppRun.Find("Main Camera/waitingPopup").activeInHierarchy));
        // A short extra run lets the popup appear after the waiting popup goes.
        run.Run(0.1f);
        Assert.Equal(before, Session.currentActivityV2.id);
        Assert.Equal(modeBefore == 0, AppRun.Find("Main Camera/equipmentPopup").activeInHierarchy);

        run.Type("click \"" + button + "\"");
        Assert.True(run.RunUntil(() => Session.currentActivityV2.id == after));
        // The switch is stored on the server: equipmentOnButton sets mode 1 and moves to D101,
        // while equipmentOffButton sets mode 0 and moves to D102.
        Assert.Equal(modeAfter, run.Server.Store.Find("alice").profile.equipmentMode);
        Assert.Equal(modeAfter == 0, AppRun.Find("Main Camera/equipmentPopup").activeInHierarchy);
        DoExercise(run);
        Rate(run, 2);
        Assert.True(run.RunUntil(() => run.Server.Store.Find("alice").ratings.Count == 1));
        // The rating is stored under the exercise switched to, not the one the session started
        // with.
        Assert.Equal(after, run.Server.Store.Find("alice").ratings[0].codeID);
    }

    [Fact]
    public void FirstBoostTeachesTheMentalTaskThenTheExerciseIsRatedWithItsBoost()
    {
        using var run = OpenSession(store =>
        {
            Today("DF", "D101", "F101")(store);
            // Two earlier ratings of D101 at 2, one on each of the two previous days.
            store.Edit("alice", a => a.ratings.AddRange(Enumerable.Range(1, 2).Select(day => new StandIn.Rating { codeID = "D101", rating = 2, timeStamp = DateTime.Now.AddDays(-day) })));
        });
        StartExercise(run);
        // The first boost is marked seen on the server while the exercise runs, and the mental
        // task canvas opens.
        Assert.True(run.RunUntil(() => run.Server.Store.Find("alice").profile.seenOblavanBoost == 1, 300));
        Assert.True(AppRun.Find("MentalTaskCanvas").activeInHierarchy);
        // The task shown must be one of the lines of the mental tasks list read from the test's
        // base directory.
        Assert.Contains(AppRun.Find("Main Camera/mentalTasksTextObj").GetComponent<TMPro.TextMeshProUGUI>().text,
            System.IO.File.ReadAllLines(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources/Text/mentaltasks_list_v2.txt")));
        run.Type("click MentalTaskCanvas/StartButton");
        Assert.True(run.RunUntil(() => RatingShown, 300));
        Rate(run, 2);
        Assert.True(run.RunUntil(() => run.Server.Store.Find("alice").ratings.Count == 3));
        // Three ratings in all: the two seeded ones plus this one, which carries the boost flag.
        Assert.Equal(1, run.Server.Store.Find("alice").ratings.Last().oblavanBoostOn);
    }

    [Fact]
    public void PausingThenLeavingMidExerciseGoesHomeWithoutARating()
    {
        using var run = OpenSession(Today("DF", "D101", "F101"));
        StartExercise(run);
        // Waits until the exercise is under way, with the D exercise bool set on the animator,
        // before pausing.
        Assert.True(run.RunUntil(() => Showing("ActivityCanvas/MainDisplayElements") && Session.currentAnimator.GetBool("DExercise")));
        run.Run(2);
        run.Type("click \"Main Camera/pauseButton\"");
        // One frame lets the pause take effect, so the pause canvas is up and time is stopped.
        run.Run(AppRun.FrameSeconds);
        Assert.True(AppRun.Find("Main Camera/pauseCanvas").activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);

        run.Type("click \"Main Camera/pauseCanvas/pauseQuitButtonObj\"");
        Assert.True(AppRun.Find("Main Camera/leavingSessionsCanvas").activeInHierarchy);
        run.Type("click \"Main Camera/leavingSessionsCanvas/leaveButton\"");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("OblavanSessions_Screen")));
        // Leaving restores normal time, stores no rating and hides the current avatar.
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(run.Server.Store.Find("alice").ratings);
        Assert.False(AvatarController.Instance.currentAvatar.activeSelf);
    }

    [Fact]
    public void ExerciseTesterGoesStraightToSessionsSearchesAnExerciseAndRestartsWithoutSaving()
    {
        // This account is not marked paid; its exerciseTester flag sends it straight from login to
        // sessions without the home screen.
        using var run = new AppRun(seed: store => { store.AddAccount("tester", "secret"); store.Edit("tester", a => a.exerciseTester = true); });
        run.LogIn("tester", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("OblavanSessions_Screen") && !AppRun.SceneLoaded("Login_Screen")));
        Assert.False(AppRun.SceneLoaded("HomeScreen"));
        Assert.True(run.RunUntil(() => Showing("OverviewCanvas/MiddlePanel"), 60));
        Assert.Equal("D101", ExerciseShown);

        // A group's text that ends with the separator still closes its group: the overview numbers each group's own lines.
        string[] groups = OblavanSessions.activityMatrixV2.exercises.First(e => e.id == "F101").exerciseGroupsText;
        // Edits the loaded matrix in memory, so the first group ends in the separator.
        groups[0] += "|";
        run.Type("set searchInputObj F101");
        run.Type("click \"Main Camera/searchButton\"");
        Assert.Equal("F101", ExerciseShown);
        var steps = AppRun.Find("OverviewCanvas/TextPanel/Scroll View/Viewport/Content/ScrollParent").GetComponentsInChildren<TMPro.TextMeshProUGUI>(true)
            .Where(t => t.transform.parent.name == "ScrollParent").Select(t => t.text);
        // Each group becomes one step text, with its trailing separator dropped and the rest
        // turned into line breaks, e.g. "a|b|" shows as "a\nb".
        Assert.Equal(groups.Select(g => g.TrimEnd('|').Replace('|', '\n')), steps);
        DoExercise(run);
        Rate(run, 2);
        Assert.True(run.RunUntil(() => !RatingShown && Showing("OverviewCanvas/MiddlePanel")));
        // After rating, the tester is back on the same exercise's overview and nothing is stored.
        Assert.Equal("F101", ExerciseShown);
        Assert.Empty(run.Server.Store.Find("tester").ratings);
    }

    [Fact]
    public void MusicAndPromptTogglesAreKeptAndThePosterTogglesOnAPosterGroup()
    {
        using var run = OpenSession(Today("FD", "F103", "D101"));
        StartExercise(run);
        Assert.True(run.RunUntil(() => Showing("ActivityCanvas/MainDisplayElements") && Session.currentAnimator.GetBool("FExercise")));
        var poster = AppRun.Find("posterDisplayManager").GetComponent<OblavanSessions_PosterDisplay>();
        // The poster starts off, and each press of its button flips it.
        Assert.False(poster.IsPosterDisplayOn());
        run.Type("click \"Main Camera/posterToggleButton\"");
        Assert.True(poster.IsPosterDisplayOn());
        run.Type("click \"Main Camera/posterToggleButton\"");
        Assert.False(poster.IsPosterDisplayOn());

        string music = MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.MUSIC_IN_SESSIONS);
        string prompts = MCP.PlayerPrefsManager.GetPlayerPrefsIdentifier(MCP.PlayerPrefsManager.PlayerPrefsIdentifier.PROMPTS_IN_SESSIONS);
        // Music is read with a default of 1 and prompts with the default of 0 when the key is
        // unset, so an unset key compares against the value shown as on or off.
        int musicBefore = PlayerPrefs.GetInt(music, 1), promptsBefore = PlayerPrefs.GetInt(prompts);
        run.Type("click \"Main Camera/musicButtonImage\"");
        run.Type("click \"Main Camera/promptsAudioButtonImage\"");
        // Each button flips its stored value, e.g. music 1 becomes 0 and prompts 0 becomes 1.
        Assert.Equal((1 - musicBefore, 1 - promptsBefore), (PlayerPrefs.GetInt(music), PlayerPrefs.GetInt(prompts)));
    }
}
