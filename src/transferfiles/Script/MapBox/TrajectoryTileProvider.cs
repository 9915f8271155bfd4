/*
 * Tile provider that loads only the tiles a trajectory needs. OnInitialized or SetOptions store
 * the trajectory options. Each UpdateTileExtent recomputes the active set at the map's current
 * zoom and raises the extent change, and Cleanup releases tiles outside that set. Tiles come
 * either from a square covering the trajectory bounds or from a band traced along its path with a
 * Bresenham line walk.
 */
using System;
using System.Collections.Generic;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using Mapbox.Map;
using Mapbox.Unity.Map;
using Mapbox.Unity.Map.Interfaces;
using Mapbox.Unity.Map.TileProviders;
using Mapbox.Unity.Utilities;
using UnityEngine;

namespace PeldaRia.Map
{
	public class TrajectoryTileProvider : AbstractTileProvider
	{
	    private TrajectoryTileProviderOptions trajectoryTileProviderOptions;
	    private bool initialized;

	    public override void OnInitialized()
	    {
		    if (Options != null)
		    {
				trajectoryTileProviderOptions = (TrajectoryTileProviderOptions)Options;
		    }
		    else
		    {
			    trajectoryTileProviderOptions = new TrajectoryTileProviderOptions();
		    }

		    initialized = true;
		    // Starts empty so that ContainsTile and Cleanup work before the first extent update.
		    _currentExtent.activeTiles = new HashSet<UnwrappedTileId>();
	    }

	    public override void UpdateTileExtent()
	    {
		    if(!initialized || Options == null)
			    return;

		    _currentExtent.activeTiles = GetTileIds(trajectoryTileProviderOptions, _map.AbsoluteZoom);
		    OnExtentChanged();
	    }

	    public override bool Cleanup(UnwrappedTileId tile)
	    {
		    // We are basically overriding AbstractTileProvider's this version of Cleanup which uses a fixed tile range we don't need
		    return !ContainsTile(tile);
		}

	    /// <inheritdoc />
	    public override void SetOptions(ITileProviderOptions options)
	    {
		    base.SetOptions(options);
		    // Using as leaves the field null when the options are of another type.
		    trajectoryTileProviderOptions = options as TrajectoryTileProviderOptions;
	    }

	    public bool ContainsTile(UnwrappedTileId tile)
	    {
		    return _currentExtent.activeTiles.Contains(tile);
	    }

	    public static Vector2Int GetBoundingBoxTileSize(ITrajectory trajectory, int zoom)
	    {
			var latLngBounds = trajectory.Bounds;
			var min = Conversions.LatitudeLongitudeToTileId(latLngBounds.North, latLngBounds.West, zoom);
			var max = Conversions.LatitudeLongitudeToTileId(latLngBounds.South, latLngBounds.East, zoom);
			// Tile indices grow east and south, so the north-west corner gives the minimum. The
			// result is the index difference, which is one less than the tile count on each axis.
			return new Vector2Int(max.X - min.X, max.Y - min.Y);
		}

	    public static HashSet<UnwrappedTileId> GetTileIds(TrajectoryTileProviderOptions options, int zoom)
	    {
		    switch (options.mode)
		    {
			    case MapMode.Line:
				    return GetLineTileIds(options.trajectory, zoom, options.dilation);
			    case MapMode.BoundingBox:
				    return GetBoundingBoxTileIds(options.trajectory, zoom, options.dilation);
		    }

		    // Any other mode yields null, and that null becomes the active set.
		    return null;
	    }

