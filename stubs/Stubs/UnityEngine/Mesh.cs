// Stand-in for UnityEngine's Mesh and the components that hold and show one (headless): the geometry is kept
// (vertices, indices, uvs, normals computed for real, bounds); renderers keep their materials and give their mesh's world box; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed partial class Mesh : Object
    {
        Vector3[] verticesValue = new Vector3[0];
        Vector3[] normalsValue = new Vector3[0];
        readonly Dictionary<int, Vector2[]> uvChannels = new Dictionary<int, Vector2[]>();
        int[] indices = new int[0];

        public Vector3[] vertices
        {
            get => (Vector3[])verticesValue.Clone();
            set { verticesValue = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector3[] normals => (Vector3[])normalsValue.Clone();
        public MeshTopology topology { get; private set; }
        public UnityEngine.Rendering.IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs) => uvChannels[channel] = uvs.ToArray();

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            // The submesh argument is ignored and the indices go unchecked; Unity keeps indices
            // per submesh and rejects ones past the vertex count.
            this.indices = (int[])indices.Clone();
            this.topology = topology;
        }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verticesValue[0], max = verticesValue[0];
            foreach (Vector3 v in verticesValue) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) / 2f, max - min);
        }

        /// <summary>Vertex normals: the normalised sum of the normals of the triangles around each vertex.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[verticesValue.Length];
            if (topology == MeshTopology.Triangles)
                for (int i = 0; i + 2 < indices.Length; i += 3)
                {
                    int a = indices[i], b = indices[i + 1], c = indices[i + 2];
                    Vector3 n = Vector3.Cross(verticesValue[b] - verticesValue[a], verticesValue[c] - verticesValue[a]);
                    sums[a] += n;
                    sums[b] += n;
                    sums[c] += n;
                }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            normalsValue = sums;
        }

        /// <summary>Tangents only serve normal-mapped shading, which is not done here.</summary>
        public void RecalculateTangents()
        {
        }
    }

    public sealed partial class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        /// <summary>
        /// Both names give the same Mesh here; in Unity, reading mesh first replaces it with a copy
        /// of sharedMesh.
        /// </summary>
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public partial class Renderer : Component
    {
        Material[] materialsValue = new Material[0];
        bool enabledValue = true;

        public bool enabled { get => enabledValue; set => enabledValue = value; }

        public Material material
        {
            // Unity's getter hands back a per-renderer copy of the material; this stub returns the
            // shared one.
            get => materialsValue.Length > 0 ? materialsValue[0] : null;
            set => materialsValue = new[] { value };
        }

        public Material[] materials
        {
            get => (Material[])materialsValue.Clone();
            set => materialsValue = (Material[])value.Clone();
        }

        /// <summary>The world-space box around the object's mesh.</summary>
        public Bounds bounds => Collider.WorldBox(transform, GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.zero));
    }

    public sealed partial class MeshRenderer : Renderer
    {
    }
}
