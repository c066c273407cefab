using System;
using UnityEngine;
using Xunit;

// the puzzle: from Lua (module RollPuzzle, class RollPackagePage) and through touches as UICamera sends them
public class PuzzleTests
{
	const string Watch = @"local M = {}
local evts = {'BLOCKFUN_WALKING', 'BLOCKFUN_SWAP_TILE', 'BLOCKFUN_SWAP_TUTORIAL', 'BLOCKFUN_STATE_CLEARED', 'BLOCKFUN_PUZZLE_CLEARED',
	'BLOCKFUN_PUZZLE_FAILED', 'BLOCKFUN_GAINSTAR', 'BLOCKFUN_INIT_TUTORIAL', 'BLOCKFUN_TUTORIAL_STEP', 'BLOCKFUN_COMBAT_TEXT'}
function M.OnLoad(self) for _, e in ipairs(evts) do self.Component:RegisterEvent(e) end end
function M.OnEvent(self, e, a) log = (log or '') .. e .. ':' .. tostring(a) .. ';' end
return M";

	static void T(string s) { System.IO.File.AppendAllText("/tmp/pb/G/trace.txt", s + "\n"); }
	static RollBoard Board { get { return RollPuzzle.main.mBoard; } }

	static RollTile At(int x, int y) { return Board.GetAt(x, y); }

	static string Log()
	{
		string log = Support.Lua("return log or ''");
		Support.Lua("log = ''");
		return log;
	}

	// the puzzle scene's GUI with a Lua frame logging the puzzle's events; level (1: 4x4, 2: 5x5, 3: tutorial) loaded from Lua
	static void Open(int level, bool tuto = false)
	{
		T("a");Support.FreshWorld();T("b");
		Support.AssetsWith("lua/watch.lua", Watch,
			"addons/watch/Watch.prefab.json", "{\"name\":\"Watch\",\"components\":[{\"type\":\"LuaCSFrame\",\"m_addon\":\"watch\",\"m_vars\":[]}]}");
		T("c");LuaToAddonMgr.Init();T("d");
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("addons/watch/Watch"));T("e");
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("scenes/rollfun/gui/RollFun"));T("f");
		Support.Frames(2);T("g");
		Support.Lua("RollPuzzle.LoadLevel(" + level + ", 0, " + (tuto ? "true" : "false") + ")");T("h");
		Support.Frames(20);T("i");
	}

	static void Touch(GameObject go, Vector3 world)
	{
		UICamera.currentTouchID = 0;
		UICamera.currentTouch = new UICamera.MouseOrTouch { pos = UICamera.currentCamera.WorldToScreenPoint(world) };
		UICamera.hoveredObject = go;
		UICamera.lastHit = new RaycastHit { point = world };
	}

	static void Click(RollTile tile)
	{
		var go = tile.gameObject;
		Touch(go, go.transform.position);
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
	}

	// drags tile (a board tile or a toy) so that it comes to lie over the cell (x, y), and lets it go
	static void Drag(RollTile tile, int x, int y)
	{
		var go = tile.gameObject;
		var cam = UICamera.currentCamera;
		Touch(go, go.transform.position);
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnDragStart", null);
		Vector3 target = Board.transform.TransformPoint(RollTile.GetPos(x, y, Board.mCellSize));
		Vector3 aim = target;
		for (int i = 0; i < 2; i++)
		{
			Vector2 pos = cam.WorldToScreenPoint(aim);
			UICamera.currentTouch.delta = pos - UICamera.currentTouch.pos;
			UICamera.currentTouch.totalDelta += UICamera.currentTouch.delta;
			UICamera.currentTouch.pos = pos;
			UICamera.Notify(go, "OnDrag", UICamera.currentTouch.delta);
			aim += target - go.transform.position;
		}
		UICamera.Notify(go, "OnDragEnd", null);
		UICamera.Notify(go, "OnPress", false);
	}

	[Fact]
	public void LoadLevel_BuildsTheBoardWithHomeGoalBallAndToys()
	{
		Open(1);
		Assert.Equal(4, Board.mCellSize);
		Assert.True(At(0, 0).IsHome);
		Assert.True(At(3, 3).IsDestination);
		Assert.True(At(1, 1).IsLocked);
		Assert.True(At(1, 0).GetIsVacuity);
		Assert.Single(Board.mBalls);
		Assert.Same(At(0, 0), Board.mBalls[0].mTile);
		Assert.Equal(Vector3.one, At(1, 0).transform.localScale);
		Assert.Contains("BLOCKFUN_WALKING:0;", Log());
		Assert.Equal(5, RollRoadWay.mGainRoadSel.Count);
		Assert.Equal(5, RollToyBar.instance.mToys.Length);
		Assert.True(RollToyBar.instance.mToys[0].GetIsHaveToy);

		Support.Lua("RollPuzzle.LoadLevel(2, 0)");
		Assert.Equal(5, Board.mCellSize);
		Assert.Equal(0.8f, Board.transform.localScale.x, 3);
		Assert.True(At(0, 2).IsHome);
	}
}
