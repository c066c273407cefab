using System;

namespace Waste.Excel
{
	public partial struct RawText
	{
		/// <summary>
		/// A RawText with its own copy of the size chars, both cut from heap.
		/// </summary>
		public static unsafe RawText* Create(TinyNativeHeap heap, char* data, int size)
		{
			RawText* text = (RawText*)heap.AllocateChunk(sizeof(RawText) + size * 2);
			text->mData = (char*)(text + 1);
			text->mSize = size;
			Buffer.MemoryCopy(data, text->mData, size * 2, size * 2);
			return text;
		}
	}
}
