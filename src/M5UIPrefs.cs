using UnityEngine;

/// <summary>
/// Child lookups by path ("Valve/POLE") under a GameObject; null when go or the child is missing.
/// </summary>
public static class M5UIPrefs
{
	public static GameObject GO_FindCall_X(GameObject go, string path)
	{
		if (go == null)
		{
			return null;
		}
		Transform t = go.transform.Find(path);
		return t == null ? null : t.gameObject;
	}

	public static UILabel FindCall_label(GameObject go, string path)
	{
		return GO_FindCall_X(go, path).X_GetComponent<UILabel>();
	}
}
