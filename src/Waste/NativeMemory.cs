using System;

namespace Waste
{
	/// <summary>
	/// Native blocks, allocated and freed plainly; the type tells what a block is for.
	/// </summary>
	public static unsafe class NativeMemory
	{
		public static byte* Alloc(int size, NativeMemoryType type)
		{
			return (byte*)System.Runtime.InteropServices.NativeMemory.Alloc((nuint)size);
		}

		public static void Free(void* p)
		{
			System.Runtime.InteropServices.NativeMemory.Free(p);
		}

		public static void Free(IntPtr p)
		{
			Free(p.ToPointer());
		}
	}
}
