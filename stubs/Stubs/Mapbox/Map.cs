// Stand-in for the Mapbox Unity SDK's map (headless): the map keeps its centre, zoom and extent, places
// latitudes/longitudes in the world as the SDK's flat map does (Web Mercator meters around the centre, scaled so
// that a tile spans UnityTileSize units), and takes the tiles of its extent from its tile provider. No tile is
// fetched or drawn: the tiles of an extent count as finished as soon as they are known. Also MapboxAccess, which
// keeps the SDK's configuration.
using System;
using System.Collections.Generic;
using Mapbox.Map;
using Mapbox.Unity.Map.TileProviders;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity
{
    public static partial class MapboxAccess
    {
        /// <summary>The SDK's configuration (access token, caches, timeout) as JSON.</summary>
        public static string ConfigurationJSON { get; set; }
    }
}

namespace Mapbox.Unity.MeshGeneration.Enums
{
    /// <summary>Where the map is in building its tiles.</summary>
    public enum ModuleState
    {
        Initialized,
        Working,
        Finished
    }
}

namespace Mapbox.Unity.Map
{
    /// <summary>What a tile provider reads of its map.</summary>
    public partial interface IMap
    {
        Vector2d CenterLatitudeLongitude { get; }
        float Zoom { get; }
        int AbsoluteZoom { get; }
    }

    public partial class AbstractMap : MonoBehaviour, IMap
    {
        readonly HashSet<UnwrappedTileId> activeTiles = new HashSet<UnwrappedTileId>();
        AbstractTileProvider subscribedProvider;

        /// <summary>Raised once the map has its centre, zoom and first extent.</summary>
        public event Action OnInitialized;
        /// <summary>Raised after each change of centre or zoom.</summary>
        public event Action OnUpdated;

        public Vector2d CenterLatitudeLongitude { get; private set; }
        public float Zoom { get; private set; }
        public int AbsoluteZoom => (int)Math.Floor(Zoom);
        public Vector2d CenterMercator => Conversions.LatLonToMeters(CenterLatitudeLongitude);

        /// <summary>World units of a tile's side.</summary>
        public float UnityTileSize { get; set; } = 100f;

        /// <summary>World units per Web Mercator meter at the map's zoom.</summary>
        public float WorldRelativeScale => (float)(UnityTileSize / Conversions.TileSizeMeters(AbsoluteZoom));

        /// <summary>The provider of the extent; when unset, the one on the map's GameObject.</summary>
        public AbstractTileProvider TileProvider { get; set; }

        public ModuleState State { get; private set; } = ModuleState.Initialized;
        public IReadOnlyCollection<UnwrappedTileId> ActiveTiles => activeTiles;

        public void Initialize(Vector2d latLon, int zoom)
        {
            CenterLatitudeLongitude = latLon;
            Zoom = zoom;
            if (TileProvider == null) TileProvider = GetComponent<AbstractTileProvider>();
            if (TileProvider != null && subscribedProvider != TileProvider)
            {
                if (subscribedProvider != null) subscribedProvider.ExtentChanged -= OnExtentChanged;
                TileProvider.ExtentChanged += OnExtentChanged;
                subscribedProvider = TileProvider;
            }
            if (TileProvider != null) TileProvider.Initialize(this);
            UpdateExtent();
            OnInitialized?.Invoke();
        }

        public void UpdateMap(Vector2d latLon, float zoom)
        {
            CenterLatitudeLongitude = latLon;
            Zoom = zoom;
            UpdateExtent();
            OnUpdated?.Invoke();
        }

        /// <summary>The world position of a latitude (x) / longitude (y) on the map's ground (east is +x,
        /// north is +z), through the map's transform.</summary>
        public Vector3 GeoToWorldPosition(Vector2d latLon)
        {
            Vector2d meters = Conversions.LatLonToMeters(latLon);
            Vector2d centre = CenterMercator;
            float scale = WorldRelativeScale;
            var local = new Vector3((float)(meters.x - centre.x) * scale, 0f, (float)(meters.y - centre.y) * scale);
            return transform.TransformPoint(local);
        }

        void UpdateExtent()
        {
            State = ModuleState.Working;
            if (TileProvider != null) TileProvider.UpdateTileExtent();
            State = ModuleState.Finished;
        }

        void OnExtentChanged(object sender, ExtentArgs extent)
        {
            var provider = (AbstractTileProvider)sender;
            activeTiles.RemoveWhere(provider.Cleanup);
            if (extent.activeTiles != null) activeTiles.UnionWith(extent.activeTiles);
        }
    }
}
