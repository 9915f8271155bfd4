// Stand-in for UnityEngine's MonoBehaviour (headless): a script component whose messages (Awake, OnEnable, Start,
// Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy …) are found by name and called by the frame loop
// (see Headless/Lifecycle.cs), with coroutines and Invoke/InvokeRepeating.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine.Headless;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enabledState;

        internal override void OnEnabledChanged() => Lifecycle.EnabledChanged(this);

        internal override Component CloneComponent()
        {
            var clone = (MonoBehaviour)base.CloneComponent();
            clone.awoken = clone.started = clone.enabledState = false;
            return clone;
        }

        /// <summary>Starts a coroutine: it runs at once up to its first yield, then from the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        /// <summary>Starts the coroutine method of that name (StopCoroutine(name) can stop it).</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = FindMethod(methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, null);
            if (!gameObject.activeInHierarchy) return StartCoroutine(routine);
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c.Handle == routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.Root == routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.MethodName == methodName);
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

        /// <summary>Calls the named method after <paramref name="time"/> seconds (scaled time).</summary>
        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // Unlike Unity, which throws when repeatRate is not above 0.00001, this stub does not
            // check it.
            Invokes.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() => Invokes.Cancel(this, null);
        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
        public bool IsInvoking() => Invokes.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Invokes.IsInvoking(this, methodName);

        internal MethodInfo FindMethod(string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (MethodInfo m in type.GetMethods(flags))
                    if (m.Name == methodName && m.GetParameters().Length == 0) return m;
            return null;
        }
    }
}
