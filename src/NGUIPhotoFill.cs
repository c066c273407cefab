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
		bool flag = this.Container != null;
		if (flag)
		{
			this.mSticker = GCOptimize.X_GetComponent<StretchedSticker>(this.Container);
			bool flag2 = this.mSticker != null;
			if (flag2)
			{
				bool runOnlyOnce = this.mSticker.runOnlyOnce;
				this.mSticker.AddOnAfterStretched(new EventDelegate.Callback(this.DoSticker), runOnlyOnce);
			}
		}
	}

	private void DoSticker()
	{
		bool flag = this.mSticker == null;
		if (flag)
		{
			this.mSticker = (this.Container == null) ? null : GCOptimize.X_GetComponent<StretchedSticker>(this.Container);
		}
		int rawWidth = 2;
		bool flag2 = this.Container != null && this.mSticker != null;
		if (flag2)
		{
			Transform transform = this.Container.transform;
			Vector3 localScale = transform.localScale;
			float num = (float)this.mSticker.rawWidth;
			rawWidth = 2 + Mathf.RoundToInt(num * localScale.x);
		}
		else
		{
			return;
		}
		bool flag4 = this.mDragControl != null;
		if (flag4)
		{
			Vector3 vector = this.mTrans.InverseTransformPoint(this.topPosition.transform.position);
			Vector3 vector2 = this.mTrans.InverseTransformPoint(this.bottomPosition.transform.position);
			this.mDragControl.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			bool flag5 = this.scalingInt == NGUIPhotoFill.ScalingUI.Portrait;
			if (flag5)
			{
				int num2 = Mathf.Abs(Mathf.CeilToInt(vector.y - vector2.y));
				bool flag6 = (num2 & 1) == 1;
				if (flag6)
				{
					num2++;
				}
				this.mDragControl.height = num2;
			}
			else
			{
				bool flag7 = this.scalingInt == NGUIPhotoFill.ScalingUI.Landscape;
				if (flag7)
				{
					int num3 = Mathf.Abs(Mathf.CeilToInt(vector.x - vector2.x));
					bool flag8 = (num3 & 1) == 1;
					if (flag8)
					{
						num3++;
					}
					this.mDragControl.width = num3;
				}
			}
			this.topPosition.gameObject.SetActive(false);
			this.bottomPosition.gameObject.SetActive(false);
		}
	}
}
