/*
 * Owns the AR camera and every AR object on a route, and drives them from video playback. Objects
 * are built from prefabs, primitives or custom models, moved to the AR layer and kept in a list.
 * Update does nothing until SetArRoute has supplied a route and video sync. On each frame it
 * aligns the camera to the route, applies that frame's ambient lighting, advances keyframed
 * objects and switches objects on or off by distance, while capping how many rider models stay
 * fully visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Video;

namespace PeldaRia.AR
{
	public abstract class ARObjectsController : MonoBehaviourWithLog
	{
		public ARRoute Route { get; private set; }
		/// <summary>
		/// Distance ahead of the camera, in route distance units, beyond which objects with no
		/// manual window are deactivated.
		/// </summary>
		public const float MaximumVisibilityDistance = 200;

		protected Material matShadow;
		protected Material matModelMask;

		protected List<ARObject> arObjects = new List<ARObject>();
		public Camera UnityCamera { get; protected set; }

		/// <summary>
		/// Loads the prefab from Resources on each access.
		/// </summary>
		public GameObject FemalePrefab { get { return Resources.Load<GameObject>("Models/Biker/SydenorFemale"); } }
		public GameObject MalePrefab { get { return Resources.Load<GameObject>("Models/Biker/SydenorMale"); } }

		protected IVideoPlayer videoPlayer;

		protected IVideoSync videoSync;

		protected float CameraDistance { get; private set; }

		public int MaximumVisibleRiderModels { get; set; } = 20;

		private GameObject camGo;
		protected GameObject testTraj;

		private float ambientIntensity;

		/// <summary>
		/// Returns a template to instantiate for a custom model URL, or null when none is
		/// available.
		/// </summary>
		protected abstract GameObject GetCustomModelFromURL(string assetUrl);

		protected virtual void Awake()
		{
			this.ambientIntensity = RenderSettings.ambientIntensity;

			this.matShadow = Resources.Load<Material>("Materials/RouteShadowsDepth");
			this.matModelMask = Resources.Load<Material>("Materials/ModelDepth");

			this.videoPlayer = Caliburn.Micro.IoC.Get<IVideoPlayer>();

			SetupCamera();
		}

		/// <summary>
		/// The camera renders only the AR layer on top of what cameras with lower depth drew,
		/// because it does not clear and has depth 1.
		/// </summary>
		protected virtual void SetupCamera()
		{
			camGo = new GameObject("ARCamera");
			camGo.transform.parent = transform;
			UnityCamera = camGo.AddComponent<Camera>();
			UnityCamera.cullingMask = 1 << ARObject.Layer;
			UnityCamera.clearFlags = CameraClearFlags.Nothing;
			UnityCamera.depth = 1f;
		}
		
		protected ARObject CreateARObject(ARObjectType objType, string customUrl, float distance = 0)
		{
			return CreateARObject(objType, distance, Vector3.zero, Vector3.zero, Vector3.one, 0f, customUrl);
		}

		/// <summary>
		/// Gates with a custom URL fall back to the built-in prefab when no model is returned,
		/// while Custom then returns null and adds nothing. A scale of exactly Vector3.one is read
		/// as unset, so a custom model keeps its own scale.
		/// </summary>
		protected ARObject CreateARObject(ARObjectType objType, float distance, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scale, float manualVisibility, string customUrl)
		{
			GameObject go = null;
			ARObject newAR = null;
			switch (objType)
			{
				case ARObjectType.Sign:
					go = Object.Instantiate(Resources.Load<GameObject>("Models/RouteSign/RouteSign"));
					newAR = go.AddComponent<Objects.SimpleRendererObject>();
					break;
				case ARObjectType.SplitGate:
					if (!string.IsNullOrEmpty(customUrl))
					{
						var cus = this.GetCustomModelFromURL(customUrl);
						if (cus == null)
						{
							go = Object.Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
							newAR = go.AddComponent<Objects.SimpleRendererObject>();
						}
						else
						{
							go = Object.Instantiate(cus);
							newAR = go.AddComponent<Objects.SimpleRendererObject>();
							newAR.CustomUrl = customUrl;

							if (scale == Vector3.one)
								scale = cus.transform.localScale;
						}
					}
					else
					{
						go = Object.Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
						newAR = go.AddComponent<Objects.SimpleRendererObject>();
					}
					break;
				case ARObjectType.FinishGate:
					if (!string.IsNullOrEmpty(customUrl))
					{
						var cus = this.GetCustomModelFromURL(customUrl);
						if(cus == null)
						{
							go = Object.Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
							newAR = go.AddComponent<Objects.SimpleRendererObject>();
						}
						else
						{
							go = Object.Instantiate(cus);
							newAR = go.AddComponent<Objects.SimpleRendererObject>();
							newAR.CustomUrl = customUrl;

							if (scale == Vector3.one)
								scale = cus.transform.localScale;
						}
					}
					else
					{
						go = Object.Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
						newAR = go.AddComponent<Objects.SimpleRendererObject>();
					}
					break;
				case ARObjectType.Bariccade:
					go = Object.Instantiate(Resources.Load<GameObject>("Models/Barricade/Barricade"));
					newAR = go.AddComponent<Objects.SimpleRendererObject>();
					break;
				case ARObjectType.Sphere:
					go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
					Material mat = matShadow;
					go.GetComponent<MeshRenderer>().material = mat;
					go.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
					go.GetComponent<MeshRenderer>().receiveShadows = false;
					newAR = go.AddComponent<Objects.SimpleRendererObject>();
					break;
				case ARObjectType.Box:
					go = GameObject.CreatePrimitive(PrimitiveType.Cube);
					Material mat2 = matShadow;
					go.GetComponent<MeshRenderer>().material = mat2;
					go.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
					go.GetComponent<MeshRenderer>().receiveShadows = false;
					newAR = go.AddComponent<Objects.SimpleRendererObject>();
					break;
				case ARObjectType.Custom:
					var c = this.GetCustomModelFromURL(customUrl);
					if(c == null)
						return null;

					go = Object.Instantiate(c);
					newAR = go.AddComponent<Objects.SimpleRendererObject>();
					newAR.CustomUrl = customUrl;

					if (scale == Vector3.one)
						scale = go.transform.localScale;
					break;
			}

			newAR.PositionOffset = positionOffset;
			newAR.RotationOffset = rotationOffset;
			newAR.Scale = scale;
			newAR.ManualVisibility = manualVisibility;
			newAR.ObjectType = objType;

			// Every descendant needs the AR layer as well, or the AR camera's culling mask would
			// leave it out.
			go.layer = ARObject.Layer;
			foreach (var child in newAR.GetComponentsInChildren<Transform>())
				child.gameObject.layer = ARObject.Layer;

			go.transform.parent = transform;

			// Route can still be null here; SetArRoute later assigns the route to every listed
			// object.
			newAR.Route = Route;
			newAR.VideoSync = this.videoSync;
			newAR.Distance = distance;

			arObjects.Add(newAR);

			this.SetObjectAmbientLighting(newAR);

			return newAR;
		}

		/// <summary>
		/// Bakes the spherical-harmonics lighting of the object's own frame, at the current ambient
		/// intensity, into the property blocks of the renderers on the object's root; renderers on
		/// children are left unchanged.
		/// </summary>
		private void SetObjectAmbientLighting(ARObject arObj)
		{
			if (this.Route != null && this.Route.SphericalHarmonics != null)
			{
				var currentFrame = (int)arObj.VideoSync.GetVideoFrameAtDistance(arObj.Distance);
				var renderers = arObj.GetComponents<Renderer>();
				var propertyBlock = new MaterialPropertyBlock();
				SHUtils.SetSHCoefficientsToPropertyBlock(this.Route.SphericalHarmonics[currentFrame], propertyBlock, RenderSettings.ambientIntensity);
				foreach (var renderer in renderers)
				{
					renderer.SetPropertyBlock(propertyBlock);
				}
			}
		}

		/// <summary>
		/// A null route removes the trajectory mesh but returns before the objects are updated, so
		/// they keep their previous route and sync.
		/// </summary>
		public virtual void SetArRoute(ARRoute route, IVideoSync videoSync)
		{
			Route = route;
			this.videoSync = videoSync;

			if(testTraj != null)
			{
				Object.Destroy(testTraj);
				testTraj = null;
			}

			if (Route == null)
				return;

			foreach(var obj in this.arObjects)
			{
				obj.VideoSync = videoSync;
				obj.Route = route;
			}

			testTraj = ARMeshFactory.CreateTrajectory(Route, 5, 5f, 5f, Route.CameraHeight);
			testTraj.transform.parent = this.transform;
			testTraj.layer = ARObject.Layer;
			testTraj.GetComponent<MeshRenderer>().material = matShadow;
			testTraj.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;

			// Property blocks depend on the route's harmonics, so each object is relit for the new
			// route.
			foreach(var obj in this.arObjects)
				this.SetObjectAmbientLighting(obj);
		}

		protected virtual void Update()
		{
			if (Route == null)
				return;

			// Player frame minus the route's offset gives the route frame; for example, player
			// frame 500 with offset 20 poses the camera at route frame 480.
			float frame = videoPlayer.CurrentFrame;
			frame = frame - Route.VideoFrameOffset;
			Route.SetCameraProjection(frame, UnityCamera, false);
			Route.SetCameraTransform(frame, UnityCamera.transform);

			var frameToUse = Mathf.Max(0, (int)frame);
			if (this.Route.SphericalHarmonics != null && frameToUse < this.Route.SphericalHarmonics.Length)
			{
				RenderSettings.ambientProbe = this.Route.SphericalHarmonics[frameToUse];

				// The property blocks hold the ambient intensity they were built with, so objects
				// are relit only after it changes.
				if (this.ambientIntensity != RenderSettings.ambientIntensity)
				{
					this.ambientIntensity = RenderSettings.ambientIntensity;
					foreach (var obj in this.arObjects)
						this.SetObjectAmbientLighting(obj);
				}
			}

			this.CameraDistance = videoSync.GetDistanceForVideoFrame(videoPlayer.CurrentFrame - Route.VideoFrameOffset);

			// Objects with fewer than two keyframes keep their fixed offsets.
			foreach(var obj in this.arObjects.Where(x=>x.TimeTransforms != null && x.TimeTransforms.Length > 1))
			{
				obj.UpdateByTimeDefinitions(videoPlayer.CurrentFrame - Route.VideoFrameOffset);
			}

			var currentRiderModelCount = 0;
			// Nearest objects come first, so the rider limit keeps the closest riders.
			foreach(var obj in this.arObjects.OrderBy(x=>x.Distance))
			{
				// An object stays active until it is 5 units behind the camera. One with a manual
				// window also needs its frame to fall before playback plus that window; the others
				// must lie within MaximumVisibilityDistance ahead.
				var visible = obj.Distance > CameraDistance - 5;
				if (obj.ManualVisibility > 0)
				{
					visible = visible && obj.Frame < this.videoPlayer.CurrentFrame + obj.ManualVisibility;
				}
				else
				{
					visible = visible && obj.Distance < CameraDistance + MaximumVisibilityDistance;
				}

				if(obj is Objects.RiderRenderer && visible)
				{
					currentRiderModelCount++;
					// With the default limit of 20, the 19 nearest visible riders get 0 and the
					// 20th onward get -1, which ARObject.Update fades out while they stay active.
					if (currentRiderModelCount >= this.MaximumVisibleRiderModels)
					{
						obj.ManualVisibility = -1;
					}
					else
					{
						obj.ManualVisibility = 0;
					}
				}
				
				obj.gameObject.SetActive(visible);
			}
		}
	}
}
