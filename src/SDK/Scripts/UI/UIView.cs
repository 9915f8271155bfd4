/*
 * Gives a rect an Image background with animatable colour, optional alpha through a CanvasGroup
 * created on first use, optional masking of children, and rounded corners. CornerRadius only sets
 * a flag. LateUpdate then applies a sliced sprite from a static cache keyed by the four radii, so
 * several changes in one frame rebuild only once. The cache is shared by every view and kept to 16
 * sprites by evicting the one used longest ago. Setting BackgroundSprite drops any corner radius
 * so that LateUpdate does not replace the new sprite.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIView : UIRect
    {
        private class SpriteCacheItem
        {
            public Sprite Sprite;
            /// <summary>
            /// Last time the sprite was handed out, in UTC; eviction compares these times.
            /// </summary>
            public DateTime Time;

            public SpriteCacheItem(Sprite sprite)
            {
                Sprite = sprite;
                Time = DateTime.UtcNow;
            }
        }

        private const int MaxSpriteCacheCount = 16;

        /// <summary>
        /// Static, so views with equal radii share one sprite.
        /// </summary>
        private static Dictionary<Vector4, SpriteCacheItem> spriteCache = new Dictionary<Vector4, SpriteCacheItem>();

        public Image ImageComponent { get; private set; }
        public Mask MaskComponent { get; private set; }
        public CanvasGroup CanvasGroupComponent { get; private set; }

        public Color BackgroundColor
        {
            get { return ImageComponent.color; }
            set { ImageComponent.color = value; }
        }

        public void SetBackgroundColorAnimated(Color color, float duration = 0.3f,
            System.Action completed = null)
        {
            var animation = new ColorAnimation(BackgroundColor, color, duration, completed);
            AddAnimation("BackgroundColor", animation);
        }

        public float Alpha
        {
            // Reads as 1 until a CanvasGroup exists; the first set creates one.
            get { return CanvasGroupComponent != null ? CanvasGroupComponent.alpha : 1; }
            set
            {
                if (CanvasGroupComponent == null)
                    CanvasGroupComponent = AddComponent<CanvasGroup>();
                CanvasGroupComponent.alpha = value;
            }
        }

        public void SetAlphaAnimated(float alpha, float duration = 0.3f,
            System.Action completed = null)
        {
            var animation = new FloatAnimation(Alpha, alpha, duration, completed);
            AddAnimation("Alpha", animation);
        }


        public Sprite BackgroundSprite
        {
            get { return ImageComponent.sprite; }
            set
            {
                ImageComponent.sprite = value;
                ImageComponent.type = Image.Type.Simple;
                // Clearing the radius and flag stops a pending LateUpdate from overwriting the
                // sprite just set.
                cornerRadius = Vector4.zero;
                needsUpdateCornerRadius = false;
            }
        }

        public Vector4 CornerRadius
        {
            get { return cornerRadius; }
            set
            {
                // An equal value sets no flag, so the sprite is not rebuilt.
                if (cornerRadius != value)
                {
                    cornerRadius = value;
                    needsUpdateCornerRadius = true;
                }
            }
        }

        public bool MaskChildren
        {
            get { return MaskComponent != null; }
            set
            {
                if (value)
                {
                    if (MaskComponent == null)
                        MaskComponent = AddComponent<Mask>();
                }
                else if (MaskComponent != null)
                    Destroy(MaskComponent);
            }
        }

        public bool RaycastTarget
        {
            get { return ImageComponent.raycastTarget; }
            set { ImageComponent.raycastTarget = value; }
        }


        protected override void Initialize()
        {
            base.Initialize();

            ImageComponent = AddComponent<Image>();
            BackgroundColor = Color.clear;
        }

        protected override void Update()
        {
            base.Update();

            if (MaskChildren)
            {
                // Masking needs a visible alpha, so a fully clear background is raised to 0.005
                // each frame while masking is on.
                if (BackgroundColor.a == 0)
                {
                    // Unity's bug. Mask doesn't work when the alpha of the color is zero.
                    var color = BackgroundColor;
                    color.a = 0.005f;
                    BackgroundColor = color;
                }
            }
        }


        private Vector4 cornerRadius;
        private bool needsUpdateCornerRadius;

        protected void LateUpdate()
        {
            if (needsUpdateCornerRadius)
                UpdateCornerRadius();
        }

        public void SetCornerRadius(float radius)
        {
            // float.MaxValue stands for a full round end: half the height, so 20 for a height of
            // 40.
            if (radius == float.MaxValue)
                radius = Height / 2;
            CornerRadius = radius * Vector4.one;
        }

        private void UpdateCornerRadius()
        {
            if (CornerRadius != Vector4.zero)
            {
                ImageComponent.sprite = GetSprite(CornerRadius);
                // Sliced type lets the corners keep their size while the image stretches.
                ImageComponent.type = Image.Type.Sliced;
            }
            else
            {
                // A zero radius goes back to a plain Simple image.
                ImageComponent.sprite = null;
                ImageComponent.type = Image.Type.Simple;
            }

            needsUpdateCornerRadius = false;
        }


        private static Sprite GetSprite(Vector4 radius)
        {
            SpriteCacheItem item;
            if (spriteCache.TryGetValue(radius, out item))
            {
                // A cache hit refreshes the time, so often-used radii are not evicted.
                item.Time = DateTime.UtcNow;
                return item.Sprite;
            }

            var sprite = Utils.UIUtils.CreateSprite(radius);
            spriteCache.Add(radius, new SpriteCacheItem(sprite));
            // Trims the cache right after adding, so it never stays above MaxSpriteCacheCount.
            UpdateSpriteCache();
            return sprite;
        }

        private static void UpdateSpriteCache()
        {
            while (spriteCache.Count > MaxSpriteCacheCount)
            {
                // Each loop pass finds the entry with the oldest time and removes it, until at
                // most 16 remain.
                var destivationDate = DateTime.MaxValue;
                var destivationRadius = Vector4.zero;

                foreach (var pair in spriteCache)
                {
                    var date = pair.Value.Time;
                    if (date < destivationDate)
                    {
                        destivationDate = date;
                        destivationRadius = pair.Key;
                    }
                }

                // With at least one entry present some time is below DateTime.MaxValue, so removal
                // happens each pass.
                if (destivationDate != DateTime.MaxValue)
                    spriteCache.Remove(destivationRadius);
            }
        }
    }
}
