/*
 * Runs one scene load as four steps in order: unloading the previous scene, collecting prefab
 * paths from the config, loading those assets, and instantiating them under scene roots. Load
 * pumps each step's enumerator through StepStart and StepLoop. Each step reports 0 to 1 progress,
 * which progress maps into that step's slice of the whole load. The steps share static name lists,
 * a name-to-asset cache and a request queue, which Clear empties once SceneLoad is done with the
 * instance. The roots are registered with the Scene1 in SceneLoad.mScene0, so the next load's
 * Unload destroys them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Waste;
using UnityEngine;

internal class SceneLoadInfo {
	private static List<string> mCachePrefabNames = new List<string>();
	private static List<string> independentNames = new List<string>();
	private static List<string> nGuiNames = new List<string>();
	private static Dictionary<string, UnityEngine.Object> mCacheDict = null;

	public GameObject mGoGuiRoot;
	public GameObject mGoSceneRoot;
	public Transform mTransSceneRoot;
	public IEnumerator mStepRoutine;
	public string mStepName;
	public object mStepWait;
	public int mStepTick;
	/// <summary>
	/// Checked after each step; when true, Load stops without running the remaining steps.
	/// </summary>
	public bool mIsAbort = false;
	public bool mHasPreScene = false;
	private const int assetRequestQueueSize = 50;
	private static Queue<Request> mRequestQueue;
	private static string[] ConcatArray = new string[3];

	public float mStepProgress;
	public float mPrevProgress;
	public float mNextProgress;

	static SceneLoadInfo() {
		mCacheDict = new Dictionary<string, UnityEngine.Object>(20);
		mRequestQueue = new Queue<Request>(assetRequestQueueSize);
	}

	/// <summary>
	/// The old upper bound becomes mPrevProgress, so this step spans from the last step's end up to
	/// nextProgress.
	/// </summary>
	private void StepStart(IEnumerator fn, string name, float nextProgress) {
		mStepRoutine = fn;
		mStepName = name;
		mStepTick = Environment.TickCount;
		SetNextProgress(nextProgress);
		SetStepProgress(0f);
	}

	/// <summary>
	/// An exception inside a step is logged and ends that step, so Load moves on to the next one.
	/// </summary>
	private bool StepLoop() {
		try {
			if (mStepRoutine.MoveNext()) {
				mStepWait = mStepRoutine.Current;
				return true;
			}
		} catch (Exception exception) {
			Debug.LogException(exception);
		}
		return false;
	}

	public IEnumerator Unload() {
		using (var p = new TinyPerf("SceneUnload")) {
			M5UI2DParent.CallOnEvent("SCENE_UNLOAD", new object[] { SceneDataTool.mNameId });
		}
		if (SceneLoad.mScene0 != null) {
			SceneLoad.mScene0.EndScene();
			SceneLoad.mScene0 = null;
		}
		yield return SceneLoad.waitForEndOfFrame;
	}

	public IEnumerator Load(bool blackScreen) {
		// Set by the fade-out callback. The end of Load waits for it before fading back in.
		bool blackFinish = false;
		if (blackScreen) {
			CameraFade.StartAlphaFade(0f, 1f, 0.3f, 0f,
				() => {
					blackFinish = true;
				});
			yield return new WaitForSeconds(0.5f);
		}

		yield return SceneLoad.waitForEndOfFrame;
		yield return CoroutineTool.WaitForUnloadUnusedAssets();

		// Unload runs only when a scene came before this load, and mHasPreScene later makes
		// LoadAssetCallback clear pools and unused assets.
		if (SceneLoad.mScene0 != null) {
			mHasPreScene = true;
			StepStart(Unload(), "UnloadCallback", 0.01f);
			while (StepLoop()) {
				yield return mStepWait;
			}
			if (mIsAbort) {
				yield break;
			}
		}

		{
			// A new Scene1 is installed before building, so every root created below is registered
			// for destruction by the next load.
			Scene1 scene = new Scene1();
			SceneLoad.mScene0 = scene;
		}

		StepStart(LoadConfigCallback(), "LoadConfigCallback", 0.03f);
		while (StepLoop()) {
			yield return mStepWait;
		}
		if (mIsAbort) {
			yield break;
		}

		StepStart(LoadAssetCallback(), "LoadAssetCallback", 0.9f);
		while (StepLoop()) {
			yield return mStepWait;
		}
		if (mIsAbort) {
			yield break;
		}

		StepStart(BuildSceneCallback(), "BuildSceneCallback", 1.0f);
		while (StepLoop()) {
			yield return mStepWait;
		}
		if (mIsAbort) {
			yield break;
		}

		if (blackScreen) {
			while (!blackFinish) {
				yield return null;
			}
			CameraFade.StartAlphaFade (1f, 0, 1f, 0.2f,
				() => {
				});
		}
	}

	/// <summary>
	/// Called only while assets remain, so assetCount is positive. With 10 of 40 loaded the step
	/// value is 0.25, which in the 0.03 to 0.9 slice gives 0.03 + 0.87 * 0.25 = 0.2475 overall.
	/// </summary>
	private void SetAssetProgress(int loadedCount, int assetCount) {
		SetStepProgress(loadedCount / (float)assetCount);
	}

	static T GetAsset<T>(string name) where T : UnityEngine.Object
	{
		var o = GCOptimize.X_TryGetValue(mCacheDict, name);
		return o as T;
	}
	
	static GameObject GetInst(string name, bool copyName)
	{
		GameObject goRef = GetAsset<GameObject>(name);
		if (goRef == null)
		{
			return null;
		}
		var go = UnityEngine.Object.Instantiate(goRef) as GameObject;
		if (copyName) {
			// Unity gives clones a "(Clone)" suffix, so copyName puts the prefab's name back.
			go.name = goRef.name;
		}
		return go;
	}

	private IEnumerator LoadConfigCallback() {
		independentNames.Clear();
		mCachePrefabNames.Clear();
		nGuiNames.Clear();
		int guiNum = SceneDataTool.mInfo.GUI.Length;
		for (int i = 0; i < guiNum; i++)
		{
			// Scene path scenes/town with GUI entry hud gives scenes/town/gui/hud. GUI paths enter
			// mCachePrefabNames first, then independent ones.
			string path = SceneDataTool.mScenePath + "/gui/" + SceneDataTool.mInfo.GUI[i];
			mCachePrefabNames.Add(path);
			nGuiNames.Add(path);
		}
		int independentNum = SceneDataTool.mInfo.independent.Length;
		for (int j = 0; j < independentNum; j++)
		{
			string path = SceneDataTool.mScenePath + "/independent/" + SceneDataTool.mInfo.independent[j];
			mCachePrefabNames.Add(path);
			independentNames.Add(path);
		}
		yield return SceneLoad.waitForEndOfFrame;
	}
	
	/// <summary>
	/// Loads each config prefab into mCacheDict before any cleanup of the previous scene, so the
	/// new scene's assets are already referenced when pools are cleared and unused assets are
	/// unloaded. Names that load nothing are skipped.
	/// </summary>
	static void CacheAssets() {
		for (int i = 0, count = mCachePrefabNames.Count; i < count; ++i) {
			var file = mCachePrefabNames[i];
			var asset = AssetBundleManager.Load<UnityEngine.Object>(file);
			if (asset) {
				mCacheDict[file] = asset;
			}
		}
	}

	private IEnumerator LoadAssetCallback() {
		CacheAssets();
		var cachedCount = GCOptimize.X_IntToString(mCacheDict.Count);
		var allCount = GCOptimize.X_IntToString(mCachePrefabNames.Count);
		FWDebugUtil.Log("[LoadAssetCallback] cached assets = {0}, all assets = {1}", cachedCount, allCount);
		if (mHasPreScene) {
			PrefabManager.Clear();
			AssetPoolManager.Clear();
			yield return SceneLoad.waitForEndOfFrame;
			if(!GameGlobal.IsGmGlobalFlag("DisablePreUnloadAssets"))
			{
				AssetBundleManager.UnloadUnusedAssets();
				yield return CoroutineTool.WaitForUnloadUnusedAssets();
			}
		}
		// Preloaded names go after the config prefabs. SceneLoad's list is taken, so the next load
		// starts with none.
		var preloadAssets = SceneLoad.mPreloadAssets;
		if (preloadAssets != null) {
			SceneLoad.mPreloadAssets = null;
			for (int i = 0; i < preloadAssets.Count; ++i) {
				mCachePrefabNames.Add(preloadAssets[i]);
			}
		}
		int tickLimit = SceneLoad.tickLimit;
		int tick = Environment.TickCount;
		int listCount = mCachePrefabNames.Count;
		int loadIndex = 0;
		int postIndex = 0;
		while (loadIndex < mCachePrefabNames.Count)
		{
			// At most 40 requests are in flight (four fifths of 50). The time check comes after
			// each enqueue, so when nothing is pending at least one request is posted and Peek
			// never meets an empty queue.
			while (postIndex - loadIndex < assetRequestQueueSize * 4 / 5 && postIndex < listCount) {
				var path = mCachePrefabNames[postIndex++];
				var req = AssetBundleManager.LoadAsyncBoost(path);
				mRequestQueue.Enqueue(req);
				if (Environment.TickCount - tick > tickLimit) {
					break;
				}
			}
			// The queue is filled in list order, so its head always belongs to
			// mCachePrefabNames[loadIndex].
			var curReq = mRequestQueue.Peek();
			// If the head is still loading, the frame ends and the time budget restarts on the
			// next frame.
			if (!curReq.isDone) {
				SetAssetProgress(loadIndex, listCount);
				yield return SceneLoad.waitForEndOfFrame;
				tick = Environment.TickCount;
				continue;
			}
			mRequestQueue.Dequeue();
			var file = mCachePrefabNames[loadIndex];
			var asset = curReq.asset;
			// The asset is read before Release. A failed load is logged but still counted, so the
			// loop and progress still reach the end.
			curReq.Release();
			if (asset == null) {
				FWDebugUtil.LogError("SceneLoad {0} : failed load async asset {1} ",
						SceneDataTool.mScenePath,
						file);
			} else {
				mCacheDict[file] = asset;
			}
			loadIndex++;
			// After tickLimit milliseconds of work in one frame, progress is updated and the loop
			// yields.
			if (Environment.TickCount - tick > tickLimit) {
				SetAssetProgress(loadIndex, listCount);
				yield return SceneLoad.waitForEndOfFrame;
				tick = Environment.TickCount;
			}
		}
		// Fills SceneLoad.mCachePreloadAssets before GameGlobal.OnBeginScene runs.
		CheckAssets(preloadAssets);
		using (new TinyPerf("GameGlobal", true)) {
			GameGlobal.OnBeginScene();
		}
		SetStepProgress(1f);
		yield return SceneLoad.waitForEndOfFrame;
	}

	private IEnumerator BuildSceneCallback() {
		int independentCount = independentNames.Count;
		// The INDEPENDENT root exists only when the config lists independent prefabs; its child
		// Independent, made later, holds the instances.
		if (independentCount > 0) {
			mGoSceneRoot = new GameObject("INDEPENDENT");
			mTransSceneRoot = mGoSceneRoot.transform;
			SceneLoad.mScene0.Add(mGoSceneRoot);
		}

		SetStepProgress(0.35f);
		yield return SceneLoad.waitForEndOfFrame;

		int guiCount = nGuiNames.Count;
		if (guiCount > 0) {
			mGoGuiRoot = new GameObject("GUI");
			var pTransform = mGoGuiRoot.transform;
			SceneLoad.mScene0.Add(mGoGuiRoot);

			// The GUI root sits at the world origin with unit scale and no rotation. A prefab for
			// which GetInst returns null is skipped.
			pTransform.parent = null;
			pTransform.localScale = Vector3.one;
			pTransform.localRotation = Quaternion.identity;
			pTransform.localPosition = Vector3.zero;

			for (int i = 0; i < guiCount; i++)
			{
				GameObject guiGameObject = GetInst(nGuiNames[i], true);
				if (guiGameObject != null) {
					var guiTransform3D = guiGameObject.transform;
					guiTransform3D.parent = pTransform;
				}
			}
		}

		SetStepProgress(0.74f);
		yield return SceneLoad.waitForEndOfFrame;

		if (independentCount > 0) {
			// This child is not registered with Scene1, but it goes away with INDEPENDENT because
			// destroying a GameObject destroys its children.
			GameObject goGameObject = new GameObject("Independent");
			var pTransform = goGameObject.transform;
			pTransform.parent = mTransSceneRoot;
			pTransform.localScale = Vector3.one;
			pTransform.localRotation = Quaternion.identity;
			pTransform.localPosition = Vector3.zero;

			for (int i = 0; i < independentCount; i++) {
				GameObject go = GetInst(independentNames[i], true);
				if (go != null) {
					var transform = go.transform;
					transform.parent = pTransform;
				}
			}
		}

		SetStepProgress(0.95f);
		yield return SceneLoad.waitForEndOfFrame;

		SetStepProgress(1f);
		yield return SceneLoad.waitForEndOfFrame;
	}

	public void Clear() {
		mCacheDict.Clear();
		mCachePrefabNames.Clear();
		nGuiNames.Clear();
		independentNames.Clear();
		// Releases requests still queued, as when a stopped load leaves some pending.
		var queue = mRequestQueue;
		if (queue != null) {
			while (queue.Count > 0) {
				var req = queue.Dequeue();
				req.Release();
			}
		}
	}

	/// <summary>
	/// Only preloads that ended up in mCacheDict are passed on, so three names with one failed load
	/// give a two-entry dictionary.
	/// </summary>
	void CheckAssets(List<string> preloadAssets) {
		if (preloadAssets != null) {
			var cacheDict = new Dictionary<string, UnityEngine.Object>(preloadAssets.Count);
			for (int i = 0; i < preloadAssets.Count; ++i) {
				var file = preloadAssets[i];
				var asset = GetAsset<UnityEngine.Object>(file);
				if(asset) {
					cacheDict[file] = asset;
				}
			}
			SceneLoad.mCachePreloadAssets = cacheDict;
		}
	}

	/// <summary>
	/// Clamps to 0..1, so a step never pushes overall progress outside its slice.
	/// </summary>
	private void SetStepProgress(float v)
	{
		if (v < 0f)
		{
			v = 0f;
		}
		else if (v > 1f)
		{
			v = 1f;
		}
		mStepProgress = v;
	}

	private void SetNextProgress(float v)
	{
		mPrevProgress = mNextProgress;
		mNextProgress = v;
	}

	public float progress
	{
		get
		{
			// Linear interpolation inside the current slice: prev 0.01, next 0.03 and step 0.5
			// give 0.02.
			float value = this.mPrevProgress + (this.mNextProgress - this.mPrevProgress) * this.mStepProgress;
			if (value < 0f)
			{
				value = 0f;
			}
			else if (value > 1f)
			{
				value = 1f;
			}
			return value;
		}
	}
}
