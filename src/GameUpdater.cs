using System;
using LuaInterface;

public static class GameUpdater
{
	/// <summary>
	/// Calls the global Lua function of that name (a dialog button's handler); a missing one is logged.
	/// </summary>
	public static void DialogButtonClick(string luaFunction)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		using (LuaToAddonMgr.Guard guard = new LuaToAddonMgr.Guard(0))
		{
			LuaDLL.lua_getglobal(L, luaFunction ?? "");
			if (LuaDLL.lua_isfunction(L, -1))
				LuaToAddonMgr.CallFunction(0, 0);
			else
				FWDebugUtil.LogError("no lua function [{0}]", luaFunction);
		}
	}
}
