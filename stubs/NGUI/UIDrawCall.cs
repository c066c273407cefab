// Stand-in for NGUI: UIDrawCall, a batch of a panel's widgets sharing material, texture and shader.
// Nothing is drawn; once a frame it hands its material to each widget's onRender.
using System.Collections.Generic;
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping { None = 0, SoftClip = 3, ConstrainButDontClip = 4 }

	public delegate void OnRenderCallback(Material mat);

	internal readonly List<UIWidget> mWidgets = new List<UIWidget>();
	internal Material mBaseMat;
	internal Texture mTexture;
	Shader mShader;
	Material mDynamicMat;

	internal UIDrawCall(Material mat, Texture tex, Shader shader) { mBaseMat = mat; mTexture = tex; mShader = shader; }

	public int widgetCount { get { return mWidgets.Count; } }

	public Shader shader
	{
		get { return mShader; }
		set { mShader = value; mDynamicMat = null; }
	}

	// The widgets' own material, else one made from the shader with the texture.
	public Material dynamicMaterial
	{
		get
		{
			if (mBaseMat != null) return mBaseMat;
			if (mDynamicMat == null && mShader != null)
			{
				mDynamicMat = new Material(mShader);
				mDynamicMat.mainTexture = mTexture;
			}
			return mDynamicMat;
		}
	}

	internal void Render()
	{
		Material mat = dynamicMaterial;
		if (mat == null) return;
		for (int i = 0; i < mWidgets.Count; ++i)
			if (mWidgets[i].drawCall == this && mWidgets[i].onRender != null) mWidgets[i].onRender(mat);
	}
}
