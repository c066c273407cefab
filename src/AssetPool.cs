using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assets shared per uri: one Cache for each, loaded at once or over frames.
/// </summary>
public abstract class AssetPool
{
	public enum CacheState
	{
		None = 0,
		Done = 1,
		Fail = 2,
	}

	public class Cache
	{
		AssetPool mPool;

		string mUri;

		Request mRequest;

		public Object asset;

		public CacheState state;

		internal Cache(AssetPool pool, string uri)
		{
			mPool = pool;
			mUri = uri;
		}

		public void Load()
		{
			if (state == CacheState.None)
			{
				if (mRequest != null)
				{
					mRequest.Release();
					mRequest = null;
				}
				SetAsset(mPool.LoadAsset(mUri));
			}
		}

		/// <summary>
		/// Posts the load, then, called again, takes its asset once it is done.
		/// </summary>
		public void LoadAsync()
		{
			if (state != CacheState.None)
			{
				return;
			}
			if (mRequest == null)
			{
				mRequest = mPool.LoadAssetAsync(mUri);
			}
			else if (mRequest.isDone)
			{
				Object o = mRequest.asset;
				mRequest.Release();
				mRequest = null;
				SetAsset(o);
			}
		}

		void SetAsset(Object o)
		{
			asset = o;
			state = o != null ? CacheState.Done : CacheState.Fail;
		}
	}

	Dictionary<string, Cache> mCaches = new Dictionary<string, Cache>();

	protected abstract Object LoadAsset(string uri);

	protected abstract Request LoadAssetAsync(string uri);

	/// <summary>
	/// A cache whose asset was destroyed is started again.
	/// </summary>
	protected Cache GetCache(string uri)
	{
		Cache c;
		if (!mCaches.TryGetValue(uri, out c) || (c.state == CacheState.Done && c.asset == null))
		{
			mCaches[uri] = c = new Cache(this, uri);
		}
		return c;
	}

	public void Clear()
	{
		mCaches.Clear();
	}
}
