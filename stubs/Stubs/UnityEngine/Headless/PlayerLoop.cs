// Stand-in for Unity's player loop (headless): no engine is here, so the start program drives frames through
// this class. Work posted from other threads runs on the frame loop's thread at the next frame, as Unity's own
// synchronization context does.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine.Headless
{
    public static class PlayerLoop
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static int mainThreadId = -1;

        /// <summary>True on the thread that runs the frames (or before any frame ran).</summary>
        public static bool IsMainThread => mainThreadId < 0 || Thread.CurrentThread.ManagedThreadId == mainThreadId;

        /// <summary>Makes the calling thread the frame loop's thread.</summary>
        public static void BindToCurrentThread()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>Queues an action for the frame loop's thread.</summary>
        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        /// <summary>Runs what was posted so far; called by each frame.</summary>
        public static void RunPosted()
        {
            int count = posted.Count;
            while (count-- > 0 && posted.TryDequeue(out var action))
                action();
        }
    }
}
