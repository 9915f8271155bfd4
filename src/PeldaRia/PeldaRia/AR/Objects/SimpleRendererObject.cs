using UnityEngine;

namespace PeldaRia.AR.Objects
{
    // An AR object drawn by the renderers of its model (a sign, a gate, a barricade, a box, a custom model):
    // ARObject places it on the route; it is drawn while its visibility level is above zero and fades out
    // through the alpha of its materials.
    public class SimpleRendererObject : ARObject
    {
        private Renderer[] renderers;
        private float lastVisibilityLevel = -1;

        protected override void Update()
        {
            base.Update();

            if (this.lastVisibilityLevel == this.VisibilityLevel)
                return;

            if (this.renderers == null)
                this.renderers = this.GetComponentsInChildren<Renderer>();

            foreach (var renderer in this.renderers)
            {
                renderer.enabled = this.VisibilityLevel > 0;
                if (renderer.material != null)
                {
                    var color = renderer.material.color;
                    color.a = this.VisibilityLevel;
                    renderer.material.color = color;
                }
            }

            this.lastVisibilityLevel = this.VisibilityLevel;
        }
    }
}
