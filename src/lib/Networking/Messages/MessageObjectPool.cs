/*
 * Keeps one shared instance per type. It is created on the first Get and returned again on later
 * calls. IRecyclable objects are recycled on each Get, so a caller still holding an earlier result
 * of the same type sees it reset.
 */
using System;
using System.Collections.Generic;

namespace MPCommon.Messages
{

    public class MessageObjectPool
    {
        private Dictionary<Type, object> pool = new Dictionary<Type, object>();

        public T Get<T>()
            where T : new()
        {
            var type = typeof(T);
            if (!pool.TryGetValue(type, out var value))
            {
                value = Activator.CreateInstance<T>();
                pool[type] = value;
            }
            ResetObject(value);
            return (T)value;
        }

        private static void ResetObject(object obj)
        {
            if (obj is IRecyclable r)
                r.Recycle();
        }

    }
}
