using System;
using System.Collections.Generic;

namespace Waste
{
	/// <summary>
	/// Zeroed chunks cut from native pages (a large chunk gets its own page); Dispose frees them all together.
	/// </summary>
	public unsafe class TinyNativeHeap : IDisposable
	{
		const int PageSize = 16384;

		List<IntPtr> mPages = new List<IntPtr>();

		byte* mPos;

		int mLeft;

		public void* AllocateChunk(int size)
		{
			size = (size + 7) & ~7;
			if (size > mLeft)
			{
				int pageSize = size > PageSize / 4 ? size : PageSize;
				byte* page = NativeMemory.Alloc(pageSize, NativeMemoryType.ChunkHeap);
				new Span<byte>(page, pageSize).Clear();
				mPages.Add((IntPtr)page);
				if (pageSize != PageSize)
				{
					return page;
				}
				mPos = page;
				mLeft = pageSize;
			}
			byte* p = mPos;
			mPos += size;
			mLeft -= size;
			return p;
		}

		public void Dispose()
		{
			for (int i = 0; i < mPages.Count; i++)
			{
				NativeMemory.Free(mPages[i]);
			}
			mPages.Clear();
			mPos = null;
			mLeft = 0;
		}
	}
}
