using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace PeldaRia.Utils
{
    /// <summary>
    /// An event whose handlers do not keep their targets alive: a handler whose target object was collected is
    /// dropped at the next call. Static handlers, and lambdas that capture variables (their target is a
    /// compiler-made closure that nothing else holds), are kept by strong reference.
    /// Use as a field: <c>evt += handler; evt -= handler; evt?.Call(sender, args);</c> (+= on a null field
    /// creates the event).
    /// </summary>
    public class WeakEvent<T> where T : Delegate
    {
        private readonly List<Entry> entries = new List<Entry>();

        public static WeakEvent<T> operator +(WeakEvent<T> weakEvent, T handler)
        {
            weakEvent = weakEvent ?? new WeakEvent<T>();
            weakEvent.Add(handler);
            return weakEvent;
        }

        public static WeakEvent<T> operator -(WeakEvent<T> weakEvent, T handler)
        {
            weakEvent?.Remove(handler);
            return weakEvent;
        }

        public void RemoveAllHandlers()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }

        /// <summary>Calls the live handlers in the order they were added, with these arguments.</summary>
        public virtual void Call(params object[] args)
        {
            foreach (var handler in GetLiveHandlers())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>Same as Call.</summary>
        public void Invoke(params object[] args)
        {
            Call(args);
        }

        /// <summary>The handlers whose targets are alive; the dead ones are dropped.</summary>
        protected List<Delegate> GetLiveHandlers()
        {
            var live = new List<Delegate>();
            lock (entries)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    var handler = entries[i].GetHandler();
                    if (handler == null)
                        entries.RemoveAt(i--);
                    else
                        live.Add(handler);
                }
            }
            return live;
        }

        private void Add(T handler)
        {
            if (handler == null)
                return;

            lock (entries)
            {
                foreach (var single in handler.GetInvocationList())
                    entries.Add(new Entry(single));
            }
        }

        private void Remove(T handler)
        {
            if (handler == null)
                return;

            lock (entries)
            {
                foreach (var single in handler.GetInvocationList())
                {
                    int index = entries.FindLastIndex(e => e.Matches(single));
                    if (index >= 0)
                        entries.RemoveAt(index);
                }
            }
        }

        private sealed class Entry
        {
            private readonly MethodInfo method;
            private readonly WeakReference<object> weakTarget;
            private readonly Delegate strongHandler;

            public Entry(Delegate handler)
            {
                method = handler.Method;
                var target = handler.Target;
                if (target == null || target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                    strongHandler = handler;
                else
                    weakTarget = new WeakReference<object>(target);
            }

            public Delegate GetHandler()
            {
                if (strongHandler != null)
                    return strongHandler;
                return weakTarget.TryGetTarget(out var target) ? Delegate.CreateDelegate(typeof(T), target, method) : null;
            }

            public bool Matches(Delegate handler)
            {
                if (handler.Method != method)
                    return false;
                if (strongHandler != null)
                    return Equals(strongHandler.Target, handler.Target);
                return weakTarget.TryGetTarget(out var target) && ReferenceEquals(target, handler.Target);
            }
        }
    }
}
