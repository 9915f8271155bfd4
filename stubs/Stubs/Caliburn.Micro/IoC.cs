// Replacement for Caliburn.Micro's IoC: the static service locator src/ calls as IoC.Get<T>(). Whoever configures
// the container (the project's bootstrapper) sets GetInstance, e.g. to SimpleContainer.GetInstance.
using System;

namespace Caliburn.Micro
{
    public static partial class IoC
    {
        /// <summary>Gives the instance of a service (type, key); set by the bootstrapper.</summary>
        public static Func<Type, string, object> GetInstance = (service, key) =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }
}
