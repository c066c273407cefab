/*
 * Lays out a page of level items in a grid and lets Lua drive it. Lua first sets the row count,
 * column count and spacing through SetPackageRow, then calls ReSet, which spawns any missing items
 * from the prefab, positions and shows the first rows×columns of them and hides the rest.
 * GetLevelItem hands one item back to Lua by index, and GreenRecycle releases every item and
 * empties the list, so the next ReSet spawns fresh ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;

public class RollPackagePage : MonoBehaviour
{
    internal int mRowNum;
    internal int mColNum;
    internal List<GameObject> mLevels = new List<GameObject>();
    internal Vector2 mSpace = new Vector2();

    internal static string mPrefabUri = "addons/rollfun/RollLevelItem";
    static string TypeOfPackagePage = "RollPackagePage";
    void ReSet()
    {
        // The item list only grows here; surplus items are kept and hidden below instead of being
        // destroyed.
        var levelCount = mRowNum * mColNum;
        if (mLevels.Count < levelCount)
        {
            var newCount = levelCount - mLevels.Count;

            for (int i = 0; i < newCount; i++)
            {
                GameObject go = gameObject.SpawnGameObject(mPrefabUri);
                mLevels.Add(go);
            }
        }

        Vector2 start = Vector2.zero;
        // Centres the columns around zero: with 3 columns and x spacing 100, start.x is 100 and
        // the columns sit at -100, 0 and 100.
        start.x = (mColNum - 1) * mSpace.x * 0.5f;
        // Uses a fixed 3 rather than the row count, so rows start at 1.5 spacings above zero; with
        // y spacing 50 the rows sit at 75, 25, -25, -75 whatever mRowNum is.
        start.y = 3 * mSpace.y * 0.5f;

        for (int i = 0; i < mRowNum; i++)
        {
            for (int j = 0; j < mColNum; j++)
            {
                // Items are stored row by row, so row i, column j is entry i × columns + j.
                GameObject go = mLevels[i * mColNum + j];

                float x = j * mSpace.x - start.x;
                float y = i * -mSpace.y + start.y;
                Vector3 pos = new Vector3(x, y, 0f);
                go.transform.localPosition = pos;

                go.SetActive(true);
            }
        }

        for (int i = levelCount; i < mLevels.Count; i++)
        {
            GameObject go = mLevels[i];
            go.SetActive(false);
        }
    }

    public GameObject this[int index]
    {
        get
        {
            // Returns null when nothing has been laid out or the index is past the end of the
            // list.
            if (mLevels.Count == 0)
            {
                return null;
            }
            if (index >= mLevels.Count)
            {
                return null;
            }
            return mLevels[index];
        }
    }


    public void GreenRecycle()
    {
        for (int i = 0; i < mLevels.Count; i++)
        {
            GameObject go = mLevels[i];
            go.GreenRecycle();
        }
        mLevels.Clear();
    }



    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int setPackageRow(IntPtr L)
    {
        RollPackagePage pkg = LuaRgsHelper.Get<RollPackagePage>(1);
        if (pkg != null)
        {
            // Arguments are read from Lua stack slots 1–5: the page, rows, columns, x spacing and
            // y spacing.
            pkg.mRowNum = LuaRgsHelper.Get<int>(2);
            pkg.mColNum = LuaRgsHelper.Get<int>(3);
            pkg.mSpace.x = LuaRgsHelper.Get<float>(4);
            pkg.mSpace.y = LuaRgsHelper.Get<float>(5);
        }
        return 0;
    }


    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int getLevelItem(IntPtr L)
    {
        RollPackagePage pkg = LuaRgsHelper.Get<RollPackagePage>(1);
        if (pkg != null)
        {
            int ind = LuaRgsHelper.Get<int>(2);
            // Pushes the item, which may be null, and reports one return value to Lua.
            LuaRgsHelper.Put(pkg[ind]);
            return 1;
        }
        // With no page nothing is pushed, so Lua receives no values.
        return 0;
    }


    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int reset(IntPtr L)
    {
        RollPackagePage pkg = LuaRgsHelper.Get<RollPackagePage>(1);
        if (pkg != null)
        {
            pkg.ReSet();
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int ClickGreenRecycle(IntPtr L)
    {
        RollPackagePage pkg = LuaRgsHelper.Get<RollPackagePage>(1);
        if (pkg != null)
        {
            pkg.GreenRecycle();
        }
        return 0;
    }
    public static void Register(IntPtr L)
    {
        // Binds the class to Lua under the name "RollPackagePage" with Component as its base.
        using (LuaRgsHelper.RgsObject obj = LuaRgsHelper.RgsClass<RollPackagePage, Component>(TypeOfPackagePage))
        {
            LuaRgsHelper.ClassType<RollPackagePage>();
            LuaRgsHelper.FunctionX("SetPackageRow", setPackageRow);
            LuaRgsHelper.FunctionX("GetLevelItem", getLevelItem);

            LuaRgsHelper.FunctionX("GreenRecycle", ClickGreenRecycle);
            LuaRgsHelper.FunctionX("ReSet", reset);
        }
    }
}
