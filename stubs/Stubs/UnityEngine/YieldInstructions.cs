// Stand-in for Unity's yield instructions (headless): what a coroutine can wait on; the frame loop
// (Headless/Coroutines.cs) resumes it when the wait is over.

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

    /// <summary>An operation that finishes later (e.g. a web request); a coroutine yielding it waits for isDone.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        /// <summary>Marks the operation done, on the frame loop's thread.</summary>
        protected internal void Complete() => Headless.PlayerLoop.Post(() => isDone = true);
    }
}
