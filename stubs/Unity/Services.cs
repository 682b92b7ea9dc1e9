// Stand-in for Unity's engine services that src calls: Time on the frame clock, Application and
// Screen values, Input fed by the host, PlayerPrefs kept in a file, Debug to the console,
// SystemInfo, Cursor, QualitySettings and Physics2D.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static int frameCount { get; private set; }
        /// <summary>Seconds since the player started, on the frame clock without timeScale (the start paces frames in real time).</summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0f, value); }

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; s_TimeScale = 1f; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * s_TimeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum SystemLanguage { English = 10 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>Every address the app asked the system to open, in order (the stand-in records and prints them).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string unityVersion => "2021.3.0f1";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string persistentDataPath => Folder("persistent");
        public static string dataPath => Folder("data");
        public static string streamingAssetsPath => Path.Combine(Player.ResourcesFolder, "StreamingAssets");
        /// <summary>Set when the app asks to quit; the host ends its loop on it.</summary>
        public static bool QuitRequested { get; internal set; }

        static string Folder(string name)
        {
            string path = Path.Combine(Player.DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            QuitRequested = true;
            Console.WriteLine("[Application.Quit]");
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception e) => Write(e, LogType.Exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type.ToString().ToUpperInvariant() + ": " + text);
            Application.RaiseLog(text, message is Exception e ? e.StackTrace ?? "" : "", type);
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public static class SleepTimeout { public const int NeverSleep = -1; }
    public struct Resolution
    {
        public int width, height;
        public override string ToString() => width + " x " + height;
    }

    /// <summary>The screen is the console: a desktop window whose size the app sets.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public static class Cursor
    {
        /// <summary>The pointer's image is only drawn.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string deviceModel => "Desktop";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string graphicsDeviceName => "None";
    }

    /// <summary>Keys, text and clicks come from the host's typed lines; each holds for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<int> s_Mouse = new HashSet<int>();
        /// <summary>Nothing is drawn, so the pointer has no place on a screen: what it is on is the object a click pointed at.</summary>
        public static Vector3 mousePosition => Vector3.zero;
        /// <summary>The object the last click pointed at and the link of its text it is on (-1 for none), until the frame that sees the press ends.</summary>
        internal static GameObject PointedObject;
        internal static int PointedLink = -1;
        public static string inputString { get; private set; } = "";
        public static bool multiTouchEnabled { get; set; }

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool anyKeyDown => s_Down.Count > 0 || s_Mouse.Count > 0 || inputString.Length > 0;
        public static bool GetKey(KeyCode key) => s_Down.Contains(key);
        public static bool GetMouseButtonDown(int button) => s_Mouse.Contains(button);

        /// <summary>A key press that the next frame's Update sees (the host's "key" line, a test's own press).</summary>
        public static void PressKey(KeyCode key)
        {
            s_Down.Add(key);
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter) inputString += "\r";
        }
        /// <summary>A click that the next frame sees, pointing at target (null for none) and, on a text, at its link of that index.</summary>
        public static void Click(int button, GameObject target, int link = -1) { s_Mouse.Add(button); PointedObject = target; PointedLink = link; }
        public static void Type(string text) { inputString += text; }
        internal static void EndFrame() { s_Down.Clear(); s_Mouse.Clear(); inputString = ""; PointedObject = null; PointedLink = -1; }
    }

    /// <summary>Kept in a JSON file in the run's data folder, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_Values = new Dictionary<string, JsonElement>();
        static string FilePath => Path.Combine(Player.DataFolder, "PlayerPrefs.json");

        internal static void Load()
        {
            s_Values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values, new JsonSerializerOptions { WriteIndented = true }));
        static void Set(string key, object value) { s_Values[key] = JsonSerializer.SerializeToElement(value); Save(); }

        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (s_Values.Remove(key)) Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) =>
            s_Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            s_Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            s_Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
    public class Collider2D : Behaviour { }

    public static class Physics2D
    {
        /// <summary>Nothing is placed on a screen, so a ray from the pointer hits the 2D collider of the object a click pointed at, if it has one.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            GameObject on = Input.PointedObject;
            return new RaycastHit2D { collider = on != null && on.activeInHierarchy ? on.GetComponents<Collider2D>().FirstOrDefault(c => c.enabled) : null };
        }
    }
}
