/*
 * Places rider models and their floating titles into the augmented-reality layer drawn over a
 * route video. Initialize takes the video, camera and route data. AddRider and RemoveRider keep
 * the riders map, arObjects and the two title maps in step. Each Update gives every renderer its
 * distance, speed, cadence and effort, calls the base update, and then sets camera distance,
 * visibility, titles and lights. Two timers started in Start refresh the title numbers every half
 * second and hide titles that something covers from the camera every second. Jersey textures are
 * cached per gender and jersey id and released on destroy.
 */
using MPCommon.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.AR;
using PeldaRia.AR.Objects;
using PeldaRia.UI;
using Sydenor.Backend;
using Sydenor.Backend.AR;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.AR.RiderTitle;
using Sydenor.UI.Video;
using UnityEngine;

namespace Sydenor.UI.AR
{
    public class TrainingARController : ARLaneObjectsController
    {
        /// <summary>
        /// Riders farther ahead of the camera than this get no value view, and GetValueViewAlpha
        /// fades that view out between 25 and this distance.
        /// </summary>
        public const float MaxValueViewVisibleDistance = 30f;

        /// <summary>
        /// Each added rider maps to its renderer, and that renderer is also in arObjects, so both
        /// must change together.
        /// </summary>
        private readonly Dictionary<IRouteRider, RiderRenderer> riders = new Dictionary<IRouteRider, RiderRenderer>();

        /// <summary>
        /// Jersey textures by jersey id, with one cache per gender, shared by all riders of that
        /// gender who wear the same jersey.
        /// </summary>
        private readonly Dictionary<int, Texture2D> loadedMaleTextures = new Dictionary<int, Texture2D>();

        private readonly Dictionary<int, Texture2D> loadedFemaleTextures = new Dictionary<int, Texture2D>();

        private UIController uiController;

        /// <summary>
        /// Holds only RealRider, VirtualRider and NetRider riders. riderValueViews gets the same
        /// keys at the same time, and the title loops rely on this when they index it with these
        /// keys.
        /// </summary>
        private readonly Dictionary<IRouteRider, RiderNameView> riderNameViews = new Dictionary<IRouteRider, RiderNameView>();

        private readonly Dictionary<IRouteRider, RiderValueView> riderValueViews = new Dictionary<IRouteRider, RiderValueView>();

        private ARManager arManager;

        private IEventAggregator messenger;

        private Light arLight;

        private Light arBackLight;

        /// <summary>
        /// Set by Pause and Resume. It applies to every rider except NetRider, whose own status
        /// decides instead.
        /// </summary>
        private bool paused = false;

        public RouteVideo RouteVideo { get; private set; }

        /// <summary>
        /// Read every frame by UpdateCameraFollowDistance.
        /// </summary>
        public Backend.User.Settings.RiderCameraDistance RiderCameraDistance { get; set; }

        /// <summary>
        /// Chooses the text that UpdateRiderTitlesValues shows. The power bar is drawn the same way
        /// in every mode.
        /// </summary>
        public Backend.User.Settings.PowerUnit PowerUnit { get; set; }

        protected override void Awake()
        {
            base.Awake();
            uiController = FindObjectOfType<UIController>();
            arManager = IoC.Get<ARManager>();
            messenger = IoC.Get<IEventAggregator>();
            // Handlers run on the UI thread, and OnDestroy removes this subscription.
            messenger.SubscribeBeginOnUIThread(this);

        }

        /// <summary>
        /// Must run before Start, because Start reads UnityCamera to set the lights' culling masks.
        /// Route.VideoFrameOffset is read only after SetData has passed the new route on.
        /// </summary>
        public void Initialize(RouteVideo routeVideo, ARData arData)
        {
            RouteVideo = routeVideo;
            videoPlayer = RouteVideo.VideoPlayer;
            UnityCamera = RouteVideo.UnityCamera;
            SetData(arData);
            RouteVideo.VideoPlayerControl.VideoFrameOffset = Route.VideoFrameOffset;
        }

