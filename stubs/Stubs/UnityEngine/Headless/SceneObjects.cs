// Part of the headless stand-in of Unity: the one scene's registry of GameObjects (what Unity's native side keeps),
// the roots in creation order for the start program, and the destruction of objects (deferred or at once).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Headless
{
    public static partial class SceneObjects
    {
        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<(Object target, float dueTime)> pendingDestroy = new List<(Object, float)>();

        /// <summary>The live GameObjects without a parent, in creation order.</summary>
        public static GameObject[] GetRootGameObjects() =>
            all.Where(go => !go.isDestroyed && go.transform.parent == null).ToArray();

        internal static void Register(GameObject go) => all.Add(go);

        internal static GameObject[] AllGameObjects() => all.Where(go => !go.isDestroyed).ToArray();

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroy.Add((target, Time.time + Math.Max(0f, delay)));
        }

        /// <summary>Destroys what was scheduled and is due; called at the end of each frame.</summary>
        internal static void RunDueDestroys()
        {
            var due = pendingDestroy.Where(p => p.dueTime <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.dueTime <= Time.time);
            foreach (var (target, _) in due)
                if (target) DestroyNow(target);
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    if (t.gameObject != null && !t.gameObject.isDestroyed)
                        Debug.LogError("Can't destroy Transform component of '" + t.gameObject.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    Lifecycle.DestroyComponent(c);
                    c.gameObject?.components.Remove(c);
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.isDestroyed) return;
            if (go.activeInHierarchy) Lifecycle.HierarchyActiveChanged(go, false);
            DestroyTree(go);
            Transform parent = go.transform.parent;
            if (parent != null) parent.RemoveChild(go.transform);
            all.RemoveAll(g => g.isDestroyed);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.ChildrenSnapshot())
                DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray())
                Lifecycle.DestroyComponent(c);
            go.isDestroyed = true;
        }
    }
}
