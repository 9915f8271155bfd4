/*
 * Shows a posed rider-on-bike 3D model inside a UI view, built from a prefab and placement that
 * each subclass supplies. One shared material carries the skin colour, jersey colour, jersey
 * texture and a gender-specific normal map, and each setter skips work when its value is
 * unchanged. Awake must run before Initialize, which creates the model. FixedUpdate then keeps the
 * model placed, switches between idle and pedaling about every 15 seconds, and spins the wheels
 * while pedaling.
 */
using Sydenor.Backend.AR;
using Sydenor.Backend.User;
using PeldaRia.UI;
using Caliburn.Micro;
using UnityEngine;
namespace Sydenor.UI.Common
{
    public abstract class RiderModelViewBase : UIView
    {
        private GameObject model;
        private ARManager arManager;
        protected UserGender gender;
        private Color skinColor;
        private Color jerseyColor;
        private int jerseyId;
        private bool pedalingMode;
        private float modeElapsedTime;
        private Texture2D jerseyTexture;
        private Texture2D jerseyBumpMap;
        private Material jerseyMat;
        private SkinnedMeshRenderer[] skinnedMeshRenderers;
        private Transform wheelRear, wheelFront;
        public bool Initialized => model != null;
        protected override void Awake()
        {
            base.Awake();
            arManager = IoC.Get<ARManager>();
            // Created once per view and reused across model rebuilds; destroyed in OnDestroy.
            jerseyMat = new Material(Shader.Find("Sydenor/RiderShader"));
        }
        public void Initialize(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId)
        {
            this.gender = gender;
            // Re-initialising replaces the previous model, freeing its renderer materials first.
            if (model != null) {
                ReleaseMaterials();
                Destroy(model);
            }
            model = Instantiate(GetModelGameObject(gender));
            model.GetComponent<LODGroup>().ForceLOD(1);
            SetLayerRecursively(model, 5);
            InitMaterial();
            skinnedMeshRenderers = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            // Only renderers whose material has _ColorSkin get the shared material; reading
            // .material yields a per-renderer instance, which is destroyed before the swap.
            for (int i = 0; i < skinnedMeshRenderers.Length; i++) {   
                if (skinnedMeshRenderers[i].material.HasProperty("_ColorSkin")) {
                    Destroy(skinnedMeshRenderers[i].material);
                    skinnedMeshRenderers[i].material = jerseyMat;
                }
            }
            model.transform.parent = transform;
            model.transform.localRotation = GetModelRotation();
            model.transform.localScale = new Vector3(GetModelSize(), GetModelSize(), GetModelSize());
            model.transform.localPosition = GetModelPosition();
            // Clearing the cached values first stops the setters' equality checks from returning
            // early, so colours and jersey always reach the material, also after a gender change.
            this.skinColor = Color.clear;
            SetSkinColor(skinColor);
            this.jerseyColor = Color.clear;
            SetJerseyColor(jerseyColor);
            this.jerseyId = -1;
            SetJersey(jerseyId);
            SetPedalingMode(false);
            // Found by hierarchy path; Find returns null if the prefab lacks these transforms, and
            // FixedUpdate then skips the wheel spinning.
            wheelFront = model.transform.Find("bike/Armature_L_Lib/FRAME/handleset/wheel_front");
            wheelRear = model.transform.Find("bike/Armature_L_Lib/FRAME/wheel_back");
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ReleaseJerseyTexture();
            ReleaseMaterials();
            jerseyBumpMap = null;
            Destroy(jerseyMat);
            Destroy (model);
        }
        /// <summary>
        /// A gender change rebuilds the whole model and carries over the current colours and jersey
        /// id.
        /// </summary>
        public void SetGender(UserGender gender)
        {
            if (this.gender == gender) {
                return;
            }
            Initialize(gender, skinColor, jerseyColor, jerseyId);
        }
        public void SetJerseyColor(Color color)
        {
            if (jerseyColor == color) {
                return;
            }
            jerseyColor = color;
            jerseyMat.SetColor("_ColorDress" , jerseyColor);
        }
        public void SetSkinColor(Color color)
        {
            if (skinColor == color) {
                return;
            }
            skinColor = color;
            jerseyMat.SetColor("_ColorSkin" , skinColor);
        }
        public void SetJersey(int jerseyId)
        {
            if (this.jerseyId == jerseyId) {
                return;
            }
            this.jerseyId = jerseyId;
            ReleaseJerseyTexture();
            jerseyTexture = arManager.GetJerseyTexture(jerseyId, gender);
            // Falls back to the bundled default jersey for the gender; if that also fails, the
            // material keeps its previous texture.
            if (jerseyTexture == null) {
                if (gender == UserGender.Male) {
                    jerseyTexture = Resources.Load<Texture2D>("Models/Biker/textures/jerseys/0_male");
                } else {
                    jerseyTexture = Resources.Load<Texture2D>("Models/Biker/textures/jerseys/0_female");
                }
            }
            if (jerseyTexture != null) {
                jerseyMat.SetTexture ("_MainTex", jerseyTexture);
            }
        }
        protected abstract GameObject GetModelGameObject(UserGender gender);
        protected abstract int GetModelSize();
        protected abstract Vector3 GetModelPosition();
        protected abstract Quaternion GetModelRotation();
        private void InitMaterial()
        {
            if (gender == UserGender.Male) {
                jerseyBumpMap = Resources.Load<Texture2D>("Models/Biker/textures/jerseys/male_normal");
                jerseyMat.SetTexture("_BumpMap", jerseyBumpMap);
            } else {
                jerseyBumpMap = Resources.Load<Texture2D>("Models/Biker/textures/jerseys/female_normal");
                jerseyMat.SetTexture("_BumpMap", jerseyBumpMap);
            }
        }
        private void ReleaseJerseyTexture()
        {
            if (jerseyTexture != null) {
                // Textures with a negative instance id are destroyed; for all others only the
                // reference is cleared.
                if (jerseyTexture.GetInstanceID() < 0) {
                    Destroy(jerseyTexture);
                } else {
                    jerseyTexture = null;
                }
            }
        }
        private void ReleaseMaterials()
        {
            if (skinnedMeshRenderers != null) {
                for (int i = 0; i < skinnedMeshRenderers.Length; i++) {
                    Destroy(skinnedMeshRenderers[i].material);
                }
            }
        }
        /// <summary>
        /// Pivot offset in model space; FixedUpdate rotates it by the model rotation and adds it to
        /// the position, so zero keeps the plain position.
        /// </summary>
        protected virtual Vector3 RotPoint()
        {
            return Vector3.zero;
        }
        private void FixedUpdate()
        {
            if (model != null) {
                Vector3 rotPoint = GetModelRotation() * RotPoint();
                model.transform.localRotation = GetModelRotation();
                model.transform.localPosition = GetModelPosition() + rotPoint;
                // Checked before the step is added, so with 0.02 s fixed steps the mode flips on
                // roughly the 751st step after the last switch, about 15 s.
                if (modeElapsedTime > 15) {
                    SetPedalingMode(!pedalingMode);
                }
                modeElapsedTime += Time.fixedDeltaTime;
            }
            if (wheelRear != null && wheelRear != null && wheelFront != null && wheelFront != null && pedalingMode) {
                // Five degrees per fixed step, e.g. 250 degrees per second at 0.02 s steps.
                wheelFront.Rotate(new Vector3(0, 1, 0), 5);
                wheelRear.Rotate(new Vector3(0, 1, 0), 5);
            }
        }
        private void SetPedalingMode(bool pedaling)
        {
            // Needs model to be set; Initialize calls this only after instantiation.
            var animator = model.GetComponent<Animator>();
            // Pedaling drives the animator with a fixed cadence of 60 and speed of 10; stopping
            // zeroes the speed and fires ride_stop.
            if (pedaling) {
                animator.SetInteger("difficulity_mode", 2);
                animator.SetFloat("cadence", 60);
                animator.SetFloat("speed", 10);
            } else {
                animator.SetFloat("speed", 0);
                animator.SetTrigger("ride_stop");
            }
            this.pedalingMode = pedaling;
            // Resetting the timer starts a new 15 s period for the mode just set.
            modeElapsedTime = 0;
        }
        /// <summary>
        /// Walks depth-first, so every descendant of the model gets the same layer.
        /// </summary>
        private void SetLayerRecursively(GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform t in obj.transform) {
                SetLayerRecursively(t.gameObject, layer);
            }
        }
    }
}