        private void Start()
        {
			// Main directional light, pointing straight down at first. UpdateBackLight turns it
			// and sets its shadow strength for each video frame.
			GameObject arLightGo = new GameObject("ARLight");
            arLightGo.layer = gameObject.layer;
			arLightGo.transform.SetParent(transform);
			arLight = arLightGo.AddComponent<Light>();
			arLight.type = LightType.Directional;
			arLight.transform.rotation = Quaternion.Euler(90f, 0, 0);
			arLight.shadows = LightShadows.Soft;
			arLight.shadowStrength = 1f;
			// Limits the light to the layers the AR camera renders.
			arLight.cullingMask = UnityCamera.cullingMask;
			
			// Unshadowed fill light. UpdateBackLight moves it onto the camera's position and
			// rotation every frame.
			GameObject arBackLightGo = new GameObject("ARBackLight");
            arBackLightGo.layer = gameObject.layer;
			arBackLightGo.transform.SetParent(transform);
			arBackLight = arBackLightGo.AddComponent<Light>();
			arBackLight.type = LightType.Directional;
			arBackLight.transform.rotation = Quaternion.Euler(0, 0, 0);
			arBackLight.shadows = LightShadows.None;
			arBackLight.intensity = 0.75f;
			arBackLight.cullingMask = UnityCamera.cullingMask;
			
			// Both timers are started by method name, so renaming either method stops its timer
			// without an error. The first calls happen at once, then repeat every 0.5 s and 1 s.
			InvokeRepeating("UpdateRiderTitlesValues", 0f, 0.5f);
			InvokeRepeating("DetectRiderTitlesCollisions", 0f, 1f);
        }

        private void OnDestroy()
        {
            messenger.Unsubscribe(this);
            ReleaseJerseyTextures();
        }

        /// <summary>
        /// With data, builds the route and one AR object per entry; without data, clears the route.
        /// In both cases firstDetection is raised, and Update lowers it after the next base update.
        /// </summary>
        private void SetData(ARData arData)
        {
            if (arData != null)
            {
                var arRoute = new ARRoute(arData.Route);
                SetArRoute(arRoute, RouteVideo.VideoPlayerControl.VideoSyncSource);
                if (arData.Objects != null)
                {
                    foreach (ARObjectData obj in arData.Objects)
                    {
                        ARObject arObject = CreateARObject((ARObjectType)obj.ObjectTypeId,
                                                           obj.Distance,
                                                           obj.PositionOffset.ToUnityVector(),
                                                           obj.RotationOffset.ToUnityVector(),
                                                           obj.Scale.ToUnityVector(),
                                                           obj.ManualVisibility,
                                                           obj.CustomUrl);
                        arObject.VideoPlayer = videoPlayer;
                        // A null TimeData leaves TimeTransforms null. Otherwise the keyframes are
                        // ordered by Frame, whatever their order in the data.
                        arObject.TimeTransforms = obj.TimeData?
                                                     .Select(x => new ARObjectTimeTransform
                                                     {
                                                         Distance = x.Distance,
                                                         Frame = x.Frame,
                                                         PositionOffset = x.PositionOffset.ToUnityVector(),
                                                         RotationOffset = x.RotationOffset.ToUnityVector(),
                                                         Scale = x.Scale.ToUnityVector()
                                                     })
                                                     .OrderBy(x => x.Frame)
                                                     .ToArray();
                    }
                }
            }
            else
            {
                SetArRoute(null, null);
            }
            firstDetection = true;
        }

        /// <summary>
        /// Left empty, so no base camera setup runs; the camera comes from RouteVideo in
        /// Initialize.
        /// </summary>
        protected override void SetupCamera()
        {
        }

