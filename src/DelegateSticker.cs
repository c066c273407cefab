/*
 * Places this object at a chosen side or corner of a rectangle derived from a StretchedSticker
 * container. DoSticker is registered on the container's onStretched list. It builds a rect of the
 * container's stretched size, centered on the container's local position and scaled by its local
 * scale. It then picks the anchor point for side, adds borderPadding, rounds, and writes the
 * result as this object's local position.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DelegateSticker : MonoBehaviour
{
    /// <summary>
    /// Chooses the anchor point; None falls through to the minimum x and minimum y, the same as
    /// BottomLeft.
    /// </summary>
    public enum Side
    {
        None        = 0,
        Top			= 1,
        Bottom		= 2,
        Left		= 3,
        Right		= 4,
        Center		= 5,
        TopLeft     = 6,
        TopRight    = 7,
        BottomLeft  = 8,
        BottomRight = 9,
    }

    public GameObject widgetContainer;

    Transform mTrans;
    /// <summary>
    /// The container's stretched area, recomputed on each DoSticker call.
    /// </summary>
    Rect mPadRect;
    StretchedSticker mSticker;

    public Side side;

    public bool applySafeArea = true;
    public Vector2 borderPadding = Vector2.zero;

    void Awake()
    {
        mTrans = transform;
        mPadRect = new Rect();

        if (widgetContainer != null)
        {
            mSticker = widgetContainer.GetComponent<StretchedSticker>();

            if(mSticker != null)
            {
                bool oneShot = mSticker.runOnlyOnce;
                // This uses onStretched, so the handler runs before any after-stretched handlers
                // on the same container.
                mSticker.AddOnStretched(new EventDelegate.Callback(DoSticker), oneShot);
            }
        }
    }
    protected void OnEnable() 
    {
        mTrans = transform;
    }

    protected void OnDisable() 
    {

    }

    protected void Start()
    {
        
    }

    /// <summary>
    /// 스티커 프로시져.
    /// </summary>
    public void DoSticker()
    {
        // Looks the sticker up again if Awake found none, so a direct call can still work.
        if(mSticker == null)
        {
            mSticker = (widgetContainer != null) ? widgetContainer.GetComponent<StretchedSticker>() : null;
        }
        
        if (widgetContainer != null && mSticker != null)
        {
            Transform w_tr     = widgetContainer.transform;
            Vector3 w_scale    = w_tr.localScale;
            Vector3 w_pos      = w_tr.localPosition;

            Vector3 pad_pos = new Vector3(0.5f, 0.5f, 1f);
            // pad_pos becomes (-0.5, -0.5), so the rect's minimum corner lies half the scaled size
            // below and left of the container, e.g. width 1280 at scale 1 gives xMin = w_pos.x -
            // 640.
            pad_pos.x--; pad_pos.y--;

            float width  = (float)mSticker.rawWidth;
            float height = (float)mSticker.rawHeight;

            pad_pos.x *= width * w_scale.x;
            pad_pos.y *= height * w_scale.y;

            mPadRect.x = w_pos.x + pad_pos.x;
            mPadRect.y = w_pos.y + pad_pos.y;

            mPadRect.width  = width * w_scale.x;
            mPadRect.height = height * w_scale.y;
        }
        else
        {
            // Without a container or sticker the position is left untouched.
            return;
        }

        // pad is zero, so the pad terms below have no effect and x, y reduce to the rect's center.
        Vector4 pad = Vector4.zero;

        float x = (mPadRect.xMin + mPadRect.xMax + pad.x - pad.z) * 0.5f;
        float y = (mPadRect.yMin + mPadRect.yMax - pad.y + pad.w) * 0.5f;

        float z = mTrans.localPosition.z;

        Vector3 stick_pos = new Vector3(x, y, 0);

        // Center keeps both center coordinates; every other side picks x and y independently, e.g.
        // Left gives (xMin, center y).
        if (side != Side.Center)
        {
            if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight)
            {
                stick_pos.x = mPadRect.xMax - pad.z;
            }
            else if (side == Side.Top || side == Side.Center || side == Side.Bottom)
            {
                stick_pos.x = x;
            }
            else
            {
                stick_pos.x = mPadRect.xMin + pad.x;
            }

            if (side == Side.Top || side == Side.TopRight || side == Side.TopLeft)
            {
                stick_pos.y = mPadRect.yMax - pad.y;
            }
            else if (side == Side.Left || side == Side.Center || side == Side.Right)
            {
                stick_pos.y = y;
            }
            else
            {
                stick_pos.y = mPadRect.yMin + pad.w;
            }
        }

        // The border padding is added after the anchor is chosen, and the result is rounded to
        // whole units.
        stick_pos.x += borderPadding.x;
        stick_pos.y += borderPadding.y;

        stick_pos.x = Mathf.Round(stick_pos.x);
        stick_pos.y = Mathf.Round(stick_pos.y);
        // The current z is kept, only rounded.
        stick_pos.z = Mathf.Round(z);

        // Writes only on a change, which avoids marking the transform dirty on repeated calls.
        if (mTrans.localPosition != stick_pos)
        {
            mTrans.localPosition = stick_pos;
        }
    }
}
