using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using LuaInterface;
using Xunit.Sdk;

// shared by the tests: a fresh engine world over the repository's assets
public static class Support
{
	static string mAssetRoot;
	static string mCopy;

	public static string AssetRoot
	{
		get
		{
			if (mAssetRoot == null)
				mAssetRoot = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(SourceFile())), "assets");
			return mAssetRoot;
		}
	}

	static string SourceFile([CallerFilePath] string path = null)
	{
		return path;
	}

	public static void FreshWorld()
	{
		EngineHost.Reset();
		EngineHost.AssetRoot = AssetRoot;
	}

	// a copy of the assets with extra files (path, text, path, text ...), made the asset root until its test ends
	public static string AssetsWith(params string[] files)
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-assets-" + Guid.NewGuid().ToString("N"));
		foreach (string f in Directory.GetFiles(AssetRoot, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(dir, Path.GetRelativePath(AssetRoot, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		for (int i = 0; i + 1 < files.Length; i += 2)
		{
			string to = Path.Combine(dir, files[i]);
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.WriteAllText(to, files[i + 1]);
		}
		EngineHost.AssetRoot = mCopy = dir;
		return dir;
	}

	// set on the assembly: the copy that AssetsWith made is deleted when its test ends
	public class DeleteAssetsCopy : BeforeAfterTestAttribute
	{
		public override void After(MethodInfo methodUnderTest)
		{
			if (mCopy != null)
				Directory.Delete(mCopy, true);
			mCopy = null;
		}
	}

	// runs a chunk on the game's Lua state; gives its first result as a string, throws on a Lua error
	public static string Lua(string chunk)
	{
		IntPtr L = LuaToAddonMgr.m_L;
		int top = LuaDLL.lua_gettop(L);
		bool ok = LuaDLL.luaL_loadstring(L, chunk) == 0 && LuaDLL.lua_pcall(L, 0, 1, 0) == 0;
		string result = LuaDLL.lua_tostring(L, -1);
		LuaDLL.lua_settop(L, top);
		return ok ? result : throw new Exception(result);
	}

	// a Lua global holding o
	public static void Global(string name, object o)
	{
		LuaToAddonMgr.PushObject(o);
		LuaDLL.lua_setglobal(LuaToAddonMgr.m_L, name);
	}

	// a new object under parent (none: at the root) at local x, y
	public static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; ++i)
			EngineHost.RunFrame(1f / 60f);
	}
}
