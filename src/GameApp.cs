using UnityEngine;

/// <summary>
/// The game's start: the engine calls it first. Awake brings up Lua, the resident assets, the
/// names table and the services; Start loads the first scene.
/// </summary>
public class GameApp : MonoBehaviour
{
	public static GameApp mInstance = null;
	public static int mSaveFPS;

	[SerializeField]
	public string mFirstScene = "glue";

	void Awake()
	{
		mInstance = this;
		mSaveFPS = Application.targetFrameRate;
		LuaToAddonMgr.Init();
		GameResident.LoadToGame();
		mb_autoname_sp.init();
		GoogleFirebaseMgr.Init();
		GoogleAdMobMgr.Init();
		GoogleGDPRMgr.Init();
	}

	void Start()
	{
		SceneLoad.Load(mFirstScene, false);
	}
}
