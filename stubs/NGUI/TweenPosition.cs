// Stand-in for NGUI: TweenPosition, the local position of its object from -> to.
using UnityEngine;

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = from + (to - from) * factor;
	}

	public override void SetStartToCurrentValue() { from = transform.localPosition; }
}
