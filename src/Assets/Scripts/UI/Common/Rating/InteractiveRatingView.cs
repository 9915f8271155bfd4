/*
 * Turns the star images built by the base rating view into clickable buttons. A click reports the
 * chosen rating to RatingChangedAction and then colours the stars up to that rating.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Rating {
    public class InteractiveRatingView : RatingView {
        public System.Action<int> RatingChangedAction { get; set; }
        /// <summary>
        /// Filled in Initialize with one button per star, in star order.
        /// </summary>
        public Button[] Buttons { get; private set; } = new Button[MaxRating];

        protected override int Space => 30;
        protected override string StarPath => "Images/Icons/bigicon-star";

        protected override void Initialize() {
            base.Initialize();

            for (var i = 0; i < MaxRating; i++) {
                UIImageView image = GetStarImage(i);
                image.SetCornerRadius(image.Height / 2f);
                image.AddComponent<MouseOverPointer>();

                Button button = image.AddComponent<Button>();

                // The rating is the clicked star's child position plus one, so clicking the third
                // child reports 3. This listener runs before the stars are recoloured.
                button.onClick.AddListener(() => RatingChangedAction?.Invoke(GetIndex(image.transform) + 1));
                button.onClick.AddListener(() => SetRating(GetIndex(image.transform) + 1));
                
                Buttons[i] = button;
            }
        }

        private int GetIndex(Transform t) {
            for (int i = 0; i < transform.childCount; i++) {
                if (transform.GetChild(i) == t) {
                    return i;
                }
            }
            return -1;
        }
    }
}
