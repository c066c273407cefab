using UnityEngine;

/// <summary>
/// One page slot of M3UIScrollEndless; gid is the page it shows.
/// </summary>
public class ScrollSurface : MonoBehaviour
{
	public int gid;
	bool[] mShown;

	void Awake()
	{
		Transform t = transform;
		mShown = new bool[t.childCount];
		for (int i = 0; i < mShown.Length; ++i)
			mShown[i] = t.GetChild(i).gameObject.activeSelf;
	}

	/// <summary>
	/// Back to the item as the prefab has it: its children shown or hidden as they were.
	/// </summary>
	public void ResetItem()
	{
		// a surface cloned from an inactive prefab has had no Awake yet
		if (mShown == null)
			Awake();
		Transform t = transform;
		for (int i = 0; i < mShown.Length && i < t.childCount; ++i)
			t.GetChild(i).gameObject.SetActive(mShown[i]);
	}
}
