// Replacement for Caliburn.Micro's Execute: the "UI thread" is the frame loop's thread of the headless player
// (UnityEngine.Headless.PlayerLoop).
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine.Headless;

namespace Caliburn.Micro
{
    public static partial class Execute
    {
        /// <summary>Queues the action for the frame loop's thread, without waiting (also when called from it).</summary>
        public static void BeginOnUIThread(Action action)
        {
            PlayerLoop.Post(action);
        }

        /// <summary>Runs the action on the frame loop's thread and waits for it; inline when already there.
        /// An exception the action throws is thrown again to the caller.</summary>
        public static void OnUIThread(Action action)
        {
            if (PlayerLoop.IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                PlayerLoop.Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
