/*
 * A circular avatar made of two layers. The outer view's background colour forms the border ring.
 * A cached image inside it is inset by the border width. Changing Diameter, BorderWidth or Sizes
 * recomputes both sizes. SetDefaultBorderColor then chooses the ring colour from the base colour
 * and from whether the image has loaded. Pointer enter switches the ring to yellow when MouseOver
 * is on, and pointer exit restores the colour last chosen.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Common.Avatar
{
    public class AvatarView : UIView, IPointerEnterHandler, IPointerExitHandler
    {
        private static readonly Color mouseoverBorderColor = Colors.Yellow;
        private static readonly Color placeholderBorderColor = new Color(0.329f, 0.353f, 0.396f);
        private static readonly Color defaultBorderColor = Colors.Blue;
        private const string placeholderPath = "Images/avatarPlaceholder";
        
        /// <summary>
        /// This only gates the highlight on pointer enter; pointer exit always restores the base
        /// colour.
        /// </summary>
        public bool MouseOver { get; set; } = true;

        public string Url
        {
            get => AvatarImage.Url;
            // The setter goes through SetUrl, which also puts back the placeholder sprite and
            // refreshes the border colour.
            set => SetUrl(value);
        }


        public float Diameter
        {
            get => diameter;
            set
            {
                diameter = value;
                RecalculateDiameter();
            }
        }

        public float BorderWidth
        {
            get => borderWidth;
            set
            {
                borderWidth = value;
                RecalculateDiameter();
            }
        }
        
        public Color BaseBorderColor
        {
            get => baseBorderColor;
            set
            {
                baseBorderColor = value;
                SetDefaultBorderColor();
            }
        }
        
        private float borderWidth = 4f;
        private float diameter = 92f;
        private Color baseBorderColor = placeholderBorderColor;
        /// <summary>
        /// The ring colour shown when the pointer is not over the avatar; OnPointerExit restores
        /// it.
        /// </summary>
        private Color currentBaseBorderColor;

        public UICachedImageView AvatarImage { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            MaskChildren = false;
            
            AvatarImage = UIRect.Create<UICachedImageView>(transform, "AvatarImage");
            AvatarImage.Sprite = Resources.Load<Sprite>(placeholderPath);
            AvatarImage.MaskChildren = true;
            RecalculateDiameter();
        }

        /// <summary>
        /// The image sits at (border, border) with side diameter minus twice the border. For
        /// example, 92 and 4 give an 84 image inside a 4-wide ring. Both layers request the largest
        /// corner radius.
        /// </summary>
        protected virtual void RecalculateDiameter()
        {
            AvatarImage.Top = borderWidth;
            AvatarImage.Left = borderWidth;
            
            Width = diameter;
            Height = diameter;

            SetCornerRadius(float.MaxValue);
            
            AvatarImage.Width = (diameter - 2 * borderWidth);
            AvatarImage.Height = (diameter - 2 * borderWidth);
            
            AvatarImage.SetCornerRadius(float.MaxValue);

            // Runs last because the colour choice reads AvatarImage.IsLoaded.
            SetDefaultBorderColor();
        }

        private void SetUrl(string Url)
        {
            AvatarImage.Url = Url;

            // When the image is not loaded after the URL is set, the placeholder sprite is shown
            // in its place.
            if (!AvatarImage.IsLoaded)
            {
                AvatarImage.Sprite = Resources.Load<Sprite>(placeholderPath);
            }
            
            SetDefaultBorderColor();
        }

        private void SetDefaultBorderColor()
        {
            // With a border width of zero or less, the previous colour is kept. Before any
            // positive width has been applied, that colour is default(Color), with all components
            // zero.
            if (borderWidth > 0)
            {
                if (baseBorderColor != placeholderBorderColor)
                    currentBaseBorderColor = baseBorderColor;
                else if (AvatarImage.IsLoaded)
                    currentBaseBorderColor = baseBorderColor;
                else
                    currentBaseBorderColor = placeholderBorderColor;
            }

            // The outer view's background is what shows as the ring around the inset image.
            BackgroundColor = currentBaseBorderColor;
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (MouseOver)
            {
                BackgroundColor = mouseoverBorderColor;
            }
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            BackgroundColor = currentBaseBorderColor;
        }
        
        /// <summary>
        /// Sets both values and recalculates once. Note that the default border here is 2, while
        /// the field starts at 4.
        /// </summary>
        public void Sizes(float diameter, float border = 2f)
        {
            this.diameter = diameter;
            borderWidth = border;
            
            RecalculateDiameter();
        }
    }
}
