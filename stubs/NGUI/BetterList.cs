// Stand-in for NGUI's BetterList (not the real library): a growable list that exposes its backing array and count.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			T[] newList = new T[(buffer == null) ? 32 : Math.Max(buffer.Length << 1, 32)];
			if (buffer != null && size > 0) Array.Copy(buffer, newList, size);
			buffer = newList;
		}
		buffer[size++] = item;
	}

	public bool Contains(T item)
	{
		if (buffer == null) return false;
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
			if (comparer.Equals(buffer[i], item)) return true;
		return false;
	}

	public void Clear()
	{
		size = 0;
	}

	/// <summary>
	/// Gives a fresh copy and leaves buffer untouched, unlike NGUI, which trims buffer to size and
	/// returns that array.
	/// </summary>
	public T[] ToArray()
	{
		T[] list = new T[size];
		if (size > 0) Array.Copy(buffer, list, size);
		return list;
	}
}