        /// <summary>
        /// Adding a rider that is already present does nothing.
        /// </summary>
        public void AddRider(IRouteRider rider)
        {
            if (riders.ContainsKey(rider))
                return;

            GameObject riderModel;
            RiderRenderer renderer;

            // Any gender other than Male gets the female model and renderer.
            if (rider.Gender == Backend.User.UserGender.Male)
            {
                riderModel = Instantiate(MalePrefab);
                renderer = riderModel.AddComponent<RiderRendererMale>();
            }
            else
            {
                riderModel = Instantiate(FemalePrefab);
                renderer = riderModel.AddComponent<RiderRendererFemale>();
            }

            riderModel.transform.parent = transform;
            // Layer 9 is also given to both title views below.
            riderModel.layer = 9;

            renderer.Route = Route;
            renderer.VideoSync = videoSync;
            renderer.VideoPlayer = videoPlayer;

            renderer.ColorUser = rider.UserColor;
            renderer.ColorSkin = rider.SkinColor;

            var jerseysDict = rider.Gender == Backend.User.UserGender.Male ? loadedMaleTextures : loadedFemaleTextures;

            // A jersey is looked up once per gender and id. If the manager has none, the gender's
            // universal jersey is cached under that id, so later riders with the same id reuse it
            // without asking again.
            if (!jerseysDict.ContainsKey(rider.JerseyId))
            {
                Texture2D jerseyTexture = arManager.GetJerseyTexture(rider.JerseyId, rider.Gender);
                if (jerseyTexture == null)
                    jerseyTexture = LoadUniversalJersey(rider.Gender);
                jerseysDict.Add(rider.JerseyId, jerseyTexture);
            }

            renderer.JerseyTexture = jerseysDict[rider.JerseyId];

            riders.Add(rider, renderer);
            arObjects.Add(renderer);

            // Only these three rider kinds get titles. Other riders are drawn without them and are
            // skipped by all title updates.
            if (rider is RealRider || rider is VirtualRider || rider is NetRider)
            {
                // Both views are children of the renderer, so destroying the rider's object also
                // destroys them.
                RiderNameView nameView = UIRect.Create<RiderNameView>(renderer.transform, null);
                nameView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                nameView.gameObject.layer = 9;
                nameView.NameLabel.Font = Fonts.WorkSansBlack;
                nameView.SetName(rider.Name);
                nameView.SetAvatarUrl(rider.AvatarUrl);
                nameView.SetAvatarColor(rider.UserColor);
                nameView.TrimSize();
                // The local rider's title gets a blue background. FixedCameraLane is recomputed in
                // every Update as well.
                if (rider is RealRider)
                {
                    nameView.BackgroundColor = Colors.BlueAlpha50;
                    renderer.FixedCameraLane = true;
                }
                nameView.SetCornerRadius(float.MaxValue);
                riderNameViews.Add(rider, nameView);

                RiderValueView valueView = UIRect.Create<RiderValueView>(renderer.transform, null);
                valueView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                valueView.gameObject.layer = 9;
                valueView.UnitLabel.Font = Fonts.WorkSansBlack;
                valueView.ValueLabel.Font = Fonts.WorkSansBlack;
                riderValueViews.Add(rider, valueView);
            }
        }

        /// <summary>
        /// Unknown riders are ignored. The title views are only dropped from the maps here, because
        /// they go away with the renderer's object, whose children they are.
        /// </summary>
        public void RemoveRider(IRouteRider rider)
        {
            if (!riders.ContainsKey(rider))
                return;

            RiderRenderer renderer = riders[rider];

            riders.Remove(rider);
            arObjects.Remove(renderer);
            Destroy(renderer.gameObject);

            riderNameViews.Remove(rider);
            riderValueViews.Remove(rider);
        }

        public void ClearARContent()
        {
            log.Info("Clear AR content");
            // Loops over a copy because arObjects changes inside the loop. All AR objects go,
            // route objects as well as riders, while the jersey caches are kept.
            foreach (ARObject obj in arObjects.ToArray())
            {
                arObjects.Remove(obj);
                Destroy(obj.gameObject);
            }
            
            riders.Clear();
            riderNameViews.Clear();
            riderValueViews.Clear();
        }

        public void Pause()
        {
            paused = true;
        }

        public void Resume()
        {
            paused = false;
        }

