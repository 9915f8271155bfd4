// Stand-in for UnityEngine.Events (headless): UnityAction delegates and UnityEvent with listeners added in code,
// called in the order they were added (a listener's exception goes to the caller, as in Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract partial class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();

        private protected void Add(Delegate call)
        {
            if (call != null) listeners.Add(call);
        }

        /// <summary>Removes every registration of that listener (same method on the same target).</summary>
        private protected void Remove(Delegate call)
        {
            if (call != null) listeners.RemoveAll(d => d.Equals(call));
        }

        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>Calls every listener (a snapshot: listeners added or removed meanwhile apply next time).</summary>
        private protected void InvokeAll(Action<Delegate> call)
        {
            foreach (Delegate listener in listeners.ToArray()) call(listener);
        }
    }

    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
    }

    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}
