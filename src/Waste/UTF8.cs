namespace Waste
{
	public static unsafe class UTF8
	{
		/// <summary>
		/// Decodes srcCount bytes (a leading BOM skipped) into at most dstCount chars and returns the count.
		/// A '\0' follows the text when there is room.
		/// </summary>
		public static int Decode(char* dst, int dstCount, byte* src, int srcCount)
		{
			if (srcCount >= 3 && src[0] == 0xEF && src[1] == 0xBB && src[2] == 0xBF)
			{
				src += 3;
				srcCount -= 3;
			}
			int n = srcCount > 0 ? System.Text.Encoding.UTF8.GetChars(src, srcCount, dst, dstCount) : 0;
			if (n < dstCount)
			{
				dst[n] = '\0';
			}
			return n;
		}
	}
}
