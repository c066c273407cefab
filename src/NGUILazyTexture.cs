/*
 * Draws a texture fetched by URI through the texture pool of AssetPoolManager. It loads
 * synchronously, or, when mAsync is set, through an asynchronous pool cache that is polled until
 * it finishes. VerifyTexture advances the load. GetTexture and OnUpdate both call it while the
 * state is not Done and set mLazyMarkRepaint when it completes; OnUpdate then rebuilds the widget
 * through MarkRepaint before the base update. Geometry, pixel-perfect sizing, fixed-aspect
 * letterboxing and UV filling follow the same rules as NGUIHttpTexture, with an optional
 * mSamplingOffset path for the UVs.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/NGUI LazyTexture")]
public class NGUILazyTexture : UIBasicSprite
{
	/// <summary>
	/// Dirty means the URI changed and no load has started; Async means a pool load is under way
	/// and is polled; Done means the load finished or failed, or there is no URI.
	/// </summary>
	private enum State
	{
		Dirty,
		Async,
		Done
	}

	[HideInInspector]
	[SerializeField]
	protected Shader mShader;

	[HideInInspector]
	[SerializeField]
	protected Rect mRectUV = new Rect(0f, 0f, 1f, 1f);

	[HideInInspector]
	[SerializeField]
	protected Vector4 mBorder = Vector4.zero;

	[HideInInspector]
	[SerializeField]
	protected bool mFixedAspect;

	[HideInInspector]
	[SerializeField]
	protected string mUri;

	[HideInInspector]
	[SerializeField]
	protected bool mAsync = false;

	/// <summary>
	/// Makes OnFill use NGUIMath.ConvertToTexCoords instead of plain division by the texture size.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	protected bool mSamplingOffset;

	[NonSerialized]
	private NGUILazyTexture.State mState;

	/// <summary>
	/// Pool cache entry for mUri; null when the URI is empty or no pool exists.
	/// </summary>
	[NonSerialized]
	private AssetPool.Cache mCache;

	[NonSerialized]
	private int mPMA = -1;

	/// <summary>
	/// Set when the state reaches Done; OnUpdate consumes it through MarkRepaint, which clears it.
	/// </summary>
	[NonSerialized]
	private bool mLazyMarkRepaint;

	private void VerifyTexture()
	{
		// An empty URI finishes at once and has no cache.
		if (this.mUri == null || this.mUri.Length == 0)
		{
			this.mState = NGUILazyTexture.State.Done;
			this.mCache = null;
		}
		else
		{
			string uri = this.mUri;
			// In synchronous mode the pool load happens here, and the state becomes Done even when
			// no pool exists.
			if (!this.mAsync)
			{
				this.mState = NGUILazyTexture.State.Done;
				AssetPool_Texture texturesPool = AssetPoolManager.mTexturesPool;
				if (texturesPool != null)
				{
					this.mCache = texturesPool.Load(uri);
				}
			}
			else
			{
				// Only the first call after the URI changes starts a pool request; later calls
				// made while in Async just poll it.
				if (this.mState == NGUILazyTexture.State.Dirty)
				{
					this.mState = NGUILazyTexture.State.Async;
					AssetPool_Texture texturesPool = AssetPoolManager.mTexturesPool;
					if (texturesPool != null)
					{
						this.mCache = texturesPool.LoadAsync(uri);
					}
				}
				// A missing pool or cache ends the load with no texture.
				if (this.mCache == null)
				{
					this.mState = NGUILazyTexture.State.Done;
				}
				else
				{
					AssetPool.CacheState cacheState = this.mCache.state;
					// None means the cache has not started loading, so the load is started; Done
					// or Fail both finish this widget; any other state is polled again on the next
					// call.
					if (cacheState != AssetPool.CacheState.None)
					{
						if (cacheState == AssetPool.CacheState.Done || cacheState == AssetPool.CacheState.Fail)
						{
							this.mState = NGUILazyTexture.State.Done;
						}
					}
					else
					{
						this.mCache.LoadAsync();
					}
				}
			}
		}
	}

	private Texture GetTexture()
	{
		// While loading, the cache's asset is returned as soon as the cache exists, and it may be
		// null until the pool fills it.
		if (this.mState != NGUILazyTexture.State.Done)
		{
			this.VerifyTexture();
			if (this.mState == NGUILazyTexture.State.Done)
			{
				this.mLazyMarkRepaint = true;
			}
			if (this.mCache == null)
			{
				return null;
			}
			return this.mCache.asset as Texture;
		}
		Texture result;
		if (this.mCache == null)
		{
			result = null;
		}
		else
		{
			// In Done, Load is called on the cache at every access before its asset is read; a
			// failed load leaves the asset null, so mainTexture falls back to the material.
			this.mCache.Load();
			result = (this.mCache.asset as Texture);
		}
		return result;
	}

	protected override void OnInit()
	{
		base.OnInit();
		// An async widget that is already Done is set back to Async, so the next VerifyTexture
		// polls its existing cache instead of starting a new request.
		if (this.mAsync && this.mState == NGUILazyTexture.State.Done)
		{
			this.mState = NGUILazyTexture.State.Async;
		}
	}

	public string fileUri
	{
		get
		{
			return this.mUri;
		}
		set
		{
			if (this.mUri != value)
			{
				this.mUri = value;
				// Marking Dirty is enough, because the next GetTexture or OnUpdate starts the
				// load.
				this.mState = NGUILazyTexture.State.Dirty;
			}
		}
	}

	public override Texture mainTexture
	{
		get
		{
			Texture texture = this.GetTexture();
			Texture result;
			if (texture != null)
			{
				result = texture;
			}
			else
			{
				// Falls back to the material's texture while no pool texture is available.
				if (this.mMat != null)
				{
					result = this.mMat.mainTexture;
				}
				else
				{
					result = null;
				}
			}
			return result;
		}
		set
		{
		}
	}

	public override Material material
	{
		get
		{
			return this.mMat;
		}
		set
		{
			if (this.mMat != value)
			{
				this.RemoveFromPanel();
				this.mShader = null;
				this.mMat = value;
				this.mPMA = -1;
				this.MarkAsChanged();
			}
		}
	}

	public override Shader shader
	{
		get
		{
			Shader result;
			if (this.mMat != null)
			{
				result = this.mMat.shader;
			}
			else
			{
				if (this.mShader == null)
				{
					this.mShader = NGUIShaderMgr.Load("Unlit/Transparent Colored", false);
				}
				result = this.mShader;
			}
			return result;
		}
		set
		{
			if (this.mShader != value)
			{
				// When this widget is the draw call's only widget and no material is set, the
				// shader is swapped on the existing draw call; otherwise the widget is re-batched.
				if (this.drawCall != null && this.drawCall.widgetCount == 1 && this.mMat == null)
				{
					this.mShader = value;
					this.drawCall.shader = value;
				}
				else
				{
					this.RemoveFromPanel();
					this.mShader = value;
					this.mPMA = -1;
					this.mMat = null;
					this.MarkAsChanged();
				}
			}
		}
	}

	public override bool premultipliedAlpha
	{
		get
		{
			if (this.mPMA == -1)
			{
				Material material = this.material;
				// The flag is computed once and cached until the material or shader changes; with
				// no material it is false.
				this.mPMA = ((material != null && material.shader != null && material.shader.name.Contains("Premultiplied")) ? 1 : 0);
			}
			return this.mPMA == 1;
		}
	}

	public override Vector4 border
	{
		get
		{
			return this.mBorder;
		}
		set
		{
			if (this.mBorder != value)
			{
				this.mBorder = value;
				this.MarkAsChanged();
			}
		}
	}

	public Rect uvRect
	{
		get
		{
			return this.mRectUV;
		}
		set
		{
			if (this.mRectUV != value)
			{
				this.mRectUV = value;
				this.MarkAsChanged();
			}
		}
	}

	public override Vector4 drawingDimensions
	{
		get
		{
			Vector2 offset = this.pivotOffset;
			// Example: a 64x64 widget with a bottom-left pivot and a 63x63 Simple texture spans
			// 0-64. One pixel of padding, scaled by 64/63, trims the right and top edges to about
			// 62.98; when flipped, the left and bottom edges are trimmed instead.
			float x0 = -offset.x * (float)this.mWidth;
			float y0 = -offset.y * (float)this.mHeight;
			float x1 = x0 + (float)this.mWidth;
			float y1 = y0 + (float)this.mHeight;
			Texture texture = this.GetTexture();
			if (texture != null && this.mType != UIBasicSprite.Type.Tiled)
			{
				int width = texture.width;
				int height = texture.height;
				int padRight = 0;
				int padTop = 0;
				float px = 1f;
				float py = 1f;
				if (width > 0 && height > 0)
				{
					if (this.mType == UIBasicSprite.Type.Simple || this.mType == UIBasicSprite.Type.Filled)
					{
						if ((width & 1) != 0)
						{
							padRight++;
						}
						if ((height & 1) != 0)
						{
							padTop++;
						}
						px = 1f / (float)width * (float)this.mWidth;
						py = 1f / (float)height * (float)this.mHeight;
					}
				}
				if (this.mFlip == UIBasicSprite.Flip.Horizontally || this.mFlip == UIBasicSprite.Flip.Both)
				{
					x0 += (float)padRight * px;
				}
				else
				{
					x1 -= (float)padRight * px;
				}
				if (this.mFlip == UIBasicSprite.Flip.Vertically || this.mFlip == UIBasicSprite.Flip.Both)
				{
					y0 += (float)padTop * py;
				}
				else
				{
					y1 -= (float)padTop * py;
				}
			}
			float fw;
			float fh;
			// Fixed-aspect mode leaves the border out, because OnUpdate sets the draw region to
			// letterbox the texture.
			if (this.mFixedAspect)
			{
				fw = 0f;
				fh = 0f;
			}
			else
			{
				Vector4 br = this.border;
				fw = br.x + br.z;
				fh = br.y + br.w;
			}
			float vx = Mathf.Lerp(x0, x1 - fw, this.mDrawRegion.x);
			float vy = Mathf.Lerp(y0, y1 - fh, this.mDrawRegion.y);
			float vz = Mathf.Lerp(x0 + fw, x1, this.mDrawRegion.z);
			float vw = Mathf.Lerp(y0 + fh, y1, this.mDrawRegion.w);
			return new Vector4(vx, vy, vz, vw);
		}
	}

	public bool fixedAspect
	{
		get
		{
			return this.mFixedAspect;
		}
		set
		{
			if (this.mFixedAspect != value)
			{
				this.mFixedAspect = value;
				// Resetting the draw region removes the letterbox from the previous mode.
				this.mDrawRegion = new Vector4(0f, 0f, 1f, 1f);
				this.MarkAsChanged();
			}
		}
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (this.mType != UIBasicSprite.Type.Tiled)
		{
			Texture mainTexture = this.mainTexture;
			if (mainTexture != null)
			{
				if (this.mType == UIBasicSprite.Type.Simple || this.mType == UIBasicSprite.Type.Filled || !base.hasBorder)
				{
					if (mainTexture != null)
					{
						// Sizes are rounded up to even numbers; for example, a 63x63 texture makes
						// the widget 64x64.
						int w = mainTexture.width;
						int h = mainTexture.height;
						if ((w & 1) == 1)
						{
							w++;
						}
						if ((h & 1) == 1)
						{
							h++;
						}
						this.width = w;
						this.height = h;
					}
				}
			}
		}
	}

	private void MarkRepaint()
	{
		this.mLazyMarkRepaint = false;
		this.RemoveFromPanel();
		this.mPMA = -1;
		this.MarkAsChanged();
	}

	protected override void OnUpdate()
	{
		// The load is advanced before base.OnUpdate, so a texture that finishes this frame is
		// repainted in the same update.
		if (this.mState != NGUILazyTexture.State.Done)
		{
			this.VerifyTexture();
			if (this.mState == NGUILazyTexture.State.Done)
			{
				this.mLazyMarkRepaint = true;
			}
		}
		if (this.mLazyMarkRepaint)
		{
			this.MarkRepaint();
		}
		base.OnUpdate();
		if (this.mFixedAspect)
		{
			Texture mainTexture = this.mainTexture;
			if (mainTexture != null)
			{
				int w = mainTexture.width;
				int h = mainTexture.height;
				if ((w & 1) == 1)
				{
					w++;
				}
				if ((h & 1) == 1)
				{
					h++;
				}
				float widgetWidth = (float)this.mWidth;
				float widgetHeight = (float)this.mHeight;
				float widgetAspect = widgetWidth / widgetHeight;
				// Example: a 100x200 widget (aspect 0.5) with a 100x100 texture (aspect 1) takes
				// the else branch: y = (200 - 100) / 200 * 0.5 = 0.25, so drawRegion becomes (0,
				// 0.25, 1, 0.75).
				float textureAspect = (float)w / (float)h;
				if (textureAspect < widgetAspect)
				{
					float x = (widgetWidth - widgetHeight * textureAspect) / widgetWidth * 0.5f;
					this.drawRegion = new Vector4(x, 0f, 1f - x, 1f);
				}
				else
				{
					float y = (widgetHeight - widgetWidth / textureAspect) / widgetHeight * 0.5f;
					this.drawRegion = new Vector4(0f, y, 1f, 1f - y);
				}
			}
		}
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		Texture mainTexture = this.mainTexture;
		if (mainTexture != null)
		{
			Rect rectUV = this.mRectUV;
			Rect outer = new Rect(rectUV.x * (float)mainTexture.width, rectUV.y * (float)mainTexture.height, (float)mainTexture.width * rectUV.width, (float)mainTexture.height * rectUV.height);
			Rect inner = outer;
			Vector4 br = this.border;
			inner.xMin += br.x;
			inner.yMin += br.y;
			inner.xMax -= br.z;
			inner.yMax -= br.w;
			// With mSamplingOffset set, the pixel rectangles are converted by
			// NGUIMath.ConvertToTexCoords with an offset of 1; otherwise they are divided by the
			// texture size, so 32 px of a 128 px texture becomes 0.25.
			if (this.mSamplingOffset)
			{
				float offset = (float)((!this.mSamplingOffset) ? 0 : 1);
				outer = NGUIMath.ConvertToTexCoords(outer, mainTexture.width, mainTexture.height, offset);
				inner = NGUIMath.ConvertToTexCoords(inner, mainTexture.width, mainTexture.height, offset);
			}
			else
			{
				float w = 1f / (float)mainTexture.width;
				float h = 1f / (float)mainTexture.height;
				outer.xMin *= w;
				outer.xMax *= w;
				outer.yMin *= h;
				outer.yMax *= h;
				inner.xMin *= w;
				inner.xMax *= w;
				inner.yMin *= h;
				inner.yMax *= h;
			}
			// The vertex count before filling lets onPostFill locate the vertices this widget
			// appended.
			int size = verts.size;
			base.Fill(verts, uvs, cols, outer, inner);
			if (this.onPostFill != null)
			{
				this.onPostFill(this, size, verts, uvs, cols);
			}
		}
	}
}
