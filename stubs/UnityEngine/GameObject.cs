// Stand-in for Unity's engine: GameObject (name, active state, layer, tag, components, SendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_Dying;
		Transform m_Transform;

		/// <summary>
		/// Any int is stored as the layer here, while Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			m_Name = name ?? "";
			m_IsAsset = asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!asset) EngineHost.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_Dying) return false;
				return !m_IsAsset && !m_Destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (value == m_ActiveSelf) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (was != activeInHierarchy) EngineHost.Propagate(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var f in typeof(RequireComponent).GetFields())
					if (f.GetValue(req) is Type rt && GetComponent(rt) == null) AddComponent(rt);
			var c = (Component)Activator.CreateInstance(componentType, true);
			Prefab.FillDefaults(c);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (!m_IsAsset)
			{
				EngineHost.Register(c);
				if (activeInHierarchy) EngineHost.Wake(c);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components) if (c is T t) return t;
			return default(T);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			m_Transform.Collect(list, includeInactive, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			m_Transform.Collect(list, includeInactive, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy) continue;
				T c = t.m_GameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		// calls methodName (with or without its argument) on every MonoBehaviour of this object
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed && EngineHost.CallMessage(mb, methodName, value)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + m_Name + ")");
		}

		internal void DestroyNow()
		{
			if (m_Destroyed) return;
			bool active = !m_IsAsset && activeInHierarchy;
			m_Dying = true;
			if (active) EngineHost.Propagate(this, false);
			EngineHost.CallDestroy(this);
			Transform p = m_Transform.m_Parent;
			if (p != null) p.m_Children.Remove(m_Transform);
			m_Transform.m_Parent = null;
			MarkDestroyed();
		}

		void MarkDestroyed()
		{
			m_Destroyed = true;
			EngineHost.s_Objects.Remove(this);
			foreach (Component c in m_Components) { c.m_Destroyed = true; EngineHost.Unregister(c); }
			foreach (Transform child in m_Transform.m_Children) child.m_GameObject.MarkDestroyed();
		}
	}
}
