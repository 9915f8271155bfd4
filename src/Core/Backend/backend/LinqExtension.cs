/*
 * Adds a key-based set difference to LINQ: it keeps the source items whose key does not appear
 * among the keys of other.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils
{
    public static class LinqExtension
    {
        public static IEnumerable<TSource> ExceptBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            IEnumerable<TSource> other,
            System.Func<TSource, TKey> keySelector)
        {
            // The set is built when enumeration starts, and again on every enumeration, so other
            // is read lazily.
            var hashSet = new HashSet<TKey>(other.Select(keySelector));
            foreach (var o in source)
            {
                // Add also fails for a key already yielded, so duplicate keys in source are
                // dropped and the first one is kept. For example, keys 1, 2, 2, 3 minus {3} give
                // 1, 2.
                if (hashSet.Add(keySelector(o)))
                {
                    yield return o;
                }
            }
        }
    }
}
