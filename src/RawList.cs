/*
 * Growable lists of Vector3, Vector2 and Color32 kept in NativeMemory rather than in managed
 * arrays. RawDataList holds the untyped byte buffer and takes the element size on every call. Each
 * typed class passes its own sizeof value and casts the pointer. RawListBase owns the buffer and
 * frees it on Clear or when the finalizer runs.
 */
using UnityEngine;

using Waste;

/// <summary>
/// 型態明確的ArrayList 不會因為boxing/unboxing而GC
/// 用nativeMemory配置，減少與.Net的互動
/// </summary>
public unsafe struct RawDataList
{
    /// <summary>
    /// Null until the first allocation and after Clear; size and capacity count elements, not
    /// bytes.
    /// </summary>
    public byte* data;
    public int size;
    public int capacity;

    /// <summary>
    /// The fields are reset before Free, so the struct never holds a freed pointer.
    /// </summary>
    public void Clear()
    {
        var data = this.data;
        if (data == null)
        {
            return;
        }
        this.data = null;
        this.capacity = 0;
        this.size = 0;
        NativeMemory.Free(data);
    }

    /// <summary>
    /// Sets the element count, and contents are not kept across growth. If capacity is too small,
    /// the old buffer is freed and exactly count elements are allocated; otherwise the buffer and
    /// its bytes are reused. Example: with capacity 32, Reset(10) keeps the buffer while Reset(40)
    /// allocates 40. A count of zero or less only sets size to 0.
    /// </summary>
    public void Reset(int count, int valueSize)
    {
        if (count <= 0)
        {
            size = 0;
            return;
        }

        if (capacity < count)
        {
            Clear();
            capacity = count;
            data = NativeMemory.Alloc(count * valueSize, NativeMemoryType.RawList);
        }
        size = count;
    }

    /// <summary>
    /// Copies size * valueSize bytes one at a time; for example, 5 Vector3 values of 12 bytes give
    /// 60 bytes. valueSize must match the one used to fill source.
    /// </summary>
    public void Reset(ref RawDataList source, int valueSize)
    {
        var size = source.size;
        Reset(size, valueSize);
        if (size == 0)
        {
            return;
        }

        var sdata = source.data;
        var end = size * valueSize;
        for (var i = 0; i < end; ++i)
        {
            data[i] = sdata[i];
        }
    }

    /// <summary>
    /// Returns a pointer to a new slot at the end for the caller to write. When the buffer is full,
    /// capacity doubles with a minimum of 32 (0 becomes 32, 32 becomes 64), the old bytes are
    /// copied over and the old buffer is freed. Pointers from earlier Add calls are therefore no
    /// longer valid after growth.
    /// </summary>
    public unsafe byte* Add(int valueSize)
    {
        if (size >= capacity)
        {
            var odata = data;

            capacity = size * 2;
            if (capacity < 32)
            {
                capacity = 32;
            }
            data = NativeMemory.Alloc(capacity * valueSize, NativeMemoryType.RawList);

            if (odata != null)
            {
                var end = size * valueSize;
                for (var i = 0; i < end; ++i)
                {
                    data[i] = odata[i];
                }

                NativeMemory.Free(odata);
            }
        }
        var result = data + size * valueSize;
        ++size;
        return result;
    }
}

public class RawListBase
{
    protected RawDataList info;

    public RawListBase()
    {
    }

    public int size
    {
        get { return info.size; }
    }

    public void Clear()
    {
        info.Clear();
    }

    /// <summary>
    /// Frees the native buffer if Clear was not called.
    /// </summary>
    ~RawListBase()
    {
        info.Clear();
    }
}

public unsafe class RawListVector3 : RawListBase
{
    public void Reset(int count)
    {
        info.Reset(count, valueSize);
    }

    public void Reset(RawListVector3 source)
    {
        info.Reset(ref source.info, valueSize);
    }

    /// <summary>
    /// Sizes the buffer to source.size, then copies element by element from source.buffer; an empty
    /// source just sets size to 0.
    /// </summary>
    public void Reset(BetterList<Vector3> source)
    {
        var size = source.size;
        info.Reset(size, valueSize);

        var destData = (Vector3*)info.data;
        var srcData = source.buffer;
        for (var i = 0; i < size; ++i)
        {
            destData[i] = srcData[i];
        }
    }

    public void Add(Vector3 v)
    {
        *(Vector3*)info.Add(valueSize) = v;
    }

    public Vector3 this[int index]
    {
        get
        {
            // Indices at or past size read as Vector3.zero, and writes to them are ignored.
            if (index >= info.size)
            {
                return Vector3.zero;
            }
            return ((Vector3*)info.data)[index];
        }
        set
        {
            if (index >= info.size)
            {
                return;
            }
            ((Vector3*)info.data)[index] = value;
        }
    }

    static int valueSize = sizeof(Vector3);
}

public unsafe class RawListVector2 : RawListBase
{
    public void Reset(int count)
    {
        info.Reset(count, valueSize);
    }

    public void Reset(RawListVector2 source)
    {
        info.Reset(ref source.info, valueSize);
    }

    public void Reset(BetterList<Vector2> source)
    {
        var size = source.size;
        info.Reset(size, valueSize);

        var destData = (Vector2*)info.data;
        var srcData = source.buffer;
        for (var i = 0; i < size; ++i)
        {
            destData[i] = srcData[i];
        }
    }

    public void Add(Vector2 v)
    {
        *(Vector2*)info.Add(valueSize) = v;
    }

    public Vector2 this[int index]
    {
        get
        {
            if (index >= info.size)
            {
                return Vector2.zero;
            }
            return ((Vector2*)info.data)[index];
        }
        set
        {
            if (index >= info.size)
            {
                return;
            }
            ((Vector2*)info.data)[index] = value;
        }
    }

    static int valueSize = sizeof(Vector2);
}

public unsafe class RawListColor32 : RawListBase
{
    public void Reset(int count)
    {
        info.Reset(count, valueSize);
    }

    public void Reset(RawListColor32 source)
    {
        info.Reset(ref source.info, valueSize);
    }

    public void Reset(BetterList<Color32> source)
    {
        var size = source.size;
        info.Reset(size, valueSize);

        var destData = (Color32*)info.data;
        var srcData = source.buffer;
        for (var i = 0; i < size; ++i)
        {
            destData[i] = srcData[i];
        }
    }

    public void Add(Color32 v)
    {
        *(Color32*)info.Add(valueSize) = v;
    }

    public Color32 this[int index]
    {
        get
        {
            if (index >= info.size)
            {
                return new Color32();
            }
            return ((Color32*)info.data)[index];
        }
        set
        {
            if (index >= info.size)
            {
                return;
            }
            ((Color32*)info.data)[index] = value;
        }
    }

    static int valueSize = sizeof(Color32);
}
