using System;

namespace Waste
{
	/// <summary>
	/// Native blocks with a small header holding size and type, so that the bytes in use are counted per type.
	/// </summary>
	public static unsafe class NativeMemory
	{
		const int HeaderSize = 16;

		public static long[] mUsedBytes = new long[(int)NativeMemoryType.Count];

		public static byte* Alloc(int size, NativeMemoryType type)
		{
			byte* p = (byte*)System.Runtime.InteropServices.NativeMemory.Alloc((nuint)(size + HeaderSize));
			*(int*)p = size;
			p[4] = (byte)type;
			mUsedBytes[(int)type] += size;
			return p + HeaderSize;
		}

		public static void Free(void* p)
		{
			if (p == null)
			{
				return;
			}
			byte* h = (byte*)p - HeaderSize;
			mUsedBytes[h[4]] -= *(int*)h;
			System.Runtime.InteropServices.NativeMemory.Free(h);
		}

		public static void Free(IntPtr p)
		{
			Free(p.ToPointer());
		}
	}
}
