/*
 * Starts the game from a clean world and checks what comes up: the GameApp singleton and its
 * service managers, the default glue scene and its frame, scene loads with preloads and unloads,
 * and the analytics and ad managers. Each test calls Support.FreshWorld first and often writes
 * extra assets. It then creates a GameApp and steps frames until SceneLoad is idle. The Watch
 * addon appends each load, registered scene event and destroy to the Lua global log, which the
 * tests read back through Support.Lua.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>
	/// Each entry ends in ';' so a test can match exact sequences. The 'log or ''' part starts the
	/// string on the first load, and events add the scene id through tostring, so a missing id
	/// shows as nil.
	/// </summary>
	const string Watch = @"local M = {}
function M.OnLoad(self)
	log = (log or '') .. 'load:' .. self.Component:GetName() .. ';'
	self.Component:RegisterEvent('SCENE_LOAD_FINISHED')
	self.Component:RegisterEvent('SCENE_UNLOAD')
	self.Component:RegisterEvent('SCENE_ACCOUNT_LOGIN')
end
function M.OnEvent(self, e, id)
	log = log .. e .. ':' .. self.Component:GetName() .. ':' .. tostring(id) .. ';'
end
function M.OnDestroy(self)
	log = log .. 'destroy:' .. self.Component:GetName() .. ';'
end
return M";

	/// <summary>
	/// Builds prefab JSON with one LuaCSFrame running the given addon; both strings go in
	/// unescaped, so they must hold no quotes or backslashes.
	/// </summary>
	static string Frame(string name, string addon)
	{
		return "{\"name\":\"" + name + "\",\"components\":[{\"type\":\"LuaCSFrame\",\"m_addon\":\"" + addon + "\"}]}";
	}

	// the game started on the glue scene, whose screen opens its frame: a LuaCSFrame with the given u_ variables
	// (name, path: GameObjects) and children; the frame's Lua table is the global F
	internal static LuaCSFrame Glue(string[] vars, string children)
	{
		Support.FreshWorld();
		string v = "";
		// Reads vars as name/target pairs, so {"u_page","page"} gives one GameObject variable
		// u_page bound to the child page; a trailing odd name is skipped.
		for (int i = 0; i + 1 < vars.Length; i += 2)
			v += (v == "" ? "" : ",") + "{\"script\":\"GameObject\",\"m_name\":\"" + vars[i] + "\",\"m_object\":\"" + vars[i + 1] + "\"}";
		Support.AssetsWith("lua/glued.lua", "local M = {} function M.OnLoad(self) F = self end return M",
			"addons/glue/GlueScreen.prefab.json", "{\"name\":\"GlueScreen\",\"components\":[{\"type\":\"LuaCSFrame\",\"m_addon\":\"glued\",\"m_vars\":[" + v + "]}],\"children\":[" + children + "]}");
		// With no first scene the app opens glue, whose screen is the prefab written above, and
		// the test below expects the fetched frame to sit under GlueScreen.
		StartApp(null);
		return M5UI2DParent.GetOrCreateFrame("Backstage.glue", null);
	}

	static GameApp StartApp(string firstScene)
	{
		var app = new GameObject("GameApp").AddComponent<GameApp>();
		if (firstScene != null)
			app.mFirstScene = firstScene;
		RunUntilLoaded();
		return app;
	}

	static void RunUntilLoaded()
	{
		// Steps one frame at a time for up to 600 frames, ten seconds at 1/60 s each, and fails if
		// still loading. It then runs 20 more frames so work that follows the load gets time to
		// run before assertions.
		int n = 0;
		do
			Support.Frames(1);
		while (SceneLoad.IsLoading && ++n < 600);
		Assert.False(SceneLoad.IsLoading);
		Support.Frames(20);
	}

	internal static string Captured(Action action)
	{
		// Both streams go to one writer, so a message is caught whichever one it uses. The finally
		// restores them even if the action throws; the captured text is then dropped along with
		// the exception.
		var old = Console.Out;
		var oldError = Console.Error;
		var sw = new StringWriter();
		Console.SetOut(sw);
		Console.SetError(sw);
		try { action(); }
		finally { Console.SetOut(old); Console.SetError(oldError); }
		return sw.ToString();
	}

	[Fact]
	public void GameApp_BringsUpLuaNamesServicesAndTheGlueScene()
	{
		Support.FreshWorld();
		var app = StartApp(null);
		Assert.Same(app, GameApp.mInstance);
		Assert.Equal("function", Support.Lua("return type(string.splitn)"));
		Assert.NotNull(mb_autoname_sp.m_na);
		Assert.NotNull(NGUIFlowTexture.gFLOWLIGHT);
		Assert.Same(app.transform, GoogleFirebaseMgr.mInstance.transform.parent);
		Assert.Equal("glue", SceneDataTool.mNameId);
		var frame = M5UI2DParent.GetOrCreateFrame("Backstage.glue", null);
		Assert.Equal("GlueScreen", frame.transform.parent.name);
	}

	[Fact]
	public void SceneLoad_BuildsRootsRaisesFinishedAndASecondLoadBehindBlackUnloadsTheFirstAndServesPreloads()
	{
		Support.FreshWorld();
		Support.AssetsWith("lua/watch.lua", Watch,
			"scenes/plain/index.json", "{\"GUI\":{\"files\":[\"Thing\"]},\"independent\":{\"files\":[\"Rock\"]}}",
			"scenes/plain/gui/Thing.prefab.json", Frame("Thing", "watch"),
			"scenes/plain/independent/Rock.prefab.json", Frame("Rock", "watch"),
			"scenes/bare/index.json", "{\"GUI\":{\"files\":[\"Other\"]}}",
			"scenes/bare/gui/Other.prefab.json", Frame("Other", "watch"));
		// Thing comes from the GUI list and Rock from the independent list. OnLoad sees the
		// instance names with "(Clone)", while the finish event later reports Thing by its bare
		// name.
		StartApp("plain");
		string log = Support.Lua("return log");
		Assert.Contains("load:Thing(Clone);", log);
		Assert.Contains("load:Rock(Clone);", log);
		Assert.Contains("SCENE_LOAD_FINISHED:Thing:plain;", log);

		// GlueScreen is a real asset and is served after the reload; WORDART-1001 is never
		// requested, so PreloadClear prints it as not hit.
		SceneLoad.Preload("addons/glue/GlueScreen");
		SceneLoad.Preload("font-stable/WORDART-1001");
		SceneLoad.Load("plain", true);
		RunUntilLoaded();
		Assert.NotNull(SceneLoad.GetPreloadAsset<GameObject>("addons/glue/GlueScreen", null));
		Assert.Contains("preload not hit : font-stable/WORDART-1001", Captured(SceneLoad.PreloadClear));
		log = Support.Lua("return log");
		Assert.Contains("SCENE_UNLOAD:Rock:plain;", log);
		Assert.Contains("destroy:Thing;", log);
		Assert.Contains("destroy:Rock;", log);
		// Split yields one more piece than there are matches, so 2 means Thing loaded exactly
		// twice, once per load.
		Assert.Equal(2, log.Split("load:Thing(Clone);").Length - 1);

		// a load begun while another loads its assets takes its own files alone; a config without independent files has none
		SceneLoad.Load("plain", false);
		// Waits, for at most 100 frames, until the asset worker has a request in flight, so the
		// next Load arrives while plain is still fetching.
		for (int n = 0; AssetBundleWorker.mInstance.activeRequests.Count == 0 && n < 100; ++n)
			Support.Frames(1);
		SceneLoad.Load("bare", false);
		Assert.DoesNotContain("failed load", Captured(RunUntilLoaded));
		log = Support.Lua("return log");
		Assert.Contains("load:Other(Clone);", log);
		// Still two: the interrupted plain load never instantiated Thing again, and bare, which
		// has no independent list, loads without error.
		Assert.Equal(2, log.Split("load:Thing(Clone);").Length - 1);
	}

	[Fact]
	public void SceneLoad_MissingOrMalformedConfigLoadsNothing()
	{
		Support.FreshWorld();
		Support.AssetsWith("scenes/broken/index.json", "{\"GUI\": [");
		StartApp("nosuch");
		Assert.False(SceneDataTool.LoadCFG("scenes/nosuch/index"));
		string log = Captured(() => Assert.False(SceneDataTool.LoadCFG("scenes/broken/index")));
		Assert.Contains("Bad scene json file", log);
		SceneLoad.Load("broken", false);
		Assert.False(SceneLoad.IsLoading);
	}

	[Fact]
	public void GlueScreen_RegistersCanvasAndCameraOpensTheFrameAndRaisesLogin()
	{
		Support.FreshWorld();
		Support.AssetsWith("lua/watch.lua", Watch, "addons/glue/GlueScreen.prefab.json", Frame("GlueScreen", "watch"));
		StartApp(null);
		Assert.Equal("Camera", M5UI2DParent.NGUICamera.name);
		var frame = M5UI2DParent.GetOrCreateFrame("Backstage.glue", null);
		Assert.Equal(1, frame.GetFrameStrata());
		Assert.Contains("load:Backstage.glue;SCENE_ACCOUNT_LOGIN:Backstage.glue:nil;", Support.Lua("return log"));
	}

	[Fact]
	public void Firebase_LogEventPassesEachParameterOnlyAfterInit()
	{
		Support.FreshWorld();
		Assert.Contains("not init", Captured(() => GoogleFirebaseMgr.LogEvent("early", "{\"a\":\"1\"}")));
		GoogleFirebaseMgr.Init();
		Support.Frames(2);
		string log = Captured(() => GoogleFirebaseMgr.LogEvent("level_up", "{\"level\":\"3\",\"who\":\"ann\"}"));
		Assert.Contains("level_up", log);
		Assert.Contains("who", log);
		Assert.Contains("ann", log);
		log = Captured(() => GoogleFirebaseMgr.LogEvent("bad", "{oops"));
		Assert.Contains("Bad json str", log);
		// Malformed JSON is reported, and apart from that message the event name is not printed.
		Assert.DoesNotContain("bad", log.Replace("Bad json", ""));
	}

	[Fact]
	public void AdMobAndGdpr_InitOnceUnderGameAppAndAskForConsent()
	{
		Support.FreshWorld();
		var app = new GameObject("GameApp").AddComponent<GameApp>();
		var admob = GoogleAdMobMgr.mInstance;
		GoogleAdMobMgr.Init();
		Assert.Same(admob, GoogleAdMobMgr.mInstance);
		Assert.Same(app.transform, admob.transform.parent);
		Assert.Same(app.transform, GoogleGDPRMgr.mInstance.transform.parent);
		// The consent check is printed during the first frame after Init.
		Assert.Contains("CheckForConsent", Captured(() => Support.Frames(1)));
	}
}
