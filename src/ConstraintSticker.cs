/*
 * Sizes and lays out a scroll view from two marker objects once a StretchedSticker has finished
 * stretching. DoSticker runs through the container's after-stretched callbacks. It converts the
 * top and bottom markers into local space, sets the clip region, the drag area, the hide bar and
 * the tab position from the gap between them, and then hides the markers. It needs an M3SVSettings
 * on the same object, and the scroll view is found from the parents of its tabGo.
 */
using UnityEngine;
using System;

public class ConstraintSticker : MonoBehaviour
{
    /// <summary>
    /// The low byte picks the axis and bit 0x10000 marks the centered variant, so masking with 255
    /// maps HorizontalCenter to Horizontal and VerticalCenter to Vertical.
    /// </summary>
    public enum Constraint
    {
        None                = 0,
        Horizontal          = 0x00000001,
        Vertical            = 0x00000002,
        HorizontalCenter    = 0x00010001,
        VerticalCenter      = 0x00010002,
    }

    /// <summary>
    /// Corner markers whose world positions mark the scroll area; DoSticker deactivates both after
    /// measuring them.
    /// </summary>
    public GameObject kTopPosition;
    public GameObject kBottomPosition;
    public Constraint kConstraint;

    public GameObject widgetContainer;
    [NonSerialized] GameObject mGo;
    [NonSerialized] M3SVSettings mSvSettings;
    [NonSerialized] StretchedSticker mSticker;
    [NonSerialized] Transform mTrans;

    /// <summary>
    /// Length of the tab strip along the scroll axis, taken from the clip extent when computing the
    /// tab offset.
    /// </summary>
    public int spacing = 210;

    /// <summary>
    /// DoSticker is added to the after-stretched list, so it runs after every onStretched handler
    /// on the container, and it is one-shot whenever the container runs only once.
    /// </summary>
    void Awake()
    {
        mGo = gameObject;
        mTrans = transform;
        mSvSettings = mGo.GetComponent<M3SVSettings>();

        if (widgetContainer != null)
        {
            mSticker = widgetContainer.GetComponent<StretchedSticker>();

            if (mSticker != null)
            {
                bool oneShot = mSticker.runOnlyOnce;
                mSticker.AddOnAfterStretched(new EventDelegate.Callback(DoSticker), oneShot);
            }
        }
    }
    protected void OnEnable() { }
    protected void OnDisable() { }
    void Start() { }

    public void DoSticker()
    {
        // Without M3SVSettings on this object the call does nothing, and the markers stay active.
        if(mSvSettings != null)
        {
            Vector3 top_pos    = kTopPosition.transform.position;
            Vector3 bottom_pos = kBottomPosition.transform.position;

            // Both markers are taken into this transform's local space, so the clip and drag sizes
            // below are in local units.
            Vector3 top = mTrans.InverseTransformPoint(top_pos);
            Vector3 bottom = mTrans.InverseTransformPoint(bottom_pos);

            // Center is floored per axis, e.g. top (-100, 50) and bottom (101, -51) give (0.5,
            // -0.5) and then (0, -1).
            Vector2 center = (top+bottom) * 0.5f;
            center.x = Mathf.FloorToInt(center.x);
            center.y = Mathf.FloorToInt(center.y);

            if (mSvSettings.TopSticker != null)
            {
                // stock sv position sticker
                mSvSettings.TopSticker.localPosition = center;
            }

            // top left ---- bottom right
            int rawWidth  = Mathf.Abs(Mathf.CeilToInt(top.x - bottom.x));
            int rawHeight = Mathf.Abs(Mathf.CeilToInt(top.y - bottom.y));

            // The sizes are absolute ceilings of the marker differences, e.g. top.x -100 and
            // bottom.x 101.5 give ceil(-201.5) = -201, so the width is 201.
            SetConstraintScroll(rawWidth, rawHeight, (int)kConstraint);

            // The markers are deactivated once measured; their transforms can still be read if
            // DoSticker runs again.
            NGUITools.SetActiveSelf(kTopPosition.gameObject, false);
            NGUITools.SetActiveSelf(kBottomPosition.gameObject, false);
        }
    }

