using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/NGUI HttpTexture")]
public class NGUIHttpTexture : UIBasicSprite
{
	public struct HttpPushData
	{
		public object assetObj;

		public string fileUrl;
	}

	private enum State
	{
		Dirty,
		Async,
		Done,
		Faild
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

	[NonSerialized]
	private NGUIHttpTexture.State mState;

	[NonSerialized]
	protected bool mIsHTTP = false;

	[NonSerialized]
	protected Texture2D mHTTPTexture = null;

	[NonSerialized]
	private int mPMA = -1;

	[NonSerialized]
	public int mRetryCount = 3;

	public static List<NGUIHttpTexture.HttpPushData> mCachedQueueList = new List<NGUIHttpTexture.HttpPushData>();

	private Texture GetTexture()
	{
		bool flag = this.mState != NGUIHttpTexture.State.Done;
		if (flag)
		{
			bool flag2 = this.mUri == null || this.mUri.Length == 0;
			if (flag2)
			{
				this.mState = NGUIHttpTexture.State.Done;
				this.mHTTPTexture = null;
				return null;
			}
			return null;
		}
		else
		{
			bool flag3 = this.mHTTPTexture == null;
			Texture result;
			if (flag3)
			{
				result = null;
			}
			else
			{
				result = this.mHTTPTexture;
			}
			return result;
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
	}

	private void PushHTTPData()
	{
		int count = NGUIHttpTexture.mCachedQueueList.Count;
		for (int i = 0; i < count; i++)
		{
			object assetObj = NGUIHttpTexture.mCachedQueueList[i].assetObj;
			bool flag = assetObj == this;
			if (flag)
			{
				NGUIHttpTexture.mCachedQueueList.RemoveAt(i);
				break;
			}
		}
		NGUIHttpTexture.HttpPushData item = new NGUIHttpTexture.HttpPushData
		{
			assetObj = this,
			fileUrl = this.mUri
		};
		NGUIHttpTexture.mCachedQueueList.Add(item);
	}

	public string HttpUri
	{
		get
		{
			return this.mUri;
		}
		set
		{
			bool flag = this.mUri == value;
			if (!flag)
			{
				UnityEngine.Object.Destroy(this.mHTTPTexture);
				this.mHTTPTexture = null;
				bool flag2 = string.IsNullOrEmpty(value);
				if (flag2)
				{
					this.mUri = string.Empty;
					this.mState = NGUIHttpTexture.State.Done;
				}
				else
				{
					this.mState = NGUIHttpTexture.State.Dirty;
					bool flag3 = value.StartsWith("http", StringComparison.OrdinalIgnoreCase);
					if (flag3)
					{
						this.mUri = value;
						this.mIsHTTP = true;
						this.mRetryCount = 3;
					}
					else
					{
						this.mUri = value;
						this.mIsHTTP = false;
					}
					this.PushHTTPData();
				}
			}
		}
	}

	public void Retry()
	{
		bool flag = this.mState == NGUIHttpTexture.State.Faild;
		if (flag)
		{
			this.mState = NGUIHttpTexture.State.Dirty;
			this.PushHTTPData();
		}
	}

	public override Texture mainTexture
	{
		get
		{
			Texture texture = this.GetTexture();
			bool flag = texture != null;
			Texture result;
			if (flag)
			{
				result = texture;
			}
			else
			{
				bool flag2 = this.mMat != null;
				if (flag2)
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
			bool flag = this.mMat != value;
			if (flag)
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
			bool flag = this.mMat != null;
			Shader result;
			if (flag)
			{
				result = this.mMat.shader;
			}
			else
			{
				bool flag2 = this.mShader == null;
				if (flag2)
				{
					this.mShader = NGUIShaderMgr.Load("Unlit/Transparent Colored", false);
				}
				result = this.mShader;
			}
			return result;
		}
		set
		{
			bool flag = this.mShader != value;
			if (flag)
			{
				bool flag2 = this.drawCall != null && this.drawCall.widgetCount == 1 && this.mMat == null;
				if (flag2)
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
			bool flag = this.mPMA == -1;
			if (flag)
			{
				Material material = this.material;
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
			bool flag = this.mBorder != value;
			if (flag)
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
			bool flag = this.mRectUV != value;
			if (flag)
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
			Vector2 vector = this.pivotOffset;
			float num = -vector.x * (float)this.mWidth;
			float num2 = -vector.y * (float)this.mHeight;
			float num3 = num + (float)this.mWidth;
			float num4 = num2 + (float)this.mHeight;
			Texture texture = this.GetTexture();
			bool flag = texture != null && this.mType != UIBasicSprite.Type.Tiled;
			if (flag)
			{
				int width = texture.width;
				int height = texture.height;
				int num5 = 0;
				int num6 = 0;
				float num7 = 1f;
				float num8 = 1f;
				bool flag2 = width > 0 && height > 0;
				if (flag2)
				{
					bool flag3 = this.mType == UIBasicSprite.Type.Simple || this.mType == UIBasicSprite.Type.Filled;
					if (flag3)
					{
						bool flag4 = (width & 1) != 0;
						if (flag4)
						{
							num5++;
						}
						bool flag5 = (height & 1) != 0;
						if (flag5)
						{
							num6++;
						}
						num7 = 1f / (float)width * (float)this.mWidth;
						num8 = 1f / (float)height * (float)this.mHeight;
					}
				}
				bool flag6 = this.mFlip == UIBasicSprite.Flip.Horizontally || this.mFlip == UIBasicSprite.Flip.Both;
				if (flag6)
				{
					num += (float)num5 * num7;
				}
				else
				{
					num3 -= (float)num5 * num7;
				}
				bool flag7 = this.mFlip == UIBasicSprite.Flip.Vertically || this.mFlip == UIBasicSprite.Flip.Both;
				if (flag7)
				{
					num2 += (float)num6 * num8;
				}
				else
				{
					num4 -= (float)num6 * num8;
				}
			}
			float num9;
			float num10;
			bool flag8 = this.mFixedAspect;
			if (flag8)
			{
				num9 = 0f;
				num10 = 0f;
			}
			else
			{
				Vector4 a = this.border;
				num9 = a.x + a.z;
				num10 = a.y + a.w;
			}
			float a2 = Mathf.Lerp(num, num3 - num9, this.mDrawRegion.x);
			float a3 = Mathf.Lerp(num2, num4 - num10, this.mDrawRegion.y);
			float b = Mathf.Lerp(num + num9, num3, this.mDrawRegion.z);
			float b2 = Mathf.Lerp(num2 + num10, num4, this.mDrawRegion.w);
			return new Vector4(a2, a3, b, b2);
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
			bool flag = this.mFixedAspect != value;
			if (flag)
			{
				this.mFixedAspect = value;
				this.mDrawRegion = new Vector4(0f, 0f, 1f, 1f);
				this.MarkAsChanged();
			}
		}
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		bool flag = this.mType == UIBasicSprite.Type.Tiled;
		if (!flag)
		{
			Texture mainTexture = this.mainTexture;
			bool flag2 = mainTexture == null;
			if (!flag2)
			{
				bool flag3 = this.mType == UIBasicSprite.Type.Simple || this.mType == UIBasicSprite.Type.Filled || !base.hasBorder;
				if (flag3)
				{
					bool flag4 = mainTexture != null;
					if (flag4)
					{
						int num = mainTexture.width;
						int num2 = mainTexture.height;
						bool flag5 = (num & 1) == 1;
						if (flag5)
						{
							num++;
						}
						bool flag6 = (num2 & 1) == 1;
						if (flag6)
						{
							num2++;
						}
						this.width = num;
						this.height = num2;
					}
				}
			}
		}
	}

	private void MarkRepaint()
	{
		this.RemoveFromPanel();
		this.mPMA = -1;
		this.MarkAsChanged();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		bool flag = this.mState != NGUIHttpTexture.State.Done;
		if (flag)
		{
			bool flag2 = this.mState == NGUIHttpTexture.State.Dirty;
			if (flag2)
			{
				bool flag3 = this.mUri == null || this.mUri.Length == 0;
				if (flag3)
				{
					this.mHTTPTexture = null;
					this.mState = NGUIHttpTexture.State.Done;
					this.MarkRepaint();
				}
				else
				{
					this.mState = NGUIHttpTexture.State.Async;
					NGUIHttpTexture.StartDealHTTP();
				}
			}
		}
		else
		{
			bool flag4 = this.mFixedAspect;
			if (flag4)
			{
				Texture mainTexture = this.mainTexture;
				bool flag5 = mainTexture != null;
				if (flag5)
				{
					int num = mainTexture.width;
					int num2 = mainTexture.height;
					bool flag6 = (num & 1) == 1;
					if (flag6)
					{
						num++;
					}
					bool flag7 = (num2 & 1) == 1;
					if (flag7)
					{
						num2++;
					}
					float num3 = (float)this.mWidth;
					float num4 = (float)this.mHeight;
					float num5 = num3 / num4;
					float num6 = (float)num / (float)num2;
					bool flag8 = num6 < num5;
					if (flag8)
					{
						float num7 = (num3 - num4 * num6) / num3 * 0.5f;
						this.drawRegion = new Vector4(num7, 0f, 1f - num7, 1f);
					}
					else
					{
						float num8 = (num4 - num3 / num6) / num4 * 0.5f;
						this.drawRegion = new Vector4(0f, num8, 1f, 1f - num8);
					}
				}
			}
		}
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		Texture mainTexture = this.mainTexture;
		bool flag = mainTexture == null;
		if (!flag)
		{
			Rect rectUV = this.mRectUV;
			Rect outter = new Rect(rectUV.x * (float)mainTexture.width, rectUV.y * (float)mainTexture.height, (float)mainTexture.width * rectUV.width, (float)mainTexture.height * rectUV.height);
			Rect rect = outter;
			Vector4 a = this.border;
			rect.xMin += a.x;
			rect.yMin += a.y;
			rect.xMax -= a.z;
			rect.yMax -= a.w;
			float num = 1f / (float)mainTexture.width;
			float num2 = 1f / (float)mainTexture.height;
			outter.xMin *= num;
			outter.xMax *= num;
			outter.yMin *= num2;
			outter.yMax *= num2;
			rect.xMin *= num;
			rect.xMax *= num;
			rect.yMin *= num2;
			rect.yMax *= num2;
			int size = verts.size;
			base.Fill(verts, uvs, cols, outter, rect);
			bool flag2 = this.onPostFill != null;
			if (flag2)
			{
				this.onPostFill(this, size, verts, uvs, cols);
			}
		}
	}

	protected static void HTTPRequestUrl(string fileUrl, NGUIHttpTexture tex)
	{
		bool flag = tex == null;
		if (!flag)
		{
			bool mIsHTTP = tex.mIsHTTP;
			if (!mIsHTTP)
			{
				bool flag2 = !File.Exists(tex.mUri);
				if (!flag2)
				{
					using (FileStream fileStream = new FileStream(tex.mUri, FileMode.Open))
					{
						byte[] array = new byte[fileStream.Length];
						fileStream.Read(array, 0, array.Length);
						fileStream.Close();
						Texture2D texture2D = new Texture2D(0, 0, TextureFormat.ARGB32, false);
						texture2D.LoadImage(array);
						texture2D.Apply();
						tex.mHTTPTexture = texture2D;
						tex.MarkRepaint();
						tex.mState = NGUIHttpTexture.State.Done;
					}
				}
				else
				{
					tex.mState = NGUIHttpTexture.State.Faild;
				}
			}
		}
	}

	public static void StartDealHTTP()
	{
		int count = NGUIHttpTexture.mCachedQueueList.Count;
		for (int i = 0; i < count; i++)
		{
			NGUIHttpTexture.HttpPushData httpPushData = NGUIHttpTexture.mCachedQueueList[i];
			NGUIHttpTexture.HTTPRequestUrl(httpPushData.fileUrl, httpPushData.assetObj as NGUIHttpTexture);
		}
		NGUIHttpTexture.mCachedQueueList.Clear();
	}
}
