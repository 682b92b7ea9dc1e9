/*
 * Drives the login flow end to end through AppRun. Each test seeds accounts or settings in the
 * server's store, boots the app, logs in or clicks through the login screen, then advances frames
 * with RunUntil until a scene or object shows. Results are checked on both sides: in the app's
 * static MCP state and in the server's store, so a test proves what the server recorded as well as
 * what the app shows. Some tests run in stages, such as a Restart that must keep the remembered
 * member, or a version check that has to answer before the login button can turn on.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Reads the text of the TextMeshPro label at the given object path; if the object has no
    /// TextMeshProUGUI, GetComponent gives null and reading its text throws, which fails the test.
    /// </summary>
    static string Shown(string path) => AppRun.Find(path).GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void RightPasswordReachesHomeWithTheMembersProfile()
    {
        // The first name exists only in the store, so finding it in the app below shows the
        // profile came back from the server's login answer.
        using var run = new AppRun(seed: store => { store.AddAccount("alice", "secret"); store.Edit("alice", a => a.firstName = "Alice"); });
        run.LogIn("alice", "secret");
        // Waiting for the login scene to be gone as well marks a finished switch rather than one
        // still in progress.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
        Assert.Equal("Alice", MCP.userInfo.memberProfile.firstName);
        // The app holds the member's guid exactly as the server's store has it.
        Assert.Equal(run.Server.Store.Find("alice").guid, MCP.userInfo.guid);
    }

    [Fact]
    public void WrongPasswordShowsItsFailureTextAndStays()
    {
        using var run = new AppRun(seed: store => store.AddAccount("alice", "secret"));
        run.LogIn("alice", "wrong");
        Assert.True(run.RunUntil(() => GameObject.Find("incorrectUsernameOrPasswordObj") != null));
        // Two more frames give any late scene change time to happen before checking that the app
        // stayed on the login screen.
        run.Run(2);
        Assert.True(AppRun.SceneLoaded("Login_Screen"));
        Assert.False(MCP.loginSuccess);
    }

    /// <summary>
    /// Each refusing login status is paired with the text id its popup must show; the expected text
    /// goes through MCP.Text, so the test follows the localised wording rather than fixed words.
    /// </summary>
    [Theory]
    [InlineData("disabled", "login_popup05_label01")]
    [InlineData("unverified", "login_popup03_label01")]
    public void RefusedAccountShowsWhy(string status, string textId)
    {
        using var run = new AppRun(seed: store => { store.AddAccount("alice", "secret"); store.Edit("alice", a => a.loginStatus = status); });
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => GameObject.Find("loginProblemPopupObj") != null));
        Assert.Equal(MCP.Text(textId), Shown("loginProblemPopupObj/Background/Description"));
        // The refusal leaves the member on the login screen.
        Assert.True(AppRun.SceneLoaded("Login_Screen"));
    }

    [Fact]
    public void NewMemberAgreesOnTheEulaScreenThenGoesHome()
    {
        using var run = new AppRun(seed: store => store.AddAccount("alice", "secret"));
        // With agreeToEula false, LogIn stops at the EULA screen; the next check has no wait, so
        // LogIn must return only once that scene is loaded.
        run.LogIn("alice", "secret", agreeToEula: false);
        Assert.True(AppRun.SceneLoaded("EULA_Screen"));
        // The text shown is the EULA text held by the server.
        Assert.Equal(run.Server.Store.Read(d => d.eula.eulaText), Shown("eulaText"));
        run.Type("click agreeButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen")));
        var account = run.Server.Store.Find("alice");
        // Agreeing stores on the account both the EULA version and the disclaimer version current
        // on the server; the tuples compare the pair in one check.
        Assert.Equal(run.Server.Store.Read(d => (d.eula.eulaVersion, d.eula.disclaimerVersion)), (account.eulaVersion, account.disclaimerVersion));
    }

    [Fact]
    public void CourseDueToArchiveStartsTheNextOneOnLogin()
    {
        using var run = new AppRun(seed: store =>
        {
            store.AddAccount("alice", "secret");
            store.Edit("alice", a =>
            {
                // A current course started 200 days ago is the one due to archive, and the next
                // course is set to begin tomorrow.
                a.currentCourse.startDate = DateTime.Today.AddDays(-200);
                a.nextCourse = new StandIn.Course { id = "next", name = "Next course", startDate = DateTime.Today.AddDays(1) };
            });
        });
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen")));
        var account = run.Server.Store.Find("alice");
        // The next course became current on the server, and its start was moved from tomorrow to
        // today.
        Assert.Equal("next", account.currentCourse.id);
        Assert.Equal(DateTime.Today, account.currentCourse.startDate.Date);
        // With the next course now current, the app holds no next course.
        Assert.Null(MCP.userInfo.nextCourseInfo);
    }

    [Fact]
    public void OutOfDateVersionShowsTheUpdatePopup()
    {
        // No account or login is involved: the stored version check of "0" alone makes the app
        // show the update popup once it starts.
        using var run = new AppRun(seed: store => store.Data.versionCheck = "0");
        Assert.True(run.RunUntil(() => GameObject.Find("outOfDateProblemPopupObj") != null));
        Assert.Equal(MCP.Text("login_popup07_body"), Shown("outOfDateProblemPopupObj/Background/Description"));
    }

    [Fact]
    public void LogRequestNotificationSendsTheLogOnceAndTripsIt()
    {
        using var run = new AppRun(seed: store =>
        {
            store.AddAccount("alice", "secret");
            // The notification starts with hasTripped "0", not yet acted on.
            store.Edit("alice", a => a.notifications.Add(new StandIn.Notification { id = 7, type = "0", hasTripped = "0", subject = "Send your log" }));
        });
        // The log an earlier session of this member left: the app sends it only when there is one.
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "alice"));
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "alice", "Log.txt"), "2026-12-01 10:00:00: earlier error" + Environment.NewLine);
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen")));
        // A separate wait, since the log may be sent after home loads; it passes once the server
        // holds a message of kind log carrying the earlier file's text.
        Assert.True(run.RunUntil(() => run.Server.Store.Find("alice").sentMessages.Exists(m => m.kind == "log" && m.body.Contains("earlier error"))));
        // The server now holds the notification as tripped, "1" in place of the seeded "0".
        Assert.Equal("1", run.Server.Store.Find("alice").notifications[0].hasTripped);
    }

    [Fact]
    public void RememberedMemberIsFilledInAfterARestartAndLogsInWithTheStoredHash()
    {
        using var run = new AppRun(seed: store => store.AddAccount("alice", "secret"));
        // Waits for the login form and the version check's answer before clicking Remember me.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Login_Screen") && GameObject.Find("loginParentObj") != null && MCP.cortexVersion != null));
        run.Type("click rememberMeButtonObj");
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen")));

        // After the restart the form must be filled from what the first session remembered.
        run.Restart();
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Login_Screen") && GameObject.Find("loginParentObj") != null && MCP.cortexVersion != null));
        Assert.Equal("alice", AppRun.Find("usernameInputObj").GetComponent<TMP_InputField>().text);
        // The password field holds six asterisks rather than the password itself, yet pressing
        // Return below still logs in.
        Assert.Equal("******", AppRun.Find("passwordInputObj").GetComponent<TMP_InputField>().text);
        run.Type("key Return");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
    }

    [Theory]
    [InlineData("alice", "", true, false)]
    // Both filled while the server has not yet answered the version check.
    [InlineData("alice", "secret", false, false)]
    [InlineData("alice", "secret", true, true)]
    public void TypingTurnsTheLoginButtonOnOnlyWithBothFieldsFilledOnceTheVersionIsChecked(string username, string password, bool versionChecked, bool on)
    {
        using var run = new AppRun(seed: store => store.AddAccount("alice", "secret"));
        // Waits until the version check request has been sent, seen through UnityWebRequest.Sent,
        // but not for its answer.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Login_Screen") && GameObject.Find("loginParentObj") != null
            && UnityEngine.Networking.UnityWebRequest.Sent.Exists(r => r.url == MCP.checkVersionURL)));
        // The server's answer is taken in on a later frame.
        Assert.Null(MCP.cortexVersion);
        if (versionChecked)
        {
            // Waits for the answer, then one more frame so the login screen has reacted to it.
            Assert.True(run.RunUntil(() => MCP.cortexVersion != null));
            run.Run(1);
        }
        // Unchecked, the lines are typed before a frame passes.
        void Type(string line)
        {
            // run.Type lets frames pass; Device.Run only applies the line, and the check demands
            // that it succeeds with no recorded error.
            if (versionChecked) run.Type(line);
            else Assert.True(run.Device.Run(line) && run.Device.LastError == null);
        }
        if (username.Length > 0) Type("set usernameInputObj " + username);
        if (password.Length > 0) Type("set passwordInputObj " + password);
        // Traced by row: an empty password leaves the button off; both fields filled before the
        // answer leave it off; both filled after the answer turn it on.
        Assert.Equal(on, AppRun.Find("loginButton").GetComponent<UnityEngine.UI.Button>().interactable);
    }
}
