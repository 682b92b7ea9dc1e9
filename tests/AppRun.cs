// One run of the program as the host starts it: a fresh start of the app (its static state as at
// launch), the scene list, the player loop stepped frame by frame, the server stand-in in-process.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.SceneManagement;
using StandIn;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class AppRun : IDisposable
{
    public const float FrameSeconds = 1f / 30f;
    public readonly StandInServer Server;
    public readonly Device Device = new Device(Console.Out);
    readonly string m_Folder = Path.Combine(Path.GetTempPath(), "app-run-" + Guid.NewGuid().ToString("N"));
    readonly Action m_BeforeBoot;

    /// <summary>Starts the server stand-in (unless withServer is false) and the program at startScene; beforeBoot runs
    /// once the app's static state is reset, before the first scene loads (e.g. to set the build).</summary>
    public AppRun(bool withServer = true, string startScene = "Splash_Screen", Action<ServerStore> seed = null, Action beforeBoot = null)
    {
        Directory.CreateDirectory(m_Folder);
        m_BeforeBoot = beforeBoot;
        if (withServer)
        {
            Server = StandInServer.Start(0, Path.Combine(m_Folder, "server-data.json"));
            seed?.Invoke(Server.Store);
        }
        Launch(startScene);
    }

    /// <summary>Quits the program and starts it again at Splash_Screen over the same data folder (its PlayerPrefs kept); the server keeps running.</summary>
    public void Restart()
    {
        Player.Shutdown();
        Launch("Splash_Screen");
    }

    void Launch(string startScene)
    {
        ResetStatics(typeof(GameObject).Assembly);
        ResetStatics(typeof(MCP).Assembly);
        ResetStatics(typeof(OneSignalSDK.OneSignal).Assembly);
        // The settings file points at this machine's server; the test's server has its own port.
        MCP.debugServer = MCP.stagingServer = MCP.productionServer = Server?.SiteURL ?? "http://127.0.0.1:9/";
        Player.SettleRequests = true;
        m_BeforeBoot?.Invoke();
        Player.Boot(Path.Combine(AppContext.BaseDirectory, "SceneList.json"), startScene, Path.Combine(m_Folder, "app"));
    }

    /// <summary>Steps frames until the condition holds or the frame clock passes the limit.</summary>
    public bool RunUntil(Func<bool> condition, float seconds = 120f)
    {
        for (float t = 0; t < seconds; t += FrameSeconds)
        {
            if (condition()) return true;
            Player.Step(FrameSeconds);
        }
        return condition();
    }

    public void Run(float seconds) => RunUntil(() => false, seconds);

    /// <summary>Types a line at the device, as a user does at the started program, and lets a frame pass.</summary>
    public void Type(string line)
    {
        Assert.True(Device.Run(line));
        Assert.Null(Device.LastError);
        Player.Step(FrameSeconds);
    }

    /// <summary>Waits for the login form, types the username and password and clicks the login button. When the login goes on to
    /// the EULA screen, waits for its text and agrees there as the member would, until it closes (unless agreeToEula is false).</summary>
    public void LogIn(string username, string password, bool agreeToEula = true)
    {
        Assert.True(RunUntil(() => SceneLoaded("Login_Screen") && GameObject.Find("loginParentObj") != null && MCP.cortexVersion != null));
        Type("set usernameInputObj " + username);
        Type("set passwordInputObj " + password);
        Type("click loginButton");
        RunUntil(() => new[] { "EULA_Screen", "OnboardingChecklist", "HomeScreen", "OblavanSessions_Screen" }.Any(SceneLoaded)
            || GameObject.Find("incorrectUsernameOrPasswordObj") != null || GameObject.Find("loginProblemPopupObj") != null);
        if (!SceneLoaded("EULA_Screen")) return;
        Assert.True(RunUntil(() => MCP.appEULADisclaimerData != null));
        if (!agreeToEula) return;
        Type("click agreeButton");
        Assert.True(RunUntil(() => !SceneLoaded("EULA_Screen")));
    }

    public static bool SceneLoaded(string name) => SceneManager.GetSceneByName(name).isLoaded;

    public static GameObject Find(string path) => Device.Find(path);

    public static string Screen() => Device.List();

    public void Dispose()
    {
        Player.Shutdown();
        Server?.Dispose();
        try { Directory.Delete(m_Folder, true); } catch (IOException) { }
    }

    /// <summary>What a new process starts with: every static field of the assembly's types at its default, then each
    /// type's static initialiser run again (called as a method, since the runtime runs it only once by itself).</summary>
    static void ResetStatics(Assembly assembly)
    {
        foreach (Type type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains('<') && !t.IsEnum && !t.IsInterface))
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            if (type.TypeInitializer == null) continue;
            var rerun = new DynamicMethod("rerun", null, System.Type.EmptyTypes, type.Module, true);
            ILGenerator il = rerun.GetILGenerator();
            il.Emit(OpCodes.Call, type.TypeInitializer);
            il.Emit(OpCodes.Ret);
            rerun.Invoke(null, null);
        }
    }
}
