// Stand-in for Unity's engine: Component, Behaviour and MonoBehaviour (coroutines, Invoke by name).
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public string tag { get { return m_GameObject.tag; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

		internal void DestroyNow()
		{
			if (m_Destroyed || this is Transform) return;
			if (this is Behaviour b && !m_GameObject.m_IsAsset) EngineHost.Disable(b);
			if (this is MonoBehaviour mb && mb.m_Awoken) EngineHost.Call(mb, "OnDestroy");
			m_GameObject.m_Components.Remove(this);
			m_Destroyed = true;
			EngineHost.Unregister(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		internal bool m_Running;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (value == m_Enabled) return;
				m_Enabled = value;
				if (m_GameObject == null || m_GameObject.m_IsAsset || !m_GameObject.activeInHierarchy) return;
				if (value) EngineHost.Enable(this);
				else EngineHost.Disable(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }

		public void StopAllCoroutines() { Coroutine.StopAll(this); }

		// calls methodName once time seconds from now (EngineHost.RunFrame, after the coroutines)
		public void Invoke(string methodName, float time)
		{
			// A method name with no match is silently skipped when the time comes; Unity logs an
			// error for a method it can't call.
			EngineHost.s_Invokes.Add(new EngineHost.Invocation { m_Owner = this, m_Method = methodName, m_Time = Time.s_Time + time });
		}
	}
}
