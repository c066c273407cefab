/*
 * Exposes LuaCSFrame components to Lua under the same name, with callbacks for event subscription,
 * strata, level and visibility. Event registration goes to M5UI2DParent, which pairs an event name
 * with the frame. Show and Hide map onto BringToFront and BringToBack, and IsShown reads the
 * frame's BACKGROUND flag. Strata cross the boundary as NGUIFrameStrata names, converted to and
 * from the integers the frame stores. Each callback checks that slot 1 is a LuaCSFrame and raises
 * a Lua error naming the method otherwise; getters push a fallback value on that path so the
 * declared result count holds.
 */
using System;
using UnityEngine;
using LuaInterface;


namespace NGUI.ToLua
{
    public class LuaToFrame
    {
        const string TypeOfLuaCSFrame = "LuaCSFrame";
        public LuaToFrame()
        {
			
        }

        public static void Register(IntPtr L)
        {
            // GetName is shared with the script-object binding; every other name maps to a
            // callback in this class.
            using (LuaRgsHelper.RgsObject rgsObject = 
                LuaRgsHelper.RgsClass<LuaCSFrame, Component>(TypeOfLuaCSFrame))
            {
                LuaRgsHelper.FunctionX("RegisterEvent", RegisterEvent);
                LuaRgsHelper.FunctionX("UnregisterEvent", UnregisterEvent);
                LuaRgsHelper.FunctionX("GetName", LuaToScriptObject.GetName);
                LuaRgsHelper.FunctionX("GetFrameStrata", GetFrameStrata);
                LuaRgsHelper.FunctionX("SetFrameStrata", SetFrameStrata);
                LuaRgsHelper.FunctionX("SetFrameLevel", SetFrameLevel);
                LuaRgsHelper.FunctionX("GetFrameLevel", GetFrameLevel);
                LuaRgsHelper.FunctionX("Hide", Hide);
                LuaRgsHelper.FunctionX("Show", Show);
                LuaRgsHelper.FunctionX("IsShown", IsFrameShown);
                
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int RegisterEvent(IntPtr L)
        {
			string validUsage = "Usage: RegisterEvent(\"event\")";
            LuaRgsHelper.luaL_argcheck(L, 2, validUsage);
            // RegisterEvent checks the type through LuaScriptMgr with the state pointer, while
            // UnregisterEvent uses LuaRgsHelper. Both read slot 2 as the event name.
            if (LuaScriptMgr.CheckTypes(L, 1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);
                
                string strEvent = LuaRgsHelper.Get<string>(2);
                
				// The frame is paired with the event name in M5UI2DParent. UnregisterEvent removes
				// the pairing with the same name and frame, so callers must pass the exact string
				// they registered.
				M5UI2DParent.BindEventAndFrame(strEvent, frame);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:RegisterEvent");
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int UnregisterEvent(IntPtr L)
        {
			string validUsage = "Usage: UnregisterEvent(\"event\")";
            LuaRgsHelper.luaL_argcheck(L, 2, validUsage);
            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);

                string strEvent = LuaRgsHelper.Get<string>(2);
                
                
                M5UI2DParent.RemoveEventAndFrame(strEvent, frame);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:UnregisterEvent");
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int IsFrameShown (System.IntPtr L)
        {
			string validUsage = "Usage: IsShown()";
            LuaRgsHelper.luaL_argcheck(L, 1, validUsage);

            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);

                // Shown is the inverse of BACKGROUND alone; the game object's active state is not
                // consulted.
                bool bShown = !frame.BACKGROUND;

                LuaRgsHelper.Put(bShown);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:Hide");
                LuaRgsHelper.Put(false);
            }

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]		
        public static int Hide (System.IntPtr L)
        {
			string validUsage = "Usage: Hide()";
            LuaRgsHelper.luaL_argcheck(L, 1, validUsage);

            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);
                // Hiding sends the frame to the back instead of deactivating it, which is why
                // IsShown reads BACKGROUND rather than active state.
                frame.BringToBack();
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:Hide");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int Show(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);
                // An optional second argument is the depth passed to BringToFront. When it is
                // omitted, the depth is 0.
                if (LuaRgsHelper.IsArg(2))
                {
                    float depth = LuaRgsHelper.Get<float>(2);
                    frame.BringToFront(depth);
                }
                else
                {
                    frame.BringToFront(0);
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:Show");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int GetFrameStrata(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);
                
                int nStrata = frame.GetFrameStrata();
                // Enum.ToObject followed by ToString yields the member name for the stored
                // integer. A value with no matching member comes back as its digits.
                string strRet = Enum.ToObject(typeof(NGUIFrameStrata), nStrata).ToString();
                LuaRgsHelper.Put(strRet);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:GetFrameStrata");
                // Nil is pushed on the error path so Lua still receives one result.
                LuaDLL.lua_pushnil(L);
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int SetFrameStrata(IntPtr L)
        {
            string validUsage = "Usage: SetFrameStrata(\"Strata\")";
            LuaRgsHelper.luaL_argcheck(L, 2, validUsage);
            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);
                string strStrata = LuaRgsHelper.Get<string>(2);
                // Parsing is case-sensitive. A name that is not an NGUIFrameStrata member makes
                // Enum.Parse throw, and a numeric string is accepted as its value.
                int nStrata = (int)Enum.Parse(typeof(NGUIFrameStrata), strStrata, false);
                frame.SetFrameStrata(nStrata);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:SetFrameStrata");
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int SetFrameLevel(IntPtr L)
        {
            string validUsage = "Usage: SetFrameLevel(\"frameLevel\")";
            LuaRgsHelper.luaL_argcheck(L, 2, validUsage);
            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);
                // The level is read from slot 2 as an int and passed to the frame unchanged.
                int nFrameLevel = LuaRgsHelper.Get<int>(2);
                frame.SetFrameLevel(nFrameLevel);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:SetFrameLevel");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int GetFrameLevel(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(LuaCSFrame)))
            {
                LuaCSFrame frame = LuaRgsHelper.Get<LuaCSFrame>(1);
                int nFrameLevel =  frame.GetFrameLevel();
                LuaRgsHelper.Put(nFrameLevel);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Frame:GetFrameLevel");
                // 0 is pushed on the error path so Lua still receives one result.
                LuaDLL.lua_pushinteger(L, 0);
            }

            return 1;
        }
    }
}
