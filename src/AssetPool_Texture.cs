/*
 * Loads textures by uri through Waste.AssetBundleManager, sharing one cache per uri.
 */
using UnityEngine;

public class AssetPool_Texture : AssetPool
{
	protected override Object LoadAsset(string uri)
	{
		return Waste.AssetBundleManager.Load<Texture>(uri);
	}

	protected override Request LoadAssetAsync(string uri)
	{
		return Waste.AssetBundleManager.LoadAsync<Texture>(uri);
	}

	public Cache Load(string uri)
	{
		Cache c = GetCache(uri);
		c.Load();
		return c;
	}

	/// <summary>
	/// The first call only posts the request; call again until state leaves None.
	/// </summary>
	public Cache LoadAsync(string uri)
	{
		Cache c = GetCache(uri);
		c.LoadAsync();
		return c;
	}
}
