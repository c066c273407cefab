namespace Waste.PkgTools
{
	public static class PkgFunctions
	{
		internal static int mOpened;

		/// <summary>
		/// Files loaded by ABLoadRaw and not yet disposed.
		/// </summary>
		public static int countOfFileOpened()
		{
			return mOpened;
		}
	}
}
