/*
 * Generic helpers for an enum type T: membership checks, listing declared values, and checked
 * conversion from raw values or names. Conversion succeeds only for declared members, so OR-ed
 * flag combinations that are not declared themselves are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils
{
    public static class EnumUtils<T>
        where T : struct, Enum
    {
        /// <summary>
        /// Enum.IsDefined accepts a member name, a T value, or a value of T's exact underlying
        /// type. Other types, such as an int for a byte-based enum, throw ArgumentException.
        /// </summary>
        public static bool IsDefined(object value)
        {
            return Enum.IsDefined(typeof(T), value);
        }
        public static bool IsDefined(T value)
        {
            return Enum.IsDefined(typeof(T), value);
        }

        public static IEnumerable<T> GetValues()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// Example for an enum with members 0 and 1: the values 1 and 5 give true/1 and
        /// false/default.
        /// </summary>
        public static bool TryConvert(object value, out T result)
        {
            if (IsDefined(value))
            {
                result = (T)Enum.ToObject(typeof(T), value);
                return true;
            }
#pragma warning disable IDE0034 // Simplify 'default' expression
            result = default(T);
#pragma warning restore IDE0034 // Simplify 'default' expression
            return false;
        }

        public static bool TryConvert(string value, out T result)
        {
            // This form matches declared names exactly and case-sensitively. Numeric strings such
            // as "1" are not names, so they fail before TryParse is reached.
            if (IsDefined(value))
            {
                return Enum.TryParse(value, out result);
            }
#pragma warning disable IDE0034 // Simplify 'default' expression
            result = default(T);
#pragma warning restore IDE0034 // Simplify 'default' expression
            return false;
        }
    }
}
