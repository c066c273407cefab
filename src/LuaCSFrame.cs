/*
 * A Lua-backed UI frame that layers its panels through a pooled FrameStrataInt taken in Awake and
 * returned by DOFadeInDestroy. It moves between front and back by setting local z. The back move
 * also records a time from xd_gameware.GetCurTime().
 */
using UnityEngine;
using DG.Tweening;

public class LuaCSFrame : LuaToVariables
{
    /// <summary>
    /// int.MaxValue while in front; BringToBack stores the current time.
    /// </summary>
    private int FadeOutTime = int.MaxValue;

    public bool BeCreate { get; set; }

    public int GetFadeTime() { return FadeOutTime; }

    int mDepthInBackground = 0;
    public bool BACKGROUND
    {
        get
        {
            return mDepthInBackground == 1;
        }
    }

    void Awake()
    {
        Init();
        mStrata = FrameStrataInt.GetStrata();
        mStrata.Init(gameObject);
        CallOnLoadFunction();
    }

    FrameStrataInt mStrata;
    public void SetFrameStrata(int frameStrata)
    {
        if (mStrata == null)
            return;
        mStrata.frameStrata = frameStrata;
    }

    public int GetFrameStrata()
    {
        // Without a strata object, the getter reports 1 here but 0 for the level.
        if (mStrata == null)
            return 1;
        return mStrata.frameStrata;
    }

    public void SetFrameLevel(int depth)
    {
        if (mStrata == null)
            return;
        mStrata.frameLevel = depth;
    }

    public int GetFrameLevel()
    {
        if (mStrata == null)
            return 0;
        return mStrata.frameLevel;
    }

    public void BringToFront(float val)
    {
        BeDepthTweening(val);
        FadeOutTime = int.MaxValue;
        mDepthInBackground = 0;
    }

    public void BringToBack()
    {
        Camera cam = M5UI2DParent.NGUICamera.cachedCamera;
        BeDepthTweening(cam.farClipPlane + 1);
        FadeOutTime = xd_gameware.GetCurTime();
        mDepthInBackground = 1;
    }

    void BeDepthTweening(float val)
    {
        float height = 640;
        UIRoot root = M5UI2DParent.GetNGUIRoot();
        if (root != null)
        {
            height = root.activeHeight;
        }
        // Z is half the root's active height times val; with the 640 default and val 2, z is 640.
        float add = height * val * 0.5f;
        Transform kTransform = transform;
        kTransform.localPosition = new Vector3(0, 0, add);
    }

    public void DOFadeInDestroy()
    {
        if (mStrata != null)
        {
            FrameStrataInt.PutStrata(mStrata);
            mStrata = null;
        }
    }
}
