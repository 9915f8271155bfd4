// Stand-in for UnityEngine.UI's Graphic and MaskableGraphic (headless): a UI element's color, material and raycast
// flag, kept as state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
        static Material defaultGraphicMaterial;
        Material materialValue;

        public virtual Color color { get; set; } = Color.white;

        /// <summary>Whether the element takes pointer events (see GraphicRaycaster).</summary>
        public virtual bool raycastTarget { get; set; } = true;

        /// <summary>The material set, or the UI's default material when none is.</summary>
        public virtual Material material
        {
            get
            {
                if (materialValue != null) return materialValue;
                return defaultGraphicMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
            }
            set => materialValue = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Takes the nearest Canvas even if disabled; Unity takes the nearest enabled one.
        /// </summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>Sizes the RectTransform to the element's own content (sprite, texture); nothing by default.</summary>
        public virtual void SetNativeSize()
        {
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
