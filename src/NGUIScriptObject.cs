/*
 * Byte codes for the UI widget kinds a script can drive and the input events it can handle. The
 * widget codes skip 5, 7 and 8.
 */
using UnityEngine;
using LuaInterface;

public enum NGUIScriptObject : byte
{
    None = 0,
    Button = 1,
    InputField,
    Slider,
    FontString,
    CheckButton = 6,
    NGUITexture = 9,
    GameObject = 10,
}
//script handle
public enum NGUIScriptHandler : byte
{
    OnClick = 0,
    OnPointerDown,
    OnPointerUp,

    OnSelect,
    OnUpdateSelect,
    OnPointerEnter,
    OnPointerExit,
    OnDragStart,
    OnDrag,
    OnDragStop,

    OnDragDropStart,
    OnDragDropRelease,

    OnTooltip,
    
}
