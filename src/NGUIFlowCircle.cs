/*
 * Animates a flowing light over an NGUILazyTexture. A material using the Unlit/FlowInsideOut
 * shader is given to the texture, and the light offset advances on every onRender callback. When
 * the offset reaches mUvXMax the light is switched off and PlayOnceAgain is scheduled after
 * mTimeInteval seconds, which restarts the sweep.
 */
using UnityEngine;

public class NGUIFlowCircle : MonoBehaviour
{
    /// <summary>
    /// Read only when a material is created, so setting it later does not affect existing
    /// instances.
    /// </summary>
    internal static Texture gFLOWCIRCLE = null;

    internal float mUvStart = 0.0f;
    internal float mUvSpeed = 0.008f;
    internal float mUvXMax = 1f;

    internal Material mCurMaterial;

    private float mUvAdd;
    private bool mIsPlaying = false;

    internal float mTimeInteval = 3f;

    void Awake()
    {
        if (mCurMaterial == null)
        {
            mCurMaterial = CreateMaterial();
        }

        var uiLazy = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);
        if (uiLazy != null)
        {
            uiLazy.onRender += UpdateMaterial;
            uiLazy.material = mCurMaterial;
        }
        mUvAdd = 0;
        mIsPlaying = true;
    }

    void Start()
    {
        RetryTexture();
    }

    void OnDestroy()
    {
        Destroy(mCurMaterial);
        mCurMaterial = null;
    }

    private static Material CreateMaterial()
    {
        Shader shader = NGUIShaderMgr.Load("Unlit/FlowInsideOut");
        if (shader != null)
        {
            Material material = new Material(shader);
            material.SetTexture("_FlowLightTex", gFLOWCIRCLE);
            return material;
        }
        return null;
    }

    void UpdateMaterial(Material mat)
    {
        // The offset grows per render callback, not per second: with the defaults 0.008 and 1, a
        // sweep takes about 125 callbacks.
        if (mIsPlaying == true)
        {
            mUvAdd += mUvSpeed;
            mat.SetFloat("_FlowLightOffset", mUvStart + mUvAdd);
            mat.SetFloat("_IsOpenFlowLight", 1f);
            if (mUvAdd >= mUvXMax)
            {
                mIsPlaying = false;
                mat.SetFloat("_IsOpenFlowLight", 0f);
                // Invoke finds the method by name, so renaming PlayOnceAgain stops the repeat.
                Invoke("PlayOnceAgain", mTimeInteval);
            }
        }
        else
        {
            mat.SetFloat("_IsOpenFlowLight", 0f);
        }
    }

    public void PlayOnceAgain()
    {
        mUvAdd = 0;
        mIsPlaying = true;
    }

    /// <summary>
    /// Copies the lazy texture's current mainTexture into _MainTex, creating the material first if
    /// Awake could not.
    /// </summary>
    public void RetryTexture()
    {
        var uiLazy = GCOptimize.X_GetComponent<NGUILazyTexture>(gameObject);

        if (uiLazy != null)
        {
            if (mCurMaterial == null)
            {
                mCurMaterial = CreateMaterial();
            }

            if (mCurMaterial != null)
            {
                mCurMaterial.SetTexture("_MainTex", uiLazy.mainTexture);
            }
        }
    }
}
