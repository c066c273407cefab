using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allocation-free helpers: lookups that give a plain null, and cached strings of small ints.
/// </summary>
public static class GCOptimize
{
	static string[] mIntStrings = new string[1024];

	public static T X_GetComponent<T>(this GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		T c = go.GetComponent<T>();
		return c != null ? c : null;
	}

	public static T X_GetComponent<T>(this Component c) where T : Component
	{
		return c == null ? null : X_GetComponent<T>(c.gameObject);
	}

	public static string X_IntToString(this int v)
	{
		if (v < 0 || v >= mIntStrings.Length)
		{
			return v.ToString();
		}
		return mIntStrings[v] ?? (mIntStrings[v] = v.ToString());
	}

	/// <summary>
	/// The value for key, or default when absent.
	/// </summary>
	public static TValue X_TryGetValue<TKey, TValue>(Dictionary<TKey, TValue> dict, TKey key)
	{
		TValue v;
		dict.TryGetValue(key, out v);
		return v;
	}
}
