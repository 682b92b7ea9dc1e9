// Stand-in for Unity's Animator: a parameter store and a small state machine read from an
// animator controller data file (src/Resources/AnimationControllers/*.json). It advances states
// on the frame clock, takes transitions on parameters and exit times, consumes triggers, and
// runs the project's StateMachineBehaviours (OnStateEnter/Update/Exit, normalizedTime).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly JsonElement m_Data;
        public RuntimeAnimatorController() { }
        internal RuntimeAnimatorController(string json)
        {
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            m_Data = doc.RootElement.Clone();
        }
        internal bool HasData => m_Data.ValueKind == JsonValueKind.Object;
        /// <summary>One clip per state of the controller, named after it.</summary>
        public AnimationClip[] animationClips => !HasData ? new AnimationClip[0] :
            m_Data.GetProperty("layers").EnumerateArray().SelectMany(l => l.GetProperty("states").EnumerateObject())
                .Select(s => new AnimationClip { name = s.Name }).ToArray();
    }

    public class AnimationClip : Object { }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public float normalizedTime { get; internal set; }
        public int shortNameHash => Animator.StringToHash(m_Name ?? "");
    }

    public struct AnimatorTransitionInfo
    {
        /// <summary>0 when the layer is not in a transition, else how far through it is.</summary>
        public float normalizedTime { get; internal set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour, IActivationListener
    {
        sealed class State
        {
            public string name; public float length = 1f, speed = 1f; public bool loop; public string speedParameter;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }
        sealed class Transition { public string from, to; public string[] when; public float? exitTime; public float duration; }
        sealed class Layer
        {
            public string defaultState;
            public Dictionary<string, State> states = new Dictionary<string, State>();
            public List<Transition> transitions = new List<Transition>();
            public State current, next; public float time, nextTime, transitionTime, transitionDuration;
        }

        [SerializeField] RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        Dictionary<string, float> m_Defaults = new Dictionary<string, float>();
        HashSet<string> m_TriggerNames = new HashSet<string>();
        List<Layer> m_Layers = new List<Layer>();
        bool m_Initialized;
        public float speed = 1f;

        /// <summary>
        /// Hashes here come from this stub's own formula, so a hash number copied from Unity need
        /// not match one made here.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked { int h = 23; foreach (char c in name) h = h * 31 + c; return h; }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; Setup(); if (gameObject.activeInHierarchy && gameObject.IsLive) Begin(); }
        }
        public bool isInitialized => m_Initialized && gameObject.activeInHierarchy;
        public int layerCount => m_Layers.Count;

        void Setup()
        {
            m_Layers = new List<Layer>();
            m_Defaults = new Dictionary<string, float>();
            m_TriggerNames = new HashSet<string>();
            m_Initialized = false;
            if (m_Controller == null || !m_Controller.HasData) return;
            JsonElement data = m_Controller.m_Data;
            if (data.TryGetProperty("parameters", out var ps))
                foreach (var p in ps.EnumerateObject())
                {
                    string kind = p.Value[0].GetString();
                    if (kind == "trigger") m_TriggerNames.Add(p.Name);
                    m_Defaults[p.Name] = p.Value.GetArrayLength() > 1 ? (p.Value[1].ValueKind == JsonValueKind.True ? 1f : p.Value[1].ValueKind == JsonValueKind.False ? 0f : p.Value[1].GetSingle()) : 0f;
                }
            foreach (var l in data.GetProperty("layers").EnumerateArray())
            {
                var layer = new Layer { defaultState = l.GetProperty("default").GetString() };
                foreach (var s in l.GetProperty("states").EnumerateObject())
                {
                    var st = new State { name = s.Name };
                    if (s.Value.TryGetProperty("length", out var len)) st.length = len.GetSingle();
                    if (s.Value.TryGetProperty("speed", out var sp)) st.speed = sp.GetSingle();
                    if (s.Value.TryGetProperty("loop", out var lp)) st.loop = lp.GetBoolean();
                    if (s.Value.TryGetProperty("speedParameter", out var spp)) st.speedParameter = spp.GetString();
                    if (s.Value.TryGetProperty("behaviours", out var bs))
                        foreach (var b in bs.EnumerateArray()) st.behaviours.Add(MakeBehaviour(b));
                    layer.states[s.Name] = st;
                }
                if (l.TryGetProperty("transitions", out var ts))
                    foreach (var t in ts.EnumerateArray())
                        layer.transitions.Add(new Transition
                        {
                            from = t.GetProperty("from").GetString(),
                            to = t.GetProperty("to").GetString(),
                            when = t.TryGetProperty("when", out var w) ? w.EnumerateArray().Select(x => x.GetString()).ToArray() : new string[0],
                            exitTime = t.TryGetProperty("exitTime", out var e) ? e.GetSingle() : (float?)null,
                            duration = t.TryGetProperty("duration", out var d) ? d.GetSingle() : 0f,
                        });
                m_Layers.Add(layer);
            }
        }

        static StateMachineBehaviour MakeBehaviour(JsonElement b)
        {
            string typeName = b.GetProperty("type").GetString();
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("StateMachineBehaviour '" + typeName + "' named in an animator controller is not in the build");
            var smb = (StateMachineBehaviour)Activator.CreateInstance(type, true);
            smb.name = typeName;
            foreach (var p in b.EnumerateObject().Where(p => p.Name != "type"))
            {
                FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                f.SetValue(smb, FieldValue(p.Value, f.FieldType));
            }
            return smb;
        }

        /// <summary>A behaviour's field value: a bool, string, number or enum (name or number), a vector or quaternion as
        /// [x,y,z(,w)], an array as a list, a serializable struct or class as an object of its fields.</summary>
        static object FieldValue(JsonElement v, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetInt32().ToString());
            switch (v.ValueKind)
            {
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.String: return v.GetString();
                case JsonValueKind.Number: return type == typeof(int) ? v.GetInt32() : (object)v.GetSingle();
                case JsonValueKind.Array when type.IsArray:
                    var items = v.EnumerateArray().ToList();
                    var array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(FieldValue(items[i], type.GetElementType()), i);
                    return array;
                case JsonValueKind.Array:
                    float[] n = v.EnumerateArray().Select(e => e.GetSingle()).ToArray();
                    if (type == typeof(Quaternion)) return new Quaternion(n[0], n[1], n[2], n[3]);
                    if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                    return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
                default:
                    object o = Activator.CreateInstance(type);
                    foreach (var p in v.EnumerateObject())
                    {
                        FieldInfo f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        f.SetValue(o, FieldValue(p.Value, f.FieldType));
                    }
                    return o;
            }
        }

        /// <summary>Unity resets an animator's state machine and parameters when its object becomes active.</summary>
        void IActivationListener.OnActivated(bool active)
        {
            if (active) Begin();
            else m_Initialized = false;
            if (active && !Player.FrameHooks.Contains(Tick)) Player.FrameHooks.Add(Tick);
            if (!active) Player.FrameHooks.Remove(Tick);
        }

        void Begin()
        {
            if (m_Layers.Count == 0) Setup();
            m_Params.Clear(); m_Triggers.Clear();
            foreach (var d in m_Defaults) m_Params[d.Key] = d.Value;
            m_Initialized = m_Layers.Count > 0;
            for (int i = 0; i < m_Layers.Count; i++)
            {
                var layer = m_Layers[i];
                layer.next = null; layer.time = 0;
                layer.current = layer.states[layer.defaultState];
                foreach (var b in layer.current.behaviours) Player.Guard(() => b.OnStateEnter(this, Info(layer.current, 0), i));
            }
        }

        void Tick()
        {
            if (m_Destroyed || !enabled || !isInitialized) return;
            Update(Time.deltaTime);
        }

        /// <summary>Advances the state machine by deltaTime seconds (0 re-evaluates transitions at once).</summary>
        public void Update(float deltaTime)
        {
            if (!isInitialized) return;
            for (int i = 0; i < m_Layers.Count; i++) UpdateLayer(m_Layers[i], i, deltaTime);
        }

        float StateSpeed(State s) => speed * s.speed * (s.speedParameter != null ? GetFloat(s.speedParameter) : 1f);

        void UpdateLayer(Layer layer, int index, float dt)
        {
            float before = layer.time / layer.current.length;
            layer.time += dt * StateSpeed(layer.current);
            if (layer.next != null)
            {
                layer.nextTime += dt * StateSpeed(layer.next);
                layer.transitionTime += dt;
                foreach (var b in layer.next.behaviours) Player.Guard(() => b.OnStateUpdate(this, Info(layer.next, layer.nextTime), index));
                foreach (var b in layer.current.behaviours) Player.Guard(() => b.OnStateUpdate(this, Info(layer.current, layer.time), index));
                if (layer.transitionTime >= layer.transitionDuration) EndTransition(layer, index);
                return;
            }
            foreach (var b in layer.current.behaviours) Player.Guard(() => b.OnStateUpdate(this, Info(layer.current, layer.time), index));
            if (layer.next != null) return;
            float now = layer.time / layer.current.length;
            // An Any transition here never leads to the state the layer is already in. Unity's Any
            // State transitions may do so unless Can Transition To Self is turned off.
            var t = layer.transitions.FirstOrDefault(x => x.from == "Any" && x.to != layer.current.name && Conditions(x))
                 ?? layer.transitions.FirstOrDefault(x => x.from == layer.current.name && ExitReached(x, layer.current, before, now, dt == 0) && Conditions(x));
            if (t == null)
            {
                if (!layer.current.loop && layer.time > layer.current.length) layer.time = layer.current.length;
                return;
            }
            foreach (string c in t.when) { string p = c.TrimStart('!').Split(' ')[0]; if (m_TriggerNames.Contains(p) || (!m_Defaults.ContainsKey(p) && m_Triggers.Contains(p))) { m_Triggers.Remove(p); m_Params[p] = 0f; } }
            layer.next = layer.states[t.to];
            layer.nextTime = 0; layer.transitionTime = 0; layer.transitionDuration = t.duration;
            foreach (var b in layer.next.behaviours) Player.Guard(() => b.OnStateEnter(this, Info(layer.next, 0), index));
            if (t.duration <= 0) EndTransition(layer, index);
        }

        void EndTransition(Layer layer, int index)
        {
            State old = layer.current;
            float oldTime = layer.time;
            layer.current = layer.next; layer.time = layer.nextTime; layer.next = null;
            foreach (var b in old.behaviours) Player.Guard(() => b.OnStateExit(this, Info(old, oldTime), index));
        }

        static bool ExitReached(Transition t, State s, float before, float now, bool immediate)
        {
            if (t.exitTime == null) return true;
            float e = t.exitTime.Value;
            if (immediate) return now >= e && !s.loop;
            if (!s.loop) return now >= e;
            // A looping state passes its exit time once in every loop.
            return Math.Floor(before - e) < Math.Floor(now - e) && now >= e;
        }

        bool Conditions(Transition t) => t.when.All(Condition);

        bool Condition(string c)
        {
            string[] parts = c.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
                return c.StartsWith("!") ? Value(c.Substring(1)) == 0f : Value(c) != 0f;
            float v = Value(parts[0]), r = float.Parse(parts[2], CultureInfo.InvariantCulture);
            return parts[1] switch { "==" => v == r, "!=" => v != r, ">" => v > r, "<" => v < r, _ => throw new FormatException(c) };
        }

        float Value(string p) => m_Params.TryGetValue(p, out float v) ? v : 0f;

        AnimatorStateInfo Info(State s, float time) => new AnimatorStateInfo
        {
            m_Name = s.name,
            normalizedTime = s.length > 0 ? time / s.length : 0f,
        };

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex >= m_Layers.Count) return default;
            var l = m_Layers[layerIndex];
            return Info(l.current, l.time);
        }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            if (layerIndex >= m_Layers.Count || m_Layers[layerIndex].next == null) return default;
            var l = m_Layers[layerIndex];
            return new AnimatorTransitionInfo { normalizedTime = Math.Max(1e-4f, Math.Min(0.9999f, l.transitionTime / Math.Max(l.transitionDuration, 1e-4f))) };
        }

        public bool GetBool(string name) => Value(name) != 0f;
        /// <summary>
        /// In these setters an unknown name becomes a new parameter. Unity instead warns that the
        /// parameter does not exist and keeps nothing.
        /// </summary>
        public void SetBool(string name, bool value) => m_Params[name] = value ? 1f : 0f;
        public int GetInteger(string name) => (int)Value(name);
        public void SetInteger(string name, int value) => m_Params[name] = value;
        public float GetFloat(string name) => Value(name);
        public void SetFloat(string name, float value) => m_Params[name] = value;
        public void SetTrigger(string name) { m_Triggers.Add(name); m_Params[name] = 1f; }
        public void ResetTrigger(string name) { m_Triggers.Remove(name); m_Params[name] = 0f; }

        /// <summary>The name of the state a layer is in, for the host's listing and the tests.</summary>
        public string CurrentStateName(int layerIndex = 0) => layerIndex < m_Layers.Count ? m_Layers[layerIndex].current?.name : null;
    }
}
