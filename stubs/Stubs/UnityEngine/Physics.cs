// Stand-in for UnityEngine's colliders and Physics.Raycast (headless): rays are cast for real against the
// active colliders' boxes (a BoxCollider's box, a MeshCollider's mesh bounds) in their objects' space.
using System;

namespace UnityEngine
{
    public partial struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        /// <summary>
        /// Unity normalises direction whenever it is set; this setter keeps the vector as given,
        /// and only the constructor normalises.
        /// </summary>
        public Vector3 direction { get; set; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract partial class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The box in the object's local space.</summary>
        internal abstract Bounds LocalBox { get; }

        /// <summary>The world-space box around the collider (the local box's corners carried to world space).</summary>
        public Bounds bounds => WorldBox(transform, LocalBox);

        /// <summary>The world-space box around a box in the transform's local space (its corners carried to world space).</summary>
        internal static Bounds WorldBox(Transform transform, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var world = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return world;
        }
    }

    public sealed partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public sealed partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBox => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public static partial class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                var collider = (Collider)o;
                if (!collider.enabled) continue;
                Transform t = collider.transform;
                Vector3 origin = t.InverseTransformPoint(ray.origin);
                Vector3 through = t.InverseTransformPoint(ray.origin + ray.direction);
                Vector3 dir = through - origin;
                if (!IntersectBox(collider.LocalBox, origin, dir, out float along)) continue;
                Vector3 worldPoint = t.TransformPoint(origin + dir * along);
                float distance = Vector3.Distance(ray.origin, worldPoint);
                if (distance > maxDistance || distance >= best) continue;
                best = distance;
                hitInfo = new RaycastHit { collider = collider, point = worldPoint, distance = distance };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Slab test: the first parameter t ≥ 0 at which origin + t·dir enters the box.</summary>
        static bool IntersectBox(Bounds box, Vector3 origin, Vector3 dir, out float t)
        {
            // tMin starts at 0, so a ray whose origin lies inside a box hits it at distance 0;
            // Unity's Raycast does not detect colliders the ray starts inside.
            float tMin = 0f, tMax = float.PositiveInfinity;
            t = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis], lo = box.min[axis], hi = box.max[axis];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            t = tMin;
            return true;
        }
    }
}
