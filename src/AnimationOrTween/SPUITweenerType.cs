/*
 * Play direction and legacy enable/disable conditions for tweeners. Reverse is -1 and Forward is
 * 1, so the sign gives the direction; Toggle sits at 0.
 */
using UnityEngine;
using DG.Tweening;





namespace AnimationOrTween
{
    public enum Direction : int
    {
        Reverse = -1,
        Toggle,
        Forward,
    }

    // Legacy functionality
    public enum EnableCondition : int
    {
        DoNothing = 0,
        EnableThenPlay,
        IgnoreDisabledState,
    }

    // Legacy functionality
    public enum DisableCondition : int
    {
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }
}
