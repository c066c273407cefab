/// <summary>
/// Number parsing on the bytes of Lua strings.
/// </summary>
unsafe public static class LuaToMB
{
	/// <summary>
	/// The decimal integer in the len bytes at p, with an optional leading '-'.
	/// </summary>
	public static int ParseInt(byte* p, int len)
	{
		bool neg = len > 0 && *p == '-';
		int v = 0;
		for (int i = neg ? 1 : 0; i < len; i++)
			v = v * 10 + (p[i] - '0');
		return neg ? -v : v;
	}
}
