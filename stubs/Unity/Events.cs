// Stand-in for UnityEngine.Events: the listeners a scene keeps (persistent calls, from the scene
// list) run first, in order, then the runtime listeners, in the order they were added.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        /// <summary>A listener as a scene keeps it: a component's method, called with a fixed argument, none, or the event's own value.</summary>
        internal sealed class PersistentCall
        {
            internal Component target;
            internal MethodInfo method;
            internal object[] arguments;
            internal bool dynamic;
        }

        internal readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Listeners run as Unity runs them: an exception in one is logged and the rest still run; a destroyed target is skipped.</summary>
        protected void Raise(Delegate[] listeners, params object[] args)
        {
            foreach (var p in m_PersistentCalls.ToArray())
                if (p.target != null) StandIn.Player.Guard(() => p.method.Invoke(p.target, p.dynamic ? args : p.arguments));
            foreach (var l in listeners) StandIn.Player.Guard(() => l.DynamicInvoke(args));
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        /// <summary>Removes the runtime listeners; the scene's own stay, as in Unity.</summary>
        public void RemoveAllListeners() => m_Listeners.Clear();
        public void Invoke() => Raise(m_Listeners.ToArray());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void Invoke(T0 arg0) => Raise(m_Listeners.ToArray(), arg0);
    }
}
