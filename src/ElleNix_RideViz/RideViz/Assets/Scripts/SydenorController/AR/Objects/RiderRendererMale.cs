using UnityEngine;

namespace PeldaRia.AR.Objects
{
    // The male rider model on the route: the bike of RiderRenderer with the male body and its kit, coloured
    // with the rider's skin and jersey colours and jersey texture.
    public class RiderRendererMale : RiderRenderer
    {
        private Material matSkin;
        private Material matSkinAlpha;
        private Material matStuff;
        private Material matStuffAlpha;

        private SkinnedMeshRenderer[] bodyRenderers;
        private SkinnedMeshRenderer[] stuffRenderers;

        protected override void Start()
        {
            base.Start();

            matSkin = UnityEngine.Object.Instantiate(Resources.Load<Material>("Models/Biker/baked_male/male_sydenor_skin"));
            matSkinAlpha = UnityEngine.Object.Instantiate(Resources.Load<Material>("Models/Biker/baked_male/male_sydenor_skin_alpha"));
            matStuff = UnityEngine.Object.Instantiate(Resources.Load<Material>("Models/Biker/baked_male/male_stuff_baked-mat"));
            matStuffAlpha = UnityEngine.Object.Instantiate(Resources.Load<Material>("Models/Biker/baked_male/male_stuff_baked-mat_alpha"));

            bodyRenderers = new SkinnedMeshRenderer[4];
            for (int i = 0; i < 4; ++i)
            {
                bodyRenderers[i] = transform.Find($"MALE_LOD{i}").gameObject.GetComponent<SkinnedMeshRenderer>();
            }

            stuffRenderers = new SkinnedMeshRenderer[3];
            for (int i = 0; i < 3; ++i)
            {
                stuffRenderers[i] = transform.Find($"male_stuff_LOD{i + 1}").gameObject.GetComponent<SkinnedMeshRenderer>();
            }

            allRenderers.AddRange(bodyRenderers);
            allRenderers.AddRange(stuffRenderers);

            foreach (Renderer r in allRenderers)
            {
                r.gameObject.layer = gameObject.layer;
            }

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

            for (int i = 0; i < stuffRenderers.Length; ++i)
            {
                stuffRenderers[i].material = VisibilityLevel == 1 ? matStuff : matStuffAlpha;
            }
        }

        protected override void UpdateRenderersAlpha()
        {
            base.UpdateRenderersAlpha();

            matStuffAlpha.color = GetAlphaColor();
            matSkinAlpha.SetFloat(ShaderID.opacity, VisibilityLevel);
        }

        protected override void Update()
        {
            RotationOffset = new Vector3(0, -90, 0);
            PositionOffset = new Vector3(0.560f, (route.CameraHeight * -1) + (0.76f * route.RiderScale), 0);
            base.Update();
        }
    }
}
