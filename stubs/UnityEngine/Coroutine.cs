// Stand-in for Unity's engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	// one running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits on
	public sealed class Coroutine : YieldInstruction
	{
		internal const int kNextFrame = 0, kSeconds = 1, kEndOfFrame = 2, kFixed = 3, kOther = 4;
		internal static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		int m_Kind;
		int m_Frame;
		double m_Until;
		bool m_Done;
		List<Coroutine> m_Waiters;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { m_Owner = owner };
			co.m_Stack.Push(routine);
			s_All.Add(co);
			co.Step();
			return co;
		}

		internal void Stop()
		{
			m_Done = true;
			s_All.Remove(this);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_All.ToArray()) if (co.m_Owner == owner) co.Stop();
		}

		void Step()
		{
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(); return; }
				if (m_Done) return;
				if (!moved)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) { Finish(); return; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator nested) { m_Stack.Push(nested); continue; }
				if (cur is Coroutine other)
				{
					if (other.m_Done) continue;
					m_Kind = kOther;
					(other.m_Waiters ??= new List<Coroutine>()).Add(this);
					return;
				}
				m_Frame = Time.s_Frame;
				if (cur is WaitForSeconds w) { m_Kind = kSeconds; m_Until = Time.s_Time + w.m_Seconds; }
				else if (cur is WaitForEndOfFrame) m_Kind = kEndOfFrame;
				else if (cur is WaitForFixedUpdate) m_Kind = kFixed;
				else m_Kind = kNextFrame;
				return;
			}
		}

		void Finish()
		{
			Stop();
			if (m_Waiters == null) return;
			foreach (Coroutine w in m_Waiters) if (!w.m_Done) w.Step();
		}

		// resumes the coroutines whose wait is over at this point of the frame
		internal static void Run(int kind)
		{
			foreach (Coroutine co in s_All.ToArray())
			{
				if (co.m_Done) continue;
				if (!co.m_Owner || !co.m_Owner.gameObject.activeInHierarchy) { co.Stop(); continue; }
				bool due = kind == kNextFrame
					? (co.m_Kind == kNextFrame || (co.m_Kind == kSeconds && Time.s_Time >= co.m_Until - 1e-6)) && co.m_Frame < Time.s_Frame
					: co.m_Kind == kind;
				if (due) co.Step();
			}
		}
	}
}
