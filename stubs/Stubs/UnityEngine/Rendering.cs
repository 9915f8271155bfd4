// Stand-in for the rendering parts of UnityEngine that src/ sets up (headless): skinned meshes, animators,
// colliders with ray casts computed for real, lights, render textures, property blocks, render and quality
// settings, the cursor. They keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer
    {
        MaterialPropertyBlock propertyBlock;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => propertyBlock = properties;
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Per-renderer shader values, kept by name id.</summary>
    public sealed partial class MaterialPropertyBlock
    {
        readonly Dictionary<int, Vector4> values = new Dictionary<int, Vector4>();

        // src/ fills blocks through SHUtils (the ambient light's spherical harmonics, as vectors).
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
    }

    /// <summary>Keeps the parameters it is given (Animator.StringToHash ids or names); no animation is played.</summary>
    public sealed partial class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly HashSet<int> triggers = new HashSet<int>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                // FNV-1a: a stable id for a parameter name.
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetInteger(int id, int value) => parameters[id] = value;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetTrigger(int id) => triggers.Add(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
    }

    /// <summary>Level-of-detail switching; keeps the forced level (-1: automatic).</summary>
    public sealed partial class LODGroup : Component
    {
        public int forcedLOD { get; private set; } = -1;
        public void ForceLOD(int index) => forcedLOD = index;
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public sealed partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public LightShadows shadows { get; set; }
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    /// <summary>A texture drawn into by the GPU in Unity; here it holds its size and the last texture blitted to it.</summary>
    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        internal Texture Source { get; set; }

        /// <summary>Allocates the texture on the GPU in Unity; there is nothing to allocate here.</summary>
        public bool Create() => true;

        public void Release() => Source = null;
    }

    public static partial class Graphics
    {
        /// <summary>Copies a texture into a render texture (no shader runs: the target keeps the source).</summary>
        public static void Blit(Texture source, RenderTexture dest) => dest.Source = source;
    }

    public static partial class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
    }

    public static partial class QualitySettings
    {
        public static int qualityLevel { get; private set; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => qualityLevel = index;
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static partial class Cursor
    {
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public enum IndexFormat
    {
        UInt16,
        UInt32
    }

    /// <summary>Third-order spherical harmonics: 9 coefficients for each of red, green and blue.</summary>
    public unsafe partial struct SphericalHarmonicsL2 : IEquatable<SphericalHarmonicsL2>
    {
        fixed float coefficients[27];

        public float this[int rgb, int coefficient]
        {
            get
            {
                Check(rgb, coefficient);
                return coefficients[rgb * 9 + coefficient];
            }
            set
            {
                Check(rgb, coefficient);
                coefficients[rgb * 9 + coefficient] = value;
            }
        }

        static void Check(int rgb, int coefficient)
        {
            if (rgb < 0 || rgb > 2 || coefficient < 0 || coefficient > 8)
                throw new IndexOutOfRangeException("Invalid index!");
        }

        public bool Equals(SphericalHarmonicsL2 other)
        {
            for (int i = 0; i < 27; i++)
                if (coefficients[i] != other.coefficients[i]) return false;
            return true;
        }

        public override bool Equals(object obj) => obj is SphericalHarmonicsL2 other && Equals(other);

        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 27; i++) hash = hash * 31 + coefficients[i].GetHashCode();
            return hash;
        }
    }
}
