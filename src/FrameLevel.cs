/*
 * Moves every UIPanel under a GameObject by two offsets added to their recorded depths. Init
 * captures each panel's depth once. Setting frameStrata or frameLevel rewrites every depth as
 * saved depth plus strata plus level; for example, saved 3, strata 100 and level 5 give 108.
 * Instances come from a static pool through GetStrata and go back through PutStrata, which clears
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// FrameStrata扩展
/// </summary>
public static class FrameStrataExtensions
{
    public static UIPanel[] EmptyPanel = new UIPanel[0];
    public static int[] EmptyInt = new int[0];
}

public class FrameStrataInt
{
    int mFrameStrata;
    int mFrameLevel;

    /// <summary>
    /// Parallel arrays: SavedFrameLevel[i] is arrayPanel[i]'s depth at Init.
    /// </summary>
    UIPanel[] arrayPanel = FrameStrataExtensions.EmptyPanel;
    int[] SavedFrameLevel = FrameStrataExtensions.EmptyInt;

    /// <summary>
    /// The pool is used last-in-first-out.
    /// </summary>
    static List<FrameStrataInt> cachedItems = new List<FrameStrataInt>(200);   //池

    public static FrameStrataInt GetStrata()
    {
        FrameStrataInt item;
        int count = cachedItems.Count;
        if (count > 0)
        {
            int last = count - 1;
            item = cachedItems[last];
            cachedItems.RemoveAt(last);
            return item;
        }

        item = new FrameStrataInt();
        return item;
    }

    public static void PutStrata(FrameStrataInt p)
    {
        p.Clear();
        FrameStrataInt.cachedItems.Add(p);
    }

    void Clear()
    {
        arrayPanel = FrameStrataExtensions.EmptyPanel;
        SavedFrameLevel = FrameStrataExtensions.EmptyInt;
        mFrameStrata = 0;
        mFrameLevel = 0;
    }

    /// <summary>
    /// Includes inactive children; call once after GetStrata and before setting offsets.
    /// </summary>
    public void Init(GameObject go)
    {
        arrayPanel = go.GetComponentsInChildren<UIPanel>(true);
        int count = arrayPanel.Length;
        SavedFrameLevel = new int[count];
        for (int i = 0; i < count; ++i)
            SavedFrameLevel[i] = arrayPanel[i].depth;
    }

    void Transition()
    {
        int val = mFrameStrata;
        for (int i = 0, count = arrayPanel.Length; i < count; ++i)
        {
            int level = SavedFrameLevel[i];
            arrayPanel[i].depth = level + val + mFrameLevel;
        }
    }

    public int frameStrata
    {
        get
        {
            return mFrameStrata;
        }
        set
        {
            // Unchanged values skip the rewrite. A fresh instance is at 0, so setting 0 leaves the
            // depths as saved.
            if (value == mFrameStrata)
                return;
            mFrameStrata = value;
            Transition();
        }
    }

    public int frameLevel
    {
        get
        {
            return mFrameLevel;
        }
        set
        {
            if (value == mFrameLevel)
                return;

            mFrameLevel = value;
            Transition();
        }
    }
}
