using System;
using UnityEngine;

/// <summary>
/// The screen's fade to black: alpha goes from one value to another over the frames after a delay, then the
/// callback runs. A new fade replaces a running one.
/// </summary>
public class CameraFade : MonoBehaviour
{
	public static CameraFade mInstance;

	public float alpha;

	float mFrom;

	float mTo;

	float mDuration;

	float mDelay;

	float mTime;

	Action mOnFinish;

	public static void StartAlphaFade(float from, float to, float duration, float delay, Action onFinish)
	{
		if (mInstance == null)
		{
			mInstance = new GameObject("CameraFade").AddComponent<CameraFade>();
		}
		CameraFade f = mInstance;
		f.alpha = from;
		f.mFrom = from;
		f.mTo = to;
		f.mDuration = duration;
		f.mDelay = delay;
		f.mTime = 0f;
		f.mOnFinish = onFinish;
		f.enabled = true;
	}

	void Update()
	{
		if (mDelay > 0f)
		{
			mDelay -= Time.deltaTime;
			return;
		}
		mTime += Time.deltaTime;
		alpha = mTime >= mDuration ? mTo : Mathf.Lerp(mFrom, mTo, mTime / mDuration);
		if (mTime >= mDuration)
		{
			enabled = false;
			Action onFinish = mOnFinish;
			mOnFinish = null;
			if (onFinish != null)
			{
				onFinish();
			}
		}
	}
}
