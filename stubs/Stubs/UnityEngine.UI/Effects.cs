// Stand-in for UnityEngine.UI's Mask, Shadow and Outline (headless): their settings kept as state. A Mask clips
// what it holds: GraphicRaycaster finds nothing of its children outside its rectangle.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public partial class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public partial class Outline : Shadow
    {
    }
}
