using UnityEngine;

namespace PeldaRia.Utils
{
    public static class UIUtils
    {
        // A white rounded rectangle to draw sliced: radius holds the corners' radii (top left, top right,
        // bottom right, bottom left), the sprite's border keeps them from stretching. With a border width, only
        // a frame of that width along the edge is drawn.
        public static Sprite CreateSprite(Vector4 radius, float borderWidth = 0f)
        {
            float left = Mathf.Max(radius.x, radius.w);
            float right = Mathf.Max(radius.y, radius.z);
            float top = Mathf.Max(radius.x, radius.y);
            float bottom = Mathf.Max(radius.z, radius.w);
            if (borderWidth > 0f)
            {
                left = Mathf.Max(left, borderWidth);
                right = Mathf.Max(right, borderWidth);
                top = Mathf.Max(top, borderWidth);
                bottom = Mathf.Max(bottom, borderWidth);
            }

            int width = Mathf.CeilToInt(left) + Mathf.CeilToInt(right) + 1;
            int height = Mathf.CeilToInt(top) + Mathf.CeilToInt(bottom) + 1;
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;

            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Pixel centre, measured from the top left corner.
                    var point = new Vector2(x + 0.5f, height - y - 0.5f);
                    float distance = DistanceInside(point, width, height, radius);
                    float alpha = Mathf.Clamp01(distance + 0.5f);
                    if (borderWidth > 0f)
                    {
                        alpha = Mathf.Min(alpha, Mathf.Clamp01(borderWidth - distance + 0.5f));
                    }
                    pixels[y * width + x] = new Color(1f, 1f, 1f, alpha);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();

            var border = new Vector4(Mathf.CeilToInt(left), Mathf.CeilToInt(bottom), Mathf.CeilToInt(right), Mathf.CeilToInt(top));
            return Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
        }

        // A sprite of an encoded image (PNG or JPEG); null when the data isn't one.
        public static Sprite CreateSprite(byte[] data)
        {
            Texture2D texture = CreateTexture(data);
            if (texture == null)
            {
                return null;
            }
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        // A texture of an encoded image (PNG or JPEG); null when the data isn't one.
        public static Texture2D CreateTexture(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(data))
            {
                Object.Destroy(texture);
                return null;
            }
            return texture;
        }

        // How far the point lies inside the rounded rectangle's edge (negative outside).
        private static float DistanceInside(Vector2 point, float width, float height, Vector4 radius)
        {
            float inside = Mathf.Min(Mathf.Min(point.x, width - point.x), Mathf.Min(point.y, height - point.y));
            float r;
            Vector2 centre;
            if (point.x < radius.x && point.y < radius.x)
            {
                r = radius.x;
                centre = new Vector2(r, r);
            }
            else if (point.x > width - radius.y && point.y < radius.y)
            {
                r = radius.y;
                centre = new Vector2(width - r, r);
            }
            else if (point.x > width - radius.z && point.y > height - radius.z)
            {
                r = radius.z;
                centre = new Vector2(width - r, height - r);
            }
            else if (point.x < radius.w && point.y > height - radius.w)
            {
                r = radius.w;
                centre = new Vector2(r, height - r);
            }
            else
            {
                return inside;
            }
            return r - Vector2.Distance(point, centre);
        }
    }
}
