// Part of the headless stand-in of Unity: calls the MonoBehaviours' messages as the engine does. Awake once when
// the object is first active, OnEnable/OnDisable as activity in the hierarchy and `enabled` change, Start before the
// first Update, then Update/LateUpdate/FixedUpdate each frame, OnDestroy at destruction. Exceptions thrown by a
// message are logged and the loop goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Headless
{
    internal static partial class Lifecycle
    {
        static readonly List<MonoBehaviour> enabledBehaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMessage(Type type, string message)
        {
            lock (messageCache)
            {
                if (messageCache.TryGetValue((type, message), out MethodInfo cached)) return cached;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(flags))
                        if (m.Name == message && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) { found = m; break; }
                messageCache[(type, message)] = found;
                return found;
            }
        }

        /// <summary>Calls a message with no parameters if the script has it; returns what it returned.</summary>
        internal static object Send(MonoBehaviour mb, string message)
        {
            MethodInfo method = FindMessage(mb.GetType(), message);
            if (method == null) return null;
            try { return method.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        /// <summary>Calls a message with one parameter (e.g. OnApplicationFocus(bool)) on every active script.</summary>
        internal static void Broadcast(string message, object argument)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (MonoBehaviour mb in enabledBehaviours.ToArray())
            {
                if (!mb.enabledState) continue;
                MethodInfo method = mb.GetType().GetMethod(message, flags, null, new[] { argument.GetType() }, null);
                if (method == null) continue;
                try { method.Invoke(mb, new[] { argument }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Activate(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.isDestroyed) continue;
                if (active) { if (go.activeInHierarchy) Activate(mb); }
                else Deactivate(mb, true);
            }
            foreach (Transform child in go.transform.ChildrenSnapshot())
                if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, active);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.gameObject == null || !mb.awoken || !mb.gameObject.activeInHierarchy || mb.isDestroyed) return;
            if (mb.enabled) Activate(mb);
            else Deactivate(mb, false);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
                if (mb.isDestroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled && !mb.enabledState)
            {
                mb.enabledState = true;
                enabledBehaviours.Add(mb);
                Send(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb, bool objectDeactivated)
        {
            if (objectDeactivated) Coroutines.Stop(mb, c => true);
            if (!mb.enabledState) return;
            mb.enabledState = false;
            enabledBehaviours.Remove(mb);
            Send(mb, "OnDisable");
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb, true);
                Invokes.Cancel(mb, null);
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.isDestroyed = true;
        }

        /// <summary>Start for the scripts enabled since the last frame (before their first Update).</summary>
        internal static void RunStarts()
        {
            foreach (MonoBehaviour mb in enabledBehaviours.ToArray())
            {
                if (!mb.enabledState || mb.started) continue;
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator routine) Coroutines.Start(mb, routine, "Start");
            }
        }

        internal static void RunUpdates(string message)
        {
            foreach (MonoBehaviour mb in enabledBehaviours.ToArray())
                if (mb.enabledState && mb.started) Send(mb, message);
        }

        /// <summary>Tells the active scripts on that object of a change in the size of its RectTransform.</summary>
        internal static void SendToObject(GameObject go, string message)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabledState) Send(mb, message);
        }
    }
}
