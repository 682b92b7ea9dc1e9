/*
 * Checks the app's start-up. With the server present, the splash gives way to the login screen
 * showing the server's message. Without the server, the splash retries its link request until an
 * error popup offers a retry.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SplashHandsOverToLoginScreenWithTheServersMessage()
    {
        using var run = new AppRun();
        Assert.True(run.RunUntil(() => AppRun.SceneLoaded("Login_Screen") && GameObject.Find("Server Message") != null));
        Assert.False(AppRun.SceneLoaded("Splash_Screen"));
        Assert.Equal(run.Server.Store.Read(d => d.serverMessage), GameObject.Find("Server Message").GetComponent<TMPro.TextMeshProUGUI>().text);
        // The start's requests declare themselves finished before any global coroutine has run.
        Assert.Empty(UnityEngine.StandIn.Player.Errors);
    }

    [Fact]
    public void WithoutTheServerTheSplashRetriesThenOffersTheErrorPopupWhoseRetryTriesAgain()
    {
        using var run = new AppRun(withServer: false);
        Assert.True(run.RunUntil(() => GameObject.Find("RetryButton") != null));
        // Counts the requests sent to the app-links endpoint: four tries come before the popup
        // appears, and each Retry press makes four more.
        int tries = UnityEngine.Networking.UnityWebRequest.Sent.FindAll(r => r.url.EndsWith("Links/GetAppLinks.php")).Count;
        Assert.Equal(4, tries);
        run.Type("click RetryButton");
        Assert.True(run.RunUntil(() => GameObject.Find("RetryButton") != null));
        Assert.Equal(tries + 4, UnityEngine.Networking.UnityWebRequest.Sent.FindAll(r => r.url.EndsWith("Links/GetAppLinks.php")).Count);
        Assert.False(AppRun.SceneLoaded("Login_Screen"));
    }
}
