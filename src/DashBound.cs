using UnityEngine;

/// <summary>
/// The dashed bound shown where a dragged tile would drop: its texture's dashes run along while shown.
/// </summary>
public class DashBound : MonoBehaviour
{
	public float speed = 0.5f;

	NGUILazyTexture mTex;
	Rect mRect = new Rect(0f, 0f, 1f, 1f);
	float mOffset;
	bool mAnimate;

	void Awake()
	{
		mTex = this.X_GetComponent<NGUILazyTexture>();
	}

	public void SetRect(Rect rect)
	{
		mRect = rect;
		Apply();
	}

	public void AnimateTex()
	{
		mAnimate = true;
	}

	void OnDisable()
	{
		mAnimate = false;
	}

	void Update()
	{
		if (!mAnimate)
		{
			return;
		}
		mOffset = (mOffset + speed * Time.deltaTime) % 1f;
		Apply();
	}

	void Apply()
	{
		mTex.uvRect = new Rect(mRect.x + mOffset, mRect.y, mRect.width, mRect.height);
	}
}
