using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Does the posted loads and unloads, each on a frame after the one it was posted in: one load a frame,
/// every pending one while the second worker is on (scene loading).
/// </summary>
public class AssetBundleWorker : MonoBehaviour
{
	public static AssetBundleWorker mInstance;

	static bool mWork2;

	public List<Request> activeRequests = new List<Request>();

	internal int mFrame;

	internal int mUnloadFrame = -1;

	public static void EnableWork2(bool enable)
	{
		mWork2 = enable;
	}

	internal static AssetBundleWorker Instance()
	{
		if (mInstance == null)
		{
			mInstance = new GameObject("AssetBundleWorker").AddComponent<AssetBundleWorker>();
		}
		return mInstance;
	}

	internal void Post(Request req)
	{
		req.mFrame = mFrame;
		activeRequests.Add(req);
	}

	void Update()
	{
		int n = 0;
		while (n < activeRequests.Count && activeRequests[n].mFrame < mFrame && (mWork2 || n == 0))
		{
			activeRequests[n++].Complete();
		}
		activeRequests.RemoveRange(0, n);
		if (mUnloadFrame >= 0 && mUnloadFrame < mFrame)
		{
			Waste.AssetBundleManager.assetBundlesLoaded.Clear();
			mUnloadFrame = -1;
		}
	}

	void LateUpdate()
	{
		mFrame++;
	}
}