        /// <summary>
        /// Renderer inputs are set before base.Update, and the camera, visibility, title and light
        /// steps run after it.
        /// </summary>
        protected override void Update()
        {
            foreach (IRouteRider rider in riders.Keys)
            {
                RiderRenderer renderer = riders[rider];
                // A NetRider counts as paused whenever its status is not Running, no matter what
                // Pause and Resume set.
                if (rider is NetRider netRider)
                {
                    renderer.TrainingPaused = netRider.Status != RiderStatus.Running;
                    renderer.IsAtFinish = rider.IsAtFinish;
                }
                else
                {
                    renderer.TrainingPaused = paused;
                    renderer.IsAtFinish = rider.IsAtFinish;
                }

                // Integer division puts riders into groups of eight ids, each group four units
                // further back. For Id 17 the group is 2 * 4 = 8, so below route distance 23 the
                // rider stays in a fixed lane and is drawn at 5 + 8 plus up to 10. At 11.5 it is
                // drawn at 18, and at 23 it is drawn at 23, where it meets the real distance.
                int group = rider.Id / 8 * 4;
                if (rider.RouteDistance < 15 + group)
                {
                    renderer.FixedCameraLane = true;
                    renderer.Distance = 5 + group + Mathf.Lerp(0, 10, (float)rider.RouteDistance / (15 + group));
		        }
                else
                {
                    // Past the start zone, only the local rider keeps a fixed lane.
                    renderer.FixedCameraLane = rider is RealRider;
                    renderer.Distance = (float)rider.RouteDistance;
                }

                // A NaN reading counts as zero for speed and for power.
                double speed = rider.GetCurrentValue(SydenorAttribute.Speed);
                if (double.IsNaN(speed))
                    speed = 0;
                renderer.Speed = (float)speed;

                double power = rider.GetCurrentValue(SydenorAttribute.Power);
                if (double.IsNaN(power))
                    power = 0;

                // With no cadence reading, a rider that moves or has power above 20 pedals at 90.
                // With a reading, a cadence under 40 is set to 0 when power is under 20 and raised
                // to 40 otherwise, so a cadence of 30 at power 150 shows as 40.
                double cadence = rider.GetCurrentValue(SydenorAttribute.Cadence);
                if (double.IsNaN(cadence))
                    cadence = speed > 0 || power > 20 ? 90 : 0;
                else if (cadence < 40 && power < 20)
                    cadence = 0;
                else
                    cadence = Math.Max(40, cadence);

                // Effort is power over weight. Power 180 at weight 75 gives 2.4, which is above 2,
                // so the level is 2 at cadence 80 and 1 at cadence 95. At 2 or below, the level is
                // 0.
                if (cadence < 90 && power / rider.Weight > 2)
                    renderer.DifficultyLevel = 2;
                else if (power / rider.Weight > 2)
                    renderer.DifficultyLevel = 1;
                else
                    renderer.DifficultyLevel = 0;

                renderer.Cadence = (float)cadence;
            }

            // firstDetection is cleared only after the base update and the follow-up steps have
            // run with it set.
            base.Update();

            UpdateCameraFollowDistance();
            UpdateRidersVisibility();
            UpdateRiderTitles();
            UpdateBackLight();

            firstDetection = false;
        }

        #region CameraFollowDistance

        private void UpdateCameraFollowDistance()
        {
            // Applied every frame, so a change to RiderCameraDistance takes effect on the next
            // frame.
            RouteVideo.VideoPlayerControl.CameraFollowDistance = GetCameraFollowDistance(RiderCameraDistance);
        }

        /// <summary>
        /// FirstPerson gives 0, Near gives 5 and Far gives 10. Any other value throws, which ends
        /// that frame's Update.
        /// </summary>
        private float GetCameraFollowDistance(Backend.User.Settings.RiderCameraDistance distance)
        {
            switch (distance)
            {
                case Backend.User.Settings.RiderCameraDistance.FirstPerson:
                    return 0f;
                case Backend.User.Settings.RiderCameraDistance.Near:
                    return 5f;
                case Backend.User.Settings.RiderCameraDistance.Far:
                    return 10f;
                default:
                    throw new ArgumentException("Unknown rider's camera distance.");
            }
        }

        #endregion

        #region Jerseys

        /// <summary>
        /// Fallback when the manager has no texture for a jersey. As in AddRider, any gender other
        /// than Male gets the female texture.
        /// </summary>
        private Texture2D LoadUniversalJersey(Backend.User.UserGender gender)
        {
            if (gender == Backend.User.UserGender.Male)
            {
                return Resources.Load<Texture2D>("Models/Biker/textures/jerseys/0_male");
            }
            else
            {
                return Resources.Load<Texture2D>("Models/Biker/textures/jerseys/0_female");
            }
        }

