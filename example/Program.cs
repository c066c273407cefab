// The host's part: stands in for the Unity player. It sets the asset root, creates the object
// that holds GameApp and runs frames until the first scene has loaded, and a few frames more.
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string root = Path.GetFullPath(args.Length > 0 ? args[0] : "assets");
		if (!Directory.Exists(root))
		{
			Console.Error.WriteLine("no asset root at " + root);
			return 1;
		}
		EngineHost.AssetRoot = root;
		new GameObject("GameApp").AddComponent<GameApp>();

		bool loading = false;
		int after = -1;
		for (int frame = 0; frame < 3600 && after != 0; ++frame)
		{
			EngineHost.RunFrame(1f / 60f);
			if (SceneLoad.IsLoading)
				loading = true;
			else if (loading && after < 0)
				after = 30;
			if (after > 0)
				--after;
		}
		Console.WriteLine(after == 0 ? "scene loaded: " + SceneDataTool.mNameId : "scene did not load");
		return after == 0 ? 0 : 1;
	}
}
