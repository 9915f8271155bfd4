/*
 * Builds a Unity Slider from a white Background track, a grey Fill inside a Fill Area and a white
 * Handle inside a Handle Slide Area. The value properties pass straight through to the Slider.
 * LayoutChildren sizes these parts from the slider's size and direction, with every part centred.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UISlider : UIRect
    {
        private const float DefaultHandleSize = 20f;
        /// <summary>
        /// Thickness of the track along the cross axis.
        /// </summary>
        private const float SlideAreaSize = 8f;

        public Slider SliderComponent { get; private set; }
        public UIView Background { get; private set; }
        public UIRect FillArea { get; private set; }
        public UIView Fill { get; private set; }
        public UIRect HandleSlideArea { get; private set; }
        public UIView Handle { get; private set; }

        public float MinValue
        {
            get { return SliderComponent.minValue; }
            set { SliderComponent.minValue = value; }
        }

        public float MaxValue
        {
            get { return SliderComponent.maxValue; }
            set { SliderComponent.maxValue = value; }
        }

        public float NormalizedValue
        {
            get { return SliderComponent.normalizedValue; }
            set { SliderComponent.normalizedValue = value; }
        }

        public float Value
        {
            get { return SliderComponent.value; }
            set { SliderComponent.value = value; }
        }


        public bool WholeNumbers
        {
            get { return SliderComponent.wholeNumbers; }
            set { SliderComponent.wholeNumbers = value; }
        }

        public Slider.Direction Direction
        {
            get { return SliderComponent.direction; }
            set { SliderComponent.direction = value; }
        }

        public Slider.SliderEvent OnValueChanged
        {
            get { return SliderComponent.onValueChanged; }
            set { SliderComponent.onValueChanged = value; }
        }


        protected override void Initialize()
        {
            base.Initialize();

            Background = Create<UIView>(transform, "Background");
            Background.BackgroundColor = Color.white;

            FillArea = Create<UIRect>(transform, "Fill Area");
            Fill = Create<UIView>(FillArea.transform);
            Fill.name = "Fill";
            Fill.BackgroundColor = new Color(.7f, .7f, .7f);

            HandleSlideArea = Create<UIRect>(transform, "Handle Slide Area");
            Handle = Create<UIView>(HandleSlideArea.transform, "Handle");
            Handle.BackgroundColor = Color.white;
            // A centred pivot keeps the handle centred on the slider's position.
            Handle.RectTransform.pivot = new Vector2(.5f, .5f);

            SliderComponent = AddComponent<Slider>();
            SliderComponent.targetGraphic = Handle.ImageComponent;
            SliderComponent.fillRect = Fill.RectTransform;
            SliderComponent.handleRect = Handle.RectTransform;

            // Defaults to 160 wide and max(20, 8) = 20 high.
            Size = new Vector2(160, Mathf.Max(DefaultHandleSize, SlideAreaSize));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var horizontal = (SliderComponent.direction == Slider.Direction.LeftToRight ||
                              SliderComponent.direction == Slider.Direction.RightToLeft);
            // The track is thin across the slider and full length along it; at 160 by 20
            // horizontal it is 160 by 8.
            Background.Size = horizontal ? new Vector2(Width, SlideAreaSize) : new Vector2(SlideAreaSize, Height);
            Background.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);

            FillArea.Size = Background.Size;
            FillArea.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);

            // The handle is square, sized by the smaller side: 20 in the default layout.
            var handleSize = Math.Min(Width, Height);
            // Only the axis along the slider gets a size; the other stays 0.
            Handle.Size = horizontal ? new Vector2(handleSize, 0) : new Vector2(0, handleSize);

            // The slide area is shorter than the track by one handle length, so the handle's
            // centre moves over 160 - 20 = 140 and the handle never passes the track ends.
            HandleSlideArea.Size = horizontal
                ? new Vector2(Background.Width - handleSize, handleSize)
                : new Vector2(handleSize, Background.Height - handleSize);
            HandleSlideArea.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);
        }
    }
}
