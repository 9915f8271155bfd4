// Stand-in additions (headless) for the members the project's UI framework calls beyond the engine core: sprites
// with a 9-slice border, loading an encoded image into a texture (its size is read from the PNG or JPEG header;
// nothing is decoded, as nothing is drawn), and UIBehaviour.IsDestroyed.

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public sealed partial class Sprite
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            Sprite sprite = Create(texture, rect, pivot, pixelsPerUnit);
            sprite.border = border;
            return sprite;
        }
    }

    public static partial class ImageConversion
    {
        /// <summary>Sizes the texture to the PNG or JPEG image in data; false (texture untouched) for other data.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || !TryReadSize(data, out int width, out int height)) return false;
            tex.Resize(width, height);
            return true;
        }

        static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            // PNG: signature, then the IHDR chunk holding width and height big-endian at bytes 16 and 20.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return width > 0 && height > 0;
            }
            // JPEG: walk the segments up to a start-of-frame one (0xC0..0xCF but 0xC4, 0xC8, 0xCC).
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) return false;
                    byte marker = data[i + 1];
                    int length = BigEndian(data, i + 2, 2);
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(data, i + 5, 2);
                        width = BigEndian(data, i + 7, 2);
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[offset + i];
            return value;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour
    {
        /// <summary>True once the component has been destroyed.</summary>
        public bool IsDestroyed() => isDestroyed;
    }
}
