using System;
using UnityEngine;
using LuaInterface;

namespace NGUI.ToLua
{
	/// <summary>
	/// Handlers shared by the widget bindings: argument 1 is the widget (or its object).
	/// </summary>
	public static class LuaToScriptObject
	{
		/// <summary>
		/// SetVisible(visible): activates or deactivates the object.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int SetVisible(IntPtr L)
		{
			GameObject go = LuaRgsHelper.GetGameObject(1);
			if (go == null)
				LuaDLL.luaL_error(L, "invalid arguments to method: SetVisible");
			go.SetActive(LuaRgsHelper.Get<bool>(2));
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int GetName(IntPtr L)
		{
			GameObject go = LuaRgsHelper.GetGameObject(1);
			if (go == null)
				LuaDLL.luaL_error(L, "invalid arguments to method: GetName");
			LuaRgsHelper.Put(go.name);
			return 1;
		}

		/// <summary>
		/// SetBaseOnWidth(width): the new width, the height following it in the current aspect ratio.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int SetBaseOnWidth(IntPtr L)
		{
			UIWidget w = Widget(L);
			int width = LuaRgsHelper.Get<int>(2);
			w.SetDimensions(width, Mathf.RoundToInt((float)width * w.height / Mathf.Max(1, w.width)));
			return 0;
		}

		/// <summary>
		/// SetBaseOnHeight(height): the new height, the width following it in the current aspect ratio.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int SetBaseOnHeight(IntPtr L)
		{
			UIWidget w = Widget(L);
			int height = LuaRgsHelper.Get<int>(2);
			w.SetDimensions(Mathf.RoundToInt((float)height * w.width / Mathf.Max(1, w.height)), height);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int SetNGUIDrawDepth(IntPtr L)
		{
			Widget(L).depth = LuaRgsHelper.Get<int>(2);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int SetDrawAlpha(IntPtr L)
		{
			Widget(L).alpha = LuaRgsHelper.Get<float>(2);
			return 0;
		}

		static UIWidget Widget(IntPtr L)
		{
			LuaRgsHelper.luaL_argcheck(L, 2, "Usage: widget:Set...(value)");
			UIWidget w = LuaRgsHelper.GetComponent<UIWidget>(1);
			if (w == null)
				LuaDLL.luaL_error(L, "invalid arguments: a widget expected");
			return w;
		}
	}
}
