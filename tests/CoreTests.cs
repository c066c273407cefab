using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameMod;
using UnityEngine;
using Waste;
using Waste.Excel;
using Xunit;

// the runtime core: tables, asset loading, textures, coroutines, pools
public class CoreTests
{
	/// <summary>
	/// An empty behaviour that serves only as the host for X_StartBoostCoroutine in the coroutine
	/// test.
	/// </summary>
	public class Runner : MonoBehaviour
	{
	}

	static unsafe string Cell(RawTable t, int line, int col)
	{
		RawLine* l = t.mHead;
		for (int i = 0; i < line; i++)
			l = l->GetNext();
		RawText* x = l->GetText(col);
		return x == null ? null : new string(x->mData, 0, x->mSize);
	}

	[Fact]
	public void TableReadsQuotesCrlfTitleAndDropsEmptyLines()
	{
		// a.txt mixes a doubled-quote cell, CRLF endings, an empty line, a quoted cell spanning a
		// newline and a tabs-only line. b.txt repeats the hp column, and d.json lists its files as
		// b then a.
		string dir = Support.AssetsWith(
			"t/a.txt", "id\tname\tnote\r\n1\t\"say \"\"hi\"\"\"\tx\r\n\r\n2\t\"two\nlines\"\tend\n\t\t\n3\tc\n",
			"t/b.txt", "id\thp\thp\n4\t10\t20",
			"t/d.json", "{\"fields\":[{\"name\":\"id\"},{\"name\":\"hp\"},{\"name\":\"hp\"}],\"files\":[\"b\",\"a\"]}");
		var t = new Table();
		Assert.True(t.LoadText("t/a"));
		// The header, the empty line and the tabs-only line are not rows, which leaves ids 1, 2
		// and 3.
		Assert.Equal(3, t.Lines.Count);
		// Inside quotes a doubled quote reads as one, so "say ""hi""" becomes say "hi".
		Assert.Equal("say \"hi\"", t[0][1]);
		Assert.Equal("x", t[0][2]);
		Assert.Equal("two\nlines", t[1][1]);
		Assert.Equal("c", t[2][1]);
		Assert.False(new Table().LoadText("t/none"));

		var j = new Table();
		// The rows follow the JSON's file order, so row 0 is b's 4/10/20 and the count is 1 from b
		// plus 3 from a, which gives 4. Both hp columns keep their own index, 1 and 2.
		Assert.True(j.LoadJson("t/d", "t/"));
		Assert.Equal(new[] { 1, 2 }, Array.ConvertAll(j.Fields["hp"], f => f.Index));
		Assert.Equal(new[] { "4", "10", "20" }, j[0].Cells);
		Assert.Equal(4, j.Lines.Count);
		Assert.False(new Table().LoadJson("t/none", "t/"));

		// One row is written through WriteCell: a plain cell, one holding a quote, a tab and a
		// CRLF, and an empty one. Reading it back must give the exact strings, so WriteCell's
		// quoting has to match what LoadText parses.
		using (var sw = new StreamWriter(Path.Combine(dir, "t/w.txt")))
		{
			sw.Write("a\tb\tc\n");
			Table.WriteCell(sw, "plain");
			sw.Write('\t');
			Table.WriteCell(sw, "q\"t\tx\r\ny");
			sw.Write('\t');
			Table.WriteCell(sw, "");
			sw.Write("\n");
		}
		var w = new Table();
		Assert.True(w.LoadText("t/w"));
		Assert.Equal(new[] { "plain", "q\"t\tx\r\ny", "" }, w[0].Cells);
	}

