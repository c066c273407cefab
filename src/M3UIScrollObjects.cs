/*
 * Lays out a one-column list of variable-height children inside an M3UIScrollView and moves the
 * whole list while it is dragged. Init records this transform's start position and hooks the
 * scroll view's drag events, so each delta shifts this transform and then fires the optional
 * within-bounds hook. The children property caches the filtered, optionally name-sorted list in a
 * pooled SharedList; RestrainScroll and RepositionNow clear that cache first.
 * RepositionVariableSize stacks the children by measured height and padding.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// 무한 스크롤은 아니지만 스크롤뷰 내부에 오브젝트가 
/// 가변길이로 insertion this sorting list 
/// </summary>
public class M3UIScrollObjects : MonoBehaviour
{
    public bool hideInactive = true;
    /// <summary>
    /// Cached child list taken from a shared pool, filled lazily by children and returned to the
    /// pool in OnDestroy.
    /// </summary>
    internal SharedList<Transform> mChildren = SharedList<Transform>.GetList();
    /// <summary>
    /// When true, the cached list is ordered by name through SortByName.
    /// </summary>
    public bool sorted = false;
    public Direction direction;
    /// <summary>
    /// Gap unit passed as spacing to RepositionVariableSize.
    /// </summary>
    public int padding = 0;

    [HideInInspector]
    internal Vector3 mBasedOnPos = Vector3.zero;
    internal M3UIScrollView mScroll;

    /// <summary>
    /// Optional hooks: raised after each drag step, at drag start when children exist, and at drag
    /// end.
    /// </summary>
    internal OnDragWithinBounds onDragWithinBounds;
    internal OnDragWhenFinished onDragWhenFinished;
    internal OnDragWhenStarted onDragWhenStarted;
    internal OnDragAfterRecycle onDragAfterRecycle;
    private Transform mHideWithIn = null;
    private Transform mTrans;

    public static int SortByName(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name);
	}

	public SharedList<Transform> children
	{
		get
		{
			// Rebuilt only when the cache is empty, so a filled list is returned unchanged even if
			// the children changed. HideWithIn children are always left out, and inactive ones too
			// while hideInactive is set.
			if (mChildren.Count == 0)
			{
				Transform myTr = gameObject.X_GetComponent<Transform>();
				
				for (int i = 0; i < myTr.childCount; ++i)
				{
					Transform t = myTr.GetChild(i);
                    if (t.tag == "HideWithIn")
                        continue;

                    bool active = NGUITools.GetActive(t.gameObject);
                    if (t && t.gameObject)
					{
						if (!hideInactive || active)
							mChildren.Add(t);
					}
				}
				
				if (sorted)
					mChildren.Sort((SortByName));
			}
			return mChildren;
		}
	}

    /// <summary>
    /// Hands the child list back to the pool, so children and RestrainScroll cannot be used
    /// afterwards, then drops the hooks and Lua functions.
    /// </summary>
    void OnDestroy()
    {
        SharedList<Transform>.PutList(mChildren);
        mChildren = null;

        onDragWithinBounds = null;
        onDragWhenFinished = null;
        onDragWhenStarted = null;
        onDragAfterRecycle = null;

        ClearScriptFunc();
    }

    public void Init()
    {
		// Caches the transform that the drag handlers move and its start position. It then takes
		// over the scroll view's drag-start, drag and drag-finished callbacks; dragging before
		// this runs has no transform to move.
		mTrans = gameObject.X_GetComponent<Transform>();
        mBasedOnPos = mTrans.localPosition;

        mScroll = NGUITools.FindInParents<M3UIScrollView>(gameObject);
        if (mScroll != null)
        {
			mScroll.ForcePreAwake();
			mScroll.onDragScroll = OnDragScroll;
            mScroll.onDragStarted = OnDragStarted;
            mScroll.onDragFinished = OnDragFinished;
        }
    }

    /// <summary>
    /// With children present, raises the start hook, then makes the scroll view recompute its
    /// bounds and pull the content back inside them.
    /// </summary>
    private void OnDragStarted()
    {

        SharedList<Transform> childList = children;
        if (childList.Count > 0)
        {
            if (onDragWhenStarted != null)
                onDragWhenStarted();

            mScroll.mCalculatedBounds = false;
            mScroll.RestrictWithinBounds(true);
        }
    }

    private void OnDragFinished()
    {
        if (onDragWhenFinished != null)
            onDragWhenFinished();
    }

    private void OnDragScroll(Vector3 delta)
    {
        mTrans.localPosition += delta;

        if (onDragWithinBounds != null)
            onDragWithinBounds();
    }

    ///<summary>
    ///list position reset
    /// </summary>
    public void ResetPosition(bool inst)
    {
        // Returns to the start position; the scroll view re-clamps only when inst is set.
        mTrans.localPosition = mBasedOnPos;
        if (inst && mScroll != null)
        {
            mScroll.RestrictWithinBounds(true);
        }
    }

    public enum Direction
    {
        Down,
        Up,
    }

	///<summary>
	/// UI List will be moved on sent index
	/// </summary>
	public void RestrainScroll(int index)
    {
        // Rebuilds the list, then places this transform so that child `index` lands on the start
        // position. index counts in the filtered, possibly sorted list, not in raw child order.
        mChildren.Clear();
        SharedList<Transform> childList = children;
        if (childList.Count > 0)
        {
            Vector3 t1pos = childList[index].localPosition;
            mTrans.localPosition = mBasedOnPos - t1pos;

            if (mScroll != null)
                mScroll.RestrictWithinBounds(true);
        }
    }

    ///<summary>
    ///momentum gap setup
    /// </summary>
    public void SetDragSvGap(float svGapVal)
    {
        mScroll.momentumAmount = svGapVal;
    }

    ///<summary>
    ///list reposition for recycle
    /// </summary>
    public void RepositionNow()
    {
        mChildren.Clear();
        SharedList<Transform> childList = children;

        if (childList.Count > 0)
            RepositionVariableSize(childList, padding, direction);
    }

    ///<summary>
    ///arrange list with spacing 
    /// </summary>
    public static void RepositionVariableSize(SharedList<Transform>  children, int spacing, Direction direction)
	{
        // Stacks children in one column. The first keeps its y rounded up; each next one goes
        // below (Down) or above (Up) by all earlier heights, each plus 2*spacing, then a further
        // spacing down. Example, Down, spacing 10, first at y 0, heights 100 and 50: 0, -130,
        // -200; with Up: 0, 110, 180.
        float yOffset = 0;
        int nFirstPos = 0;

		// Fixed at one column, so row resets and col advances on every child, and col equals the
		// child's index.
		int columns = 1;
        int rows = columns > 0 ? children.Count / columns + 1 : 1;
        int mFillerSize = columns > 0 ? columns : children.Count;
        Bounds[] mBoundsArr = new Bounds[mFillerSize];

		SharedList<Bounds> bounds = SharedList<Bounds>.GetList();
		SharedList<int>	borderArr = SharedList<int>.GetList();

        if (children.Count > 0)
        {
            Transform child = children[0].transform;
            nFirstPos = Mathf.CeilToInt(child.localPosition.y);
            // Bounds are scaled by the child's localScale so that heights match what is shown.
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
            Vector3 scale = child.localScale;
            b.min = Vector3.Scale(b.min, scale);
            b.max = Vector3.Scale(b.max, scale);
            // The first child gets no extra offset; every later one gets spacing.
            borderArr.Add(0);
            bounds.Add(b);
            mBoundsArr[0].Encapsulate(b);
        }

        int row = 0;
		int col = 0;
		// Reposition all widgets
		for (int i = 1, imax = children.Count; i < imax; ++i)
		{
			Transform child = children[i].transform;
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
            Vector3 scale = child.localScale;
            b.min = Vector3.Scale(b.min, scale);
            b.max = Vector3.Scale(b.max, scale);
            bounds.Add(b);
			mBoundsArr[0].Encapsulate(b);
			borderArr.Add(spacing);
		}

		row = 0;
		col = 0;
		for (int i = 0, imax = children.Count; i < imax; ++i)
        {
            Transform child = children[i].transform;
            // The current child's height, read before col advances, is what pushes the next child
            // along.
            Bounds b1 = bounds[col];
            Bounds br1 = mBoundsArr[row];
            Vector3 localPos = child.localPosition;
            if (direction == Direction.Down)
                localPos.y = -yOffset + nFirstPos - borderArr[i];
            else
                localPos.y = yOffset + nFirstPos - borderArr[i];
            child.localPosition = localPos;
            if (++row >= columns && columns > 0)
            {
                row = 0;
                ++col;
                yOffset = yOffset + Mathf.CeilToInt(b1.size.y) + spacing * 2;
            }
        }
        
        SharedList<Bounds>.PutList(bounds);
        SharedList<int>.PutList(borderArr);
    }

    #region LuaMethod
    /// <summary>
    /// Lua functions stored by key; SetScriptFunc disposes the previous function for a key, and
    /// OnDestroy disposes all of them.
    /// </summary>
    private Dictionary<string, LuaFunction> callbackFunc = new Dictionary<string, LuaFunction>(5);

    public void SetScriptFunc(string k, LuaFunction func)
    {
        LuaFunction ff = null;
        if (callbackFunc.TryGetValue(k, out ff))
        {
            if (ff != null)
            {
                ff.Dispose();
                ff = null;
            }
            callbackFunc[k] = func;
        }
        else
        {
            callbackFunc.Add(k, func);
        }
    }

    private void ClearScriptFunc()
    {
        Dictionary<string, LuaFunction>.Enumerator f = callbackFunc.GetEnumerator();
        while (f.MoveNext())
        {
            LuaFunction func = f.Current.Value;
            if (func != null)
            {
                func.Dispose();
                func = null;
            }
        }
        callbackFunc.Clear();
    }
    #endregion

    internal delegate void OnDragWithinBounds();
    internal delegate void OnDragWhenFinished();
    internal delegate void OnDragWhenStarted();
    internal delegate void OnDragAfterRecycle();
}
