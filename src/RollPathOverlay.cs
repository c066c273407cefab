/*
 * Draws one cell of a path on a grid with a sprite that is chosen and rotated by an orientation
 * code. GetOrientationArray turns a list of cells into one code per cell from the directions
 * entering and leaving it, and Init maps a code to a sprite name and rotation. Awake must run
 * before Init, since it caches the sprite and transform that Init sets. Create spawns a new
 * overlay object under a parent.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;

public class RollPathOverlay : MonoBehaviour
{
    public GameObject pathObject;
    internal UISprite mPathSpr;


    internal Vector2 mPos;
    internal Transform mTrans;

    void Awake()
    {
        mPathSpr = GCOptimize.X_GetComponent<UISprite>(pathObject);
        mTrans = transform;
    }

    /// <summary>
    /// Shifting the code by 4 maps -4..10 onto the cases 0..14: negative codes pick the over-range
    /// line, 1 and 2 straight lines, 3–6 corners and 7–10 half lines for path ends. Code 0 matches
    /// no case, so it leaves a null sprite name and angle 0. The sprite starts fully transparent.
    /// </summary>
    public void Init(int x, int y, int cellSize, int orientation)
    {
        mPos = new Vector2(x, y);
        string spriteName = null;
        float angle = 0f;

        switch (orientation + 4)
        {
            case 0:
                // Code -4; codes -3, -2 and -1 give the same sprite turned by 90, 180 and 270
                // degrees.
                spriteName = "colorline-overrange"; angle = 0;
                break;
            case 1:
                spriteName = "colorline-overrange"; angle = 90;
                break;
            case 2:
                spriteName = "colorline-overrange"; angle = 180;
                break;
            case 3:
                spriteName = "colorline-overrange"; angle = 270;
                break;
            case 5:
                spriteName = "colorline-vertical"; angle = 0;
                break;
            case 6:
                spriteName = "colorline-horizontal"; angle = 0;
                break;
            case 7:
                spriteName = "colorline-round"; angle = 90 + 180;
                break;
            case 8:
                spriteName = "colorline-round"; angle = 90 + 90;
                break;
            case 9:
                spriteName = "colorline-round"; angle = 90;
                break;
            case 10:
                spriteName = "colorline-round"; angle = 0;
                break;
            case 11:
                spriteName = "vertical-half"; angle = 0;
                break;
            case 12:
                spriteName = "horizontal-half"; angle = 0;
                break;
            case 13:
                spriteName = "vertical-half"; angle = 180;
                break;
            case 14:
                spriteName = "horizontal-half"; angle = 180;
                break;
        }
        mPathSpr.alpha = 0f;
        mPathSpr.spriteName = spriteName;
        mPathSpr.MakePixelPerfect();
        mTrans.localEulerAngles = new Vector3(0f, 0f, angle);
    }
    public static int[] GetOrientationArray(SharedList<Vector2> paths)
    {
        // Pads the path with a start marker (-1,0) and an end marker (0,-1), so the loop yields
        // paths.Count + 1 codes, the last one for the end marker itself.
        int[] result = new int[paths.Count + 1];
        SharedList<Vector2> path = SharedList<Vector2>.GetList();
        path.Add(new Vector2(-1, 0));
        for (int i = 0; i < paths.Count; i++)
        {
            path.Add(paths[i]);
        }

        // Collects the indices of cells that appear earlier in the path, which the codes below do
        // not read.
        var cache = new HashSet<Vector2>();
        var loopLine = new HashSet<int>();
        for (int i = 0; i < paths.Count; i++)
        {
            if (cache.Contains(paths[i]) == false)
                cache.Add(paths[i]);
            else
                loopLine.Add(i);
        }


        path.Add(new Vector2(0, -1));
        for (int i = 1; i < path.Count; i++)
        {
            Vector2 last = path[i - 1];
            Vector2 current = path[i];
            // The start value is always replaced in the branch below.
            Vector2 next = Vector3.one * -1;
            if (i + 1 >= path.Count)
            {
                // Only the end marker reaches this case, so it also takes the end branch below.
                next = new Vector2(0, -1);
            }
            else
            {
                next = path[i + 1];
            }
            float current_last_xx = current.x - last.x;
            float current_last_yy = current.y - last.y;

            float next_current_xx = next.x - current.x;
            float next_current_yy = next.y - current.y;

            int orientation = -1;
            // Detects the start marker by its x of -1, which requires that no real cell has x
            // equal to -1.
            if (last.x == -1)
            {
                // Leaving right gives 8 (horizontal half line at 0°), left gives 10, up 9 and down
                // 7.
                if (next_current_xx > 0)
                    orientation = 8;
                else if (next_current_xx < 0)
                    orientation = 10;
                else if (next_current_yy > 0)
                    orientation = 9;
                else if (next_current_yy < 0)
                    orientation = 7;
            }
            else if (next.y == -1)
            {
                if (current_last_xx > 0)
                    orientation = 10;
                else if (current_last_xx < 0)
                    orientation = 8;
                else if (current_last_yy > 0)
                    orientation = 7;
                else if (current_last_yy < 0)
                    orientation = 9;
            }
            else
            {
                // These tests are not exclusive; when several match, the last match wins.
                if (current_last_xx > 0 && next_current_xx > 0)
                {
                    orientation = 2;
                }
                if (current_last_xx < 0 && next_current_xx < 0)
                {
                    orientation = 2;
                }
                if (current_last_yy > 0 && next_current_yy > 0)
                {
                    orientation = 1;
                }
                if (current_last_yy < 0 && next_current_yy < 0)
                {
                    orientation = 1;
                }
                if (current_last_yy > 0 && next_current_xx > 0)
                {
                    orientation = 3;
                }
                if (current_last_xx < 0 && next_current_yy < 0)
                {
                    orientation = 3;
                }
                if (current_last_xx < 0 && next_current_yy > 0)
                {
                    orientation = 4;
                }
                if (current_last_yy < 0 && next_current_xx > 0)
                {
                    orientation = 4;
                }
                if (current_last_yy < 0 && next_current_xx < 0)
                {
                    orientation = 5;
                }
                if (current_last_xx > 0 && next_current_yy > 0)
                {
                    orientation = 5;
                }
                if (current_last_xx > 0 && next_current_yy < 0)
                {
                    orientation = 6;
                }
                if (current_last_yy > 0 && next_current_xx < 0)
                {
                    orientation = 6;
                }
            }

            // No code matched, for example on a reversal or a repeated cell, so fall back to an
            // over-range code from the entering direction; if the cell did not move either, the
            // code stays -1.
            if (orientation == -1)
            {
                if (current_last_xx < 0)
                {
                    orientation = -1;
                }
                if (current_last_xx > 0)
                {
                    orientation = -3;
                }
                if (current_last_yy > 0)
                {
                    orientation = -4;
                }
                if (current_last_yy < 0)
                {
                    orientation = -2;
                }
            }
            // Example: cells (0,0),(1,0),(2,0) give 8 for the start, 2 for the straight middle, 10
            // for the end, and 8 for the end marker (entered moving left from (2,0)).
            result[i - 1] = orientation;
        }
        // Returns the pooled list, so path must not be used after this point.
        SharedList<Vector2>.PutList(path);

        return result;
    }



    public static GameObject Create(GameObject parent)
    {
        // Spawns the overlay prefab as a child of parent.
        return parent.SpawnGameObject("addons/rollfun/PathOverlay");
    }
}
