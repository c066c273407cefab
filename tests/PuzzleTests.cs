/*
 * Plays the roll puzzle as a player would. Open builds the rollfun GUI, adds a Lua frame that logs
 * the puzzle's events to a global, and loads a level from Lua. Press, click and drag then reach
 * tiles as UICamera notifications at screen points computed from world positions. Board and At
 * read the live board, Toy deals batches until a wanted toy shows, and Log returns and clears the
 * event text, so each log assertion sees only events since the previous read. Solve completes
 * level 1's route.
 */
using System;
using System.Linq;
using LuaInterface;
using UnityEngine;
using Xunit;

// the puzzle: from Lua (module RollPuzzle, class RollPackagePage) and through touches as UICamera sends them
public class PuzzleTests
{
	/// <summary>
	/// Each of the nine puzzle events is appended to the global log as 'event:arg;', which is how
	/// the tests see what the puzzle announces.
	/// </summary>
	const string Watch = @"local M = {}
local evts = {'BLOCKFUN_WALKING', 'BLOCKFUN_SWAP_TILE', 'BLOCKFUN_SWAP_TUTORIAL', 'BLOCKFUN_STATE_CLEARED', 'BLOCKFUN_PUZZLE_CLEARED',
	'BLOCKFUN_PUZZLE_FAILED', 'BLOCKFUN_GAINSTAR', 'BLOCKFUN_INIT_TUTORIAL', 'BLOCKFUN_COMBAT_TEXT'}
function M.OnLoad(self) for _, e in ipairs(evts) do self.Component:RegisterEvent(e) end end
function M.OnEvent(self, e, a) log = (log or '') .. e .. ':' .. tostring(a) .. ';' end
return M";

	static RollBoard Board { get { return RollPuzzle.main.mBoard; } }

	static RollTile At(int x, int y) { return Board.GetAt(x, y); }

	/// <summary>
	/// Reading also clears the log, so a bare Log() call discards events a test does not check.
	/// </summary>
	static string Log()
	{
		string log = Support.Lua("return log or ''");
		Support.Lua("log = ''");
		return log;
	}

