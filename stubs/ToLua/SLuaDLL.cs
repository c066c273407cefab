// Stand-in for the byte* flavour of two LuaDLL string functions (SLuaDLL), over KeraLua's native Lua 5.4.
using System;

namespace LuaInterface
{
	public static unsafe class SLuaDLL
	{
		public static void lua_pushlstring(IntPtr luaState, byte* str, int size) { LuaDLL.PushBytes(luaState, str, size); }

		public static byte* lua_tolstring(IntPtr luaState, int index, out int strLen) {
			return (byte*)LuaDLL.lua_tolstring(luaState, index, out strLen);
		}
	}
}
