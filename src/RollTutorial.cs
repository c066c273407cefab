using System.Collections.Generic;
using UnityEngine;
using Waste;

/// <summary>
/// A level's tutorial: the moves rollfun/<package>/tuto-<level>.json lists (RollData.History records), to be
/// made one after another; other moves are refused while it is on (force lets any move through).
/// </summary>
public class RollTutorial : MonoBehaviour
{
	internal static List<RollData.History> mHistory;
	internal static int mStep;
	internal static bool force;

	internal RollBoard mBoard;

	public static bool IsOnTutorial
	{
		get { return mHistory != null; }
	}

	public static List<RollData.History> GetLevelTutos(string package, int index)
	{
		string text = AssetBundleManager.ABLoadText("rollfun/" + package + "/tuto-" + index.X_IntToString(), ".json");
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		return new List<RollData.History>(JsonHelper.GetJsonArray<RollData.History>(text));
	}

	public static bool IsCorrectMoveLikeTuto(RollData.History his)
	{
		if (force)
		{
			return true;
		}
		if (mHistory == null || mStep >= mHistory.Count)
		{
			return false;
		}
		return mHistory[mStep].ToString() == his.ToString();
	}

	public void InitTuto(string package, int index, bool free)
	{
		ResetTuto();
		if (mBoard == null)
		{
			return;
		}
		mHistory = GetLevelTutos(package, index);
		if (mHistory == null)
		{
			return;
		}
		force = free;
		RollToyBar.instance.SetTuto(mBoard);
	}

	public void ResetTuto()
	{
		mHistory = null;
		mStep = 0;
		force = false;
	}

	// a move undone: its step is to be made again, and the bar deals the roads still to place
	public void StepBack()
	{
		if (mStep > 0)
		{
			mStep--;
		}
		RollToyBar.instance.SetTuto(mBoard);
	}

	// hisStr: "x,y,x2,y2" for a drag, "x,y" for a rotation or a placed road
	public void DetectMove(string hisStr)
	{
		if (mStep >= mHistory.Count)
		{
			return;
		}
		var his = mHistory[mStep];
		string move = his.dir == "DRAGDROP" ? string.Format("{0},{1},{2},{3}", his.sx, his.sy, his.ex, his.ey) : string.Format("{0},{1}", his.ex, his.ey);
		if (hisStr != move)
		{
			return;
		}
		mStep++;
	}
}