	// the scene rollfun (started as the first scene, or its GUI alone) with a Lua frame logging the puzzle's events;
	// level (1: 4x4, 2: 5x5, 3: with a tutorial) loaded from Lua
	static void Open(int level, bool tuto = false, bool scene = false)
	{
		Support.FreshWorld();
		Support.AssetsWith("lua/watch.lua", Watch,
			"addons/watch/Watch.prefab.json", "{\"name\":\"Watch\",\"components\":[{\"type\":\"LuaCSFrame\",\"m_addon\":\"watch\"}]}");
		// With scene set, the game starts from GameApp, and frames are stepped until loading ends.
		// At least two frames run so the load has begun before IsLoading is trusted, with a cap of
		// 600. Otherwise the Lua state is made directly and only the GUI prefab is instantiated.
		if (scene)
		{
			var app = new GameObject("GameApp").AddComponent<GameApp>();
			app.mFirstScene = "rollfun";
			for (int n = 0; n < 600 && (n < 2 || SceneLoad.IsLoading); n++)
				Support.Frames(1);
		}
		else
		{
			LuaToAddonMgr.Init();
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("scenes/rollfun/gui/RollFun"));
		}
		// The watcher is placed and given two frames before LoadLevel, so the load test can find
		// the level's first WALKING event. Twenty frames then let the level settle.
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("addons/watch/Watch"));
		Support.Frames(2);
		Support.Lua("RollPuzzle.LoadLevel(" + level + ", 0" + (tuto ? ", true" : ", false") + ")");
		Support.Frames(20);
	}

	/// <summary>
	/// Sets the global touch state that the UICamera handlers read: touch 0 at the screen point
	/// over world, go as the hovered object, and a raycast hit at world.
	/// </summary>
	static void Touch(GameObject go, Vector3 world)
	{
		UICamera.currentTouchID = 0;
		UICamera.currentTouch = new UICamera.MouseOrTouch { pos = ScreenPoint(world) };
		UICamera.hoveredObject = go;
		UICamera.lastHit = new RaycastHit { point = world };
	}

	// the screen pixel whose ray (as the game casts it) starts over world
	static Vector2 ScreenPoint(Vector3 world)
	{
		// The ray origins at pixel (0,0) and (1,1) differ by the world size of one pixel, and
		// origins move linearly with the pixel. For example, origin x -5 at pixel 0 and -4.99 at
		// pixel 1 put world x 0 at pixel 500. Only x and y are solved.
		Vector3 o = UICamera.currentCamera.ScreenPointToRay(Vector3.zero).origin;
		Vector3 d = UICamera.currentCamera.ScreenPointToRay(Vector3.one).origin - o;
		return new Vector2((world.x - o.x) / d.x, (world.y - o.y) / d.y);
	}

	static void Click(RollTile tile)
	{
		var go = tile.gameObject;
		Touch(go, go.transform.position);
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
	}

	// drags tile (a board tile or a toy) so that it comes to lie over the cell (x, y), and lets it go (after held)
	static void Drag(RollTile tile, int x, int y, Action held = null)
	{
		var go = tile.gameObject;
		Touch(go, go.transform.position);
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnDragStart", null);
		// The cell's board-local position is turned into world space, so the target stays right at
		// any board scale, such as level 2's 0.8.
		Vector3 target = Board.transform.TransformPoint(RollTile.GetPos(x, y, Board.mCellSize));
		Vector3 aim = target;
		// The tile need not sit exactly under the touch. After the first move, the aim is shifted
		// by the gap left between target and tile, so the second move lands it. If the tile stops
		// 0.2 short, the second aim is 0.2 past the target.
		for (int i = 0; i < 2; i++)
		{
			Vector2 pos = ScreenPoint(aim);
			UICamera.currentTouch.delta = pos - UICamera.currentTouch.pos;
			UICamera.currentTouch.totalDelta += UICamera.currentTouch.delta;
			UICamera.currentTouch.pos = pos;
			UICamera.Notify(go, "OnDrag", UICamera.currentTouch.delta);
			aim += target - go.transform.position;
		}
		// held runs while the tile is still being dragged, before OnDragEnd, so a test can inspect
		// the mid-drag state.
		if (held != null)
			held();
		UICamera.Notify(go, "OnDragEnd", null);
		UICamera.Notify(go, "OnPress", false);
	}

	// a toy of that road in the bar, new batches dealt until there is one
	static RollTile Toy(int pipe)
	{
		// A new batch is dealt only when no active toy of the current batch has that orientation,
		// for up to 100 batches.
		for (int n = 0; n < 100; n++)
		{
			foreach (var t in RollToyBar.instance.mToys)
				if (t.gameObject.activeSelf && t.GetOrientation() == pipe)
					return t;
			Support.Lua("RollPuzzle.ClickSwitchBatch()");
		}
		throw new Exception("no toy " + pipe);
	}

	static int History() { return int.Parse(Support.Lua("return RollPuzzle.GetHistoryCount()")); }

	static void Solve()
	{
		// Two orientation-2 toys go to (1,0) and (2,0) and two orientation-1 toys to (3,1) and
		// (3,2), and a click turns (3,0). Ten frames let that turn's tween finish.
		Drag(Toy(2), 1, 0);
		Drag(Toy(2), 2, 0);
		Drag(Toy(1), 3, 1);
		Drag(Toy(1), 3, 2);
		Click(At(3, 0));
		Support.Frames(10);
	}

	[Fact]
	public void LoadLevel_BuildsTheBoardWithHomeGoalBallAndToys()
	{
		// Only this test starts the full scene through GameApp; the others open the GUI alone.
		Open(1, false, true);
		Assert.Equal("rollfun", SceneDataTool.mNameId);
		Assert.Equal(4, Board.mCellSize);
		Assert.True(At(0, 0).IsHome);
		Assert.True(At(3, 3).IsDestination);
		Assert.True(At(1, 1).IsLocked);
		Assert.True(At(3, 0).CanRotate);
		Assert.True(At(1, 0).GetIsVacuity);
		Assert.True(At(2, 0).HaveStar);
		Assert.True(At(0, 3).IsEmpty);
		Assert.Single(Board.mBalls);
		Assert.Same(At(0, 0), Board.mBalls[0].mTile);
		Assert.Equal(Vector3.one, At(1, 0).transform.localScale);
		Assert.Contains("BLOCKFUN_WALKING:0;", Log());
		Assert.Equal(5, RollRoadWay.mGainRoadSel.Count);
		// Each of two batches must deal five active toys, in order, whose orientations match the
		// sources picked in mGainRoadSel.
		for (int batch = 0; batch < 2; batch++, Support.Lua("RollPuzzle.ClickSwitchBatch()"))
			for (int i = 0; i < 5; i++)
			{
				var toy = RollToyBar.instance.mToys[i];
				Assert.True(toy.GetIsHaveToy && toy.gameObject.activeSelf);
				Assert.Equal(RollRoadWay.SOURCES[RollRoadWay.mGainRoadSel[i]].pipeOrientation, toy.GetOrientation());
			}
		Assert.Same(Board, RollToyBar.instance.mToyHint.mBoard);

		// Level 2 replaces level 1 in place: five cells, scale 0.8, one ball and exactly 25
		// RollTile children, so no 4x4 tile is left.
		Support.Lua("RollPuzzle.LoadLevel(2, 0)");
		Assert.Equal(5, Board.mCellSize);
		Assert.Equal(0.8f, Board.transform.localScale.x, 3);
		Assert.True(At(0, 2).IsHome && At(4, 2).IsDestination);
		Assert.Single(Board.mBalls);
		Assert.Equal(25, Board.GetComponentsInChildren<RollTile>().Length);
	}

	[Fact]
	public void Moves_ToyPlacedTileSwappedRefusedOnesSnapBackAndUndo()
	{
		Open(1);
		var toy = Toy(2);
		Log();
		var sel = RollRoadWay.mGainRoadSel;
		// kept is the selection with the placed toy's entry removed. After the drop, those four
		// must lead mGainRoadSel, with a fifth entry restoring the count to 5.
		var kept = Enumerable.Range(0, 5).Where(i => RollToyBar.instance.mToys[i] != toy).Select(i => sel[i]).ToArray();
		// While the toy is held, the dash board shows and the dash texture's uv x changes over ten
		// frames.
		Drag(toy, 1, 0, () =>
		{
			Assert.True(RollPuzzle.main.dashBoard.activeSelf);
			var dash = Board.mDashLine.X_GetComponent<NGUILazyTexture>();
			float u = dash.uvRect.x;
			Support.Frames(10);
			Assert.NotEqual(u, dash.uvRect.x);
		});
		Assert.False(RollPuzzle.main.dashBoard.activeSelf);
		var road = At(1, 0);
		Assert.Equal(2, road.GetOrientation());
		Assert.False(road.GetIsHaveToy);
		Assert.Equal(1, History());
		Assert.Equal("BLOCKFUN_SWAP_TILE:nil;", Log());
		Assert.Equal(5, sel.Count);
		Assert.Equal(kept, Enumerable.Range(0, 4).Select(i => sel[i]));
		Assert.Same(RollToyBar.instance.transform, toy.transform.parent);

		Drag(road, 2, 1);
		Assert.Same(road, At(2, 1));
		Assert.True(At(1, 0).GetIsVacuity);
		Assert.Equal(2, History());
		Assert.Equal("BLOCKFUN_SWAP_TILE:nil;", Log());

		// Each refused target leaves the tile at (2,1) and snaps it back to that cell's position.
		// The targets are the locked tile, home, goal, an empty cell and a cell off the board.
		foreach (var cell in new[] { new Vector2Int(1, 1), new Vector2Int(0, 0), new Vector2Int(3, 3), new Vector2Int(0, 3), new Vector2Int(9, 0) })
		{
			Drag(road, cell.x, cell.y);
			Assert.Same(road, At(2, 1));
			Assert.Equal(RollTile.GetPos(2, 1, 4), road.transform.localPosition);
		}
		// A toy dropped on the locked tile changes nothing: no history entry and no event.
		Drag(Toy(3), 1, 1);
		Assert.True(At(1, 1).IsLocked);
		Assert.Equal(2, History());
		Assert.Equal("", Log());

		Click(At(3, 0));
		Assert.Equal(3, History());
		// Undo runs newest first. The rotation comes first, back to orientation 4 after its tween,
		// then the road's move back to (1,0), then the placement, leaving (1,0) empty. A fourth
		// undo with no history does nothing.
		Support.Lua("RollPuzzle.ClickGameUndo()");
		Support.Frames(30);
		Assert.Equal(4, At(3, 0).GetOrientation());
		Support.Lua("RollPuzzle.ClickGameUndo()");
		Assert.Same(road, At(1, 0));
		Support.Lua("RollPuzzle.ClickGameUndo()");
		Assert.True(At(1, 0).GetIsVacuity);
		Assert.Equal(0, History());
		Support.Lua("RollPuzzle.ClickGameUndo()");
		Assert.Equal(0, History());
	}

	[Fact]
	public void Click_RotatesARotatableTileAfterItsTween()
	{
		Open(1);
		var tile = At(3, 0);
		string before = tile.mSprite.fileUri;
		// The orientation changes at once, but the sprite keeps its old image until the tween
		// ends. Ten frames later the new image is set and the rotation is back to identity.
		// Clicking the locked tile adds no history.
		Click(tile);
		Assert.Equal(5, tile.GetOrientation());
		Assert.Equal(before, tile.mSprite.fileUri);
		Support.Frames(10);
		Assert.Equal("png/block-g-left-bottom", tile.mSprite.fileUri);
		Assert.Equal(Quaternion.identity, tile.transform.localRotation);
		Assert.Equal(1, History());
		Click(At(1, 1));
		Assert.Equal(1, History());
	}

	[Fact]
	public void CheckPath_BallRollsToTheGoalGainsTheStarAndTheRestBreaksAway()
	{
		Open(1);
		Solve();
		Log();
		// The route runs from home (0,0) along row 0 and down column 3 to (3,3), which is 7 cells:
		// the 7 in WALKING and in mVec2WalkOver. It passes the star at (2,0).
		Support.Lua("RollPuzzle.ClickCheckPath()");
		Assert.Equal("true", Support.Lua("return tostring(RollPuzzle.GetIsStateClear())"));
		var ball = Board.mBalls[0];
		Support.Frames(20);
		Assert.NotSame(At(0, 0), ball.mTile);
		for (int n = 0; n < 600 && !Board.GetStateIsComplete; n++)
			Support.Frames(1);
		Assert.Same(At(3, 3), ball.mTile);
		Assert.True(ball.IsCompleteState);
		Assert.Equal(1, Board.mGainStars);
		string log = Log();
		Assert.StartsWith("BLOCKFUN_STATE_CLEARED:nil;", log);
		Assert.Contains("BLOCKFUN_GAINSTAR:1;", log);
		Assert.Contains("BLOCKFUN_WALKING:7;", log);
		Assert.EndsWith("BLOCKFUN_PUZZLE_CLEARED:nil;", log);
		Assert.Equal(7, RollRoadWay.mVec2WalkOver.Count);

		// History reads 5 here, matching Solve's four placements and one rotation.
		Support.Lua("RollPuzzle.ClickGameUndo()");
		Assert.Equal(5, History());
		var locked = At(1, 1);
		// The duration is parsed with the invariant culture so its decimal point reads the same
		// anywhere. ClearAnimation takes the locked tile off the board, keeps the road tiles and
		// logs six combat texts, and the locked tile is deactivated within 200 frames.
		Assert.Equal(1.72f, float.Parse(Support.Lua("return RollPuzzle.ClearAnimation()"), System.Globalization.CultureInfo.InvariantCulture), 3);
		Assert.Null(Board.GetAt(1, 1));
		Assert.NotNull(At(1, 0));
		Assert.Equal(6, Log().Split("BLOCKFUN_COMBAT_TEXT").Length - 1);
		Support.Frames(200);
		Assert.False(locked.gameObject.activeSelf);
	}

	[Fact]
	public void CheckPath_OnAnUnsolvedBoardRollsNothing()
	{
		// Untouched, level 2 has no route, so the ball stays on home at (0,2), the board stays
		// idle and no event is logged.
		Open(2);
		Log();
		Support.Lua("RollPuzzle.ClickCheckPath()");
		Support.Frames(120);
		Assert.Same(At(0, 2), Board.mBalls[0].mTile);
		Assert.True(Board.GetStateIsIdle);
		Assert.Equal("false", Support.Lua("return tostring(RollPuzzle.GetIsStateClear())"));
		Assert.Equal("", Log());
	}

	[Fact]
	public void Hint_ShowsTheSolutionOnceAndClearOverlayPathRemovesIt()
	{
		Open(1);
		var path = RollPuzzle.main.pathBoard.transform;
		// The first hint returns 1 and lays 7 overlays under pathBoard, one per route cell, and a
		// second hint while they show returns 0. After 120 frames the last overlay's alpha is near
		// 0.42, and after ClearOverlayPath the hint works again.
		Assert.Equal("1", Support.Lua("return RollPuzzle.ClickUseHint()"));
		Assert.Equal(7, RollPuzzle.main.mOverlayPaths.Count);
		Assert.All(RollPuzzle.main.mOverlayPaths, go => Assert.Same(path, go.transform.parent));
		Assert.Equal("0", Support.Lua("return RollPuzzle.ClickUseHint()"));
		Support.Frames(120);
		Assert.Equal(0.42f, RollPuzzle.main.mOverlayPaths[6].X_GetComponent<RollPathOverlay>().mPathSpr.alpha, 2);
		var first = RollPuzzle.main.mOverlayPaths[0];
		Support.Lua("RollPuzzle.ClearOverlayPath()");
		Assert.False(RollPuzzle.main.GetIsOverlayPaths());
		Assert.False(first.activeSelf);
		Assert.Equal("1", Support.Lua("return RollPuzzle.ClickUseHint()"));
	}

	[Fact]
	public void Tutorial_DealsItsToysRefusesOtherMovesStepsBackOnUndoAndEndsWithThePath()
	{
		Open(1);
		// Package 'basic' level 3 counts as a tutorial level and level 1 does not.
		Assert.Equal("true false", Support.Lua("return tostring(RollPuzzle.GetIsTutoLevel('basic', 3)) .. ' ' .. tostring(RollPuzzle.GetIsTutoLevel('basic', 1))"));
		Log();
		Support.Lua("RollPuzzle.LoadLevel(3, 0, true)");
		Support.Lua("RollPuzzle.StartTutorial(3)");
		Assert.Equal("BLOCKFUN_INIT_TUTORIAL:nil;BLOCKFUN_WALKING:0;", Log());
		Assert.True(RollTutorial.IsOnTutorial);
		Assert.Equal(2, RollRoadWay.mGainRoadSel.Count);
		Assert.Equal("0", Support.Lua("return RollPuzzle.ClickUseHint()"));

		// Off the tutorial's step, moves are refused: the drop on (2,0) leaves it empty, adds no
		// history and keeps both toys. The drop on (1,1) is taken, uses one toy and sends
		// SWAP_TUTORIAL.
		Drag(Toy(2), 2, 0);
		Assert.True(At(2, 0).GetIsVacuity);
		Assert.Equal(0, History());
		Assert.Equal(2, RollRoadWay.mGainRoadSel.Count);
		Drag(Toy(2), 1, 1);
		Assert.Equal(1, RollRoadWay.mGainRoadSel.Count);
		Assert.Equal("BLOCKFUN_SWAP_TUTORIAL:nil;", Log());
		// Undo inside the tutorial also steps back: (1,1) empties, history and step return to 0,
		// and both toys are dealt again.
		Support.Lua("RollPuzzle.ClickGameUndo()");
		Assert.True(At(1, 1).GetIsVacuity);
		Assert.Equal(0, History());
		Assert.Equal(0, RollTutorial.mStep);
		Assert.Equal(2, RollRoadWay.mGainRoadSel.Count);
		Drag(Toy(2), 1, 1);
		Assert.Equal(1, History());
		// Switching batch during the tutorial deals nothing new, so one toy remains.
		Support.Lua("RollPuzzle.ClickSwitchBatch()");
		Assert.Equal(1, RollRoadWay.mGainRoadSel.Count);
		Drag(At(1, 1), 2, 0);
		Assert.Equal(1, RollTutorial.mStep);
		Drag(At(1, 1), 1, 0);
		Drag(Toy(2), 2, 0);
		Assert.Equal(3, RollTutorial.mStep);
		Support.Lua("RollPuzzle.ClickCheckPath()");
		// Checking the path ends the tutorial; frames are stepped until it reports off, up to 600.
		for (int n = 0; n < 600 && RollTutorial.IsOnTutorial; n++)
			Support.Frames(1);
		Assert.Contains("BLOCKFUN_PUZZLE_CLEARED", Log());
		Assert.False(RollTutorial.IsOnTutorial);

		// Once the tutorial is over, level 1 accepts any toy, and the first toy keeps its
		// orientation at (1,0).
		Support.Lua("RollPuzzle.LoadLevel(1, 0)");
		var toy = RollToyBar.instance.mToys[0];
		int road = toy.GetOrientation();
		Drag(toy, 1, 0);
		Assert.Equal(road, At(1, 0).GetOrientation());
	}

	[Fact]
	public void CombatTextAndBookFont()
	{
		Open(1);
		GameResident.LoadToGame();
		// The tile's game object is pushed and stored as the global tile, so the Lua call receives
		// that Unity object.
		LuaToAddonMgr.PushObject(At(1, 1).gameObject);
		LuaDLL.lua_setglobal(LuaToAddonMgr.m_L, "tile");
		Support.Lua("RollPuzzle.ClickCombatText(tile, -3)");
		var label = RollPuzzle.main.TutoCombat.GetComponentInChildren<UILabel>();
		Assert.Equal("-3", label.text);
		// -3 shows as '-3' in red, and the label is hidden within 150 frames. GetBookFont finds
		// 'WORDART-1001' and returns nil for another name.
		Assert.Equal(Color.red, label.color);
		Support.Frames(150);
		Assert.False(label.gameObject.activeSelf);
		Assert.Equal("true nil", Support.Lua("return tostring(RollPuzzle.GetBookFont('WORDART-1001') ~= nil) .. ' ' .. tostring(RollPuzzle.GetBookFont('other'))"));
	}

	[Fact]
	public void Creator_LoadsFromThePackageGivesTheBoardBackAndItsSolvePath()
	{
		// Runs without the scene or Lua. A bare RollBoard is filled by RollCreator from package
		// 'basic' level 2, and its 25 pipe orientations must match the block file.
		Support.FreshWorld();
		var board = new GameObject("Editor").AddComponent<RollBoard>();
		var creator = new RollCreator(board);
		creator.LoadFromPackage("basic", 2);
		var info = RollCreator.GetBoard(board);
		var file = RollGlobal.GetBlockInfo("basic", 2);
		Assert.Equal(5, info.mCellSize);
		for (int i = 0; i < 25; i++)
			Assert.Equal(file.mBlocks[i].pipeOrientation, info.mBlocks[i].pipeOrientation);
		var list = SharedList<Vector2Int>.GetList();
		// From home (0,2) the solve path has five cells with x 0 to 4 in order. From the locked
		// (1,1) there is none, and the list stays empty.
		Assert.True(creator.GetReachSolvePath(board.GetAt(0, 2), ref list, false));
		Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Enumerable.Range(0, list.Count).Select(i => list[i].x));
		list.Clear();
		Assert.False(creator.GetReachSolvePath(board.GetAt(1, 1), ref list, false));
		Assert.Equal(0, list.Count);
	}
}
