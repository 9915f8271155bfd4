// Stand-in for UnityEngine's Object (headless): base of every engine object. Keeps a name and an id, and compares
// equal to null once destroyed, as Unity's objects do. Destroy is deferred to the end of the frame (or later by
// its delay); DestroyImmediate acts at once. Instantiate copies the object (a GameObject with its whole tree).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextInstanceId;

        int instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
        string objectName = "";
        internal bool isDestroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && isDestroyed);
        public override int GetHashCode() => instanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Destroys the object at the end of the frame, or <paramref name="t"/> seconds later.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            SceneObjects.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            SceneObjects.DestroyNow(obj);
        }

        /// <summary>There is a single scene here: the object lives until destroyed anyway.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return go.CloneTree();
            if (original is Component c)
            {
                GameObject copy = c.gameObject.CloneTree();
                int index = c.gameObject.components.IndexOf(c);
                return copy.components[index];
            }
            Object clone = original.CloneObject();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>A copy of a plain asset for Instantiate; assets holding mutable state override it.</summary>
        internal virtual Object CloneObject()
        {
            var clone = (Object)MemberwiseClone();
            clone.instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        /// <summary>The live, active objects of the given type in the scene (components and GameObjects).</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in SceneObjects.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.isDestroyed && (!(c is Behaviour b) || b.enabled))
                        found.Add(c);
            }
            return found.ToArray();
        }
    }
}
