// Stand-in for Unity's engine: Application (the player's settings; the streaming assets are the host's asset root).
namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static string streamingAssetsPath { get { return EngineHost.AssetRoot; } }
	}
}
