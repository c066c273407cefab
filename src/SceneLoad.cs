/*
 * Starts and tracks scene loads as coroutines on GameApp. Load records the scene path, reads
 * scenes/<id>/index through SceneDataTool, and runs LoadSafeWrap. That coroutine drives a
 * SceneLoadInfo through its steps, frees memory, announces SCENE_LOAD_FINISHED and can wait for
 * forced synchronous loads to settle. Other code polls the load through progress and
 * IsAssetUnsafe. The Preload methods hand extra asset names to the next load and keep the results
 * until GetPreloadAsset claims them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Waste;
using Waste.PkgTools;
using UnityEngine;
using LuaInterface;

public class SceneLoad {
	static public YieldInstruction waitForEndOfFrame = new WaitForEndOfFrame();
	static public YieldInstruction wait500ms = new WaitForSeconds(0.5f);
	static public YieldInstruction wait1s = new WaitForSeconds(1f);

	static private Coroutine mCoroutine = null;
	static private float m_fLastProgress = 0f;
	static private SceneLoadInfo mLoadInfo = null;
	public static Scene1 mScene0 = null;
	public static bool mIsLoadScene = false;

	public static bool forceSync = true;

	public static bool IsLoading {
		get { return mIsLoadScene; }
		set { mIsLoadScene = value; }
	}

	/// <summary>
	/// Milliseconds of asset work SceneLoadInfo allows per frame before it yields.
	/// </summary>
	public static int tickLimit = 50;

	private static IEnumerator LoadSafeWrap(string nameId, bool blackScreen)
	{
		mIsLoadScene = true;
		int tickStart = Environment.TickCount;
		Application.targetFrameRate = -1;
		mLoadInfo = new SceneLoadInfo();
		Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;
		AssetBundleWorker.EnableWork2(true);
		yield return CoroutineTool.SafeCoroutine("SceneLoadInfo", mLoadInfo.Load(blackScreen));
		// Work2 is enabled only while SceneLoadInfo.Load runs. mLoadInfo is then cleared and
		// nulled, which is why progress keeps its last value.
		AssetBundleWorker.EnableWork2(false);
		mLoadInfo.Clear();
		mLoadInfo = null;
		mCoroutine = null;
		// A full Lua collection, an unused-asset unload and a managed GC run here, so memory the
		// old scene released is reclaimed before the finish event.
		IntPtr L = LuaToAddonMgr.m_L;
		LuaDLL.lua_gc(L, LuaGCOptions.LUA_GCCOLLECT, 0);
		AssetBundleManager.UnloadUnusedAssets();
		yield return CoroutineTool.WaitForUnloadUnusedAssets();
		GC.Collect();
		AssetBundleManager.ValidateAssetInfos();
		int tickDelta = Environment.TickCount - tickStart;
		var pkgFileCount = PkgFunctions.countOfFileOpened();
		FWDebugUtil.LogNote("SceneLoad {0} done : time={1}ms, xpq3 handle={2}, dep ab={3}",
			nameId, tickDelta, pkgFileCount, AssetBundleManager.assetBundlesLoaded.Count);
		mIsLoadScene = false;
		using (var p = new TinyPerf("SceneLoadFinish"))
		{
			M5UI2DParent.CallOnEvent("SCENE_LOAD_FINISHED", new object[] { SceneDataTool.mNameId });
		}
		if (forceSync) {
			AssetBundleManager.forceSync = true;
			int tick = Environment.TickCount;
			// Each pass resets forceSyncCount and waits five frames. It repeats while more than
			// five forced loads happened in that window, for up to about 5000 ms. Counts of 12 and
			// then 3 stop after two passes.
			do {
				AssetBundleManager.forceSyncCount = 0;
				for (int i = 0; i < 5; ++i) {
					yield return waitForEndOfFrame;
				}
			} while (AssetBundleManager.forceSyncCount > 5 && Environment.TickCount - tick < 5000);
			AssetBundleManager.forceSync = false;
			FWDebugUtil.LogNote("[SceneLoad] done force sync");
		}
		Application.targetFrameRate = GameApp.mSaveFPS;
	}

	public static void Load(string nameId, bool blackFill) {
		m_fLastProgress = 0;
		AssetBundleManager.forceSync = false;
		// A load already running is stopped and its SceneLoadInfo cleared, so the new load starts
		// with an empty cache and request queue.
		if (mCoroutine != null) {
			GameApp.mInstance.StopCoroutine(mCoroutine);
			mCoroutine = null;
			if (mLoadInfo != null) {
				mLoadInfo.Clear();
				mLoadInfo = null;
			}
		}
		string scenePath = "scenes/" + nameId;
		SceneDataTool.mScenePath = scenePath;
		SceneDataTool.mNameId = nameId;
		string cfgPath = scenePath + "/index";
		// If the config is missing or invalid, nothing starts, although the scene path and id
		// already name the new scene.
		if (!SceneDataTool.LoadCFG(cfgPath))
		{
			return;
		}
		IEnumerator wrapper = CoroutineTool.BoostCoroutine("SceneLoadWrap", LoadSafeWrap(nameId, blackFill));
		mCoroutine = GameApp.mInstance.StartCoroutine(wrapper);
	}

	public static float progress
	{
		get
		{
			if (mLoadInfo != null)
			{
				// Polling after the load ends still returns the final value, until the next Load
				// resets it to 0.
				m_fLastProgress = mLoadInfo.progress;
			}
			return m_fLastProgress;
		}
	}

	public static bool IsAssetUnsafe
	{
		get
		{
			// True during a load or while an unused-asset unload is pending.
			return mIsLoadScene || AssetBundleManager.unloadUnusedAssetsPosted;
		}
	}

	public static List<string> mPreloadAssets = null;
	public static Dictionary<string, UnityEngine.Object> mCachePreloadAssets = null;
	public static void Preload(string file)
	{
		if (mPreloadAssets == null) {
			mPreloadAssets = new List<string>(50);
		}
		// Each name is kept once. LoadAssetCallback takes the list and sets this field back to
		// null.
		if (mPreloadAssets.IndexOf(file) >= 0) {
			return;
		}
		mPreloadAssets.Add(file);
	}

	public static void PreloadClear()
	{
		if (mCachePreloadAssets == null) {
			return;
		}
		// Any entry still cached was preloaded but never fetched.
		foreach(var item in mCachePreloadAssets) {
			FWDebugUtil.LogNote("preload not hit : {0}", item.Key);
		}
		mCachePreloadAssets = null;
	}

	static UnityEngine.Object GetPreloadAsset(string file, string e)
	{
		UnityEngine.Object o = null;
		// A cached preload is handed out once and removed. A miss, or a second request, falls back
		// to AssetBundleManager.Load.
		if (mCachePreloadAssets != null
			&& mCachePreloadAssets.TryGetValue(file, out o)) {
			mCachePreloadAssets.Remove(file);
		}
		if (o == null) {
			o = AssetBundleManager.Load<UnityEngine.Object>(file);
		}
		return o;
	}

	public static T GetPreloadAsset<T>(string file, string e) where T : UnityEngine.Object
	{
		return GetPreloadAsset(file, e) as T;
	}

	public static IEnumerator UnloadRoutine()
	{
		mScene0.EndScene();
		mScene0 = null;
		yield return waitForEndOfFrame;
	}
}
