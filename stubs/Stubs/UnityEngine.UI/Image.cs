// Stand-in for UnityEngine.UI's Image and RawImage (headless): the sprite or texture shown and how (type, fill,
// aspect), kept as state; SetNativeSize sizes the RectTransform to the sprite's or texture's pixels. An Image's
// preferred size for the layout groups is its sprite's size.

namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic, ILayoutInput
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public enum Origin360
        {
            Bottom,
            Right,
            Top,
            Left
        }

        float fillAmountValue = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }

        public float fillAmount
        {
            get => fillAmountValue;
            set => fillAmountValue = Mathf.Clamp01(value);
        }

        public override void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Uses the sprite's pixel size as is, here and in Preferred; Unity divides it by the
            // image's pixelsPerUnit.
            rectTransform.sizeDelta = sprite.rect.size;
        }

        /// <summary>
        /// Sliced and tiled images report their border as their minimum here; Unity's Image always
        /// reports a minimum of 0.
        /// </summary>
        float ILayoutInput.Min(int axis) => type == Type.Sliced || type == Type.Tiled ? Border(axis) : 0f;

        float ILayoutInput.Preferred(int axis)
        {
            if (sprite == null) return 0f;
            return type == Type.Sliced || type == Type.Tiled ? Border(axis) : sprite.rect.size[axis];
        }

        float ILayoutInput.Flexible(int axis) => -1f;

        float Border(int axis)
        {
            if (sprite == null) return 0f;
            Vector4 b = sprite.border;
            return axis == 0 ? b.x + b.z : b.y + b.w;
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override void SetNativeSize()
        {
            if (texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(Mathf.RoundToInt(texture.width * uvRect.width), Mathf.RoundToInt(texture.height * uvRect.height));
        }
    }
}
