// Stand-in for ToLua's LuaFunction and LuaTable: a registry reference to a Lua value in a state; Call runs a function protected.
using System;

namespace LuaInterface
{
	public abstract class LuaBase : IDisposable
	{
		protected IntPtr L;
		protected int mRef;

		protected LuaBase(int reference, IntPtr luaState) { mRef = reference; L = luaState; }

		public void Push(IntPtr luaState) { LuaDLL.lua_rawgeti(luaState, LuaIndexes.LUA_REGISTRYINDEX, mRef); }

		public void Dispose() {
			if (mRef != LuaDLL.LUA_NOREF)
				LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, mRef);
			mRef = LuaDLL.LUA_NOREF;
		}
	}

	public class LuaTable : LuaBase
	{
		public LuaTable(int reference, IntPtr luaState) : base(reference, luaState) { }
	}

	public class LuaFunction : LuaBase
	{
		public LuaFunction(int reference, IntPtr luaState) : base(reference, luaState) { }

		// a Lua error comes out as a LuaException with the error message
		public object[] Call(params object[] args) {
			int top = LuaDLL.lua_gettop(L);
			Push(L);
			int n = args == null ? 0 : args.Length;
			for (int i = 0; i < n; i++)
				LuaScriptMgr.PushVarObject(L, args[i]);
			if (LuaDLL.lua_pcall(L, n, -1, 0) != 0) {
				string msg = LuaDLL.ToDisplay(L, -1);
				LuaDLL.lua_settop(L, top);
				throw new LuaException(msg);
			}
			object[] r = new object[LuaDLL.lua_gettop(L) - top];
			for (int i = 0; i < r.Length; i++)
				r[i] = LuaScriptMgr.GetVarObject(L, top + 1 + i);
			LuaDLL.lua_settop(L, top);
			return r;
		}
	}
}
