// Stand-in for UnityEngine.Events: runtime listeners, raised in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        /// <summary>Listeners run as Unity runs them: an exception in one is logged and the rest still run.</summary>
        protected static void Raise(Delegate[] listeners, params object[] args)
        {
            foreach (var l in listeners) StandIn.Player.Guard(() => l.DynamicInvoke(args));
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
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
