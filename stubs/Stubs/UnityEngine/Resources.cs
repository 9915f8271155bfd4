// Stand-in for UnityEngine's Resources and the assets it hands out (headless): Load<T>(path) gives a blank
// placeholder asset named after the path (the same one for each call), except TextAsset, read from a real file
// `<dir of the Stubs assembly>/Resources/<path>.<any extension>` (null when there is none). AssetBundle gives a
// blank prefab too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }

    public sealed partial class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public static partial class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        /// <summary>The folder the resource files are copied to beside the Stubs assembly.</summary>
        static string Folder => Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location) ?? ".", "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (loaded)
            {
                if (loaded.TryGetValue((path, systemTypeInstance), out Object cached) && cached) return cached;
                Object asset = Create(path, systemTypeInstance);
                if (asset != null) loaded[(path, systemTypeInstance)] = asset;
                return asset;
            }
        }

        static Object Create(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset)) return ReadTextAsset(path);
            if (type == typeof(Sprite))
            {
                Texture2D texture = Blank(name);
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            if (type == typeof(Texture2D) || type == typeof(Texture)) return Blank(name);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(GameObject)) return GameObject.CreateAsset(name);
            return null;
        }

        /// <summary>A small transparent texture standing for an image that is not loaded here.</summary>
        static Texture2D Blank(string name) => new Texture2D(4, 4) { name = name };

        static TextAsset ReadTextAsset(string path)
        {
            string file = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(file), stem = Path.GetFileName(file);
            if (!Directory.Exists(dir)) return null;
            foreach (string candidate in Directory.GetFiles(dir, stem + ".*"))
                if (Path.GetFileNameWithoutExtension(candidate) == stem)
                    return new TextAsset(File.ReadAllBytes(candidate)) { name = stem };
            return null;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);

        /// <summary>Frees the placeholders nobody holds any more (they are kept until then).</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public sealed partial class AssetBundle : Object
    {
        Object[] assets;

        AssetBundle() { }

        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle { name = Path.GetFileNameWithoutExtension(path), assets = new Object[] { GameObject.CreateAsset(Path.GetFileNameWithoutExtension(path)) } } : null;

        public static AssetBundle LoadFromMemory(byte[] binary) =>
            binary == null || binary.Length == 0 ? null : new AssetBundle { name = "bundle", assets = new Object[] { GameObject.CreateAsset("bundle") } };

        /// <summary>The bundle's content: a blank prefab, since Unity's bundle format is not read here.</summary>
        public Object[] LoadAllAssets() => (Object[])assets.Clone();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in assets) o.isDestroyed = true;
            isDestroyed = true;
        }
    }
}
