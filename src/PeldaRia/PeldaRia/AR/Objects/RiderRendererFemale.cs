/*
 * Adds a body mesh and a set of gear meshes to the base rider, each with opaque and alpha material
 * copies, and colours the skin material with ColorSkin, ColorUser and an optional jersey texture.
 * Body names the resource folder and child-object prefix, and subclasses can override it to load
 * another model. Start must run after the base Start, which creates allRenderers and the bike
 * materials. Update refreshes the position and rotation offsets from the route before calling the
 * base update.
 */
using UnityEngine;

namespace PeldaRia.AR.Objects
{
    public class RiderRendererFemale : RiderRenderer
    {
        private Material matSkin;
        private Material matSkinAlpha;
        private Material matStuff;
        private Material matStuffAlpha;

        private SkinnedMeshRenderer[] bodyRenderers;
        private SkinnedMeshRenderer[] StuffRenderers;

        protected virtual string Body => "female";

        protected override void Start()
        {
            base.Start();

            // Each material is instantiated, so the colours set below stay on this rider.
            matSkin = UnityEngine.Object.Instantiate(Resources.Load<Material>($"Models/Biker/baked_{Body}/{Body}_sydenor_skin"));
            matSkinAlpha = UnityEngine.Object.Instantiate(Resources.Load<Material>($"Models/Biker/baked_{Body}/{Body}_sydenor_skin_alpha"));
            matStuff = UnityEngine.Object.Instantiate(Resources.Load<Material>($"Models/Biker/baked_{Body}/{Body}_stuff_baked-mat"));
            matStuffAlpha = UnityEngine.Object.Instantiate(Resources.Load<Material>($"Models/Biker/baked_{Body}/{Body}_stuff_baked-mat_alpha"));

            bodyRenderers = new SkinnedMeshRenderer[4];
            for (int i = 0; i < 4; ++i)
            {
                // Body LODs are found as upper-case names LOD0 to LOD3, while gear LODs are
                // numbered 1 to 3 in lower case.
                bodyRenderers[i] = transform.Find($"{Body.ToUpper()}_LOD{i}").gameObject.GetComponent<SkinnedMeshRenderer>();
            }

            StuffRenderers = new SkinnedMeshRenderer[3];
            for (int i = 0; i < 3; ++i)
            {
                StuffRenderers[i] = transform.Find($"{Body}_stuff_LOD{i + 1}").gameObject.GetComponent<SkinnedMeshRenderer>();
            }

            allRenderers.AddRange(bodyRenderers);
            allRenderers.AddRange(StuffRenderers);

            Transform saddleTransform = transform.Find("bike/Armature_L_Lib/FRAME/saddle");
            saddleTransform.localPosition = new Vector3(saddleTransform.localPosition.x, 0.0039f, 0.0012f);

            // Copies the root's layer to every gathered renderer, so camera culling masks treat
            // the whole rider alike.
            foreach (Renderer r in allRenderers)
            {
                r.gameObject.layer = gameObject.layer;
            }

            // Both the opaque and alpha skin copies get the same colours, so switching between
            // them keeps the rider's look.
            matSkin.SetColor(ShaderID.colorSkin, ColorSkin);
            matSkinAlpha.SetColor(ShaderID.colorSkin, ColorSkin);
            matSkin.SetColor(ShaderID.colorDress, ColorUser);
            matSkinAlpha.SetColor(ShaderID.colorDress, ColorUser);

            if (JerseyTexture != null)
            {
                matSkin.SetTexture(ShaderID.mainTex, JerseyTexture);
                matSkinAlpha.SetTexture(ShaderID.mainTex, JerseyTexture);
            }

            // For first start
            SetRenderersMaterials();
        }

        protected override void SetRenderersMaterials()
        {
            base.SetRenderersMaterials();

            for (int i = 0; i < bodyRenderers.Length; ++i)
            {
                bodyRenderers[i].material = VisibilityLevel == 1 ? matSkin : matSkinAlpha;
            }

            for (int i = 0; i < StuffRenderers.Length; ++i)
            {
                StuffRenderers[i].material = VisibilityLevel == 1 ? matStuff : matStuffAlpha;
            }
        }

        protected override void UpdateRenderersAlpha()
        {
            base.UpdateRenderersAlpha();

            matStuffAlpha.color = GetAlphaColor();
            // The skin shader takes opacity as a separate float, whereas the gear fades through
            // the colour's alpha.
            matSkinAlpha.SetFloat(ShaderID.opacity, VisibilityLevel);
        }

        protected override void Update()
        {
            RotationOffset = new Vector3(0, -90, 0);
            // Lowers the model by the camera height and raises it by 0.76 scaled by RiderScale.
            // With a height of 1.2 and scale 1, the vertical offset is -0.44.
            PositionOffset = new Vector3(0.560f, (route.CameraHeight * -1) + (0.76f * route.RiderScale), 0);
            // Offsets are set before the base update so that this frame's update already uses
            // them.
            base.Update();
        }
    }
}
