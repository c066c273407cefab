using System;
using UnityEngine;

/// <summary>
/// An asset load done by the AssetBundleWorker on a later frame.
/// </summary>
public class Request
{
	string mUri;

	Func<string, UnityEngine.Object> mLoader;

	UnityEngine.Object mAsset;

	bool mDone;

	internal int mFrame;

	internal Request(string uri, Func<string, UnityEngine.Object> loader)
	{
		mUri = uri;
		mLoader = loader;
	}

	public UnityEngine.Object asset
	{
		get { return mAsset; }
	}

	public bool isDone
	{
		get { return mDone; }
	}

	internal void Complete()
	{
		if (!mDone)
		{
			mAsset = mLoader(mUri);
			mDone = true;
		}
	}

	/// <summary>
	/// Drops the asset; a pending load is cancelled.
	/// </summary>
	public void Release()
	{
		if (!mDone && AssetBundleWorker.mInstance != null)
		{
			AssetBundleWorker.mInstance.activeRequests.Remove(this);
		}
		mDone = true;
		mAsset = null;
	}
}
