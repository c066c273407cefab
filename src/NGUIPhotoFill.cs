/*
 * Resizes this object's UIWidget so that it spans the distance between two marker objects, once
 * the Container's StretchedSticker has finished stretching. Awake registers DoSticker with the
 * sticker and passes along the sticker's runOnlyOnce setting. DoSticker measures the markers in
 * this transform's local space and sets the widget's height (Portrait) or width (Landscape) to
 * that distance, rounded up to an even number. It then hides both markers.
 */
using System;
using UnityEngine;

public class NGUIPhotoFill : MonoBehaviour
{
	public enum ScalingUI : byte
	{
		None,
		Landscape,
		Portrait
	}

	[NonSerialized]
	private BoxCollider mCollider;

	[NonSerialized]
	private StretchedSticker mSticker;

	[NonSerialized]
	private Transform mTrans;

	[NonSerialized]
	private UIWidget mDragControl;

	public GameObject bottomPosition;

	public GameObject topPosition;

	public GameObject Container;

	public NGUIPhotoFill.ScalingUI scalingInt;

	private void Awake()
	{
		this.mTrans = base.transform;
		this.mCollider = GCOptimize.X_GetComponent<BoxCollider>(gameObject);
		this.mDragControl = GCOptimize.X_GetComponent<UIWidget>(this);
		if (this.Container != null)
		{
			this.mSticker = GCOptimize.X_GetComponent<StretchedSticker>(this.Container);
			if (this.mSticker != null)
			{
				bool runOnlyOnce = this.mSticker.runOnlyOnce;
				this.mSticker.AddOnAfterStretched(new EventDelegate.Callback(this.DoSticker), runOnlyOnce);
			}
		}
	}

	private void DoSticker()
	{
		if (this.mSticker == null)
		{
			this.mSticker = (this.Container == null) ? null : GCOptimize.X_GetComponent<StretchedSticker>(this.Container);
		}
		int rawWidth = 2;
		if (this.Container != null && this.mSticker != null)
		{
			Transform containerTrans = this.Container.transform;
			Vector3 localScale = containerTrans.localScale;
			float stickerWidth = (float)this.mSticker.rawWidth;
			rawWidth = 2 + Mathf.RoundToInt(stickerWidth * localScale.x);
		}
		else
		{
			// Nothing is resized unless the Container carries a StretchedSticker.
			return;
		}
		if (this.mDragControl != null)
		{
			Vector3 top = this.mTrans.InverseTransformPoint(this.topPosition.transform.position);
			Vector3 bottom = this.mTrans.InverseTransformPoint(this.bottomPosition.transform.position);
			// Aspect locking is switched off first, so setting one dimension leaves the other one
			// unchanged.
			this.mDragControl.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			if (this.scalingInt == NGUIPhotoFill.ScalingUI.Portrait)
			{
				// Example: top.y 120.3 and bottom.y -80 give ceil(200.3) = 201, which is bumped to
				// 202 so the height stays even.
				int height = Mathf.Abs(Mathf.CeilToInt(top.y - bottom.y));
				if ((height & 1) == 1)
				{
					height++;
				}
				this.mDragControl.height = height;
			}
			else
			{
				if (this.scalingInt == NGUIPhotoFill.ScalingUI.Landscape)
				{
					int width = Mathf.Abs(Mathf.CeilToInt(top.x - bottom.x));
					if ((width & 1) == 1)
					{
						width++;
					}
					this.mDragControl.width = width;
				}
			}
			// The markers are hidden only after being measured; in None mode they are hidden
			// without any resize.
			this.topPosition.gameObject.SetActive(false);
			this.bottomPosition.gameObject.SetActive(false);
		}
	}
}
