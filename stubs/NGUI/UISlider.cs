// Stand-in for NGUI: UISlider, a value 0..1 shown by its foreground sprite's fill; a change calls onChange.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
	// The slider whose onChange is running.
	public static UISlider current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected UIBasicSprite mFG;
	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			if (mFG != null) mFG.fillAmount = v;
			UISlider before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}
}
