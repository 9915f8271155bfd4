/*
 * Animates and renders a cyclist riding along an AR route. Start copies the bike materials so
 * changes stay on this instance, and gathers the bike LOD renderers into allRenderers, which
 * subclasses extend. Each Update feeds cadence, speed, pause and difficulty to the Animator,
 * sending values and triggers only when they change. It also runs a fixed-length roll-out once
 * IsAtFinish is set, applies per-frame ambient spherical harmonics, and switches between opaque
 * and alpha materials as VisibilityLevel crosses 1. FixedUpdate spins both wheels at a rate capped
 * per step, and subclasses hook in through SetRenderersMaterials and UpdateRenderersAlpha.
 */
using PeldaRia.Maths;
using PeldaRia.Utils;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace PeldaRia.AR.Objects
{
    public class RiderRenderer : ARLaneObject
    {
        /// <summary>
        /// Property IDs are hashed once here so per-frame material calls avoid string lookups. The
        /// strings must match the shader property names exactly.
        /// </summary>
        protected struct ShaderID
        {
            public static int mainTex = Shader.PropertyToID("_MainTex");
            public static int opacity = Shader.PropertyToID("_Opacity");
            public static int colorSkin = Shader.PropertyToID("_ColorSkin");
            public static int colorDress = Shader.PropertyToID("_ColorDress");
        }

        /// <summary>
        /// Animator parameter hashes; the strings must match the controller's parameter names
        /// exactly as spelled, including their misspellings.
        /// </summary>
        protected struct AnimatorHash
        {
            public static int speed = Animator.StringToHash("speed");
            public static int cadence = Animator.StringToHash("cadence");
            public static int rideStop = Animator.StringToHash("ride_stop");
            public static int randomizer = Animator.StringToHash("randomizer");
            public static int difficultyMode = Animator.StringToHash("difficulity_mode");
            public static int padallingChanged = Animator.StringToHash("padalling_changed");
            public static int trainingPause = Animator.StringToHash("training_pause");
            public static int trainingResume = Animator.StringToHash("training_resume");
        }

        private const float Circumference = 2.1309738f;
        private const double SpeedLimitForWheelRotation = 10;
        private const double MaxAngularSpeed = 1689.3684817282528;
        private const double MaxAnglePerFrame = 6.5;
        /// <summary>
        /// Length of the roll-out after the finish, in seconds, during which speed eases to 0
        /// before the rider is hidden.
        /// </summary>
        private const float AfterFinishRideInSec = 3f;

        private bool lastPauseState;
        private int lastDifficultyLevel;

        private float afterFinishTime;
        private float afterFinishFrame;

        public float Cadence { get; set; }
        public int DifficultyLevel { get; set; }
        public Texture2D JerseyTexture { get; set; }
        public Color ColorSkin { get; set; }
        public Color ColorUser { get; set; }
        public bool TrainingPaused { get; set; }
        public bool IsAtFinish { get; set; }

        private Animator animator;

        protected Material matBike;
        protected Material matBikeAplha;

        protected SkinnedMeshRenderer[] bikeSkinMeshRenderers;
        protected MeshRenderer[] bikeMeshRenderers;

        protected MaterialPropertyBlock materialPropertyBlock;

        private Transform wheelFront;
        private Transform wheelRear;

        [Range(0, 20)]
        public float speed;

        /// <summary>
        /// Needs child objects bike/lod0 to lod3 and bike/lod0-skin to lod2-skin, plus both wheel
        /// paths. Materials are instantiated so colour and alpha changes affect only this rider.
        /// </summary>
        protected virtual void Start()
        {
            materialPropertyBlock = new MaterialPropertyBlock();

            animator = GetComponent<Animator>();
            animator.SetFloat(AnimatorHash.randomizer, UnityEngine.Random.Range(0.5f, 1.5f));

            matBike = UnityEngine.Object.Instantiate(Resources.Load<Material>("Models/Biker/baked_bike/mat_bike-mat"));
            matBikeAplha = UnityEngine.Object.Instantiate(Resources.Load<Material>("Models/Biker/baked_bike/mat_bike-mat_alpha"));

            bikeMeshRenderers = new MeshRenderer[4];
            for (int i = 0; i < 4; ++i)
            {
                bikeMeshRenderers[i] = transform.Find($"bike/lod{i}").gameObject.GetComponent<MeshRenderer>();
            }

            bikeSkinMeshRenderers = new SkinnedMeshRenderer[3];
            for (int i = 0; i < 3; ++i)
            {
                bikeSkinMeshRenderers[i] = transform.Find($"bike/lod{i}-skin").gameObject.GetComponent<SkinnedMeshRenderer>();
            }

            allRenderers.AddRange(bikeMeshRenderers);
            allRenderers.AddRange(bikeSkinMeshRenderers);

            wheelFront = transform.Find("bike/Armature_L_Lib/FRAME/handleset/wheel_front");
            wheelRear = transform.Find("bike/Armature_L_Lib/FRAME/wheel_back");
        }

        /// <summary>
        /// The animator is still null on the first enable, because Start has not run yet. On a
        /// later re-enable, this restores the randomizer, last difficulty and pause trigger.
        /// </summary>
        private void OnEnable()
        {
            if (animator != null)
            {
                animator.SetFloat(AnimatorHash.randomizer, UnityEngine.Random.Range(0.5f, 1.5f));
                animator.SetInteger(AnimatorHash.difficultyMode, lastDifficultyLevel);
                animator.SetTrigger(AnimatorHash.padallingChanged);

                if (lastPauseState)
                {
                    animator.SetTrigger(AnimatorHash.trainingPause);
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            transform.localScale = Vector3.one * route.RiderScale;

            // Cadence is forced to 0 at the finish, even while the roll-out is still moving the
            // rider.
            animator.SetFloat(AnimatorHash.cadence, IsAtFinish ? 0 : Cadence);
            
            UpdateAmbientLighting();

            float newSpeed = Speed;
            bool newPaused = TrainingPaused;

            // During the roll-out, speed eases linearly from Speed to 0, and afterFinishFrame adds
            // the video frames this step covers, scaled by rider speed over video speed. With
            // Speed 10 at 1.5 s, newSpeed is 5; with video speed 10 and a 0.02 s step at 30 fps,
            // that adds 0.5 × 0.6 = 0.3 frames.
            if (IsAtFinish)
            {
                if (afterFinishTime < AfterFinishRideInSec)
                {
                    var currentMomentSpeed = videoSync.GetVideoSpeedAtDistance(Distance - 5);

                    newPaused = false;
                    afterFinishTime += Time.deltaTime;
                    afterFinishTime = Math.Min(AfterFinishRideInSec, afterFinishTime);

                    newSpeed = Mathf.Lerp(Speed, 0, afterFinishTime / AfterFinishRideInSec);

                    afterFinishFrame += (newSpeed / currentMomentSpeed) * (Time.deltaTime * VideoPlayer.FrameRate);
                    frame = videoSync.GetVideoFrameAtDistance(Distance) + afterFinishFrame;
                }
                else
                {
                    // afterFinishTime is clamped to the roll-out length, so the clamp below
                    // evaluates to 0 and the rider is hidden.
                    newSpeed = 0;

                    VisibilityLevel = Mathf.Min(
                        VisibilityLevel,
                        Mathf.Clamp01(AfterFinishRideInSec - afterFinishTime)
                    );
                }
            }
            else
            {
                if (newPaused)
                {
                    newSpeed = 0;
                }

                // Resetting the counters lets a later finish start a fresh roll-out.
                afterFinishTime = 0;
                afterFinishFrame = 0;
            }

            // Pause and resume are triggers, so they fire only on the edge where the paused state
            // changes.
            if (newPaused != lastPauseState)
            {
                if (lastPauseState)
                {
                    animator.SetTrigger(AnimatorHash.trainingResume);
                }
                else
                {
                    animator.SetTrigger(AnimatorHash.trainingPause);
                }

                lastPauseState = newPaused;
            }

            if (lastSpeed != newSpeed)
            {
                animator.SetFloat(AnimatorHash.speed, newSpeed);

                // ride_stop fires only when stopping without a pause, because the pause path has
                // its own trigger. Since lastSpeed starts at 1, a rider whose first speed is 0
                // gets this trigger on the first frame.
                if (newSpeed == 0 && lastSpeed > 0 && !lastPauseState)
                {
                    animator.SetTrigger(AnimatorHash.rideStop);
                }

                lastSpeed = newSpeed;
            }

            // Difficulty changes made while paused are held back and applied on the first frame
            // after resume, because lastDifficultyLevel still differs.
            if (lastDifficultyLevel != DifficultyLevel && !lastPauseState)
            {
                lastDifficultyLevel = DifficultyLevel;
                animator.SetInteger(AnimatorHash.difficultyMode, lastDifficultyLevel);
                animator.SetTrigger(AnimatorHash.padallingChanged);
            }

            // lastVisibilitylevel starts at -1, so this block always runs on the first Update.
            // Materials are swapped only when the level crosses 1 in either direction, while alpha
            // is refreshed on every change below 1.
            if (lastVisibilitylevel != VisibilityLevel)
            {
                foreach (var renderer in allRenderers)
                {
                    renderer.enabled = VisibilityLevel > 0;
                }

                if (lastVisibilitylevel == 1 && VisibilityLevel < 1)
                {
                    SetRenderersMaterials();
                }

                if (lastVisibilitylevel < 1 && VisibilityLevel == 1)
                {
                    SetRenderersMaterials();
                }

                if (VisibilityLevel < 1)
                {
                    UpdateRenderersAlpha();
                }

                lastVisibilitylevel = VisibilityLevel;
            }
        }

        private void UpdateAmbientLighting()
        {
            // Truncates the fractional frame to index the per-frame harmonics, skipping when none
            // are loaded or the frame is past the end. One property block is filled and applied to
            // every renderer in allRenderers.
            int integerFrame = (int)frame;
            if (Route.SphericalHarmonics != null && integerFrame < Route.SphericalHarmonics.Length)
            {
                SHUtils.SetSHCoefficientsToPropertyBlock(
                    Route.SphericalHarmonics[integerFrame],
                    materialPropertyBlock,
                    RenderSettings.ambientIntensity
                );

                for (int i = 0; i < allRenderers.Count; ++i)
                {
                    allRenderers[i].SetPropertyBlock(materialPropertyBlock);
                }
            }
        }

        /// <summary>
        /// Runs per physics step: while not paused, the angle comes from speed through VTMath and
        /// is clamped to [0, MaxAnglePerFrame] degrees. Both wheels then turn by that angle about
        /// their local Y axis.
        /// </summary>
        private void FixedUpdate()
        {
            double angle = 0;
            if (!TrainingPaused)
            {
                double speedKmph = 360 * (Speed < SpeedLimitForWheelRotation ? Speed : 2.3463451135114624);

                angle = VTMath.Clamp(VTMath.Lerp(0, 0, MaxAngularSpeed, MaxAnglePerFrame, speedKmph), 0, MaxAnglePerFrame);
            }

            wheelFront.transform.Rotate(new Vector3(0, 1, 0), (float)angle);
            wheelRear.transform.Rotate(new Vector3(0, 1, 0), (float)angle);
        }

        /// <summary>
        /// Opaque material only at full visibility; any lower level uses the alpha copy, which all
        /// bike renderers share.
        /// </summary>
        protected virtual void SetRenderersMaterials()
        {
            for (int i = 0; i < bikeMeshRenderers.Length; ++i)
            {
                bikeMeshRenderers[i].material = VisibilityLevel == 1 ? matBike : matBikeAplha;
            }

            for (int i = 0; i < bikeSkinMeshRenderers.Length; ++i)
            {
                bikeSkinMeshRenderers[i].material = VisibilityLevel == 1 ? matBike : matBikeAplha;
            }
        }

        /// <summary>
        /// White with alpha set to VisibilityLevel, used as the tint of the alpha materials.
        /// </summary>
        protected Color GetAlphaColor()
        {
            Color newColor = Color.white;
            newColor.a = VisibilityLevel;
            return newColor;
        }

        protected virtual void UpdateRenderersAlpha()
        {
            matBikeAplha.color = GetAlphaColor();
        }

        /// <summary>
        /// Starts at 1 rather than 0, so a first speed of 0 counts as a change.
        /// </summary>
        private float lastSpeed = 1f;

        protected float lastVisibilitylevel = -1;

        /// <summary>
        /// Filled by Start in this class and in subclasses, and used for lighting, enabling and
        /// layering.
        /// </summary>
        protected List<Renderer> allRenderers = new List<Renderer>();
    }
}
