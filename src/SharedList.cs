using System;
using System.Collections.Generic;

/// <summary>
/// A list taken from a pool with GetList and given back with PutList, so that hot paths do not allocate.
/// BetterList style: the backing array is public and holds Count items.
/// </summary>
public class SharedList<T>
{
	static Stack<SharedList<T>> mPool = new Stack<SharedList<T>>();

	public T[] buffer = new T[8];

	int mSize;

	public int Count
	{
		get { return mSize; }
	}

	public T this[int index]
	{
		get { return buffer[index]; }
	}

	public static SharedList<T> GetList()
	{
		return mPool.Count > 0 ? mPool.Pop() : new SharedList<T>();
	}

	/// <summary>
	/// Cleared on the way back.
	/// </summary>
	public static void PutList(SharedList<T> list)
	{
		if (list == null)
		{
			return;
		}
		list.Clear();
		mPool.Push(list);
	}

	public void Add(T item)
	{
		if (mSize == buffer.Length)
		{
			Array.Resize(ref buffer, mSize * 2);
		}
		buffer[mSize++] = item;
	}

	public void Clear()
	{
		Array.Clear(buffer, 0, mSize);
		mSize = 0;
	}

	public bool Contains(T item)
	{
		return Array.IndexOf(buffer, item, 0, mSize) >= 0;
	}

	public void Sort(Comparison<T> comparison)
	{
		Array.Sort(buffer, 0, mSize, Comparer<T>.Create(comparison));
	}
}
