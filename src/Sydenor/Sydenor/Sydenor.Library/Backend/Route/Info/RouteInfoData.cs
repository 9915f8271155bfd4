using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Route.Info
{
    // Generic data about specific route, also used for lists
    [Serializable]
    public class RouteInfoData : RefreshableData
    {
        // ARFileUrl is optional
        public string ARFileUrl { get; set; }

        /// <summary>
        /// Marked [Serializable]. HasVideo, IsPremium and IsAr are computed from fields and store
        /// nothing. IsAr is false for both a null and an empty ARFileUrl.
        /// </summary>
        public string Name;
        public string CountryCode;
        public string VideoScreen;
        public string Profile;
        public int Version;
        public RouteCertification Certification;
        public int Rating;
        public double Length;
        public int Upclimb;
        public double MaxSlope;
        public double AvgSlope;
        public bool IsFavourite;
        /// <summary>
        /// Videos may be null; HasVideo treats null and empty the same.
        /// </summary>
        public List<RouteVideoData> Videos;

        // True if route has video(s)
        public bool HasVideo { get { return this.Videos != null && this.Videos.Count > 0; } }

        // True if route is premium and user needs sufficient certification to play it
        public bool IsPremium { get { return this.Certification == RouteCertification.Premium; } }

        // True if route can be played in AR
        public bool IsAr { get { return ! string.IsNullOrEmpty(this.ARFileUrl); } }
    }
}
