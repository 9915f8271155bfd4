// Part of the headless stand-in of Unity: runs coroutines. A coroutine runs at once up to its first yield; the
// frame loop resumes it after Update when its wait is over (null: next frame; WaitForSeconds; a CustomYieldInstruction
// such as WaitForSecondsRealtime; another Coroutine or an AsyncOperation until done), or at the end of the frame for
// WaitForEndOfFrame. A yielded IEnumerator runs nested, the outer one going on when it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Headless
{
    internal static class Coroutines
    {
        internal sealed class Running
        {
            public Coroutine Handle;
            public MonoBehaviour Owner;
            public string MethodName;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public IEnumerator Root;
            public object Waiting;
            public float ResumeTime;
            public int SteppedFrame;
            public bool Done;
        }

        static readonly List<Running> running = new List<Running>();
        static readonly Dictionary<Coroutine, Running> byHandle = new Dictionary<Coroutine, Running>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var r = new Running { Handle = new Coroutine(), Owner = owner, MethodName = methodName, Root = routine };
            r.Stack.Push(routine);
            running.Add(r);
            byHandle[r.Handle] = r;
            Step(r);
            return r.Handle;
        }

        internal static void Stop(MonoBehaviour owner, Func<Running, bool> match)
        {
            foreach (Running r in running.ToArray())
                if (r.Owner == (object)owner && !r.Done && match(r)) Finish(r);
        }

        static void Finish(Running r)
        {
            r.Done = true;
            running.Remove(r);
            byHandle.Remove(r.Handle);
        }

        static void Step(Running r)
        {
            r.SteppedFrame = Time.frameCount;
            while (!r.Done)
            {
                IEnumerator top = r.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(r);
                    return;
                }
                if (r.Done) return;
                if (!more)
                {
                    r.Stack.Pop();
                    if (r.Stack.Count == 0) Finish(r);
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    r.Stack.Push(nested);
                    continue;
                }
                r.Waiting = current;
                if (current is WaitForSeconds w) r.ResumeTime = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Running r)
        {
            switch (r.Waiting)
            {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.time >= r.ResumeTime;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return !byHandle.ContainsKey(c);
                case AsyncOperation op: return op.isDone;
                // Anything else yielded, such as a number or a WaitForFixedUpdate, resumes after
                // the next frame's Update in this stub; Unity resumes a WaitForFixedUpdate right
                // after FixedUpdate instead.
                default: return true;
            }
        }

        /// <summary>Resumes the coroutines whose wait is over (those stepped earlier in this frame wait for the next).</summary>
        internal static void RunAfterUpdate()
        {
            foreach (Running r in running.ToArray())
                if (!r.Done && r.SteppedFrame < Time.frameCount && Ready(r)) Step(r);
        }

        internal static void RunEndOfFrame()
        {
            foreach (Running r in running.ToArray())
                if (!r.Done && r.Waiting is WaitForEndOfFrame) Step(r);
        }
    }

    /// <summary>Invoke and InvokeRepeating: calls methods by name when due (scaled time), from the frame loop.</summary>
    internal static class Invokes
    {
        sealed class Entry
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Due;
            public float Rate;
        }

        static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string methodName, float time, float rate)
        {
            entries.Add(new Entry { Owner = owner, MethodName = methodName, Due = Time.time + time, Rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string methodName) =>
            entries.RemoveAll(e => e.Owner == (object)owner && (methodName == null || e.MethodName == methodName));

        internal static bool IsInvoking(MonoBehaviour owner, string methodName) =>
            entries.Exists(e => e.Owner == (object)owner && (methodName == null || e.MethodName == methodName));

        internal static void RunDue()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (e.Due > Time.time || !entries.Contains(e)) continue;
                if (e.Owner.isDestroyed) { entries.Remove(e); continue; }
                if (e.Rate > 0f) e.Due += e.Rate;
                else entries.Remove(e);
                var method = e.Owner.FindMethod(e.MethodName);
                if (method == null)
                {
                    Debug.LogError($"Trying to Invoke method: {e.Owner.GetType().Name}.{e.MethodName} couldn't be called.");
                    continue;
                }
                try { method.Invoke(e.Owner, null); }
                catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }
    }
}
