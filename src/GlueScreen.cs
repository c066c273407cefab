/*
 * Sets up the screen shown while the game loads. Awake points the shared M5UI2DParent state at
 * this object's canvas, UIRoot and UICamera, then acts on the mode copied from glue_conf_s. In the
 * k_acct_app1st mode a coroutine loads the GlueScreen prefab, shows it as a background frame and
 * raises SCENE_ACCOUNT_LOGIN. OnDestroy resets the mode and clears the shared state.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// C#搭的一个场景，用来扣着游戏的, 加载LuaMain不至于黑屏
/// </summary>
public class GlueScreen : MonoBehaviour
{
    public const int k_0 = 0;

    /// <summary>
    /// Mode used by the next Awake; it survives destruction, while glue_conf is the live copy reset
    /// to k_0 in OnDestroy.
    /// </summary>
    public static int glue_conf_s = k_acct_app1st;
    /// <summary>
    /// 已登录过用户启动游戏
    /// </summary>
    public const int k_acct_app1st = 11000;
    /// <summary>
    /// 语言切换
    /// </summary>
    public const int k_l10n_change = 2;
    public static int glue_conf = 1;

    static Transform STrans;

    private void Awake()
    {
        STrans = gameObject.transform;

        M5UI2DParent.Clear();

        M5UI2DParent.ParentCanvas = this.gameObject;

        var uiroot = STrans.X_GetComponent<UIRoot>();
        if (uiroot != null)
        {
            M5UI2DParent.AdaptNGUIPortrait(uiroot);
        }

        var camera = STrans.GetComponentInChildren<UICamera>();

        M5UI2DParent.NGUICamera = camera;

        glue_conf = glue_conf_s;

        Init();
    }

    private void Init()
    {
        // k_l10n_change does nothing here, and neither does any value other than k_acct_app1st.
        switch (glue_conf)
        {
            case k_l10n_change:
                break;
            case k_acct_app1st:
                GlueScreenToACCOUNT();
                break;
        }
    }

    private void OnDestroy()
    {
        glue_conf = k_0;

        STrans = null;
        M5UI2DParent.NGUICamera = null;
        M5UI2DParent.ParentCanvas = null;

        M5UI2DParent.Clear();
    }

    internal const string GxPREFAB = "addons/glue/GlueScreen";
    void GlueScreenToACCOUNT()
    {
        this.StartCoroutine(GlueScreenStartGame());
    }

    IEnumerator GlueScreenStartGame()
    {
        GameObject asset = Waste.AssetBundleManager.Load<GameObject>(GxPREFAB);
        if (asset == null)
        {
            yield break;
        }

        // Waits one frame before creating the frame; glue_conf is read again afterward, and the
        // event is sent only in the k_acct_app1st mode.
        yield return null;

        if (asset != null)
        {
            LuaCSFrame frame = M5UI2DParent.GetOrCreateFrame("Backstage.glue",
                                                             asset);

            frame.SetFrameStrata((int)NGUIFrameStrata.BACKGROUND);
            frame.BringToFront(0f);

            if (GlueScreen.glue_conf == GlueScreen.k_acct_app1st)
            {
                M5UI2DParent.CallOnEvent("SCENE_ACCOUNT_LOGIN");
            }
        }
    }
}
