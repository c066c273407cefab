using System.Collections.Generic;
using UnityEngine;

public static class PrefabPoolExtensions
{
	/// <summary>
	/// An instance of the prefab at prefabUri under parent (null: at the root), a recycled one when there is
	/// one; local position zero, no rotation, scale one. Null when the prefab is missing.
	/// </summary>
	public static GameObject SpawnGameObject(this GameObject parent, string prefabUri)
	{
		GameObject go = null;
		Stack<GameObject> stack;
		if (PrefabManager.mRecycled.TryGetValue(prefabUri, out stack))
		{
			while (go == null && stack.Count > 0)
			{
				go = stack.Pop();
			}
		}
		if (go == null)
		{
			GameObject prefab = Waste.AssetBundleManager.Load<GameObject>(prefabUri);
			if (prefab == null)
			{
				FWDebugUtil.LogError("SpawnGameObject : no prefab {0}", prefabUri);
				return null;
			}
			go = Object.Instantiate(prefab) as GameObject;
		}
		PrefabManager.mSpawned[go] = prefabUri;
		Transform t = go.transform;
		t.parent = parent == null ? null : parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.SetActive(true);
		return go;
	}

	public static T Spawn<T>(this GameObject parent, string prefabUri, Vector3 position) where T : Component
	{
		GameObject go = SpawnGameObject(parent, prefabUri);
		if (go == null)
		{
			return null;
		}
		go.transform.localPosition = position;
		return go.X_GetComponent<T>();
	}

	/// <summary>
	/// Deactivates a spawned instance and keeps it for reuse; anything else is destroyed.
	/// </summary>
	public static void GreenRecycle(this GameObject go)
	{
		if (go == null)
		{
			return;
		}
		string uri;
		if (!PrefabManager.mSpawned.TryGetValue(go, out uri))
		{
			Object.Destroy(go);
			return;
		}
		PrefabManager.mSpawned.Remove(go);
		go.SetActive(false);
		Stack<GameObject> stack;
		if (!PrefabManager.mRecycled.TryGetValue(uri, out stack))
		{
			PrefabManager.mRecycled[uri] = stack = new Stack<GameObject>();
		}
		stack.Push(go);
	}
}
