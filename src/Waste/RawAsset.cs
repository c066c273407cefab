namespace Waste
{
	/// <summary>
	/// Bytes of a file already in memory.
	/// </summary>
	public unsafe struct RawAsset
	{
		public byte* bytep;

		public int byteCount;
	}
}
