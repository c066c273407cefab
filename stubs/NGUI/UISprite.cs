// Stand-in for NGUI: UISprite. There is no atlas: the named sprite is drawn as the whole quad of the widget.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] protected string mSpriteName;

	public string spriteName
	{
		get { return mSpriteName; }
		set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (string.IsNullOrEmpty(mSpriteName)) return;
		Rect r = new Rect(0f, 0f, 1f, 1f);
		Fill(verts, uvs, cols, r, r);
	}
}
