// Stand-in for Unity's player loop: scenes, message order (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy), coroutines and the frame clock. The host and the
// tests drive it: Boot once, then Step a frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class SceneData
    {
        static int s_NextHandle;
        public readonly int handle = ++s_NextHandle;
        public string name;
        public int buildIndex = -1;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public static class Player
    {
        internal static readonly List<SceneData> Scenes = new List<SceneData>();
        /// <summary>Every loaded scene, the DontDestroyOnLoad one included, for the host's listing and the tests.</summary>
        public static IReadOnlyList<SceneManagement.Scene> LoadedScenes => Scenes.Where(s => s.isLoaded).Select(s => new SceneManagement.Scene(s)).ToList();
        internal static SceneData ActiveSceneData;
        static SceneData s_DontDestroy;
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        internal static readonly List<AsyncOperation> PendingOperations = new List<AsyncOperation>();
        internal static readonly List<Action> FrameHooks = new List<Action>();

        /// <summary>Every exception the project's code threw inside a message, coroutine or callback, as Unity would log it.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>When true, Step waits for web requests in flight at its start (those sent between steps, as by a typed line)
        /// and at its end (those its frame sent), so a frame-stepped run does not depend on network timing and the server has
        /// handled every request by the time a test looks between steps.</summary>
        public static bool SettleRequests;
        public static string DataFolder { get; private set; }
        static string s_ResourcesFolder;
        public static string ResourcesFolder { get => s_ResourcesFolder ?? Path.Combine(AppContext.BaseDirectory, "Resources"); private set => s_ResourcesFolder = value; }
        public static bool Running { get; private set; }

        /// <summary>Loads the scene list and the first scene: what the engine does when the player starts.</summary>
        public static void Boot(string sceneListPath, string firstScene, string dataFolder, string resourcesFolder = null)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            ResourcesFolder = resourcesFolder;
            SceneList.Load(sceneListPath);
            Networking.UnityWebRequest.Sent.Clear();
            PlayerPrefs.Load();
            Time.Reset();
            Running = true;
            s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
            Scenes.Add(s_DontDestroy);
            LoadSceneNow(firstScene, false);
        }

        /// <summary>Ends the run: OnApplicationQuit, then every object is destroyed and the state cleared for a new Boot.</summary>
        public static void Shutdown()
        {
            if (!Running) return;
            foreach (var mb in s_Behaviours.ToList()) Messages.Call(mb, "OnApplicationQuit");
            foreach (var scene in Scenes.ToList()) foreach (var go in scene.roots.ToList()) DestroyNow(go);
            PlayerPrefs.Save();
            Scenes.Clear(); s_Behaviours.Clear(); s_StartQueue.Clear(); s_Destroys.Clear(); PendingOperations.Clear();
            FrameHooks.Clear(); Coroutines.Clear(); Resources.Clear(); Errors.Clear();
            ActiveSceneData = null;
            Running = false;
        }

        /// <summary>One frame of the player loop, with deltaTime seconds on the frame clock.</summary>
        public static void Step(float deltaTime)
        {
            if (SettleRequests) Networking.UnityWebRequest.WaitForAll(TimeSpan.FromSeconds(30));
            Time.Advance(deltaTime);
            foreach (var op in PendingOperations.ToList()) { op.Poll(); if (op.isDone) PendingOperations.Remove(op); }
            RunStarts();
            foreach (var mb in s_Behaviours.ToList())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Messages.Call(mb, "Update");
            Coroutines.Resume(Coroutines.Phase.Update);
            foreach (var hook in FrameHooks.ToList()) Guard(hook);
            foreach (var mb in s_Behaviours.ToList())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Messages.Call(mb, "LateUpdate");
            if (GUI.StartEventPass()) { CallOnGUI(); GUI.EndEventPass(); }
            CallOnGUI();
            GUI.EndFrame();
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            foreach (var d in s_Destroys.ToList())
                if (d.at <= Time.time) { s_Destroys.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
            if (SettleRequests) Networking.UnityWebRequest.WaitForAll(TimeSpan.FromSeconds(30));
        }

        static void CallOnGUI()
        {
            foreach (var mb in s_Behaviours.ToList())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Messages.Call(mb, "OnGUI");
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var queue = s_StartQueue.ToList();
                s_StartQueue.Clear();
                foreach (var mb in queue)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    if (Messages.Call(mb, "Start") is IEnumerator e) Coroutines.Start(mb, e);
                }
            }
        }

        // ---- objects becoming live, active, enabled or destroyed ----

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.m_Awoken) return;
            mb.m_Awoken = true;
            s_Behaviours.Add(mb);
            Messages.Call(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) return;
            Messages.Call(mb, "OnEnable");
            if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; s_StartQueue.Add(mb); }
        }

        /// <summary>Awake and OnEnable for every component of an object tree that has just become active in a scene.</summary>
        internal static void Activate(GameObject root)
        {
            var objects = root.transform.SelfAndDescendants(false).ToList();
            foreach (var go in objects)
                foreach (var c in go.m_Components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed || !go.activeInHierarchy) continue;
                    Awaken(mb);
                    Enable(mb);
                }
            foreach (var go in objects)
                foreach (var c in go.m_Components)
                    if (c is IActivationListener l && !c.m_Destroyed && go.activeInHierarchy) l.OnActivated(true);
        }

        /// <summary>OnDisable for an object tree that has just stopped being active; children inactive themselves were already off.</summary>
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToList())
            {
                if (c is IActivationListener l) l.OnActivated(false);
                if (!(c is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed) continue;
                Coroutines.Stop(mb, _ => true);
                if (mb.enabled) Messages.Call(mb, "OnDisable");
            }
            foreach (var child in go.transform.m_Children.ToList()) if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (active) Activate(go); else Deactivate(go);
        }

        internal static void ComponentAdded(Component c)
        {
            // Awake runs at once even when the object is inactive in the hierarchy (Enable then
            // skips OnEnable), whereas Unity holds Awake for a component added to an inactive
            // object until that object becomes active.
            if (c is MonoBehaviour mb) { Awaken(mb); Enable(mb); }
            if (c is IActivationListener l) l.OnActivated(true);
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            // Enabling a component here calls Awake even on an object that is inactive in the
            // hierarchy; Unity does not call Awake until the object becomes active.
            if (enabled) { Awaken(mb); Enable(mb); }
            else if (mb.m_Awoken) Messages.Call(mb, "OnDisable");
        }

        internal static void ParentChanged(GameObject go, bool wasLive, bool wasActive)
        {
            bool live = go.IsLive, active = go.activeInHierarchy;
            if (live && active && (!wasLive || !wasActive)) Activate(go);
            else if (wasLive && wasActive && (!live || !active)) Deactivate(go);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (obj is Transform) throw new UnityException("Destroying the transform component is not permitted.");
            // The object is only queued here, and Step destroys it after the frame's OnGUI calls
            // and end-of-frame coroutines. Unity carries out an undelayed Destroy after the
            // current Update loop and before rendering, so end-of-frame code sees the object still
            // alive here but not in Unity.
            s_Destroys.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var c in go.transform.m_Children.ToList()) DestroyNow(c.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var c in go.m_Components.ToList()) DestroyComponent(c, active);
                if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
                go.m_Scene?.roots.Remove(go);
                go.m_Destroyed = true;
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is IActivationListener l && active) l.OnActivated(false);
            if (c is MonoBehaviour mb && mb.m_Awoken)
            {
                Coroutines.Stop(mb, _ => true);
                if (active && mb.enabled) Messages.Call(mb, "OnDisable");
                Messages.Call(mb, "OnDestroy");
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            if (go.m_Scene == null || go.m_Scene == s_DontDestroy) return;
            go.m_Scene.roots.Remove(go);
            go.m_Scene = s_DontDestroy;
            s_DontDestroy.roots.Add(go);
        }

        // ---- finding ----

        internal static IEnumerable<GameObject> LiveGameObjects(bool includeInactive) =>
            Scenes.Where(s => s.isLoaded).SelectMany(s => s.roots.ToList()).SelectMany(r => r.transform.SelfAndDescendants(includeInactive));

        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            foreach (var go in LiveGameObjects(includeInactive))
            {
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToList()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindActive(string path)
        {
            string[] parts = path.TrimStart('/').Split('/');
            foreach (var go in LiveGameObjects(false))
                if (go.name == parts[0])
                {
                    if (parts.Length == 1) return go;
                    var t = go.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }

        // ---- scenes ----

        internal static SceneData LoadSceneNow(string name, bool additive)
        {
            if (!SceneList.Has(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the scene list");
            if (!additive)
                foreach (var s in Scenes.Where(s => s != s_DontDestroy).ToList()) UnloadNow(s);
            var scene = new SceneData { name = name, buildIndex = SceneList.BuildIndex(name) };
            Scenes.Add(scene);
            if (!additive || ActiveSceneData == null) ActiveSceneData = scene;
            SceneList.Build(scene);
            scene.isLoaded = true;
            foreach (var root in scene.roots.ToList()) if (root.activeInHierarchy) Activate(root);
            SceneManagement.SceneManager.RaiseLoaded(scene, additive);
            return scene;
        }

        internal static void UnloadNow(SceneData scene)
        {
            foreach (var go in scene.roots.ToList()) DestroyNow(go);
            scene.isLoaded = false;
            Scenes.Remove(scene);
            if (ActiveSceneData == scene) ActiveSceneData = Scenes.FirstOrDefault(s => s != s_DontDestroy);
        }

        internal static void Log(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Runs the project's code as Unity does: an exception it throws is logged and the frame goes on.</summary>
        public static void Guard(Action code)
        {
            try { code(); }
            catch (Exception e) { Log(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }
    }

    /// <summary>Implemented by the stand-in's own components that act while their object is active (an Animator, a playing AudioSource).</summary>
    internal interface IActivationListener { void OnActivated(bool active); }

    /// <summary>Calls a message (Awake, Update...) by name, as Unity does.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
                if (m != null) break;
            }
            return s_Cache[(type, name)] = m;
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Player.Log(e.InnerException ?? e);
                return null;
            }
        }
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, EndOfFrame }
        static readonly List<Coroutine> s_Running = new List<Coroutine>();
        sealed class Deadline { public float at; }

        internal static void Clear() => s_Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            s_Running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Running.Where(c => c.owner == (object)owner && which(c)).ToList()) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            s_Running.Remove(c);
            foreach (var w in s_Running.Where(w => w.waitingOn == c).ToList()) { w.waitingOn = null; Advance(w); }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Player.Log(e); Finish(c); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is Coroutine other && other.done) continue;
                c.waitingOn = y switch
                {
                    WaitForSeconds w => new Deadline { at = Time.time + w.seconds },
                    _ => y,
                };
                c.waitFrame = Time.frameCount;
                c.waitFromEndOfFrame = s_InEndOfFrame;
                return;
            }
        }

        static bool s_InEndOfFrame;

        /// <summary>As Unity: null, WaitForSeconds and operations resume after Update of a later frame; WaitForEndOfFrame at the
        /// end of this frame, or of the next one when it was yielded at the end of a frame.</summary>
        static bool Ready(Coroutine c, Phase phase)
        {
            bool laterFrame = Time.frameCount > c.waitFrame;
            switch (c.waitingOn)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame && (laterFrame || !c.waitFromEndOfFrame);
                case Deadline d: return phase == Phase.Update && laterFrame && Time.time >= d.at;
                case Coroutine other: return other.done;
                case AsyncOperation op: return phase == Phase.Update && laterFrame && op.isDone;
                default: return phase == Phase.Update && laterFrame;
            }
        }

        internal static void Resume(Phase phase)
        {
            s_InEndOfFrame = phase == Phase.EndOfFrame;
            foreach (var c in s_Running.ToList())
            {
                if (c.done || !Ready(c, phase)) continue;
                if (c.owner.m_Destroyed) { Finish(c); continue; }
                c.waitingOn = null;
                Advance(c);
            }
            s_InEndOfFrame = false;
        }
    }
}
