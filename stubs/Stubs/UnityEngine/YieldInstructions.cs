// Stand-in for Unity's yield instructions (headless): what a coroutine can wait on; the frame loop
// (Headless/Coroutines.cs) resumes it when the wait is over.
using System;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    /// <summary>A running coroutine, as StartCoroutine returns it; another coroutine can yield it to wait for its end.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float waitUntil = -1f;

        public WaitForSecondsRealtime(float time) { seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + seconds;
                return Time.realtimeSinceStartup < waitUntil;
            }
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A wait decided by <see cref="keepWaiting"/>, asked once each frame.</summary>
    public abstract partial class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>An operation that finishes later (e.g. a web request); a coroutine yielding it waits for isDone.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }
        public virtual float progress => isDone ? 1f : 0f;

        /// <summary>Raised on the frame loop's thread when the operation is done (at once if it already is).</summary>
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }

        /// <summary>Marks the operation done and raises completed, on the frame loop's thread.</summary>
        protected internal void Complete()
        {
            Headless.PlayerLoop.Post(() =>
            {
                isDone = true;
                completedHandlers?.Invoke(this);
                completedHandlers = null;
            });
        }
    }
}
