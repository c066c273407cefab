namespace GameMod
{
	public static class GameDefine
	{
		/// <summary>
		/// How far above the touch a dragged tile's bottom edge is held, in UI units.
		/// </summary>
		public static float tapOffset = 30f;
	}
}
