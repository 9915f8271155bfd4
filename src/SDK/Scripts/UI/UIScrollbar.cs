/*
 * Wraps Unity's Scrollbar in a view whose grey Handle child is both the dragged rect and the
 * graphic that shows state. Thickness is the width of a vertical bar or the height of a horizontal
 * one, so it follows Direction. Initialize sets Direction to BottomToTop and then applies the
 * default thickness.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIScrollbar : UIView
    {
        public const float DefaultThickness = 20f;

        public Scrollbar ScrollbarComponent { get; private set; }
        public UIView Handle { get; private set; }

        public Scrollbar.Direction Direction
        {
            get { return ScrollbarComponent.direction; }
            set { ScrollbarComponent.direction = value; }
        }

        public bool Vertical => (Direction == Scrollbar.Direction.TopToBottom ||
                                 Direction == Scrollbar.Direction.BottomToTop);

        public bool Horizontal => (Direction == Scrollbar.Direction.LeftToRight ||
                                   Direction == Scrollbar.Direction.RightToLeft);


        /// <summary>
        /// Reads Direction each time, so set Direction before Thickness: changing Direction later
        /// does not move the value already applied to the other axis.
        /// </summary>
        public float Thickness
        {
            get
            {
                if (Vertical) return Width;
                return Height;
            }
            set
            {
                if (Vertical)
                    Width = value;
                else
                    Height = value;
            }
        }


        protected override void Initialize()
        {
            base.Initialize();

            Handle = Create<UIView>(transform, "Handle");
            Handle.BackgroundColor = new Color(.8f, .8f, .8f);
            ScrollbarComponent = AddComponent<Scrollbar>();
            ScrollbarComponent.targetGraphic = Handle.ImageComponent;
            ScrollbarComponent.handleRect = Handle.RectTransform;
            ScrollbarComponent.direction = Scrollbar.Direction.BottomToTop;
            Thickness = DefaultThickness;
        }
    }
}
