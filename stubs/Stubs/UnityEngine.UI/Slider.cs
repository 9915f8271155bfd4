// Stand-in for UnityEngine.UI's Slider and Scrollbar (headless): a slider's value kept within its range (whole
// numbers if asked), raising onValueChanged when it changes; a scrollbar's value and handle size (set by its
// ScrollRect); the fill and handle RectTransforms anchored to where the value stands, as the real controls do.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        public partial class SliderEvent : UnityEvent<float>
        {
        }

        float minValueValue;
        float maxValueValue = 1f;
        bool wholeNumbersValue;
        float valueValue;
        Direction directionValue;
        RectTransform fillRectValue;
        RectTransform handleRectValue;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public RectTransform fillRect { get => fillRectValue; set { fillRectValue = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => handleRectValue; set { handleRectValue = value; UpdateVisuals(); } }
        public Direction direction { get => directionValue; set { directionValue = value; UpdateVisuals(); } }

        public float minValue { get => minValueValue; set { minValueValue = value; Set(valueValue, true); } }
        public float maxValue { get => maxValueValue; set { maxValueValue = value; Set(valueValue, true); } }
        public bool wholeNumbers { get => wholeNumbersValue; set { wholeNumbersValue = value; Set(valueValue, true); } }

        public float value
        {
            get => wholeNumbersValue ? Mathf.Round(valueValue) : valueValue;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValueValue, maxValueValue) ? 0f : Mathf.InverseLerp(minValueValue, maxValueValue, value);
            set => this.value = Mathf.Lerp(minValueValue, maxValueValue, value);
        }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(minValueValue, maxValueValue), Mathf.Max(minValueValue, maxValueValue));
            if (wholeNumbersValue) v = Mathf.Round(v);
            if (valueValue == v) { UpdateVisuals(); return; }
            valueValue = v;
            UpdateVisuals();
            if (sendCallback) onValueChanged.Invoke(v);
        }

        void UpdateVisuals()
        {
            int axis = directionValue == Direction.LeftToRight || directionValue == Direction.RightToLeft ? 0 : 1;
            bool reversed = directionValue == Direction.RightToLeft || directionValue == Direction.TopToBottom;
            // In this stub the fill is always placed by its anchors; Unity's Slider sets
            // fillAmount instead when the fill's Image is of Filled type.
            SliderVisuals.Place(fillRectValue, handleRectValue, axis, reversed, normalizedValue, 0f);
        }
    }

    public partial class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        float valueValue;
        float sizeValue = 0.2f;
        Direction directionValue;
        RectTransform handleRectValue;

        public RectTransform handleRect { get => handleRectValue; set { handleRectValue = value; UpdateVisuals(); } }
        public Direction direction { get => directionValue; set { directionValue = value; UpdateVisuals(); } }

        /// <summary>Where the handle stands, from 0 to 1.</summary>
        public float value
        {
            get => valueValue;
            // Setting the value raises no event in this stub, since this Scrollbar has no
            // onValueChanged; Unity's Scrollbar raises onValueChanged when the value changes and
            // can also round it to numberOfSteps.
            set
            {
                valueValue = Mathf.Clamp01(value);
                UpdateVisuals();
            }
        }

        /// <summary>The handle's length as a part of the bar, from 0 to 1.</summary>
        public float size
        {
            get => sizeValue;
            set { sizeValue = Mathf.Clamp01(value); UpdateVisuals(); }
        }

        void UpdateVisuals()
        {
            int axis = directionValue == Direction.LeftToRight || directionValue == Direction.RightToLeft ? 0 : 1;
            bool reversed = directionValue == Direction.RightToLeft || directionValue == Direction.TopToBottom;
            SliderVisuals.Place(null, handleRectValue, axis, reversed, valueValue, sizeValue);
        }
    }

    /// <summary>Anchors a fill and a handle along an axis at a normalized value, as Slider and Scrollbar do.</summary>
    static partial class SliderVisuals
    {
        internal static void Place(RectTransform fill, RectTransform handle, int axis, bool reversed, float normalized, float handleSize)
        {
            if (fill != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                if (reversed) min[axis] = 1f - normalized;
                else max[axis] = normalized;
                fill.anchorMin = min;
                fill.anchorMax = max;
            }
            if (handle != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                if (handleSize > 0f)
                {
                    float start = normalized * (1f - handleSize);
                    if (reversed) start = 1f - start - handleSize;
                    min[axis] = start;
                    max[axis] = start + handleSize;
                }
                else
                {
                    float at = reversed ? 1f - normalized : normalized;
                    min[axis] = at;
                    max[axis] = at;
                }
                handle.anchorMin = min;
                handle.anchorMax = max;
            }
        }
    }
}
