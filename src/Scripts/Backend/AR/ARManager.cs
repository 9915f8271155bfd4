using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.AR
{
    // The augmented reality data of the rides: the routes' AR files and the objects' models, downloaded into a file
    // cache; the riders' jerseys (the list shipped in the resource "jerseys", their textures from the CDN through the
    // media cache); and the race server a route's or an online race's riders meet on.
    public class ARManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private FileUrlCache cache;
        private List<ARJerseyData> jerseys;
        private readonly Dictionary<string, Texture2D> jerseyTextures = new Dictionary<string, Texture2D>();

        public void Init()
        {
            cache = new FileUrlCache(Path.Combine(AppConfig.DataDir, "ar"), TimeSpan.FromDays(1), TimeSpan.FromDays(180));
            cache.Load();
        }

        // The route's AR file, downloaded; null for a route without AR data.
        public Task<string> GetARFileAsync(RouteInfoData route) =>
            route.IsAr ? cache.GetRefreshedAsync("route_" + route.Id, route.ARFileUrl) : Task.FromResult<string>(null);

        public Task<string> GetModelFileAsync(string url) =>
            cache.GetRefreshedAsync(Hash(url), url);

        public Task<MultiplayerServerInfo> GetServerInfoForRoute(int routeId) =>
            new ApiOperationGetMultiplayerServerInfo(routeId: routeId).SendAsync();

        public Task<MultiplayerServerInfo> GetServerInfoForOnlineRace(int raceId) =>
            new ApiOperationGetMultiplayerServerInfo(raceId: raceId).SendAsync();

        public void LoadJerseys()
        {
            if (jerseys == null)
            {
                jerseys = ResourceUtils.FromJsonResource<List<ARJerseyData>>("jerseys") ?? new List<ARJerseyData>();
            }
        }

        public Task<List<ARJerseyData>> GetJerseyList()
        {
            LoadJerseys();
            return Task.FromResult(jerseys);
        }

        // The jersey's texture for the gender, null while it isn't downloaded yet (the media cache fetches it).
        public Texture2D GetJerseyTexture(int jerseyId, UserGender gender)
        {
            LoadJerseys();
            var jersey = jerseys.FirstOrDefault(j => j.Id == jerseyId) ?? jerseys.FirstOrDefault();
            if (jersey == null)
            {
                return null;
            }

            string key = jersey.GetGenderKey(gender);
            if (jerseyTextures.TryGetValue(key, out var texture))
            {
                return texture;
            }

            var data = MediaCache.Get(AppConfig.CdnUrl.TrimEnd('/') + "/" + jersey.GetGenderUrl(gender));
            if (data == null || data.Length == 0)
            {
                return null;
            }

            texture = new Texture2D(2, 2);
            if (!texture.LoadImage(data))
            {
                log.Warn($"Jersey texture {key} can't be read");
                return null;
            }
            jerseyTextures[key] = texture;
            return texture;
        }

        private static string Hash(string url)
        {
            using (var sha = SHA1.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(url)).BytesToString();
            }
        }
    }
}
