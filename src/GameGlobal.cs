using System;
using System.Collections.Generic;

/// <summary>
/// Game-wide state kept across scenes: the GM flags, one a line in gm/flags.txt, read again as each scene begins.
/// </summary>
public static class GameGlobal
{
	static HashSet<string> mGmFlags = new HashSet<string>();

	public static bool IsGmGlobalFlag(string flag)
	{
		return mGmFlags.Contains(flag);
	}

	public static void OnBeginScene()
	{
		mGmFlags.Clear();
		string text = Waste.AssetBundleManager.ABLoadText("gm/flags", ".txt");
		if (text != null)
		{
			mGmFlags.UnionWith(text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
