using System;
using UnityEngine.Headless;

namespace Sydenor.Utils
{
    /// <summary>Runs work on the main (frame loop's) thread: at once when already there, else at the next frame.</summary>
    public static class MainThreadDispatcher
    {
        public static void Run(Action action)
        {
            if (PlayerLoop.IsMainThread)
                action();
            else
                PlayerLoop.Post(action);
        }
    }
}
