// Replacement for AiUnity.Common.Patterns (headless): the lazily created, process-wide single instance.
using System;
using System.Threading;

namespace AiUnity.Common.Patterns
{
    public abstract partial class Singleton<T> where T : class, new()
    {
        static readonly Lazy<T> instance = new Lazy<T>(() => new T(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static T Instance => instance.Value;
    }
}
