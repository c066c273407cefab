// Stand-in for NGUI: UILabel, a widget holding its text, font and font size (no glyphs are laid out).
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] protected string mText = "";
	[SerializeField] protected int mFontSize = 16;
	[SerializeField] protected UIFont mFont;

	public string text
	{
		get { return mText; }
		set { if (mText != value) { mText = value; MarkAsChanged(); } }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { if (mFontSize != value) { mFontSize = value; MarkAsChanged(); } }
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set { if (mFont != value) { RemoveFromPanel(); mFont = value; MarkAsChanged(); } }
	}
}
