// Stand-in for UnityEngine.SceneManagement: scenes come from the scene list; a load finishes
// in a later frame of the player loop, single loads unload every other scene, additive ones add.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public int handle => m_Data?.handle ?? 0;
        public string name => m_Data?.name;
        public string path => m_Data == null ? null : "Assets/Scenes/" + m_Data.name + ".unity";
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;
        /// <summary>
        /// An invalid scene gives an empty array here, and a scene that is not loaded still gives
        /// its roots; Unity throws an ArgumentException in both cases.
        /// </summary>
        public GameObject[] GetRootGameObjects() => m_Data?.roots.ToArray() ?? new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Loaded scenes, without the DontDestroyOnLoad scene, as Unity counts them.</summary>
        static SceneData[] Loaded => Player.Scenes.Where(s => s.buildIndex >= 0 && s.isLoaded).ToArray();
        public static int sceneCount => Loaded.Length;
        public static Scene GetSceneAt(int index) => new Scene(Loaded[index]);
        public static Scene GetActiveScene() => new Scene(Player.ActiveSceneData);
        /// <summary>
        /// Only an exact name matches here; Unity also finds a loaded scene by its path as shown in
        /// the build settings, without the .unity extension.
        /// </summary>
        public static Scene GetSceneByName(string name) => new Scene(Loaded.FirstOrDefault(s => s.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            var data = Loaded.FirstOrDefault(s => s.handle == scene.handle);
            if (data == null) return false;
            Player.ActiveSceneData = data;
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!SceneList.Has(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            // A load takes at least a frame: in the frame it is asked for, its progress is still 0.
            int askedIn = Time.frameCount;
            var op = new AsyncOperation { finish = () => Player.LoadSceneNow(sceneName, mode == LoadSceneMode.Additive), ready = () => Time.frameCount > askedIn };
            Player.PendingOperations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = Loaded.FirstOrDefault(s => s.handle == scene.handle);
            if (data == null) throw new ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation { finish = () => { if (data.isLoaded) Player.UnloadNow(data); } };
            Player.PendingOperations.Add(op);
            return op;
        }

        internal static void RaiseLoaded(SceneData scene, bool additive) =>
            Player.Guard(() => sceneLoaded?.Invoke(new Scene(scene), additive ? LoadSceneMode.Additive : LoadSceneMode.Single));
    }
}
