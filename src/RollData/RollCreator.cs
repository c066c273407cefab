/*
 * Converts an editor board into serializable block data, loads packaged levels into that board,
 * and checks whether the ball from a home tile ends on a destination. GetBoard packs non-null
 * tiles row by row into a flat array. LoadFromPackage sets the static mCustom before CreateLevel
 * and clears it afterwards. GetReachSolvePath records the reached path and can toggle gates along
 * it.
 */
using UnityEngine;

public class RollCreator
{
	internal RollBoard mBoard;
	public RollCreator()
	{
	}

	// board: the level editor's board, which the creator loads and reads
	public RollCreator(RollBoard board)
	{
		mBoard = board;
		mBoard.editorBoard = true;
	}

	public static RollBlockInfo GetBoard(RollBoard board, int cellSize = 0)
	{
		var count = board.mCellSize;
		var item = new RollBlockInfo();
		item.mCellSize = count;
		item.mBlocks = new RollData.BLOCK[count * count];

		// blockIndex advances only for non-null tiles, so trailing slots stay null: a 3x3 board
		// with 2 empty cells fills indices 0 to 6 and leaves 7 and 8 null.
		var blockIndex = 0;
		for (var y = 0; y < count; ++y)
		{
			for (var x = 0; x < count; ++x)
			{
				var tile = board.GetAt(y, x);
				if (tile == null)
					continue;
				item.mBlocks[blockIndex] = tile.GetBLOCK();
				blockIndex++;
			}
		}
		return item;
	}
	internal static RollBlockInfo mCustom = null;
	public void LoadFromPackage(string packageName, int levelIndex)
	{
		mCustom = RollGlobal.GetBlockInfo(packageName, levelIndex);
		mBoard.CreateLevel(mCustom);

		mCustom = null;
	}


	/// <summary>
	/// The x comparison wins, and y is checked only when x is equal: (0,0) to (1,5) gives RIGHT,
	/// and identical points give DOWN.
	/// </summary>
	private RollDirInt GetApproachDir(Vector2 p1, Vector2 p2)
	{
		if (p1.x < p2.x)
			return RollDirInt.RIGHT;
		if (p1.x > p2.x)
			return RollDirInt.LEFT;
		if (p1.y > p2.y)
			return RollDirInt.TOP;
		return RollDirInt.DOWN;
	}

	public bool GetReachSolvePath(RollTile homeTile, ref SharedList<Vector2Int> list, bool isGateSwap)
	{
		var result = mBoard.GetReachLast(homeTile, homeTile.mDirInt);
		if (result.Count < 1)
		{
			M5UI2DParent.CallOnEvent("BLOCKFUN_GOAL_IS_NULL");
			return false;
		}
		// The board's last reached tile must be a destination, otherwise the event fires, false is
		// returned and the list is left untouched.
		var endTile = result[result.Count - 1];
		if (!endTile.IsDestination)
		{
			M5UI2DParent.CallOnEvent("BLOCKFUN_GOAL_IS_NULL");
			return false;
		}

		list.Add(new Vector2Int(homeTile.x, homeTile.y));
		// The final tile is excluded, so the list holds home followed by the intermediate tiles.
		for (int i = 0; i < result.Count - 1; ++i)
			list.Add(new Vector2Int(result[i].x, result[i].y));

		if (isGateSwap)
		{
			for (int i = 0; i < result.Count - 1; ++i)
			{
				result[i].mIsValveGate = !result[i].mIsValveGate;
			}
		}
		return true;
	}
}

namespace RollData
{
	[System.Serializable]
	public class BLOCK
	{
		public int x;
		public int y;

		public int health;

		public bool isHome;
		public bool isDestination;

		public bool isLocked;
		public bool canRotate;
		public int orientationFinal;
		public int pipeOrientation;

		public int spaceVehicle;

		public bool isStirless;
		public bool isGateWay;
		public bool isValveGate;

		public bool isDoubleBall;

		public bool gainStar;
		public bool gainStar2;

		public BLOCK()
		{

		}

		/// <summary>
		/// Orientations 1 through 10 count as single-way, while 0 and 11 or above do not.
		/// </summary>
		public bool IsSingleWay { get { return pipeOrientation > 0 && pipeOrientation < 11; } }


	}

	[System.Serializable]
	public class PACKAGE
	{
		internal const int COUNT = 64;
		public PathXY[] pathGroup;
		public PACKAGE()
		{
			pathGroup = new PathXY[0];
		}
	}
}
