public static class AssetPoolManager
{
	public static AssetPool_Texture mTexturesPool = new AssetPool_Texture();

	/// <summary>
	/// Forgets the shared assets (a scene change).
	/// </summary>
	public static void Clear()
	{
		mTexturesPool.Clear();
	}
}
