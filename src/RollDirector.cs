/*
 * Keeps a single static list of History entries shared by all callers; InitHistory empties it,
 * AddHistory appends, and HistoryCount reports how many have been added.
 */
using RollData;
using System.Collections.Generic;
using UnityEngine;

public class RollDirector
{
    internal static List<History> mHistory;

    static RollDirector()
    {
        mHistory = new List<History>();
    }
    /// <summary>
    /// Inits the history.初始化历史记录
    /// </summary>
    public static void InitHistory()
    {
        mHistory.Clear();
    }

    /// <summary>
    /// 滑动数量
    /// </summary>
    public static int HistoryCount()
    {
        return mHistory.Count;
    }

    public static void AddHistory(History his)
    {
        mHistory.Add(his);
    }
}
