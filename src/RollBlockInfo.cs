/*
 * Serializable level layout: an array of blocks plus a cell size. It transposes block coordinates
 * in place, finds the first home or destination block, reads the home block's start direction and
 * position, and guesses the play mode from block health.
 */
using System;
using System.Collections.Generic;
using UnityEngine; 
 

[Serializable]
public class RollBlockInfo
{
    public RollData.BLOCK[] mBlocks;
    public int mCellSize = -1;

    internal List<RollData.BLOCK> footprint;

    /// <summary>
    /// Swaps x and y of every block in place, mirroring the layout across its diagonal; a second
    /// call restores it.
    /// </summary>
    internal void FlipXY() {
        for (int i = 0, imax = mBlocks.Length; i < imax; ++i) {
            int oldX = mBlocks[i].x;
            int oldY = mBlocks[i].y;
            mBlocks[i].x = oldY;
            mBlocks[i].y = oldX;
        }
    }
    /// <summary>
    /// Returns the first block marked home, or null if there is none; GetGoal does the same for the
    /// destination.
    /// </summary>
    internal RollData.BLOCK GetHome()
    {
        foreach (var item in mBlocks)
        {
            if (item.isHome)
            {
                return item;
            }
        }
        return null;
    }
    internal RollData.BLOCK GetGoal()
    {
        foreach (var item in mBlocks)
        {
            if (item.isDestination)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the first home block with x &gt;= 0 whose orientationFinal is 7, 8, 9 or 10, meaning
    /// top, right, down or left. Other values are passed over, and NONE is returned if nothing
    /// matches.
    /// </summary>
    internal RollDirInt GetHomeDir()
    {
        for (int i = 0; i < mBlocks.Length; i++)
        {
            if (mBlocks[i].isHome == true && mBlocks[i].x >= 0)
            { 
                int value = mBlocks[i].orientationFinal;

                if (value == 10)
                {
                    return RollDirInt.LEFT;
                }
                else if (value == 7)
                {
                    return RollDirInt.TOP;
                }
                else if (value == 8)
                {
                    return RollDirInt.RIGHT;
                }
                else if (value == 9)
                {
                    return RollDirInt.DOWN;
                }
            }
        }

        return RollDirInt.NONE;
    }

    /// <summary>
    /// Unlike GetHome, this skips home blocks with negative x, and returns (-1, -1) when none
    /// qualifies.
    /// </summary>
    internal Vector2 GetHomePos()
    {
        for (int i = 0; i < mBlocks.Length; i++)
        {
            if (mBlocks[i].isHome && mBlocks[i].x >= 0)
            {
                return new Vector2(mBlocks[i].x,  mBlocks[i].y);
            }
        }

        return Vector3.one * -1f; 
    } 

    /// <summary>
    /// A home block with health returns RUNOFF at once, even after a single-way block with health.
    /// Otherwise a single-way block with health gives LONGSTOP, and NORMAL is the default; null
    /// entries are skipped.
    /// </summary>
    internal RollPathPlay GuessPlay()
    {
        int blockCount = mBlocks.Length;
        RollPathPlay guessed = RollPathPlay.NORMAL;

        for (int i = 0; i < blockCount; i++)
        {
            if (mBlocks[i] == null)
            {
                continue;
            }

            if (mBlocks[i].health > 0)
            {
                if (mBlocks[i].isHome)
                {
                    return RollPathPlay.RUNOFF;
                }else if (mBlocks[i].IsSingleWay == true)
                {
                    guessed = RollPathPlay.LONGSTOP;
                }
            }
        }


        return guessed;
        
    } 
}
