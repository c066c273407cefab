using System.Collections.Generic;
using System.IO;
using Waste.PkgTools;
using UnityEngine;

namespace Waste
{
	/// <summary>
	/// Assets read from the asset root (the engine's streaming assets path): plain files, and engine assets
	/// through Resources.Load, kept by uri until an unload.
	/// </summary>
	public static class AssetBundleManager
	{
		public static Dictionary<string, Object> assetBundlesLoaded = new Dictionary<string, Object>();

		/// <summary>
		/// While set, async loads finish at once; forceSyncCount counts them.
		/// </summary>
		public static bool forceSync;

		public static int forceSyncCount;

		public static string GxASSETS_XPQ3PATH
		{
			get { return Application.streamingAssetsPath; }
		}

		public static bool unloadUnusedAssetsPosted
		{
			get { return AssetBundleWorker.mInstance != null && AssetBundleWorker.mInstance.mUnloadFrame >= 0; }
		}

		public static string ABLoadText(string uri, string ext)
		{
			string path = Path.Combine(GxASSETS_XPQ3PATH, uri + ext);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public static RawData ABLoadRaw(string uri, string ext)
		{
			RawData raw = new RawData();
			raw.byteCount = -1;
			string path = Path.Combine(GxASSETS_XPQ3PATH, uri + ext);
			if (File.Exists(path))
			{
				raw.data = File.ReadAllBytes(path);
				raw.byteCount = raw.data.Length;
				raw.valid = true;
				PkgFunctions.mOpened++;
			}
			return raw;
		}

		public static T Load<T>(string uri) where T : Object
		{
			Object o;
			if (assetBundlesLoaded.TryGetValue(uri, out o) && o != null && o is T)
			{
				return (T)o;
			}
			T t = Resources.Load<T>(uri);
			if (t != null)
			{
				assetBundlesLoaded[uri] = t;
			}
			return t;
		}

		public static Request LoadAsyncBoost(string uri)
		{
			return LoadAsync<Object>(uri);
		}

		internal static Request LoadAsync<T>(string uri) where T : Object
		{
			Request req = new Request(uri, Load<T>);
			if (forceSync)
			{
				forceSyncCount++;
				req.Complete();
			}
			else
			{
				AssetBundleWorker.Instance().Post(req);
			}
			return req;
		}

		/// <summary>
		/// Posted: the worker drops the kept assets on a later frame.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
			AssetBundleWorker w = AssetBundleWorker.Instance();
			w.mUnloadFrame = w.mFrame;
		}

		/// <summary>
		/// Forgets the kept assets that were destroyed.
		/// </summary>
		public static void ValidateAssetInfos()
		{
			List<string> dead = new List<string>();
			foreach (KeyValuePair<string, Object> kv in assetBundlesLoaded)
			{
				if (kv.Value == null)
				{
					dead.Add(kv.Key);
				}
			}
			for (int i = 0; i < dead.Count; i++)
			{
				assetBundlesLoaded.Remove(dead[i]);
			}
		}
	}
}