	[Fact]
	public unsafe void RawTableLoadsTextJsonConfigAndCells()
	{
		Support.AssetsWith(
			"r/a.txt", "id\tname\tlv\n1\t\"x\"\"y\"\t3\r\n\r\n\t\n2\tb\n",
			"r/b.txt", "id\tname\n3\tc",
			"r/d.json", "{\"fields\":[{\"name\":\"id\"},{\"name\":\"name\"},{\"name\":\"lv\"}],\"files\":[\"a\",\"b\"]}");
		using (var t = new RawTable())
		{
			Assert.True(t.LoadText("r/a", ".txt"));
			// Only ids 1 and 2 count, because the empty line and the tab-only line add no row.
			Assert.Equal(2, t.mCount);
			Assert.Equal("x\"y", Cell(t, 0, 1));
			Assert.Equal("3", Cell(t, 0, 2));
			Assert.Equal("b", Cell(t, 1, 1));
			// Row 2 ends after its name, so the missing lv cell gives null, not an empty string.
			Assert.Null(Cell(t, 1, 2));
			Assert.False(t.LoadText("r/none", ".txt"));
		}
		using (var t = new RawTable())
		{
			Assert.True(t.LoadJson("r/d", "r/"));
			Assert.Equal(3, t.mCount);
			Assert.Equal("c", Cell(t, 2, 1));
			Assert.Equal(2, t.Fields["lv"][0].Index);

			// The header orders its columns differently from the table and adds an unknown column,
			// other. The count rises from 3 to 4, so only the row with id 5 adds a line, and the
			// no/id row adds none. The row for id 2 takes lv 9 but keeps its name b, despite its
			// empty name cell. The new line's cells are read by header name into the table's order
			// id, name, lv, giving 5, new, 7. The bytes stay pinned only while LoadCell runs.
			byte[] cells = System.Text.Encoding.UTF8.GetBytes("lv\tid\tname\tother\n9\t2\t\n7\t5\tnew\tz\nno\tid\n");
			fixed (byte* p = cells)
				t.LoadCell(new[] { new RawAsset { bytep = p, byteCount = cells.Length } });
			Assert.Equal(4, t.mCount);
			Assert.Equal("b", Cell(t, 1, 1));
			Assert.Equal("9", Cell(t, 1, 2));
			Assert.Equal(new[] { "5", "new", "7" }, new[] { Cell(t, 3, 0), Cell(t, 3, 1), Cell(t, 3, 2) });
		}
		using (var t = new RawTable())
		{
			// The data starts with a byte order mark before the k header, and the test expects the
			// row still to load.
			byte[] data = System.Text.Encoding.UTF8.GetBytes("\uFEFFk\tv\n1\tone\n");
			var cfg = new MBLoadAssistor.RawConfig { fields = new[] { new MBLoadAssistor.RawField { name = "k" }, new MBLoadAssistor.RawField { name = "v" } } };
			fixed (byte* p = data)
				Assert.True(t.LoadConfig("cfg", cfg, new[] { new RawAsset { bytep = p, byteCount = data.Length } }));
			Assert.Equal(1, t.mCount);
			Assert.Equal("one", Cell(t, 0, 1));
			Assert.False(t.LoadConfig("cfg", null, null));
		}
	}

	[Fact]
	public void PlayerNamesLoadFromTheAssetRoot()
	{
		Support.FreshWorld();
		mb_autoname_sp.init();
		// The player-name table in the asset root has 6 data rows, and name is column 1.
		Assert.Equal(6, mb_autoname_sp.m_na.Lines.Count);
		Assert.Equal("Alex", mb_autoname_sp.m_na[0][1]);
	}

