/*
 * Base for highlight views created by UINavigation: it never takes raycasts, targets the
 * navigation's selected rect, and scales corner radii from the target so subclasses can draw
 * matching rounded highlights.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public abstract class UINavigationContainer : UIView
    {
        public virtual bool Animate { get; } = true;
        public virtual bool CanTab { get; protected set; } = true;

        public abstract void UpdateCornerRadius(UIView item = null);

        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = false;
        }

        protected UINavigation GetNavigation()
        {
            // Looks for UINavigation only on the direct parent.
            if (transform.parent)
                return transform.parent.GetComponent<UINavigation>();
            return null;
        }

        public virtual UIRect TargetUIItem()
        {
            return GetNavigation().Selected?.Rect;
        }

        protected virtual Vector4 GetCornerRadius(UIView item = null)
        {
            // The target's radius wins when it is a UIView, else the passed item's; both use only
            // the x scale, so radius 8 at scale 1.5 gives 12.
            var cornerRadius = Vector4.zero;
            var selected = TargetUIItem();
            if (selected != null && selected is UIView)
                cornerRadius = ((UIView)selected).CornerRadius * selected.Scale.x;
            else if (item != null)
                cornerRadius = item.CornerRadius * item.Scale.x;

            return cornerRadius;
        }

        public virtual bool BeforeContainerMove(UINavigation.Node node)
        {
            // By default the radius is refreshed and the move is always allowed.
            UpdateCornerRadius();
            return true;
        }

        public virtual void InitSubItems(UINavigation.Node node)
        {
            
        }
    }
}
