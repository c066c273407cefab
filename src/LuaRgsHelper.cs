using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Registers classes and modules on LuaToAddonMgr.m_L and moves values between C# and its stack.
/// A class is a metatable named after it: FunctionX adds methods, PropertyX getters (called with
/// obj, key) and setters (obj, key, value); a lookup falls back to the base class's table.
/// </summary>
public static class LuaRgsHelper
{
	/// <summary>
	/// The scope of a module or class table: it stays on the stack top until Dispose.
	/// </summary>
	public class RgsModule : IDisposable
	{
		public void Dispose() { LuaDLL.lua_pop(LuaToAddonMgr.m_L, 1); }
	}

	public class RgsObject : RgsModule { }

	public static class SafeCall
	{
		/// <summary>
		/// Pushes fn as a closure over the n values on the stack; its upvalue 1 is its name, theirs follow.
		/// </summary>
		public static void Push(string name, LuaCSFunction fn, int n)
		{
			IntPtr L = LuaToAddonMgr.m_L;
			LuaDLL.lua_pushstring(L, name);
			LuaDLL.lua_insert(L, -n - 1);
			LuaDLL.lua_pushcclosure(L, fn, n + 1);
		}
	}

	static Dictionary<Type, string> mClasses = new Dictionary<Type, string>();
	static string mScope;

