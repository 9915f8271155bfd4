// Stand-in for the Mapbox Unity SDK's tile providers (headless): a provider computes which tiles an extent of
// the map holds (its subclass decides how) and tells the map through ExtentChanged; it loads nothing.
using System;
using System.Collections.Generic;
using Mapbox.Map;
using Mapbox.Unity.Map;
using Mapbox.Unity.Map.Interfaces;
using UnityEngine;

namespace Mapbox.Unity.Map.Interfaces
{
    /// <summary>The settings a tile provider computes its extent from.</summary>
    public partial interface ITileProviderOptions
    {
    }
}

namespace Mapbox.Unity.Map
{
    /// <summary>Settings of an extent, copied from others of the same kind.</summary>
    [Serializable]
    public abstract partial class ExtentOptions : ITileProviderOptions
    {
        public abstract void SetOptions(ExtentOptions extentOptions);
    }

    /// <summary>The tiles of an extent.</summary>
    public partial class ExtentArgs : EventArgs
    {
        public HashSet<UnwrappedTileId> activeTiles = new HashSet<UnwrappedTileId>();
    }
}

namespace Mapbox.Unity.Map.TileProviders
{
    public abstract partial class AbstractTileProvider : MonoBehaviour
    {
        protected IMap _map;
        protected ExtentArgs _currentExtent = new ExtentArgs();

        /// <summary>Raised with the current extent each time it was computed anew.</summary>
        public event EventHandler<ExtentArgs> ExtentChanged;

        public ITileProviderOptions Options { get; protected set; }

        /// <summary>Binds the provider to its map; OnInitialized follows.</summary>
        public void Initialize(IMap map)
        {
            _map = map;
            OnInitialized();
        }

        public abstract void OnInitialized();

        /// <summary>Computes the tiles of the extent for the map's zoom and raises ExtentChanged.</summary>
        public abstract void UpdateTileExtent();

        /// <summary>True when the map may drop the tile: it is out of the extent.</summary>
        public virtual bool Cleanup(UnwrappedTileId tile) => !_currentExtent.activeTiles.Contains(tile);

        public virtual void SetOptions(ITileProviderOptions options)
        {
            Options = options;
        }

        protected void OnExtentChanged()
        {
            ExtentChanged?.Invoke(this, _currentExtent);
        }
    }
}
