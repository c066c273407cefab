/*
 * Holds the current game type for all code, starting as STAR.
 */
using RollData;
using UnityEngine;

public static class RollGameMode
{
    public static RollGameType mGameInt;

    static RollGameMode()
    {
        mGameInt = RollGameType.STAR;
    }
}
