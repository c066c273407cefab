// Stand-in for NGUI: UIWidget, a rectangle of width x height around its pivot with colour and depth,
// filling its geometry (OnFill) for the panel that batches it.
using System;
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public enum AspectRatioSource { Free }

	public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols);

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected Material mMat;

	public bool autoResizeBoxCollider = false;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;

	[NonSerialized] public UIPanel panel;
	[NonSerialized] public UIDrawCall drawCall;
	[NonSerialized] public UIDrawCall.OnRenderCallback onRender;
	[NonSerialized] public OnPostFillCallback onPostFill;

	[NonSerialized] protected Vector4 mDrawRegion = new Vector4(0f, 0f, 1f, 1f);

	// Geometry of the last fill, in the widget's local space.
	[NonSerialized] public BetterList<Vector3> verts = new BetterList<Vector3>();
	[NonSerialized] public BetterList<Vector2> uvs = new BetterList<Vector2>();
	[NonSerialized] public BetterList<Color32> cols = new BetterList<Color32>();
	[NonSerialized] bool mChanged = true;
	[NonSerialized] float mFillAlpha = -1f;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { if (mColor.a != value) { mColor.a = value; MarkAsChanged(); } }
	}

	// (0,0) bottom-left ... (1,1) top-right.
	public Vector2 pivotOffset
	{
		get { int p = (int)mPivot; return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f); }
	}

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	public void SetDimensions(int w, int h)
	{
		if (mWidth == w && mHeight == h) return;
		mWidth = w;
		mHeight = h;
		MarkAsChanged();
		if (autoResizeBoxCollider) ResizeCollider();
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; if (panel != null) panel.mRebuild = true; } }
	}

	public virtual Material material
	{
		get { return mMat; }
		set { if (mMat != value) { RemoveFromPanel(); mMat = value; MarkAsChanged(); } }
	}

	public virtual Texture mainTexture
	{
		get { Material mat = material; return mat != null ? mat.mainTexture : null; }
		set { throw new NotSupportedException(GetType() + " has no settable mainTexture"); }
	}

	public virtual Shader shader
	{
		get { Material mat = material; return mat != null ? mat.shader : null; }
		set { throw new NotSupportedException(GetType() + " has no settable shader"); }
	}

	public virtual Vector4 border
	{
		get { return Vector4.zero; }
		set { throw new NotSupportedException(GetType() + " has no border"); }
	}

	// Part of the rectangle drawn: x,y from the left/bottom, z,w to the right/top, 0..1.
	public Vector4 drawRegion
	{
		get { return mDrawRegion; }
		set { if (mDrawRegion != value) { mDrawRegion = value; MarkAsChanged(); } }
	}

	// Drawn rectangle in local space: left, bottom, right, top.
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			float x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new Vector4(Mathf.Lerp(x0, x1, mDrawRegion.x), Mathf.Lerp(y0, y1, mDrawRegion.y),
				Mathf.Lerp(x0, x1, mDrawRegion.z), Mathf.Lerp(y0, y1, mDrawRegion.w));
		}
	}

	// Corners bottom-left, top-left, top-right, bottom-right.
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			float x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public virtual void MarkAsChanged() { mChanged = true; }

	public void RemoveFromPanel()
	{
		if (panel != null) panel.RemoveWidget(this);
		panel = null;
		drawCall = null;
	}

	public override void ParentHasChanged()
	{
		UIPanel p = UIPanel.Find(cachedTransform);
		if (p != panel) { RemoveFromPanel(); if (p != null) { panel = p; p.AddWidget(this); } }
	}

	// Matches a BoxCollider on the object to the rectangle.
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Vector4 d = drawingDimensions;
		box.center = new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, box.center.z);
		box.size = new Vector3(d.z - d.x, d.w - d.y, 0f);
	}

	// Snaps the position to whole pixels and the scale to 1.
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
		Vector3 s = t.localScale;
		t.localScale = new Vector3(s.x < 0f ? -1f : 1f, s.y < 0f ? -1f : 1f, 1f);
	}

	// A plain widget draws nothing; sprites and textures add their quads.
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

	// Refills the geometry when the widget or the alpha above it changed; true when refilled.
	internal bool UpdateGeometry()
	{
		float a = finalAlpha;
		if (!mChanged && a == mFillAlpha) return false;
		mChanged = false;
		mFillAlpha = a;
		verts.Clear(); uvs.Clear(); cols.Clear();
		OnFill(verts, uvs, cols);
		return true;
	}

	protected override void OnInit()
	{
		mChanged = true;
		ParentHasChanged();
	}

	protected virtual void OnDisable() { RemoveFromPanel(); }

	// A widget with no panel above gets one on its top-most parent.
	protected override void OnUpdate()
	{
		ParentHasChanged();
		if (panel == null)
		{
			Transform root = cachedTransform;
			while (root.parent != null) root = root.parent;
			root.gameObject.AddComponent<UIPanel>();
			ParentHasChanged();
		}
	}
}
