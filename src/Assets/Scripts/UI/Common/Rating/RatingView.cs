/*
 * Draws a row of MaxRating star images as children of this rect and colours the first N yellow to
 * show a rating of N. Initialize creates the stars and sizes the rect with TrimSize.
 * LayoutChildren spreads the stars evenly across whatever width the rect has, and SetRating only
 * changes colours.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Rating {
    public class RatingView : UIRect {
        public const int MaxRating = 5;
        private static readonly Color SetColor = Colors.Yellow;
        private static readonly Color UnsetColor = Colors.White;
        /// <summary>
        /// Gap between stars, used only by TrimSize. LayoutChildren recomputes the gap from the
        /// actual width.
        /// </summary>
        protected virtual int Space { get; } = 4;

        protected virtual string StarPath => "Images/Icons/icon-star";

        protected override void Initialize () {
            base.Initialize();
            for (int i = 0; i < MaxRating; i++) {
                UIImageView starImage = UIRect.Create<UIImageView>(transform);
                starImage.name = "starImage";
                starImage.Image.Sprite = Resources.Load<Sprite>(StarPath);
                starImage.Image.Size = starImage.Image.NativeSize / 2;
                starImage.Size = starImage.Image.NativeSize / 2;
            }

            TrimSize();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            var imageWidth = GetStarImage(0).Width;
            var totalWidth = MaxRating * imageWidth;
            // With the default Space of 4 and 20-wide stars, TrimSize gives a width of
            // 5*20+4*4=116, so the spacing here is (116-100)/4=4 again. A wider rect spreads the
            // stars further apart.
            var spacing = (Width - totalWidth) / (MaxRating - 1);

            for (int i = 0; i < MaxRating; i++) {
                var image = GetStarImage(i);
                image.Left = i * (imageWidth + spacing);
                image.CenterY = 0.5f * Height;
            }
        }

        public void TrimSize () {
            UIImageView star = GetStarImage(0);
            Height = star.Height;
            Width = MaxRating * star.Width + (MaxRating - 1) * Space;
        }

        public void SetRating (int rating) {
            for (int i = 0; i < MaxRating; i++) {
                GetStarImage(i).Color = i < rating ? SetColor : UnsetColor;
            }
        }

        /// <summary>
        /// Assumes the star images are the first children, in creation order.
        /// </summary>
        protected UIImageView GetStarImage(int index) {
            var rect = transform.GetChild(index);
            return rect.GetComponent<UIImageView>();
        }
    }
}
