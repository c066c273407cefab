// Stand-in for NGUI: TweenRotation, the local rotation of its object from -> to (Euler angles), along
// the angles or, with quaternionLerp, the shortest way.
using UnityEngine;

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool quaternionLerp = false;

	public Quaternion value
	{
		get { return transform.localRotation; }
		set { transform.localRotation = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (quaternionLerp) value = Quaternion.Slerp(Quaternion.Euler(from.x, from.y, from.z), Quaternion.Euler(to.x, to.y, to.z), factor);
		else
		{
			Vector3 e = from + (to - from) * factor;
			value = Quaternion.Euler(e.x, e.y, e.z);
		}
	}

	public override void SetStartToCurrentValue() { from = value.eulerAngles; }

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		return comp;
	}
}
