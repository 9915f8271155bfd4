/*
 * Wraps a Unity UI Image added to the rect and passes colour, sprite, fill and aspect settings
 * straight through to it. The colour can also be animated from its current value. NativeSize reads
 * the sprite's pixel rect, and SetNativeSize and TrimSize size the rect from it. Tinted swaps in
 * one material that all instances share, loaded from Resources on first use.
 */
using PeldaRia.UI.Animations;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIImage : UIRect
    {
        public Image ImageComponent { get; private set; }

        public Color Color
        {
            get
            {
                return ImageComponent.color;
            }
            set
            {
                ImageComponent.color = value;
            }
        }

        public void SetColorAnimated(Color color, float duration = 0.3f, Action completed = null)
        {
            var animation = new ColorAnimation(Color, color, duration, completed);
            AddAnimation("Color", animation);
        }

        public Sprite Sprite
        {
            get
            {
                return ImageComponent.sprite;
            }
            set
            {
                ImageComponent.sprite = value;
            }
        }

        public Image.Type ImageType
        {
            get
            {
                return ImageComponent.type;
            }
            set
            {
                ImageComponent.type = value;
            }
        }

        public Image.FillMethod FillMethod
        {
            get
            {
                return ImageComponent.fillMethod;
            }
            set
            {
                ImageComponent.fillMethod = value;
            }
        }

        public float FillAmount
        {
            get
            {
                return ImageComponent.fillAmount;
            }
            set
            {
                ImageComponent.fillAmount = value;
            }
        }

        public bool PreserveAspect
        {
            get
            {
                return ImageComponent.preserveAspect;
            }
            set
            {
                ImageComponent.preserveAspect = value;
            }
        }

        public Vector2 NativeSize
        {
            get
            {
                // NativeSize is zero when there is no sprite. SetNativeSize then collapses the
                // rect, and TrimSize leaves it unchanged.
                return Sprite != null ? Sprite.rect.size : Vector2.zero;
            }
        }

        public bool Tinted
        {
            get
            {
                // Tinted reads true only while the shared tinted material is set, and any other
                // material reads false.
                return ImageComponent.material == TintedSpriteMaterial;
            }
            set
            {
                // Turning the tint off sets the material to null, so the Image falls back to its
                // default material.
                ImageComponent.material = (value ? TintedSpriteMaterial : null);
            }
        }

        static Material tintedSpriteMaterial;
        static Material TintedSpriteMaterial
        {
            get
            {
                if (tintedSpriteMaterial == null)
                {
                    // If the load finds nothing, the field stays null and the load is tried again
                    // on the next access.
                    tintedSpriteMaterial = Resources.Load<Material>("Materials/TintedImageMaterial");
                }
                return tintedSpriteMaterial;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            ImageComponent = AddComponent<Image>();
            // Images don't take raycasts, so pointer events pass through them to whatever lies
            // beneath.
            ImageComponent.raycastTarget = false;
        }

        public void SetNativeSize()
        {
            Size = NativeSize;
        }

        // Shrinks the rect to the part the sprite covers: its native size when the rect has none yet, otherwise
        // the sprite fitted into the rect with its aspect kept.
        public void TrimSize()
        {
            Vector2 nativeSize = NativeSize;
            if (nativeSize.x <= 0f || nativeSize.y <= 0f)
            {
                return;
            }
            if (Width <= 0f || Height <= 0f)
            {
                Size = nativeSize;
                return;
            }
            // The smaller ratio keeps the whole sprite inside the rect. For example, a 100x50 rect
            // and a 40x40 sprite give min(2.5, 1.25) = 1.25, so the rect becomes 50x50.
            float scale = Mathf.Min(Width / nativeSize.x, Height / nativeSize.y);
            Size = nativeSize * scale;
        }
    }
}
