/*
 * Adds a career level badge to the avatar. The badge is a cached image that starts hidden and
 * transparent. ShowCareerLevel toggles it and CareerLogoUrl loads it. Each time the base
 * recalculates the diameter, the badge is resized to half the avatar width and placed so it
 * overlaps past the lower edge.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Avatar
{
    public class AvatarWithCareerView : AvatarView
    {
        public bool ShowCareerLevel
        {
            get => !careerLogo.Hidden;
            set => careerLogo.Hidden = !value;
        }
        
        public string CareerLogoUrl
        {
            get => careerLogo.Url;
            set => SetCareerLogo(value);
        }

        private UICachedImageView careerLogo;

        protected override void Initialize()
        {
            // The logo must exist before base.Initialize, because that calls the overridden
            // RecalculateDiameter, which positions it.
            careerLogo = UIRect.Create<UICachedImageView>(transform, "careerLogo");
            
            careerLogo.Hidden = true;
            careerLogo.BackgroundColor = Colors.Clear;
        
            base.Initialize();
            // Moved after AvatarImage, which base.Initialize creates, so the badge draws on top of
            // the photo.
            careerLogo.transform.SetAsLastSibling();
        }

        protected override void RecalculateDiameter()
        {
            base.RecalculateDiameter();

            // All sizes follow the width. For example, a diameter of 92 gives a 46 logo with Top =
            // 92 - 46 + 21.16 = 67.16 and Left = 67.16 - 17.48 = 49.68, so the badge reaches 21.16
            // past the bottom edge.
            var logoSize = Width * 0.5f;

            careerLogo.Width = logoSize;
            careerLogo.Height = logoSize;
            careerLogo.Top = Height - careerLogo.Height + Width * 0.23f;
            careerLogo.Left = careerLogo.Top - Width * 0.19f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
        }

        private void SetCareerLogo(string url)
        {
            careerLogo.Url = url;
            // An unloaded logo is made transparent, so nothing is drawn until an image is present.
            careerLogo.Image.Color = careerLogo.IsLoaded ? Colors.White : Colors.Clear;
        }
    }
}
