using System;

namespace Waste
{
	/// <summary>
	/// A file read from the assets: data holds its bytes (raw is for native buffers). An absent file gives
	/// valid false and byteCount -1. Dispose closes it.
	/// </summary>
	public struct RawData : IDisposable
	{
		public bool valid;

		public int byteCount;

		public byte[] data;

		public IntPtr raw;

		public void Dispose()
		{
			if (valid)
			{
				PkgTools.PkgFunctions.mOpened--;
			}
			valid = false;
			data = null;
		}
	}
}
