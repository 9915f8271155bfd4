/*
 * Suppresses repeated log calls. Once returns the logger the first time a key is seen and null
 * after that, so a caller can write logger.Once(key)?.Warn(...). Keys live in one static set
 * shared by all loggers until Clear or Remove drops them.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;

namespace PeldaRia.Logging
{
    public static class LogOnceExtension
    {
        private static readonly HashSet<int> logged = new HashSet<int>();
        
        public static NLogger Once(this NLogger logger, int hash)
        {
            if (logged.Contains(hash))
                return null;
            logged.Add(hash);
            return logger;
        }

        public static NLogger Once(this NLogger logger, params object[] objects)
        {
            if (logger == null)
                return null;
            var hash = CountHash(objects);
            if (hash != null)
                return logger.Once(hash.Value);
            return null;
        }

        public static void Clear()
        {
            logged.Clear();
        }
        
        public static void Remove(int hash)
        {
            logged.Remove(hash);
        }
        
        public static void Remove(params object[] objects)
        {
            var hash = CountHash(objects);
            if (hash != null)
                logged.Remove(hash.Value);
        }

        private static int? CountHash(params object[] objects)
        {
            // Nulls are dropped first; if none are left, the result is null and Once logs nothing.
            objects = objects?.Where(o => o != null).ToArray();
            if (objects.IsNullOrEmpty())
                return null;
            var hash = 0;
            foreach (var o in objects)
            {
                // Each value folds in as (hash*377)^GetHashCode, wrapping on overflow. For {a, b}
                // that gives (a*377)^b, so order matters, and sets with equal results share one
                // key.
                hash = (hash * 377) ^ o.GetHashCode();
            }

            return hash;
        }
    }
}
