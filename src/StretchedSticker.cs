/*
 * Measures the UI camera's pixel rect, scales it to the UIRoot's active height when pixel
 * adjustment applies, and publishes the result as rawWidth and rawHeight. It then runs the
 * onStretched callbacks followed by the onAfterStretched ones. The sticker components register on
 * these lists from their Awake, so they read the new size in that order. It stretches once in
 * Start and again on screen resize, and in play mode with runOnlyOnce it disables itself after
 * each stretch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class StretchedSticker : MonoBehaviour
{
    /// <summary>
    /// Resize events are ignored until Start has found the camera and the root.
    /// </summary>
    private bool mStarted;

    /// <summary>
    /// The size is 2 x 2 until the first stretch.
    /// </summary>
    [NonSerialized] int mRawWidth = 2;
    [NonSerialized] int mRawHeight = 2;
    [NonSerialized] GameObject mGo;
    [NonSerialized] Rect mPixelRect;
    [NonSerialized] UIRoot mRoot;

    public Camera uiCamera;
    public Vector2 borderPadding = Vector2.zero;

    public bool runOnlyOnce = true;

    /// <summary>
    /// Clear empties only this list; onAfterStretched keeps its handlers.
    /// </summary>
    List<EventDelegate> onStretched = new List<EventDelegate>();
    List<EventDelegate> onAfterStretched = new List<EventDelegate>();

    void Awake()
    {
        mGo = gameObject;
        mPixelRect = new Rect();
        mStarted = false;

        // The static event is unsubscribed in OnDestroy, so a destroyed sticker is not called
        // again.
        UICamera.onScreenResize += this.ScreenSizeChanged;
    }

    void OnDestroy()
    {
        UICamera.onScreenResize -= this.ScreenSizeChanged;
    }

    private void ScreenSizeChanged()
    {
        // Only runOnlyOnce stickers react to resizes, and disabling after the first stretch does
        // not stop this, since the subscription lives until OnDestroy.
        if (mStarted && runOnlyOnce)
        {
            DoStretched();
        }
    }

    void Start()
    {
        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }

        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        mStarted = true;
        DoStretched();
    }

    public void Clear()
    {
        onStretched.Clear();
    }

    public int rawWidth
    {
        get { return mRawWidth; }
    }

    public int rawHeight
    {
        get { return mRawHeight; }
    }
    
    /// <summary>
    /// This is 1 when no UIRoot was found.
    /// </summary>
    public float pixelSize
    {
        get
        {
            float ps = 1f;
            if (mRoot != null) { ps = mRoot.pixelSizeAdjustment; }
            return ps;
        }
    }

    public void SetOnStretched(EventDelegate.Callback del, bool oneShot)
    {
        // Set replaces the list's contents with this single delegate, while Add appends to it.
        EventDelegate.Set(onStretched, del).oneShot = oneShot;
    }

    public void AddOnStretched(EventDelegate.Callback del, bool oneShot)
    {
        EventDelegate.Add(onStretched, del, oneShot);
    }

    public void SetOnAfterStretched(EventDelegate.Callback del, bool oneShot)
    {
        EventDelegate.Set(onAfterStretched, del).oneShot = oneShot;
    }

    public void AddOnAfterStretched(EventDelegate.Callback del, bool oneShot)
    {
        EventDelegate.Add(onAfterStretched, del, oneShot);
    }

    private void DoStretched()
    {
        float pixelAdjustment = 1f;

        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }

        if (uiCamera != null)
        {
            mPixelRect = uiCamera.pixelRect;

            if (mRoot != null)
            {
                pixelAdjustment = mRoot.pixelSizeAdjustment;
            }
        }
        else
        {
            return;
        }

        float width  = mPixelRect.width;
        float height = mPixelRect.height;
        float minDim = mPixelRect.height;

        // With 1920 x 1080 pixels and activeHeight 720, scale is 0.667 and the size becomes 1280 x
        // 720; mRoot is non-null here because pixelAdjustment only changes when a root exists.
        if (pixelAdjustment != 1f && height > 1f)
        {
            float scale = mRoot.activeHeight / minDim;
            width *= scale;
            height *= scale;
        }

        // The padding is removed after scaling, and the result is then floored to whole units.
        width  -= borderPadding.x;
        height -= borderPadding.y;

        mRawWidth  = Mathf.FloorToInt(width);
        mRawHeight = Mathf.FloorToInt(height);

        // Both lists run after rawWidth and rawHeight are updated, so every handler reads the new
        // size.
        if (EventDelegate.IsValid(onStretched)) 
        { 
            EventDelegate.Execute(onStretched);
        }

        if (EventDelegate.IsValid(onAfterStretched))
        {
            EventDelegate.Execute(onAfterStretched);
        }

        // Only in play mode; in edit mode the component stays enabled.
        if (runOnlyOnce && Application.isPlaying)
        {
            enabled = false;
        }
    }
}
