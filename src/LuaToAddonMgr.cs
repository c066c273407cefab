using System;
using System.Collections.Generic;
using Waste;
using LuaInterface;
using UnityEngine;
using NGUI.ToLua;

/// <summary>
/// The game's one Lua state: the bindings registered on it, the addon modules (lua/NAME.lua under
/// the asset root, each chunk returning its module table) and the C# objects it holds as userdata.
/// </summary>
unsafe public static class LuaToAddonMgr
{
	public class AddonStruct
	{
		public int m_ref;
	}

	/// <summary>
	/// Sets the stack top back on Dispose to where it was, plus n values kept.
	/// </summary>
	public struct Guard : IDisposable
	{
		int mTop;
		public Guard(int n) { mTop = LuaDLL.lua_gettop(m_L) + n; }
		public void Dispose() { LuaDLL.lua_settop(m_L, mTop); }
	}

	public struct GuardStack : IDisposable
	{
		internal int mTop;
		public void Dispose() { LuaDLL.lua_settop(m_L, mTop); }
	}

	const int REG = LuaIndexes.LUA_REGISTRYINDEX;

	public static IntPtr m_L;
	public static int m_ref_gameObject;
	public static int m_ref_Component;
	public static int m_ref_OnLoad;
	public static int m_ref_OnEvent;
	public static int m_ref_OnDestroy;

	// objects: a weak table id -> userdata; setup: the function that gives a class metatable its metamethods
	internal static int m_ref_objects;
	internal static int m_ref_setup;

	static Dictionary<string, AddonStruct> mModules = new Dictionary<string, AddonStruct>();
	static Dictionary<object, int> mObjIds = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
	static Dictionary<int, object> mIdObjs = new Dictionary<int, object>();
	static int mLastId = 0;

	const string cSetup = @"
local gc = ...
local function setup(mt, base)
	mt.__get = mt.__get or {}
	mt.__set = mt.__set or {}
	mt.__base = base
	mt.__gc = gc
	mt.__index = function(o, k)
		local c = mt
		repeat
			local v = rawget(c, k)
			if v ~= nil then return v end
			v = c.__get[k]
			if v then return v(o, k) end
			c = c.__base
		until not c
	end
	mt.__newindex = function(o, k, v)
		local c = mt
		repeat
			local f = c.__set[k]
			if f then return f(o, k, v) end
			c = c.__base
		until not c
		error('Unknown member name ' .. tostring(k), 2)
	end
end
return setmetatable({}, {__mode = 'v'}), setup";

	public static void Init()
	{
		// a state made before is left open: C# objects may still hold references into it
		mModules.Clear();
		mObjIds.Clear();
		mIdObjs.Clear();
		IntPtr L = m_L = LuaDLL.luaL_newstate();
		LuaDLL.luaL_openlibs(L);

		m_ref_gameObject = RefString(L, "gameObject");
		m_ref_Component = RefString(L, "Component");
		m_ref_OnLoad = RefString(L, "OnLoad");
		m_ref_OnEvent = RefString(L, "OnEvent");
		m_ref_OnDestroy = RefString(L, "OnDestroy");

		LuaDLL.luaL_loadstring(L, cSetup);
		LuaDLL.lua_pushcfunction(L, (LuaCSFunction)Collect);
		LuaDLL.lua_call(L, 1, 2);
		m_ref_setup = LuaDLL.luaL_ref(L, REG);
		m_ref_objects = LuaDLL.luaL_ref(L, REG);

		// objects of no registered class
		LuaRgsHelper.RgsClass<object, object>("object").Dispose();

		LuaToCString.Register(L);
		LuaToFontString.Register(L);
		LuaToFrame.Register(L);
		LuaToTexture.Register(L);
		LuaToNGUILazyTexture.Register(L);
		LuaToHttpTexture.Register(L);
		LuaToScrollView.Register(L);
		LuaToScrollEndless.Register(L);
		LuaToScrollObjects.Register(L);
		LuaToSlider.Register(L);
		RollPuzzle.Register(L);
		RollPackagePage.Register(L);
	}

	static int RefString(IntPtr L, string s)
	{
		LuaDLL.lua_pushstring(L, s);
		return LuaDLL.luaL_ref(L, REG);
	}

	public static GuardStack MakeGuard()
	{
		return new GuardStack { mTop = LuaDLL.lua_gettop(m_L) };
	}