    void SetConstraintScroll(int rawWidth, int rawHeight, int constraint)
    {
        // Returns early because the scroll view is looked up from tabGo's parents.
        if (mSvSettings.tabGo == null) return;

        M3UIScrollView svInst = mSvSettings.tabGo.GetComponentInParent<M3UIScrollView>();

        if (svInst != null)
        {
            int con = constraint & 255;

            if (con == (int)Constraint.Horizontal)
            {
                // The clip region is centered on the panel origin and spans the measured width and
                // height.
                Vector4 clip_pos = new Vector4(0f, 0f, rawWidth, rawHeight);

                svInst.panel.baseClipRegion = clip_pos;

                if (mSvSettings.dragInst != null)
                {
                    // The drag area gets 20 extra units across the scroll axis.
                    mSvSettings.dragInst.size = new Vector3(rawWidth, rawHeight + 20, 0);
                }

                // recall to inc - dec.
                float spacing_pad = -1f * Mathf.Floor((clip_pos.z - spacing) * 0.5f);

                // pad for hide
                float hide_pad = -1f * Mathf.Floor(((clip_pos.z - 4f) * 0.5f) + spacing_pad);

                // With rawWidth 800 and spacing 210, spacing_pad is -floor(295) = -295 and
                // hide_pad is -floor(398 - 295) = -103, so the bar sits at x -103 and an
                // uncentered tab at x -295.
                if (mSvSettings.hideBarIn != null)
                {
                    Vector3 hide_pos = new Vector3(hide_pad, 0f, 0f);

                    mSvSettings.hideBarIn.cachedTransform.localPosition = hide_pos;
                    // A 2-unit-high bar spanning the full clip width.
                    mSvSettings.hideBarIn.SetDimensions(rawWidth, 2);
                }

                if (mSvSettings.tabGo != null)
                {
                    mSvSettings.tabGo.localScale = Vector3.one;

                    // The unmasked value is tested here, so only HorizontalCenter puts the tab at
                    // the origin.
                    if (constraint == (int)Constraint.HorizontalCenter)
                    {
                        // center
                        mSvSettings.tabGo.localPosition = Vector3.zero;
                    }
                    else
                    {
                        Vector3 tab_pos = new Vector3(spacing_pad, 0f, 0f);
                        mSvSettings.tabGo.localPosition = tab_pos;
                    }

                    // The base position is saved after the tab has been placed, and then the view
                    // is restricted to its bounds.
                    svInst.SaveBasePosition();
                    svInst.RestrictWithinBounds(false);
                }
            }
            else if (con == (int)Constraint.Vertical)
            {
                // Mirrors the horizontal branch on the Y axis, with the signs of both pads
                // reversed.
                Vector4 clip_pos = new Vector4(0f, 0f, rawWidth, rawHeight);

                svInst.panel.baseClipRegion = clip_pos;

                if (mSvSettings.dragInst != null)
                {
                    mSvSettings.dragInst.size = new Vector3(rawWidth + 20, rawHeight, 0);
                }

                // recall to inc - dec.
                float spacing_pad = Mathf.Floor((clip_pos.w - spacing) * 0.5f);

                // pad for hide
                float hide_pad = Mathf.Floor(((clip_pos.w - 4f) * 0.5f) - spacing_pad);

                // With rawHeight 600 and spacing 210, spacing_pad is floor(195) = 195 and hide_pad
                // is floor(298 - 195) = 103.
                if (mSvSettings.hideBarIn != null)
                {
                    Vector3 hide_pos = new Vector3(0f, hide_pad, 0f);

                    mSvSettings.hideBarIn.cachedTransform.localPosition = hide_pos;
                    // A 2-unit-wide bar spanning the full clip height.
                    mSvSettings.hideBarIn.SetDimensions(2, rawHeight);
                }

                if (mSvSettings.tabGo != null)
                {
                    mSvSettings.tabGo.localScale = Vector3.one;

                    if (constraint == (int)Constraint.VerticalCenter)
                    {
                        // center
                        mSvSettings.tabGo.localPosition = Vector3.zero;
                    }
                    else
                    {
                        Vector3 tab_pos = new Vector3(0f, spacing_pad, 0f);
                        mSvSettings.tabGo.localPosition = tab_pos;
                    }

                    svInst.SaveBasePosition();
                    svInst.RestrictWithinBounds(false);
                }
            }
        }
    }
}
