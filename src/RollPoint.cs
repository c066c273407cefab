/// <summary>
/// A cell of the board: x to the right, y downwards.
/// </summary>
public struct RollPoint
{
	public static readonly RollPoint Empty = new RollPoint(-1, -1);

	public int x;
	public int y;

	public RollPoint(int _x, int _y)
	{
		x = _x;
		y = _y;
	}
}
