// Stand-in for NGUI: UIBasicSprite, the quads of a sprite-like widget (simple, sliced, tiled, filled, flipped).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	/// <summary>
	/// There are only these four types; NGUI's UIBasicSprite also has an Advanced type.
	/// </summary>
	public enum Type { Simple, Sliced, Tiled, Filled }

	/// <summary>
	/// There are only the two straight fill directions; NGUI also fills radially (Radial90,
	/// Radial180, Radial360).
	/// </summary>
	public enum FillDirection { Horizontal, Vertical }

	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected FillDirection mFillDirection = FillDirection.Horizontal;
	[SerializeField] protected float mFillAmount = 1f;
	[SerializeField] protected bool mInvert = false;
	[SerializeField] protected Flip mFlip = Flip.Nothing;

	public Flip flip
	{
		get { return mFlip; }
		set { if (mFlip != value) { mFlip = value; MarkAsChanged(); } }
	}

	// Part shown of a Filled sprite, from the left (bottom), or from the right (top) when inverted.
	public float fillAmount
	{
		get { return mFillAmount; }
		set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); } }
	}

	public bool hasBorder
	{
		get { Vector4 b = border; return b.x != 0f || b.y != 0f || b.z != 0f || b.w != 0f; }
	}

	public virtual bool premultipliedAlpha { get { return false; } }

	Color32 drawingColor
	{
		get
		{
			Color c = mColor;
			c.a = finalAlpha;
			if (premultipliedAlpha) { c.r *= c.a; c.g *= c.a; c.b *= c.a; }
			return c;
		}
	}

	// outer: the texture's UV rectangle, inner: the same without the border (both 0..1).
	protected void Fill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Rect outer, Rect inner)
	{
		Vector4 v = drawingDimensions;
		Color32 c = drawingColor;
		float[] u = { outer.xMin, inner.xMin, inner.xMax, outer.xMax };
		float[] w = { outer.yMin, inner.yMin, inner.yMax, outer.yMax };
		if (mFlip == Flip.Horizontally || mFlip == Flip.Both) System.Array.Reverse(u);
		if (mFlip == Flip.Vertically || mFlip == Flip.Both) System.Array.Reverse(w);
		switch (mType)
		{
			// With a zero border this still adds all nine quads, several of them of zero size;
			// NGUI draws a sprite without a border as one simple quad instead.
			case Type.Sliced:
			{
				Vector4 b = border;
				float[] x = { v.x, v.x + b.x, v.z - b.z, v.z };
				float[] y = { v.y, v.y + b.y, v.w - b.w, v.w };
				for (int i = 0; i < 3; ++i)
					for (int j = 0; j < 3; ++j)
						Quad(verts, uvs, cols, x[i], y[j], x[i + 1], y[j + 1], u[i], w[j], u[i + 1], w[j + 1], c);
				break;
			}
			case Type.Tiled:
			{
				Texture tex = mainTexture;
				float tw = tex != null ? Mathf.Abs(u[2] - u[1]) * tex.width : 0f;
				float th = tex != null ? Mathf.Abs(w[2] - w[1]) * tex.height : 0f;
				if (tw < 2f || th < 2f) break;
				for (float y0 = v.y; y0 < v.w; y0 += th)
				{
					float y1 = Mathf.Min(y0 + th, v.w);
					for (float x0 = v.x; x0 < v.z; x0 += tw)
					{
						float x1 = Mathf.Min(x0 + tw, v.z);
						Quad(verts, uvs, cols, x0, y0, x1, y1, u[1], w[1], u[1] + (u[2] - u[1]) * (x1 - x0) / tw, w[1] + (w[2] - w[1]) * (y1 - y0) / th, c);
					}
				}
				break;
			}
			case Type.Filled:
			{
				if (mFillAmount < 0.001f) break;
				float x0 = v.x, y0 = v.y, x1 = v.z, y1 = v.w, u0 = u[0], w0 = w[0], u1 = u[3], w1 = w[3];
				if (mFillDirection == FillDirection.Horizontal)
				{
					if (mInvert) { x0 = x1 - (x1 - x0) * mFillAmount; u0 = u1 - (u1 - u0) * mFillAmount; }
					else { x1 = x0 + (x1 - x0) * mFillAmount; u1 = u0 + (u1 - u0) * mFillAmount; }
				}
				else
				{
					if (mInvert) { y0 = y1 - (y1 - y0) * mFillAmount; w0 = w1 - (w1 - w0) * mFillAmount; }
					else { y1 = y0 + (y1 - y0) * mFillAmount; w1 = w0 + (w1 - w0) * mFillAmount; }
				}
				Quad(verts, uvs, cols, x0, y0, x1, y1, u0, w0, u1, w1, c);
				break;
			}
			default:
				Quad(verts, uvs, cols, v.x, v.y, v.z, v.w, u[0], w[0], u[3], w[3], c);
				break;
		}
	}

	static void Quad(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols,
		float x0, float y0, float x1, float y1, float u0, float v0, float u1, float v1, Color32 c)
	{
		verts.Add(new Vector3(x0, y0)); verts.Add(new Vector3(x0, y1)); verts.Add(new Vector3(x1, y1)); verts.Add(new Vector3(x1, y0));
		uvs.Add(new Vector2(u0, v0)); uvs.Add(new Vector2(u0, v1)); uvs.Add(new Vector2(u1, v1)); uvs.Add(new Vector2(u1, v0));
		cols.Add(c); cols.Add(c); cols.Add(c); cols.Add(c);
	}
}
