/*
 * Makes a GameObject draggable through NGUI input events sent by UICamera. OnPress records the
 * contact point and a plane facing the item. OnDragStart calls StartDragging, which claims the
 * touch and runs OnDragDropStart: it saves the parent and local position, disables the collider
 * and moves the item under DragDropRoot.root. OnDrag then moves the item along the plane.
 * OnDragEnd, OnDisable and focus loss call StopDragging, which runs OnDragDropRelease to fire
 * callbacks and restore the item. The static draggedItems list is shared by all instances, and Lua
 * callbacks are kept per key and disposed when replaced or on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// This script, when attached to a draggable object, turns it into a drag & drop operation.
/// </summary>

[AddComponentMenu("NGUI/Examples/Drag and Drop Item")]
public class DragDropItem : MonoBehaviour
{
	/// <summary>
	/// Holds the items between OnDragDropStart and OnDragDropEnd; the Contains check keeps each
	/// item in it at most once.
	/// </summary>
	static public List<DragDropItem> draggedItems = new List<DragDropItem>();
	/// <summary>
	/// -100 means no touch owns the drag. StartDragging claims the current touch ID only then, a
	/// release in OnPress resets it, and OnDrag and OnDragEnd ignore every other touch.
	/// </summary>
	private int mDragID = -100;

	/// <summary>
	/// Whether this drag object can be interacted with.
	/// </summary>

	public bool interactable { get { return (mCollider != null) ? mCollider.enabled : (mCollider2D != null) ? mCollider2D.enabled : false; }
		// Checks the 3D collider first and falls back to the 2D one; the getter returns false when
		// neither exists.
		set { if (mCollider != null) mCollider.enabled = value; else if (mCollider2D != null) mCollider2D.enabled = value; } }

	/// <summary>
	/// When false (as Awake sets it), a release puts the item back under its saved parent at its
	/// saved position.
	/// </summary>
	public bool StayWhenRelease { set; get; }
	/// <summary>
	/// When true and no surface is under the release point, SnapToStation moves the saved position
	/// inside the parent's clipped panel.
	/// </summary>
	public bool StayDragFree { set; get; }
	/// <summary>
	/// True while the item sits directly under the drag root; OnDragDropStart then keeps the
	/// earlier saved parent and position instead of overwriting them with root values.
	/// </summary>
	public bool Staying { get { return DragDropRoot.root == mTrans.parent;  } }
	/// <summary>
	/// Local position inside mParent that the item returns to; set on drag start and updated by
	/// SnapToStation.
	/// </summary>
	[System.NonSerialized]
	protected Vector3 mBasedStation = Vector3.zero;
	/// <summary>
	/// Whether the dragging will be smoothed using spring interpolation.
	/// </summary>

	public bool smoothDragStart = true;

	Transform mTrans;
	bool mIsDragging = false;
	bool mPressed = false;
	Transform mParent;
	/// <summary>
	/// Built through the first hit point, facing along the item's back axis, so drag rays move the
	/// item within its own plane.
	/// </summary>
	Plane mPlane;
	/// <summary>
	/// With smoothDragStart, the first OnDrag casts at pos minus this delta, which is the press
	/// position, so the first offset is zero and the item does not jump.
	/// </summary>
	Vector2 mDragStartOffset = Vector2.zero;
	Vector3 mLastPos;
	[System.NonSerialized]
	protected GameObject mGo;
	[System.NonSerialized]
	protected Collider mCollider;
    [System.NonSerialized]
    protected Collider2D mCollider2D;
	
	protected virtual void Awake()
	{
		mGo = gameObject;
		mTrans = transform;
        StayWhenRelease = false;
        StayDragFree = false;
		mCollider = GCOptimize.X_GetComponent<Collider>(gameObject);
        mCollider2D = GCOptimize.X_GetComponent<Collider2D>(gameObject);
	}

    protected virtual void OnEnable() { }

    /// <summary>
    /// Ends an active drag so the item is restored and leaves draggedItems.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (mIsDragging)
        {
            StopDragging(UICamera.hoveredObject);
        }
    }

	// Use this for initialization
	void Start ()
	{
		mGo = gameObject;
		mTrans = transform;
	}

    void OnPress(bool isPressed)
    {
        // Touch IDs -2 and -3 are ignored here, in OnDragStart and in OnDrag.
        if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
            return;

        if (isPressed)
        {
            if (!mPressed)
            {
                mPressed = true;

                mLastPos = UICamera.lastHit.point;
                // The plane passes through the hit point, so later rays give positions comparable
                // with mLastPos.
                mPlane = new Plane(mTrans.rotation * Vector3.back, mLastPos);
            }
        }
		else
		{
			if(mPressed)
			{
				mPressed = false;
				mDragID = -100;
			}
		}

        mIsDragging = false;
    }

	protected virtual void OnDragStart ()
    {
        if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
            return;

        if (!enabled || !mPressed)
            return;
        StartDragging();
	}

    public virtual void StartDragging()
    {
		if(smoothDragStart)
			mDragStartOffset = UICamera.currentTouch.totalDelta;

        // Only the first caller claims the drag; later touches cannot take it over.
        if (mDragID == -100)
            mDragID = UICamera.currentTouchID;

        // Repeated calls do not run the start logic twice.
        if (!mIsDragging)
        {
            mIsDragging = true;
            OnDragDropStart();
        }
    }

	void OnDrag (Vector2 delta)
	{
        if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 || !enabled || mDragID != UICamera.currentTouchID)
        {
            return;
        }

        // Stops this touch from also counting as a click once it has been dragged.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
		if (mIsDragging)
		{
			Vector2 pos = UICamera.currentTouch.pos;

		    Ray ray = smoothDragStart ? UICamera.currentCamera.ScreenPointToRay(pos - mDragStartOffset) :
		        UICamera.currentCamera.ScreenPointToRay(pos);

			float dist = 0f;

			// Raycast fails for a ray parallel to the plane, and the item then stays where it is.
			if (mPlane.Raycast(ray, out dist))
			{
				Vector3 currentPos = ray.GetPoint(dist);
				Vector3 offset = currentPos - mLastPos;
				mLastPos = currentPos;

				// Turns the world offset into drag-root space (the item's own parent when there is
				// no root) without translation. With a root scale of 0.5, world (1,0,0) becomes (2,0,0).
				if (offset.x != 0f || offset.y != 0f)
				{
					Transform container = DragDropRoot.root != null ? DragDropRoot.root : mTrans.parent;
					offset = container.InverseTransformPoint(offset);
					Vector3 p = container.InverseTransformPoint(Vector3.zero);
					offset -= p;
				}
                Vector3 locPos = mTrans.localPosition;
                mTrans.localPosition = locPos + offset;
			}
		}
	}

	protected virtual void OnDragEnd ()
	{
        if (!enabled || mDragID != UICamera.currentTouchID)
            return;
        StopDragging(UICamera.hoveredObject);
	}

    /// <summary>
    /// Does nothing when no drag is active, so OnDisable, focus loss and OnDragEnd may all call it.
    /// </summary>
    public void StopDragging(GameObject go = null)
    {
        if (mIsDragging)
        {
            mIsDragging = false;
            OnDragDropRelease(go);
        }
    }

	public delegate void ObjectDelegate(GameObject go, GameObject obj);
	public delegate void VoidDelegate(GameObject go);
	public ObjectDelegate onDragDropRelease;
	public VoidDelegate onDragDropStart;
    private Dictionary<string, LuaFunction> callbackFunc = new Dictionary<string, LuaFunction>(5);
    /// <summary>
    /// Start drag event
    /// </summary>
    private void OnDragDropStart()
    {
        if (!draggedItems.Contains(this))
            draggedItems.Add(this);

        // With the collider off, raycasts reach whatever lies beneath, so UICamera.hoveredObject
        // can report the drop target.
        if (mCollider != null) mCollider.enabled = false;
        else if (mCollider2D != null) mCollider2D.enabled = false;

        // A second drag while the item is still under the root must not record the root as its
        // home.
        if (!Staying)
        {
            mParent = mTrans.parent;
            mBasedStation = mTrans.localPosition;
            
            if (DragDropRoot.root != null)
            {
                mTrans.parent = DragDropRoot.root;
            }
        }

        // Zeroes depth so the lifted item lies in its new parent's plane.
        Vector3 pos = mTrans.localPosition;
        pos.z = 0f;
        mTrans.localPosition = pos;

        if (onDragDropStart != null)
            onDragDropStart(mGo);
        NGUITools.MarkParentAsChanged(mGo);
    }

    /// <summary>
    /// End drag event
    /// </summary>
    private void OnDragDropRelease(GameObject surface)
    {
        // Re-enable the collider
        if (mCollider != null) mCollider.enabled = true;
        else if (mCollider2D != null) mCollider2D.enabled = true;

        // A surface gets the release callback; with no surface, StayDragFree saves the current
        // world position, constrained to the panel.
        if (surface != null)
            { if (this.onDragDropRelease != null)
            this.onDragDropRelease(mGo, surface);}
        else if (surface == null && StayDragFree)
        {
            SnapToStation(mTrans.position, true);
        }
        // Otherwise the item stays where it was dropped and can be returned later with
        // RecycleStation.
        if (!StayWhenRelease)
        {
            mTrans.parent = mParent;
            Vector3 pos = mBasedStation;
            pos.z = 0f;
            mTrans.localPosition = pos;
            mTrans.localRotation = Quaternion.identity;
        }

        NGUITools.MarkParentAsChanged(mGo);

        OnDragDropEnd();
    }

    /// <summary>
    /// Returns the item to its saved parent and position and clears StayWhenRelease.
    /// </summary>
    public void RecycleStation()
    {
        StayWhenRelease = false;
        if (!StayWhenRelease)
        {
            mTrans.parent = mParent;
            Vector3 pos = mBasedStation;
            pos.z = 0f;
            mTrans.localPosition = pos;
            mTrans.localRotation = Quaternion.identity;
        }

        NGUITools.MarkParentAsChanged(mGo);
    }

    /// <summary>
    /// Converts worldPos into mParent's local space. Without constraint it stores that point
    /// directly. With constraint it only updates when the parent's UIPanel clips, moving the widget
    /// bounds by the panel's constrain offset so they fall inside the clip area.
    /// </summary>
    public void SnapToStation(Vector3 worldPos, bool constraint)
    {
        if (mParent != null)
        {
            Matrix4x4 parentWorldToLocal = mParent.worldToLocalMatrix;
            Vector3 posInParent = parentWorldToLocal.MultiplyPoint3x4(worldPos);

            if (!constraint)
            {
                mBasedStation = posInParent;
            }
            else
            {
                UIPanel panel = GCOptimize.X_GetComponent<UIPanel>(mParent);
                if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
                {
                    Bounds b = NGUIMath.CalculateRelativeWidgetBounds(mTrans);
                    b.center = posInParent;
                    Vector3 offset = panel.CalculateConstrainOffset(b.min, b.max);
                    mBasedStation = posInParent + offset;
                }
            }
        }
    }

    void OnDragDropEnd()
    {
        draggedItems.Remove(this);
    }

    /// <summary>
    /// Losing focus ends the drag with no surface.
    /// </summary>
    protected void OnApplicationFocus(bool focus)
	{
        if (!focus)
            StopDragging(null);
	}

    /// <summary>
    /// Drops delegate references and disposes the stored Lua functions.
    /// </summary>
    void OnDestroy()
    {
        onDragDropStart = null;
		onDragDropRelease = null;
        ClearScriptFunc();
    }

    /// <summary>
    /// Returns the existing component, or adds one.
    /// </summary>
    public static DragDropItem GetScript(GameObject go)
    {
        DragDropItem ret = GCOptimize.X_GetComponent<DragDropItem>(go);
        if (ret == null)
            ret = go.AddComponent<DragDropItem>();
        return ret;
    }

    /// <summary>
    /// Disposes any function already stored under the key before replacing it; a new key is simply
    /// added.
    /// </summary>
    public void SetScriptFunc(string k, LuaFunction func)
    {
        LuaFunction f = null;
        if (callbackFunc.TryGetValue(k, out f))
        {
            if (f != null)
            {
                f.Dispose();
                f = null;
            }
            callbackFunc[k] = func;
        }
        else
        {
            callbackFunc.Add(k, func);
        }
    }

    void ClearScriptFunc()
    {
        var it = callbackFunc.GetEnumerator();
		while(it.MoveNext())
		{
			LuaFunction func = it.Current.Value;
			if(func != null)
			{
				func.Dispose();
				func = null;
			}
		}
		
        callbackFunc.Clear();
    }
}
