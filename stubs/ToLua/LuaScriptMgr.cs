// Stand-in for uLua's global LuaScriptMgr helpers. C# objects reach Lua through the game's own object binding
// (LuaToAddonMgr.PushObject, LuaRgsHelper.IsType/Get), found by name; Vector3 and Color travel as tables {x,y,z} / {r,g,b,a}.
using System;
using System.Reflection;
using LuaInterface;
using UnityEngine;

public static class LuaScriptMgr
{
	public static bool CheckTypes(IntPtr L, int begin, params Type[] types) {
		for (int i = 0; i < types.Length; i++)
			if (!CheckType(L, types[i], begin + i))
				return false;
		return true;
	}

	static bool CheckType(IntPtr L, Type t, int pos) {
		LuaTypes lt = LuaDLL.lua_type(L, pos);
		if (t == typeof(string))
			return lt == LuaTypes.LUA_TSTRING || lt == LuaTypes.LUA_TNIL;
		if (t == typeof(bool))
			return lt == LuaTypes.LUA_TBOOLEAN;
		if (t.IsPrimitive || t.IsEnum)
			return lt == LuaTypes.LUA_TNUMBER;
		if (t == typeof(Color) || t == typeof(Vector3) || t == typeof(LuaTable))
			return lt == LuaTypes.LUA_TTABLE;
		if (t == typeof(LuaFunction))
			return lt == LuaTypes.LUA_TFUNCTION;
		return lt == LuaTypes.LUA_TUSERDATA && (bool)Bridge("LuaRgsHelper", "IsType", null, pos, t);
	}

	public static string GetString(IntPtr L, int stackPos) {
		LuaTypes lt = LuaDLL.lua_type(L, stackPos);
		if (lt == LuaTypes.LUA_TNIL || lt == LuaTypes.LUA_TNONE)
			return null;
		return lt == LuaTypes.LUA_TSTRING || lt == LuaTypes.LUA_TNUMBER ? LuaDLL.lua_tostring(L, stackPos) : LuaDLL.ToDisplay(L, stackPos);
	}

	public static Color GetColor(IntPtr L, int stackPos) {
		return new Color(Field(L, stackPos, "r", 0), Field(L, stackPos, "g", 0), Field(L, stackPos, "b", 0), Field(L, stackPos, "a", 1));
	}

	static float Field(IntPtr L, int pos, string k, float dflt) {
		LuaDLL.lua_getfield(L, pos, k);
		float v = LuaDLL.lua_isnumber(L, -1) ? (float)LuaDLL.lua_tonumber(L, -1) : dflt;
		LuaDLL.lua_pop(L, 1);
		return v;
	}

	public static void Push(IntPtr L, string str) { LuaDLL.lua_pushstring(L, str); }

	public static void Push(IntPtr L, UnityEngine.Object obj) {
		if (obj == null)
			LuaDLL.lua_pushnil(L);
		else
			Bridge("LuaToAddonMgr", "PushObject", null, obj);
	}

	/// <summary>
	/// Builds a plain table with no metatable, unlike uLua, which makes the value through Lua's
	/// Vector3 constructor so that it carries the Vector3 metatable.
	/// </summary>
	public static void Push(IntPtr L, Vector3 v3) {
		LuaDLL.lua_createtable(L, 0, 3);
		SetField(L, "x", v3.x);
		SetField(L, "y", v3.y);
		SetField(L, "z", v3.z);
	}

	static void SetField(IntPtr L, string k, double v) {
		LuaDLL.lua_pushnumber(L, v);
		LuaDLL.lua_setfield(L, -2, k);
	}

	public static void PushArray(IntPtr L, Array array) {
		if (array == null) {
			LuaDLL.lua_pushnil(L);
			return;
		}
		LuaDLL.lua_createtable(L, array.Length, 0);
		for (int i = 0; i < array.Length; i++) {
			PushVarObject(L, array.GetValue(i));
			LuaDLL.lua_rawseti(L, -2, i + 1);
		}
	}

	/// <summary>
	/// Integral primitives and enums go over as Lua integers through lua_pushinteger here; uLua
	/// runs on Lua 5.1, whose numbers are all doubles.
	/// </summary>
	internal static void PushVarObject(IntPtr L, object o) {
		switch (o) {
			case null: LuaDLL.lua_pushnil(L); break;
			case string s: LuaDLL.lua_pushstring(L, s); break;
			case bool b: LuaDLL.lua_pushboolean(L, b); break;
			case float or double or decimal: LuaDLL.lua_pushnumber(L, Convert.ToDouble(o)); break;
			case Enum e: LuaDLL.lua_pushinteger(L, Convert.ToInt64(e)); break;
			case IConvertible c when o.GetType().IsPrimitive: LuaDLL.lua_pushinteger(L, Convert.ToInt64(c)); break;
			case Vector3 v: Push(L, v); break;
			case LuaBase lb: lb.Push(L); break;
			case Array a: PushArray(L, a); break;
			default: Bridge("LuaToAddonMgr", "PushObject", null, o); break;
		}
	}

	internal static object GetVarObject(IntPtr L, int pos) {
		switch (LuaDLL.lua_type(L, pos)) {
			case LuaTypes.LUA_TBOOLEAN: return LuaDLL.lua_toboolean(L, pos);
			case LuaTypes.LUA_TNUMBER: return LuaDLL.lua_tonumber(L, pos);
			case LuaTypes.LUA_TSTRING: return LuaDLL.lua_tostring(L, pos);
			case LuaTypes.LUA_TTABLE: LuaDLL.lua_pushvalue(L, pos); return new LuaTable(LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX), L);
			case LuaTypes.LUA_TFUNCTION: LuaDLL.lua_pushvalue(L, pos); return new LuaFunction(LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX), L);
			case LuaTypes.LUA_TUSERDATA: return Bridge("LuaRgsHelper", "Get", typeof(object), pos);
			case LuaTypes.LUA_TLIGHTUSERDATA: return LuaDLL.lua_touserdata(L, pos);
			default: return null;
		}
	}

	// a static method of the game's Lua layer (global or LuaInterface namespace), generic ones made with typeArg
	static object Bridge(string type, string method, Type typeArg, params object[] args) {
		string key = type + "." + method;
		MethodInfo mi;
		if (!mBridge.TryGetValue(key, out mi)) {
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = asm.GetType(type) ?? asm.GetType("LuaInterface." + type);
				foreach (MethodInfo m in t == null ? new MethodInfo[0] : t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
					if (m.Name == method && m.GetParameters().Length == args.Length && m.IsGenericMethodDefinition == (typeArg != null))
						mi = typeArg != null ? m.MakeGenericMethod(typeArg) : m;
			}
			if (mi == null)
				throw new LuaException(key + " not found");
			mBridge[key] = mi;
		}
		return mi.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);
	}
	static readonly System.Collections.Generic.Dictionary<string, MethodInfo> mBridge = new System.Collections.Generic.Dictionary<string, MethodInfo>();
}
