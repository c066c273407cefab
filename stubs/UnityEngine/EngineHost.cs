// Stand-in for Unity's engine: the world of live objects and the frame loop the host's part drives (the stand-in's one addition to Unity's shape).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal class Invocation
		{
			public MonoBehaviour m_Owner;
			public string m_Method;
			public double m_Time;
		}

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
		internal static readonly List<Object> s_Pending = new List<Object>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		// the asset root: Application.streamingAssetsPath, and where Resources.Load reads
		public static string AssetRoot { get; set; } = "assets";

		// one frame: Start of new components, FixedUpdate, Update, coroutines, Invoke timers, LateUpdate,
		// then the objects destroyed this frame are removed (OnDisable/OnDestroy), then WaitForEndOfFrame
		public static void RunFrame(float deltaTime)
		{
			// Time moves by the deltaTime the host passes, not by elapsed real time as in Unity.
			Time.Advance(deltaTime);
			StartPass();
			// FixedUpdate runs exactly once per RunFrame whatever deltaTime is, unlike Unity,
			// which steps it on a fixed timestep, so that one frame may run it several times or
			// not at all.
			Broadcast("FixedUpdate");
			Coroutine.Run(Coroutine.kFixed);
			StartPass();
			Broadcast("Update");
			Coroutine.Run(Coroutine.kNextFrame);
			RunInvokes();
			Broadcast("LateUpdate");
			FlushDestroy();
			Coroutine.Run(Coroutine.kEndOfFrame);
			FlushDestroy();
		}

		// destroys every object and clears the engine's state, time back to 0
		public static void Reset()
		{
			for (int pass = 0; pass < 3 && s_Objects.Count > 0; ++pass)
				foreach (GameObject go in s_Objects.ToArray())
					if (go.transform.m_Parent == null) Object.DestroyImmediate(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Invokes.Clear();
			s_Pending.Clear();
			Coroutine.s_All.Clear();
			Resources.s_Cache.Clear();
			Screen.SetResolution(Screen.kWidth, Screen.kHeight, true);
			Time.Reset();
		}

		static void StartPass()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Running && !mb.m_Started && !mb.m_Destroyed)
				{
					mb.m_Started = true;
					Call(mb, "Start");
				}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Running && mb.m_Started && !mb.m_Destroyed) Call(mb, message);
		}

		static void RunInvokes()
		{
			foreach (Invocation inv in s_Invokes.ToArray())
			{
				if (inv.m_Time > Time.s_Time + 1e-6 || !s_Invokes.Remove(inv)) continue;
				if (inv.m_Owner) Call(inv.m_Owner, inv.m_Method);
			}
		}

		static void FlushDestroy()
		{
			Object[] due = s_Pending.ToArray();
			s_Pending.Clear();
			foreach (Object obj in due) Object.DestroyImmediate(obj);
		}

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
		}

		internal static void Unregister(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			s_Behaviours.Remove(mb);
			Coroutine.StopAll(mb);
			s_Invokes.RemoveAll(i => i.m_Owner == mb);
		}

		// the component's object became active in the hierarchy: Awake once, then OnEnable
		internal static void Wake(Component c)
		{
			if (c is MonoBehaviour mb && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
			}
			if (c is Behaviour b && b.m_Enabled && !c.m_Destroyed && c.gameObject.activeInHierarchy) Enable(b);
		}

		internal static void Enable(Behaviour b)
		{
			if (b.m_Running) return;
			b.m_Running = true;
			if (b is MonoBehaviour mb) Call(mb, "OnEnable");
		}

		internal static void Disable(Behaviour b)
		{
			if (!b.m_Running) return;
			b.m_Running = false;
			if (b is MonoBehaviour mb) Call(mb, "OnDisable");
		}

		// activeInHierarchy of go (and its active children) changed
		internal static void Propagate(GameObject go, bool active)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (go.activeInHierarchy != active) return;
				if (active) Wake(c);
				else if (c is Behaviour b)
				{
					Disable(b);
					if (b is MonoBehaviour mb) Coroutine.StopAll(mb);
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf) Propagate(child.m_GameObject, active);
		}

		internal static void CallDestroy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
			foreach (Transform child in go.transform.m_Children.ToArray()) CallDestroy(child.m_GameObject);
		}

		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
			s_Methods[key] = found;
			return found;
		}

		// a message method, public or not; an IEnumerator result runs as a coroutine
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if (m != null) Invoke(mb, m, null);
		}

		internal static bool CallMessage(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 1);
			if (m != null)
			{
				Type pt = m.GetParameters()[0].ParameterType;
				if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value))
				{
					Invoke(mb, m, new[] { value });
					return true;
				}
			}
			m = FindMethod(mb.GetType(), name, 0);
			if (m == null) return false;
			Invoke(mb, m, null);
			return true;
		}

		static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				// Any message method that returns an IEnumerator starts as a coroutine, Awake and
				// Update included; Unity accepts this only for some messages such as Start, and
				// logs an error for an Update coroutine.
				if (m.Invoke(mb, args) is IEnumerator routine && mb.gameObject.activeInHierarchy) Coroutine.Start(mb, routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		}
	}
}
