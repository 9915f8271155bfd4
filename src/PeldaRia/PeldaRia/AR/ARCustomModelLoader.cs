/*
 * Loads a single-model asset bundle from a URL download or a local file and caches the model under
 * the lowercased URL. GetModelForUrl only reads that cache. The two loaders share it, so whichever
 * runs first for a URL decides the cached model.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PeldaRia.Logging;
using UnityEngine;
using AiUnity.NLog.Core;

namespace PeldaRia.AR {

 public static class ARCustomModelLoader
 {
  private static Dictionary<string, GameObject> loadedModels = new Dictionary<string, GameObject>();
  private static NLogger log = SydenorLogger.GetLogger();

  public static GameObject LoadModelFromUrl(string url)
  {
			// Lowercasing makes the cache key ignore case, so "A.bundle" and "a.bundle" hit the
			// same entry.
			url = url.ToLower();

			if (loadedModels.ContainsKey(url))
			{
				return loadedModels[url];
			}

			try
			{
				WebClient client = new WebClient();
				byte[] data = client.DownloadData(url);
				client.Dispose();

				AssetBundle bundle = AssetBundle.LoadFromMemory(data);
				UnityEngine.Object[] assets = bundle.LoadAllAssets();

				// A bundle with zero or several assets is unloaded along with its objects and
				// yields null, and nothing is cached, so a later call tries again.
				if (assets.Length != 1)
				{
					bundle.Unload(true);
					return null;
				}

				// If the single asset is not a GameObject, the cast throws and the catch logs the
				// error and returns null.
				GameObject model = (GameObject)assets[0];
				loadedModels.Add(url, model);
				return model;
			}
			catch (Exception e)
			{
				log.Error(e, "Failed load custom model asset file url:" + url);
				return null;
			}
  }
  
  public static GameObject GetModelForUrl(string url)
  {
   url = url.ToLower();

   if (!loadedModels.ContainsKey(url))
   {
    return null;
   }

   return loadedModels[url];
  }
  
  public static GameObject LoadModelFromFile(string url, string path)
  {
				// A cached URL returns its model without reading the path.
				url = url.ToLower();

				if (loadedModels.ContainsKey(url))
				{
					return loadedModels[url];
				}

   try
			{
				AssetBundle bundle = AssetBundle.LoadFromFile(path);
				UnityEngine.Object[] assets = bundle.LoadAllAssets();

				if (assets.Length != 1)
				{
					bundle.Unload(true);
					return null;
				}

				GameObject model = (GameObject)assets[0];
				loadedModels.Add(url, model);
				return model;
			}
			catch (Exception e)
			{
				log.Error(e, "Failed load custom model asset file path:" + path + " url:" + url);
				return null;
			}
  }
 }//ARCustomModelLoader
}
