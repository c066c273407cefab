using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The 2D UI's parent: the canvas that Lua frames are created under, the frames by name and the
/// frames bound to each event.
/// </summary>
public static class M5UI2DParent
{
	public static GameObject ParentCanvas;
	public static UICamera NGUICamera;

	static Dictionary<string, LuaCSFrame> mFrames = new Dictionary<string, LuaCSFrame>();
	static Dictionary<string, List<LuaCSFrame>> mEvents = new Dictionary<string, List<LuaCSFrame>>();

	public static UIRoot GetNGUIRoot()
	{
		return NGUITools.FindInParents<UIRoot>(ParentCanvas);
	}

	/// <summary>
	/// Fits the root's design size to a portrait screen: by width when the screen is narrower, else by height.
	/// </summary>
	public static void AdaptNGUIPortrait(UIRoot root)
	{
		bool narrow = Screen.width * root.manualHeight < Screen.height * root.manualWidth;
		root.scalingStyle = UIRoot.Scaling.Constrained;
		root.fitWidth = narrow;
		root.fitHeight = !narrow;
	}

	public static void Clear()
	{
		mFrames.Clear();
		mEvents.Clear();
	}

	/// <summary>
	/// The frame of that name, made from prefab under the canvas when there is none.
	/// </summary>
	public static LuaCSFrame GetOrCreateFrame(string name, GameObject prefab)
	{
		LuaCSFrame frame;
		if (mFrames.TryGetValue(name, out frame) && frame != null)
			return frame;
		// made inactive and named before its Awake, so that its OnLoad sees the frame's name
		bool active = prefab.activeSelf;
		prefab.SetActive(false);
		GameObject go = NGUITools.AddChild(ParentCanvas, prefab);
		prefab.SetActive(active);
		go.name = name;
		go.SetActive(active);
		frame = GCOptimize.X_GetComponent<LuaCSFrame>(go);
		mFrames[name] = frame;
		return frame;
	}

	internal static void RemoveFrame(string name)
	{
		mFrames.Remove(name);
		foreach (List<LuaCSFrame> list in mEvents.Values)
			list.RemoveAll(f => f == null || f.name == name);
	}

	public static void BindEventAndFrame(string evt, LuaCSFrame frame)
	{
		List<LuaCSFrame> list;
		if (!mEvents.TryGetValue(evt, out list))
			mEvents[evt] = list = new List<LuaCSFrame>();
		if (!list.Contains(frame))
			list.Add(frame);
	}

	public static void RemoveEventAndFrame(string evt, LuaCSFrame frame)
	{
		List<LuaCSFrame> list;
		if (mEvents.TryGetValue(evt, out list))
			list.Remove(frame);
	}

	/// <summary>
	/// OnEvent(self, evt, args...) of every frame bound to evt.
	/// </summary>
	public static void CallOnEvent(string evt, params object[] args)
	{
		List<LuaCSFrame> list;
		if (!mEvents.TryGetValue(evt, out list))
			return;
		foreach (LuaCSFrame frame in list.ToArray())
			if (frame != null)
				frame.CallOnEvent(evt, args);
	}
}