	[Fact]
	public void AssetsLoadAsyncForceSyncAndUnloadOverFrames()
	{
		Support.FreshWorld();
		Assert.Null(AssetBundleManager.ABLoadText("en/none", ".txt"));
		Assert.StartsWith("id\tname", AssetBundleManager.ABLoadText("en/player_name", ".txt"));
		// A missing file gives invalid raw data with byteCount -1. A found one keeps exactly one
		// file open until Dispose.
		RawData none = AssetBundleManager.ABLoadRaw("en/none", ".txt");
		Assert.False(none.valid);
		Assert.Equal(-1, none.byteCount);
		RawData raw = AssetBundleManager.ABLoadRaw("en/player_name", ".txt");
		Assert.Equal(1, Waste.PkgTools.PkgFunctions.countOfFileOpened());
		raw.Dispose();
		Assert.Equal(0, Waste.PkgTools.PkgFunctions.countOfFileOpened());

		// Of the three requests, a finishes only on the second frame. b waits until EnableWork2 is
		// on for a frame. c, naming a missing asset, finishes with a null asset.
		Request a = AssetBundleManager.LoadAsyncBoost("font-stable/WORDART-1001");
		Request b = AssetBundleManager.LoadAsyncBoost("font-stable/WORDART-1004");
		Request c = AssetBundleManager.LoadAsyncBoost("font-stable/none");
		Assert.False(a.isDone);
		Support.Frames(1);
		Assert.False(a.isDone);
		Support.Frames(1);
		Assert.Equal("WORDART-1001", a.asset.name);
		Assert.False(b.isDone);
		AssetBundleWorker.EnableWork2(true);
		Support.Frames(1);
		AssetBundleWorker.EnableWork2(false);
		Assert.True(b.isDone && c.isDone);
		Assert.Null(c.asset);
		// A synchronous Load of an asset already loaded asynchronously returns the same object,
		// and Release then empties the request.
		Assert.Same(a.asset, AssetBundleManager.Load<GameObject>("font-stable/WORDART-1001"));
		a.Release();
		Assert.Null(a.asset);

		// With forceSync set, the request is done as soon as it returns, and forceSyncCount
		// records one forced load.
		AssetBundleManager.forceSync = true;
		AssetBundleManager.forceSyncCount = 0;
		Request d = AssetBundleManager.LoadAsyncBoost("test/blank-33x21");
		AssetBundleManager.forceSync = false;
		Assert.True(d.isDone);
		Assert.Equal(1, AssetBundleManager.forceSyncCount);

		// The unload is posted on one frame and cleared on the next. Only then does the wait
		// coroutine end, with every bundle unloaded.
		int loaded = AssetBundleManager.assetBundlesLoaded.Count;
		Assert.True(loaded > 0);
		AssetBundleManager.UnloadUnusedAssets();
		IEnumerator wait = CoroutineTool.WaitForUnloadUnusedAssets();
		Assert.True(wait.MoveNext());
		Support.Frames(1);
		Assert.True(AssetBundleManager.unloadUnusedAssetsPosted);
		Support.Frames(1);
		Assert.False(AssetBundleManager.unloadUnusedAssetsPosted);
		Assert.False(wait.MoveNext());
		Assert.Empty(AssetBundleManager.assetBundlesLoaded);
	}

	[Fact]
	public void LazyTextureShowsItsFileSyncAndAsync()
	{
		Support.FreshWorld();
		AssetPoolManager.Clear();
		var tex = new GameObject("sync").AddComponent<NGUILazyTexture>();
		tex.fileUri = "test/blank-33x21";
		Assert.Equal(33, tex.mainTexture.width);
		// The file is 33 by 21, and the test expects MakePixelPerfect to give 34 by 22.
		tex.MakePixelPerfect();
		Assert.Equal(34, tex.width);
		Assert.Equal(22, tex.height);

		// Clearing the pool keeps the async load from finding the texture the sync load left
		// behind, which the null check just after it depends on.
		AssetPoolManager.Clear();
		var lazy = new GameObject("async").AddComponent<NGUILazyTexture>();
		// The private mAsync flag is set before fileUri, so this assignment loads in the
		// background and the texture appears within three frames.
		typeof(NGUILazyTexture).GetField("mAsync", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lazy, true);
		lazy.fileUri = "test/blank-33x21";
		Assert.Null(lazy.mainTexture);
		Support.Frames(3);
		Assert.Equal(21, lazy.mainTexture.height);
		// A second lazy texture on the same file gets the very same texture object.
		var other = new GameObject("shared").AddComponent<NGUILazyTexture>();
		other.fileUri = "test/blank-33x21";
		Assert.Same(lazy.mainTexture, other.mainTexture);

		// Switching to a missing file leaves no texture once the frames have run.
		lazy.fileUri = "test/none";
		Support.Frames(3);
		Assert.Null(lazy.mainTexture);
	}

