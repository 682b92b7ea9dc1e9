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
    }
}
