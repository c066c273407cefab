// Stand-in for NGUI: UIRect, the base of widgets and panels (alpha through the parents, OnInit/OnUpdate).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public abstract float alpha { get; set; }

	// Own alpha times that of the nearest UIRect above.
	public float finalAlpha
	{
		get
		{
			for (Transform t = cachedTransform.parent; t != null; t = t.parent)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) return r.finalAlpha * alpha;
			}
			return alpha;
		}
	}

	public virtual void ParentHasChanged() { }

	protected virtual void OnEnable() { OnInit(); }

	protected virtual void OnInit() { }

	protected virtual void Update() { OnUpdate(); }

	protected virtual void OnUpdate() { }
}
