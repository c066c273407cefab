using UnityEngine;

/// <summary>
/// The game's scroll view (after NGUI's UIScrollView): the panel stays, a drag moves the content
/// through onDragScroll, momentum glides on after release, bounds are kept within the clip region.
/// Receives OnPress/OnDrag from UICamera through the drag collider on its own object.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class M3UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnDragNotification();
	public delegate void OnDragScrollDelegate(Vector3 delta);

	public Movement side = Movement.Horizontal;
	public float momentumAmount = 35f;
	public float scrollWheelFactor = 0.25f;

	[System.NonSerialized] public Vector3 currentMomentum = Vector3.zero;
	[System.NonSerialized] public bool mCalculatedBounds = false;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragScrollDelegate onDragScroll;

	Transform mTrans;
	UIPanel mPanel;
	M3UIScrollEndless mEndless;
	Bounds mBounds;
	bool mPressed = false;
	bool mDragStarted = false;
	Plane mPlane;
	Vector3 mLastPos;

	public UIPanel panel { get { return mPanel; } }

	// the movement axis: offsets are scaled by it
	public Vector3 scale { get { return side == Movement.Horizontal ? Vector3.right : Vector3.up; } }

	void Awake() { ForcePreAwake(); }

	/// <summary>
	/// Set up before Awake when the content's Init runs first; finds an endless content below.
	/// </summary>
	public void ForcePreAwake()
	{
		if (mTrans == null)
		{
			mTrans = transform;
			mPanel = GetComponent<UIPanel>();
		}
		M3UIScrollEndless[] endless = gameObject.GetComponentsInChildren<M3UIScrollEndless>();
		mEndless = endless.Length > 0 ? endless[0] : null;
	}

	/// <summary>
	/// The layout under the view was rearranged: that is the new resting place, nothing moves on.
	/// </summary>
	public void SaveBasePosition()
	{
		StopSpring();
		currentMomentum = Vector3.zero;
		mCalculatedBounds = false;
	}

	/// <summary>
	/// Offset that brings the content bounds within the clip region, along the movement only.
	/// </summary>
	public Vector3 ConstrainOffset()
	{
		if (!mCalculatedBounds)
		{
			mCalculatedBounds = true;
			mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans);
		}
		Vector3 offset = mPanel.CalculateConstrainOffset(mBounds.min, mBounds.max);
		offset.Scale(scale);
		return offset;
	}

	public void RestrictWithinBounds(bool instant)
	{
		Vector3 offset = ConstrainOffset();
		if (offset.sqrMagnitude < 0.01f)
			return;
		currentMomentum = Vector3.zero;
		if (instant)
		{
			StopSpring();
			MoveRelative(offset);
		}
		else
			SpringScroll.Begin(gameObject, offset, 13f, (int)side);
	}

	/// <summary>
	/// Mouse wheel or script: pushes the content along the movement.
	/// </summary>
	public void Scroll(float delta)
	{
		if (!enabled || scrollWheelFactor == 0f)
			return;
		StopSpring();
		currentMomentum -= scale * (delta * scrollWheelFactor * 100f);
	}

	internal void MoveRelative(Vector3 offset)
	{
		if (offset.x == 0f && offset.y == 0f)
			return;
		if (onDragScroll != null)
			onDragScroll(offset);
		mBounds.center += offset;
		if (mEndless != null)
		{
			// pages may be recycled: the bounds change
			mEndless.MoveDrag(mPanel.baseClipRegion);
			mCalculatedBounds = false;
		}
	}

	void StopSpring()
	{
		SpringScroll sp = GetComponent<SpringScroll>();
		if (sp != null)
			sp.enabled = false;
	}

	void OnPress(bool pressed)
	{
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 || !enabled)
			return;
		if (pressed)
		{
			if (mEndless != null && mEndless.disableDragIfNoPaged)
				return;
			mPressed = true;
			mDragStarted = false;
			currentMomentum = Vector3.zero;
			StopSpring();
			mPlane = new Plane(mTrans.rotation * Vector3.back, mTrans.position);
			mLastPos = TouchPoint();
		}
		else if (mPressed)
		{
			mPressed = false;
			RestrictWithinBounds(false);
			if (mDragStarted)
			{
				mDragStarted = false;
				if (onDragFinished != null)
					onDragFinished();
			}
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (!mPressed || !enabled)
			return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null)
				onDragStarted();
		}
		Vector3 pos = TouchPoint();
		Vector3 offset = mTrans.InverseTransformPoint(pos) - mTrans.InverseTransformPoint(mLastPos);
		mLastPos = pos;
		offset.Scale(scale);
		currentMomentum += offset * (0.01f * momentumAmount);
		MoveRelative(offset);
	}

	// the touch on the plane of the view, in world space
	Vector3 TouchPoint()
	{
		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		float dist = 0f;
		return mPlane.Raycast(ray, out dist) ? ray.GetPoint(dist) : mLastPos;
	}

	void LateUpdate()
	{
		// momentum is the distance still to glide; it decays each frame, and stops at the bounds
		float keep = Mathf.Exp(-9f * Time.deltaTime);
		if (mPressed || currentMomentum.sqrMagnitude < 0.01f)
		{
			currentMomentum *= mPressed ? keep : 0f;
			return;
		}
		Vector3 step = currentMomentum * (1f - keep);
		currentMomentum *= keep;
		MoveRelative(step);
		if (ConstrainOffset().sqrMagnitude > 0.01f)
			RestrictWithinBounds(false);
	}
}
