// Stand-in for ToLua's LuaInterface.LuaDLL: the Lua 5.1 names the game calls, mapped onto KeraLua's native Lua 5.4 (liblua54).
// Errors raised from C# (luaL_error, an error inside lua_call, any exception) never longjmp across managed
// frames: every C function pushed here runs in a managed trampoline that catches the exception and returns a sentinel plus the
// error value, and is wrapped in a small Lua closure that re-raises it with error(value, 0), so pcall in the script catches it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
	public class LuaException : Exception
	{
		internal int Ref;
		public LuaException(string message, int reference = LuaDLL.LUA_NOREF) : base(message) { Ref = reference; }
	}

	public static unsafe class LuaDLL
	{
		const string LIB = "lua54";
		internal const int LUA_NOREF = -2;
		const int REG = LuaIndexes.LUA_REGISTRYINDEX;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int CFunc(IntPtr L);

		static class N
		{
			[DllImport(LIB)] public static extern IntPtr luaL_newstate();
			[DllImport(LIB)] public static extern void luaL_openlibs(IntPtr L);
			[DllImport(LIB)] public static extern int lua_gettop(IntPtr L);
			[DllImport(LIB)] public static extern void lua_settop(IntPtr L, int idx);
			[DllImport(LIB)] public static extern void lua_pushvalue(IntPtr L, int idx);
			[DllImport(LIB)] public static extern void lua_rotate(IntPtr L, int idx, int n);
			[DllImport(LIB)] public static extern int lua_checkstack(IntPtr L, int n);
			[DllImport(LIB)] public static extern int lua_type(IntPtr L, int idx);
			[DllImport(LIB)] public static extern int lua_isstring(IntPtr L, int idx);
			[DllImport(LIB)] public static extern int lua_isnumber(IntPtr L, int idx);
			[DllImport(LIB)] public static extern double lua_tonumberx(IntPtr L, int idx, IntPtr isnum);
			[DllImport(LIB)] public static extern int lua_toboolean(IntPtr L, int idx);
			[DllImport(LIB)] public static extern byte* lua_tolstring(IntPtr L, int idx, out nuint len);
			[DllImport(LIB)] public static extern IntPtr luaL_tolstring(IntPtr L, int idx, out nuint len);
			[DllImport(LIB)] public static extern IntPtr lua_touserdata(IntPtr L, int idx);
			[DllImport(LIB)] public static extern nuint lua_rawlen(IntPtr L, int idx);
			[DllImport(LIB)] public static extern void lua_pushnil(IntPtr L);
			[DllImport(LIB)] public static extern void lua_pushnumber(IntPtr L, double n);
			[DllImport(LIB)] public static extern void lua_pushinteger(IntPtr L, long n);
			[DllImport(LIB)] public static extern IntPtr lua_pushlstring(IntPtr L, byte* s, nuint len);
			[DllImport(LIB)] public static extern void lua_pushboolean(IntPtr L, int b);
			[DllImport(LIB)] public static extern void lua_pushlightuserdata(IntPtr L, IntPtr p);
			[DllImport(LIB)] public static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
			[DllImport(LIB)] public static extern int lua_getglobal(IntPtr L, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
			[DllImport(LIB)] public static extern void lua_setglobal(IntPtr L, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
			[DllImport(LIB)] public static extern int lua_getfield(IntPtr L, int idx, [MarshalAs(UnmanagedType.LPUTF8Str)] string k);
			[DllImport(LIB)] public static extern void lua_setfield(IntPtr L, int idx, [MarshalAs(UnmanagedType.LPUTF8Str)] string k);
			[DllImport(LIB)] public static extern int lua_gettable(IntPtr L, int idx);
			[DllImport(LIB)] public static extern void lua_settable(IntPtr L, int idx);
			[DllImport(LIB)] public static extern int lua_rawget(IntPtr L, int idx);
			[DllImport(LIB)] public static extern void lua_rawset(IntPtr L, int idx);
			[DllImport(LIB)] public static extern int lua_rawgeti(IntPtr L, int idx, long n);
			[DllImport(LIB)] public static extern void lua_rawseti(IntPtr L, int idx, long n);
			[DllImport(LIB)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
			[DllImport(LIB)] public static extern IntPtr lua_newuserdatauv(IntPtr L, nuint size, int nuvalue);
			[DllImport(LIB)] public static extern int lua_getmetatable(IntPtr L, int idx);
			[DllImport(LIB)] public static extern int lua_setmetatable(IntPtr L, int idx);
			[DllImport(LIB)] public static extern int luaL_newmetatable(IntPtr L, [MarshalAs(UnmanagedType.LPUTF8Str)] string tname);
			[DllImport(LIB)] public static extern void lua_callk(IntPtr L, int nargs, int nresults, IntPtr ctx, IntPtr k);
			[DllImport(LIB)] public static extern int lua_pcallk(IntPtr L, int nargs, int nresults, int errfunc, IntPtr ctx, IntPtr k);
			[DllImport(LIB)] public static extern int luaL_loadbufferx(IntPtr L, byte* buff, nuint sz, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, IntPtr mode);
			[DllImport(LIB)] public static extern int luaL_ref(IntPtr L, int t);
			[DllImport(LIB)] public static extern void luaL_unref(IntPtr L, int t, int r);
			[DllImport(LIB)] public static extern int lua_gc(IntPtr L, int what, int data);
		}

		// state
		public static IntPtr luaL_newstate() { return N.luaL_newstate(); }
		public static void luaL_openlibs(IntPtr L) { N.luaL_openlibs(L); }
		public static int lua_gc(IntPtr L, LuaGCOptions what, int data) { return N.lua_gc(L, (int)what, data); }

		// stack
		public static int lua_gettop(IntPtr L) { return N.lua_gettop(L); }
		public static void lua_settop(IntPtr L, int idx) { N.lua_settop(L, idx); }
		public static void lua_pop(IntPtr L, int amount) { N.lua_settop(L, -amount - 1); }
		public static void lua_pushvalue(IntPtr L, int idx) { N.lua_pushvalue(L, idx); }
		public static void lua_insert(IntPtr L, int idx) { N.lua_rotate(L, idx, 1); }
		public static void lua_remove(IntPtr L, int idx) { N.lua_rotate(L, idx, -1); N.lua_settop(L, -2); }
		public static int lua_upvalueindex(int i) { return REG - i; }

		// access
		public static LuaTypes lua_type(IntPtr L, int idx) { return (LuaTypes)N.lua_type(L, idx); }
		public static bool lua_isnil(IntPtr L, int idx) { return N.lua_type(L, idx) == (int)LuaTypes.LUA_TNIL; }
		public static bool lua_isnumber(IntPtr L, int idx) { return N.lua_isnumber(L, idx) != 0; }
		public static bool lua_isstring(IntPtr L, int idx) { return N.lua_isstring(L, idx) != 0; }
		public static int lua_istable(IntPtr L, int idx) { return N.lua_type(L, idx) == (int)LuaTypes.LUA_TTABLE ? 1 : 0; }
		public static bool lua_isfunction(IntPtr L, int idx) { return N.lua_type(L, idx) == (int)LuaTypes.LUA_TFUNCTION; }
		public static bool lua_toboolean(IntPtr L, int idx) { return N.lua_toboolean(L, idx) != 0; }
		public static double lua_tonumber(IntPtr L, int idx) { return N.lua_tonumberx(L, idx, IntPtr.Zero); }
		public static IntPtr lua_touserdata(IntPtr L, int idx) { return N.lua_touserdata(L, idx); }
		// as in 5.1, a number counts as its string form (converted in place)
		public static int lua_objlen(IntPtr L, int idx) {
			int n;
			if (N.lua_type(L, idx) != (int)LuaTypes.LUA_TNUMBER)
				return (int)N.lua_rawlen(L, idx);
			lua_tolstring(L, idx, out n);
			return n;
		}
		public static IntPtr lua_tolstring(IntPtr L, int idx, out int strLen) {
			nuint n;
			IntPtr p = (IntPtr)N.lua_tolstring(L, idx, out n);
			strLen = (int)n;
			return p;
		}
		public static string lua_tostring(IntPtr L, int idx) {
			nuint n;
			byte* p = N.lua_tolstring(L, idx, out n);
			return p == null ? null : Encoding.UTF8.GetString(p, (int)n);
		}
		internal static string ToDisplay(IntPtr L, int idx) {
			nuint n;
			IntPtr p = N.luaL_tolstring(L, idx, out n);
			string s = Encoding.UTF8.GetString((byte*)p, (int)n);
			N.lua_settop(L, -2);
			return s;
		}

		// push
		public static void lua_pushnil(IntPtr L) { N.lua_pushnil(L); }
		// Lua 5.1 had one number type: whole numbers go in as 5.4 integers, so they print as "5", not "5.0"
		public static void lua_pushnumber(IntPtr L, double n) {
			// Whole numbers under 2^53 in size go in as 5.4 integers, where ToLua's Lua 5.1 holds
			// every number as a double: 5.0 arrives as the integer 5 and math.type reports it as
			// such, while 5.5 and 1e16 stay floats.
			if (Math.Floor(n) == n && Math.Abs(n) < 9007199254740992.0) N.lua_pushinteger(L, (long)n);
			else N.lua_pushnumber(L, n);
		}
		public static void lua_pushinteger(IntPtr L, long n) { N.lua_pushinteger(L, n); }
		public static void lua_pushboolean(IntPtr L, bool b) { N.lua_pushboolean(L, b ? 1 : 0); }
		public static void lua_pushstring(IntPtr L, string s) {
			if (s == null) { N.lua_pushnil(L); return; }
			byte[] b = Encoding.UTF8.GetBytes(s);
			lua_pushlstring(L, b, b.Length);
		}
		public static void lua_pushlstring(IntPtr L, byte[] str, int size) {
			fixed (byte* p = str) N.lua_pushlstring(L, p, (nuint)size);
		}
		internal static void PushBytes(IntPtr L, byte* p, int size) { N.lua_pushlstring(L, p, (nuint)size); }

		// C functions (fn is a LuaCSFunction, or any delegate of shape int(IntPtr))
		public static void lua_pushcfunction(IntPtr L, Delegate fn) { lua_pushcclosure(L, fn, 0); }
		public static void lua_pushcclosure(IntPtr L, Delegate fn, int n) {
			// Unlike ToLua, which pushes the C closure itself, this calls the wrap helper on it
			// (the rotate puts the helper below the closure), so the value left is a Lua function;
			// the n upvalues stay with the inner C closure, so lua_upvalueindex still reaches
			// them.
			N.lua_pushcclosure(L, Thunk(fn), n);
			Helper(L, "LuaDLL.wrap");
			N.lua_rotate(L, -2, 1);
			N.lua_callk(L, 1, 1, IntPtr.Zero, IntPtr.Zero);
		}

		// pushes one of the state's helper functions, made on first use
		static void Helper(IntPtr L, string name) {
			if (N.lua_getfield(L, REG, name) == (int)LuaTypes.LUA_TFUNCTION)
				return;
			N.lua_settop(L, -2);
			byte[] src = Encoding.UTF8.GetBytes("local S, error, select, R = ... local function chk(...) if ... == S then error((select(2, ...)), 0) end return ... end "
				+ "R['LuaDLL.wrap'] = function(f) return function(...) return chk(f(...)) end end "
				+ "R['LuaDLL.get'] = function(t, k) return t[k] end R['LuaDLL.set'] = function(t, k, v) t[k] = v end");
			fixed (byte* p = src) N.luaL_loadbufferx(L, p, (nuint)src.Length, "=LuaDLL", IntPtr.Zero);
			N.lua_pushlightuserdata(L, Sentinel);
			N.lua_getglobal(L, "error");
			N.lua_getglobal(L, "select");
			N.lua_pushvalue(L, REG);
			N.lua_callk(L, 4, 0, IntPtr.Zero, IntPtr.Zero);
			N.lua_getfield(L, REG, name);
		}

		static readonly IntPtr Sentinel = Marshal.AllocHGlobal(1);
		static readonly Dictionary<Delegate, IntPtr> mThunks = new Dictionary<Delegate, IntPtr>();
		static readonly List<CFunc> mKeep = new List<CFunc>();

		static IntPtr Thunk(Delegate fn) {
			IntPtr p;
			if (mThunks.TryGetValue(fn, out p))
				return p;
			Func<IntPtr, int> f = fn as Func<IntPtr, int> ?? (Func<IntPtr, int>)Delegate.CreateDelegate(typeof(Func<IntPtr, int>), fn.Target, fn.Method);
			CFunc t = L => {
				try { return f(L); }
				catch (Exception e) { return Raise(L, e); }
			};
			mKeep.Add(t);
			p = Marshal.GetFunctionPointerForDelegate(t);
			mThunks[fn] = p;
			return p;
		}

		// returns (sentinel, error value) to the Lua wrapper, which raises the error
		static int Raise(IntPtr L, Exception e) {
			N.lua_checkstack(L, 2);
			N.lua_pushlightuserdata(L, Sentinel);
			LuaException le = e as LuaException;
			if (le != null && le.Ref != LUA_NOREF) {
				N.lua_rawgeti(L, REG, le.Ref);
				N.luaL_unref(L, REG, le.Ref);
				le.Ref = LUA_NOREF;
			}
			else
				lua_pushstring(L, le != null ? le.Message : e.ToString());
			return 2;
		}

		// tables
		public static void lua_newtable(IntPtr L) { N.lua_createtable(L, 0, 0); }
		public static void lua_createtable(IntPtr L, int narr, int nrec) { N.lua_createtable(L, narr, nrec); }
		public static void lua_getglobal(IntPtr L, string name) { N.lua_getglobal(L, name); }
		public static void lua_setglobal(IntPtr L, string name) { N.lua_setglobal(L, name); }
		// indexing that may run metamethods (or fail) goes through Lua under pcall: its errors come out as a LuaException
		public static void lua_getfield(IntPtr L, int idx, string k) {
			if (Plain(L, idx)) { N.lua_getfield(L, idx, k); return; }
			idx = AbsIndex(L, idx);
			lua_pushstring(L, k);
			lua_gettable(L, idx);
		}
		public static void lua_setfield(IntPtr L, int idx, string k) {
			if (Plain(L, idx)) { N.lua_setfield(L, idx, k); return; }
			idx = AbsIndex(L, idx);
			lua_pushstring(L, k);
			N.lua_rotate(L, -2, 1);
			lua_settable(L, idx);
		}
		static void lua_gettable(IntPtr L, int idx) {
			if (Plain(L, idx)) { N.lua_gettable(L, idx); return; }
			idx = AbsIndex(L, idx);
			Helper(L, "LuaDLL.get");
			N.lua_pushvalue(L, idx);
			N.lua_rotate(L, -3, 2);
			lua_call(L, 2, 1);
		}
		static void lua_settable(IntPtr L, int idx) {
			if (Plain(L, idx)) { N.lua_settable(L, idx); return; }
			idx = AbsIndex(L, idx);
			Helper(L, "LuaDLL.set");
			N.lua_pushvalue(L, idx);
			N.lua_rotate(L, -4, 2);
			lua_call(L, 3, 0);
		}
		static bool Plain(IntPtr L, int idx) {
			if (N.lua_type(L, idx) != (int)LuaTypes.LUA_TTABLE)
				return false;
			if (N.lua_getmetatable(L, idx) == 0)
				return true;
			N.lua_settop(L, -2);
			return false;
		}
		static int AbsIndex(IntPtr L, int idx) { return idx > 0 || idx <= REG ? idx : N.lua_gettop(L) + idx + 1; }
		public static void lua_rawget(IntPtr L, int idx) { N.lua_rawget(L, idx); }
		public static void lua_rawset(IntPtr L, int idx) { N.lua_rawset(L, idx); }
		public static void lua_rawgeti(IntPtr L, int idx, int n) { N.lua_rawgeti(L, idx, n); }
		public static void lua_rawseti(IntPtr L, int idx, int n) { N.lua_rawseti(L, idx, n); }
		public static IntPtr lua_newuserdata(IntPtr L, int size) { return N.lua_newuserdatauv(L, (nuint)size, 1); }
		public static void lua_setmetatable(IntPtr L, int idx) { N.lua_setmetatable(L, idx); }
		public static int luaL_newmetatable(IntPtr L, string tname) { return N.luaL_newmetatable(L, tname); }
		public static void luaL_getmetatable(IntPtr L, string tname) { N.lua_getfield(L, REG, tname); }
		public static int luaL_ref(IntPtr L, int t) { return N.luaL_ref(L, t); }
		public static void luaL_unref(IntPtr L, int t, int reference) { N.luaL_unref(L, t, reference); }

		// calls and chunks: lua_call runs protected and turns a Lua error into a LuaException
		public static int lua_pcall(IntPtr L, int nArgs, int nResults, int errfunc) {
			return N.lua_pcallk(L, nArgs, nResults, errfunc, IntPtr.Zero, IntPtr.Zero);
		}
		public static void lua_call(IntPtr L, int nArgs, int nResults) {
			// Where ToLua's lua_call lets a Lua error unwind the native stack, here it runs under
			// pcall and throws a LuaException holding a registry reference to the error value, so
			// C# finally blocks run and the running C function's trampoline raises that same value
			// again.
			if (N.lua_pcallk(L, nArgs, nResults, 0, IntPtr.Zero, IntPtr.Zero) != 0)
				lua_error(L);
		}
		public static int luaL_loadbuffer(IntPtr L, byte[] buff, int size, string name) {
			fixed (byte* p = buff) return N.luaL_loadbufferx(L, p, (nuint)size, name, IntPtr.Zero);
		}
		public static int luaL_loadstring(IntPtr L, string chunk) {
			byte[] b = Encoding.UTF8.GetBytes(chunk);
			return luaL_loadbuffer(L, b, b.Length, chunk);
		}

		// errors: thrown as LuaException, turned into a Lua error by the trampoline of the running C function
		static int lua_error(IntPtr L) {
			string msg = N.lua_type(L, -1) == (int)LuaTypes.LUA_TSTRING ? lua_tostring(L, -1) : ToDisplay(L, -1);
			throw new LuaException(msg, N.luaL_ref(L, REG));
		}
		/// <summary>
		/// ToLua's luaL_error raises through native luaL_error, which prefixes the message with the
		/// calling position; this one throws instead, and the message reaches the script as given
		/// with no position, since the wrapper re-raises at level 0.
		/// </summary>
		public static int luaL_error(IntPtr L, string message) { throw new LuaException(message); }
	}
}