        /// <summary>
        /// Only textures with a negative instance id are destroyed. The others are just dropped
        /// from the caches.
        /// </summary>
        private void ReleaseJerseyTextures()
        {
            var textures = new List<Texture2D>();
            textures.AddRange(loadedMaleTextures.Values);
            textures.AddRange(loadedFemaleTextures.Values);
            foreach (Texture2D texture in textures)
            {
                if (texture != null)
                {
                    if (texture.GetInstanceID() < 0)
                    {
                        Destroy(texture);
                    }
                }
            }
            loadedMaleTextures.Clear();
            loadedFemaleTextures.Clear();
        }

        #endregion Jerseys

        #region UpdateBackLight

        /// <summary>
        /// The back light's intensity uses the same per-frame shadow value as the main light's
        /// shadow strength, so the two rise and fall together.
        /// </summary>
        private void UpdateBackLight()
        {
            arBackLight.transform.position = UnityCamera.transform.position;
            arBackLight.transform.rotation = UnityCamera.transform.rotation;
            arLight.transform.rotation = Route.GetLightDirection(videoPlayer.CurrentFrame);
			arLight.shadowStrength = Route.GetShadowIntensity(videoPlayer.CurrentFrame);
			arBackLight.intensity = Route.GetShadowIntensity(videoPlayer.CurrentFrame);
        }

        #endregion UpdateBackLight

        #region Visibility

        /// <summary>
        /// In first person, once the camera is within 5 of its target distance, the renderer of the
        /// rider the video follows is deactivated. It then fails the activeSelf check in
        /// UpdateRiderTitles, so its titles are no longer moved.
        /// </summary>
        private void UpdateRidersVisibility()
        {
            if (RouteVideo.VideoPlayerControl.CameraFollowDistance <= 0 && RouteVideo.VideoPlayerControl.CameraDistanceError < 5)
            {
                RiderRenderer renderer = RouteVideo.Rider != null ? riders[RouteVideo.Rider] : null;
                if (renderer != null)
                    renderer.gameObject.SetActive(false);
            }
        }

        #endregion Visibility

        #region Rider Titles

