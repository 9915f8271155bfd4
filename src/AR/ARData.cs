/*
 * Writes the route and object data as JSON and gzips it into bytes, and loads data back by
 * unzipping and parsing that JSON.
 */
using System;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.AR
{
 [Serializable]
 public class ARData
 {
  public ARRouteData Route;
  public ARObjectData[] Objects;

  public byte[] SaveToByteData()
  {
				return EncoderUtils.ToGzipBytes(fastJSON.JSON.ToJSON(this));
  }

		public static ARData LoadFromByteData(byte[] data)
		{
			return JsonUtility.FromJson<ARData>(EncoderUtils.UncompressGzipToString(data));
		}
 }
}
