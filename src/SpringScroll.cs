using UnityEngine;

/// <summary>
/// Springs a scroll view's content by an offset over frames (moved through the view like a drag).
/// </summary>
public class SpringScroll : MonoBehaviour
{
	M3UIScrollView mScroll;
	Vector3 mLeft;
	float mStrength;

	/// <summary>
	/// pos: the offset to move; side 0 moves along x, 1 along y.
	/// </summary>
	public static void Begin(GameObject go, Vector3 pos, float strength, int side)
	{
		SpringScroll sp = go.GetComponent<SpringScroll>();
		if (sp == null)
			sp = go.AddComponent<SpringScroll>();
		sp.mScroll = go.GetComponent<M3UIScrollView>();
		sp.mLeft = side == (int)M3UIScrollView.Movement.Horizontal ? new Vector3(pos.x, 0f, 0f) : new Vector3(0f, pos.y, 0f);
		sp.mStrength = strength;
		sp.enabled = true;
	}

	void Update()
	{
		Vector3 step = mLeft * (1f - Mathf.Exp(-mStrength * Time.deltaTime));
		if ((mLeft - step).sqrMagnitude < 0.25f)
		{
			step = mLeft;
			enabled = false;
		}
		mLeft -= step;
		mScroll.MoveRelative(step);
	}
}
