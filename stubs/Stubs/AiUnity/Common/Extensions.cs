// Replacement for AiUnity.Common.Extensions (headless): the extension methods src/ calls.
using System;
using System.Collections.Generic;

namespace AiUnity.Common.Extensions
{
    public static partial class CommonExtensions
    {
        /// <summary>True when the flags enum value has every bit of <paramref name="value"/>.</summary>
        public static bool Has<T>(this Enum type, T value) where T : Enum
        {
            return type.HasFlag(value);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null)
                return true;
            if (source is ICollection<T> collection)
                return collection.Count == 0;
            using (var e = source.GetEnumerator())
                return !e.MoveNext();
        }
    }
}
