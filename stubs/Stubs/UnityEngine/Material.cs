// Stand-in for UnityEngine's Shader and Material (headless): a material keeps its shader and its named
// properties (colours, floats, textures, vectors, keywords) as values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader() { }

        /// <summary>A shader of that name (they all exist here, since nothing is compiled or drawn).</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public partial class Material : Object
    {
        Dictionary<int, object> properties = new Dictionary<int, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

        public Shader shader { get; set; }

        public Color color
        {
            get => properties.TryGetValue(Shader.PropertyToID("_Color"), out object v) && v is Color c ? c : default;
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => properties.TryGetValue(Shader.PropertyToID("_MainTex"), out object v) ? v as Texture : null;
            set => SetTexture("_MainTex", value);
        }

        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public void SetInt(int nameID, int value) => properties[nameID] = (float)value;
        public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;
        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;

        /// <summary>Whether the material holds a value for that property (there are no shader sources to ask here).</summary>
        public bool HasProperty(string name) => properties.ContainsKey(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        internal override Object CloneObject()
        {
            var clone = (Material)base.CloneObject();
            clone.properties = new Dictionary<int, object>(properties);
            clone.keywords = new HashSet<string>(keywords);
            return clone;
        }
    }
}
