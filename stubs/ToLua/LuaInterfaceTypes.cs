// Stand-in for ToLua's small LuaInterface types: LuaTypes, LuaIndexes, LuaGCOptions, MonoPInvokeCallbackAttribute (Lua 5.4 values).
using System;

namespace LuaInterface
{
	public enum LuaTypes
	{
		LUA_TNONE = -1,
		LUA_TNIL = 0,
		LUA_TBOOLEAN = 1,
		LUA_TLIGHTUSERDATA = 2,
		LUA_TNUMBER = 3,
		LUA_TSTRING = 4,
		LUA_TTABLE = 5,
		LUA_TFUNCTION = 6,
		LUA_TUSERDATA = 7,
		LUA_TTHREAD = 8,
	}

	public static class LuaIndexes
	{
		// Lua 5.4: -LUAI_MAXSTACK - 1000
		public const int LUA_REGISTRYINDEX = -1001000;
	}

	public enum LuaGCOptions
	{
		LUA_GCCOLLECT = 2,
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type t) { }
	}
}
