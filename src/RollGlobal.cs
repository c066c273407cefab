/*
 * Reads level data as JSON text under rollfun/<package>/. GetBlockInfo parses one level and
 * records its package. GetReachPathCustom then uses that package to pick the level's entry from
 * paths.json, so it reads "basic" until GetBlockInfo has been called.
 */
using UnityEngine;
using Waste;

/// <summary>
/// The level packages: rollfun/<package>/<level>.json holds a level's RollBlockInfo,
/// rollfun/<package>/paths.json the PathXY solutions of its levels.
/// </summary>
public static class RollGlobal
{
	internal static string mPackageName = "basic";

	public static RollBlockInfo GetBlockInfo(string packageName, int levelIndex)
	{
		mPackageName = packageName;
		string text = AssetBundleManager.ABLoadText("rollfun/" + packageName + "/" + levelIndex.X_IntToString(), ".json");
		if (string.IsNullOrEmpty(text))
		{
			FWDebugUtil.LogError("RollGlobal : no level {0} in package {1}", levelIndex, packageName);
			return null;
		}
		return JsonUtility.FromJson<RollBlockInfo>(text);
	}

	public static RollData.PathXY GetReachPathCustom(int levelIndex)
	{
		string text = AssetBundleManager.ABLoadText("rollfun/" + mPackageName + "/paths", ".json");
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		var paths = RollData.PathXY.Deserialize(text);
		for (int i = 0; i < paths.Length; i++)
		{
			if (paths[i].level == levelIndex)
			{
				return paths[i];
			}
		}
		return null;
	}

	public static int GuessSize(RollBlockInfo info)
	{
		if (info.mCellSize > 0)
		{
			return info.mCellSize;
		}
		// With no cell size given, this takes the side of a square board from the block count: 49
		// blocks give 7, and 50 also round to 7.
		return Mathf.RoundToInt(Mathf.Sqrt(info.mBlocks.Length));
	}
}
