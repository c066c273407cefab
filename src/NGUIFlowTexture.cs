/*
 * Drives a repeating light sweep across a sibling NGUILazyTexture. Awake builds a material from
 * the flow-light shader, gives it to the widget and subscribes UpdateMaterial to the widget's
 * render callback. Each render advances the sweep offset. When the offset reaches mUvXMax, the
 * effect is switched off and PlayOnceAgain is scheduled after mTimeInteval seconds, which restarts
 * the cycle. RetryTexture copies the widget's current texture into the material.
 */
using UnityEngine;

public class NGUIFlowTexture : MonoBehaviour
{
	internal float mUvStart;

	/// <summary>
	/// Added to mUvAdd on every render; with the defaults 0.008 and 0.5 a sweep takes about 63
	/// renders, since 62 steps only reach 0.496.
	/// </summary>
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
		NGUILazyTexture lazyTexture = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
		if (lazyTexture != null)
		{
			lazyTexture.onRender += new UIDrawCall.OnRenderCallback(this.UpdateMaterial);
			lazyTexture.material = this.mCurMaterial;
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
		Material result;
		if (shader != null)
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
		if (this.mIsPlaying)
		{
			this.mUvAdd += this.mUvSpeed;
			mat.SetFloat("_FlowLightOffset", this.mUvStart + this.mUvAdd);
			mat.SetFloat("_IsOpenFlowLight", 1f);
			if (this.mUvAdd >= this.mUvXMax)
			{
				// Clearing mIsPlaying sends later renders to the else branch, which holds the
				// effect off until the Invoke fires.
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
		NGUILazyTexture lazyTexture = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
		if (lazyTexture != null)
		{
			if (this.mCurMaterial == null)
			{
				this.mCurMaterial = NGUIFlowTexture.CreateMaterial();
			}
			if (this.mCurMaterial != null)
			{
				this.mCurMaterial.SetTexture("_MainTex", lazyTexture.mainTexture);
			}
		}
	}
}
