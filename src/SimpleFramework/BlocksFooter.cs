namespace SimpleFramework
{
	/// <summary>
	/// The footer of the blocks screen: zoom is the scale of the layers laid over the board (tutorial, stars).
	/// </summary>
	public static class BlocksFooter
	{
		public static float zoom = 1f;
	}
}
