// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform): written from src's callers, not Unity's code.
// Objects, components and the hierarchy are real; the player loop that calls them is in Player.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_Id = ++s_NextId;
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        /// <summary>
        /// Here the text shows the short type name, as in "Cube (GameObject)", unlike Unity, which
        /// shows the full name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_Id;

        public static void Destroy(Object obj) => Player.Destroy(obj, 0f);
        public static void DestroyImmediate(Object obj) => Player.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => Player.KeepOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Player.LiveObjects(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Player.LiveObjects(typeof(T), false).Cast<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        /// <summary>The scene a root object lies in; null for an asset (a prefab not in any scene).</summary>
        internal SceneData m_Scene;
        /// <summary>Made for a missing asset or field: answers GetComponent and Find by adding what is asked.</summary>
        internal bool m_Placeholder;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null, true) { }
        internal GameObject(string name, SceneData scene, bool live)
        {
            this.name = name;
            // Each new object here starts with a RectTransform, unlike Unity, which gives it a
            // plain Transform unless a UI component needs a RectTransform.
            var t = new RectTransform();
            t.m_GameObject = this;
            m_Components.Add(t);
            m_Scene = live ? (scene ?? Player.ActiveSceneData) : scene;
            m_Scene?.roots.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)m_Components[0];
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);
        internal bool IsLive => !m_Destroyed && transform.root.gameObject.m_Scene != null;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now && IsLive) Player.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => AddComponent(type, m_Placeholder ? 1 : 0);

        /// <summary>fillDepth above 0: the component stands for one the missing asset held, so its unset fields get placeholders.</summary>
        internal Component AddComponent(Type type, int fillDepth)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (fillDepth > 0) Placeholders.FillFields(c, fillDepth);
            if (IsLive && activeInHierarchy) Player.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            if (m_Placeholder && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type)) return AddComponent(type);
            return null;
        }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in transform.SelfAndDescendants(includeInactive))
                foreach (var c in go.m_Components) if (!c.m_Destroyed && c is T t) return t;
            if (m_Placeholder) return GetComponent<T>();
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.SelfAndDescendants(includeInactive).SelectMany(go => go.m_Components).Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            transform.SelfAndDescendants(includeInactive).SelectMany(go => go.m_Components).Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

        public static GameObject Find(string name) => Player.FindActive(name);
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
        /// <summary>
        /// Here the tag is read-only through a component, unlike Unity, where Component.tag can
        /// also be set.
        /// </summary>
        public string tag => m_GameObject.tag;
        public bool CompareTag(string t) => m_GameObject.tag == t;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && m_GameObject != null && m_GameObject.IsLive && m_GameObject.activeInHierarchy)
                    Player.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_StartQueued;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.root == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, c => c == routine); }
        /// <summary>Unity stops by name only a coroutine StartCoroutine(string) started; src starts none by name, so none stops.</summary>
        public void StopCoroutine(string methodName) { }
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        public Transform parent => m_Parent;
        public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index)
        {
            if (m_GameObject.m_Placeholder)
                while (m_Children.Count <= index) Placeholders.Child(m_GameObject, "Child " + m_Children.Count);
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = t.m_Children.FirstOrDefault(c => c.name == part);
                if (next == null && t.m_GameObject.m_Placeholder) next = Placeholders.Child(t.m_GameObject, part).transform;
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make '" + name + "' a child of its own descendant '" + p.name + "'\n" + Environment.StackTrace);
                return;
            }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = m_GameObject.activeInHierarchy, wasLive = m_GameObject.IsLive;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else m_GameObject.m_Scene?.roots.Remove(m_GameObject);
            m_Parent = p;
            if (p != null) { p.m_Children.Add(this); m_GameObject.m_Scene = null; }
            else { m_GameObject.m_Scene = wasLive ? Player.ActiveSceneData : null; m_GameObject.m_Scene?.roots.Add(m_GameObject); }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Player.ParentChanged(m_GameObject, wasLive, was);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public int GetSiblingIndex() => m_Parent == null ? (m_GameObject.m_Scene?.roots.IndexOf(m_GameObject) ?? 0) : m_Parent.m_Children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                // A root's siblings are its scene's other roots.
                var roots = m_GameObject.m_Scene?.roots;
                if (roots == null) return;
                roots.Remove(m_GameObject);
                roots.Insert(Mathf.Clamp(index, 0, roots.Count), m_GameObject);
                return;
            }
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(Mathf.Clamp(index, 0, m_Parent.m_Children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !m_GameObject.activeInHierarchy) yield break;
            yield return m_GameObject;
            foreach (var c in m_Children.ToList())
                foreach (var g in c.SelfAndDescendants(includeInactive)) yield return g;
        }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        /// <summary>
        /// Here the scales are multiplied axis by axis up the parents, and rotation is ignored.
        /// Unity takes the scale from the world matrix, so the two differ under rotated parents
        /// with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] internal Vector2 m_SizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        /// <summary>
        /// Here the anchored position is simply the local position, whatever the anchors are. Unity
        /// measures it from the anchor reference point, so the two agree only when that point lies
        /// on the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => m_LocalPosition; set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        /// <summary>
        /// Here the size comes from sizeDelta alone, unlike Unity, where it is the parent's size
        /// times (anchorMax - anchorMin) plus sizeDelta. The two differ whenever the anchors are
        /// apart.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        /// <summary>Anchors to one edge of the parent: inset from it, and size along that axis.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool horizontal = edge == Edge.Left || edge == Edge.Right;
            float end = edge == Edge.Right || edge == Edge.Top ? 1f : 0f;
            if (horizontal) { anchorMin = new Vector2(end, anchorMin.y); anchorMax = new Vector2(end, anchorMax.y); sizeDelta = new Vector2(size, sizeDelta.y); }
            else { anchorMin = new Vector2(anchorMin.x, end); anchorMax = new Vector2(anchorMax.x, end); sizeDelta = new Vector2(sizeDelta.x, size); }
            float offset = (end == 0f ? 1 : -1) * (inset + size * (end == 0f ? pivot[horizontal ? 0 : 1] : 1 - pivot[horizontal ? 0 : 1]));
            anchoredPosition = horizontal ? new Vector2(offset, anchoredPosition.y) : new Vector2(anchoredPosition.x, offset);
        }
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    public class ScriptableObject : Object { }

    /// <summary>A handle to a running coroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        /// <summary>The frame (and whether the end-of-frame phase) in which it last yielded: a yield never resumes in the same pass.</summary>
        internal int waitFrame;
        internal bool waitFromEndOfFrame;
        internal bool done;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> ready = () => true;
        internal Action finish;
        bool finished;
        public bool allowSceneActivation = true;
        public virtual bool isDone => finished;
        /// <summary>
        /// Here progress jumps straight from 0 to 0.9 once ready, and to 1 when finished. Unity
        /// reports values in between while loading.
        /// </summary>
        public virtual float progress => isDone ? 1f : (ready() ? 0.9f : 0f);
        /// <summary>Called by the player loop each frame: finishes the operation once it is ready and allowed.</summary>
        internal void Poll()
        {
            if (finished || !ready() || !allowSceneActivation) return;
            finished = true;
            finish?.Invoke();
        }
    }
}
