using UnityEngine;

public class NGUIFlowTexture : MonoBehaviour
{
	internal float mUvStart;

	internal float mUvSpeed = 0.008f;

	internal float mUvXMax = 0.5f;

	internal float mTimeInteval = 3f;

	internal static Texture gFLOWLIGHT = null;

	internal Material mCurMaterial;

	private float mUvAdd;

	private bool mIsPlaying;

	private void Awake()
	{
		this.mCurMaterial = NGUIFlowTexture.CreateMaterial();
		NGUILazyTexture nGUILazyTexture = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
		bool flag = nGUILazyTexture != null;
		if (flag)
		{
			nGUILazyTexture.onRender += new UIDrawCall.OnRenderCallback(this.UpdateMaterial);
			nGUILazyTexture.material = this.mCurMaterial;
		}
		this.mUvAdd = 0f;
		this.mIsPlaying = true;
	}

	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(this.mCurMaterial);
		this.mCurMaterial = null;
	}

	private static Material CreateMaterial()
	{
		Shader shader = NGUIShaderMgr.Load("Unlit/Blend_FlowLight", false);
		bool flag = shader != null;
		Material result;
		if (flag)
		{
			Material material = new Material(shader);
			material.SetTexture("_FlowLightTex", NGUIFlowTexture.gFLOWLIGHT);
			result = material;
		}
		else
		{
			result = null;
		}
		return result;
	}

	private void UpdateMaterial(Material mat)
	{
		bool isPlaying = this.mIsPlaying;
		if (isPlaying)
		{
			this.mUvAdd += this.mUvSpeed;
			mat.SetFloat("_FlowLightOffset", this.mUvStart + this.mUvAdd);
			mat.SetFloat("_IsOpenFlowLight", 1f);
			bool flag = this.mUvAdd >= this.mUvXMax;
			if (flag)
			{
				this.mIsPlaying = false;
				mat.SetFloat("_IsOpenFlowLight", 0f);
				base.Invoke("PlayOnceAgain", this.mTimeInteval);
			}
		}
		else
		{
			mat.SetFloat("_IsOpenFlowLight", 0f);
		}
	}

	public void PlayOnceAgain()
	{
		this.mUvAdd = 0f;
		this.mIsPlaying = true;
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
				this.mCurMaterial = NGUIFlowTexture.CreateMaterial();
			}
			bool flag3 = this.mCurMaterial != null;
			if (flag3)
			{
				this.mCurMaterial.SetTexture("_MainTex", nGUILazyTexture.mainTexture);
			}
		}
	}
}