	/// <summary>
	/// The global table name (an existing one is extended) as the scope.
	/// </summary>
	public static RgsModule RgsM(string name)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		LuaDLL.lua_getglobal(L, name);
		if (LuaDLL.lua_istable(L, -1) == 0)
		{
			LuaDLL.lua_pop(L, 1);
			LuaDLL.lua_newtable(L);
			LuaDLL.lua_pushvalue(L, -1);
			LuaDLL.lua_setglobal(L, name);
		}
		return new RgsModule();
	}

	/// <summary>
	/// The metatable of class name, given to the objects of T, as the scope.
	/// </summary>
	public static RgsObject RgsClass<T, TBase>(string name)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		string baseName = null;
		if (typeof(TBase) != typeof(T))
			mClasses.TryGetValue(typeof(TBase), out baseName);
		mClasses[typeof(T)] = name;
		mScope = name;
		LuaDLL.luaL_newmetatable(L, name);
		LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, LuaToAddonMgr.m_ref_setup);
		LuaDLL.lua_pushvalue(L, -2);
		if (baseName != null)
			LuaDLL.luaL_getmetatable(L, baseName);
		else
			LuaDLL.lua_pushnil(L);
		LuaDLL.lua_call(L, 2, 0);
		return new RgsObject();
	}

	internal static string ClassOf(Type t)
	{
		string name;
		while (!mClasses.TryGetValue(t, out name))
			t = t.BaseType;
		return name;
	}

	/// <summary>
	/// Makes the class table of the scope reachable from Lua as the global of its name.
	/// </summary>
	public static void ClassType<T>()
	{
		IntPtr L = LuaToAddonMgr.m_L;
		LuaDLL.lua_pushvalue(L, -1);
		LuaDLL.lua_setglobal(L, mScope);
	}

	public static void FunctionX(string name, LuaCSFunction fn)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		LuaDLL.lua_pushstring(L, name);
		LuaDLL.lua_pushcfunction(L, fn);
		LuaDLL.lua_rawset(L, -3);
	}

	public static void PropertyX(string name, LuaCSFunction getter, LuaCSFunction setter)
	{
		if (getter != null)
			Accessor("__get", name, getter);
		if (setter != null)
			Accessor("__set", name, setter);
	}

	static void Accessor(string table, string name, LuaCSFunction fn)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		LuaDLL.lua_getfield(L, -1, table);
		LuaDLL.lua_pushcfunction(L, fn);
		LuaDLL.lua_setfield(L, -2, name);
		LuaDLL.lua_pop(L, 1);
	}

	/// <summary>
	/// The value at stackPos as T: numbers, booleans, strings, byte[] (a Lua string), LuaFunction,
	/// or the object of a userdata; default(T) when it is none of these.
	/// </summary>
	public static T Get<T>(int stackPos)
	{
		object o = GetVar(typeof(T), stackPos);
		return o is T ? (T)o : default(T);
	}

	static object GetVar(Type t, int pos)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		LuaTypes lt = LuaDLL.lua_type(L, pos);
		if (lt == LuaTypes.LUA_TUSERDATA)
			return ObjectAs(t, LuaToAddonMgr.ToObject(pos));
		if (t == typeof(int))
			return (int)LuaDLL.lua_tonumber(L, pos);
		if (t == typeof(float))
			return (float)LuaDLL.lua_tonumber(L, pos);
		if (t == typeof(bool))
			return LuaDLL.lua_toboolean(L, pos);
		if (t == typeof(string))
			return LuaDLL.lua_tostring(L, pos);
		if (t == typeof(byte[]) && lt == LuaTypes.LUA_TSTRING)
		{
			int n;
			IntPtr p = LuaDLL.lua_tolstring(L, pos, out n);
			byte[] b = new byte[n];
			Marshal.Copy(p, b, 0, n);
			return b;
		}
		if (lt == LuaTypes.LUA_TFUNCTION)
		{
			LuaDLL.lua_pushvalue(L, pos);
			return new LuaFunction(LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX), L);
		}
		return null;
	}

	public static T GetComponent<T>(int stackPos) where T : Component
	{
		return ObjectAs(typeof(T), LuaToAddonMgr.ToObject(stackPos)) as T;
	}

	// o itself; where t is a component type that o is not, the t on o's GameObject
	static object ObjectAs(Type t, object o)
	{
		if (t.IsInstanceOfType(o) || !typeof(Component).IsAssignableFrom(t))
			return o;
		GameObject go = GameObjectOf(o);
		return go != null ? go.GetComponent(t) : null;
	}

	public static GameObject GetGameObject(int stackPos)
	{
		return GameObjectOf(LuaToAddonMgr.ToObject(stackPos));
	}

	// the GameObject itself, or the one a component is on
	internal static GameObject GameObjectOf(object o)
	{
		return o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
	}

	/// <summary>
	/// True when an argument other than nil is given at stackPos.
	/// </summary>
	public static bool IsArg(int stackPos)
	{
		return LuaDLL.lua_type(LuaToAddonMgr.m_L, stackPos) > LuaTypes.LUA_TNIL;
	}

	public static bool IsType(int stackPos, Type t)
	{
		switch (LuaDLL.lua_type(LuaToAddonMgr.m_L, stackPos))
		{
			case LuaTypes.LUA_TNUMBER: return t.IsPrimitive && t != typeof(bool);
			case LuaTypes.LUA_TBOOLEAN: return t == typeof(bool);
			case LuaTypes.LUA_TSTRING: return t == typeof(string);
			case LuaTypes.LUA_TFUNCTION: return t == typeof(LuaFunction);
			case LuaTypes.LUA_TUSERDATA: return t.IsInstanceOfType(ObjectAs(t, LuaToAddonMgr.ToObject(stackPos)));
		}
		return false;
	}

	public static bool CheckTypes(int begin, params Type[] types)
	{
		for (int i = 0; i < types.Length; i++)
			if (!IsType(begin + i, types[i]))
				return false;
		return true;
	}

	public static void Put<T>(T value)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		object o = value;
		if (o == null)
			LuaDLL.lua_pushnil(L);
		else if (o is string)
			LuaDLL.lua_pushstring(L, (string)o);
		else if (o is bool)
			LuaDLL.lua_pushboolean(L, (bool)o);
		else if (o is byte[])
			LuaDLL.lua_pushlstring(L, (byte[])o, ((byte[])o).Length);
		else if (o is LuaBase)
			((LuaBase)o).Push(L);
		else if (o.GetType().IsPrimitive)
			LuaDLL.lua_pushnumber(L, Convert.ToDouble(o));
		else
			LuaToAddonMgr.PushObject(o);
	}

	public static void PutNil()
	{
		LuaDLL.lua_pushnil(LuaToAddonMgr.m_L);
	}

	/// <summary>
	/// A Lua error when fewer than n arguments are given.
	/// </summary>
	public static void luaL_argcheck(IntPtr L, int n, string usage)
	{
		if (LuaDLL.lua_gettop(L) < n)
			LuaDLL.luaL_error(L, usage);
	}

	/// <summary>
	/// The Lua function at argument 3 becomes the list's one callback; anything else clears it.
	/// </summary>
	public static void EventDelegate_Set(List<EventDelegate> list)
	{
		LuaFunction func = Get<LuaFunction>(3);
		if (func != null)
			EventDelegate.Set(list, MakeDelegateV(func).Invoke);
		else
			list.Clear();
	}

	public static Action MakeDelegateV(LuaFunction func)
	{
		return () => Call(func);
	}

	public static Action<T> MakeDelegateV<T>(LuaFunction func)
	{
		return arg => Call(func, arg);
	}

	// a Lua error in a callback from C# is logged
	static void Call(LuaFunction func, params object[] args)
	{
		try
		{
			func.Call(args);
		}
		catch (LuaException e)
		{
			FWDebugUtil.LogError("lua: {0}", e.Message);
		}
	}
}