	[Fact]
	public void ResidentAssetsShadersAndFlowEffects()
	{
		Support.FreshWorld();
		GameResident.LoadToGame();
		// LoadToGame fills the static flow-light texture, 64 wide, the flow circle and the
		// WORDART-1004 font.
		Assert.Equal(64, NGUIFlowTexture.gFLOWLIGHT.width);
		Assert.NotNull(NGUIFlowCircle.gFLOWCIRCLE);
		Assert.NotNull(GameResident.WORDART1004.GetComponent<UIFont>());

		Assert.Equal("Unlit/Text", NGUIShaderMgr.Load("Unlit/Text").name);
		// Looking up the gl-shader path with the flag set gives no shader.
		Assert.Null(NGUIShaderMgr.Load("gl-shader/NGUI/Unlit - Text", true));

		// Each effect sits on an object with a lazy texture. The flow material takes gFLOWLIGHT at
		// once, and after three frames the private mUvAdd of both the flow and the circle has
		// grown past 0. The glow, after RetryTexture, uses the 33-wide file as _MainTex.
		var go = new GameObject("flow");
		go.AddComponent<NGUILazyTexture>().fileUri = "test/blank-33x21";
		var flow = go.AddComponent<NGUIFlowTexture>();
		var circle = new GameObject("circle");
		circle.AddComponent<NGUILazyTexture>().fileUri = "test/blank-33x21";
		var c = circle.AddComponent<NGUIFlowCircle>();
		var glow = new GameObject("glow");
		glow.AddComponent<NGUILazyTexture>().fileUri = "test/blank-33x21";
		var g = glow.AddComponent<NGUIGlowTexture>();
		g.RetryTexture();
		Assert.Same(NGUIFlowTexture.gFLOWLIGHT, flow.mCurMaterial.GetTexture("_FlowLightTex"));
		Support.Frames(3);
		Func<object, float> uvAdd = o => (float)o.GetType().GetField("mUvAdd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		Assert.True(uvAdd(flow) > 0f);
		Assert.True(uvAdd(c) > 0f);
		Assert.Equal(33, g.mCurMaterial.GetTexture("_MainTex").width);

		GameResident.Unload();
		Assert.Null(NGUIFlowTexture.gFLOWLIGHT);
	}

	static IEnumerator Inner(List<string> log)
	{
		log.Add("i1");
		yield return null;
		log.Add("i2");
	}

	/// <summary>
	/// Yields Inner as a nested coroutine, then throws after o2 when fail is set, so o3 is reached
	/// only on success.
	/// </summary>
	static IEnumerator Outer(List<string> log, bool fail)
	{
		log.Add("o1");
		yield return Inner(log);
		log.Add("o2");
		if (fail)
			throw new InvalidOperationException("boom");
		yield return null;
		log.Add("o3");
	}

	[Fact]
	public void CoroutinesNestFailWithALogAndCacheWaits()
	{
		Support.FreshWorld();
		TextWriter stderr = Console.Error;
		var errors = new StringWriter();
		// Standard error is captured so that the coroutine error lines can be checked, and it is
		// restored only after the SafeCoroutine check.
		Console.SetError(errors);
		var host = new GameObject("host").AddComponent<Runner>();
		var log = new List<string>();
		// The boosted coroutine runs the nested iterator inline. The throw after o2 ends it with a
		// logged error instead of escaping from Frames.
		host.X_StartBoostCoroutine("boost", Outer(log, true));
		Support.Frames(3);
		Assert.Equal(new[] { "o1", "i1", "i2", "o2" }, log);
		Assert.Contains("BoostCoroutine boost Error", errors.ToString());

		log.Clear();
		host.X_StartBoostCoroutine("ok", Outer(log, false));
		Support.Frames(3);
		Assert.Equal(new[] { "o1", "i1", "i2", "o2", "o3" }, log);

		log.Clear();
		// SafeCoroutine hands the nested Inner out as Current instead of running it, so i1 is
		// never logged. The second MoveNext resumes Outer, which logs o2 and throws, and the error
		// is logged while the enumeration ends with false.
		IEnumerator safe = CoroutineTool.SafeCoroutine("safe", Outer(log, true));
		Assert.True(safe.MoveNext());
		Assert.IsAssignableFrom<IEnumerator>(safe.Current);
		Assert.False(safe.MoveNext());
		Console.SetError(stderr);
		Assert.Contains("SafeCoroutine safe Error", errors.ToString());

		// Waits are cached by duration, so 0.3 returns one shared object and 0.31 returns another.
		Assert.Same(CoroutineTool.GetWaitForSeconds(0.3f), CoroutineTool.GetWaitForSeconds(0.3f));
		Assert.NotSame(CoroutineTool.GetWaitForSeconds(0.3f), CoroutineTool.GetWaitForSeconds(0.31f));
	}

	[Fact]
	public void RawListsGrowBoundAndResetInNativeMemory()
	{
		// After 40 adds, index 40 lies past the size. It reads zero, and writing it leaves the
		// size at 40.
		var v3 = new RawListVector3();
		for (int i = 0; i < 40; i++)
			v3.Add(new Vector3(i, 1, 2));
		Assert.Equal(40, v3.size);
		Assert.Equal(new Vector3(39, 1, 2), v3[39]);
		Assert.Equal(Vector3.zero, v3[40]);
		v3[40] = Vector3.one;
		Assert.Equal(40, v3.size);

		// Reset copies from another raw list or from a BetterList and replaces the old content, so
		// the size drops from 40 to 1.
		var copy = new RawListVector3();
		copy.Reset(v3);
		Assert.Equal(new Vector3(17, 1, 2), copy[17]);
		var bl = new BetterList<Vector3>();
		bl.Add(Vector3.up);
		copy.Reset(bl);
		Assert.Equal(1, copy.size);
		Assert.Equal(Vector3.up, copy[0]);

		var v2 = new RawListVector2();
		var bl2 = new BetterList<Vector2>();
		bl2.Add(new Vector2(3, 4));
		v2.Reset(bl2);
		v2.Add(Vector2.one);
		Assert.Equal(new Vector2(3, 4), v2[0]);
		Assert.Equal(Vector2.one, v2[1]);

		var c32 = new RawListColor32();
		c32.Add(new Color32(1, 2, 3, 4));
		var c2 = new RawListColor32();
		c2.Reset(c32);
		Assert.Equal(4, c2[0].a);
		// Reset(0) empties the list.
		c2.Reset(0);
		Assert.Equal(0, c2.size);

		foreach (RawListBase l in new RawListBase[] { v3, copy, v2, c32, c2 })
		{
			l.Clear();
			Assert.Equal(0, l.size);
		}
	}

	[Fact]
	public void SharedListsComeBackFromThePoolCleared()
	{
		// Adding 20 down to 1 and sorting ascending puts 1 first and 20 at buffer index 19. After
		// PutList, GetList returns the same instance, emptied.
		SharedList<int> a = SharedList<int>.GetList();
		for (int i = 20; i > 0; i--)
			a.Add(i);
		Assert.True(a.Contains(7));
		Assert.False(a.Contains(0));
		a.Sort((x, y) => x.CompareTo(y));
		Assert.Equal(1, a[0]);
		Assert.Equal(20, a.buffer[19]);
		SharedList<int>.PutList(a);
		Assert.Same(a, SharedList<int>.GetList());
		Assert.Equal(0, a.Count);
		Assert.False(a.Contains(7));
	}

	[Fact]
	public void PrefabsSpawnUnderTheirParentAndAreRecycled()
	{
		Support.FreshWorld();
		var parent = new GameObject("parent");
		// SpawnGameObject places the copy under the given parent. Spawn also sets the local
		// position, and the component keeps the prefab's gameId of 7.
		GameObject go = parent.SpawnGameObject("test/Pooled");
		Assert.Same(parent.transform, go.transform.parent);
		Assert.NotNull(M5UIPrefs.FindCall_label(go, "A/B"));
		Assert.Null(M5UIPrefs.GO_FindCall_X(go, "A/C"));
		var index = parent.Spawn<GameIndexComponent>("test/Pooled", new Vector3(1, 2, 0));
		Assert.Equal(7, index.gameId);
		Assert.Equal(new Vector3(1, 2, 0), index.transform.localPosition);
		Assert.NotSame(go, index.gameObject);

		// Recycling deactivates the object. The next spawn with a null parent reuses it, active
		// and at the root.
		go.GreenRecycle();
		Assert.False(go.activeSelf);
		Assert.Same(go, PrefabPoolExtensions.SpawnGameObject(null, "test/Pooled"));
		Assert.True(go.activeSelf);
		Assert.Null(go.transform.parent);

		index.gameObject.GreenRecycle();
		// After PrefabManager.Clear, the recycled instance is destroyed by the next frame. An
		// object that never came from the pool is also destroyed a frame after it is recycled.
		PrefabManager.Clear();
		Support.Frames(1);
		Assert.True(index == null);
		Assert.Null(parent.SpawnGameObject("test/none"));
		var loose = new GameObject("loose");
		loose.GreenRecycle();
		Support.Frames(1);
		Assert.True(loose == null);
	}

	[Fact]
	public void CameraFadeRunsOverFramesThenCallsBack()
	{
		Support.FreshWorld();
		bool done = false;
		// After 4 frames the alpha is strictly between 0 and 1 and the callback has not run. After
		// 10 frames it has run, and alpha is exactly 1.
		CameraFade.StartAlphaFade(0f, 1f, 0.1f, 0.05f, () => done = true);
		Support.Frames(4);
		Assert.True(CameraFade.mInstance.alpha > 0f && CameraFade.mInstance.alpha < 1f);
		Assert.False(done);
		Support.Frames(6);
		Assert.True(done);
		Assert.Equal(1f, CameraFade.mInstance.alpha);
	}
}