	    public static HashSet<UnwrappedTileId> GetBoundingBoxTileIds(ITrajectory trajectory, int zoom, int dilation = 0)
	    {
		    var tileIds = new HashSet<UnwrappedTileId>();

			var latLngBounds = trajectory.Bounds;
			var min = Conversions.LatitudeLongitudeToTileId(latLngBounds.North, latLngBounds.West, zoom);
			var max = Conversions.LatitudeLongitudeToTileId(latLngBounds.South, latLngBounds.East, zoom);
			var minX = Math.Min(min.X, max.X);
			var minY = Math.Min(min.Y, max.Y);
			var maxX = Math.Max(min.X, max.X);
			var maxY = Math.Max(min.Y, max.Y);
			var sizeX = maxX - minX;
			var sizeY = maxY - minY;
			// Pads the shorter axis to make the area square, with the odd tile going to the max
			// side. Sizes of 2 by 5 give a diff of 3, so minX drops by 1 and maxX rises by 2.
			var sizeDiff = Math.Abs(sizeX - sizeY);
			if (sizeDiff > 0)
			{
				if (sizeX < sizeY)
				{
					minX -= sizeDiff / 2;
					maxX += sizeDiff - sizeDiff / 2;
				}
				else
				{
					minY -= sizeDiff / 2;
					maxY += sizeDiff - sizeDiff / 2;
				}
			}
			// The bounds are inclusive, so that 5 by 5 index span yields 6 by 6 = 36 tiles.
			for (int x = minX; x <= maxX; x++)
			{
				for (int y = minY; y <= maxY; y++)
				{
					tileIds.Add(new UnwrappedTileId(zoom, x, y));
				}
			}

			return tileIds;
	    }

	    public static HashSet<UnwrappedTileId> GetLineTileIds(ITrajectory trajectory, int zoom, int dilation = 0)
	    {
		    var tileIds = new HashSet<UnwrappedTileId>();

		    // A one-point trajectory adds nothing, since the loop needs a pair. Each pair adds
		    // squares around both end tiles plus the band between them, and the set drops tiles
		    // shared by neighboring segments.
		    var lastPointPos = trajectory[0];
		    var lastTileId = Conversions.LatitudeLongitudeToTileId(lastPointPos.lat, lastPointPos.lon, zoom);

		    for (int i = 1; i < trajectory.PointCount; i++)
		    {
			    var currentPointPos = trajectory[i];
				var currentTileId = Conversions.LatitudeLongitudeToTileId(currentPointPos.lat, currentPointPos.lon, zoom);

			    foreach (var p in GetPointsAround(lastTileId.X, lastTileId.Y, dilation))
			    {
				    tileIds.Add(new UnwrappedTileId(zoom, p.x, p.y));
			    }
			    
			    foreach (var p in GetPointsOnLine(lastTileId.X, lastTileId.Y, currentTileId.X, currentTileId.Y, dilation))
			    {
				    tileIds.Add(new UnwrappedTileId(zoom, p.x, p.y));
			    }
			    
			    foreach (var p in GetPointsAround(currentTileId.X, currentTileId.Y, dilation))
			    {
				    tileIds.Add(new UnwrappedTileId(zoom, p.x, p.y));
			    }

			    lastTileId = currentTileId;
		    }

		    return tileIds;
	    }

	    /// <summary>
	    /// Yields the (2w+1) by (2w+1) square centered on (x0, y0); w = 0 gives just that one tile.
	    /// </summary>
	    private static IEnumerable<Vector2Int> GetPointsAround(int x0, int y0, int w)
	    {
		    for (var x = x0 - w; x <= x0 + w; x++)
		    {
			    for (var y = y0 - w; y <= y0 + w; y++)
			    {
				    yield return new Vector2Int(x, y);
			    }
		    }
	    }

	    private static IEnumerable<Vector2Int> GetPointsOnLine(int x0, int y0, int x1, int y1, int w = 0)
	    {
		    // Steep lines swap x and y, so the walk always runs along the longer axis, one point
		    // per step with no gaps.
		    bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
            // Rotate line
            if (steep)
            {
                int swapper = x0;
                x0 = y0;
                y0 = swapper;
                swapper = x1;
                x1 = y1;
                y1 = swapper;
            }
            // Swap startpoint and endpoint
            if (x0 > x1)
            {
                int swapper = x0;
                x0 = x1;
                x1 = swapper;
                swapper = y0;
                y0 = y1;
                y1 = swapper;
            }
            // Recalculate differentials
            int dx = x1 - x0;
            int dy = Math.Abs(y1 - y0);
            // calculate error
            int error = dx / 2;
            int ystep = (y0 < y1) ? 1 : -1;
            int y = y0;
            // Iterate over bounding box generating points between start and end
            for (int x = x0; x <= x1; x++)
            {
	            // Each step yields 2w+1 tiles across the minor axis, swapped back to x,y order
	            // when the line is steep.
	            for(int i = -w; i <= w; i++)
		            yield return new Vector2Int((steep ? y + i : x), (steep ? x : y + i));
                error -= dy;
                if (error < 0)
                {
                    y += ystep;
                    error += dx;
                }
            }
	    }
    }
}
