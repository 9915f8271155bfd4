/*
 * Draws the highlight as two sliced sprites, a solid outline and a half-transparent overlay in the
 * node's color, both grown by Expansion on every side. Border sprites are built from the corner
 * radius and cached per radius and expansion.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDefault : UINavigationContainer
    {
        /// <summary>
        /// Static and shared by all instances; entries are never evicted.
        /// </summary>
        private static Dictionary<(Vector4, float), (Sprite, Sprite)> spriteCache =
            new Dictionary<(Vector4, float), (Sprite, Sprite)>();

        public const float OutlineWidth = 3f;
        public UIView Outline, Overlay;
        private Color baseColor;
        public virtual float Expansion { get; } = 10f;

        protected override void Initialize()
        {
            base.Initialize();

            Outline = Create<UIView>(transform, "Outline");
            Outline.RaycastTarget = false;
            Outline.ImageComponent.type = Image.Type.Sliced;

            Overlay = Create<UIView>(transform, "Overlay");
            Overlay.RaycastTarget = false;
            Overlay.ImageComponent.type = Image.Type.Sliced;

            baseColor = UINavigation.DefaultBaseColor;
            SetColors();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // With Expansion 10 and a 100×40 container, both children sit at (-10,-10) and measure
            // 120×60.
            Outline.Position = -Vector2.one * Expansion;
            Outline.Size = Size + Vector2.one * Expansion * 2;
            Overlay.Position = Outline.Position;
            Overlay.Size = Outline.Size;
        }

        protected override Vector4 GetCornerRadius(UIView item = null)
        {
            var r = base.GetCornerRadius(item);
            // Square corners stay square; rounded ones grow with the outline, so 8 becomes 18.
            if (r != Vector4.zero) r += Vector4.one * Expansion;
            return r;
        }

        public override void UpdateCornerRadius(UIView item = null)
        {
            (Outline.ImageComponent.sprite, Overlay.ImageComponent.sprite) = getSprites(item);
            Outline.ImageComponent.type = Image.Type.Sliced;
        }

        public static Sprite createBorder(Vector4 cornerRadius, float borderWidth)
        {
            // The sign is 1, 0 or -1 per corner, so only rounded corners gain half the border
            // width: radius 18 with width 3 becomes 19.5.
            var widthFix = new Vector4(
                Math.Sign(cornerRadius.x),
                Math.Sign(cornerRadius.y),
                Math.Sign(cornerRadius.z),
                Math.Sign(cornerRadius.w)
            );
            return PeldaRia.Utils.UIUtils.CreateSprite(cornerRadius + widthFix * borderWidth / 2, borderWidth);
        }

        public override bool BeforeContainerMove(UINavigation.Node node)
        {
            base.BeforeContainerMove(node);
            // The color is taken from each newly focused node.
            baseColor = node.BaseColor;
            SetColors();

            return true;
        }

        private void SetColors()
        {
            Outline.BackgroundColor = baseColor;
            // The overlay keeps the base RGB at half the base alpha.
            Overlay.BackgroundColor = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a * 0.5f);
        }

        private (Sprite, Sprite) getSprites(UIView item = null)
        {
            var r = GetCornerRadius(item);
            if (!spriteCache.ContainsKey((r, Expansion)))
                spriteCache.Add((r, Expansion), (createBorder(r, OutlineWidth), createBorder(r, OutlineWidth + Expansion)));
            return spriteCache[(r, Expansion)];
        }
    }
}
