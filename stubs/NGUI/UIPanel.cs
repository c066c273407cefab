// Stand-in for NGUI: UIPanel, the owner of the widgets below it: alpha, depth, clipping, and once a frame
// (LateUpdate) the widgets' geometry, their draw calls by depth and each draw call's onRender.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] protected float mAlpha = 1f;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] protected Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] protected Vector2 mClipOffset = Vector2.zero;
	[SerializeField] protected Vector2 mClipSoftness = new Vector2(4f, 4f);

	internal readonly List<UIWidget> mWidgets = new List<UIWidget>();
	internal readonly List<UIDrawCall> mDrawCalls = new List<UIDrawCall>();
	internal bool mRebuild;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	// Centre x, y and size of the clipped area, in the panel's space, before clipOffset.
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public Vector4 finalClipRegion
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	// Offset that moves the box min..max (panel space) into the clipped area less its softness; a box
	// larger than the area is moved only to cover it.
	public virtual Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float hx = cr.z * 0.5f - mClipSoftness.x, hy = cr.w * 0.5f - mClipSoftness.y;
		return new Vector3(Constrain(min.x, max.x, cr.x - hx, cr.x + hx), Constrain(min.y, max.y, cr.y - hy, cr.y + hy), 0f);
	}

	static float Constrain(float min, float max, float areaMin, float areaMax)
	{
		if (max - min <= areaMax - areaMin)
		{
			if (min < areaMin) return areaMin - min;
			if (max > areaMax) return areaMax - max;
		}
		else
		{
			if (min > areaMin) return areaMin - min;
			if (max < areaMax) return areaMax - max;
		}
		return 0f;
	}

	// Nearest panel at or above t.
	public static UIPanel Find(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIPanel p = t.GetComponent<UIPanel>();
			if (p != null) return p;
		}
		return null;
	}

	internal void AddWidget(UIWidget w)
	{
		if (!mWidgets.Contains(w)) { mWidgets.Add(w); mRebuild = true; }
	}

	internal void RemoveWidget(UIWidget w)
	{
		if (mWidgets.Remove(w)) mRebuild = true;
		if (w.drawCall != null) w.drawCall.mWidgets.Remove(w);
	}

	protected virtual void LateUpdate()
	{
		for (int i = 0; i < mWidgets.Count; ++i)
			if (mWidgets[i].UpdateGeometry()) mRebuild = true;
		if (mRebuild) RebuildDrawCalls();
		for (int i = 0; i < mDrawCalls.Count; ++i) mDrawCalls[i].Render();
	}

	// Widgets with geometry in depth order; neighbours with the same material, texture and shader share one.
	void RebuildDrawCalls()
	{
		mRebuild = false;
		mDrawCalls.Clear();
		List<UIWidget> list = new List<UIWidget>(mWidgets);
		list.Sort((a, b) => a.depth.CompareTo(b.depth));
		UIDrawCall dc = null;
		foreach (UIWidget w in list)
		{
			w.drawCall = null;
			if (w.verts.size == 0) continue;
			Material mat = w.material;
			Texture tex = w.mainTexture;
			Shader sh = w.shader;
			if (dc == null || dc.mBaseMat != mat || dc.mTexture != tex || dc.shader != sh)
			{
				dc = new UIDrawCall(mat, tex, sh);
				mDrawCalls.Add(dc);
			}
			dc.mWidgets.Add(w);
			w.drawCall = dc;
		}
	}
}
