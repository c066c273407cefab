/*
 * Exposes NGUI UILabel to Lua under the class name FontString. Register binds Lua names to static
 * callbacks, some of them shared with the script-object and game-object bindings. Each callback
 * reads its arguments from the Lua stack through LuaRgsHelper, checks their types, updates the
 * label and returns how many values it pushed back to Lua. GetFontString sits outside that
 * registration and finds a label on a game object or on one of its children.
 */
using System;
using UnityEngine;
using LuaInterface;

namespace NGUI.ToLua
{
    public class LuaToFontString
    {
        const string TypeOfFontString = "FontString";
        public LuaToFontString()
        {
			
        }

        public static void Register(IntPtr L)
        {
            // Functions and properties are registered inside this using block, while rgsObject is
            // alive.
            using (LuaRgsHelper.RgsObject rgsObject = LuaRgsHelper.RgsClass<UILabel, Component>(TypeOfFontString))
            {
                LuaRgsHelper.FunctionX("SetVisible", LuaToScriptObject.SetVisible);
                LuaRgsHelper.FunctionX("SetTextHeight", SetTextHeight);
                LuaRgsHelper.FunctionX("SetBitmapFont", SetBitmapFont);
                LuaRgsHelper.FunctionX("SetPosition", LuaToGameObject.GO_SetPosition);
                LuaRgsHelper.FunctionX("GetPosition", LuaToGameObject.GO_GetPosition);
                LuaRgsHelper.FunctionX("SetTextColor", SetTextColor);
                LuaRgsHelper.FunctionX("GetLeftPad", TOLUA_GetLeftPad);


                LuaRgsHelper.PropertyX("supportRichText", get_supportRichText, set_supportRichText);
                LuaRgsHelper.PropertyX("text", get_Text, set_Text);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetBitmapFont(IntPtr L)
        {
            // Slot 1 must be the label and slot 2 a game object. If that object has no UIFont, the
            // label keeps its current font and no error is raised.
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(UILabel), typeof(GameObject)))
            {
                UILabel uiLabel = LuaRgsHelper.Get<UILabel>(1);
                GameObject go = LuaRgsHelper.GetGameObject(2);
				UIFont uiFont = GCOptimize.X_GetComponent<UIFont>(go);
                if(uiFont != null)
                    uiLabel.bitmapFont = uiFont;
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: FontString:SetBitmapFont");
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int get_supportRichText(IntPtr L)
        {
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int set_supportRichText(IntPtr L)
        {
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int SetTextHeight(IntPtr L)
        {
            string validUsage = "Usage: SetTextHeight(\"fontHeight\")";
            LuaRgsHelper.luaL_argcheck(L, 2, validUsage);
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(UILabel), typeof(System.Single)))
            {
                UILabel uiLabel = LuaRgsHelper.Get<UILabel>(1);
                float nHeight = LuaRgsHelper.Get<float>(2);
                // The float height is floored to an integer font size; for example, 18.7 becomes
                // 18 and 12.0 stays 12.
                uiLabel.fontSize = Mathf.FloorToInt(nHeight);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: FontString:SetTextHeight");
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int SetTextColor(IntPtr L)
        {
            string validUsage = "Usage: SetTextColor(\"textColor\")";
            LuaRgsHelper.luaL_argcheck(L, 2, validUsage);
            // Slot 2 must be a Color, and it is read through LuaScriptMgr.GetColor rather than the
            // generic getter.
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(UILabel), typeof(UnityEngine.Color)))
            {
                UILabel uiLabel = LuaRgsHelper.Get<UILabel>(1);
                uiLabel.color = LuaScriptMgr.GetColor(L, 2);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: FontString:SetTextColor");
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int TOLUA_GetLeftPad(IntPtr L)
        {
            // One value is pushed on both paths: half the label width on success, or 0 after the
            // error is reported.
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(UILabel)))
            {
                UILabel uiLabel = LuaRgsHelper.Get<UILabel>(1);
                LuaRgsHelper.Put(uiLabel.width/2);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: FontString:GetLeftPad");
                LuaRgsHelper.Put(0);
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int set_Text(IntPtr L)
        {
            // A null result means slot 1 did not yield a UILabel. A table there gets an
            // unknown-member error; any other value gets the nil-index error.
            UILabel obj = LuaRgsHelper.Get<UILabel>(1);
            if (obj == null)
            {
                LuaTypes types = LuaDLL.lua_type(L, 1);

                if (types == LuaTypes.LUA_TTABLE)
                {
                    LuaDLL.luaL_error(L, "Unknown member name text");
                }
                else
                {
                    LuaDLL.luaL_error(L, "Attempt to index text on a nil value");
                }
            }
            else
            {
                // The new text is read from slot 3, not slot 2.
                obj.text = LuaRgsHelper.Get<string>(3);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int get_Text(IntPtr L)
        {
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GetFontString(IntPtr L)
        {
            // When the object is null, the switch receives LUA_TNIL, which matches no case, so
            // control falls to the error below. A second argument that is neither a string nor a
            // number also matches no case and leaves go as the object itself.
            GameObject go = LuaRgsHelper.GetGameObject(1);
            switch (go == null ? LuaTypes.LUA_TNIL : LuaDLL.lua_type(L, 2))
            {
                case LuaTypes.LUA_TSTRING:
                    // Transform.Find looks up a child by name or by a slash-separated path. A miss
                    // returns nil to Lua instead of raising an error.
                    string strName = LuaDLL.lua_tostring(L, 2);
                    Transform child = go.transform.Find(strName);
                    if (null == child)
                    {
                        LuaRgsHelper.PutNil();
                        return 1;
                    }
                  
                    go = child.gameObject;
                    break;
                case LuaTypes.LUA_TNUMBER:
                    // The number is truncated toward zero and must fall in [0, childCount). With 3
                    // children, index 3 or -1 returns nil, while 1.9 selects child 1.
                    int nIndex = (int)LuaDLL.lua_tonumber(L, 2);
                    Transform trans = go.transform;
                    if (nIndex >= trans.childCount || nIndex < 0)
                    {
                        LuaRgsHelper.PutNil();
                        return 1;
                    }
                       
                    trans = trans.GetChild(nIndex);
                    go = trans.gameObject;
                    break;
            }

            if (go == null)
            {
                LuaDLL.luaL_error(L, "Cann't find text arguments: Component:GetFontString");
                LuaRgsHelper.PutNil();

            }
            else
            {
				// Every path pushes exactly one value: nil when lookup fails, otherwise the
				// UILabel lookup result for the object that was found.
				UILabel uiLabel = GCOptimize.X_GetComponent<UILabel>(go);
                LuaScriptMgr.Push(L, uiLabel);
            }

            return 1;
        }
    }
}
