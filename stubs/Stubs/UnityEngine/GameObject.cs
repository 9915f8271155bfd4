// Stand-in for UnityEngine's GameObject (headless): a named node of the scene tree holding components, always with
// a Transform (replaced by a RectTransform when one is added). Activation runs the MonoBehaviours' Awake/OnEnable
// and OnDisable across the subtree, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Headless;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        GameObject(string name, bool inScene)
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
            transform = t;
            isAsset = !inScene;
            if (inScene) SceneObjects.Register(this);
        }

        /// <summary>A prefab (an object outside the scene, never awoken, that Instantiate copies into it): a blank model
        /// standing for missing art, with an empty mesh, its renderer, a LOD group, an animator;
        /// the biker models (Models/Biker/SydenorFemale, SydenorMale) with the blank parts the rider renderers look up
        /// by name (the body's and kit's LODs, the bike's LODs, saddle and wheels).</summary>
        internal static GameObject CreateAsset(string name)
        {
            var asset = new GameObject(name, false);
            asset.AddComponent<MeshFilter>();
            asset.AddComponent<MeshRenderer>();
            asset.AddComponent<LODGroup>();
            asset.AddComponent<Animator>();
            if (name == "SydenorFemale" || name == "SydenorMale")
            {
                string body = name == "SydenorFemale" ? "female" : "male";
                for (int i = 0; i < 4; i++) asset.AddPart($"{body.ToUpper()}_LOD{i}", typeof(SkinnedMeshRenderer));
                for (int i = 1; i < 4; i++) asset.AddPart($"{body}_stuff_LOD{i}", typeof(SkinnedMeshRenderer));
                for (int i = 0; i < 4; i++) asset.AddPart($"bike/lod{i}", typeof(MeshRenderer));
                for (int i = 0; i < 3; i++) asset.AddPart($"bike/lod{i}-skin", typeof(SkinnedMeshRenderer));
                foreach (string part in new[] { "saddle", "handleset/wheel_front", "wheel_back" })
                    asset.AddPart("bike/Armature_L_Lib/FRAME/" + part, null);
            }
            return asset;
        }

        /// <summary>Adds the blank part at a path of names under this prefab (with the parts on the way), with a renderer
        /// of that type and its blank material.</summary>
        void AddPart(string path, Type component)
        {
            Transform t = transform;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.Find(part);
                if (next == null)
                {
                    next = new GameObject(part, false).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            if (component != null) ((Renderer)t.gameObject.AddComponent(component)).material = new Material(Shader.Find("Standard")) { name = t.name };
        }

        internal bool isAsset;

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || transform.root.gameObject.isAsset) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfValue) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || isDestroyed) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now) Lifecycle.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException($"AddComponent: {componentType} is not a concrete Component type.");
            if (componentType == typeof(Transform)) return null;
            // An object has one transform: asking again for a RectTransform gives the one it has.
            if (componentType == typeof(RectTransform) && transform is RectTransform existing) return existing;
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            if (component is Transform newTransform)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the tree.
                Transform old = transform;
                components[components.IndexOf(old)] = newTransform;
                transform = newTransform;
                newTransform.TakeOver(old);
                old.isDestroyed = true;
                return newTransform;
            }
            components.Add(component);
            Lifecycle.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.isDestroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component own = GetComponent(type);
            if (own != null) return own;
            foreach (Transform child in transform.ChildrenSnapshot())
            {
                Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(GetComponents<T>());
            foreach (Transform child in transform.ChildrenSnapshot())
                child.gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Calls the method of that name on every MonoBehaviour of this object, as Unity's SendMessage.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // From another thread (a native plugin's), the message waits for the frame loop, as UnitySendMessage does.
            if (!Headless.PlayerLoop.IsMainThread)
            {
                Headless.PlayerLoop.Post(() => SendMessage(methodName, value));
                return;
            }
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.isDestroyed) continue;
                for (Type type = c.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = FindMessageMethod(type, methodName, value);
                    if (method == null) continue;
                    received = true;
                    object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
                    try { method.Invoke(mb, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    break;
                }
            }
            if (!received) Debug.LogWarning($"SendMessage {methodName} has no receiver!");
        }

        static MethodInfo FindMessageMethod(Type type, string methodName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (MethodInfo m in type.GetMethods(flags))
            {
                if (m.Name != methodName) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
                    return m;
            }
            return null;
        }

        /// <summary>The first active GameObject of that name, or null.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in SceneObjects.AllGameObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>An object with the components of a primitive as Unity makes it: a mesh (with the primitive's bounds;
        /// no geometry, since nothing is drawn here), a renderer, and a collider for the cube, plane and quad.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Vector3 size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f)
                : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f)
                : type == PrimitiveType.Capsule ? new Vector3(1f, 2f, 1f)
                : type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
            var mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Plane || type == PrimitiveType.Quad) go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }

        /// <summary>A copy of this object and its subtree; components are copied field by field.</summary>
        internal GameObject CloneTree()
        {
            var copy = new GameObject(name + "(Clone)");
            copy.CopyFrom(this);
            return copy;
        }

        void CopyFrom(GameObject source)
        {
            layer = source.layer;
            tag = source.tag;
            activeSelfValue = source.activeSelfValue;
            if (source.transform is RectTransform) AddComponent(typeof(RectTransform));
            transform.CopyLocalFrom(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                Component clone = c.CloneComponent();
                clone.gameObject = this;
                components.Add(clone);
            }
            foreach (Transform child in source.transform.ChildrenSnapshot())
            {
                var childCopy = new GameObject(child.gameObject.name);
                childCopy.transform.SetParent(transform, false);
                childCopy.CopyFrom(child.gameObject);
            }
            if (transform.parent == null && activeInHierarchy)
                Lifecycle.HierarchyActiveChanged(this, true);
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }
}
