// Stand-in for Unity's player loop (headless): no engine is here, so the start program drives frames through
// this class. Work posted from other threads runs on the frame loop's thread at the next frame, as Unity's own
// synchronization context does; the first frame binds the calling thread as the main thread and installs that
// context there, so that `await` comes back to the frame loop.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine.Headless
{
    public static partial class PlayerLoop
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static int mainThreadId = -1;
        static float fixedTimeDone;

        /// <summary>The engine's own per-frame work (e.g. video players advancing), run after the scripts' Update.</summary>
        internal static event Action EngineUpdate;

        /// <summary>True on the thread that runs the frames (or before any frame ran).</summary>
        public static bool IsMainThread => mainThreadId < 0 || Thread.CurrentThread.ManagedThreadId == mainThreadId;

        /// <summary>Makes the calling thread the frame loop's thread, with Unity's kind of SynchronizationContext.</summary>
        public static void BindToCurrentThread()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new FrameLoopSynchronizationContext());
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
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Runs one frame: posted work, FixedUpdate steps, Start, Update, Invokes, coroutines,
        /// engine work, LateUpdate, end-of-frame coroutines, then the destructions due, and
        /// Application.quitting if Quit() was called.</summary>
        public static void RunFrame()
        {
            // the thread that runs the frames is the main thread (always the same one in the player)
            if (mainThreadId < 0) BindToCurrentThread();
            else mainThreadId = Thread.CurrentThread.ManagedThreadId;
            Time.BeginFrame();
            Input.BeginFrame();
            RunPosted();
            for (int steps = 0; fixedTimeDone + Time.fixedDeltaTime <= Time.time && steps < 8; steps++)
            {
                fixedTimeDone += Time.fixedDeltaTime;
                Lifecycle.RunStarts();
                Lifecycle.RunUpdates("FixedUpdate");
            }
            if (fixedTimeDone + Time.fixedDeltaTime <= Time.time) fixedTimeDone = Time.time;
            Lifecycle.RunStarts();
            Lifecycle.RunUpdates("Update");
            EngineUpdate?.Invoke();
            Invokes.RunDue();
            Coroutines.RunAfterUpdate();
            Lifecycle.RunUpdates("LateUpdate");
            RectTransform.PlaceRootCanvases();
            Coroutines.RunEndOfFrame();
            SceneObjects.RunDueDestroys();
            Application.RaiseQuittingIfAsked();
        }

        /// <summary>Tells the active scripts that the application gained or lost focus (OnApplicationFocus), as the
        /// player does when its window is (de)activated.</summary>
        public static void SetApplicationFocus(bool focused) => Lifecycle.Broadcast("OnApplicationFocus", focused);

        sealed class FrameLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => PlayerLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                Exception error = null;
                using (var done = new ManualResetEventSlim())
                {
                    PlayerLoop.Post(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
                if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
