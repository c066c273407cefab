/*
 * Sizes this object's UIWidget and, optionally, its box collider to a StretchedSticker container's
 * stretched size. DoSticker is registered on the container's onStretched list. It subtracts
 * borderPadding, scales by the container's local scale and adds 8 units. The size goes to a 3D
 * collider, or else a 2D one, and is then written to the widget.
 */
using UnityEngine;
using System;

public class ResizeBoxSticker : MonoBehaviour
{
    public GameObject widgetContainer;
    public bool autoResizeBoxCollider;

    [NonSerialized] GameObject mGo;
    [NonSerialized] UIWidget mWidget;
    [NonSerialized] BoxCollider mCollider;
    [NonSerialized] BoxCollider2D mCollider2D;
    [NonSerialized] StretchedSticker mSticker;

    public Vector2 borderPadding = Vector2.zero;

    void Awake()
    {
        mGo = gameObject;
        mCollider = mGo.GetComponent<BoxCollider>();
        mCollider2D = mGo.GetComponent<BoxCollider2D>();
        mWidget = mGo.GetComponent<UIWidget>();

        if (widgetContainer != null)
        {
            mSticker = widgetContainer.GetComponent<StretchedSticker>();

            if(mSticker != null)
            {
                bool oneShot = mSticker.runOnlyOnce;
                // This uses onStretched, so it runs before any after-stretched handlers on the
                // same container.
                mSticker.AddOnStretched(new EventDelegate.Callback(DoSticker), oneShot);
            }
        }
    }

    protected void OnEnable() { }
    protected void OnDisable() { }
    protected void Start() {}

    public void DoSticker()
    {
        if (mSticker == null)
        {
            mSticker = widgetContainer == null ? null : widgetContainer.GetComponent<StretchedSticker>();
        }

        int resize_w = 2, resize_h = 2;

        if (widgetContainer != null && mSticker != null)
        {
            Transform w_tr  = widgetContainer.transform;
            Vector3 w_scale = w_tr.localScale;

            float width  = mSticker.rawWidth  - borderPadding.x;
            float height = mSticker.rawHeight - borderPadding.y;

            // For example, rawWidth 1280, borderPadding.x 40 and scale 1 give 8 + 1240 = 1248.
            resize_w = 8 + Mathf.RoundToInt(width * w_scale.x);
            resize_h = 8 + Mathf.RoundToInt(height * w_scale.y);
        }
        else
        {
            return;
        }

        // A BoxCollider takes precedence; the 2D collider is sized only when there is no 3D one.
        if (autoResizeBoxCollider)
        {
            if(mCollider != null)
            {
                mCollider.size = new Vector3(resize_w, resize_h);

                if(mWidget != null)
                {
                    // The collider is offset from the widget pivot to the widget's middle, e.g. a
                    // bottom-left pivot (0, 0) with size 1248 x 728 gives center (624, 364), and a
                    // centered pivot gives (0, 0).
                    Vector2 center = new Vector2(0.5f, 0.5f) - mWidget.pivotOffset;
                    // The existing depth of the collider center is kept.
                    float z = mCollider.center.z;
                    mCollider.center = new Vector3(center.x * resize_w, center.y * resize_h, z);
                }
            }
            else if(mCollider2D != null)
            {
                mCollider2D.size = new Vector2(resize_w, resize_h);

                if(mWidget != null)
                {
                    Vector2 center = new Vector2(0.5f, 0.5f) - mWidget.pivotOffset;
                    mCollider2D.offset = new Vector2(center.x * resize_w, center.y * resize_h);
                }
            }
        }

        // This runs whether or not autoResizeBoxCollider is set, so the widget is always resized.
        if (mWidget != null)
        {
            // do not apply collider size changed
            mWidget.autoResizeBoxCollider = false;

            // apply widget size
            mWidget.width  = resize_w;
            mWidget.height = resize_h;
        }
    }
}
