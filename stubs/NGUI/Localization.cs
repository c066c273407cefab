// Stand-in for NGUI: Localization, the languages of the table "Localization" (a TextAsset read by
// Resources.Load; its first line is "KEY,<language>,<language>...") and the one chosen.
using UnityEngine;

public static class Localization
{
	static string mLoadedFrom;
	static string[] mLanguages;
	static string mLanguage;

	public static string[] knownLanguages
	{
		get
		{
			if (mLoadedFrom != EngineHost.AssetRoot)
			{
				mLoadedFrom = EngineHost.AssetRoot;
				mLanguages = null;
				TextAsset table = Resources.Load<TextAsset>("Localization");
				if (table != null)
				{
					string header = table.text.Split('\n')[0].Trim();
					string[] cells = header.Split(',');
					if (cells.Length > 1) mLanguages = System.Array.ConvertAll(cells[1..], s => s.Trim());
				}
			}
			return mLanguages;
		}
	}

	// The one set, else the first known language.
	public static string language
	{
		get
		{
			if (mLanguage != null) return mLanguage;
			string[] known = knownLanguages;
			return known != null && known.Length > 0 ? known[0] : null;
		}
		set { mLanguage = value; }
	}
}
