/*
 * Moves this object so that its local x, y or both match a marker object, after a StretchedSticker
 * container has stretched. DoSticker runs from the container's after-stretched callbacks or from
 * the context menu. It converts the marker's world position into the parent's space, copies the
 * axes that tackingInt selects, and deactivates the marker.
 */
using UnityEngine;
using System;

public class NGUIPhotoTack : MonoBehaviour
{
    /// <summary>
    /// Horizontal copies x, Vertical copies y, Nail copies both, and None moves nothing.
    /// </summary>
    public enum Tacking
    {
        None          = 0,
        Horizontal      ,
        Vertical        ,
        Nail            ,
    }

    public GameObject tackPosition;
    public Tacking tackingInt;

    public GameObject widgetContainer;
    [NonSerialized] StretchedSticker mSticker;
    [NonSerialized] Transform mTrans;

    public NGUIPhotoTack(){}

    void Awake()
    {
        mTrans = transform;

        if (widgetContainer != null)
        {
            mSticker = widgetContainer.GetComponent<StretchedSticker>();

            if(mSticker != null)
            {
                bool oneShot = mSticker.runOnlyOnce;
                mSticker.AddOnAfterStretched(new EventDelegate.Callback(DoSticker),oneShot);
            }
        }
    }

    /// <summary>
    /// The context menu entry lets the alignment be run by hand from the inspector.
    /// </summary>
    [ContextMenu("RunWithReset")]
    private void DoSticker()
    {
        if (mTrans != null)
        {
            Vector3 tacking_pos = mTrans.localPosition;

            // The marker's world position goes into the parent's space so it is comparable with
            // localPosition; with no parent the current position is kept, so nothing moves.
            if (mTrans.parent != null)
            {
                tacking_pos = tackPosition.transform.position;
                tacking_pos = mTrans.parent.InverseTransformPoint(tacking_pos);
            }

            // The marker is hidden after it has been read, even when tackingInt is None.
            tackPosition.gameObject.SetActive(false);

            Vector3 pos = mTrans.localPosition;

            if (tackingInt == Tacking.Horizontal || tackingInt == Tacking.Nail)
            {
                pos.x = tacking_pos.x;
            }

            if (tackingInt == Tacking.Vertical || tackingInt == Tacking.Nail)
            {
                pos.y = tacking_pos.y;
            }

            mTrans.localPosition = pos;
        }
    }
}
