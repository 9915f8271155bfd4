/*
 * Turns route data into a 3D tile map with the route line, a finish gate and split gates, then
 * follows riders on it each frame. SetData rebuilds the map only when the route id changes. Update
 * waits until the tiles have loaded and then runs the one-time setup, which projects every
 * trajectory point into world space. After that, each frame places a name tag over every rider in
 * the UI, spreading out tags that crowd together. It also drives the camera, either orbiting the
 * whole map or following the main rider, and animates between the two. Riders can be added before
 * Initialize; their tags are created when Initialize supplies the UI screen.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;
using PeldaRia.GeoMaths;
using PeldaRia.Map;
using PeldaRia.Trajectories;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Controller;
using Sydenor.UI.AR.RiderTitle;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Map
{
  /// <inheritdoc />
  /// <summary>
  /// Class represents MonoBehaviour that from route data builds and opens the map.
  /// </summary>
  public class RouteMapController : MonoBehaviourWithLog
  {
    /// <summary>
    /// Gets or sets the action that is invoked once the map is loaded.
    /// </summary>
    public Action MapLoadedAction { get; set; }

    /// <summary>
    /// Vertical scale applied to the map when elevation data loaded; a map with an elevation error
    /// uses 0 instead, which makes it flat.
    /// </summary>
    private const float EffectiveTerrainFactor = 2f;

    /// <summary>
    /// Layer 8 holds the map, the route mesh and the gates; the camera renders only this layer, and
    /// only once setup after tile loading is done.
    /// </summary>
    private const int MapLayer = 8;

    /// <summary>
    /// Gets or sets the current selected route view mode.
    /// </summary>
    public bool ZoomOutMode { get; set; }

    /// <summary>
    /// Gets a bool if current ZoomOutMode mode is used.
    /// </summary>
    public bool ZoomLevel { get; private set; }

    /// <summary>
    /// Gets a bool if the map is currently animating like changing view.
    /// </summary>
    public bool Animating => rotAnimation != null;

    /// <summary>
    /// Gets a boolean value indicating whether tiles are loaded.
    /// </summary>
    public bool MapLoaded => map != null && map.TilesLoaded;

    /// <summary>
    /// tribute that controls map  rotation if opened.
    /// </summary>
    public float MapRotationSpeed = 2f;

    /// <summary>
    /// attribute controls rotation angle if zoom in.
    /// </summary>
    public float ZoomInRotatation = 45;

    /// <summary>
    /// Attribute controls map angle if zoom in.
    /// </summary>
    public float MapAngleZoomIn = 45;

    /// <summary>
    /// Attribute controls FOV if zoom out.
    /// </summary>
    public float MapAngleZoomOut = 70;

    /// <summary>
    /// Attribute to contols the Map rotation in time.
    /// </summary>
    public float MapRotation;

    /// <summary>
    /// Camera height in zoom out mode.
    /// </summary>
    public float CameraHeight = 100;

    /// <summary>
    /// FOV asttribute in zoom in mode.
    /// </summary>
    public float ZoomInFOV = 50;

    /// <summary>
    /// FOV asttribute in zoom out mode.
    /// </summary>
    public float ZoomOutFOV = 50;

    /// <summary>
    /// Reset to the effective factor in CreateMap and set to 0 on an elevation error; Update
    /// multiplies it by TerrainSimulation for the map's vertical scale.
    /// </summary>
    private float TerrainFactor = EffectiveTerrainFactor;

    /// <summary>
    /// Starts true, so the first frame that has a main rider with ZoomOutMode off starts an
    /// animated move into zoom-in.
    /// </summary>
    private bool currentZoomOutMode = true;

    /// <summary>
    /// -1 means no route is loaded, so any real id passed to SetData triggers a build.
    /// </summary>
    private int routeID = -1;

    /// <summary>
    /// The three animations are created together and cleared together, so Animating and the camera
    /// update in Update test only rotAnimation.
    /// </summary>
    private Vector3Animation rotAnimation;
    private Vector3Animation posAnimation;
    private FloatAnimation zoomAnimation;

    private List<IRouteRider> riders = new List<IRouteRider>();
    private Dictionary<IRouteRider, MapTitleStatus> riderViews = new Dictionary<IRouteRider, MapTitleStatus>();

    /// <summary>
    /// Colidate is the tag's animated stacking level; it eases toward the number of close riders
    /// just ahead of it, and each level lifts the label by 30 UI units.
    /// </summary>
    private class MapTitleStatus
    {
      public RiderNameView nameView;
      public UIView nameImage;
      public float Colidate = -1;
    }

    /// <summary>
    /// Attribute to control terrain map simulation.
    /// </summary>
    public float TerrainSimulation = 1f;

    /// <summary>
    /// World position of each trajectory point, at the same index as the trajectory point; it is
    /// filled after the tiles load and read by GetMapPoint.
    /// </summary>
    private List<Vector3> positions = new List<Vector3>();
    /// <summary>
    /// Gates spawned for the current map; DestroyMap destroys them all.
    /// </summary>
    private List<GameObject> mapObjects = new List<GameObject>();
    private MapControl map;
    private Trajectory trajectory;
    private IRouteRider mainRider;
    private Bounds mapBounds;
    private UIRect mapItemsGO;
    private MapTrajectoryMesh trajectoryMesh;

    /// <summary>
    /// Attribute to control Zoom to Video State
    /// </summary>
    public float ZoomToVideoState;

    /// <summary>
    /// Gets the camera used by the controller.
    /// </summary>
    public Camera UnityCamera { get; private set; }

    /// <summary>
    /// Gets GameObject with map items like rider tags.
    /// </summary>
    public GameObject MapItemsGameObject => mapItemsGO?.gameObject;

    /// <summary>
    /// Target transform where the UI is placed. (usually AR-MAP)
    /// </summary>
    private RectTransform UITransform;

    private GameObject finishGatePrefab;
    private Material matFinishGateUnLit;
    private GameObject splitGatePrefab;
    private Material matSplitGateUnLit;

    private RouteDetailSplitData[] splits;

    /// <summary>
    /// Awake creates a child camera that renders into a fixed 1:1 aspect at depth -1, plus the gate
    /// prefabs and unlit gate materials that every map build reuses.
    /// </summary>
    void Awake()
    {
      var camObject = new GameObject("MapCamera");
      camObject.transform.parent = transform;
      camObject.layer = MapLayer;

      UnityCamera = camObject.AddComponent<Camera>();
      UnityCamera.orthographic = false;
      // Nothing is drawn except the grey background until IntializeAfterTilesLoaded enables the
      // map layer.
      UnityCamera.cullingMask = 0;
      UnityCamera.aspect = 1f;
      UnityCamera.fieldOfView = 45f;
      UnityCamera.clearFlags = CameraClearFlags.SolidColor;
      UnityCamera.backgroundColor = new Color(0.3f, 0.3f, 0.3f);
      UnityCamera.depth = -1;

      this.finishGatePrefab = Resources.Load<GameObject>("Models/Gate/FinishGate");
      this.matFinishGateUnLit = new Material(Shader.Find("Unlit/Texture"));
      this.matFinishGateUnLit.mainTexture = Resources.Load<Texture2D>("Models/Gate/gate01_finish_black_diffuse");

      this.splitGatePrefab = Resources.Load<GameObject>("Models/Gate/SplitGate");
      this.matSplitGateUnLit = new Material(Shader.Find("Unlit/Texture"));
      this.matSplitGateUnLit.mainTexture = Resources.Load<Texture2D>("Models/Gate/gate01_split_black_diffuse");

    }

    /// <summary>
    /// Method to be called to initialize controller.
    /// </summary>
    public void Initialize(UIScreen trainingScreen)
    {
      this.UITransform = trainingScreen.RectTransform;

      // A full-size rect under the screen holds all rider tags; AddRider creates tags only while
      // this rect exists, so the riders added earlier get theirs in the loop below.
      mapItemsGO = UIRect.Create<UIRect>(UITransform.transform, "MapTitles");
      mapItemsGO.Size = UITransform.sizeDelta;
      mapItemsGO.Layout(0, 0, 0, 0, 0, 0, 0, 0);

      foreach (var r in this.riders)
      {
        InitRiderMapItem(r);
      }
    }

    /// <summary>
    /// Method to be called to deinitialize controller.
    /// </summary>
    public void DeInitialize()
    {
      // The screen reference and tag container are dropped together, so AddRider again stops
      // creating tags until the next Initialize.
      if (mapItemsGO != null)
      {
        UITransform = null;
        Object.Destroy(mapItemsGO.gameObject);
        mapItemsGO = null;
      }

      riders.Clear();
      riderViews.Clear();
    }

    /// <summary>
    /// Remove rider from map.
    /// </summary>
    /// <param name="routeRider"> to be removed.</param>
    public void RemoveRider(IRouteRider routeRider)
    {
      // An unknown rider is ignored; otherwise its tag views are destroyed, and if it was the main
      // rider the camera falls back to zoom-out.
      if (!riders.Contains(routeRider))
      {
        return;
      }

      riders.Remove(routeRider);
      MapTitleStatus view;
      if (riderViews.TryGetValue(routeRider, out view))
      {
        Destroy(view.nameView.gameObject);
        Destroy(view.nameImage.gameObject);
        riderViews.Remove(routeRider);
      }

      if (mainRider == routeRider)
      {
        mainRider = null;
      }
    }

    /// <summary>
    /// Add rider to the map.
    /// </summary>
    /// <param name="routeRider">rider to be added.</param>
    public void AddRider(IRouteRider routeRider)
    {
      // A duplicate add is ignored. A RealRider becomes the main rider, and a later RealRider
      // replaces an earlier one.
      if (riders.Contains(routeRider))
      {
        return;
      }

      if (routeRider is RealRider)
      {
        mainRider = routeRider;
      }

      if (mapItemsGO != null)
      {
        InitRiderMapItem(routeRider);
      }

      riders.Add(routeRider);
    }

    private void InitRiderMapItem(IRouteRider routeRider)
    {
      // Each rider gets a dark stem pivoted at its bottom centre, which marks the map point, and a
      // name label pivoted at its bottom-left; RealRider labels get a blue background.
      UIView nameImage = UIRect.Create<UIView>(mapItemsGO.transform);
      nameImage.BackgroundColor = new Color(0f, 0f, 0f, 0.5f);
      nameImage.RectTransform.pivot = new Vector2(0.5f, 0.0f);

      RiderNameView nameView = UIRect.Create<RiderNameView>(mapItemsGO.transform);
      nameView.RectTransform.pivot = new Vector2(0f, 0f);
      nameView.NameLabel.Font = Fonts.WorkSansBlack;


      if (routeRider is RealRider)
        nameView.BackgroundColor = Colors.BlueAlpha50;

      nameView.SetName(routeRider.Name);
      nameView.SetAvatarUrl(routeRider.AvatarUrl);
      nameView.SetAvatarColor(routeRider.UserColor);
      nameView.TrimSize();

      nameView.SetCornerRadius(float.MaxValue);
      MapTitleStatus info = new MapTitleStatus()
      {
        nameImage = nameImage,
        nameView = nameView,
        Colidate = 0
      };

      riderViews.Add(routeRider, info);
    }

    /// <summary>
    /// Updates the route data which are shown in 3D map.
    /// </summary>
    /// <param name="routeData">Data to be updated.</param>
    public void SetData(RouteDetailData routeData)
    {
      // A null route removes the map and resets the id, so passing the same route again later
      // rebuilds it.
      if (routeData == null)
      {
        DestroyMap();
        routeID = -1;
        return;
      }

      if (routeData.Id == routeID)
      {
        return;
      }

      routeID = routeData.Id;
      Trajectory newTrajectory = new Trajectory();
      List<GeoPoint> points = new List<GeoPoint>();
      foreach (var p in routeData.Geometry)
      {
        points.Add(new GeoPoint(p.Latitude, p.Longitude, p.Altitude));
      }

      newTrajectory.Load(points);
      // Split gates are read from this array during setup after the tiles load, so it must be set
      // before CreateMap.
      splits = routeData.Splits?.ToArray();

      trajectory = newTrajectory;

      CreateMap();
    }

    private void DestroyMap()
    {
      // Clearing positions matters because setup appends to it; a stale list would misalign
      // indexes with the new trajectory.
      if (map != null)
      {
        Destroy(map.gameObject);
        positions.Clear();

        if (trajectoryMesh != null)
          Destroy(trajectoryMesh.gameObject);

        while (mapObjects.Count > 0)
        {
          Object.Destroy(mapObjects[0]);
          mapObjects.RemoveAt(0);
        }

        UnityCamera.cullingMask = 0;
        map = null;
      }
    }

    private void CreateMap()
    {
      DestroyMap();

      // Each new map starts with elevation enabled; IntializeAfterTilesLoaded may drop it to 0
      // once MapControl reports ElevationError.
      this.TerrainFactor = EffectiveTerrainFactor;

      map = MapControl.Create();
      // Math.Max keeps the vertical scale above zero, so the map never collapses to a degenerate
      // transform.
      map.transform.localScale = new Vector3(1, Math.Max(this.TerrainFactor, 0.0001f), 1);
      map.transform.parent = transform;

      // Tiles are requested for the bounding box of the trajectory, with colliders, and cached
      // under the app data directory.
      TrajectoryTileProviderOptions tileOptions = new TrajectoryTileProviderOptions
      {
        CachePath = System.IO.Path.Combine(AppConfig.DataDir, "MapCache"),
        CacheId = 0,
        trajectory = trajectory,
        mode = MapMode.BoundingBox,
        MapStyle = "mapbox://styles/mapbox/satellite-streets-v10",
        dilation = 0,
        Colliders = true,
      };

      map.Initialize(tileOptions);
    }

    /// <summary>
    /// Update calls this once per map: trajectoryMesh is null until this method creates it, and
    /// that marks setup as done.
    /// </summary>
    private void IntializeAfterTilesLoaded()
    {
      if (map.ElevationError)
      {
        TerrainFactor = 0;
      }
      else
      {
        TerrainFactor = EffectiveTerrainFactor;
      }

      map.transform.localScale = new Vector3(1, Math.Max(this.TerrainFactor, 0.0001f), 1);
      mapBounds = new Bounds();
      // World bounds are the union of all tile colliders; on a flat map their height is pinned to
      // 0, because the camera and mesh sit on y = 0.
      var colliders = map.GetComponentsInChildren<MeshCollider>();
      if (colliders.Length > 0)
      {
        mapBounds = colliders[0].bounds;
        foreach (var col in colliders)
        {
          mapBounds.Encapsulate(col.bounds);
        }

        if (TerrainFactor == 0)
        {
          mapBounds.min = new Vector3(mapBounds.min.x, 0, mapBounds.min.z);
          mapBounds.max = new Vector3(mapBounds.max.x, 0, mapBounds.max.z);
        }
      }

      // Each point is projected onto the map; float.MinValue from GetMapYForPoint means no height
      // was found, so the point keeps its projected y, otherwise it is lifted 0.2 above the
      // terrain.
      for (int i = 0; i < trajectory.PointCount; ++i)
      {
        var p = trajectory.GetPointAt(i);
        var dist = trajectory.GetDistanceAt(i);

        var newP = map.GetWorldPosition(p.latLon);

        float y = TerrainFactor != 0 ? map.GetMapYForPoint(newP) : 0;
        if (y != float.MinValue)
        {
          newP.y = y + 0.2f;
        }

        positions.Add(newP);
      }

      // From here the camera renders only the map layer.
      UnityCamera.cullingMask = 1 << MapLayer;

      // Trajectory
      GameObject go;
      go = new GameObject("TrajectoryMesh");
      go.transform.parent = map.transform.parent;
      go.layer = MapLayer;
      trajectoryMesh = go.AddComponent<MapTrajectoryMesh>();
      trajectoryMesh.transform.position = new Vector3(0, 0.5f, 0);

      // On a flat map the route mesh takes the map's scale, so it stays in line with the flattened
      // terrain.
      if (TerrainFactor == 0)
      {
        trajectoryMesh.transform.localScale = map.transform.localScale;
      }
      else
      {
        trajectoryMesh.transform.localScale = Vector3.one;
      }

      // finish gate
      GameObject gate;
      Vector3 point;
      float bearing;

      gate = GameObject.Instantiate(this.finishGatePrefab);
      // The finish gate stands at the route's full length (truncated to an int), facing the
      // bearing at the second-to-last point.
      point = GetMapPoint((int)trajectory.Length);
      bearing = (float)trajectory.GetBearingAt(trajectory.PointCount - 2);

      gate.GetComponent<MeshRenderer>().material = this.matFinishGateUnLit;

      gate.layer = MapLayer;
      gate.transform.SetParent(map.transform.parent);
      gate.transform.localRotation = Quaternion.Euler(-90, bearing, 0);
      gate.transform.position = point;
      // Gates are sized as 2 divided by the map's zoom coefficient.
      gate.transform.localScale = Vector3.one * (2.0f / this.map.GetZoomCoeficient());

      mapObjects.Add(gate);

      // Each split gets a gate at its distance, turned to the smoothed bearing there.
      var splitData = this.splits;
      if (splitData != null)
      {
        foreach (var split in splitData)
        {
          gate = GameObject.Instantiate(this.splitGatePrefab);
          point = GetMapPoint((int)split.Distance);
          bearing = (float)trajectory.GetBearingSmooth(split.Distance);
          gate.GetComponent<MeshRenderer>().material = this.matSplitGateUnLit;
          gate.layer = MapLayer;
          gate.transform.SetParent(map.transform.parent);
          gate.transform.localRotation = Quaternion.Euler(-90, bearing, 0);
          gate.transform.position = point;
          gate.transform.localScale = Vector3.one * (2.0f / this.map.GetZoomCoeficient());

          mapObjects.Add(gate);
        }
      }

      // Callback of map loaded
      MapLoadedAction?.Invoke();
    }

    /// <summary>
    /// Returns the world point at a route distance by interpolating between the stored positions.
    /// It treats GetIndex's result as the point after dist: 0 clamps to the first point and
    /// PointCount to the last. Example: points at distances 0, 100 and 200 with dist 150 give index
    /// 2, and InverseLerp(100, 200, 150) = 0.5, which is the midpoint of positions[1] and
    /// positions[2].
    /// </summary>
    private Vector3 GetMapPoint(float dist)
    {
      int nextPointIndex = trajectory.GetIndex(dist);
      if (nextPointIndex == 0)
      {
        return positions[nextPointIndex];
      }
      else if (nextPointIndex == trajectory.PointCount)
      {
        return positions[nextPointIndex - 1];
      }
      else
      {
        float last = (float)trajectory.GetDistanceAt(nextPointIndex - 1);
        float next = (float)trajectory.GetDistanceAt(nextPointIndex);
        float l = Mathf.InverseLerp(last, next, dist);
        return Vector3.Lerp(positions[nextPointIndex - 1], positions[nextPointIndex], l);
      }
    }

    /// <summary>
    /// The order matters: setup runs once the tiles load, then rider tags are placed, then the
    /// camera moves.
    /// </summary>
    void Update()
    {
      if (map == null) return;

      if (trajectoryMesh == null && map.TilesLoaded)
      {
        IntializeAfterTilesLoaded();
      }

      if (UnityCamera == null || positions == null || positions.Count == 0)
        return;

      if (trajectoryMesh != null)
      {
        // TerrainSimulation scales elevation, with a floor of 0.001, and shifts the map down by
        // the route mesh's lowest y times (1 - TerrainSimulation). For example, 0.5 with a minimum
        // y of 4 lowers the map by 2.
        var terrainSimulation = Math.Max(0.001f, this.TerrainSimulation);
        map.transform.localScale = new Vector3(1, this.TerrainFactor * terrainSimulation, 1);
        map.transform.position = Vector3.up * trajectoryMesh.MapBounds.min.y * (1 - this.TerrainSimulation);
        float colisions = 0;

        if (mapItemsGO != null)
        {
          // Riders are sorted by route distance, so each one is compared only with the rider just
          // behind it.
          riders.Sort((IRouteRider a, IRouteRider b) => a.RouteDistance.CompareTo(b.RouteDistance));

          for (int i = 0; i < riders.Count; i++)
          {
            var rider = riders[i];
            var point = GetMapPoint((float)rider.RouteDistance);

            var info = riderViews[rider];

            // Viewport coordinates are converted to UI units, with y flipped because the viewport
            // origin is bottom-left and UI y grows downward.
            Vector3 screenPoint = UnityCamera.WorldToViewportPoint(point);
            screenPoint.x = screenPoint.x * UITransform.sizeDelta.x;
            screenPoint.y = (1 - screenPoint.y) * UITransform.sizeDelta.y;

            // Consecutive riders closer than half of CameraHeight times the zoom coefficient form
            // a chain, with counts 1, 2, 3 and so on; a gap resets it to 0. Colidate then eases
            // toward that count at a rate of at least 2 per second, clamped so it never
            // overshoots.
            if (i > 0 && Math.Abs(riders[i - 1].RouteDistance - rider.RouteDistance) < (CameraHeight * this.map.GetZoomCoeficient()) / 2)
              colisions++;
            else
              colisions = 0;

            //there is some colison can be do some animation
            if (info.Colidate < colisions)
              info.Colidate = Mathf.Clamp(info.Colidate + Math.Max(Time.deltaTime * colisions * 2, Time.deltaTime * 2), info.Colidate, colisions);
            else if (info.Colidate > colisions)
              info.Colidate = Mathf.Clamp(info.Colidate - Math.Max(Time.deltaTime * colisions * 2, Time.deltaTime * 2), colisions, info.Colidate);

            // Tags whose point lies outside the camera view are hidden.
            if (screenPoint.x < 0 || screenPoint.x > UITransform.sizeDelta.x ||
                screenPoint.y < 0 || screenPoint.y > UITransform.sizeDelta.y)
            {
              info.nameImage.Active = false;
              info.nameView.Active = false;
            }
            else
            {
              // Fits the position into the camera's viewport rect inside the UI area.
              screenPoint.x = screenPoint.x * UnityCamera.rect.width + UnityCamera.rect.xMin * UITransform.sizeDelta.x;
              screenPoint.y = screenPoint.y * UnityCamera.rect.height + (1 - UnityCamera.rect.yMax) * UITransform.sizeDelta.y;

              // Each stacking level raises the label by 30 and lengthens the 3-wide stem by 30, so
              // the label stays attached to the stem.
              info.nameView.Position = new Vector2((screenPoint.x - 16), screenPoint.y - info.Colidate * 30 - 20);
              info.nameImage.Position = new Vector2(screenPoint.x, screenPoint.y);
              info.nameImage.RectTransform.sizeDelta = new Vector2(3, 40 + info.Colidate * 30);

              // Each rider uses two sibling slots. Riders further along the route get lower
              // indexes and draw behind riders that are further back.
              info.nameImage.transform.SetSiblingIndex(((riders.Count - i - 1) * 2));
              info.nameView.transform.SetSiblingIndex(((riders.Count - i - 1) * 2) + 1);

              info.nameImage.Active = true;
              info.nameView.Active = true;
            }
          }
        }
      }

      if (rotAnimation != null)
      {
        UnityCamera.transform.position = (Vector3)posAnimation.GetValue();
        UnityCamera.transform.rotation = Quaternion.Euler((Vector3)rotAnimation.GetValue());
        UnityCamera.fieldOfView = (float)zoomAnimation.GetValue();
        if (rotAnimation.IsFinished)
        {
          rotAnimation = posAnimation = null;
          zoomAnimation = null;
        }
      }
      else
      {
        // Without a main rider there is nothing to follow, so zoom-out is forced.
        bool zoomOut = ZoomOutMode || mainRider == null;

        // On a mode switch, the mode's update method runs once to compute the target pose. The
        // start pose is then restored and the animations run from start to target. The target
        // stays fixed while the transition plays.
        if (zoomOut != currentZoomOutMode)
        {
          Vector3 angle = UnityCamera.transform.rotation.eulerAngles;
          Vector3 position = UnityCamera.transform.position;
          float fov = UnityCamera.fieldOfView;

          if (zoomOut)
          {
            UpdateZoomOutCamera();
          }
          else
          {
            UpdateZoomInCamera();
          }

          rotAnimation = new Vector3Animation(angle, UnityCamera.transform.rotation.eulerAngles);
          posAnimation = new Vector3Animation(position, UnityCamera.transform.position);
          zoomAnimation = new FloatAnimation(fov, UnityCamera.fieldOfView);

          UnityCamera.transform.rotation = Quaternion.Euler(angle);
          UnityCamera.transform.position = position;
          UnityCamera.fieldOfView = fov;

          currentZoomOutMode = zoomOut;
          return;
        }

        if (zoomOut)
        {
          UpdateZoomOutCamera();
        }
        else
        {
          UpdateZoomInCamera();
        }
      }
    }

    /// <summary>
    /// The camera focuses 50 route units behind the main rider. Its height blends from CameraHeight
    /// down to 15 (both divided by the zoom coefficient) as ZoomToVideoState goes from 0 to 1. It
    /// is then tilted around the focus and aimed at it. Any exception is caught and ignored,
    /// leaving the camera where the earlier steps put it.
    /// </summary>
    protected virtual void UpdateZoomInCamera()
    {
      try
      {
        var zoomInFocusPoint = GetMapPoint((float)mainRider.RouteDistance - 50);
        Vector3 startPosition = zoomInFocusPoint;
        startPosition.y += Mathf.Lerp((CameraHeight) / this.map.GetZoomCoeficient(), 15 / this.map.GetZoomCoeficient(), ZoomToVideoState);

        var bearing = (float)this.trajectory.GetBearingSmooth(mainRider.RouteDistance);

        // The horizontal axis used for the tilt is perpendicular to the bearing plus
        // ZoomInRotatation, an offset that fades to 0 as ZoomToVideoState reaches 1.
        Vector3 axisPoint = Vector3.Cross(Quaternion.Euler(0, bearing + Mathf.Lerp(ZoomInRotatation, 0, ZoomToVideoState), 0) * Vector3.forward, Vector3.up);

        UnityCamera.fieldOfView = ZoomInFOV;

        UnityCamera.transform.position = startPosition;

        float mapAngleZoomIn = Mathf.Lerp(MapAngleZoomIn, 1, ZoomToVideoState);

        UnityCamera.transform.RotateAround(zoomInFocusPoint, axisPoint, 90f - mapAngleZoomIn);

        UnityCamera.transform.position += Vector3.up * ZoomToVideoState;

        UnityCamera.transform.rotation = Quaternion.Euler(90f - mapAngleZoomIn, bearing, 0);
        UnityCamera.transform.LookAt(zoomInFocusPoint);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// MapRotation advances by MapRotationSpeed per second. The camera starts half the map's width
    /// above the focus (the main rider, or the map centre if there is none), then swings by 90 -
    /// MapAngleZoomOut, which is 20 degrees off vertical at 70, and looks back at the focus.
    /// </summary>
    protected virtual void UpdateZoomOutCamera()
    {
      MapRotation += Time.deltaTime * MapRotationSpeed;

      Vector3 focusPoint = mapBounds.center;
      if (mainRider != null)
      {
        focusPoint = GetMapPoint((float)mainRider.RouteDistance);
      }

      Vector3 position = focusPoint;
      position.y += mapBounds.size.x * 0.5f;

      Vector3 axisPoint = Vector3.Cross(Quaternion.Euler(0, MapRotation, 0) * Vector3.forward, Vector3.up);

      UnityCamera.fieldOfView = ZoomOutFOV;

      UnityCamera.transform.position = position;

      UnityCamera.transform.RotateAround(focusPoint, axisPoint, 90f - MapAngleZoomOut);

      UnityCamera.transform.rotation = Quaternion.Euler(90f - MapAngleZoomOut, MapRotation, 0);
      UnityCamera.transform.LookAt(focusPoint);
    }
  }
}
