// Stand-in for NGUI: EventDelegate, a callback kept in a list that is executed as a whole. A prefab sets
// one as a target script and the name of its method without arguments: {"mTarget":"Path","mMethodName":"..."}.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;

	// Removed from its list when executed.
	public bool oneShot;

	[System.NonSerialized] Callback mCallback;

	public EventDelegate() { }

	public EventDelegate(Callback call) { mCallback = call; }

	// the callback given, else the target's method of that name
	Callback Get()
	{
		if (mCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
			mCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), mTarget, mMethodName, false, false);
		return mCallback;
	}

	public bool isValid { get { return Get() != null; } }

	public bool Execute()
	{
		Callback call = Get();
		if (call == null) return false;
		call();
		return true;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		list.Clear();
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	// The same callback is kept once.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		for (int i = 0; i < list.Count; ++i)
			if (list[i] != null && list[i].mCallback == callback) return list[i];
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	// A callback may change the list while it runs.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null || del.oneShot) list.RemoveAt(i);
			else ++i;
			if (del != null) del.Execute();
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
			if (list[i] != null && list[i].isValid) return true;
		return false;
	}
}