        /// <summary>
        /// Runs every frame for riders whose renderer is active. Titles are hidden beyond 200 ahead
        /// of the camera, or when the name view leaves the viewport or is behind the camera.
        /// Otherwise they are scaled by distance, turned to face the camera and stacked above the
        /// rider.
        /// </summary>
        private void UpdateRiderTitles()
        {
            foreach (IRouteRider rider in riderNameViews.Keys)
            {               
                var renderer = riders[rider];
                if (renderer.gameObject.activeSelf)
                {
                    var nameView = riderNameViews[rider];
                    var valueView = riderValueViews[rider];

                    // Route distance ahead of the camera; it is negative for riders behind it.
                    float riderDistance = (float)rider.RouteDistance - CameraDistance;
                    if (riderDistance > 200)
                    {
                        nameView.Active = false;
                        valueView.Active = false;
                        continue;
                    }
                    
                    // Check visibility
                    Vector3 nameViewPosition = UnityCamera.WorldToViewportPoint(nameView.transform.position);
                    // Viewport x and y inside (0, 1) mean on screen, and z above 0 means in front
                    // of the camera.
                    bool isNameViewInside = nameViewPosition.x > 0 && nameViewPosition.x < 1 && nameViewPosition.y > 0 && nameViewPosition.y < 1 && nameViewPosition.z > 0;
                    if (!isNameViewInside)
                    {
                        nameView.Active = false;
                        valueView.Active = false;
                        continue;
                    }
                        
                    nameView.Active = true;
                    // The name view fades from 195 to 200, and the value view fades from 25 to its
                    // limit of 30.
                    valueView.Active = riderDistance < MaxValueViewVisibleDistance;
                        
                    float nameViewAlpha = GetNameViewAlpha(riderDistance);
                    nameView.Alpha = nameViewAlpha;
                    float valueViewAlpha = GetValueViewAlpha(riderDistance);
                    valueView.Alpha = valueViewAlpha;
                        
                    // Transform and position

                    float distanceScale = GetDistanceScale(riderDistance);
                    Vector3 uiControllerScale = uiController.transform.localScale;
                    // At distance 5, GetDistanceScale is 0.5, so with a UI scale of 1 both views
                    // are scaled by 2.5.
                    Vector3 totalScale = 5 * uiControllerScale * distanceScale;
                    Quaternion cameraQuaternion = UnityCamera.transform.rotation;

                    // VisibilityLevelChange moves toward 0 or 1 at 2 per second, so a full switch
                    // takes half a second. The titles glide between half a rider scale below and
                    // half a rider scale above the renderer's position.
                    if (renderer.VisibilityLevel == 0)
                    {
                        // Downwards
                        nameView.VisibilityLevelChange = Mathf.Clamp01(nameView.VisibilityLevelChange - Time.deltaTime * 2);
                    }
                    else
                    {
                        // Upwards
                        nameView.VisibilityLevelChange = Mathf.Clamp01(nameView.VisibilityLevelChange + Time.deltaTime * 2);
                    }
                    float avatarOffset = Mathf.Lerp(-0.5f * Route.RiderScale, 0.5f * Route.RiderScale, nameView.VisibilityLevelChange);
                    
                    // The value view sits half its scaled height above the avatar offset. As the
                    // value view fades in, the name view rises from that same spot to above the
                    // value view plus a 5-unit gap, so a hidden value view leaves no empty space.
                    float valueViewOffset = avatarOffset + totalScale.y * (0.5f * valueView.Height);
                    float nameViewMinOffset = avatarOffset + totalScale.y * (0.5f * nameView.Height);
                    float nameViewMaxOffset = avatarOffset + totalScale.y * (valueView.Height + 0.5f * nameView.Height + 5f);
                    float nameViewOffset = Mathf.Lerp(nameViewMinOffset, nameViewMaxOffset, valueViewAlpha);

                    nameView.transform.localScale = totalScale;
                    // The offset, minus the renderer's PositionOffset, is turned by the camera's
                    // rotation, so titles rise along the camera's up direction.
                    nameView.transform.position = renderer.transform.position + cameraQuaternion * (new Vector3(0, nameViewOffset, 0) - renderer.PositionOffset);
                    nameView.transform.rotation = cameraQuaternion;
                    
                    valueView.transform.localScale = totalScale;
                    valueView.transform.position = renderer.transform.position + cameraQuaternion * (new Vector3(0, valueViewOffset, 0) - renderer.PositionOffset);
                    valueView.transform.rotation = cameraQuaternion;
                }
            }
        }
        
        /// <summary>
        /// Runs every half second for riders whose value view is active.
        /// </summary>
        private void UpdateRiderTitlesValues()
        {
            foreach (IRouteRider rider in riderNameViews.Keys)
            {
                var valueView = riderValueViews[rider];
                if (valueView.Active)
                {
                    double power = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(power))
                        power = 0;
                    
                    // In FTP mode, power 200 at an FTP of 250 shows 80. A zero FTP or weight shows
                    // 0. Any power unit other than these two leaves both labels as they were.
                    if (PowerUnit == Backend.User.Settings.PowerUnit.Ftp)
                    {
                        valueView.SetUnit("%FTP");
                        double ftpPercent = 0;
                        if (rider.Ftp > 0)
                            ftpPercent = 100 * (power / rider.Ftp);
                        string ftpString = Sydenor.Utils.Units.PercentFormatter.FormatValue(ftpPercent);
                        valueView.SetValue(ftpString);
                    }
                    else if (PowerUnit == Backend.User.Settings.PowerUnit.WattPerKg)
                    {
                        double powerPerKg = 0;
                        if (rider.Weight > 0)
                            powerPerKg = power / rider.Weight;
                        // The formatter returns the value in slot 0 and the unit in slot 1.
                        var wattKgParts = Sydenor.Utils.Units.WattKgFormatter.FormatParts(powerPerKg);
                        valueView.SetUnit(wattKgParts[1]);
                        valueView.SetValue(wattKgParts[0]);
                    }

                    // The bar spans half to one and a half times FTP: at FTP 200, power 250 gives
                    // (250 - 100) / (300 - 100) = 0.75.
                    float powerBarProgress = Mathf.InverseLerp(0.5f * (float)rider.Ftp, 1.5f * (float)rider.Ftp, (float)power);
                    powerBarProgress = Mathf.Clamp01(powerBarProgress);
                    valueView.SetProgress(powerBarProgress);
                }
            }
        }

