using System;

public static class LuaToNGUI
{
	/// <summary>
	/// Drops what Lua holds under a destroyed frame's name: its event bindings and its objects.
	/// </summary>
	public static void Unref(IntPtr L, string name)
	{
		M5UI2DParent.RemoveFrame(name);
		LuaToAddonMgr.ForgetObjects(name);
	}
}
