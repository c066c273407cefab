// Stand-in for NGUI: BetterList<T>, a growable array whose buffer and size are public.
using System;

public class BetterList<T>
{
	public T[] buffer = new T[0];
	public int size = 0;

	public void Add(T item)
	{
		if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, size * 2));
		buffer[size++] = item;
	}

	public void Clear() { size = 0; }
}