        /// <summary>
        /// Runs every second. A ray from the camera toward each active name view must hit that
        /// view's own collider first within 200; if it does not, both title canvases fade out over
        /// 0.3 s and are then disabled. Titles that are no longer covered are enabled again from
        /// alpha 0 and fade in.
        /// </summary>
        private void DetectRiderTitlesCollisions()
        {
            foreach (IRouteRider rider in riderNameViews.Keys)
            {
                RiderNameView nameView = riderNameViews[rider];
                RiderValueView valueView = riderValueViews[rider];
                if (nameView.Active)
                {
                    Vector3 start = UnityCamera.transform.position;
                    Vector3 direction = nameView.transform.position - start;
                    Ray ray = new Ray(start, direction);
                    float maxDistance = 200;
                    // Raycast reports only the nearest hit, so any collider in the way, such as
                    // another rider's title, counts as covering.
                    bool isHitted = Physics.Raycast(ray, out RaycastHit hit, maxDistance) && hit.transform == nameView.transform;
                    if (isHitted)
                    {  
                        if (!nameView.CanvasComponent.enabled)
                        {  
                            nameView.CanvasComponent.enabled = true;
                            nameView.Alpha = 0;
                            nameView.SetAlphaAnimated(1, 0.3f);
                        }
                        if (!valueView.CanvasComponent.enabled)
                        {
                            valueView.CanvasComponent.enabled = true;
                            valueView.Alpha = 0;
                            valueView.SetAlphaAnimated(1, 0.3f);
                        }
                    }
                    else
                    {
                        if (nameView.CanvasComponent.enabled)
                        {
                            nameView.SetAlphaAnimated(0, 0.3f, () => {
                                nameView.CanvasComponent.enabled = false;
                            });
                        }
                        if (valueView.CanvasComponent.enabled)
                        {
                            valueView.SetAlphaAnimated(0, 0.3f, () => {
                                valueView.CanvasComponent.enabled = false;
                            });
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Below 10 the scale grows by 0.1 per unit, so 5 gives 0.5. From 10 to 200 that same
        /// linear value is multiplied by a factor interpolated over the ranges given. From 200 on
        /// it is 0.
        /// </summary>
        private float GetDistanceScale(float riderDistance) 
        {
            if(riderDistance < 10)
            {
                return 0.1f * riderDistance;
            }
            else if (riderDistance < 80)
            {
                return 0.1f * riderDistance * PeldaRia.Maths.VTMath.Lerp(10, 1, 80, 0.5f, riderDistance);
            }
            else if (riderDistance < 200)
            {
                return 0.1f * riderDistance * PeldaRia.Maths.VTMath.Lerp(80, 0.5f, 200, 0.1f, riderDistance);
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Clamped to the range 0 to 1, so riders closer than 195 keep a fully opaque name.
        /// </summary>
        private float GetNameViewAlpha(float riderDistance)
        {
            return Mathf.Clamp01(PeldaRia.Maths.VTMath.Lerp(195, 1, 200, 0, riderDistance));
        }
        
        private float GetValueViewAlpha(float riderDistance)
        {
            return Mathf.Clamp01(PeldaRia.Maths.VTMath.Lerp(25, 1, MaxValueViewVisibleDistance, 0, riderDistance));
        }
        
        #endregion

        /// <summary>
        /// Custom AR objects get their model from ARCustomModelLoader by asset URL.
        /// </summary>
        protected override GameObject GetCustomModelFromURL(string assetUrl)
        {
            return ARCustomModelLoader.GetModelForUrl(assetUrl);
        }
    }
}
