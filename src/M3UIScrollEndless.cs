/*
 * Pages a long run of logical pages through a fixed pool of SURFACE_NUM surfaces cloned from
 * PrefabSurf and spaced `spacing` apart along one axis. The parent M3UIScrollView sends drag
 * deltas to OnDragScroll, which moves every child and adds the delta to mBasedOnDelta. MoveDrag
 * turns each whole `spacing` of that delta into recycling: surfaces move from one end of the ring
 * to the other, and their gid page numbers and positions are rewritten. pagedCar marks the ring
 * head. Init places surfaces using the offset ForceAwake reads from the panel, and SetCapacity
 * works on the slots Init creates. In centre-on-child mode recycling stops and OnMomentumFinished
 * snaps to the nearest surface.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// nGUI 의 Grid 를 Scrollview 를 적절히 블럭별로 분리하여 어느정도의 무한대 화면에서 페이징 처리가 이루어지도록 보강한 나름 야맹 솔류션
/// horizontal width  must be 'spacing'. Y much be 'the height of screen'
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class M3UIScrollEndless : MonoBehaviour
{
	/// <summary>
	/// Default z of mBasedOnTe, kept when Init finds no HideWithIn child.
	/// </summary>
	const int GRAB_Z_FREE = 6;
    /// <summary>
    /// Snap threshold for centre-on-child: a centred surface that drifts further than this from
    /// zero makes the search start at its neighbour. ForceAwake sets it to ceil(spacing / 8), so
    /// 210 gives 27.
    /// </summary>
    int mSegSurf = 70;
	
	bool mCenterOnChild = false;
	/// <summary>
	/// Slot index, not gid, of the last centred surface; -1 means no search has run yet.
	/// </summary>
	int mCenterOnLastIndex = -1;
    public int spacing = 210;
	/// <summary>
	/// Layout and scroll axis: Horizontal puts slot j at +spacing*j on x, Vertical at -spacing*j on
	/// y.
	/// </summary>
	public Side side;
	public GameObject PrefabSurf;
	/// <summary>
	/// Size of the surface pool; Init allocates mPagedSlots with this length.
	/// </summary>
	public int SURFACE_NUM;

	/// <summary>
	/// Ring of pooled surfaces: slots keep their array order while each slot's gid and position
	/// change as surfaces are recycled.
	/// </summary>
	ScrollSurface[] mPagedSlots = new ScrollSurface[0];
	/// <summary>
	/// Slot index of the ring head, the surface with the lowest gid; the slot before it,
	/// cyclically, holds the highest gid.
	/// </summary>
	public int pagedCar;
	
	/// <summary>
	/// Logical page count, 5 until SetCapacity replaces it; recycling runs only when it exceeds
	/// SURFACE_NUM.
	/// </summary>
	int PAGING_NUM = 5;
	int mArrangeCapacity = 0;
	
	Transform mTrans;
	[HideInInspector]
	internal Vector3 mBasedOnDelta = Vector3.zero;
	/// <summary>
	/// Start position of this transform. Drags move the children, not this transform, so adding a
	/// child's local position gives where that child sits in the parent's space.
	/// </summary>
	internal Vector3 mBasedOnPos = Vector3.zero;
    Transform mHideWithIn = null;
    /// <summary>
    /// Position a HideWithIn child returns to in ResetPosition; Init replaces it with that child's
    /// actual position.
    /// </summary>
    Vector3 mBasedOnTe = new Vector3(0f, 40f, GRAB_Z_FREE);
	/// <summary>
	/// Offset of the first surface along the axis: the horizontal clip softness, or the negated
	/// vertical softness so vertical surfaces start below zero.
	/// </summary>
	internal float mBaseSoftness = 2f;
	/// <summary>
	/// Receives the gid of the page reached by OnMomentumFinished or SetCenterOnIndex.
	/// </summary>
	internal OnDragPageID onDragingPage;

	M3UIScrollView mScroll = null;

	/// <summary>
	/// Caches the transform and start position and derives mSegSurf from spacing. When a parent
	/// M3UIScrollView exists, it prepares it, reads the softness offset for the current side and
	/// routes its drag deltas to OnDragScroll. side must be set before this runs.
	/// </summary>
	public void ForceAwake()
	{
		mTrans = gameObject.X_GetComponent<Transform>();
		mSegSurf = Mathf.CeilToInt(spacing * .125f);
        mBasedOnPos = mTrans.localPosition;
		mScroll = NGUITools.FindInParents<M3UIScrollView>(gameObject);
		if (mScroll != null)
		{
			mScroll.ForcePreAwake();
			
			Vector2 cs = mScroll.panel.clipSoftness;
			if (side == Side.Horizontal)
				mBaseSoftness = cs.x;
            else if (side == Side.Vertical)
				mBaseSoftness = cs.y * -1f;
			
			mScroll.onDragScroll = OnDragScroll;
		}
	}

	public int GapOnSurf { get { return mSegSurf; }  set { mSegSurf = value; } }
	/// <summary>
	/// Setting true hooks OnMomentumFinished to the scroll view's drag-finished event and makes
	/// MoveDrag skip recycling; setting false clears that event. It uses mScroll, which only
	/// ForceAwake assigns.
	/// </summary>
	public bool centerOnChild {
		get {
			return mCenterOnChild;
		}
		set {
			mCenterOnChild = value;
			if (mCenterOnChild)
			{
				mScroll.onDragFinished = OnMomentumFinished;
			}
			else
				mScroll.onDragFinished = null;
		}
	}

	///<summary>components and variables setup on Awake</summary>
	public void Init()
	{	
		// Remembers the first child tagged HideWithIn and its position. Then it clones SURFACE_NUM
		// surfaces, gives slot j gid j and places it spacing*j along the axis from mBaseSoftness,
		// leaving it hidden until SetCapacity shows it.
		mTrans = gameObject.X_GetComponent<Transform>();
		foreach (Transform item in mTrans)
		{
            if(item.tag == "HideWithIn")
            {
                mHideWithIn = item;
                mBasedOnTe = item.localPosition;
                break;
            }
        }

		mBasedOnPos = mTrans.localPosition;
		mPagedSlots = new ScrollSurface[SURFACE_NUM];

        for (int j = 0; j < SURFACE_NUM; j++)
        {
            GameObject surf = NGUITools.AddChild(gameObject, PrefabSurf);
            surf.name = "Scroll-" + j.X_IntToString();
            Transform item = surf.transform;
			float zPos = item.localPosition.z;
            // Example, vertical with softness 2 and spacing 210: slot 0 sits at y -2, slot 1 at y
            // -212, slot 2 at y -422; the prefab's own z is kept.
            item.localPosition = side == Side.Horizontal ? new Vector3(mBaseSoftness + spacing * j, 0f, zPos) : new Vector3(0f, mBaseSoftness -spacing * j, zPos);

            ScrollSurface scrollSurface = surf.X_GetComponent<ScrollSurface>();
            scrollSurface.gid = j;
            mPagedSlots[j] = scrollSurface;
            SetScrollSurface(scrollSurface, false);
        }
    }

	///<summary>called when resetting scroll position (Hide - Open)</summary>
	public void ResetPosition()
	{
		// Restores the Init layout: head at slot 0, slot j at spacing*j with gid j, no pending
		// drag, and the HideWithIn child at its stored position. Active states stay as SetCapacity
		// last left them.
		mBasedOnDelta = Vector3.zero;
		pagedCar = 0;
		
		for (int j = 0; j < SURFACE_NUM; j++)
		{
			GameObject surf = mPagedSlots[j].gameObject;	
			Transform item = surf.transform;
			float zPos = item.localPosition.z;
			item.localPosition = side == Side.Horizontal ? new Vector3(mBaseSoftness + spacing * j, 0f, zPos) : new Vector3(0f, mBaseSoftness -spacing * j, zPos);
			
			ScrollSurface scrollSurface = mPagedSlots[j];
			scrollSurface.gid = j;
		}

        if (mHideWithIn != null)
        {
            mHideWithIn.localPosition = mBasedOnTe;
        }
    }

	public int Capa { get { return mArrangeCapacity; } }
	/// <summary>
	/// add surface if getting over user count
	/// </summary>
	public void SetCapacity(int maxCount)
	{
		// Sets the page count. The first min(SURFACE_NUM, count) slots are reset and shown only
		// while their gid is below the count; the rest are hidden. Example after ResetPosition
		// with 5 surfaces and count 3: slots 0 to 2 are shown, 3 and 4 hidden.
		mArrangeCapacity = maxCount;
		
		// Init has to run first: before it mPagedSlots is empty, and reading slot 0 throws an
		// IndexOutOfRangeException rather than returning.
		ScrollSurface scrollSurface = mPagedSlots[0];
		if (scrollSurface == null)
			return;

		PAGING_NUM = mArrangeCapacity;

        int capacity = Mathf.Min(SURFACE_NUM, PAGING_NUM);
		int i = 0;
		for (; i < capacity; ++i)
		{
			ScrollSurface surf = mPagedSlots[i];
			surf.ResetItem();
			SetScrollSurface(surf, surf.gid < PAGING_NUM);
		}
		
		for (; i < SURFACE_NUM; ++i)
		{
			ScrollSurface surf = mPagedSlots[i];
            SetScrollSurface(surf, false);
        }

        // HideWithIn children are shown only when pages are fewer than surfaces, for example 3
        // pages with 5 surfaces.
        bool bHideInst = capacity < SURFACE_NUM;
        IEnumerator e = mTrans.GetEnumerator();
        while (e.MoveNext())
        {
            Transform item = (Transform)e.Current;
            if (item.tag == "HideWithIn")
            {
                NGUITools.SetActiveSelf(item.gameObject, bHideInst);
            }
        }
    }

	/// <summary>
	/// returns surface array.
	/// </summary>
	public ScrollSurface[] GetTab()
	{
	    // Returns the live array itself, so callers see later gid and position changes.
	    return mPagedSlots;
	}

    /// <summary>
    /// called when surface is dragged
    /// </summary>
    public void MoveDrag(Vector4 clipRange)
    {
		// Recycling runs only when pages outnumber surfaces and centring is off. clipRange is the
		// panel clip rectangle; the scroll methods use half its width (z) or height (w).
		if (centerOnChild)
			return;
		
        if (PAGING_NUM > SURFACE_NUM)
        {
            if (side == Side.Horizontal)
                HorizontalScroll(clipRange);
			else if (side == Side.Vertical)
				VerticalScroll(clipRange);
        }
    }
	
	public void OnDragScroll(Vector3 delta)
	{
		// Scrolls by moving every child of this transform, surfaces included, and records the
		// delta for MoveDrag. An inactive HideWithIn child is skipped, so it stays where it was.
		mBasedOnDelta += delta;
        IEnumerator it = mTrans.GetEnumerator();
        while (it.MoveNext())
        {
            Transform item = (Transform)it.Current;
            if (item.tag == "HideWithIn")
            {
                if(M5UITools.GetActive(item.gameObject) == false)
                    continue;
            }

            item.localPosition = item.localPosition + delta;
        }

    }

    public void SetDragScroll(float delta)
    {
        if (mScroll == null)
            return;
        mScroll.Scroll(delta);
    }

    /// <summary>
    /// Returns the transform and gid of the active surface whose floored |x| is smallest among the
    /// first min(PAGING_NUM, SURFACE_NUM) slots, and records its slot. The scan starts near the
    /// last centred slot and walks one way, treating slot order as screen order, as Init and
    /// ResetPosition lay them out.
    /// </summary>
    void HorizontalCenterOnChild(ref int PagedID, ref Transform closest)
    {
        int closestDistance = System.Int32.MaxValue;
        int slotNum = Mathf.Min(PAGING_NUM, SURFACE_NUM);
        int goDownOrUp = 0;
        int nowIndex = 0;
        if (mCenterOnLastIndex == -1)
        {
            nowIndex = 0;
        }
        else
        {
            Transform lastCenterSc = mPagedSlots[mCenterOnLastIndex].transform;
            goDownOrUp = Mathf.FloorToInt(lastCenterSc.localPosition.x);
            int posAbs = Mathf.FloorToInt(Mathf.Abs(lastCenterSc.localPosition.x));
            // Drift beyond mSegSurf: a positive x means the content moved right, so the search
            // starts at the previous slot; otherwise it starts at the next. Example with spacing
            // 210: x 40 > 27 from slot 3 starts at slot 2.
            if (posAbs > mSegSurf)
            {
                if (goDownOrUp > 0)
                {
                    nowIndex = Mathf.Max(0, mCenterOnLastIndex - 1);
                }
                else
                {
                    nowIndex = Mathf.Min(slotNum - 1, mCenterOnLastIndex + 1);
                }
            }
            else
            {
                nowIndex = mCenterOnLastIndex;
            }
        }

        // Positive drift scans toward slot 0. Zero or negative drift, including the first search,
        // scans upward. The strict comparison keeps the first slot found on ties.
        if (goDownOrUp > 0)
        {
            for (int i = nowIndex; i >= 0; --i)
            {
                Transform tr = mPagedSlots[i].transform;
                if (NGUITools.GetActive(tr.gameObject) == false)
                    continue;

                int absT = Mathf.FloorToInt(Mathf.Abs(tr.localPosition.x));
                if (closestDistance > absT)
                {
                    closest = tr;
                    closestDistance = absT;
                    PagedID = mPagedSlots[i].gid;
                    mCenterOnLastIndex = i;
                }
            }
        }
        else
        {
            for (int i = nowIndex; i < slotNum; ++i)
            {
                Transform tr = mPagedSlots[i].transform;
                if (NGUITools.GetActive(tr.gameObject) == false)
                    continue;

                int absT = Mathf.FloorToInt(Mathf.Abs(tr.localPosition.x));
                if (closestDistance > absT)
                {
                    closest = tr;
                    closestDistance = absT;
                    PagedID = mPagedSlots[i].gid;
                    mCenterOnLastIndex = i;
                }
            }
        }
    }

    /// <summary>
    /// Vertical counterpart with the directions mirrored, since surfaces stack downward: a positive
    /// y starts at the next slot and scans upward in index, and any other value starts at the
    /// previous slot and scans toward 0. The first search therefore checks only slot 0.
    /// </summary>
    void VerticalCenterOnChild(ref int PagedID, ref Transform closest)
    {
        int closestDistance = System.Int32.MaxValue;
        int slotNum = Mathf.Min(PAGING_NUM, SURFACE_NUM);
        int goDownOrUp = 0;
        int nowIndex = 0;
        if (mCenterOnLastIndex == -1)
        {
            nowIndex = 0;
        }
        else
        {
            Transform lastCenterSc = mPagedSlots[mCenterOnLastIndex].transform;
            goDownOrUp = Mathf.FloorToInt(lastCenterSc.localPosition.y);
            int posAbs = Mathf.FloorToInt(Mathf.Abs(lastCenterSc.localPosition.y));
            if (posAbs > mSegSurf)
            {
                if (goDownOrUp > 0)
                {
                    nowIndex = Mathf.Min(slotNum - 1, mCenterOnLastIndex + 1);
                }
                else
                {
                    nowIndex = Mathf.Max(0, mCenterOnLastIndex - 1);
                }
            }
            else
            {
                nowIndex = mCenterOnLastIndex;
            }
        }

        if (goDownOrUp > 0)
        {
            for (int i = nowIndex; i < slotNum; ++i)
            {
                Transform tr = mPagedSlots[i].transform;
                int absT = Mathf.FloorToInt(Mathf.Abs(tr.localPosition.y));
                if (closestDistance > absT)
                {
                    closest = tr;
                    closestDistance = absT;
                    PagedID = mPagedSlots[i].gid;
                    mCenterOnLastIndex = i;
                }
            }
        }
        else
        {
            for (int i = nowIndex; i >= 0; --i)
            {
                Transform tr = mPagedSlots[i].transform;
                if (NGUITools.GetActive(tr.gameObject) == false)
                    continue;
                
                int absT = Mathf.FloorToInt(Mathf.Abs(tr.localPosition.y));
                if (closestDistance > absT)
                {
                    closest = tr;
                    closestDistance = absT;
                    PagedID = mPagedSlots[i].gid;
                    mCenterOnLastIndex = i;
                }
            }
        }
    }

    /// <summary>
    /// center surface to closest scroll pos.
    /// </summary>
    public void OnMomentumFinished()
    {
        // Finds the nearest surface and stops the scroll view's momentum. It then springs the
        // view, with strength 13, toward the negated surface position scaled component-wise by
        // mScroll.scale, and reports the surface's gid. If no surface is found, nothing moves and
        // no page is reported.
        Transform closest = null;
        int nPagedID = -1;
        if (side == Side.Horizontal)
            HorizontalCenterOnChild(ref nPagedID, ref closest);
        else if (side == Side.Vertical)
            VerticalCenterOnChild(ref nPagedID, ref closest);

        if (closest != null)
        {
            Vector3 targetPos = Vector3.zero - closest.localPosition;
            targetPos.Scale(mScroll.scale);
            mScroll.currentMomentum = Vector3.zero;
            SpringScroll.Begin(mScroll.gameObject, targetPos, 13f, (int)mScroll.side);
            if (onDragingPage != null)
                onDragingPage(nPagedID);
        }
    }

    Vector3 BasedToPos(Transform t1)
    {
		return mBasedOnPos + t1.localPosition;
    }

    /// <summary>
    /// Each full `spacing` of mBasedOnDelta.x becomes one recycle step, and the remainder is kept.
    /// Example with spacing 210: a delta of -450 gives aLimit -2 and leaves -30; a delta of 150
    /// gives no step yet.
    /// </summary>
    void HorizontalScroll(Vector4 clipRange)
    {
        //	the max amount of surface can be moved station to station 
        int aLimit = 0;
        //	velocity that one surface is moving
        float fVeloc = spacing * 1f;
        if (Mathf.Abs(mBasedOnDelta.x) > fVeloc)
        {
            aLimit = (int)(mBasedOnDelta.x / fVeloc);
            mBasedOnDelta.x -= aLimit * fVeloc;
        }

        int capacity = PAGING_NUM;	//	maximum page count
        int SurfaceNUM = SURFACE_NUM;	//	real page count

        if (SurfaceNUM < 1)
            return;

        Vector3 moveAmount = new Vector3(spacing, 0f, 0f);
        // The ring slot just before the head, which holds the highest gid; with 5 slots and head 0
        // this is 4.
        int upInd = (SurfaceNUM + pagedCar - 1) % SurfaceNUM;
        float halfSurf = clipRange.z * .5f;
        float posLimit = 2f * spacing;

        ScrollSurface topSurf;
        ScrollSurface botSurf;
        // Content moving left, toward later pages. Head surfaces are moved past the tail, each
        // with gid+1 and placed spacing to the right, when the head lies more than two spacings
        // plus half the clip width left of zero and the tail gid leaves room. Otherwise the
        // pending delta is dropped.
        if (aLimit < 0)
        {
            int absS = Mathf.Abs(aLimit);
            int index = pagedCar;
            topSurf = mPagedSlots[pagedCar];
            botSurf = mPagedSlots[upInd];
            Vector3 offset = BasedToPos(topSurf.transform);
            if (botSurf.gid < capacity + 1 && offset.x + halfSurf < -posLimit)
            {
                // Caps the moves by the pages left after the tail. Example: capacity 10 and tail
                // gid 8 allow at most 3 moves; surfaces that get gid 10 or more are hidden.
                int dgidDif = capacity - botSurf.gid + 1;
                if (dgidDif < absS)
                {
                    absS = dgidDif;
                }

                topSurf = mPagedSlots[upInd];
                for (int i = 0; i < absS; ++i)
                {
                    index = (SurfaceNUM + pagedCar + i) % SurfaceNUM;
                    ScrollSurface surf = mPagedSlots[index];
                    surf.gid = topSurf.gid + 1;
                    surf.transform.localPosition = topSurf.transform.localPosition + moveAmount;
                    topSurf = surf;
                    SetScrollSurface(surf, surf.gid < PAGING_NUM);
                }
                // The head advances to the slot after the last one moved.
                pagedCar = (SurfaceNUM + index + 1) % SurfaceNUM;
            }
            else
            {
                mBasedOnDelta = Vector3.zero;
            }
        }
        else if (aLimit > 0)
        {
            int absS = Mathf.Abs(aLimit);
            int index = upInd;
            topSurf = mPagedSlots[upInd];
            botSurf = mPagedSlots[pagedCar];
            Vector3 offset = BasedToPos(topSurf.transform);
            if (botSurf.gid > 0 && offset.x - halfSurf > posLimit)
            {
                if (botSurf.gid < absS)
                {
                    absS = botSurf.gid;
                }

                topSurf = mPagedSlots[pagedCar];
                for (int i = 0; i < absS; ++i)
                {
                    index = (SurfaceNUM + upInd - i) % SurfaceNUM;
                    ScrollSurface surf = mPagedSlots[index];
                    surf.gid = topSurf.gid - 1;
                    surf.transform.localPosition = topSurf.transform.localPosition - moveAmount;
                    topSurf = surf;
					SetScrollSurface(surf, surf.gid >= 0);
				}
                // The last slot moved becomes the new head.
                pagedCar = index;
            }
            else
            {
                mBasedOnDelta = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Same scheme on y with the signs mirrored, because surfaces stack downward. A negative delta
    /// brings earlier pages above the head, and a positive delta moves head surfaces below the tail
    /// as later pages.
    /// </summary>
    void VerticalScroll(Vector4 clipRange)
    {
        //	the max amount of surface can be moved station to station 
        int aLimit = 0;
        //	velocity that one surface is moving
        float fVeloc = spacing * 1f;
        if (Mathf.Abs(mBasedOnDelta.y) > fVeloc)
        {
            aLimit = (int)(mBasedOnDelta.y / fVeloc);
            mBasedOnDelta.y -= aLimit * fVeloc;
        }

		int capacity = PAGING_NUM;	//	maximum page count
		int SurfaceNUM = SURFACE_NUM;	//	real page count
		
		if (SurfaceNUM < 1) 
			return;
		
		Vector3 moveAmount = new Vector3(0f, spacing, 0f );
		int upInd = (SurfaceNUM + pagedCar - 1) % SurfaceNUM;
		float halfSurf = clipRange.w * .5f;
		float posLimit = 2f * spacing;

        ScrollSurface topSurf;
        ScrollSurface botSurf;
        if (aLimit < 0)
        {
            int absS = Mathf.Abs(aLimit);
            int index = upInd;
            topSurf = mPagedSlots[upInd];
            botSurf = mPagedSlots[pagedCar];
            Vector3 offset = BasedToPos(topSurf.transform);
            if (botSurf.gid > 0 && offset.y + halfSurf < -posLimit)
            {
                if (botSurf.gid < absS)
                {
                    absS = botSurf.gid;
                }

                topSurf = mPagedSlots[pagedCar];
                for (int i = 0; i < absS; ++i)
                {
                    index = (SurfaceNUM + upInd - i) % SurfaceNUM;
                    ScrollSurface surf = mPagedSlots[index];
                    surf.gid = topSurf.gid - 1;
                    surf.transform.localPosition = topSurf.transform.localPosition + moveAmount;
                    topSurf = surf;
                    SetScrollSurface(surf, surf.gid >= 0);
                }
                pagedCar = index;
            }
            else
            {
                mBasedOnDelta = Vector3.zero;
            }
        }
        else if (aLimit > 0)
        {
            int absS = Mathf.Abs(aLimit);
            int index = pagedCar;
            topSurf = mPagedSlots[pagedCar];
            botSurf = mPagedSlots[upInd];
            Vector3 offset = BasedToPos(topSurf.transform);
            if (botSurf.gid < capacity + 1 && offset.y - halfSurf > posLimit)
            {
                int dgidDif = capacity - botSurf.gid + 1;
                if (dgidDif < absS)
                {
                    absS = dgidDif;
                }
                
                topSurf = mPagedSlots[upInd];
                for (int i = 0; i < absS; ++i)
                {
                    index = (SurfaceNUM + pagedCar + i) % SurfaceNUM;
                    ScrollSurface surf = mPagedSlots[index];
                    surf.gid = topSurf.gid + 1;
                    surf.transform.localPosition = topSurf.transform.localPosition - moveAmount;
                    topSurf = surf;
                    SetScrollSurface(surf, surf.gid < PAGING_NUM);
                }
                pagedCar = (SurfaceNUM + index + 1) % SurfaceNUM;
            }
            else
            {
                mBasedOnDelta = Vector3.zero;
            }
        }
    }

    static void SetScrollSurface(ScrollSurface s, bool inst)
    {
        NGUITools.SetActive(s.gameObject, inst);
    }
	
	/// <summary>
	/// True while the page count is zero or below.
	/// </summary>
	public bool disableDragIfNoPaged
	{
		get
		{
			return PAGING_NUM < 1;
		}
	}
	
	public void SetDragMomentum(float svGapVal)
	{
		mScroll.momentumAmount = svGapVal;
	}


 
	/// <summary>
	/// Ascending order for the page window built in RestrainScroll.
	/// </summary>
	static int IndexCompareFunc(int left, int right)
	{
		return left - right;
	}

    /// <summary>
    /// Jumps to logical page index. It picks SURFACE_NUM consecutive gids around it, writes them in
    /// ascending order into the ring from the head, then shifts all children so the surface holding
    /// index sits at zero. Surface positions are not rewritten; only gids change.
    /// </summary>
    public void RestrainScroll(int index)
    {
        int aHalf = SURFACE_NUM / 2;
        SharedList<int> idxList = SharedList<int>.GetList();
        idxList.Clear();

        // Number of pages from index to the last one, inclusive.
        int nFull = PAGING_NUM - index;
        // Near the end, the window ends at index. Example with 5 surfaces, 20 pages and index 19:
        // nFull is 1, so 18, 17, 16, 15 and then 19 are added, sorted to 15..19.
        if (nFull < aHalf)
        {
            for (int j = SURFACE_NUM - nFull + 1, i = 1; i < j; ++i)
                idxList.Add(index - i);

            for (int i = 0; i < nFull; ++i)
                idxList.Add(index + i);
		}
        else if (index < aHalf)
        {
            // Near the start, the window is pages 0 to SURFACE_NUM-1.
            for (int i = 0; i < SURFACE_NUM; ++i)
                idxList.Add(i);
        }
        else
        {
            // Otherwise the window takes aHalf pages before index and fills the rest from index
            // on; 5 surfaces and index 10 give 8, 9, 10, 11, 12.
            int nCnt = 0;
			for (int i = aHalf; i > 0; --i, ++nCnt)
				idxList.Add(index - i);
			
			int nCar = 0;
			while (nCnt < SURFACE_NUM)
			{
				idxList.Add(index + nCar);
                ++nCnt;
				++nCar;
			}
		}

        //arrange indices
        idxList.Sort(IndexCompareFunc);

        // The slot k steps after the head gets the k-th smallest gid, and surfID records the slot
        // that received index.
        int nSurfIndex = pagedCar;
		int surfID = 0;
		for (int i = 0; i < SURFACE_NUM; ++i)
		{
			nSurfIndex = (SURFACE_NUM + pagedCar + i) % SURFACE_NUM;
			ScrollSurface topSurf = mPagedSlots[nSurfIndex];
			topSurf.gid = idxList[i];
			
			if (idxList[i] == index)
				surfID = nSurfIndex;
		}

        SharedList<int>.PutList(idxList);

        // Without a scroll view the gids change but nothing moves.
        if (mScroll != null)
        {
            Vector3 t1Pos = mPagedSlots[surfID].transform.localPosition;
            Vector3 offset = Vector3.zero - t1Pos;

            // Moving every child by the negated position puts that surface at zero. Because this
            // goes through OnDragScroll, the shift is also added to mBasedOnDelta.
            OnDragScroll(offset);

            // Marks the bounds stale so the clamp measures the shifted content.
            mScroll.mCalculatedBounds = false;
            mScroll.RestrictWithinBounds(true);
        }
    }
	
	///<summary>
	/// UI page will be moved on sent page index
	/// </summary>
	public void SetCenterOnIndex(int item)
	{
		// Snaps to a surface chosen by slot index, not gid, reports its gid and makes it the start
		// of the next centring search. It does this only when every page has its own surface;
		// otherwise it just logs.
		mCenterOnLastIndex = item;
		if (SURFACE_NUM < PAGING_NUM)
            FWDebugUtil.Log("No support SetCenterOnIndex");
		else
		{
			Transform closest = mPagedSlots[item].transform;
			if (closest != null)
			{
				int targetPageID = mPagedSlots[item].gid;
				Vector3 targetPos = Vector3.zero - closest.localPosition;
				targetPos.Scale(mScroll.scale);
				mScroll.currentMomentum = Vector3.zero;
				SpringScroll.Begin(mScroll.gameObject, targetPos, 13f, (int)mScroll.side);
				if (onDragingPage != null)
					onDragingPage(targetPageID);
			}
		}
	}

    #region LuaMethod
    /// <summary>
    /// Lua functions stored by key. SetScriptFunc disposes the function a key held before, and
    /// OnDestroy disposes all of them.
    /// </summary>
    private Dictionary<string, LuaFunction> callbackFunc = new Dictionary<string, LuaFunction>(5);
    /// <summary>
    /// Drops the page callback and disposes every stored Lua function.
    /// </summary>
    void OnDestroy()
    {
        onDragingPage = null;
        ClearScriptFunc();
    }

    public void SetScriptFunc(string k, LuaFunction func)
    {
        LuaFunction ff = null;
        if (callbackFunc.TryGetValue(k, out ff))
        {
            if(ff != null)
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
        while(f.MoveNext())
        {
            LuaFunction func = f.Current.Value;
            if(func != null)
            {
                func.Dispose();
                func = null;
            }
        }
        callbackFunc.Clear();
    }
    #endregion

    public enum Side
	{
		Horizontal,
	    Vertical,
	}

    internal delegate void OnDragPageID(int nPageID);
}
