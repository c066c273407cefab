// Stand-in for NGUI: NGUITools, helpers on game objects (children, activation, parents, cameras).
using UnityEngine;

public static class NGUITools
{
	// An instance of prefab under parent, with local position/rotation reset, scale 1 and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// The camera of the first UICamera that draws that layer.
	public static Camera FindCameraForLayer(int layer)
	{
		for (int i = 0; i < UICamera.list.Count; ++i)
		{
			Camera cam = UICamera.list[i].cachedCamera;
			if (cam != null && (cam.cullingMask & (1 << layer)) != 0) return cam;
		}
		return null;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static bool GetActive(GameObject go) { return go && go.activeInHierarchy; }

	public static void SetActive(GameObject go, bool state)
	{
		if (go) go.SetActive(state);
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		if (go && go.activeSelf != state) go.SetActive(state);
	}

	// After a reparent: each widget under go finds its panel again.
	public static void MarkParentAsChanged(GameObject go)
	{
		UIRect[] rects = go.GetComponentsInChildren<UIRect>();
		for (int i = 0; i < rects.Length; ++i) rects[i].ParentHasChanged();
	}
}
