using UnityEngine;

public class NGUIGlowTexture : MonoBehaviour
{
	internal Material mCurMaterial;

	internal Color mEdgeColor = Color.white;

	private void Awake()
	{
		this.mCurMaterial = NGUIGlowTexture.CreateMaterial();
		NGUILazyTexture nGUILazyTexture = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
		bool flag = nGUILazyTexture != null;
		if (flag)
		{
			nGUILazyTexture.material = this.mCurMaterial;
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
		bool flag = shader != null;
		Material result;
		if (flag)
		{
			Material material = new Material(shader);
			result = material;
		}
		else
		{
			result = null;
		}
		return result;
	}

	public void RetryTexture()
	{
		NGUILazyTexture nGUILazyTexture = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
		bool flag = nGUILazyTexture != null;
		if (flag)
		{
			bool flag2 = this.mCurMaterial == null;
			if (flag2)
			{
				this.mCurMaterial = NGUIGlowTexture.CreateMaterial();
			}
			bool flag3 = this.mCurMaterial != null;
			if (flag3)
			{
				this.mCurMaterial.SetTexture("_MainTex", nGUILazyTexture.mainTexture);
				this.mCurMaterial.SetColor("_Color", this.mEdgeColor);
				this.mCurMaterial.SetFloat("_Factor", 8f);
			}
		}
	}
}
