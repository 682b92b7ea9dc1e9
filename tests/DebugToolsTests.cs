/*
 * Drives the app in a chosen build type and checks its debug tools: the rating stress test stores
 * ratings on the run's own server; the overlay shows network replies, scene loading and the idle
 * logout countdown; the debug-only controls show in Debug and Staging but not Production; the
 * post-processing buttons switch every environment volume. Each test sets MCP.appBuild in
 * beforeBoot, so the build type is fixed before the app starts. It then waits with RunUntil for
 * the scenes and objects it needs before typing commands.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class DebugToolsTests
{
    static string Shown(string path) => AppRun.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Seeds one account, sets the build type, logs in, and returns only once HomeScreen is loaded
    /// and Login_Screen is gone. The caller disposes the returned run with using.
    /// </summary>
    static AppRun LoggedIn(MCP.AppBuild build)
    {
        // MCP.appBuild is static and is set in beforeBoot, so the value is in place before the app
        // boots.
        var run = new AppRun(seed: store => store.AddAccount("alice", "secret"), beforeBoot: () => MCP.appBuild = build);
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
        return run;
    }

    [Theory]
    [InlineData("3", 3)]
    // Zero or less still submits once; what is not a number submits nothing.
    [InlineData("0", 1)]
    [InlineData("three", 0)]
    public void RatingTestsRunOfRatingsIsStoredOnTheServer(string count, int stored)
    {
        using var run = LoggedIn(MCP.AppBuild.Debug);
        // The test scene is opened over the logged-in run, as it is in the editor.
        run.Type("open RatingTest");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("RatingTest")));
        run.Type("set testField " + count);
        run.Type("click stressTestButton");
        // Run(2) gives the submissions time to reach the server before its store is read. The
        // count is taken from the server, not from the app.
        run.Run(2);

        var ratings = run.Server.Store.Find("alice").ratings;
        Assert.Equal(stored, ratings.Count);
        Assert.All(ratings, r => Assert.Equal(("SXXX", 4, 0, 3f, "1.44.012 XXX", "BLAH"), (r.codeID, r.level, r.difficulty, r.rating, r.deviceModel, r.exerciseLevelGUID)));
        // Case "0" stores one rating and shows "Completed 1". Case "three" stores none and leaves
        // the status text empty.
        Assert.Equal(stored > 0 ? "Completed " + stored : "", Shown("RatingTestCanvas/statusText"));
    }

    [Fact]
    public void TheOverlayShowsTheLoggedInSessionsRequestsAndItsLogoutCountdown()
    {
        using var run = new AppRun(seed: store => store.AddAccount("alice", "secret"), beforeBoot: () => MCP.appBuild = MCP.AppBuild.Debug);
        // Typed here rather than by LogIn, which goes on to the next screen and so past the login's reply line.
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Login_Screen") && GameObject.Find("loginParentObj") != null && MCP.cortexVersion != null));
        run.Type("set usernameInputObj alice");
        run.Type("set passwordInputObj secret");
        run.Type("key Return");
        // The login's reply line, against this run's server, while the network panel shows.
        Assert.True(run.RunUntil(() => AppRun.Find("MCP/DebugCanvas/networkDataInfo").activeInHierarchy
            && Shown("MCP/DebugCanvas/networkDataInfo").Contains("[SUCCESS] " + MCP.checkLoginURL)));
        // The login URL begins with this run's server address, which shows the request went to
        // this run's server.
        Assert.StartsWith(run.Server.SiteURL, MCP.checkLoginURL);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("EULA_Screen") && MCP.appEULADisclaimerData != null));
        run.Type("click agreeButton");

        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
        run.Run(10);
        // Once the scene has loaded, its loading line is gone.
        Assert.False(AppRun.Find("MCP/DebugCanvas/sceneLoadingTextObj").activeSelf);
        var idle = GameObject.Find("MCP").GetComponent<Idle>();
        // F0 formats with no decimals, so 299.6 seconds left reads "Logout: 300 sec". Idle is read
        // after the same frames as the text it is compared with.
        Assert.Equal("Logout: " + idle.SecondsTillLogout.ToString("F0") + " sec", Shown("MCP/DebugCanvas/logoutText"));
    }

    [Theory]
    [InlineData(MCP.AppBuild.Debug, true)]
    [InlineData(MCP.AppBuild.Staging, true)]
    [InlineData(MCP.AppBuild.Production, false)]
    public void TheDebugToolsShowOnlyInADebugOrStagingBuild(MCP.AppBuild build, bool shown)
    {
        using var run = new AppRun(seed: store => store.AddAccount("alice", "secret"), beforeBoot: () => MCP.appBuild = build);
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Login_Screen") && GameObject.Find("loginParentObj") != null));
        // The login screen's server switch is DebugOnly.
        Assert.Equal(shown, AppRun.Find("debugButton").activeInHierarchy);
        Assert.Equal(shown, AppRun.Find("cortexInputField").activeInHierarchy);
        run.LogIn("alice", "secret");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("HomeScreen") && !AppRun.SceneLoaded("Login_Screen")));
        run.Run(1);
        // Staging counts as debug too: isDebug is expected true for both Debug and Staging.
        Assert.Equal(shown, MCP.isDebug);
        Assert.Equal(shown, AppRun.Find("MCP/DebugCanvas").activeInHierarchy);
        Assert.Equal(shown, AppRun.Find("UICamera").GetComponent<HomeScreen>().debugInsightButtonObj.activeSelf);
    }

    [Fact]
    public void PostProcessingTweakerFlipsEachEnvironmentsDepthOfFieldAndColourGrading()
    {
        using var run = LoggedIn(MCP.AppBuild.Debug);
        Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectOfType<TopButtons>()?.isInit == true));
        run.Type("click personaliseButton");
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("AvatarPersonalisation") && !AppRun.SceneLoaded("HomeScreen")));
        // Passing true includes inactive children, so volumes of hidden environments are counted
        // and checked too; twelve are expected.
        var volumes = AppRun.Find("Environments").GetComponentsInChildren<UnityEngine.Rendering.PostProcessing.PostProcessVolume>(true);
        Assert.Equal(12, volumes.Length);
        bool DepthOfField(UnityEngine.Rendering.PostProcessing.PostProcessVolume v) =>
            v.profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.DepthOfField d) && d.active;
        bool ColourGrading(UnityEngine.Rendering.PostProcessing.PostProcessVolume v) =>
            v.profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.ColorGrading g) && g.active;
        var depthBefore = volumes.Select(DepthOfField).ToArray();
        run.Type("click depthOfFieldButton");
        // The comparison is per volume and in order: each volume's flag must be the opposite of
        // its own earlier value.
        Assert.Equal(depthBefore.Select(on => !on), volumes.Select(DepthOfField));
        var gradingBefore = volumes.Select(ColourGrading).ToArray();
        run.Type("click colourGradingButton");
        Assert.Equal(gradingBefore.Select(on => !on), volumes.Select(ColourGrading));
    }
}
