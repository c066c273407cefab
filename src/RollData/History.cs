namespace RollData
{
	/// <summary>
	/// One move of the player, for undo and for the tutorial's expected moves.
	/// DRAGDROP/ROT: tile (sx,sy) moved onto or rotated at (ex,ey); SHOVE: road sx (gate sy) placed at (ex,ey).
	/// </summary>
	[System.Serializable]
	public class History
	{
		public string dir;
		public int sx;
		public int sy;
		public int ex;
		public int ey;

		public History()
		{
		}

		public History(RollTile first, RollTile second, string dir)
		{
			this.dir = dir;
			sx = first.x;
			sy = first.y;
			ex = second.x;
			ey = second.y;
		}

		public History(int order, int gateWay, RollTile tile, string dir)
		{
			this.dir = dir;
			sx = order;
			sy = gateWay;
			ex = tile.x;
			ey = tile.y;
		}

		public override string ToString()
		{
			return string.Format("{0} {1},{2},{3},{4}", dir, sx, sy, ex, ey);
		}
	}
}
