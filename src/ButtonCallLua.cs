/*
 * Forwards a UI button click to GameUpdater.DialogButtonClick with the function name stored in
 * luaFunction.
 */
using UnityEngine;
using System;

public class ButtonCallLua : MonoBehaviour
{
    [NonSerialized] public string luaFunction;

    public ButtonCallLua()
    {
    }

    //
    // Public Method
    //
    public void onClick()
    {
        // do call lua
        GameUpdater.DialogButtonClick(luaFunction);
    }
}
