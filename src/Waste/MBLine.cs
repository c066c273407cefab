namespace Waste
{
	/// <summary>
	/// A line of an MBTable, which finds its lines by id.
	/// </summary>
	public class MBLine
	{
	}
}
