using UnityEngine;

public static class M5UITools
{
	/// <summary>
	/// True when go exists and is active in the hierarchy.
	/// </summary>
	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}
}
