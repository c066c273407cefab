using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The instances spawned from prefab paths: the path of each live one, and the recycled ones kept for reuse.
/// </summary>
public static class PrefabManager
{
	internal static Dictionary<GameObject, string> mSpawned = new Dictionary<GameObject, string>();

	internal static Dictionary<string, Stack<GameObject>> mRecycled = new Dictionary<string, Stack<GameObject>>();

	/// <summary>
	/// Destroys the recycled instances and forgets all (a scene change).
	/// </summary>
	public static void Clear()
	{
		foreach (Stack<GameObject> stack in mRecycled.Values)
		{
			foreach (GameObject go in stack)
			{
				if (go != null)
				{
					Object.Destroy(go);
				}
			}
		}
		mRecycled.Clear();
		mSpawned.Clear();
	}
}
