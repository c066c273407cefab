/// <summary>
/// Holds the platform name as writable shared state, starting as android.
/// </summary>
public static class AssetBundleUri
{
	public static string m_app_platform = "android";
}
