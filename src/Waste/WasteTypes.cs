/*
 * Waste's row table interface, plus byte-coded native memory kinds and int file kinds.
 */
namespace Waste
{
    public interface MBTable
    {
        void Add(MBLine item);
        void Reset(int count);
        void AddCount(int count);
        int Count { get; }
        MBLine this[int id] { get; }
    }

    public enum NativeMemoryType : byte
    {
        None = 0,
        ChunkHeap = 1,
        RawList = 2,
        RawArray = 3,
        Stream = 4,
        AssetBundle = 5,
        StringMerge = 6,
        /// <summary>
        /// Count is 7, the number of entries before it, None through StringMerge.
        /// </summary>
        Count = 7,
    }

    public enum Xpq3FileType : int
    {
        Raw = 0,
        AssetBundle = 1,
        Texture2D = 2,
    }
}
