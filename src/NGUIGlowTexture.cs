/*
 * Gives a sibling NGUILazyTexture an inner-glow material on Awake and destroys that material along
 * with the component. The material receives its texture, edge colour and glow factor only in
 * RetryTexture, which first recreates the material if the shader could not be loaded earlier.
 */
using UnityEngine;

public class NGUIGlowTexture : MonoBehaviour
{
	internal Material mCurMaterial;

	/// <summary>
	/// Written to the shader's _Color only inside RetryTexture, so a later change takes effect only
	/// after another RetryTexture call.
	/// </summary>
	internal Color mEdgeColor = Color.white;

	private void Awake()
	{
		this.mCurMaterial = NGUIGlowTexture.CreateMaterial();
		NGUILazyTexture lazyTexture = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
		if (lazyTexture != null)
		{
			lazyTexture.material = this.mCurMaterial;
		}
	}

	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(this.mCurMaterial);
		this.mCurMaterial = null;
	}

	private static Material CreateMaterial()
	{
		Shader shader = NGUIShaderMgr.Load("Unlit/Blend_InnerGlow", false);
		Material result;
		if (shader != null)
		{
			result = new Material(shader);
		}
		else
		{
			result = null;
		}
		return result;
	}

	public void RetryTexture()
	{
		NGUILazyTexture lazyTexture = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
		if (lazyTexture != null)
		{
			if (this.mCurMaterial == null)
			{
				this.mCurMaterial = NGUIGlowTexture.CreateMaterial();
			}
			if (this.mCurMaterial != null)
			{
				this.mCurMaterial.SetTexture("_MainTex", lazyTexture.mainTexture);
				this.mCurMaterial.SetColor("_Color", this.mEdgeColor);
				this.mCurMaterial.SetFloat("_Factor", 8f);
			}
		}
	}
}
