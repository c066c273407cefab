// Stand-in for NGUI: UISpriteAnimation, plays the sprites whose names start with prefix on the UISprite
// of its object at fps, looping or not. There is no atlas: spriteNames stands for the atlas' sprite names.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] protected int mFPS = 30;
	[SerializeField] protected string mPrefix = "";
	[SerializeField] protected bool mLoop = true;
	public List<string> spriteNames = new List<string>();

	UISprite mSprite;
	List<string> mFrames = new List<string>();
	float mDelta;
	int mIndex;
	bool mActive = true;

	protected void Start() { RebuildSpriteList(); }

	protected void Update()
	{
		if (!mActive || mFrames.Count < 2 || mFPS <= 0 || mSprite == null) return;
		mDelta += Time.deltaTime;
		float rate = 1f / mFPS;
		while (mDelta >= rate)
		{
			mDelta -= rate;
			if (++mIndex >= mFrames.Count)
			{
				if (!mLoop) { mIndex = mFrames.Count - 1; mActive = false; break; }
				mIndex = 0;
			}
		}
		mSprite.spriteName = mFrames[mIndex];
	}

	public void RebuildSpriteList()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		mFrames.Clear();
		foreach (string n in spriteNames)
			if (string.IsNullOrEmpty(mPrefix) || n.StartsWith(mPrefix)) mFrames.Add(n);
		mFrames.Sort(System.StringComparer.Ordinal);
	}

	// Back to the first frame, playing.
	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		if (mSprite != null && mFrames.Count > 0) mSprite.spriteName = mFrames[0];
	}
}