	/// <summary>
	/// Loads lua/NAME.lua once; a missing or broken module is logged and gives null.
	/// </summary>
	public static AddonStruct GetModule(IntPtr L, string addon)
	{
		AddonStruct m;
		if (mModules.TryGetValue(addon, out m))
			return m;
		using (Guard guard = new Guard(0))
		using (RawData chunk = AssetBundleManager.ABLoadRaw("lua/" + addon, ".lua"))
		{
			if (!chunk.valid)
				FWDebugUtil.LogError("lua module [{0}] not found", addon);
			else if (LuaDLL.luaL_loadbuffer(L, chunk.data, chunk.byteCount, "@" + addon + ".lua") != 0 || LuaDLL.lua_pcall(L, 0, 1, 0) != 0)
				FWDebugUtil.LogError("lua module [{0}] failed: {1}", addon, LuaDLL.lua_tostring(L, -1));
			else if (LuaDLL.lua_istable(L, -1) == 0)
				FWDebugUtil.LogError("lua module [{0}] returned no table", addon);
			else
				m = new AddonStruct { m_ref = LuaDLL.luaL_ref(L, REG) };
		}
		mModules[addon] = m;
		return m;
	}

	/// <summary>
	/// Pushes module[key of refFunc] and returns true when it is a function; otherwise pushes nothing.
	/// </summary>
	public static bool CallCheck(AddonStruct module, int refFunc)
	{
		if (module == null)
			return false;
		IntPtr L = m_L;
		LuaDLL.lua_rawgeti(L, REG, module.m_ref);
		LuaDLL.lua_rawgeti(L, REG, refFunc);
		LuaDLL.lua_rawget(L, -2);
		LuaDLL.lua_remove(L, -2);
		if (LuaDLL.lua_isfunction(L, -1))
			return true;
		LuaDLL.lua_pop(L, 1);
		return false;
	}

	/// <summary>
	/// module.func(self), nothing when the module or the function is missing.
	/// </summary>
	public static void CallModuleFunction(AddonStruct module, int refSelf, int refFunc)
	{
		using (Guard guard = new Guard(0))
		{
			if (!CallCheck(module, refFunc))
				return;
			LuaDLL.lua_rawgeti(m_L, REG, refSelf);
			CallFunction(1, 0);
		}
	}

	public static int ReadyCall(object[] args)
	{
		if (args == null)
			return 0;
		for (int i = 0; i < args.Length; i++)
			LuaRgsHelper.Put(args[i]);
		return args.Length;
	}

	/// <summary>
	/// Protected call of the function below the nArgs arguments; an error is logged and popped.
	/// </summary>
	public static void CallFunction(int nArgs, int nResults)
	{
		if (LuaDLL.lua_pcall(m_L, nArgs, nResults, 0) != 0)
		{
			FWDebugUtil.LogError("lua: {0}", LuaDLL.lua_tostring(m_L, -1));
			LuaDLL.lua_pop(m_L, 1);
		}
	}

	/// <summary>
	/// Pushes o as the userdata of its registered class, the same userdata for the same object while
	/// Lua holds it; null or a destroyed object is nil.
	/// </summary>
	public static void PushObject(object o)
	{
		IntPtr L = m_L;
		if (o == null || (o is UnityEngine.Object && !(UnityEngine.Object)o))
		{
			LuaDLL.lua_pushnil(L);
			return;
		}
		LuaDLL.lua_rawgeti(L, REG, m_ref_objects);
		int id;
		if (mObjIds.TryGetValue(o, out id))
		{
			LuaDLL.lua_rawgeti(L, -1, id);
			if (!LuaDLL.lua_isnil(L, -1))
			{
				LuaDLL.lua_remove(L, -2);
				return;
			}
			LuaDLL.lua_pop(L, 1);
		}
		id = ++mLastId;
		mObjIds[o] = id;
		mIdObjs[id] = o;
		*(int*)LuaDLL.lua_newuserdata(L, sizeof(int)) = id;
		LuaDLL.luaL_getmetatable(L, LuaRgsHelper.ClassOf(o.GetType()));
		LuaDLL.lua_setmetatable(L, -2);
		LuaDLL.lua_pushvalue(L, -1);
		LuaDLL.lua_rawseti(L, -3, id);
		LuaDLL.lua_remove(L, -2);
	}

	internal static object ToObject(int stackPos)
	{
		object o = null;
		if (LuaDLL.lua_type(m_L, stackPos) == LuaTypes.LUA_TUSERDATA)
			mIdObjs.TryGetValue(*(int*)LuaDLL.lua_touserdata(m_L, stackPos), out o);
		return o;
	}

	// __gc of every object userdata
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Collect(IntPtr L)
	{
		int id = *(int*)LuaDLL.lua_touserdata(L, 1);
		object o;
		int cur;
		if (mIdObjs.Remove(id, out o) && mObjIds.TryGetValue(o, out cur) && cur == id)
			mObjIds.Remove(o);
		return 0;
	}

	/// <summary>
	/// Drops the objects of the GameObject named name (a destroyed frame) from the map.
	/// </summary>
	internal static void ForgetObjects(string name)
	{
		List<object> gone = new List<object>();
		foreach (object o in mObjIds.Keys)
		{
			GameObject go = LuaRgsHelper.GameObjectOf(o);
			if (go != null && go.name == name)
				gone.Add(o);
		}
		foreach (object o in gone)
		{
			mIdObjs.Remove(mObjIds[o]);
			mObjIds.Remove(o);
		}
	}
}
