using System;
using PeldaRia.Utils;

namespace Sydenor.Utils
{
    /// <summary>A WeakEvent whose handlers run on the main thread, for events that UI code listens to.</summary>
    public class WeakUIEvent<T> : WeakEvent<T> where T : Delegate
    {
        public static WeakUIEvent<T> operator +(WeakUIEvent<T> weakEvent, T handler)
        {
            weakEvent = weakEvent ?? new WeakUIEvent<T>();
            return (WeakUIEvent<T>)((WeakEvent<T>)weakEvent + handler);
        }

        public static WeakUIEvent<T> operator -(WeakUIEvent<T> weakEvent, T handler)
        {
            return (WeakUIEvent<T>)((WeakEvent<T>)weakEvent - handler);
        }

        public override void Call(params object[] args)
        {
            MainThreadDispatcher.Run(() => base.Call(args));
        }
    }
}
