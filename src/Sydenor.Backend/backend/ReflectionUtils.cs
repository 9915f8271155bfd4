/*
 * Calls a method or sets a field on an object by name through reflection, reaching public and
 * non-public instance members of its runtime type. An unknown name throws ArgumentException.
 */
using System;
using System.Reflection;

namespace Sydenor.Backend.Utils
{
    public static class ReflectionUtils
    {
        public static object InvokeMethod(object o, string methodName, params object[] parameters)
        {
            var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var tp = o.GetType();

            // Lookup by name alone throws AmbiguousMatchException if the type has several
            // overloads with that name. Private members declared in base classes are not found.
            var method = tp.GetMethod(methodName, flags);
            if (method == null)
            {
                throw new ArgumentException($"No method {tp}.{methodName}");
            }

            // Exceptions thrown by the invoked method arrive wrapped in TargetInvocationException.
            return method.Invoke(o, parameters);
        }

        public static void SetField(object o, string fieldName, object parameter)
        {
            var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var tp = o.GetType();

            var field = tp.GetField(fieldName, flags);
            if (field == null)
            {
                throw new ArgumentException($"No field {tp}.{fieldName}");
            }

            // The value must be assignable to the field's type, or SetValue throws.
            field.SetValue(o, parameter);
        }
    }
}
